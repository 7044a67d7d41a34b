/*
 * Static read side of product and installation information whose values all live in the nested
 * Setter class, filled by startup code through its Set methods. The installation Guid, product
 * name and version are plain fields. Directories are base DirectoryInfo fields combined with
 * subdirectory names by a registered functor. Generic and solution information is looked up or
 * stored through further registered functors. Nothing checks that setters ran: unset fields read
 * as their default values, and each functor-backed call yields null or does nothing when its
 * functor is missing, so registration must come before use.
 */
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.IO;
using static torneTec.Common.Foundation.BasicDataStructureInterfaces.ProductEnvironment;
using torneTec.Common.Foundation;
using torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class ProductEnvironment
    {
        #region info properties

        /// <summary>
        /// Returns the default Guid until SetInstallationGuid runs; ProductName and ProductVersion
        /// return null until their setters run.
        /// </summary>
        public static Guid InstallationGuid
            => Setter.s_InstallationGuid;

        public static string ProductName
            => Setter.s_ProductName;

        public static string ProductVersion
            => Setter.s_ProductVersion;

        #endregion

        #region path getter

        /// <summary>
        /// Combining the base directory with the subdirectory names is left entirely to the functor
        /// from SetSubDirectoryFunctor. Calling with no names still goes through that functor, with
        /// an empty sequence. The same holds for the root and product directory getters below.
        /// </summary>
        public static DirectoryInfo GetInstallationSetDirectory(params string[] subDirectories)
            => GetInstallationSetDirectory1(subDirectories);

        public static DirectoryInfo GetInstallationSetDirectory1(IEnumerable<string> subDirectories)
            => Setter.GetSubDirectory(Setter.s_InstallationSetDirectory, subDirectories);

        public static DirectoryInfo GetProductRootDirectory(params string[] subDirectories)
            => GetProductRootDirectory1(subDirectories);

        public static DirectoryInfo GetProductRootDirectory1(IEnumerable<string> subDirectories)
            => Setter.GetSubDirectory(Setter.s_ProductRootDirectory, subDirectories);

        public static DirectoryInfo GetProductDirectory(params string[] subDirectories)
            => GetProductDirectory1(subDirectories);

        public static DirectoryInfo GetProductDirectory1(IEnumerable<string> subDirectories)
            => Setter.GetSubDirectory(Setter.s_ProductDirectory, subDirectories);

        #endregion

        #region dynamic info getter

        /// <summary>
        /// Returns null when no lookup functor is registered, which cannot be told apart from a
        /// lookup that yields null.
        /// </summary>
        public static object GetGenericInformation(string infoName)
            => Setter.s_GenericInformationFunctor?.Invoke(infoName);

        /// <summary>
        /// Returns the stored value only if it is a TResult and passes predicate; a null value, a
        /// value of another type or a failed predicate all give defaultValue. Example: a stored int
        /// 5 with predicate x &gt; 0 returns 5, while a stored string "5" requested as int returns
        /// defaultValue.
        /// </summary>
        public static TResult GetGenericInformation<TResult>(string infoName, Predicate<TResult> predicate, TResult defaultValue)
        {
            // The type pattern does not match null, so predicate is never called with a null
            // value.
            if (GetGenericInformation(infoName) is TResult v && predicate(v))
                return v;
            return defaultValue;
        }

        /// <summary>
        /// Accepts any stored value of type TResult; a null or a value of another type yields
        /// defaultValue.
        /// </summary>
        public static TResult GetGenericInformation<TResult>(string infoName, TResult defaultValue)
            => GetGenericInformation(infoName, x => x is not null, defaultValue);

        /// <summary>
        /// Returns null when no solution-information functor is registered.
        /// </summary>
        public static object GetSolutionInformation(string infoName)
            => Setter.s_SolutionInformationFunctor?.Invoke(infoName);

        #endregion

        #region dynamic info returner

        /// <summary>
        /// The value is wrapped in a closure, so the registered functor always receives a
        /// Functor&lt;object&gt;. SetGenericInformationF passes the caller's own value functor
        /// instead, which the registered functor may invoke when it chooses. Without a registered
        /// setter functor, both calls do nothing.
        /// </summary>
        public static void SetGenericInformation(string infoName, object v)
            => Setter.s_SetGenericInformationFunctor?.Invoke(infoName, () => v);

        public static void SetGenericInformationF(string infoName, Functor<object> valueFunctor)
            => Setter.s_SetGenericInformationFunctor?.Invoke(infoName, valueFunctor);

        #endregion

        /// <summary>
        /// Write side of ProductEnvironment. Each Set method overwrites one field without any
        /// check, so a later call replaces an earlier one and null is accepted.
        /// </summary>
        public static class Setter
        {
            #region methods

            static Functor<DirectoryInfo, IEnumerable<string>, DirectoryInfo> s_SubDirectoryFunctor;
            public static void SetSubDirectoryFunctor(Functor<DirectoryInfo, IEnumerable<string>, DirectoryInfo> f)
                => s_SubDirectoryFunctor = f;

            /// <summary>
            /// Returns null when no sub-directory functor is set; the public directory getters pass
            /// that null through to their callers.
            /// </summary>
            internal static DirectoryInfo? GetSubDirectory(DirectoryInfo dI, IEnumerable<string> subDirectories)
                => s_SubDirectoryFunctor?.Invoke(dI, subDirectories);

            #endregion
            #region info properties

            internal static Guid s_InstallationGuid;
            public static void SetInstallationGuid(Guid installationGuid)
                => s_InstallationGuid = installationGuid;

            internal static string? s_ProductName;
            public static void SetProductName(string productName)
                => s_ProductName = productName;

            internal static string? s_ProductVersion;
            public static void SetProductVersion(string productVersion)
                => s_ProductVersion = productVersion;

            #endregion

            #region path getter

            /// <summary>
            /// Null until set. The base directory is handed to the functor as it is, so the functor
            /// receives null if the matching setter never ran.
            /// </summary>
            internal static DirectoryInfo s_InstallationSetDirectory;
            public static void SetInstallationSetDirectory(DirectoryInfo dI)
                => s_InstallationSetDirectory = dI;

            internal static DirectoryInfo s_ProductRootDirectory;
            public static void SetProductRootDirectory(DirectoryInfo dI)
                => s_ProductRootDirectory = dI;

            internal static DirectoryInfo s_ProductDirectory;
            public static void SetProductDirectory(DirectoryInfo dI)
                => s_ProductDirectory = dI;

            #endregion

            #region dynamic info getter

            /// <summary>
            /// Backs GetGenericInformation; while it is unset, every lookup returns null.
            /// </summary>
            internal static Functor<string, object> s_GenericInformationFunctor;
            public static void SetGenericInformationFunctor(Functor<string, object> f)
                => s_GenericInformationFunctor = f;

            #endregion
            #region dynamic info returner

            internal static VoidFunctor<string, Functor<object>> s_SetGenericInformationFunctor;
            public static void SetSetGenericInformationFunctor(VoidFunctor<string, Functor<object>> f)
                => s_SetGenericInformationFunctor = f;

            internal static Functor<string, object> s_SolutionInformationFunctor;
            public static void SetSolutionInformationFunctor(Functor<string, object> f)
                => s_SolutionInformationFunctor = f;

            internal static VoidFunctor<string, List<Functor<object>>> s_SetSolutionInformationFunctor;
            public static void SetSetSolutionInformationFunctor(VoidFunctor<string, List<Functor<object>>> f)
                => s_SetSolutionInformationFunctor = f;

            #endregion
        }
    }
}
