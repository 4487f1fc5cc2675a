/*
 * One result row for each purchase attempt made by ProcessApi.ProcessBuyAsync. It holds the user
 * id, the HTTP status code or 500 for a caught exception, and the reply body or the exception
 * message.
 */
namespace EvneDor.Classes.Simulation
{
    public class ComprasResultados
    {
        #region Private Fields

        private int _Code;

        private string _Response; 
        #endregion Private Fields


        #region Public Properties
        public string Usuario { get; set; }

        public int Code
        { get { return _Code; } set { _Code = value; } }
        public string Response
        { get { return _Response; } set { _Response = value; } } 
        #endregion Public Properties
    }
}
