/*
 * Creates objects by type name, CLSID or ProgID through reflection. Name-based creation trims its
 * inputs, builds an assembly-qualified name and checks a cache of names that failed before. It
 * then tries Type.GetType and, if that finds nothing, loads a DLL of the named assembly from the
 * executing assembly's folder. Names that still do not resolve are added to the cache. Instanciate
 * then creates the object with Activator and checks that it fits T. throwOnError decides whether
 * failures raise exceptions or yield default(T).
 */
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    [System.Runtime.InteropServices.ComVisible(false)]
    internal sealed class RuntimeTypeFactory : IExtendedTypeFactory
    {
        #region ITypeFactory implementation

        public T CreateObjectFromAssembly<T>(string typeName, string assemblyName, bool throwOnError, params object[] constructorParams)
        {
            return Create<T>(typeName, assemblyName, throwOnError, constructorParams);
        }

        public T CreateObjectQualified<T>(string fullName, bool throwOnError, params object[] constructorParams)
        {
            return Create<T>(fullName, null, throwOnError, constructorParams);
        }

        /// <summary>
        /// The CLSID and ProgID paths bypass the unresolved-name cache and call Instanciate with no
        /// constructor arguments.
        /// </summary>
        public T CreateObjectFromCLSID<T>(Guid clsid, bool throwOnError)
        {
            Type type = Type.GetTypeFromCLSID(clsid, throwOnError);
            return Instanciate<T>(type, throwOnError);
        }

        public T CreateObjectFromProgID<T>(string progId, bool throwOnError)
        {
            Type type = Type.GetTypeFromProgID(progId, throwOnError);
            return Instanciate<T>(type, throwOnError);
        }
        #endregion

        #region IExtPlatformTypeFactory implementation

        /// <summary>
        /// Not supported by this factory: it throws when throwOnError is set and otherwise returns
        /// default(T).
        /// </summary>
        public T CreateObjectEx<T>(string typeName, bool throwOnError, params object[] constructorParams)
        {
            if (throwOnError)
                throw new NotImplementedException("CreateObjectEx NotImplemented by RuntimeTypeFactory. Use CreateObjectQualified or CreateObjectFromAssembly.");

            return default(T)!;
        }
        #endregion

        #region private helpers

        private static T Create<T>(string typeName, string? assemblyName, bool throwEx, params object[] constructorParams)
        {
            if (typeName != null) typeName = typeName.Trim();
            if (assemblyName != null) assemblyName = assemblyName.Trim();

            // Example: typeName "A.B" with assemblyName "Lib" gives "A.B, Lib"; without an
            // assembly name, the type name is used as given and may already carry its own assembly
            // part.
            string qualifiedName = CreateQualifiedName(assemblyName, typeName);
            // A name that failed before short-circuits here: with throwEx set it throws
            // TypeLoadException, otherwise it returns default(T) without another lookup.
            if (QueryUnresolvedTypeCache(qualifiedName, throwEx))
                return default(T)!;

            // With throwEx set, a failed lookup raises here, so the file fallback below only runs
            // when errors are suppressed.
            Type type = Type.GetType(qualifiedName, throwEx);
            if (type == null)
            {
                // try to get it directly from file
                string[] pair = qualifiedName.Split(',');
                if (pair.Length >= 2)
                {
                    string dll = pair[1]?.Trim();

                    // The extension test ignores case, so a name that already ends in ".DLL" is
                    // kept unchanged.
                    if (dll != null && !dll.ToLower().EndsWith(".dll"))
                    {
                        dll = dll + ".dll";
                    }

                    Assembly assembly = Assembly.GetExecutingAssembly();
                    string filename = string.Empty;
                    try
                    {
                        filename = Path.Combine(Path.GetDirectoryName(assembly.Location), dll);
                    }
                    catch (Exception ex)
                    {
                        if (throwEx)
                        {
                            throw ex;
                        }
                    }

                    // If the file does not exist, type stays null and the name is cached as
                    // unresolved below.
                    if (File.Exists(filename))
                    {
                        try
                        {
                            // If loading fails without throwEx, assembly still refers to the
                            // executing assembly, so the type is then looked up there.
                            assembly = Assembly.LoadFrom(filename);
                        }
                        catch (Exception ex)
                        {
                            if (throwEx)
                            {
                                throw ex;
                            }
                        }

                        try
                        {
                            // Looks up the bare type name pair[0], without its assembly part, in
                            // whichever assembly is held at this point.
                            type = assembly.GetType(pair[0], throwEx);
                        }
                        catch (Exception ex)
                        {
                            if (throwEx)
                            {
                                throw ex;
                            }
                        }
                    }
                }
            }

            // Cache entries are never removed, so within this process a name that failed once
            // keeps failing even if the type becomes available later.
            if (type == null)
                AddUnresolvedType(qualifiedName);

            // A still-null type passes through to Instanciate, which then returns default(T).
            T res = Instanciate<T>(type, throwEx, constructorParams);
            return res;
        }

        /// <summary>
        /// Creates type with constructorParams via Activator. Without throwEx, a constructor
        /// failure or a result that does not fit T yields default(T). With throwEx, constructor
        /// failures are rethrown unchanged and a result that does not fit T raises
        /// InvalidCastException.
        /// </summary>
        private static T Instanciate<T>(Type type, bool throwEx, params object[] constructorParams)
        {
            T instance = default(T)!;
            if (type is not null)
            {
                bool castError = false;
                object? tmp = null;
                try
                {
                    tmp = Activator.CreateInstance(type, constructorParams);
                    // The check uses the runtime type of the created object, so T may be an
                    // interface or base class it implements or derives from.
                    if (typeof(T).IsAssignableFrom(tmp.GetType()))
                    {
                        instance = (T)tmp;
                    }
                    else
                    {
                        castError = true;
                    }
                }
                catch (Exception)
                {
                    if (throwEx) throw;
                }

                if (castError)
                {
                    if (throwEx) throw new InvalidCastException($"{typeof(T)} is not assignable from {tmp?.GetType()}");
                }
            }
            return instance;
        }

        private static string CreateQualifiedName(string assemblyName, string typeName)
        {
            if (assemblyName != null)
                return Assembly.CreateQualifiedName(assemblyName, typeName);
            else
                return typeName;
        }

        /// <summary>
        /// Names that failed to resolve, shared by all callers and guarded by syncRoot; only the
        /// key matters, the stored value is always true.
        /// </summary>
        private static Dictionary<string, bool> unresolved = new Dictionary<string, bool>();
        private static readonly object syncRoot = new object();

        /// <summary>
        /// The check here and the insert in AddUnresolvedType take the lock separately, so two
        /// threads may both look up the same unknown name. The indexer assignment accepts the
        /// duplicate insert without error.
        /// </summary>
        private static bool QueryUnresolvedTypeCache(string qualifiedName, bool throwEx)
        {
            lock (syncRoot)
            {
                if (unresolved.ContainsKey(qualifiedName))
                {
                    if (throwEx)
                    {
                        throw new TypeLoadException(qualifiedName);
                    }
                    return true;
                }
            }

            return false;
        }

        private static void AddUnresolvedType(string qualifiedName)
        {
            lock (syncRoot)
            {
                unresolved[qualifiedName] = true;
            }
        }
        #endregion

    }
}
