/*
 * Hands out int handles from a counter; each IntHandleTranslator gets its own generator, so its
 * handles count up from 1.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;


namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class IntHandleGenerator
	{
		public int m_Counter = 0;

		public int Apply<T>(T t)
		{
			// Pre-increment makes the first handle 1; the argument is not used.
			return ++m_Counter;
		}
	}

	[System.Runtime.InteropServices.ComVisible(false)]
	public class IntHandleTranslator<T> : HandleTranslator<T, int>
	{
		public IntHandleTranslator()
			: base(new IntHandleGenerator().Apply)
		{
		}
	}
}
