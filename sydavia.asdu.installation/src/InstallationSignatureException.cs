/*
 * Declares an Exception subclass with no members of its own; both constructors pass their
 * arguments straight to the base class.
 */
using System;

namespace sydavia.asdu.installation
{

    /// <summary>
    /// Exception wihch is thrown in case when install is broken
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class InstallationSignatureException : Exception
    {
        /// <summary>
        /// InnerException stays null with this overload.
        /// </summary>
        public InstallationSignatureException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing error as InnerException, so its details travel with this exception.
        /// </summary>
        public InstallationSignatureException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

}
