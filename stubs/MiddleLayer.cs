//Stand-in for Interop.tsMiddleLayer: the filter collection, its join types and operations,
//and the result of beginning an iteration.
using System.Collections.Generic;

namespace Interop.tsMiddleLayer
{
    public enum FilterItemJoinType
    {
        joinNone,
        joinAND
    }

    public enum FilterOperation
    {
        opEQ
    }

    public enum BeginEndResult
    {
        finERCFoundResult,
        finERCNotFoundResult
    }

    public class FilterItemCollection
    {
        //Field and value of each item: opEQ joined by AND are the only operation and join there are.
        internal readonly List<KeyValuePair<string, object>> Items = new List<KeyValuePair<string, object>>();

        public void Add(FilterItemJoinType joinType, string field, FilterOperation operation, object value)
        {
            Items.Add(new KeyValuePair<string, object>(field, value));
        }
    }
}
