/*
 * Returns its argument unchanged through a static Apply. It implements no functor interface, so it
 * is passed as a method group rather than as an instance, and Dispose only calls the base.
 */
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

#pragma warning disable 0067

namespace torneTec.Common.Foundation.BasicDataStructures.Functor
{
    [ComVisible(false)]
    public class Identity<T> : DisposableBase
    {
        public static T Apply(T t)
        {
            return t;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
