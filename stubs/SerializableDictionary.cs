// Small working replacement for RotaryHeart's SerializableDictionaryBase: a dictionary that Unity
// would fill from the scene file; here the host fills it.
using System.Collections.Generic;

namespace RotaryHeart.Lib.SerializableDictionary
{
    public class SerializableDictionaryBase<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
