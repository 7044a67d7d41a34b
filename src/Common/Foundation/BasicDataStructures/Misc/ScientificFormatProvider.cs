/*
 * Formats numbers whose format string starts with S. Values whose decimal exponent lies inside a
 * configurable window keep plain notation; values outside it get engineering notation, with
 * exponents that are multiples of three. Other format strings, and arguments that are not
 * IConvertible, pass through to the base provider unchanged. GetFormat returns the formatter
 * itself, so string.Format routes every argument through Format.
 */
using System;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
  [ComVisible (false)]
  public class ScientificFormatProvider : IFormatProvider, ICustomFormatter
  {
    private IFormatProvider baseFormatProvider;

    public int NumberOfUnchangedPositiveDigits { get; set; }
    public int NumberOfUnchangedNegativeDigits { get; set; }

    public ScientificFormatProvider (IFormatProvider baseFormatProvider)
    {
      NumberOfUnchangedPositiveDigits = 4;
      NumberOfUnchangedNegativeDigits = 4;
      this.baseFormatProvider = baseFormatProvider;
    }

    public object GetFormat (Type formatType)
    {
      return this;
    }

    public string Format (string format, object arg, IFormatProvider formatProvider)
    {
      if (format != null && format.StartsWith ("S"))
      {
        IConvertible convertibleArg = arg as IConvertible;
        if (convertibleArg != null)
        {
          double doubleArg = convertibleArg.ToDouble (baseFormatProvider);
          // exp is the decimal exponent of the value; for example, 12345 gives 4 and 0.002 gives
          // -3.
          int exp = (int)Math.Floor (Math.Log10 (Math.Abs (doubleArg)));
          // A digit count after the S, as in "S2", stands for that many fraction zeros. Any other
          // text, as in "S###", is used as the fraction pattern itself.
          string digits = format.Substring (1);
          int count;
          if (int.TryParse (digits, System.Globalization.NumberStyles.None, null, out count))
            digits = new string ('0', count);

          // With the defaults the plain window is exponents -4 through 3, that is magnitudes from
          // 0.0001 up to below 10000.
          if (exp < -NumberOfUnchangedNegativeDigits || exp >= NumberOfUnchangedPositiveDigits)
          {
            int numberOfDigits = 3;

            // mod is the exponent's position within its group of three, made non-negative: exp 4
            // gives 1, -3 gives 0 and -5 gives 1. The pattern reserves that many extra integer
            // digits, so 12345 with "S2" uses "#0.00E+00".
            int mod = exp % numberOfDigits;
            if (mod < 0)
              mod += numberOfDigits;

            string postFix = "E+00";
            // With the default window, exponents 0 to 2 never reach this branch. Dropping the
            // exponent for them matters only when NumberOfUnchangedPositiveDigits is 3 or less.
            if (doubleArg == 0 || (exp >= 0 && exp <= 2))
              postFix = "";

            string convFormat = null;
            switch (mod)
            {
              case 0: convFormat = "0." + digits + postFix; break;
              case 1: convFormat = "#0." + digits + postFix; break;
              case 2: convFormat = "##0." + digits + postFix; break;
            }

            return doubleArg.ToString (convFormat, baseFormatProvider);
          }
          else
          {
            // The plain pattern has many optional integer digits, one optional fraction digit per
            // leading zero (-exp of them when exp is negative, none otherwise), and then the
            // requested digits. For example, 0.002 with "S2" gives "################0.###00".
            System.Text.StringBuilder sB = new System.Text.StringBuilder ();
            sB.Append ("################0.");
            for (int i = -exp; i > 0; i--)
              sB.Append ("#");
            sB.Append (digits);
            format = sB.ToString ();
            arg = doubleArg;
          }
        }
      }

      // Reached both on pass-through and from the plain branch, which has already replaced format
      // and arg.
      string useFormat = "{0}";
      if (format != null)
        useFormat = "{0:" + format + "}";
      return string.Format (baseFormatProvider, useFormat, arg);
    }
  }
}
