namespace torneTec.SetupGen.Helpers {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification="Resources might be used later on.")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("torneTec.SetupGen.Helpers.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Error_ColumnTypesColumnNameColumnMismatch {
            get {
                return ResourceManager.GetString("Error_ColumnTypesColumnNameColumnMismatch", resourceCulture);
            }
        }
        
        internal static string Error_LoggerNotInitialized {
            get {
                return ResourceManager.GetString("Error_LoggerNotInitialized", resourceCulture);
            }
        }
        
        internal static string Error_ParameterArpMainKeyNameNotEmpty {
            get {
                return ResourceManager.GetString("Error_ParameterArpMainKeyNameNotEmpty", resourceCulture);
            }
        }
        
        internal static string Error_ParameterArpMainKeyNameNotNull {
            get {
                return ResourceManager.GetString("Error_ParameterArpMainKeyNameNotNull", resourceCulture);
            }
        }
        
        internal static string Error_ParameterBootStrapperPathNotEmpty {
            get {
                return ResourceManager.GetString("Error_ParameterBootStrapperPathNotEmpty", resourceCulture);
            }
        }
        
        internal static string Error_ParameterBootStrapperPathNotNull {
            get {
                return ResourceManager.GetString("Error_ParameterBootStrapperPathNotNull", resourceCulture);
            }
        }
        
        internal static string Error_ParameterCombinedNotEmpty {
            get {
                return ResourceManager.GetString("Error_ParameterCombinedNotEmpty", resourceCulture);
            }
        }
        
        internal static string Error_ParameterDestinationDirectoryNotNull {
            get {
                return ResourceManager.GetString("Error_ParameterDestinationDirectoryNotNull", resourceCulture);
            }
        }
        
        internal static string Error_ParameterFileNameNotEmpty {
            get {
                return ResourceManager.GetString("Error_ParameterFileNameNotEmpty", resourceCulture);
            }
        }
        
        internal static string Error_ParameterFileNameNotNull {
            get {
                return ResourceManager.GetString("Error_ParameterFileNameNotNull", resourceCulture);
            }
        }
        
        internal static string Error_ParameterIniFileNameNotEmpty {
            get {
                return ResourceManager.GetString("Error_ParameterIniFileNameNotEmpty", resourceCulture);
            }
        }
        
        internal static string Error_ParameterIniFileNameNotNull {
            get {
                return ResourceManager.GetString("Error_ParameterIniFileNameNotNull", resourceCulture);
            }
        }
        
        internal static string Error_ParameterInstallerConnectorNotNull {
            get {
                return ResourceManager.GetString("Error_ParameterInstallerConnectorNotNull", resourceCulture);
            }
        }
        
        internal static string Error_ParameterInstanceProductCodeNotNullOrEmptty {
            get {
                return ResourceManager.GetString("Error_ParameterInstanceProductCodeNotNullOrEmptty", resourceCulture);
            }
        }
        
        internal static string Error_ParameterMainProductArpEntryNotNull {
            get {
                return ResourceManager.GetString("Error_ParameterMainProductArpEntryNotNull", resourceCulture);
            }
        }
        
        internal static string Error_ParameterMainProductCodeNotEmpty {
            get {
                return ResourceManager.GetString("Error_ParameterMainProductCodeNotEmpty", resourceCulture);
            }
        }
        
        internal static string Error_ParameterMainProductCodeNotNull {
            get {
                return ResourceManager.GetString("Error_ParameterMainProductCodeNotNull", resourceCulture);
            }
        }
        
        internal static string Error_ParameterNameNotNull {
            get {
                return ResourceManager.GetString("Error_ParameterNameNotNull", resourceCulture);
            }
        }
        
        internal static string Error_ParameterObjectNotOfTypeMsiVersion {
            get {
                return ResourceManager.GetString("Error_ParameterObjectNotOfTypeMsiVersion", resourceCulture);
            }
        }
        
        internal static string Error_ParameterPatchCodesNotEmpty {
            get {
                return ResourceManager.GetString("Error_ParameterPatchCodesNotEmpty", resourceCulture);
            }
        }
        
        internal static string Error_ParameterPatchGUIDNotEmpty {
            get {
                return ResourceManager.GetString("Error_ParameterPatchGUIDNotEmpty", resourceCulture);
            }
        }
        
        internal static string Error_ParameterPatchInstallerPathNotEmpty {
            get {
                return ResourceManager.GetString("Error_ParameterPatchInstallerPathNotEmpty", resourceCulture);
            }
        }
        
        internal static string Error_ParameterPatchVersionNotEmpty {
            get {
                return ResourceManager.GetString("Error_ParameterPatchVersionNotEmpty", resourceCulture);
            }
        }
        
        internal static string Error_ParameterProductCodeNotEmpty {
            get {
                return ResourceManager.GetString("Error_ParameterProductCodeNotEmpty", resourceCulture);
            }
        }
        
        internal static string Error_ParameterProductCodeNotNull {
            get {
                return ResourceManager.GetString("Error_ParameterProductCodeNotNull", resourceCulture);
            }
        }
        
        internal static string Error_ParameterProductCodesNotNull {
            get {
                return ResourceManager.GetString("Error_ParameterProductCodesNotNull", resourceCulture);
            }
        }
        
        internal static string Error_ParameterRequestedPropertyNotNull {
            get {
                return ResourceManager.GetString("Error_ParameterRequestedPropertyNotNull", resourceCulture);
            }
        }
        
        internal static string Error_ParameterSourceNotEmpty {
            get {
                return ResourceManager.GetString("Error_ParameterSourceNotEmpty", resourceCulture);
            }
        }
        
        internal static string Error_ParameterSourceNotNull {
            get {
                return ResourceManager.GetString("Error_ParameterSourceNotNull", resourceCulture);
            }
        }
        
        internal static string Error_ParameterTableNameNotEmpty {
            get {
                return ResourceManager.GetString("Error_ParameterTableNameNotEmpty", resourceCulture);
            }
        }
        
        internal static string Error_ParameterTableNameNotNull {
            get {
                return ResourceManager.GetString("Error_ParameterTableNameNotNull", resourceCulture);
            }
        }
        
        internal static string Error_ParameterTextNotNull {
            get {
                return ResourceManager.GetString("Error_ParameterTextNotNull", resourceCulture);
            }
        }
        
        internal static string Error_ParameterValuesNotEmpty {
            get {
                return ResourceManager.GetString("Error_ParameterValuesNotEmpty", resourceCulture);
            }
        }
        
        internal static string Error_ParameterValuesNotNull {
            get {
                return ResourceManager.GetString("Error_ParameterValuesNotNull", resourceCulture);
            }
        }
        
        internal static string Error_ParamterMsiDatabaseNotNull {
            get {
                return ResourceManager.GetString("Error_ParamterMsiDatabaseNotNull", resourceCulture);
            }
        }

        internal static string Error_ProcessListNotInitialized {
            get {
                return ResourceManager.GetString("Error_ProcessListNotInitialized", resourceCulture);
            }
        }

        internal static string Error_ServiceListNotInitialized {
            get {
                return ResourceManager.GetString("Error_ServiceListNotInitialized", resourceCulture);
            }
        }
    }
}
