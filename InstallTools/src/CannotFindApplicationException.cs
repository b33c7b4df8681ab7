/*
 * Defines an exception type derived from ModuleManagerException, so catching
 * ModuleManagerException also catches it; each constructor only passes its arguments to the base.
 */
using System;
using System.Runtime.Serialization;

namespace InstallTools
{
    [Serializable]
    class CannotFindApplicationException : ModuleManagerException
    {
        public CannotFindApplicationException()
        {
        }

        public CannotFindApplicationException(string message) : base(message)
        {
        }

        public CannotFindApplicationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds an instance from serialized state by passing it to the base.
        /// </summary>
        protected CannotFindApplicationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
