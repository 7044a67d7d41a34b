using System;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    ///<summary>
    ///==============================================================================
    ///Description
    ///Helper for .Net enums marked by <see cref="System.FlagsAttribute"/>
    ///
    ///==============================================================================
    ///</summary>
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public static class FlagEnumHelper
    {
        /// <summary>
        /// Checks if a value of a .Net enum (denoted with <see cref="System.FlagsAttribute"/>) is a legal combination of its fields
        /// </summary>
        static public bool IsLegalFlagValue(Type enumType, Enum v)
        {

            Type underlyingType = enumType.GetEnumUnderlyingType();

            // Converting through the underlying type first lets every integral enum be read as a
            // long; for example a byte value 5 becomes 5L.
            long vValue = (long)Convert.ChangeType(Convert.ChangeType(v, underlyingType), typeof(long));
            long set = 0;

            // Bits set in v but owned by no field are never added to set, so such values return
            // false.
            foreach (Enum f in Enum.GetValues(enumType))
            {
                // HasFlag is true for a zero-valued field too, which adds nothing to set.
                if (v.HasFlag(f))
                {
                    long fValue = (long)Convert.ChangeType(Convert.ChangeType(f, underlyingType), typeof(long));
                    set |= fValue;
                    // With Read=1 and Write=2, v=3 is reached after both fields; v=4 never matches
                    // and returns false.
                    if (set == vValue)
                    {
                        //
                        // the whole set is fine, number never grows after this point
                        //
                        return true;
                    }
                }
            }
            //
            // v is not a combination of "f"s
            //
            return false;
        }
    }
}
