/*
 * Token reply with a type, a lifetime in seconds and an access token, the same shape as Token.
 */
namespace EvneDor.Classes.Simulation
{
    public class TokenResponse
    {
        public string token_type { get; set; }

        public int expires_in { get; set; }

        public string access_token { get; set; }
    }
}
