/*
 * One row for each recharge amount posted by ProcessRechargeAsync. It holds the user id and coin
 * purse used, the HTTP status code or 500 for a caught exception, and the reply body or the
 * exception message.
 */
namespace EvneDor.Classes.Simulation
{
    public class RecargasResultados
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
