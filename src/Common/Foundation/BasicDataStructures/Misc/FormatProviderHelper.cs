using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    ///<summary>
    ///==============================================================================
    ///Description
    ///Contains helper functions to work with .Net format providers
    ///  <see cref="System.IFormatProvider"/>
    ///
    ///==============================================================================
    ///</summary>
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public static class FormatProviderHelper
    {
        static System.IFormatProvider m_StandardFormatProvider;

        /// <summary>
        /// Format provider used when no other format provider is given
        /// </summary>
        static public System.IFormatProvider StandardFormatProvider
        {
            get { return m_StandardFormatProvider; }
            set { m_StandardFormatProvider = value; }
        }

        /// <summary>
        /// Runs once, before the first use of any member, so StandardFormatProvider always starts
        /// as this provider until a caller replaces it.
        /// </summary>
        static FormatProviderHelper()
        {
            AddOnFormatProvider formatProvider = new AddOnFormatProvider(null);

            // "...ML(30,10)..."
            formatProvider.AddAdjuster(new Regex(@"ML\((\d+),(\d+)\)"), delegate(Match match, String s)
            {
                GroupCollection subGroups = match.Groups;
                int len = int.Parse(subGroups[1].Value);
                int total = int.Parse(subGroups[2].Value);
                s = StringHelper.LimitLength(s, len, total, "...");
                return s;
            });

            // The setter is public, so a caller replacing it changes the default for every later
            // StandardAdjuster call.
            StandardFormatProvider = formatProvider;
        }

        /// <summary>
        /// If baseFormatProvider is not null, the result is baseFormatProvider
        /// If baseFormatProvider is null, the result is StandardFormatProvider
        /// </summary>
        /// <param name="baseFormatProvider">maybe null</param>
        static public System.IFormatProvider StandardAdjuster(System.IFormatProvider baseFormatProvider)
        {
            if (baseFormatProvider != null)
            {
                return baseFormatProvider;
            }
            else
            {
                return StandardFormatProvider;
            }
        }

        /// <summary>
        /// Generates a scientific format provider for a given format provider.
        /// </summary>
        static public System.IFormatProvider GetScientificFormatProvider(System.IFormatProvider baseFormatProvider)
        {
            return new ScientificFormatProvider(baseFormatProvider);
        }

    }
}
