using System;
using System.Collections.Generic;
using torneTec.Common.Foundation.GUIInterfaces;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIDataStructures.CopyPasteHelper
{
	/// <summary>
	/// A simple result implementation, implementing the IOperationResult interface.
	/// </summary>
	[ComVisible(false)]
	public class SimpleOperationResult : IOperationResult
	{
		/// <summary>
		/// Parameters keyed by arbitrary objects; keys compare by their own Equals and GetHashCode.
		/// </summary>
		Dictionary<Object, Object> m_Parameter;

    /// <summary>
    /// Sets a parameter into this operation result.
    /// </summary>
    /// <param name="key">Key to bind value to.</param>
    /// <param name="parameter">Value to bind key to.</param>
    public void SetParameter(Object key, Object parameter)
    {
      // Replaces any earlier value for the same key; a null key throws.
      m_Parameter[key] = parameter;
    }

		/// <summary>
		/// Creates a new simple operation result.
		/// </summary>
		public SimpleOperationResult()
		{
			m_Parameter = new Dictionary<object, object>();
		}

    /// <summary>
    /// Returns a parameter as a result of this operation.
    /// </summary>
    /// <param name="key">Key to return parameter for.</param>
    /// <returns>Parameter or null, if not set.</returns>
		public Object Parameter(Object key)
		{
			// A missing key gives null, so a stored null and an absent key look the same.
			if (m_Parameter.ContainsKey(key))
				return m_Parameter[key];

			return null;
		}
	}
}
