/*
 * A serializable exception type that carries only a message and adds no state of its own.
 */
using System;

namespace PCSWMM.Exceptions
{
    [Serializable]
    public class FirewallHelperException : Exception
    {
        public FirewallHelperException(string message) : base(message) { }
    }
}
