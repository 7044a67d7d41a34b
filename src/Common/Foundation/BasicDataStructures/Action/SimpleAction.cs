#region Using-Directives

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System;
using System.Diagnostics;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.Action
{
    /// <summary>
    /// Implementation of IAction with functions stored as delegate
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SimpleAction : IAction, IAdditionalInformation
    {
        #region License

        private static Functor<IAction, string, bool> s_LicenseInPrincipleAvailableFunctor;

        /// <summary>
        /// Functor checking whether the product is licensed in principle (independent of the session)
        /// </summary>
        public static Functor<IAction, string, bool> LicenseInPrincipleAvailableFunctor
        {
            get => s_LicenseInPrincipleAvailableFunctor;
            set => s_LicenseInPrincipleAvailableFunctor = value;
        }

        private static Functor<IAction, string, bool> s_LicenseCurrentlyAvailableFunctor;

        /// <summary>
        /// Functor checking whether the license is currently available for the action
        /// Additionally to the action the functor retrieves the dynamic environment as parameter
        /// </summary>
        public static Functor<IAction, string, bool> LicenseCurrentlyAvailableFunctor
        {
            get => s_LicenseCurrentlyAvailableFunctor;
            set => s_LicenseCurrentlyAvailableFunctor = value;
        }

        public static bool IsLicenseInPrincipleAvailable(IAction action, string dynEnv)
        {
            // The static hook is copied to a local first, so a concurrent reset to null between
            // the check and the call cannot cause a null invocation. The same pattern is used for
            // the other static hooks.
            Functor<IAction, string, bool> f = LicenseInPrincipleAvailableFunctor;
            // With no hook installed, every action counts as licensed.
            return f == null || f(action, dynEnv);
        }

        public static bool IsLicenseCurrentlyAvailable(IAction action, string dynEnv)
        {
            // The session check runs only if the in-principle check passes, so the current-licence
            // hook never sees an action that has no licence in principle.
            if (!IsLicenseInPrincipleAvailable(action, dynEnv))
            {
                return false;
            }

            Functor<IAction, string, bool> f = LicenseCurrentlyAvailableFunctor;
            return f == null || f(action, dynEnv);
        }
        #endregion

        #region DoOpExecutedFunctor

        /// <summary>
        /// This static hook is shared by all actions; setting it replaces the previous one for
        /// every instance.
        /// </summary>
        private static VoidFunctor<IAction, string, IFunction<string, TimeSpan>> s_DoOpExecutedFunctor;

        public static void SetDoOpExecutedFunctor(VoidFunctor<IAction, string, IFunction<string, TimeSpan>> f)
        {
            s_DoOpExecutedFunctor = f;
        }

        private static void DoOpExecuted (IAction action, string dynEnv, IFunction<string, TimeSpan> times)
        {
            var f = s_DoOpExecutedFunctor;
            if (f == null) { return; }
            f(action, dynEnv, times);
        }

        #endregion

        #region LogCreationFunctor

        private static VoidFunctor<IAction> s_LogCreationFunctor;

        /// <summary>
        /// Functor called when a new creation occured
        /// </summary>
        public static VoidFunctor<IAction> LogCreationFunctor
        {
            set => s_LogCreationFunctor = value;
            get => s_LogCreationFunctor;
        }

        private static void LogCreation(IAction action)
        {
            var f = LogCreationFunctor;
            if (f != null)
            {
                f.Invoke(action);
            }
        }
        #endregion

        #region Private data/Public Setters and Getters

        private string m_Name;
        private string m_StaticEnv;
        private Functor<string, IProblemDesc> m_DoOpFunctor;
        private Functor<string, bool> m_OpMakesSenseFunctor;
        private Functor<string, bool> m_CanDoOpFunctor;
        private Functor<string, object> m_AdditionalInformationFunctor;
        private Functor<string, object, bool> m_SetAdditionalInformationFunctor;

        /// <summary>
        /// The main job, that returns a <see cref="IProblemDesc"/>
        /// </summary>
        public Functor<string, IProblemDesc> DoOpFunctor
        {
            get => m_DoOpFunctor;
            set => m_DoOpFunctor = value;
        }
        /// <summary>
        /// Functor checking whether the operation makes sense
        /// </summary>
        public Functor<string, bool> OpMakesSenseFunctor
        {
            get => m_OpMakesSenseFunctor;
            set => m_OpMakesSenseFunctor = value;
        }
        /// <summary>
        /// Functor checking whether the operation can be done
        /// </summary>
        public Functor<string, bool> CanDoOpFunctor
        {
            get => m_CanDoOpFunctor;
            set => m_CanDoOpFunctor = value;
        }
        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name (argument to <see cref="Name"/>)</param>
        /// <param name="staticEnv">StaticEnv (argument to <see cref="StaticEnv"/>)</param>
        public SimpleAction(string name, string staticEnv)
        {
            m_Name = name;
            m_StaticEnv = staticEnv;
            // The creation hook runs before the second constructor sets up the dictionary, so a
            // hook that queries additional information gets null there.
            LogCreation(this);
        }
        

        public SimpleAction(string name, string staticEnv,
            Functor<string, object> defaultAddInfoFunctor)
        {
            m_Name = name;
            m_StaticEnv = staticEnv;
            LogCreation(this);
            // This overload installs dictionary-backed functors right away. With the first
            // constructor, AdditionalInformation returns null and SetAdditionalInformation returns
            // false until functors are assigned.
            SetAdditionalInformationFunctorsWithDictionary(defaultAddInfoFunctor);
        }
        #endregion
        #region IAdditionalInformation
        /// <summary>
        /// Functor used as <see cref="AdditionalInformation(string)"/>
        /// </summary>
        public virtual Functor<string, object> AdditionalInformationFunctor
        {
            get => m_AdditionalInformationFunctor;
            set => m_AdditionalInformationFunctor = value;
        }

        /// <summary>
        /// Functor used as <see cref="SetAdditionalInformation(string, object)"/>
        /// </summary>
        public virtual Functor<string, object, bool> SetAdditionalInformationFunctor
        {
            get => m_SetAdditionalInformationFunctor;
            set => m_SetAdditionalInformationFunctor = value;
        }

        /// <summary>
        /// Sets the additional information functors to an ExtendedDictionary
        /// with a defaultAdditionalInformationFunctor for the fallback functionality.
        /// See <see cref="ExtendedDictionary{TKey,TValue}"/>
        /// </summary>
        /// <param name="defaultAdditionalInformationFunctor">default functor for ask</param>
        public virtual void SetAdditionalInformationFunctorsWithDictionary(
            Functor<string, object> defaultAdditionalInformationFunctor)
        {
            // Every call creates a new dictionary, so values stored earlier through
            // SetAdditionalInformation are no longer reachable.
            var extendedDictionary = new ExtendedDictionary<string, object>();
            extendedDictionary.SetDefaultFunction(defaultAdditionalInformationFunctor);
            AdditionalInformationFunctor = extendedDictionary.Apply;
            SetAdditionalInformationFunctor = extendedDictionary.Set;
        }
        #endregion
        #region IAction interface implementation

        public string Name => m_Name;

        public string StaticEnv => m_StaticEnv;

        /// <summary>
        /// These keys name the entries in the dictionary passed to the DoOp-executed hook, and the
        /// hook looks the times up by them.
        /// </summary>
        static readonly string ElapsedTimeName = "ElapsedTime";
        static readonly string UserTimeName = "UserTime";
        static readonly string PrivilegedTimeName = "PrivilegedTime";

        public IProblemDesc DoOp(string dynEnv)
        {
            if (m_DoOpFunctor == null)
            {
                return null;
            }

            // The licence is checked only after a missing DoOp delegate, so a null result means
            // "nothing to do" and a SimpleProblemDesc(false) means "not licensed".
            if (!IsLicenseCurrentlyAvailable(this, dynEnv))
            {
                return new SimpleProblemDesc(false);
            }
            /* Time measurement goal:
             * Get the time the operation will need to execute to have it online in big application with disturbing effects from GC
             * Therefore we measure time with a clock method (ElapsedTime) and the cpu consumption (UserTime,
             * PrivilegedTime)
             */
            Stopwatch stopwatch = new Stopwatch();
            // The same Process instance is read before and after. The values are assumed to come
            // from a fresh read per access; if they were cached, both differences would be zero.
            Process process = Process.GetCurrentProcess();
            TimeSpan userTimeBefore = process.UserProcessorTime;
            TimeSpan privilegedTimeBefore = process.PrivilegedProcessorTime;
            stopwatch.Start ();
            // The timed window holds only the delegate call; the processor-time reads sit just
            // outside it. A throw from the delegate skips the hook and propagates, so no times are
            // reported.
            var result = m_DoOpFunctor(dynEnv);
            stopwatch.Stop ();
            TimeSpan userTimeAfter = process.UserProcessorTime;
            TimeSpan privilegedTimeAfter = process.PrivilegedProcessorTime;
            var times = new ExtendedDictionary<string, TimeSpan>();
            times[ElapsedTimeName] = stopwatch.Elapsed;
            // Processor times are process-wide, so work on other threads or by the GC during the
            // call is counted too. Example: user time 2.0 s before and 2.3 s after gives 0.3 s
            // even if the action itself used less.
            times[UserTimeName] = userTimeAfter - userTimeBefore;
            times[PrivilegedTimeName] = privilegedTimeAfter - privilegedTimeBefore;
            DoOpExecuted (this, dynEnv, times);
            return result;
        }

        public bool OpMakesSense(string dynEnv)
        {
            if (!IsLicenseInPrincipleAvailable(this, dynEnv))
            {
                return false;
            }
            // A missing delegate counts as making sense, so only the licence hook can turn the
            // answer to false.
            return (m_OpMakesSenseFunctor != null) ? m_OpMakesSenseFunctor(dynEnv) : true;
        }

        public bool CanDoOp(string dynEnv)
        {
            if (!IsLicenseCurrentlyAvailable(this, dynEnv))
            {
                return false;
            }
            // Without its own CanDoOp delegate, an action can run exactly when it makes sense. The
            // in-principle licence check then runs a second time inside OpMakesSense.
            return (m_CanDoOpFunctor != null) ? m_CanDoOpFunctor(dynEnv) : OpMakesSense(dynEnv);
        }

        public virtual object AdditionalInformation(string name)
        {
            // Both accessors are virtual; this method reads the field directly, while
            // SetAdditionalInformation goes through the property, so an override of
            // AdditionalInformationFunctor is ignored here but an override of
            // SetAdditionalInformationFunctor is used there.
            return (m_AdditionalInformationFunctor != null) ? m_AdditionalInformationFunctor(name) : null;
        }

        public virtual bool SetAdditionalInformation(string name, object v)
        {
            return (SetAdditionalInformationFunctor != null) ? SetAdditionalInformationFunctor(name, v) : false;
        }
        #endregion
    }
}
