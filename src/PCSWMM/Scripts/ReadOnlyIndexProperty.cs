/*
 * Lets scripts use obj[key] syntax backed by a getter delegate. A null delegate is rejected at
 * construction, and there is no setter.
 */
using System;

namespace PCSWMM.Scripts
{
    public class ReadOnlyIndexProperty<I, T>
    {
        Func<I, T> getter;

        public ReadOnlyIndexProperty(Func<I, T> getFunc)
        {
            this.getter = getFunc ?? throw new ArgumentNullException();
        }

        public T this[I index]
        {
            get
            {
                return getter(index);
            }

        }
    }
}
