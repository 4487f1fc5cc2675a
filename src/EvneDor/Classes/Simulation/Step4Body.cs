/*
 * Body of the fourth purchase step, built from step three's command and tracking_key. The file
 * also holds a reply shape with user info: an id, a name, an amount, an iso field and a tracking
 * key.
 */
namespace EvneDor.Classes.Simulation
{
    public class Step4Body
    {
        #region Public Properties
        public string command { get; set; }

        public string tracking_key { get; set; } 
        #endregion Public Properties
    }

    public class Step4Return
    {
        #region Public Properties

        [Newtonsoft.Json.JsonProperty("Data")]
        public DataStep4Return data { get; set; }

        public int status { get; set; } 
        #endregion Public Properties
    }

    public class DataStep4Return
    {
        #region Public Properties

        public UserInfo user_info { get; set; } 
        #endregion Public Properties
    }

    public class UserInfo
    {
        #region Public Properties

        public string id { get; set; }

        public string name { get; set; }

        /// <summary>
        /// Here amount is a string, while the amount in Anchor is an int.
        /// </summary>
        public string amount { get; set; }

        public string iso { get; set; }

        public string tracking_key { get; set; } 
        #endregion Public Properties
    }
}
