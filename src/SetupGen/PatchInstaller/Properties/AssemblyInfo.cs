using System.Reflection;

[assembly: AssemblyTitle("torneTec Patch Installer")]
[assembly: AssemblyProduct("torneTec Setup")]
[assembly: AssemblyCompany("torneTec")]
[assembly: AssemblyCopyright("Copyright (c) torneTec")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
