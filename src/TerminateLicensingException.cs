using System;
using System.Runtime.Serialization;

namespace ZalriLio.Licensing.Client
{
    /// <summary>
    /// This exception will terminate all licensing attempts
    /// </summary>
    class TerminateLicensingException : ApplicationException
    {
		/// <summary>
		/// Default constructor which calls ApplicationException's empty constructor
		/// </summary>
        public TerminateLicensingException()
        {
        }

		/// <summary>
		/// Constructor which takes the message to display to the end user
		/// </summary>
		/// <param name="message">Message to display to the end user</param>
        public TerminateLicensingException(string message) 
			: base(message)
        {
        }

		/// <summary>
		/// Constructor which takes the message to display to the end user
		/// and an inner exception
		/// </summary>
		/// <param name="message">Message to display to the end user</param>
		/// <param name="innerException">Inner exception</param>
        public TerminateLicensingException(string message, Exception innerException) 
			: base(message, innerException)
        {
        }

		/// <summary>
		/// Constructor which fills the SerializationInfo and StreamingContext
		/// </summary>
		/// <param name="info">SerializationInfo to pass</param>
		/// <param name="context">StreamingContext to pass</param>
		public TerminateLicensingException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
    }
}
