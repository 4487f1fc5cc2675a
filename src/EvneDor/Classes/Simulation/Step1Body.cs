/*
 * JSON body of the first purchase step: a list of item ids with quantities, serialized under the
 * key item.
 */
using System.Collections.Generic;

namespace EvneDor.Classes.Simulation
{
    public class Step1Body
    {
        #region Public Properties
        public List<Item> item { get; set; } 
        #endregion Public Properties
    }

    public class Item
    {
        #region Public Properties
        public string id { get; set; }

        public int quantity { get; set; } 
        #endregion Public Properties
    }
}
