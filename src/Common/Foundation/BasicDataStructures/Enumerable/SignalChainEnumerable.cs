/*
 * Flattens a signal chain into one sequence. Columns come in index order, then the blocks of each
 * column, and after each block its left and then its right pin forests depth first, with each pin
 * followed by its connections. The two flags chosen at construction turn the left or right pin
 * part off; the one-argument constructor keeps both.
 */
using System.Collections;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructures.Enumerator;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Enumerable
{
	[ComVisible(false)]
	public class SignalChainEnumerable<T> : DisposableBase, IEnumerable<T>
	{
		private ISignalChain<T> m_SignalChain;
		private bool m_LeftHierarchy;
		private bool m_RightHierarchy;

		#region Constructors
		public SignalChainEnumerable(ISignalChain<T> sC)
			: this(sC, true, true)
		{
		}

		public SignalChainEnumerable(ISignalChain<T> sC, bool leftHier, bool rightHier)
		{
			m_SignalChain = sC;
			m_LeftHierarchy = leftHier;
			m_RightHierarchy = rightHier;
		}
		#endregion

		#region  IEnumerable<T>  Members

		public IEnumerator<T> GetEnumerator()
		{
			// The iterator body runs on the first MoveNext, so the column count is read then, once
			// per enumeration.
			int nColumns = m_SignalChain.NumberOfColumns;

			for (int columnIndex = 0; columnIndex < nColumns; columnIndex++)
			{
				IEnumerable<T> blocksOfColumn = m_SignalChain.BlocksOfColumn(columnIndex);
				foreach(T block in blocksOfColumn)
				{
					// Example: a block B with one left pin P connected to C, and no right pins,
					// yields B, P, C.
					yield return block;

					if (this.m_LeftHierarchy)
					{
						// Pins come in the order ForestDepthFirstEnumerable yields them over the
						// block's pin forest.
						IEnumerable<T> leftPins = new ForestDepthFirstEnumerable<T>(m_SignalChain.LeftPinsOfBlock(block));
						foreach (T leftPin in leftPins)
						{
							yield return leftPin;

							IEnumerable<T> connections = m_SignalChain.ConnectionsOfPin(leftPin);
							foreach (T connection in connections)
							{
								yield return connection;
							}
						}
					}

					if (this.m_RightHierarchy)
					{
						IEnumerable<T> rightPins = new ForestDepthFirstEnumerable<T>(m_SignalChain.RightPinsOfBlock(block));
						foreach (T rightPin in rightPins)
						{
							yield return rightPin;

							IEnumerable<T> connections = m_SignalChain.ConnectionsOfPin(rightPin);
							foreach (T connection in connections)
							{
								yield return connection;
							}
						}
					}
				}
			}
		}

		#endregion

		#region  IEnumerable  Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion

		#region Dispose
		public override void Dispose()
		{
			base.Dispose();

			// Releases the chain reference held by this object.
			m_SignalChain = null;
		}
		#endregion
	}
}
