/*
 * Describes the direction flags of a pin (in, out, bus, power, reference) and offers shared,
 * lazily created instances for the common combinations. The static getters create their instance
 * on first read and keep it until Reset clears it or a setter replaces it. Create maps a numeric
 * code to a fresh instance, and RegisterIType installs a parser that maps names to the shared
 * instances. Equality and hashing compare the five flags, so a fresh instance equals the shared
 * one with the same flags. ToString delegates to a replaceable static function.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    /// <summary>
    /// Extended version of IPinDirection
    /// </summary>
    [ComVisible(false)]
    public class PinDirection : IPinDirection
    {
        #region public static methds

        /// <summary>
        /// Registers, under the given name, a type whose string parser accepts in, out, inout,
        /// reference and undefined in any letter case and returns null for any other text. The
        /// parser reads the static properties each time it runs, so after Reset it returns the
        /// newly created instances.
        /// </summary>
        public static void RegisterIType (string name)
        {
            var nameType = new SimpleType();
            nameType.StringToValueFunctor = s =>
            {
                s = s.ToLower();
                switch (s)
                {
                    case "in":
                        return InDirection;
                    case "out":
                        return OutDirection;
                    case "inout":
                        return InOutDirection;
                    case "reference":
                        return ReferenceDirection;
                    case "undefined":
                        return UndefinedDirection;
                }

                return null;
            };
            nameType.ChangedWrapper.IgnoreEventHandlers = true;
            ITypeServicePoint.SetTypeForName(name, nameType);
        }

        /// <summary>
        /// Maps a numeric code to a new, unshared instance: 1 is in, 2 is out, 3 is in and out, 4
        /// is reference, and 8 also gives in and out. Any other value, including 0, leaves every
        /// flag false, so the result equals UndefinedDirection.
        /// </summary>
        public static IPinDirection Create (int direction)
        {
            var pinDirection = new PinDirection();

            switch (direction)
            {
                case 1:
                    pinDirection.IsIn = true;
                    break;
                case 2:
                    pinDirection.IsOut = true;
                    break;
                case 3:
                    pinDirection.IsIn = true;
                    pinDirection.IsOut = true;
                    break;
                case 4:
                    pinDirection.IsReference = true;
                    break;
                case 8:
                    pinDirection.IsIn = true;
                    pinDirection.IsOut = true;
                    break;
            }

            return pinDirection;
        }

        /// <summary>
        /// Clears every cached shared instance and the ToString function, so the next read of each
        /// property creates a fresh default. References obtained earlier are then no longer the
        /// shared ones, though they still compare equal by their flags.
        /// </summary>
        public static void Reset ()
        {
            InDirection = null;
            OutDirection = null;
            InOutDirection = null;
            ReferenceDirection = null;
            UndefinedDirection = null;
            ToStringFunctionStatic = null;
        }
        #endregion

        #region Public Properties

        private static IPinDirection s_InDirection;

        /// <summary>
        /// Created on first read and kept until Reset or the setter replaces it. Setting null makes
        /// the next read create a new instance.
        /// </summary>
        public static IPinDirection InDirection
        {
            get
            {
                if (s_InDirection == null)
                    s_InDirection = new PinDirection { IsIn = true };

                return s_InDirection;
            }
            set => s_InDirection = value;
        }

        private static IPinDirection s_OutDirection;

        public static IPinDirection OutDirection
        {
            get
            {
                if (s_OutDirection == null)
                    s_OutDirection = new PinDirection { IsOut = true };

                return s_OutDirection;
            }
            set => s_OutDirection = value;
        }

        private static IPinDirection s_InOutDirection;

        public static IPinDirection InOutDirection
        {
            get
            {
                if (s_InOutDirection == null)
                    s_InOutDirection = new PinDirection { IsIn = true, IsOut = true };
                return s_InOutDirection;
            }
            set => s_InOutDirection = value;
        }

        private static IPinDirection s_ReferenceDirection;

        public static IPinDirection ReferenceDirection
        {
            get
            {
                if (s_ReferenceDirection == null)
                    s_ReferenceDirection = new PinDirection { IsReference = true };

                return s_ReferenceDirection;
            }
            set => s_ReferenceDirection = value;
        }

        private static IPinDirection s_UndefinedDirection;

        /// <summary>
        /// The undefined direction is an instance with every flag false.
        /// </summary>
        public static IPinDirection UndefinedDirection
        {
            get
            {
                if (s_UndefinedDirection == null)
                    s_UndefinedDirection = new PinDirection();

                return s_UndefinedDirection;
            }
            set => s_UndefinedDirection = value;
        }

        /// <summary>
        /// Shared by all instances. ToString uses whatever function is stored here, and it defaults
        /// to PinDirectionValiator.PinDirectionToString.
        /// </summary>
        private static IFunction<IPinDirection, string> s_ToStringFunction;

        /// <summary>
        /// to string function
        /// </summary>
        public static IFunction<IPinDirection, string> ToStringFunctionStatic
        {
            get
            {
                if (s_ToStringFunction == null)
                    s_ToStringFunction =
                        new SimpleFunction<IPinDirection, string>(PinDirectionValiator.PinDirectionToString);

                return s_ToStringFunction;
            }
            set => s_ToStringFunction = value;
        }
        #endregion

        #region public methods
        
        /// <summary>
        /// equal implementation
        /// </summary>
        public override bool Equals(object obj)
        {
            // Accepts any IPinDirection, not only this class, and compares it flag by flag. Null
            // or any other type gives false.
            var otherPinDirection = obj as IPinDirection;

            if (otherPinDirection == null)
                return false;

            return IsIn == otherPinDirection.IsIn
                   && IsOut == otherPinDirection.IsOut
                   && IsBus == otherPinDirection.IsBus
                   && IsPower == otherPinDirection.IsPower
                   && IsReference == otherPinDirection.IsReference;
        }

        /// <summary>
        /// Identical references, including two nulls, are equal. The cast to object makes the null
        /// test a reference comparison; writing pD1 == null would call this operator again. A null
        /// left side with a non-null right side is unequal, and a non-null left side falls to
        /// Equals, which rejects a null right side.
        /// </summary>
        public static bool operator == (PinDirection pD1, PinDirection pD2)
        {
            if (ReferenceEquals(pD1, pD2))
                return true;

            // c# ==
            if (((object)pD1) == null)
                return false;


            //c# equals
            return pD1.Equals(pD2);
        }

        public static bool operator != (PinDirection nT1, PinDirection nT2)
        {
            return !(nT1 == nT2);
        }

        /// <summary>
        /// Each flag adds a distinct power of two, so the hash is a bit mask from 0 to 31 and equal
        /// flag sets always hash alike, as Equals requires. For example, in and out give 1 + 2 = 3.
        /// </summary>
        public override int GetHashCode()
        {
            var hashcode = 0;
            if (IsIn)
                ++hashcode;
            if (IsOut)
                hashcode += 2;
            if (IsBus)
                hashcode += 4;
            if (IsPower)
                hashcode += 8;
            if (IsReference)
                hashcode += 16;

            return hashcode;
        }

        /// <summary>
        /// convert to string 
        /// </summary>
        public override string ToString()
        {
            // Goes through the static property, so the default function is created on demand and a
            // replaced function applies to every instance.
            return ToStringFunctionStatic.Apply(this);
        }
        #endregion

        #region Private Fields

        private bool m_IsIn;
        private bool m_IsOut;
        private bool m_IsBus;
        private bool m_IsPower;
        private bool m_IsReference;
        #endregion

        #region Public Properties

        public bool IsIn
        {
            get => m_IsIn;
            set => m_IsIn = value;
        }

        public bool IsOut
        {
            get => m_IsOut;
            set => m_IsOut = value;
        }

        public bool IsBus
        {
            get => m_IsBus;
            set => m_IsBus = value;
        }

        public bool IsPower
        {
            get => m_IsPower;
            set => m_IsPower = value;
        }

        public bool IsReference
        {
            get => m_IsReference;
            set => m_IsReference = value;
        }
        #endregion
    }
}
