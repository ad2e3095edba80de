using System;
using System.Runtime.Serialization;

namespace ZalriLio.Licensing.Client
{
    /// <summary>
	/// This exception may be caught, allowing the app to run.
    /// <para>It may be thrown from, e.g.:</para>
    /// <list>
    /// <item>Not having a valid serial number</item>
    /// <item>Not connected to the internet (if reseller)</item>
    /// <item>Not connected to the internet and we've run out of stored activations</item>
    /// </list>
    /// </summary>
    class LicensingException : ApplicationException
    {
		/// <summary>
		/// Default constructor which calls ApplicationException's empty constructor
		/// </summary>
        public LicensingException()
        {
        }

		/// <summary>
		/// Constructor which takes the message to display to the end user
		/// </summary>
		/// <param name="message">Message to display to the end user</param>
        public LicensingException(string message) : base(message)
        {
        }

		/// <summary>
		/// Constructor which takes the message to display to the end user
		/// and an inner exception
		/// </summary>
		/// <param name="message">Message to display to the end user</param>
		/// <param name="innerException">Inner exception</param>
        public LicensingException(string message, Exception innerException) 
			: base(message, innerException)
        {
        }

		/// <summary>
		/// Constructor which fills the SerializationInfo and StreamingContext
		/// </summary>
		/// <param name="info">SerializationInfo to pass</param>
		/// <param name="context">StreamingContext to pass</param>
		public LicensingException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
    }
}
