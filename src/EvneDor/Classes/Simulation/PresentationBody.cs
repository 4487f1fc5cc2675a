/*
 * Login-style request body with email, password, imei and device fields; the property names become
 * the JSON keys as written.
 */
namespace EvneDor.Classes.Simulation
{
    public class PresentationBody
    {
        #region Public Properties

        public string email { get; set; }

        public string password { get; set; }

        public string imei { get; set; }

        public string device { get; set; } 
        #endregion Public Properties
    }
}
