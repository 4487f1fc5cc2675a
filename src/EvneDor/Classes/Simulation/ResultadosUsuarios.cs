/*
 * One row for each anonymous-user call made by ProcessUserAsync. On success, Usuario and Coin hold
 * the user id and coin purse that recharge and purchase calls later send. On failure, both are
 * empty strings.
 */
namespace EvneDor.Classes.Simulation
{
    public class ResultadosUsuarios
    {
        #region Private Fields

        private int _Code;

        private string _Response; 
        #endregion Private Fields


        #region Public Properties
        public string Usuario { get; set; }

        public string Coin { get; set; }
        public int Code
        { get { return _Code; } set { _Code = value; } }
        public string Response
        { get { return _Response; } set { _Response = value; } } 
        #endregion Public Properties
    }
}
