/*
 * Extension that builds a name-value Pair for a message argument; the IMessageHandling receiver is
 * not used, only name and value go to FTuple.Get.
 */
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class MessageHandlingHelper
    {
        public static Pair<string, object> Arg(this IMessageHandling mH, string name, object v)
        {
            return FTuple.Get(name, v);
        }
    }
}
