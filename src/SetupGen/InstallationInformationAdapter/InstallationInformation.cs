/*
 * Builds a list of InstallationSet wrappers from a session manager that is loaded by reflection at
 * run time. The constructor first registers the session manager directory for assembly resolution,
 * then resolves the factory type by name, calls its static CreateInstance and Initialize, and
 * wraps each installation set it reports. Any failure, including a type or method that can't be
 * found, ends in a plain Exception carrying the reason.
 */
using torneTec.SessionManager.Interfaces;
using torneTec.SessionManager.Initialization;
using System;
using System.Collections.Generic;
using System.Reflection;
using torneTec.SetupGen.Logging;

namespace torneTec.SetupGen.InstallationInformationAdapter
{
  /// <summary>
  /// Contains the list of <see cref="InstallationSet"/>s.
  /// </summary>
  public class InstallationInformation
  {
    /// <summary>
    /// Set only by InitializeSessionManager; the constructor reads it only after that method
    /// returned true.
    /// </summary>
    private ISessionManager sessionManager;
    private const string SessionManagerFactoryType = "torneTec.SessionManager.SessionManagerFactory, SessionManager, Version=2.0.0.0, Culture=neutral," +
                                                    "PublicKeyToken=f9604847d8afbfbb";
    /// <summary>
    /// Gets the <see cref="InstallationSet"/>s.
    /// </summary>
    public IList<InstallationSet> InstallationSetsList { get; } = new List<InstallationSet>();

    /// <summary>
    /// Initializes a new instance of the <see cref="InstallationInformation"/> class.
    /// </summary>
    public InstallationInformation()
    {
      try
      {
        Logger.Instance.LogInfoMessage("Initializing Session Manager...");

        // Determine path of SessionManager
        AssemblyResolve.AddSessionManagerDirectory();

        // A false result is turned into an exception here, which the catch below wraps again, so
        // the final message repeats the failure text.
        if (this.InitializeSessionManager())
        {
          Logger.Instance.LogInfoMessage("Initialization of Session Manager succeeded.");

          Logger.Instance.LogInfoMessage("Creating InstallationSet lists");
          foreach (IInstallationSet set in this.sessionManager.InstallationSets)
          {
            Logger.Instance.LogInfoMessage("Adding " + set.GUID);
            InstallationSet newInstallation = new InstallationSet(set);
            this.InstallationSetsList.Add(newInstallation);
          }
        }
        else
        {
          string message = "Initialization of Session Manager failed.";
          Logger.Instance.LogErrorMessage(message);
          throw new Exception(message);
        }
      }
      catch (Exception ex)
      {
        string message = "Initialization of Session Manager failed. Reason: " + ex.Message;
        Logger.Instance.LogErrorMessage(message);
        throw new Exception(message);
      }
    }

    /// <summary>
    /// Initializes session manager.
    /// </summary>
    /// <returns><c>true</c>when initialization succeeded.</returns>
    private bool InitializeSessionManager()
    {
      // This overload of Type.GetType returns null instead of throwing when the type or its
      // assembly can't be loaded, which leads to the false return.
      Type sessionManagerFactoryType =
        Type.GetType(SessionManagerFactoryType);
      if (sessionManagerFactoryType != null )
      {
        MethodInfo createInstanceMethod = sessionManagerFactoryType.GetMethod("CreateInstance");
        if (createInstanceMethod != null)
        {
          // CreateInstance is invoked as a static method with no arguments; if its result is not
          // an ISessionManager, the cast throws and the constructor's catch reports it.
          this.sessionManager = (ISessionManager)createInstanceMethod.Invoke(null, null);
          // Initialize must run before the constructor reads InstallationSets.
          this.sessionManager.Initialize();
          return true;
        }
      }
      return false;
    }
  }
}
