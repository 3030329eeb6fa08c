using System;

namespace ObleNex.IQPhoenix.Exceptions
{
    /// <summary>
    /// Thrown when a camera reports that it does not know a requested OID.
    /// </summary>
    public class UnknownOIDException : Exception
    {
        public UnknownOIDException(string message)
            : base(message)
        {
        }
    }
}
