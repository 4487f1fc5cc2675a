using System.Collections.Generic;

namespace EvneDor.Classes.Booti
{
    /// <summary>
    /// Reply to the chat bot: the messages to show, the status of the next step and the question
    /// that asks for the next answer.
    /// </summary>
    public class Return
    {
        #region Public Properties

        public List<Message> Answers { get; set; }

        public Options Parameters { get; set; }

        public Entry Question { get; set; }
        #endregion Public Properties

        /// <summary>
        /// One answer: a text or a file.
        /// </summary>
        public class Message
        {
            #region Public Properties
            public _Text Text { get; set; }

            public _File File { get; set; }
            #endregion Public Properties

            public class _Text
            {
                #region Public Properties
                public string Text { get; set; }
                #endregion Public Properties
            }

            public class _File
            {
                #region Public Properties
                public byte[] Content { get; set; }

                public string FileName { get; set; }
                #endregion Public Properties
            }
        }

        public class Options
        {
            #region Public Properties
            /// <summary>
            /// The status the chat bot sends with the next message; -1 ends the flow.
            /// </summary>
            public int Status { get; set; }
            #endregion Public Properties
        }

        /// <summary>
        /// How the next answer is asked: a free text input or a list of options.
        /// </summary>
        public class Entry
        {
            #region Public Properties
            public _Input Input { get; set; }

            public _List List { get; set; }
            #endregion Public Properties

            public class _Input
            {
                #region Public Properties
                public _Text Text { get; set; }
                #endregion Public Properties

                public class _Text
                {
                    #region Public Properties
                    public string Placeholder { get; set; }
                    #endregion Public Properties
                }
            }

            public class _List
            {
                #region Public Properties
                public List<_Options> Options { get; set; }
                #endregion Public Properties

                public class _Options
                {
                    #region Public Properties
                    public string Value { get; set; }
                    #endregion Public Properties
                }
            }
        }
    }
}
