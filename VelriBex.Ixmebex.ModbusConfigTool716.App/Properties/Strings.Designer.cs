namespace VelriBex.Ixmebex.ModbusConfigTool716.App.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Strings {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Strings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VelriBex.Ixmebex.ModbusConfigTool716.App.Properties.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string ConfirmCaption {
            get {
                return ResourceManager.GetString("ConfirmCaption", resourceCulture);
            }
        }
        
        public static string CreateParameterExport {
            get {
                return ResourceManager.GetString("CreateParameterExport", resourceCulture);
            }
        }
        
        public static string CreateStandardMapping {
            get {
                return ResourceManager.GetString("CreateStandardMapping", resourceCulture);
            }
        }
        
        public static string ErrorCaption {
            get {
                return ResourceManager.GetString("ErrorCaption", resourceCulture);
            }
        }
        
        public static string ErrorDetails {
            get {
                return ResourceManager.GetString("ErrorDetails", resourceCulture);
            }
        }
        
        public static string ExportJsonToFile {
            get {
                return ResourceManager.GetString("ExportJsonToFile", resourceCulture);
            }
        }
        
        public static string ExportParametersToJson {
            get {
                return ResourceManager.GetString("ExportParametersToJson", resourceCulture);
            }
        }
        
        public static string FileFilter {
            get {
                return ResourceManager.GetString("FileFilter", resourceCulture);
            }
        }
        
        public static string FileSaved {
            get {
                return ResourceManager.GetString("FileSaved", resourceCulture);
            }
        }
        
        public static string ImportCompleted {
            get {
                return ResourceManager.GetString("ImportCompleted", resourceCulture);
            }
        }
        
        public static string ImportJsonFromFile {
            get {
                return ResourceManager.GetString("ImportJsonFromFile", resourceCulture);
            }
        }
        
        public static string ImportParametersFromJson {
            get {
                return ResourceManager.GetString("ImportParametersFromJson", resourceCulture);
            }
        }
        
        public static string ImportParametersFromJsonConfirm {
            get {
                return ResourceManager.GetString("ImportParametersFromJsonConfirm", resourceCulture);
            }
        }
        
        public static string InfoCaption {
            get {
                return ResourceManager.GetString("InfoCaption", resourceCulture);
            }
        }
        
        public static string JsonConfiguration {
            get {
                return ResourceManager.GetString("JsonConfiguration", resourceCulture);
            }
        }
        
        public static string ParameterExportCompleted {
            get {
                return ResourceManager.GetString("ParameterExportCompleted", resourceCulture);
            }
        }
        
        public static string PathOfCausingItem {
            get {
                return ResourceManager.GetString("PathOfCausingItem", resourceCulture);
            }
        }
        
        public static string PleaseWait {
            get {
                return ResourceManager.GetString("PleaseWait", resourceCulture);
            }
        }
        
        public static string ProcessingError {
            get {
                return ResourceManager.GetString("ProcessingError", resourceCulture);
            }
        }
        
        public static string StandardMappingCompleted {
            get {
                return ResourceManager.GetString("StandardMappingCompleted", resourceCulture);
            }
        }
        
        public static string WarningCaption {
            get {
                return ResourceManager.GetString("WarningCaption", resourceCulture);
            }
        }
        
        public static string WriteLog {
            get {
                return ResourceManager.GetString("WriteLog", resourceCulture);
            }
        }
    }
}
