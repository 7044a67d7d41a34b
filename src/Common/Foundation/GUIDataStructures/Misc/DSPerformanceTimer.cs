/*
 * Exposes static timing calls that forward by reflection to an optional external timer component,
 * so callers need no compile-time reference to it. On first use, the lazily built singleton
 * resolves a type name. The name comes from the `DSPerformanceTimerType` app setting when present,
 * or from a built-in default. The singleton then creates an instance of that type and looks up
 * each public instance method by name and signature. Every static entry point goes through
 * `InvokeTimerMethod`, which does nothing when the type was not loaded or a method was not found,
 * and swallows any exception from the call. `Terminate` drops the singleton, so the next call
 * repeats the whole lookup.
 */
using System;

namespace torneTec.Common.Foundation.GUIDataStructures.Misc {
  using System.Reflection;
  using System.Runtime.InteropServices;

  [ComVisible(false)]
  public sealed class DSPerformanceTimer {
    public static void Init(string applicationName) {
      Instance.InvokeTimerMethod(Instance.miInit, applicationName);
    }

    public static void StartTimer(string timerName) {
      StartTimer(timerName, TimerResolution.Medium);
    }

    public static void StartTimer(string timerName, TimerResolution timerResolution) {
      // The resolution enum is cast to `short` because `startTimer` is looked up with the
      // signature `(string, short)`; a different enum underlying value would still be narrowed
      // here.
      Instance.InvokeTimerMethod(Instance.miStartTimer, timerName, (short) timerResolution);
    }

    public static void StopTimer(string timerName) {
      Instance.InvokeTimerMethod(Instance.miStopTimer, timerName);
    }

    public static void PauseTimer(string timerName) {
      Instance.InvokeTimerMethod(Instance.miPauseTimer, timerName);
    }

    public static void PauseAllTimers() {
      Instance.InvokeTimerMethod(Instance.miPauseAllTimers);
    }

    public static void ResumeTimer(string timerName) {
      Instance.InvokeTimerMethod(Instance.miResumeTimer, timerName);
    }

    public static void ResumeAllTimers() {
      Instance.InvokeTimerMethod(Instance.miResumeAllTimers);
    }

    public static void ResetTimer(string timerName) {
      Instance.InvokeTimerMethod(Instance.miResetTimer, timerName);
    }

    public static void GenerateReport(string targetFileName) {
      Instance.InvokeTimerMethod(Instance.miGenerateReport, targetFileName);
    }

    public static void ReReadFilter() {
      Instance.InvokeTimerMethod(Instance.miReReadFilter);
    }

    /// <summary>
    /// Reading this creates the singleton if needed. It is true once the component's instance was
    /// created, even if some method lookups later returned null.
    /// </summary>
    public static bool PerformanceTimerInstalled => Instance.timersInstalled;

    public static void Terminate() {
      // Only the reference is cleared, outside the lock. The next `Instance` access builds a new
      // object and re-reads the app setting.
      dsPerfTimer = null;
    }

    /// <summary>
    /// Restricts every lookup in `GetMethod` to public instance methods of the component type.
    /// </summary>
    private readonly BindingFlags bindFlags = BindingFlags.Instance | BindingFlags.Public;

