using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	/// <summary>
	/// This interface is used to implement selection client. There is no base class provided and for all DIDcore classes to implement
	/// selection possibilities an additional implementation structure can be generated for derived classes. Alternatively the
	/// DIDCore classes are not changed, but temporary DIDcore object models are decorated with the implementation of this interface.
	/// For the interface itself the same semantics as you take it from ASP.NET for example HttpContext are expected.
	/// To avoid confusion the name Context is not used in this interface, instead Tag is used.
	/// </summary>
	/// <seealso cref="IMessageContextStack">IMessageContextStack</seealso>
	/// <seealso cref="IMessageContext">IMessageContext</seealso>
	[ComVisible(false)]
	public interface IMessageHandling
	{
		/// <summary>
		/// Creates complete new context for the usage of a string based tag. Corresponding message log system usually allows to set messages with tags just on
		/// client side. This provides static designtime definitions for this tags and has to be overwritten at runtime, typically by configuration management.
		/// 
		/// The internal message context stack is set up, so there is a new entry of a new empty message context and the corresponding tag table is filled with
		/// named arguments matching the string tags. Named arguments are ignored if the corresponding string tags are missing, and the values of the named
		/// arguments possibly are type checked.
		/// </summary>
		void CreateContext1(string label, IList<Pair<string, object>> namedArgs);
		/// <summary>
		/// Params form of CreateContext1 with the same semantics.
		/// </summary>
		void CreateContext(string label, params Pair<string, object>[] namedArgs);
		/// <summary>
		/// Reads the top of the context stack for the label without removing it.
		/// </summary>
		IMessageContext PeekContext1(string label, IList<Pair<string, object>> namedArgs);
		IMessageContext PeekContext(string label, params Pair<string, object>[] namedArgs);
		/// <summary>
		/// Removes the top context for the label; pairs with PushContext and CreateContext.
		/// </summary>
		void PopContext1(string label, IList<Pair<string, object>> namedArgs);
		void PopContext(string label, params Pair<string, object>[] namedArgs);
		/// <summary>
		/// Places a given context on the stack for the label.
		/// </summary>
		void PushContext1(string label, IMessageContext context, IList<Pair<string, object>> namedArgs);
		void PushContext(string label, IMessageContext context, params Pair<string, object>[] namedArgs);
		/// <summary>
		/// Returns the whole stack for the label, for example to hand it to another thread.
		/// </summary>
		IMessageContextStack GetCurrentMessageContextStack(string label);
		/// <summary>
		/// Replaces the stack for the label with the one given.
		/// </summary>
		void SetMessageContextStack(string label, IMessageContextStack msgCxtStack);
		void Info1(string label, IList<Pair<string, object>> namedArgs);
		void Info(string label, params Pair<string, object>[] namedArgs);
		void Trace1(string label, IList<Pair<string, object>> namedArgs);
		void Trace(string label, params Pair<string, object>[] namedArgs);
		/// <summary>
		/// Runs the functor asynchronously with the forwarded message stack for the label.
		/// </summary>
		IAsyncResult BeginInvokeForwardMessageStack(string label, VoidFunctor f, AsyncCallback asyncCallback);
		/// <summary>
		/// Makes sure that for a tag label 1st the forwarded message stack, then the internal message stack and finally the static default message context
		/// initiates values, typically what you expect if a thread hast just been started or previously used thread data have to be added again (e.g. ASP.NET Request processing).
		/// </summary>
		void InitializeThread1(string label, IList<Pair<string, object>> namedArgs);
		/// <summary>
		/// Params form of InitializeThread1 with the same semantics.
		/// </summary>
		void InitializeThread(string label, params Pair<string, object>[] namedArgs);
	}
}
