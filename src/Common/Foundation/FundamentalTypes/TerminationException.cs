/*
 * An ExceptionBase subtype that adds nothing; its one constructor passes message, inner exception
 * and positional arguments straight to the base.
 */
namespace torneTec.Common.Foundation.FundamentalTypes
{
	using System;
	using System.Runtime.InteropServices;

	[ComVisible (false)]
	public class TerminationException : ExceptionBase
	{
		public TerminationException (string message, Exception innerException, params object[] addArgs)
			: base (message, innerException, addArgs)
		{
		}
	}
}
