using Microsoft.Win32;

namespace torneTec.SetupGen.Helpers.Arp
{
  /// <summary>
  /// The class that stores the type and data of the registry entry.
  /// </summary>
  public class RegistryData
  {
    /// <summary>
    /// Public mutable fields; readers check kind before casting data.
    /// </summary>
    public RegistryValueKind kind;
    public object data;

    public RegistryData(RegistryValueKind kind, object data)
    {
      this.kind = kind;
      this.data = data;
    }
  }
}
