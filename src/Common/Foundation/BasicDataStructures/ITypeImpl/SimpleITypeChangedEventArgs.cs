/*
 * Gives ITypeChangedEventArgs a concrete internal subclass with no members of its own, so an
 * instance can be created wherever a change notification carries no extra data.
 */
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;


namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "SuppressMessage is ignored by torneTec XAD converter")]
    [System.Runtime.InteropServices.ComVisible(false)]
    class SimpleITypeChangedEventArgs : ITypeChangedEventArgs
    {
    }
}
