using System;
using System.Runtime.Serialization;

namespace torneTec.SetupGen.Helpers.Arp.Exceptions
{
  /// <summary>
  /// An exception with general ARP access issues.
  /// </summary>
  [Serializable()]
  public class ArpAccessException : Exception
  {
    /// <summary>
    /// The standard exception constructors, so the type can be thrown and wrapped like any other
    /// exception.
    /// </summary>
    public ArpAccessException() : base() { }
    public ArpAccessException(string message) : base(message) { }
    public ArpAccessException(string message, System.Exception inner) : base(message, inner) { }

    // Ensure Exception is Serializable
    protected ArpAccessException(
      System.Runtime.Serialization.SerializationInfo info,
      System.Runtime.Serialization.StreamingContext context)
      : base(info, context) { }
  }
}
