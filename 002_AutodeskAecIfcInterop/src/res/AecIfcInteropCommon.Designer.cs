using System.Reflection;
using System.ComponentModel;

namespace Autodesk.Aec.Ifc.Interop.res
{
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Resources;
    using System.Runtime.CompilerServices;


    [DebuggerNonUserCode, CompilerGenerated, GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    public class AecIfcInteropCommon
    {
        private static ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        public AecIfcInteropCommon()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get {
                if (resourceMan == null)
                    resourceMan = new System.Resources.ResourceManager("Autodesk.Aec.Ifc.Interop.res.AecIfcInteropCommon", typeof(AecIfcInteropCommon).Assembly);
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture
        {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static System.Drawing.Icon AEC_ADT_DOC {
            get {
                object obj = ResourceManager.GetObject("AEC_ADT_DOC", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        public static string AEC_IFC_IDH_EXPORT {
            get {
                return ResourceManager.GetString("AEC_IFC_IDH_EXPORT", resourceCulture);
            }
        }
        
        public static string AEC_IFC_IDH_IMPORT {
            get {
                return ResourceManager.GetString("AEC_IFC_IDH_IMPORT", resourceCulture);
            }
        }
        
        public static string AEC_IFC_IDH_MAIN {
            get {
                return ResourceManager.GetString("AEC_IFC_IDH_MAIN", resourceCulture);
            }
        }
        
        public static string BEAM {
            get {
                return ResourceManager.GetString("BEAM", resourceCulture);
            }
        }
        
        public static string BLOCK {
            get {
                return ResourceManager.GetString("BLOCK", resourceCulture);
            }
        }
        
        public static string BRACE {
            get {
                return ResourceManager.GetString("BRACE", resourceCulture);
            }
        }
        
        public static string Building {
            get {
                return ResourceManager.GetString("Building", resourceCulture);
            }
        }
        
        public static string BUILDINGELEMENTPART {
            get {
                return ResourceManager.GetString("BUILDINGELEMENTPART", resourceCulture);
            }
        }
        
        public static string BUILDINGELEMENTPROXY {
            get {
                return ResourceManager.GetString("BUILDINGELEMENTPROXY", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string CHAMFEREDGEFEATURE {
            get {
                return ResourceManager.GetString("CHAMFEREDGEFEATURE", resourceCulture);
            }
        }
        
        public static string COLUMN {
            get {
                return ResourceManager.GetString("COLUMN", resourceCulture);
            }
        }
        
        public static string COVERING {
            get {
                return ResourceManager.GetString("COVERING", resourceCulture);
            }
        }
        
        public static string CURTAINWALL {
            get {
                return ResourceManager.GetString("CURTAINWALL", resourceCulture);
            }
        }
        
        public static string DEFAULT_PROJECT {
            get {
                return ResourceManager.GetString("DEFAULT_PROJECT", resourceCulture);
            }
        }
        
        public static string DISCRETEACCESSORY {
            get {
                return ResourceManager.GetString("DISCRETEACCESSORY", resourceCulture);
            }
        }
        
        public static string DISTRIBUTIONCHAMBERELEMENT {
            get {
                return ResourceManager.GetString("DISTRIBUTIONCHAMBERELEMENT", resourceCulture);
            }
        }
        
        public static string DISTRIBUTIONCONTROLELEMENT {
            get {
                return ResourceManager.GetString("DISTRIBUTIONCONTROLELEMENT", resourceCulture);
            }
        }
        
        public static string DISTRIBUTIONELEMENT {
            get {
                return ResourceManager.GetString("DISTRIBUTIONELEMENT", resourceCulture);
            }
        }
        
        public static string DISTRIBUTIONFLOWELEMENT {
            get {
                return ResourceManager.GetString("DISTRIBUTIONFLOWELEMENT", resourceCulture);
            }
        }
        
        public static string DOOR {
            get {
                return ResourceManager.GetString("DOOR", resourceCulture);
            }
        }
        
        public static string DOORWINDOWASSEMBLY {
            get {
                return ResourceManager.GetString("DOORWINDOWASSEMBLY", resourceCulture);
            }
        }
        
        public static string ELECTRICDISTRIBUTIONPOINT {
            get {
                return ResourceManager.GetString("ELECTRICDISTRIBUTIONPOINT", resourceCulture);
            }
        }
        
        public static string ELEMENTASSEMBLY {
            get {
                return ResourceManager.GetString("ELEMENTASSEMBLY", resourceCulture);
            }
        }
        
        public static string ENERGYCONVERSIONDEVICE {
            get {
                return ResourceManager.GetString("ENERGYCONVERSIONDEVICE", resourceCulture);
            }
        }
        
        public static string FASTENER {
            get {
                return ResourceManager.GetString("FASTENER", resourceCulture);
            }
        }
        
        public static string FLOWCONTROLLER {
            get {
                return ResourceManager.GetString("FLOWCONTROLLER", resourceCulture);
            }
        }
        
        public static string FLOWFITTING {
            get {
                return ResourceManager.GetString("FLOWFITTING", resourceCulture);
            }
        }
        
        public static string FLOWMOVINGDEVICE {
            get {
                return ResourceManager.GetString("FLOWMOVINGDEVICE", resourceCulture);
            }
        }
        
        public static string FLOWSEGMENT {
            get {
                return ResourceManager.GetString("FLOWSEGMENT", resourceCulture);
            }
        }
        
        public static string FLOWSTORAGEDEVICE {
            get {
                return ResourceManager.GetString("FLOWSTORAGEDEVICE", resourceCulture);
            }
        }
        
        public static string FLOWTERMINAL {
            get {
                return ResourceManager.GetString("FLOWTERMINAL", resourceCulture);
            }
        }
        
        public static string FLOWTREATMENTDEVICE {
            get {
                return ResourceManager.GetString("FLOWTREATMENTDEVICE", resourceCulture);
            }
        }
        
        public static string FOOTING {
            get {
                return ResourceManager.GetString("FOOTING", resourceCulture);
            }
        }
        
        public static string FURNISHINGELEMENT {
            get {
                return ResourceManager.GetString("FURNISHINGELEMENT", resourceCulture);
            }
        }
        
        public static string HELPTIP_EMAILADDRESSES {
            get {
                return ResourceManager.GetString("HELPTIP_EMAILADDRESSES", resourceCulture);
            }
        }
        
        public static string HELPTIP_FAXNUMBERS {
            get {
                return ResourceManager.GetString("HELPTIP_FAXNUMBERS", resourceCulture);
            }
        }
        
        public static string HELPTIP_MIDDLENAMES {
            get {
                return ResourceManager.GetString("HELPTIP_MIDDLENAMES", resourceCulture);
            }
        }
        
        public static string HELPTIP_NAMEPREFIXES {
            get {
                return ResourceManager.GetString("HELPTIP_NAMEPREFIXES", resourceCulture);
            }
        }
        
        public static string HELPTIP_NAMESUFFIXES {
            get {
                return ResourceManager.GetString("HELPTIP_NAMESUFFIXES", resourceCulture);
            }
        }
        
        public static string HELPTIP_TELEPHONENUMBERS {
            get {
                return ResourceManager.GetString("HELPTIP_TELEPHONENUMBERS", resourceCulture);
            }
        }
        
        public static string IFC {
            get {
                return ResourceManager.GetString("IFC", resourceCulture);
            }
        }
        
        public static string IFC_ADDRESS {
            get {
                return ResourceManager.GetString("IFC_ADDRESS", resourceCulture);
            }
        }
        
        public static string IFC_ADDRESS_ADDRESSLINES {
            get {
                return ResourceManager.GetString("IFC_ADDRESS_ADDRESSLINES", resourceCulture);
            }
        }
        
        public static string IFC_ADDRESS_COUNTRY {
            get {
                return ResourceManager.GetString("IFC_ADDRESS_COUNTRY", resourceCulture);
            }
        }
        
        public static string IFC_ADDRESS_INTERLOCATION {
            get {
                return ResourceManager.GetString("IFC_ADDRESS_INTERLOCATION", resourceCulture);
            }
        }
        
        public static string IFC_ADDRESS_POSTALBOX {
            get {
                return ResourceManager.GetString("IFC_ADDRESS_POSTALBOX", resourceCulture);
            }
        }
        
        public static string IFC_ADDRESS_POSTALCODE {
            get {
                return ResourceManager.GetString("IFC_ADDRESS_POSTALCODE", resourceCulture);
            }
        }
        
        public static string IFC_ADDRESS_REGION {
            get {
                return ResourceManager.GetString("IFC_ADDRESS_REGION", resourceCulture);
            }
        }
        
        public static string IFC_ADDRESS_TOWN {
            get {
                return ResourceManager.GetString("IFC_ADDRESS_TOWN", resourceCulture);
            }
        }
        
        public static string IFC_BUILDING_PSET_NAME {
            get {
                return ResourceManager.GetString("IFC_BUILDING_PSET_NAME", resourceCulture);
            }
        }
        
        public static string IFC_PROJECT_PSET_NAME {
            get {
                return ResourceManager.GetString("IFC_PROJECT_PSET_NAME", resourceCulture);
            }
        }
        
        public static string IFC_SITE_PSET_NAME {
            get {
                return ResourceManager.GetString("IFC_SITE_PSET_NAME", resourceCulture);
            }
        }
        
        public static string IFC_STOREY_PSET_NAME {
            get {
                return ResourceManager.GetString("IFC_STOREY_PSET_NAME", resourceCulture);
            }
        }
        
        public static string IFC_STYLE_PSET_SUFFIX {
            get {
                return ResourceManager.GetString("IFC_STYLE_PSET_SUFFIX", resourceCulture);
            }
        }
        
        public static string IfcBasePropertyDesc_Guid {
            get {
                return ResourceManager.GetString("IfcBasePropertyDesc_Guid", resourceCulture);
            }
        }
        
        public static string IfcBasePropertyDesc_Name {
            get {
                return ResourceManager.GetString("IfcBasePropertyDesc_Name", resourceCulture);
            }
        }
        
        public static string IfcBasePropertyDesc_ObjectType {
            get {
                return ResourceManager.GetString("IfcBasePropertyDesc_ObjectType", resourceCulture);
            }
        }
        
        public static string IFCPROXY {
            get {
                return ResourceManager.GetString("IFCPROXY", resourceCulture);
            }
        }
        
        public static string IFCSTYLE {
            get {
                return ResourceManager.GetString("IFCSTYLE", resourceCulture);
            }
        }
        
        public static string MECHANICALFASTENER {
            get {
                return ResourceManager.GetString("MECHANICALFASTENER", resourceCulture);
            }
        }
        
        public static string MEMBER {
            get {
                return ResourceManager.GetString("MEMBER", resourceCulture);
            }
        }
        
        public static string MSG_ERR_APP_DEBUG {
            get {
                return ResourceManager.GetString("MSG_ERR_APP_DEBUG", resourceCulture);
            }
        }
        
        public static string MSG_ERR_APP_ERROR {
            get {
                return ResourceManager.GetString("MSG_ERR_APP_ERROR", resourceCulture);
            }
        }
        
        public static string MSG_ERR_APP_EXCEPTION {
            get {
                return ResourceManager.GetString("MSG_ERR_APP_EXCEPTION", resourceCulture);
            }
        }
        
        public static string MSG_ERR_APP_WARNING {
            get {
                return ResourceManager.GetString("MSG_ERR_APP_WARNING", resourceCulture);
            }
        }
        
        public static string MSG_ERR_AXIS_WRONG_DIMENSION {
            get {
                return ResourceManager.GetString("MSG_ERR_AXIS_WRONG_DIMENSION", resourceCulture);
            }
        }
        
        public static string MSG_ERR_EXPORT_WITH_EXCEPTION {
            get {
                return ResourceManager.GetString("MSG_ERR_EXPORT_WITH_EXCEPTION", resourceCulture);
            }
        }
        
        public static string MSG_ERR_EXPORT_WITH_RUNTIME_EXCEPTION {
            get {
                return ResourceManager.GetString("MSG_ERR_EXPORT_WITH_RUNTIME_EXCEPTION", resourceCulture);
            }
        }
        
        public static string MSG_ERR_EXPORT_WITH_SYSTEM_EXCEPTION {
            get {
                return ResourceManager.GetString("MSG_ERR_EXPORT_WITH_SYSTEM_EXCEPTION", resourceCulture);
            }
        }
        
        public static string MSG_ERR_EXPORT_WITH_WARNING {
            get {
                return ResourceManager.GetString("MSG_ERR_EXPORT_WITH_WARNING", resourceCulture);
            }
        }
        
        public static string MSG_ERR_GEOMETRY_DISCONTINUOUS_ADT_RING {
            get {
                return ResourceManager.GetString("MSG_ERR_GEOMETRY_DISCONTINUOUS_ADT_RING", resourceCulture);
            }
        }
        
        public static string MSG_ERR_GEOMETRY_FACTORY_WITH_EXCEPTION {
            get {
                return ResourceManager.GetString("MSG_ERR_GEOMETRY_FACTORY_WITH_EXCEPTION", resourceCulture);
            }
        }
        
        public static string MSG_ERR_GEOMETRY_FACTORY_WITH_WARNING {
            get {
                return ResourceManager.GetString("MSG_ERR_GEOMETRY_FACTORY_WITH_WARNING", resourceCulture);
            }
        }
        
        public static string MSG_ERR_GEOMETRY_INVALID_ADT_PROFILE {
            get {
                return ResourceManager.GetString("MSG_ERR_GEOMETRY_INVALID_ADT_PROFILE", resourceCulture);
            }
        }
        
        public static string MSG_ERR_GEOMETRY_INVALID_ADT_RING {
            get {
                return ResourceManager.GetString("MSG_ERR_GEOMETRY_INVALID_ADT_RING", resourceCulture);
            }
        }
        
        public static string MSG_ERR_GEOMETRY_MORE_THAN_ONE_OUTER_BOUNDARY {
            get {
                return ResourceManager.GetString("MSG_ERR_GEOMETRY_MORE_THAN_ONE_OUTER_BOUNDARY", resourceCulture);
            }
        }
        
        public static string MSG_ERR_GEOMETRY_NO_FWPROFILE {
            get {
                return ResourceManager.GetString("MSG_ERR_GEOMETRY_NO_FWPROFILE", resourceCulture);
            }
        }
        
        public static string MSG_ERR_GEOMETRY_NON_PLANAR_CURVE {
            get {
                return ResourceManager.GetString("MSG_ERR_GEOMETRY_NON_PLANAR_CURVE", resourceCulture);
            }
        }
        
        public static string MSG_ERR_GEOMETRY_OPEN_ADT_RING {
            get {
                return ResourceManager.GetString("MSG_ERR_GEOMETRY_OPEN_ADT_RING", resourceCulture);
            }
        }
        
        public static string MSG_ERR_GEOMETRY_SELFINTERSECTED_ADT_RING {
            get {
                return ResourceManager.GetString("MSG_ERR_GEOMETRY_SELFINTERSECTED_ADT_RING", resourceCulture);
            }
        }
        
        public static string MSG_ERR_GEOMETRY_UNSUPPORTED_SEGMENT {
            get {
                return ResourceManager.GetString("MSG_ERR_GEOMETRY_UNSUPPORTED_SEGMENT", resourceCulture);
            }
        }
        
        public static string MSG_ERR_IMPORT_WITH_EXCEPTION {
            get {
                return ResourceManager.GetString("MSG_ERR_IMPORT_WITH_EXCEPTION", resourceCulture);
            }
        }
        
        public static string MSG_ERR_IMPORT_WITH_SYSTEM_EXCEPTION {
            get {
                return ResourceManager.GetString("MSG_ERR_IMPORT_WITH_SYSTEM_EXCEPTION", resourceCulture);
            }
        }
        
        public static string MSG_ERR_IMPORT_WITH_WARNING {
            get {
                return ResourceManager.GetString("MSG_ERR_IMPORT_WITH_WARNING", resourceCulture);
            }
        }
        
        public static string MSG_ERR_INVALID_IFCPERSONANDORGANIZATION {
            get {
                return ResourceManager.GetString("MSG_ERR_INVALID_IFCPERSONANDORGANIZATION", resourceCulture);
            }
        }
        
        public static string MSG_ERR_INVALID_PROJECTACTOR {
            get {
                return ResourceManager.GetString("MSG_ERR_INVALID_PROJECTACTOR", resourceCulture);
            }
        }
        
        public static string MSG_ERR_NO_GEOMETRY_FROM_STREAM {
            get {
                return ResourceManager.GetString("MSG_ERR_NO_GEOMETRY_FROM_STREAM", resourceCulture);
            }
        }
        
        public static string MSG_ERR_NO_REPRESENTATION {
            get {
                return ResourceManager.GetString("MSG_ERR_NO_REPRESENTATION", resourceCulture);
            }
        }
        
        public static string MSG_ERR_OBJECT_WITHOUT_CONTAINER {
            get {
                return ResourceManager.GetString("MSG_ERR_OBJECT_WITHOUT_CONTAINER", resourceCulture);
            }
        }
        
        public static string MSG_ERR_OBJECT_WITHOUT_PLACEMENT {
            get {
                return ResourceManager.GetString("MSG_ERR_OBJECT_WITHOUT_PLACEMENT", resourceCulture);
            }
        }
        
        public static string MSG_ERR_STYLE_CREATION {
            get {
                return ResourceManager.GetString("MSG_ERR_STYLE_CREATION", resourceCulture);
            }
        }
        
        public static string MSG_GEOMETRY_WARNING_TRIM_NOT_ON_CURVE {
            get {
                return ResourceManager.GetString("MSG_GEOMETRY_WARNING_TRIM_NOT_ON_CURVE", resourceCulture);
            }
        }
        
        public static string MSG_GEOMETRY_WARNING_UNSUPPORTED_TRIM {
            get {
                return ResourceManager.GetString("MSG_GEOMETRY_WARNING_UNSUPPORTED_TRIM", resourceCulture);
            }
        }
        
        public static string MSG_INFO {
            get {
                return ResourceManager.GetString("MSG_INFO", resourceCulture);
            }
        }
        
        public static string MSG_INFO_NO_GEO_REP_IN_BUILDINGELEMENTPROXY {
            get {
                return ResourceManager.GetString("MSG_INFO_NO_GEO_REP_IN_BUILDINGELEMENTPROXY", resourceCulture);
            }
        }
        
        public static string MSG_WARING_INPUT_IFCPERSON {
            get {
                return ResourceManager.GetString("MSG_WARING_INPUT_IFCPERSON", resourceCulture);
            }
        }
        
        public static string MSG_WARNING_FILE_EXIST {
            get {
                return ResourceManager.GetString("MSG_WARNING_FILE_EXIST", resourceCulture);
            }
        }
        
        public static string MSG_WARNING_INPUT_IFCORGANIZATION {
            get {
                return ResourceManager.GetString("MSG_WARNING_INPUT_IFCORGANIZATION", resourceCulture);
            }
        }
        
        public static string MSG_WARNING_INPUT_IFCPOSTALADDRESS {
            get {
                return ResourceManager.GetString("MSG_WARNING_INPUT_IFCPOSTALADDRESS", resourceCulture);
            }
        }
        
        public static string MSG_WARNING_SPACEBOUNDARY_NOTAIRTIGHT {
            get {
                return ResourceManager.GetString("MSG_WARNING_SPACEBOUNDARY_NOTAIRTIGHT", resourceCulture);
            }
        }
        
        public static string MSG_WARNING_UNSUPPORTED_PRODUCT {
            get {
                return ResourceManager.GetString("MSG_WARNING_UNSUPPORTED_PRODUCT", resourceCulture);
            }
        }
        
        public static string MSG_WARNING_WALL_COMPONENTS_OVERLAP {
            get {
                return ResourceManager.GetString("MSG_WARNING_WALL_COMPONENTS_OVERLAP", resourceCulture);
            }
        }
        
        public static string OCCUPANT {
            get {
                return ResourceManager.GetString("OCCUPANT", resourceCulture);
            }
        }
        
        public static string OPENING {
            get {
                return ResourceManager.GetString("OPENING", resourceCulture);
            }
        }
        
        public static string PILE {
            get {
                return ResourceManager.GetString("PILE", resourceCulture);
            }
        }
        
        public static string PLATE {
            get {
                return ResourceManager.GetString("PLATE", resourceCulture);
            }
        }
        
        public static string Project {
            get {
                return ResourceManager.GetString("Project", resourceCulture);
            }
        }
        
        public static string PROJECTIONELEMENT {
            get {
                return ResourceManager.GetString("PROJECTIONELEMENT", resourceCulture);
            }
        }
        
        public static string PROXY {
            get {
                return ResourceManager.GetString("PROXY", resourceCulture);
            }
        }
        
        public static string RAILING {
            get {
                return ResourceManager.GetString("RAILING", resourceCulture);
            }
        }
        
        public static string RAMP {
            get {
                return ResourceManager.GetString("RAMP", resourceCulture);
            }
        }
        
        public static string RAMPFLIGHT {
            get {
                return ResourceManager.GetString("RAMPFLIGHT", resourceCulture);
            }
        }
        
        public static string REINFORCINGBAR {
            get {
                return ResourceManager.GetString("REINFORCINGBAR", resourceCulture);
            }
        }
        
        public static string REINFORCINGMESH {
            get {
                return ResourceManager.GetString("REINFORCINGMESH", resourceCulture);
            }
        }
        
        public static string ROOF {
            get {
                return ResourceManager.GetString("ROOF", resourceCulture);
            }
        }
        
        public static string ROOFSLAB {
            get {
                return ResourceManager.GetString("ROOFSLAB", resourceCulture);
            }
        }
        
        public static string ROUNDEDEDGEFEATURE {
            get {
                return ResourceManager.GetString("ROUNDEDEDGEFEATURE", resourceCulture);
            }
        }
        
        public static string Site {
            get {
                return ResourceManager.GetString("Site", resourceCulture);
            }
        }
        
        public static string SLAB {
            get {
                return ResourceManager.GetString("SLAB", resourceCulture);
            }
        }
        
        public static string SPACE {
            get {
                return ResourceManager.GetString("SPACE", resourceCulture);
            }
        }
        
        public static string SpaceObjectsIDAutoSource {
            get {
                return ResourceManager.GetString("SpaceObjectsIDAutoSource", resourceCulture);
            }
        }
        
        public static string STAIR {
            get {
                return ResourceManager.GetString("STAIR", resourceCulture);
            }
        }
        
        public static string STAIRFLIGHT {
            get {
                return ResourceManager.GetString("STAIRFLIGHT", resourceCulture);
            }
        }
        
        public static string Storey {
            get {
                return ResourceManager.GetString("Storey", resourceCulture);
            }
        }
        
        public static string TENDON {
            get {
                return ResourceManager.GetString("TENDON", resourceCulture);
            }
        }
        
        public static string TENDONANCHOR {
            get {
                return ResourceManager.GetString("TENDONANCHOR", resourceCulture);
            }
        }
        
        public static string TRANSPORTELEMENT {
            get {
                return ResourceManager.GetString("TRANSPORTELEMENT", resourceCulture);
            }
        }
        
        public static string WALL {
            get {
                return ResourceManager.GetString("WALL", resourceCulture);
            }
        }
        
        public static string WINDOW {
            get {
                return ResourceManager.GetString("WINDOW", resourceCulture);
            }
        }
        
        public static string ZONE {
            get {
                return ResourceManager.GetString("ZONE", resourceCulture);
            }
        }
    }
}
