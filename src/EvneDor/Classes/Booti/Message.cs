/*
 * Plain data holder for a chat message: its text, sender and chat user names, an optional status,
 * uploaded files carried as names with raw bytes, and name/value query parameters. Both lists stay
 * null until assigned, so readers must check before iterating.
 */
using System.Collections.Generic;

namespace EvneDor.Classes.Booti
{
    public class Message
    {
        #region Public Properties

        public string Text { get; set; }

        public string Username { get; set; }

        public string Chatusername { get; set; }

        public int? Status { get; set; }

        public List<UploadedFile> UploadesFiles { get; set; }

        public List<Querys> Parameters { get; set; } 
        #endregion Public Properties
        public class UploadedFile
        {
            #region Public Properties
            public string FileName { get; set; }

            public byte[] Content { get; set; }
            #endregion Public Properties
        }

        public class Querys
        {
            #region Public Properties
            public string Parameter { get; set; }

            public string Value { get; set; }
            #endregion Public Properties
        }
    }
}
