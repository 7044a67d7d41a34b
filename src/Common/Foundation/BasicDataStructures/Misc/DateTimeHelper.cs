/*
 * Converts between DateTime and whole seconds since the Unix epoch.
 */
using System;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
  [ComVisible(false)]
  public static class DateTimeHelper
  {
    static DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static long ToUnixTimeSeconds(this DateTime dateTime)
    {
      // ToUniversalTime treats an Unspecified kind as local, and the cast drops fractional seconds
      // toward zero.
      return (long)(dateTime.ToUniversalTime() - UnixEpoch).TotalSeconds;
    }

    public static DateTime CreateFromUnixTimeSeconds(long unixTimeSeconds)
    {
      // The result has Utc kind.
      return UnixEpoch.AddSeconds(unixTimeSeconds);
    }
  }
}
