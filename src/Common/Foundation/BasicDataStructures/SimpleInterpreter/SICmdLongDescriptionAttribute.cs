/*
 * Attribute that holds a command's long description text and exposes it read-only through
 * Description.
 */
using System;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;

namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
  [global::System.Runtime.InteropServices.ComVisible(false)]
  public class SICmdLongDescriptionAttribute : global::System.Attribute
  {
    private string m_Description;

    public string Description
    {
      get
      {
        return m_Description;
      }
    }

    /// <summary>
    /// Stores the text exactly as given, without trimming or checks.
    /// </summary>
    public SICmdLongDescriptionAttribute( string desc )
    {
      this.m_Description = desc;
    }
  }
}
