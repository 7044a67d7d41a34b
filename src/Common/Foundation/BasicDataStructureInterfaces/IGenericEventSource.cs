/*
 * Exposes only a Changed event whose handlers receive a sender of type TSender and arguments of
 * type TEventArgs.
 */
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    [ComVisible(false)]
    public interface IGenericEventSource<TSender, TEventArgs>
    {
        event VoidFunctor<TSender, TEventArgs> Changed; 

    }
}
