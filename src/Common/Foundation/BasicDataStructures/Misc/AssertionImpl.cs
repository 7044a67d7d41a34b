/*
 * Builds assertion and debug text of the form "[module] desc: (name, value), (name, value)" in a
 * StringBuilder, with Assert1 adding an "Assertion failed: " prefix; Initialize1 does nothing.
 */
using System.Collections.Generic;
using System.Text;

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
  using FundamentalTypes;
  using System.Runtime.InteropServices;

  [ComVisible(false)]
  public static class AssertionImpl
  {
    public static void Initialize1()
    {
    }

    public static void AddPair(StringBuilder sB, Pair<string, object> p)
    {
      sB.Append("(");
      sB.Append(p.First);
      sB.Append(", ");
      // Append(object) writes the value's ToString, and nothing for null.
      sB.Append(p.Second);
      sB.Append(")");
    }

    public static void AddPairList(StringBuilder sB, IList<Pair<string, object>> args)
    {
      // A null list adds no pairs, leaving the text ending in ": "; module "Net", desc "timeout"
      // and [("port", 80)] give "[Net] timeout: (port, 80)".
      if (args == null)
        return;
      bool first = true;
      foreach (var p in args)
      {
        if (first)
          first = false;
        else
          sB.Append(", ");

        AddPair(sB, p);
      }
    }

    public static void AddMessage(StringBuilder sB, string module, string desc, IList<Pair<string, object>> args)
    {
      sB.Append("[");
      sB.Append(module);
      sB.Append("] ");
      sB.Append(desc);
      sB.Append(": ");
      AddPairList(sB, args);
    }

    public static void Assert1(string module, string desc, IList<Pair<string, object>> args)
    {
      StringBuilder sB = new StringBuilder();
      sB.Append("Assertion failed: ");

      AddMessage(sB, module, desc, args);
    }

    public static void DebugOut1(string module, string desc, IList<Pair<string, object>> args)
    {
      StringBuilder sB = new StringBuilder();

      AddMessage(sB, module, desc, args);
    }
  }
}
