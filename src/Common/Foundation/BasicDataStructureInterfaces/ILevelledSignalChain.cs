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
	public interface ILevelledSignalChain<T>
	{
		/// <summary>
		/// The number of columns of a SignalChain
		/// </summary>
		int NumberOfColumns { get; }

		/// <param name="c">Number of the column counted from the left; 0 is the first</param>
		/// <returns>All blocks of a column</returns>
		IEnumerable<T> BlocksOfColumn(int c);

		/// <param name="b">A block</param>
		/// <returns>All pins of the left side of a block forming a subtree of pins per level</returns>
		ILevelledForest<T> LeftPinsOfBlock(T b);
		/// <param name="b">A block</param>
		/// <returns>All pins of the right side of a block forming a subtree of pins per level</returns>
		ILevelledForest<T> RightPinsOfBlock(T b);
		/// <param name="p">A Pin</param>
		/// <returns>All conncetions of a pin</returns>
		IEnumerable<T> ConnectionsOfPin(T p);
		/// <param name="cnct">A Connection</param>
		/// <returns>All pins of a connection</returns>
		IEnumerable<T> PinsOfConnection(T cnct);
		/// <summary>
		/// Maps any pin to its direction flags.
		/// </summary>
		IFunction<T, IPinDirection> PinDirectionFunction { get; }
		/// <summary>
		/// Raised when the levelled signal chain changes.
		/// </summary>
		event VoidFunctor<ILevelledSignalChain<T>, LevelledSignalChainChangedEventArgs<T>> Changed;
	}
}
