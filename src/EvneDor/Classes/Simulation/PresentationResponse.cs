/*
 * Reply of a profile-and-token call: a status, plus data holding the user's Profile and a Token
 * with its type, lifetime and access token.
 */
namespace EvneDor.Classes.Simulation
{
    public class PresentationResponse
    {
        #region Public Properties

        public Data data { get; set; }

        public int status { get; set; }
        #endregion Public Properties
    }

    public class Token
    {
        #region Public Properties

        public string token_type { get; set; }

        public int expires_in { get; set; }

        public string access_token { get; set; }
        #endregion Public Properties
    }

    /// <summary>
    /// This namespace-level Data is a different type from UserResponse.Data, which shadows it
    /// inside UserResponse.
    /// </summary>
    public class Data
    {
        #region Public Properties

        public Profile profile { get; set; }

        public Token token { get; set; } 
        #endregion Public Properties
    }

    public class Profile
    {
        #region Public Properties

        public string id { get; set; }

        public string email { get; set; }

        public string cell_phone { get; set; }

        public string email_verified_at { get; set; }

        public string cell_phone_verified_at { get; set; }

        /// <summary>
        /// Profile nests another Profile, so the JSON may carry a second profile object inside the
        /// first. The verification timestamps are kept as plain strings.
        /// </summary>
        public Profile profile { get; set; }

        public string name { get; set; }

        public string last_name { get; set; }

        public string image { get; set; }
        #endregion Public Properties
    }
}
