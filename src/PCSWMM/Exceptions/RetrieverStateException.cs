/*
 * A serializable exception type that carries only a message and adds no state of its own.
 */
using System;

namespace PCSWMM.Exceptions
{
    [Serializable]
    public class RetrieverStateException : Exception
    {
        public RetrieverStateException(string message) : base(message) { }
    }
}
