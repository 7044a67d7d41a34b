using System.Runtime.InteropServices;
using System.Collections.Generic;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    // Bahavior:
    //   root Steerer helper object has standard implementation, which just distributes to standard MessageLogSystem as client
    //   Steering_Service selects some Steerer (as hierachy subjects children of global root steerer)
    //     and extends the functionlity for
	//       specific mode selecting behavior (log levels),
	//       formatting,
	//       access modelling or diagnosis. 
    [ComVisible(false)]
    public interface ISteerer
    {
        /// <summary>
        /// Each level has an overload with a parent steerer, so messages can be routed through a
        /// hierarchy.
        /// </summary>
        void Trace(string name, params object[] args);
        void Trace(ISteerer parentSteerer, string name, params object[] args);
        void Info(string name, params object[] args);
        void Info(ISteerer parentSteerer, string name, params object[] args);
        void Warning(string name, params object[] args);
		void Warning(ISteerer parentSteerer, string name, params object[] args);
        void Error(string name, params object[] args);
		void Error(ISteerer parentSteerer, string name, params object[] args);
        object Query(string name, params object[] args);
        /// <summary>
        /// Takes its arguments as a collection instead of params.
        /// </summary>
        object QueryValue(string name, System.Collections.ICollection args);
        object QueryValue(ISteerer parentSteerer, string name, System.Collections.ICollection args);
	}
}
