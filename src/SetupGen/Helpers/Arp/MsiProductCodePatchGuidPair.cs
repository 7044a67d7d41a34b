using torneTec.SetupGen.Logging;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace torneTec.SetupGen.Helpers.Arp
{
  /// <summary>
  /// An MSI product code with the matching applied MSI patch GUID.
  /// </summary>
  public class MsiProductCodePatchGuidPair
  {
    /// <summary>
    /// Create the pair.
    /// </summary>
    /// <param name="productCode">The MSI product code.</param>
    /// <param name="patchGuid">The MSI patch GUID.</param>
    public MsiProductCodePatchGuidPair(string productCode, string patchGuid)
    {
      PatchGuid = null;
      ProductCode = null;
      if (string.IsNullOrEmpty(productCode))
      {
        Logger.Instance.LogFatalMessage(Resources.Error_ParameterProductCodeNotEmpty);
        throw new ArgumentNullException(nameof(productCode), Resources.Error_ParameterProductCodeNotEmpty);
      }
      if (string.IsNullOrEmpty(patchGuid))
      {
        Logger.Instance.LogFatalMessage(Resources.Error_ParameterPatchGUIDNotEmpty);
        throw new ArgumentNullException(nameof(patchGuid), Resources.Error_ParameterPatchGUIDNotEmpty);
      }
      ProductCode = productCode;
      PatchGuid = patchGuid;
    }

    /// <summary>
    /// Create the pair from a string.
    /// </summary>
    /// <param name="combined">The combined string with ProductCode and PatchGuid</param>
    public MsiProductCodePatchGuidPair(string combined)
    {
      PatchGuid = null;
      ProductCode = null;
      if (string.IsNullOrEmpty(combined))
      {
        Logger.Instance.LogFatalMessage(Resources.Error_ParameterCombinedNotEmpty);
        throw new ArgumentNullException(nameof(combined), Resources.Error_ParameterCombinedNotEmpty);
      }
      try
      {
        // Matches "({8-4-4-4-12 hex GUID},{GUID})" in braces, with no spaces. Only the first match
        // in the string is used, and any text around it is ignored.
        Match m = Regex.Match(combined, @"\((?<ProductCode>\{[0-9a-fA-F]{8}(-[0-9a-fA-F]{4}){3}-([0-9a-fA-F]){12}\}),(?<PatchGuid>\{[0-9a-fA-F]{8}(-[0-9a-fA-F]{4}){3}-([0-9a-fA-F]){12}\})\)");
        if (m.Success)
        {
          ProductCode = m.Groups[nameof(ProductCode)].Captures[0].ToString();
          PatchGuid = m.Groups[nameof(PatchGuid)].Captures[0].ToString();
        }
        else
        {
          Logger.Instance.LogFatalMessage("Wrong format of combined product code and patch guid in string \"{0}\".", combined);
          // This exception is caught by the handler below and wrapped again in an
          // InvalidOperationException.
          throw new InvalidOperationException($"Wrong format of combined product code and patch guid in string \"{combined}\".");
        }
      }
      catch (Exception e)
      {
        Logger.Instance.LogFatalMessage($"Error extracting product code and patch guid from combined string \"{combined}\". Exception: \"{e.Message}\".");
        throw new InvalidOperationException($"Error extracting product code and patch guid from combined string \"{combined}\".", e);
      }
    }

    /// <summary>
    /// Default contructor
    /// </summary>
    private MsiProductCodePatchGuidPair()
    {
      PatchGuid = null;
      ProductCode = null;
    }

    /// <summary>
    /// The MSI product code.
    /// </summary>
    public string ProductCode
    {
      get;
      private set;
    }

    /// <summary>
    /// The MSI patch GUID.
    /// </summary>
    public string PatchGuid
    {
      get;
      private set;
    }

    /// <summary>
    /// Create a new pair.
    /// </summary>
    /// <param name="combined">The combined string with ProductCode and PatchGuid.</param>
    /// <returns>The new pair.</returns>
    public static MsiProductCodePatchGuidPair FromString(string combined)
    {
      return new MsiProductCodePatchGuidPair(combined);
    }

    /// <summary>
    /// Get a list of all pairs in the combined string.
    /// </summary>
    /// <param name="combined">The combined string of all pairs as in "torneTecCreated".</param>
    /// <returns>A list of all found pairs.</returns>
    public static IList<MsiProductCodePatchGuidPair> GetListFromString(string combined)
    {
      if (string.IsNullOrEmpty(combined))
      {
        Logger.Instance.LogFatalMessage(Resources.Error_ParameterCombinedNotEmpty);
        throw new ArgumentNullException(nameof(combined), Resources.Error_ParameterCombinedNotEmpty);
      }
      List<MsiProductCodePatchGuidPair> pairList = new List<MsiProductCodePatchGuidPair>();
      // Finds every pair anywhere in the text, so the leading timestamp and any other text are
      // skipped. If no pair matches, the result is an empty list, not an exception.
      MatchCollection mc = Regex.Matches(combined, @"\((?<ProductCode>\{[0-9a-fA-F]{8}(-[0-9a-fA-F]{4}){3}-([0-9a-fA-F]){12}\}),(?<PatchGuid>\{[0-9a-fA-F]{8}(-[0-9a-fA-F]{4}){3}-([0-9a-fA-F]){12}\})\)");
      foreach(Match m in mc)
      {
        string productCode = m.Groups[nameof(ProductCode)].Captures[0].ToString();
        string patchGuid = m.Groups[nameof(PatchGuid)].Captures[0].ToString();
        Logger.Instance.LogTraceMessage("productCode: {0} patchGuid: {1}", productCode, patchGuid);
        pairList.Add(new MsiProductCodePatchGuidPair(productCode, patchGuid));
      }

      return pairList;
    }

    /// <summary>
    /// Convert the pair into a combined string.
    /// </summary>
    /// <returns>The combined string with both values separated by a comma.</returns>
    public override string ToString()
    {
      StringBuilder combined = new StringBuilder("(");
      combined.Append(ProductCode);
      combined.Append(",");
      combined.Append(PatchGuid);
      combined.Append(")");
      // Produces "(ProductCode,PatchGuid)", the exact format the regex parses, so writing and
      // reading stay in step.
      return combined.ToString();
    }
  }
}
