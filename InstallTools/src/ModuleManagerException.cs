using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace InstallTools
{
    // ALWAYS add these constructors in your custom exception
    // so that developers can still use proper approach doing try..catch

    [Serializable]
    class ModuleManagerException : Exception
    {
        public ModuleManagerException()
        {  }

        public ModuleManagerException(string message)
            : base(message)
        {   }

        public ModuleManagerException(string message, Exception innerException)
            : base(message, innerException)
        {   }

        /// <summary>
        /// Used only when the runtime deserializes the exception. Together with [Serializable], it
        /// lets a formatter rebuild the message and inner exception; without it, deserialization
        /// fails.
        /// </summary>
        protected ModuleManagerException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
          : base(info, context)
        {   }
    } 
}
