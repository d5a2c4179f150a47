/*
 * Builds a DynamicModel from a dictionary by passing each key and value to SilentSet, in the
 * dictionary's enumeration order.
 */
using System.Collections.Generic;

namespace org.ElvoMex.Core.Model
{
    public class GameModel : DynamicModel
    {
        public GameModel(Dictionary<string, object> initialValues)
        {
            foreach (var pair in initialValues)
            {
                SilentSet(pair.Key, pair.Value);
            }
        }
    }
}
