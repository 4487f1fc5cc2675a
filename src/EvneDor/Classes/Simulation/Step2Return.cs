/*
 * Reply of the second purchase step. ProcessBuyAsync reads only data.command, which is a plain
 * string here, not an object as in step one.
 */
using Newtonsoft.Json;

namespace EvneDor.Classes.Simulation
{
    public class Step2Return
    {
        #region Public Properties

        [JsonProperty("Data")]
        public DataStep2Return data { get; set; }

        public int status { get; set; }
        #endregion Public Properties
    }

    public class DataStep2Return
    {
        #region Public Properties

        [JsonProperty("Event")]
        public EventStep2Return @event { get; set; }

        public string command { get; set; }
        #endregion Public Properties
    }

    public class EventStep2Return
    {
        #region Public Properties

        public string id { get; set; }

        public string logo { get; set; }

        public string name { get; set; } 
        #endregion Public Properties
    }
}
