/*
 * JSON body of the anchor-cash recharge request; amount is sent as the text of one entry of the
 * comma-separated amount list.
 */
namespace EvneDor.Classes.Simulation
{
    public class FoundsBody
    {
        #region Public Properties

        public string user_id { get; set; }

        public string event_id { get; set; }

        public string coin_purse_id { get; set; }

        public string amount { get; set; } 
        #endregion Public Properties
    }
}
