using System.Reflection;
using System.ComponentModel;

namespace Autodesk.Aec.Ifc.Interop.res
{
    using System.Diagnostics;
    using System.Resources;
    
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    internal class AecIfcProgressDialog {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AecIfcProgressDialog() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Autodesk.Aec.Ifc.Interop.res.AecIfcProgressDialog", typeof(AecIfcProgressDialog).Assembly);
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
        
        internal static string btnCancel {
            get {
                return ResourceManager.GetString("btnCancel", resourceCulture);
            }
        }
        
        internal static string LABEL_CREATING_PROJECT_IN {
            get {
                return ResourceManager.GetString("LABEL_CREATING_PROJECT_IN", resourceCulture);
            }
        }
        
        internal static string LABEL_CURRENT_PROCESS_FILE {
            get {
                return ResourceManager.GetString("LABEL_CURRENT_PROCESS_FILE", resourceCulture);
            }
        }
        
        internal static string LABEL_PROCESSING_BUILDING {
            get {
                return ResourceManager.GetString("LABEL_PROCESSING_BUILDING", resourceCulture);
            }
        }
        
        internal static string LABEL_PROCESSING_BUILDING_LEVEL {
            get {
                return ResourceManager.GetString("LABEL_PROCESSING_BUILDING_LEVEL", resourceCulture);
            }
        }
        
        internal static string LABEL_PROCESSING_CANCEL_REQUEST {
            get {
                return ResourceManager.GetString("LABEL_PROCESSING_CANCEL_REQUEST", resourceCulture);
            }
        }
        
        internal static string LABEL_PROCESSING_FILE {
            get {
                return ResourceManager.GetString("LABEL_PROCESSING_FILE", resourceCulture);
            }
        }
        
        internal static string LABEL_PROCESSING_OBJECT {
            get {
                return ResourceManager.GetString("LABEL_PROCESSING_OBJECT", resourceCulture);
            }
        }
        
        internal static string LABEL_PROCESSING_PREPARE {
            get {
                return ResourceManager.GetString("LABEL_PROCESSING_PREPARE", resourceCulture);
            }
        }
        
        internal static string LABEL_PROCESSING_SITE {
            get {
                return ResourceManager.GetString("LABEL_PROCESSING_SITE", resourceCulture);
            }
        }
        
        internal static string LABEL_PROCESSING_SPATIAL_STRUCTURE {
            get {
                return ResourceManager.GetString("LABEL_PROCESSING_SPATIAL_STRUCTURE", resourceCulture);
            }
        }
        
        internal static string lblProgress {
            get {
                return ResourceManager.GetString("lblProgress", resourceCulture);
            }
        }
        
        internal static string MSG_ERROR {
            get {
                return ResourceManager.GetString("MSG_ERROR", resourceCulture);
            }
        }
        
        internal static string TITLE_DRAWING_CREATION_PROGRESS {
            get {
                return ResourceManager.GetString("TITLE_DRAWING_CREATION_PROGRESS", resourceCulture);
            }
        }
        
        internal static string TITLE_IFC_EXPORT_PROGRESS {
            get {
                return ResourceManager.GetString("TITLE_IFC_EXPORT_PROGRESS", resourceCulture);
            }
        }
    }
}
