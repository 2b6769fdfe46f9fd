/*
 * Immutable pairing of a session identifier and its expiry time, set once in the constructor and
 * exposed only through read-only properties.
 */
using System;

namespace Obritix.MAXState.Services.BussinessObjects
{
    /// <summary>
    /// Define a basic session object
    /// </summary>
    public class SessionObject
    {
        private string _id;
        private DateTime _expires;

        /// <summary>
        /// Session identifier
        /// </summary>
        public string Id { get { return _id; } }

        /// <summary>
        /// Session expiration time
        /// </summary>
        public DateTime Expires { get { return _expires; } }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="id">Session Id</param>
        /// <param name="expires">Expiration date</param>
        public SessionObject(string id, DateTime expires)
        {
            _id = id;
            _expires = expires;
        }

        /// <summary>
        /// String representation for this object.
        /// </summary>
        public override string ToString()
        {
            // Only the expiry appears in the text, so the session identifier never shows wherever
            // this object is converted to a string. The time is formatted with the current
            // culture.
            return "Expires: " + _expires;
        }
    }
}
