//Stand-in for Interop.tsMiddleLayerBusiness: the persistent object set, its iterator and filtering.
using Interop.tsMiddleLayer;

namespace Interop.tsMiddleLayerBusiness
{
    public interface IPersistentObjectSet
    {
        IPersistentObjectIterator Begin(out BeginEndResult result);
    }

    public interface IPersistentObjectIterator
    {
        //The object at the current location, null past the end.
        object Object { get; }

        //Moves to the next object; false at the end.
        bool Next();
    }

    public interface ISupportFiltering
    {
        FilterItemCollection Filter { get; set; }
    }
}
