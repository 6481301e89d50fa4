/*
 * Declares two socket exception types with no members of their own; each passes a message, and
 * optionally an inner exception, to ApplicationException.
 */
using System;

namespace RalneLio.CE.Network
{
    public class SocketDataException : ApplicationException
    {
        public SocketDataException(String message) : base(message)
        { }
        public SocketDataException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Unrelated to SocketDataException, so catching one type never catches the other.
    /// </summary>
    public class SocketTimeoutException : ApplicationException
    {
        public SocketTimeoutException(String message) : base(message)
        { }
        public SocketTimeoutException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
