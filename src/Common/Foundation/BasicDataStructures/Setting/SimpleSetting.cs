using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Setting
{
	/// <summary>
	/// A simple setting is composed by a number of functors which resolve the searched value. The 
	/// first functor which has a non-null result determines the result.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class SimpleSetting : ISetting
	{
		/// <summary>
		/// Order matters: functors are asked in the order they were added.
		/// </summary>
		List<Functor<string,object>> m_Functors;
		
		public void AddFunctor(Functor<string,object> f)
		{
			m_Functors.Add(f);
		}
		
		public SimpleSetting()
		{
			m_Functors = new List<Functor<string,object>>();
		}

		#region ISetting implementation

		/// <summary>
		/// Returns the first non-null answer; when no functor knows the name, or none were added,
		/// the result is null.
		/// </summary>
		public object Get(string name)
		{
			object result = null;
			foreach(Functor<string,object> f in m_Functors)
			{
				result = f(name);
				if(result!=null)
				{
					return result;
				}
			}
			return null;
		}

		#endregion
	}
}
