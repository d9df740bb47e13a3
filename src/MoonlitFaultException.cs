using System;

namespace Moonlit
{
    /// <summary>
    /// Thrown when a request cannot be sent as it is built.
    /// </summary>
    public class MoonlitFaultException : Exception
    {
        public MoonlitFaultException(string message) : base(message)
        {
        }
    }
}
