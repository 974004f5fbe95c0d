/*
 * Forwards indexer reads to a getter delegate and indexer writes, with the index and value, to a
 * setter delegate. Both delegates must be supplied, so neither direction can be missing.
 */
using System;

namespace PCSWMM.Scripts
{
    public class IndexProperty<I, T>
    {
        private Func<I, T> getter;
        private Action<I, T> setter;

        // Constructor
        public IndexProperty(Func<I, T> func, Action<I, T> action)
        {
            if (func == null || action == null) throw new ArgumentNullException();

            getter = func;
            setter = action;
        }

        // Indexer
        public T this[I index]
        {
            get
            {
                return getter(index);
            }
            set
            {
                setter(index, value);
            }
        }
    }
}
