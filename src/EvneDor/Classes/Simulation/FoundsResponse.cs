/*
 * Reply shape for a funds operation: a status, plus data holding a main message and an anchor with
 * the user's id, name, amount and coin.
 */
using Newtonsoft.Json;

namespace EvneDor.Classes.Simulation
{
    public class FoundsResponse
    {
        #region Public Properties

        [JsonProperty("data")]
        public DataFounds data { get; set; }

        public int status { get; set; }
        #endregion Public Properties
    }

    public class Anchor
    {
        #region Public Properties

        public string id_user { get; set; }

        public string user_name { get; set; }

        /// <summary>
        /// Here amount is an int, while FoundsBody sends amount as a string.
        /// </summary>
        public int amount { get; set; }
        public string coin { get; set; } 
        #endregion Public Properties
    }

    public class DataFounds
    {
        #region Public Properties
        public string main_msg { get; set; }

        public Anchor anchor { get; set; } 
        #endregion Public Properties
    }
}
