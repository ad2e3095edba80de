using System;
using System.Runtime.Serialization;

namespace ZalriLio.Licensing.Client
{
    /// <summary>
    /// This exception will signal that we could not open the registry
    /// </summary>
    class RegistryMissingException : TerminateLicensingException
    {
		/// <summary>
		/// Default constructor which calls TerminateLicensingException's empty constructor
		/// </summary>
        public RegistryMissingException()
        {
        }

		/// <summary>
		/// Constructor which takes the message to display to the end user
		/// </summary>
		/// <param name="message">Message to display to the end user</param>
        public RegistryMissingException(string message) : base(message)
        {
        }

		/// <summary>
		/// Constructor which takes the message to display to the end user
		/// and an inner exception
		/// </summary>
		/// <param name="message">Message to display to the end user</param>
		/// <param name="innerException">Inner exception</param>
        public RegistryMissingException(string message, Exception innerException) 
			: base(message, innerException)
        {
        }

		/// <summary>
		/// Constructor which fills the SerializationInfo and StreamingContext
		/// </summary>
		/// <param name="info">SerializationInfo to pass</param>
		/// <param name="context">StreamingContext to pass</param>
		public RegistryMissingException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
    }
}
