using System;

namespace Moonlit
{
    /// <summary>
    /// Thrown by a response's Validate when the server answered with a non-zero errcode.
    /// </summary>
    public class MoonlitValidationException : Exception
    {
        public MoonlitValidationException(string message) : base(message)
        {
        }
    }
}
