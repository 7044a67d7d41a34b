/*
 * Base exception carrying two kinds of extra data. Positional arguments are fixed at construction
 * and exposed as a read-only sequence. A name-to-value map can be filled after the exception is
 * created. A named lookup returns null for a missing name, so a stored null and an absent name
 * look the same.
 */
namespace torneTec.Common.Foundation.FundamentalTypes
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.InteropServices;
	using System.Runtime.Serialization;

	/// <summary>
	/// Basic exception type for exception that should be able to hold
	/// additional information.
	/// Provides support for additional arguments (positional and
	/// name/value)
	/// </summary>
	[ComVisible (false)]
	public class ExceptionBase : Exception
	{
		private object[] m_AddArgs;
		private IDictionary<String, Object> m_NamedArgs = new Dictionary<String, Object> ();

		[SuppressMessage ("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "2", Justification = "addArgs is allowed to be zero length array.")]
		public ExceptionBase (string message, Exception innerException, params object[] addArgs)
			: base (message, innerException)
		{
			m_AddArgs = addArgs;
		}

		/// <summary>
		/// Only the base exception state comes from info; the positional arguments come from
		/// addArgs, and the named map starts empty.
		/// </summary>
		public ExceptionBase (SerializationInfo info, StreamingContext context, params object[] addArgs)
			: base (info, context)
		{
			m_AddArgs = addArgs;
		}

		/// <summary>
		/// Returns the array that was passed in, not a copy; it is null if null was passed
		/// explicitly for addArgs.
		/// </summary>
		public IEnumerable<object> AdditionalArguments
		{
			get { return m_AddArgs; }
		}

		public void SetNamedArgument (string name, object value)
		{
			// Indexer assignment adds or overwrites, so setting the same name twice keeps the last
			// value.
			m_NamedArgs[name] = value;
		}

		public object GetNamedArgument (string name)
		{
			if (!m_NamedArgs.ContainsKey (name))
				return null;

			return m_NamedArgs[name];
		}
	}
}