    /// <summary>
    ///  Private constructur to ensure the singleton property using the static property Instance.
    /// </summary>
    private DSPerformanceTimer() {
      try {
        #region sa perftimer
        // Default assembly-qualified type name. It is kept unless the app setting below yields a
        // non-empty string.
        string tname = "torneTec.ExacticksAccess.DsCExacticksAccessClass, torneTec.ExacticksAccess, Version=1.0.0.0, Culture=neutral, PublicKeyToken=f9604847d8afbfbb";
        // `GetEntryAssembly` can return null, for example when the process was started from
        // unmanaged code; the config file is then not consulted.
        var asm = Assembly.GetEntryAssembly();
        if(asm != null) {
          try {
            // Any failure while reading the configuration is ignored, and the default name stays
            // in place.
            var configuredTypeName = System.Configuration.ConfigurationManager.AppSettings["DSPerformanceTimerType"];
            if(!string.IsNullOrEmpty(configuredTypeName)) {
              tname = configuredTypeName;
            }
          } catch {
          }
        }
        if(tname != null) {
          // The arguments `false, true` mean a missing type gives null instead of an exception,
          // and the name is matched case-insensitively.
          exacticsType = Type.GetType(tname, false, true);
        } else {
          exacticsType = null;
        }
        #endregion
        if(exacticsType != null) {
          // This needs a public parameterless constructor. A failure jumps to the outer catch,
          // leaving `timersInstalled` false and every method field null.
          dsCExacticksInstance = Activator.CreateInstance(exacticsType);
          // This is set before the method lookups. If one of them throws, the remaining fields
          // stay null, and `InvokeTimerMethod` skips those calls.
          timersInstalled = true;
          Type[] stringParam = { typeof(string) };
          miPauseAllTimers = GetMethod("pauseAllTimers");
          miResumeAllTimers = GetMethod("resumeAllTimers");
          miReReadFilter = GetMethod("rereadFilter");
          miInit = GetMethod("init", stringParam);
          miStartTimer = GetMethod("startTimer", typeof(string), typeof(short));
          miStopTimer = GetMethod("stopTimer", stringParam);
          miPauseTimer = GetMethod("pauseTimer", stringParam);
          miResumeTimer = GetMethod("resumeTimer", stringParam);
          miResetTimer = GetMethod("resetTimer", stringParam);
          miGenerateReport = GetMethod("generateReport", stringParam);
        }
      } catch(Exception) {
      }
    }

    /// <summary>
    /// With no types, the lookup is by name only, which throws `AmbiguousMatchException` if the
    /// name is overloaded. With types, an exact signature match is needed, otherwise the result is
    /// null.
    /// </summary>
    private MethodInfo GetMethod(string name, params Type[] types) {
      MethodInfo res = null;
      if(exacticsType != null) {
        if(types.Length != 0) {
          res = exacticsType.GetMethod(name, bindFlags, null, types, null);
        } else {
          res = exacticsType.GetMethod(name, bindFlags);
        }
      }
      return res;
    }

    private void InvokeTimerMethod(MethodInfo mi, params object[] parameters) {
      if(timersInstalled && mi != null) {
        try {
          if(parameters.Length == 0) {
            // Parameterless targets get null rather than an empty array; `Invoke` accepts either
            // for a method with no parameters.
            mi.Invoke(dsCExacticksInstance, null);
          } else {
            mi.Invoke(dsCExacticksInstance, parameters);
          }
        } catch(Exception) {
        }
      }
    }

    private static DSPerformanceTimer Instance {
      get {
        // The lock ensures concurrent first calls build only one instance. The field is read again
        // outside the lock for the return.
        lock(syncRoot) {
          if(dsPerfTimer == null) {
            dsPerfTimer = new DSPerformanceTimer();
          }
        }
        return dsPerfTimer;
      }
    }

    private static DSPerformanceTimer dsPerfTimer;
    private static readonly object syncRoot = new Object();
    /// <summary>
    /// The component object that every reflected method is invoked on.
    /// </summary>
    private readonly object dsCExacticksInstance;
    private readonly Type exacticsType;
    private readonly bool timersInstalled;
    private readonly MethodInfo miInit;

    private readonly MethodInfo miPauseAllTimers;
    private readonly MethodInfo miResumeAllTimers;

    private readonly MethodInfo miStartTimer;
    private readonly MethodInfo miStopTimer;
    private readonly MethodInfo miPauseTimer;
    private readonly MethodInfo miResumeTimer;
    private readonly MethodInfo miResetTimer;
    private readonly MethodInfo miGenerateReport;
    private readonly MethodInfo miReReadFilter;
  }
}
