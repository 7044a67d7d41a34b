using System.Runtime.InteropServices;
using System.Collections.Generic;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	/// <summary>
	/// A SignalChain is a structure containing 
	/// </summary>
	/// <typeparam name="T">Typically an IID</typeparam>
	[ComVisible(false)]
	public interface ISignalChain<T>
	{
		/// <summary>
		/// The number of columns of a SignalChain
		/// </summary>
		int NumberOfColumns { get; }

		/// <param name="c">Number of the column counted from the left; 0 is the first</param>
		/// <returns>All blocks of a column</returns>
		IEnumerable<T> BlocksOfColumn(int c);
		/// <param name="eN">Column numbers counted from the left</param>
		IEnumerable<IEnumerable<T>> BlocksOfColumn(IEnumerable<int> eN);

		/// <param name="b">A block</param>
		/// <returns>All pins of the left side of a block forming a subtree of pins per level</returns>
		IForest<T> LeftPinsOfBlock(T b);
		/// <summary>
		/// Batch form; one forest per block, in input order.
		/// </summary>
		IEnumerable<IForest<T>> LeftPinsOfBlock(IEnumerable<T> eN);
		/// <param name="b">A block</param>
		/// <returns>All pins of the right side of a block forming a subtree of pins per level</returns>
		IForest<T> RightPinsOfBlock(T b);
		/// <summary>
		/// Batch form; one forest per block, in input order.
		/// </summary>
		IEnumerable<IForest<T>> RightPinsOfBlock(IEnumerable<T> eN);
		/// <param name="p">A Pin</param>
		/// <returns>All conncetions of a pin</returns>
		IEnumerable<T> ConnectionsOfPin(T p);
		/// <summary>
		/// Batch form; one connection sequence per pin, in input order.
		/// </summary>
		IEnumerable<IEnumerable<T>> ConnectionsOfPin(IEnumerable<T> eN);
		/// <param name="cnct">A Connection</param>
		/// <returns>All pins of a connection</returns>
		IEnumerable<T> PinsOfConnection(T cnct);
		/// <summary>
		/// Batch form; one pin sequence per connection, in input order.
		/// </summary>
		IEnumerable<IEnumerable<T>> PinsOfConnection(IEnumerable<T> eN);
		/// <summary>
		/// Maps any pin to its direction flags.
		/// </summary>
		IFunction<T, IPinDirection> PinDirectionFunction { get; }
		/// <summary>
		/// Raised when the signal chain changes.
		/// </summary>
		event VoidFunctor<ISignalChain<T>, SignalChainChangedEventArgs<T>> Changed;
	}
}
