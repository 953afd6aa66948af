using System;

namespace DotNetProcessing.Common
{
    /// <summary>
    /// Thrown by the parser when a sketch does not compile; the message lists the errors.
    /// </summary>
    public class DNPParseException : Exception
    {
        public DNPParseException(string message) : base(message)
        {
        }
    }
}
