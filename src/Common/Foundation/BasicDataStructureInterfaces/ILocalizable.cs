/*
 * Offers a try-style lookup that yields a localized object for a property, given static and
 * dynamic environment strings.
 */
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    [ComVisible(false)]
    public interface ILocalizable
    {
        bool TryLocalize(string staticEnv, string dynEnv, string prop, System.Collections.IList addArgs, out object localization);
    }
}
