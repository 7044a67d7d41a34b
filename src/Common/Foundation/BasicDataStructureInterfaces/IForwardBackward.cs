using System;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	/// <summary>
	/// Interface for internal use of the Selection concept. It is not possible to define an own interface for local use for all
	/// module and parameter sets. Therefore the exchange of selection objects between observers and the Selection implementing
	/// object (here the Configuration Management uses all objects implementing this interface with a special backward and
	/// forward stack meaning. Details of this stack are based on DIDs current test design requirements.
	/// </summary>
	/// <typeparam name="T">Typically an IID</typeparam>
	[ComVisible(false)]
	public interface IForwardBackward<T>
	{
		/// <summary>
		/// With this method the Selection observers define when to start the history. This means clear all internal stacks and
		/// write the first object as the base version to the history. The history is now empty. After this the first entry is
		/// also the most top of the backward stack.
		/// </summary>
		void Clear();
		/// <summary>
		/// With this method the Selection observer writes a history version and this becomes also the most top for the backward
		/// stack. Before the object was written to the backward stack the forward stack will be cleared.
		/// </summary>
		void Add(T v);
		/// <summary>
		/// This property gives access to the amount of backward values
		/// </summary>
		int BackwardCount { get; }
		/// <summary>
		/// This property gives access to the amount of forward values
		/// </summary>
		int ForwardCount { get; }
		/// <summary>
		/// Move backward or forward individually by 1 step, but up to BackwardCount or ForwardCount.
		/// </summary>
		/// <param name="i">i == 0: do nothing, i negative: move backward, i positive: move forward</param>
		void Move(int i);
		/// <summary>
		/// Random access
		/// </summary>
		T this[int i] { get; }
		/// <summary>
		/// Raised when the history changes.
		/// </summary>
		event VoidFunctor<object, ForwardBackwardChangedEventArgs<T>> Changed;
	}
}
