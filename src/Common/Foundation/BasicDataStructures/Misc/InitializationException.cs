using System;
using System.Runtime.Serialization;

namespace torneTec.Common.Foundation.BasicDataStructures.Misc 
{
	/// <summary>
	/// The exception that is thrown when an exception occurred initializing the library.
	/// </summary>
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(false)]
	public class InitializationException : Exception
	{


		public InitializationException()
		{
		}

		public InitializationException(string message)
			: base(message)
		{
		}

		public InitializationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Required so the exception can be deserialized across serialization boundaries.
		/// </summary>
		protected InitializationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
