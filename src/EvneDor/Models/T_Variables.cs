namespace EvneDor.Models
{
    /// <summary>
    /// One answer of a conversation, stored per chat and user under its Name; a count is kept in
    /// Number, a text in Text.
    /// </summary>
    public class T_Variables
    {
        #region Public Properties

        public int Id { get; set; }

        public string Chat { get; set; }

        public string User { get; set; }

        public string Name { get; set; }

        public string Text { get; set; }

        public int? Number { get; set; }
        #endregion Public Properties
    }
}
