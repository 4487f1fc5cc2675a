/*
 * Reply of the anonymous-user call; ProcessUserAsync copies data.user and data.coin_purse into its
 * row.
 */
namespace EvneDor.Classes.Simulation
{
    public class UserResponse
    {
        #region Public Properties

        public Data data { get; set; }

        public int status { get; set; } 
        #endregion Public Properties
        /// <summary>
        /// This nested Data shadows the namespace-level Data inside UserResponse, and the data
        /// property uses it.
        /// </summary>
        public class Data
        {
            #region Public Properties
            public string user { get; set; }

            public string coin_purse { get; set; }

            public int anonymous { get; set; }
            #endregion Public Properties
        }
    }
}
