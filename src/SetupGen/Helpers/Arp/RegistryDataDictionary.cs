using Microsoft.Win32;
using System.Collections.Generic;

namespace torneTec.SetupGen.Helpers.Arp
{
  /// <summary>
  /// An utility class for managing registry values.
  /// </summary>
  public class RegistryDataDictionary : Dictionary<string, RegistryData>
  {
    /// <summary>
    /// Create the RegistryDataDictionary.
    /// </summary>
    public RegistryDataDictionary() : base()
    {

    }
  }
}
