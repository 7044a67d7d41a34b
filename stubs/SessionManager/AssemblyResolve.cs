// Stand-in for the Session Manager's assembly locator (see README): the stand-in lies beside
// the program, so the Session Manager's directory is the program's own.
using System;
using System.IO;
using System.Reflection;

namespace torneTec.SessionManager.Initialization
{
  public static class AssemblyResolve
  {
    public static void AddSessionManagerDirectory()
    {
      string directory = Path.GetDirectoryName(typeof(AssemblyResolve).Assembly.Location);
      AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
      {
        string candidate = Path.Combine(directory, new AssemblyName(args.Name).Name + ".dll");
        return File.Exists(candidate) ? Assembly.LoadFrom(candidate) : null;
      };
    }
  }
}
