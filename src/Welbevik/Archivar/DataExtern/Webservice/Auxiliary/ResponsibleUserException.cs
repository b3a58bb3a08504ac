using System;
using System.Runtime.CompilerServices;


namespace Welbevik.Archivar.DataExtern.Webservice.Auxiliary
{
    /// <summary>
    /// Exception for exceptions that occured during execution of a command
    /// by the implementing person as 'Responsible user'.
    /// </summary>
    public class ResponsibleUserException : Exception
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ResponsibleUserException() : base()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">A message.</param>
        public ResponsibleUserException(string message) : base(message)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">A message.</param>
        /// <param name="inner">The inner exception.</param>
        public ResponsibleUserException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
