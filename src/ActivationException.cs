/*
 * Carries an activation failure as a licensing exception, with a flag telling whether it arose
 * from a connection error. Only the constructor that takes the flag can set it. Every other
 * constructor leaves it false, and the internal ConnectionError property reads it back.
 */
using System;
using System.Runtime.Serialization;

namespace ZalriLio.Licensing.Client
{
    class ActivationException : LicensingException
    {
		private readonly bool m_fConnectionError;

		public ActivationException()
        {
			m_fConnectionError = false;
        }

        public ActivationException(string message) : base(message)
        {
			m_fConnectionError = false;
        }

		public ActivationException(string message, bool fConnectionError) : base(message)
		{
			m_fConnectionError = fConnectionError;
		}

		public ActivationException(string message, Exception innerException) 
			: base(message, innerException)
        {
			m_fConnectionError = false;
        }

		public ActivationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			m_fConnectionError = false;
		}

        internal bool ConnectionError
        {
            get
            {
                return m_fConnectionError;
            }
        }
    }
}
