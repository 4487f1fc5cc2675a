/*
 * Reply of the first purchase step: a status, plus data holding the event, the priced list of
 * items and the newly created Command. ProcessBuyAsync passes that Command's id to step two.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace EvneDor.Classes.Simulation
{
    public class Step1Return
    {
        #region Public Properties

        /// <summary>
        /// The attribute maps the key Data. Newtonsoft's reading falls back to a case-insensitive
        /// match, so a lowercase data key also fills the property.
        /// </summary>
        [JsonProperty("Data")]
        public DataStep1 data { get; set; }

        public int status { get; set; } 
        #endregion Public Properties
    }

    public class Command
    {
        #region Public Properties

        public string user_sale { get; set; }

        public string coin_id { get; set; }

        /// <summary>
        /// Money amounts arrive as strings and are left unparsed.
        /// </summary>
        public string subtotal { get; set; }

        public string iva { get; set; }

        public string total { get; set; }

        public string event_id { get; set; }

        public string id { get; set; }

        /// <summary>
        /// These DateTime fields are not nullable, so a null date in the reply makes
        /// deserialization throw, which ProcessBuyAsync records as a 500 row.
        /// </summary>
        public DateTime updated_at { get; set; }

        public DateTime created_at { get; set; }
        #endregion Public Properties
    }

    public class DataStep1
    {
        #region Public Properties

        public Event @event { get; set; }

        public List<ListItem> list_items { get; set; }

        public Command command { get; set; } 
        #endregion Public Properties
    }

    public class Event
    {
        #region Public Properties

        public string id { get; set; }

        public string logo { get; set; }

        public string name { get; set; }
        #endregion Public Properties
    }

    public class ListItem
    {
        #region Public Properties

        public string id { get; set; }

        public int quantity { get; set; }

        public string photo { get; set; }

        public string name { get; set; }

        public string price { get; set; }

        public string amount { get; set; }

        public string iva { get; set; }

        public string coin { get; set; }
        #endregion Public Properties
    }
}
