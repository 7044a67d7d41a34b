/*
 * Lets markers in a format string trigger text rewrites after normal formatting. GetFormat returns
 * this instance for any requested type, so composite formatting sends each placeholder to Format.
 * Format strips the first match of each registered regex from the format, formats the argument
 * with the rest and the base provider, then runs the matched adjusters over the resulting text.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
  using torneTec.Common.Foundation.BasicDataStructureInterfaces;
  using System;
  using System.Runtime.InteropServices;

  [ComVisible(false)]
  public class AddOnFormatProvider : IFormatProvider, ICustomFormatter
  {
    IFormatProvider baseFormatProvider;
    public AddOnFormatProvider(IFormatProvider baseFormatProvider)
    {
      this.adjusters = new List<Tuple<Regex, Functor<Match, string, string>>>();
      this.baseFormatProvider = baseFormatProvider;
    }

    public void AddAdjuster(Regex regex, Functor<Match, string, string> adjuster)
    {
      this.adjusters.Add(Tuple.Create(regex, adjuster));
    }
    IList<Tuple<Regex, Functor<Match, string, string>>> adjusters;

    public object GetFormat(Type formatType)
    {
      return this;
    }

    public string Format(string format, object arg, IFormatProvider formatProvider)
    {
      List<Tuple<Match, Functor<Match, string, string>>> adjusterMatches = new List<Tuple<Match, Functor<Match, string, string>>>();
      if (format != null)
      {
        foreach (var adjuster in this.adjusters)
        {
          Match m = adjuster.Item1.Match(format);
          if (m.Success)
          {
            adjusterMatches.Add(Tuple.Create(m, adjuster.Item2));
            // Later patterns search the already shortened format, and the base formatter never
            // sees the marker; with pattern "U", format "N2U" is passed on as "N2".
            format = format.Substring(0, m.Index) + format.Substring(m.Index + m.Length);
          }
        }
        // Adjusters run in reverse registration order, each taking its own Match and the text
        // produced so far.
        adjusterMatches.Reverse();
      }
      else
      {
        format = "";
      }

      string res = null;
      IFormattable f_arg = arg as IFormattable;
      if (f_arg != null)
        res = f_arg.ToString(format, this.baseFormatProvider);
      else
      {
        if (arg == null)
          res = "";
        else
          res = arg.ToString();
      }

      foreach (var p in adjusterMatches)
      {
        res = p.Item2.Invoke(p.Item1, res);
      }

      return res;
    }
  }
}
