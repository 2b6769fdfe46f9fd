using System;

namespace Obritix.MAXState.Services
{
    /// <summary>
    /// Exception wrapper
    /// </summary>
    public class MAXStateException : ApplicationException
    {
        /// <summary>
        /// Empty construction
        /// </summary>
        public MAXStateException() {}

        /// <summary>
        /// New exception with explaining string
        /// </summary>
        /// <param name="msg">Explaining string</param>
        public MAXStateException(string msg) : base(msg) { }

        /// <summary>
        /// Create new application exception based of another exception
        /// </summary>
        /// <param name="msg">Explaining string</param>
        /// <param name="inner">Another exception</param>
        public MAXStateException(string msg, Exception inner) : base(msg, inner) { }
    }
}
