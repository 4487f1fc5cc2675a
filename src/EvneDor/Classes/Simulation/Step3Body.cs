/*
 * Body of the third purchase step: the command from step two and the user id.
 */
namespace EvneDor.Classes.Simulation
{
    public class Step3Body
    {
        #region Public Properties

        public string command { get; set; }

        public string user_id { get; set; } 
        #endregion Public Properties
    }
}
