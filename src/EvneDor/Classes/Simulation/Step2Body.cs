/*
 * JSON body of the second purchase step: the items again, the command id returned by step one, and
 * a tip amount.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace EvneDor.Classes.Simulation
{
    public class Step2Body
    {
        #region Public Properties

        /// <summary>
        /// The attribute writes the key item, the same as the property name.
        /// </summary>
        [JsonProperty("item")]
        public List<ItemStep2> item { get; set; }

        public string command { get; set; }

        public int tip { get; set; } 
        #endregion Public Properties
    }

    public class ItemStep2
    {
        #region Public Properties

        public string id { get; set; }

        public int quantity { get; set; } 
        #endregion Public Properties
    }
}
