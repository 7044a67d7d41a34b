using System.Text;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// Some static methonds to work with the IPinDirection interface.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class PinDirectionValiator
    {
        /// <summary>
        /// Null means the default formatting is used.
        /// </summary>
        private static Functor<IPinDirection, string> m_PinDirectionToStringFunctor = null;

        /// <summary>
        /// A functor that converts an IPinDirection instance to a str
        /// </summary>
        public static Functor<IPinDirection, string> PinDirectionToStringFunctor
        {
            get { return PinDirectionValiator.m_PinDirectionToStringFunctor;}
            set { PinDirectionValiator.m_PinDirectionToStringFunctor = value; }
        }

        /// <summary>
        /// Converts the direction to a string. Calls the functor above, if set. Otherwise the PinDirectionToStringDefault method.
        /// </summary>
        public static string PinDirectionToString(IPinDirection pD)
        {
            // Read once into a local, so a concurrent reset to null cannot slip in between the
            // check and the call.
            Functor<IPinDirection, string> f = PinDirectionToStringFunctor;
            if (f != null)
                return f.Invoke(pD);
            else
                return PinDirectionToStringDefault(pD);
        }

        /// <summary>
        /// Helpher methods that puts several properties of a direction into a StringBuilder.
        /// </summary>
        public static void AppendString(StringBuilder sB, string v, ref bool first)
        {
            // Writes ", " before every value except the first.
            if (first)
                first = false;
            else
                sB.Append(", ");
            sB.Append(v);
        }

        /// <summary>
        /// Converts an IPinDirection instance to a string.
        /// </summary>
        public static string PinDirectionToStringDefault(IPinDirection pD)
        {
            // Flags appear in the fixed order In, Out, Bus, Power, Reference; a direction with
            // both in and out gives "In, Out", and one with no flags gives an empty string.
            StringBuilder sB = new StringBuilder();
            bool first = true;
            if (pD.IsIn)
                AppendString(sB, "In", ref first);
            if (pD.IsOut)
                AppendString(sB, "Out", ref first);
            if (pD.IsBus)
                AppendString(sB, "Bus", ref first);
            if (pD.IsPower)
                AppendString(sB, "Power", ref first);
            if (pD.IsReference)
                AppendString(sB, "Reference", ref first);
            return sB.ToString();
        }

        /// <summary>
        /// Runs a validation on the to IPinDirection instances.
        /// </summary>
        public static bool Validate(IPinDirection d1, IPinDirection d2)
        {
            // A null direction counts as valid, so pins with unknown direction are not rejected.
            if (d1 == null || d2 == null)
                return true;
            // Valid only when one side is an input and the other an output, and both agree on Bus
            // and on Power; Reference is not compared.
            if ((d1.IsIn && d2.IsOut || d1.IsOut && d2.IsIn) && d1.IsBus == d2.IsBus && d1.IsPower == d2.IsPower)
                return true;
            return false;
        }
        
        /// <summary>
        /// Runs a validation on the to pins taking the directions from a signal chain.
        /// </summary>
        public static bool Validate<T>(ISignalChain<T> sC, T pin1, T pin2)
        {
            // Without a signal chain or a direction function nothing can be checked, so the pair
            // is rejected.
            if (sC == null)
                return false;
            IFunction<T, IPinDirection> pinDirGetterFunction = sC.PinDirectionFunction;
            if (pinDirGetterFunction == null)
                return false;
            IPinDirection pD1 = pinDirGetterFunction.Apply(pin1);
            IPinDirection pD2 = pinDirGetterFunction.Apply(pin2);
            return Validate(pD1, pD2);
        }
    }
}
