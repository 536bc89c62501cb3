using System;
using System.Collections.Generic;
using System.Reflection;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.res;
using SeverityLevel = Autodesk.Aec.Ifc.Common.LogSeverity.SeverityLevel;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// The options of one export or import: the static options come from the plug-in's settings
    /// (OpAecIfcRegistry), an instance gathers the file header and owner history information of an export.
    /// </summary>
    public class OpConfiguration
    {
        #region Data Members
        private static IDictionary<string, bool> m_buildingPSetsToBeSet = CreateBuildingPSets(true);

        private readonly enumOdIfcSchema m_schema;
        private readonly string m_sFileDesc;
        private readonly string m_sAuthor;
        private readonly string m_sCompany;
        private readonly string m_sLocation;
        private readonly string m_sAuthorization;
        #endregion

        #region Constructors
        /// <summary>
        /// Takes the export options as they are set now.
        /// </summary>
        public OpConfiguration()
        {
            OpAecIfcRegistry registry = OpAecIfcRegistry.GetInstance();
            m_schema = registry.IFC_Schema;
            m_sFileDesc = registry.IFC_FileDescription;
            m_sAuthor = string.Join(" ", new[] { registry.IFC_AuthorFirstName, registry.IFC_AuthorLastName }).Trim();
            m_sCompany = registry.IFC_Organization;
            m_sLocation = registry.IFC_Location;
            m_sAuthorization = registry.IFC_Authorization;
        }
        #endregion

        #region Static Options
        /// <summary>
        /// Whether the export follows the standard coordination view (no base curves, interferences as openings).
        /// </summary>
        public static bool ExportToStandard
        {
            get { return OpAecIfcRegistry.GetInstance().IFC_ExportToStandard; }
            set { OpAecIfcRegistry.GetInstance().IFC_ExportToStandard = value; }
        }

        /// <summary>
        /// Whether the import builds the bodies with the ASM modeler.
        /// </summary>
        public static bool ImportUsingASM
        {
            get { return OpAecIfcRegistry.GetInstance().IFC_ImportUsingASM; }
            set { OpAecIfcRegistry.GetInstance().IFC_ImportUsingASM = value; }
        }

        /// <summary>
        /// Level of the space boundaries to export: 0 none, 1 first level, 2 second level.
        /// </summary>
        public static int SpaceBoundaryLevel
        {
            get { return OpAecIfcRegistry.GetInstance().IFC_SpaceBoundaryOption; }
        }

        /// <summary>
        /// Whether the base quantities are exported.
        /// </summary>
        public static bool Quantity
        {
            get { return 1 == OpAecIfcRegistry.GetInstance().IFC_QuantityOption; }
        }

        public static string ExchangeRequirement
        {
            get { return OpAecIfcRegistry.GetInstance().IFC_ExchangeRequirement; }
        }

        /// <summary>
        /// 1 to beep when the virtual memory goes past its threshold.
        /// </summary>
        public static int VMThresholdAlert
        {
            get { return OpAecIfcRegistry.GetInstance().IFC_VMThresholdAlert; }
        }

        public static SeverityLevel LogSeverity
        {
            get
            {
                SeverityLevel level;
                return Enum.TryParse(OpAecIfcRegistry.GetInstance().IFC_LogSeverity, true, out level) ? level : SeverityLevel.WARNING;
            }
        }

        /// <summary>
        /// The building's property sets (and base quantities) to write, by name.
        /// </summary>
        public static IDictionary<string, bool> BuildingPSetsToBeSet
        {
            get { return m_buildingPSetsToBeSet; }
        }

        /// <summary>
        /// Marks every building property set as not to be written.
        /// </summary>
        public static void ResetBuildingPSetsToBeSet()
        {
            m_buildingPSetsToBeSet = CreateBuildingPSets(false);
        }

        private static IDictionary<string, bool> CreateBuildingPSets(bool bValue)
        {
            IDictionary<string, bool> psets = new Dictionary<string, bool>();
            foreach (string sName in new[] { AecIfcDNTResource.Pset_BuildingCommon, AecIfcDNTResource.Pset_BuildingUse,
                AecIfcDNTResource.Pset_BuildingUseAdjacent, AecIfcDNTResource.Pset_BuildingWaterStorage,
                AecIfcDNTResource.Pset_BuildingEnergyTarget, AecIfcDNTResource.BaseQuantities })
            {
                psets[sName] = bValue;
            }
            return psets;
        }
        #endregion

        #region File Header
        public enumOdIfcSchema Schema
        {
            get { return m_schema; }
        }

        public string FileDesc
        {
            get { return m_sFileDesc; }
        }

        public string Author
        {
            get { return m_sAuthor; }
        }

        public string Company
        {
            get { return m_sCompany; }
        }

        public string Location
        {
            get { return m_sLocation; }
        }

        public string Authorization
        {
            get { return m_sAuthorization; }
        }
        #endregion

        #region Owner History
        /// <summary>
        /// The owning person: the author's name.
        /// </summary>
        public string OwningPerson
        {
            get { return m_sAuthor; }
        }

        public string OrgId
        {
            get { return m_sCompany; }
        }

        public string OrgName
        {
            get { return m_sCompany; }
        }

        public string OrgDesc
        {
            get { return m_sLocation; }
        }

        /// <summary>
        /// Identifier of the exporting application: the plug-in's assembly name.
        /// </summary>
        public string AppId
        {
            get { return Assembly.GetExecutingAssembly().GetName().Name; }
        }

        public string AppVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public string AppName
        {
            get { return "AutoCAD Architecture IFC Interop"; }
        }

        public string OsPlatform
        {
            get { return Environment.OSVersion.VersionString; }
        }
        #endregion
    }
}
