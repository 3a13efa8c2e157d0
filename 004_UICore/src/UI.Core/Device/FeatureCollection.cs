/*
 * Keeps a set of feature ids in one 64-bit mask, where id N is bit N. For example, Set(5UL)
 * enables ids 0 and 2.
 */
using System.Collections.Generic;

namespace UI.Core.Device
{
    public sealed class FeatureCollection
    {
        private ulong _features;

        public bool IsEmpty
        {
            get { return _features == 0; }
        }

        public IEnumerable<int> GetFeatures()
        {
            // The field is copied when enumeration starts, so changes made during iteration do not
            // affect the ids returned. Ids are returned in ascending order.
            ulong features = _features;

            for (int id = 0; id < 64; ++id)
            {
                ulong mask = (ulong)1 << id;
                if ((features & mask) != 0) 
                {
                    yield return id;
                }
            }
        }

        public bool HasFeature(int id)
        {
            // C# uses only the low six bits of a ulong shift count, so id 64 tests bit 0 and -1
            // tests bit 63.
            ulong mask = 1UL << id;
            return (_features & mask) != 0UL;
        }

        public void Clear()
        {
            _features = 0L;
        }

        public void EnableAll()
        {
            _features = ulong.MaxValue;
        }

        public void Enable(int id)
        {
            _features |= 1UL << id;
        }

        public void Disable(int id)
        {
            _features &= ~(1UL << id);
        }

        public void Set(int id, bool value)
        {
            if (value)
            {
                Enable(id);
                return;
            }

            Disable(id);
        }

        public void Set(ulong features)
        {
            _features = features;
        }
    }
}
