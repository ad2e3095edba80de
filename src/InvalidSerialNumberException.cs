using System;
using System.Runtime.Serialization;

namespace ZalriLio.Licensing.Client
{
	/// <summary>
	/// This exception is thrown if we find a serial number has been specified but
	/// we find that we are in a trial period.
	/// </summary>
    class InvalidSerialNumberException : LicensingException
    {
		/// <summary>
		/// Default constructor which calls LicensingException's empty constructor
		/// </summary>
		internal InvalidSerialNumberException()
        {
        }

		/// <summary>
		/// Constructor which takes the message to display to the end user
		/// </summary>
		/// <param name="message">Message to display to the end user</param>
		internal InvalidSerialNumberException(string message) : base(message)
        {
        }

		/// <summary>
		/// Constructor which takes the message to display to the end user
		/// and an inner exception
		/// </summary>
		/// <param name="message">Message to display to the end user</param>
		/// <param name="innerException">Inner exception</param>
		internal InvalidSerialNumberException(string message, Exception innerException) 
			: base(message, innerException)
        {
        }

		/// <summary>
		/// Constructor which fills the SerializationInfo and StreamingContext
		/// </summary>
		/// <param name="info">SerializationInfo to pass</param>
		/// <param name="context">StreamingContext to pass</param>
		internal InvalidSerialNumberException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
