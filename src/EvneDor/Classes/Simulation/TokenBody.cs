/*
 * Request body whose keys grant_type, client_id and client_secret follow the OAuth 2.0 token
 * request.
 */
namespace EvneDor.Classes.Simulation
{
    public class TokenBody
    {
        public string grant_type { get; set; }

        public string client_id { get; set; }

        public string client_secret { get; set; }
    }
}
