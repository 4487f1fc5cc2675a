/*
 * Reply of the third purchase step: the event, a total with an iso field, the user's payment
 * entry, and the command and tracking_key. ProcessBuyAsync forwards the last two to step four.
 */
using Newtonsoft.Json;

namespace EvneDor.Classes.Simulation
{
    public class Step3Return
    {
        #region Public Properties

        [JsonProperty("Data")]
        public DataStep3Return data { get; set; }

        public int status { get; set; }
        #endregion Public Properties
    }

    public class Total
    {
        #region Public Properties
        /// <summary>
        /// The total is kept as an unparsed string.
        /// </summary>
        public string total { get; set; }

        public string iso { get; set; }
        #endregion Public Properties
    }

    public class DataStep3Return
    {
        #region Public Properties

        [JsonProperty("Event")]
        public EventStep3Return @event { get; set; }

        public Total total { get; set; }

        public UserPaymenth user_paymenth { get; set; }

        /// <summary>
        /// If the reply has no tracking_key, this stays null and step four sends it as a JSON null.
        /// </summary>
        public string tracking_key { get; set; }

        public string command { get; set; }
        #endregion Public Properties
    }

    public class EventStep3Return
    {
        #region Public Properties

        public string id { get; set; }

        public string logo { get; set; }

        public string name { get; set; }
        #endregion Public Properties
    }

    public class UserPaymenth
    {
        #region Public Properties

        public string id { get; set; }

        public string name { get; set; }

        public string image { get; set; }
        #endregion Public Properties
    }
}
