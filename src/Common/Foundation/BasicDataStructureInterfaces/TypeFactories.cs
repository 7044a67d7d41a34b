/*
 * Holds the process-wide ITypeFactory and IExtendedTypeFactory. Both start as one shared
 * RuntimeTypeFactory. The static constructor may then replace either one with a type named in the
 * entry assembly's config file, under the appSettings keys DefaultFactory and ExtendedFactory.
 * Callers read the factories through getter functors, which SetFactory and SetExtendedFactory
 * replace wholesale. Any error while reading the config file is swallowed, leaving the defaults in
 * place.
 */
using Microsoft.CodeAnalysis;
using System;
using System.Reflection;
using System.Xml;
using System.IO;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class TypeFactories
    {
        #region fields

        private static ITypeFactory defTypeFac = new RuntimeTypeFactory();
        /// <summary>
        /// One object serves both roles, which works because RuntimeTypeFactory implements
        /// IExtendedTypeFactory.
        /// </summary>
        private static IExtendedTypeFactory extTypeFac = (IExtendedTypeFactory)defTypeFac;

        private static Functor<ITypeFactory> defFacGetter;
        private static Functor<IExtendedTypeFactory> extFacGetter;

        #endregion

        #region constructors

        static TypeFactories()
        {
            // The getters read the fields only when invoked, so the config-file step below, which
            // assigns the fields afterwards, still takes effect through them.
            defFacGetter = () => defTypeFac;
            extFacGetter = () => extTypeFac;

            InitFactoriesFromConfigFile();
        }

        #endregion

        #region properties

        public static ITypeFactory? Factory
        {
            get
            {
                // Null only after SetFactory was given null.
                return defFacGetter == null ? null : defFacGetter();
            }
        }

        public static IExtendedTypeFactory? ExtendedFactory
        {
            get
            {
                return extFacGetter == null ? null : extFacGetter();
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Replaces the getter, not the field, so a factory loaded from the config file is no
        /// longer returned after this call.
        /// </summary>
        public static void SetFactory(Functor<ITypeFactory> factory)
        {
            defFacGetter = factory;
        }

        public static void SetExtendedFactory(Functor<IExtendedTypeFactory> factory)
        {
            extFacGetter = factory;
        }

        private static void InitFactoriesFromConfigFile()
        {
            try
            {
                var entryAssembly = Assembly.GetEntryAssembly();
                if (entryAssembly != null)
                {
                    // Example: an entry assembly App.exe has its settings read from App.exe.config
                    // in the same folder.
                    var cfgFile = entryAssembly.Location + ".config";
                    if (File.Exists(cfgFile))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(cfgFile);
                        // Tag matching is case-sensitive, so the lowercase tag is tried first and
                        // the camel-case tag only when the lowercase one finds nothing.
                        var sections = doc.GetElementsByTagName("appsettings");
                        if (sections.Count == 0)
                        {
                            sections = doc.GetElementsByTagName("appSettings");
                        }
                        CreateTypeFactory<ITypeFactory>(ref defTypeFac, sections, "DefaultFactory");
                        CreateTypeFactory<IExtendedTypeFactory>(ref extTypeFac, sections, "ExtendedFactory");
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Uses the first add element whose key equals name and whose value creates a non-null T.
        /// Entries that fail to create are skipped, and if none succeeds, fac keeps its current
        /// value. An exception during the scan also leaves fac unchanged.
        /// </summary>
        private static void CreateTypeFactory<T>(ref T fac, XmlNodeList sections, string name)
        {
            ITypeFactory tFac = new RuntimeTypeFactory();
            try
            {
                foreach (XmlElement section in sections)
                {
                    var list = section.GetElementsByTagName("add");
                    foreach (XmlElement el in list)
                    {
                        var attributes = el.Attributes;
                        if (attributes != null)
                        {
                            var keyAtt = attributes["key"];
                            var valAtt = attributes["value"];
                            if (keyAtt != null && valAtt != null && keyAtt.Value == name)
                            {
                                string typeName = valAtt.Value;
                                if (!string.IsNullOrEmpty(typeName))
                                {
                                    // The value must be a type name the runtime factory can
                                    // resolve, such as an assembly-qualified name; because
                                    // throwOnError is false, a missing type or one that does not
                                    // fit T gives a null result and the scan continues.
                                    T createdFac = tFac.CreateObjectQualified<T>(typeName, false);
                                    if (createdFac != null)
                                    {
                                        fac = createdFac;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        #endregion
    }
}
