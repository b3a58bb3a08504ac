using System;


namespace Welbevik.Archivar.DataExtern.Webservice.Auxiliary
{
    /// <summary>
    /// Exception for exceptions that occured during execution of a command by a
    /// pre-configured webservice user.
    /// </summary>
    public class WebserviceException : Exception
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public WebserviceException() : base()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">A message.</param>
        public WebserviceException(string message) : base(message)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">A message.</param>
        /// <param name="inner">The inner exception.</param>
        public WebserviceException(string message, Exception inner) : base(
            message, inner)
        {
        }
    }
}
