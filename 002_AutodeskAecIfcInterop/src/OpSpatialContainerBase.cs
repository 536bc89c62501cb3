using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.res;
using Autodesk.Aec.Ifc.Interop.Utils;
using AecEntity = Autodesk.Aec.DatabaseServices.Entity;
using MultiViewBlockReference = Autodesk.Aec.DatabaseServices.MultiViewBlockReference;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Base of the spatial structure: project, site, building and building storey.
    /// Holds the absolute coordinate system of the container, its IFC attributes and property sets,
    /// and the spatial elements that it aggregates.
    /// </summary>
    public abstract class OpSpatialContainerBase : OpObjectBase
    {
        public static readonly string s_propDefDescription = "Description";
        public static readonly string s_propDefLongName = "LongName";
        public static readonly string s_propDefCompositionType = "CompositionType";

        private bool m_alreadyDisposedOpSpatialContainerBase = false;

        protected FwCoordinate m_absCoordinate = null;
        private string m_guid = string.Empty;
        private string m_longName = string.Empty;
        private string m_objectType = string.Empty;
        private string m_compositionType = string.Empty;
        private string m_dwgName = string.Empty;
        private FwPropertySet m_propertySets = null;
        private IList<OpPropertySet> m_convertedPropertySets = new List<OpPropertySet>();
        // The spatial containers aggregated by this one
        private IList<OpSpatialContainerBase> m_spatialElements = new List<OpSpatialContainerBase>();

        #region Constructors
        protected OpSpatialContainerBase()
        {
        }

        protected OpSpatialContainerBase(string name, Matrix3d absCoordinate)
            : base(ObjectId.Null, name, Matrix3d.Identity)
        {
            m_absCoordinate = OpUtils.AcadCoord3dToFwCoord(absCoordinate.CoordinateSystem3d);
        }

        protected OpSpatialContainerBase(FwObjectBase fwObject)
            : base(fwObject)
        {
        }

        protected OpSpatialContainerBase(AecIfcCacheNode cacheNode)
            : base(cacheNode)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Absolute (world) coordinate system of the container
        /// </summary>
        public FwCoordinate AbsCoordinate
        {
            get { return m_absCoordinate; }
        }

        public string GUID
        {
            get { return m_guid; }
            set { m_guid = value ?? string.Empty; }
        }

        public string LongName
        {
            get { return m_longName; }
            set { m_longName = value ?? string.Empty; }
        }

        public string ObjectType
        {
            get { return m_objectType; }
            set { m_objectType = value ?? string.Empty; }
        }

        /// <summary>
        /// IFC composition type without its prefix: ELEMENT, COMPLEX or PARTIAL
        /// </summary>
        public string CompositionType
        {
            get { return m_compositionType; }
            set { m_compositionType = value; }
        }

        /// <summary>
        /// Name of the drawing that holds the container on import
        /// </summary>
        public string DwgName
        {
            get { return m_dwgName; }
            set { m_dwgName = value ?? string.Empty; }
        }

        public FwPropertySet PropertySets
        {
            get { return m_propertySets; }
            set { m_propertySets = value; }
        }

        /// <summary>
        /// Property sets converted for the slim object, which is attached to the drawing
        /// </summary>
        public IList<OpPropertySet> ConvertedPropertySets
        {
            get { return m_convertedPropertySets; }
            set { m_convertedPropertySets = value ?? new List<OpPropertySet>(); }
        }

        /// <summary>
        /// Localized name of the container for an IFC object without name
        /// </summary>
        public string DefaultLocalizedName
        {
            get
            {
                if (this is OpProject)
                    return AecIfcInteropCommon.Project;
                if (this is OpSite)
                    return AecIfcInteropCommon.Site;
                if (this is OpBuilding)
                    return AecIfcInteropCommon.Building;
                return AecIfcInteropCommon.Storey;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The spatial containers under this one
        /// </summary>
        public IList<OpSpatialContainerBase> SpatialElements
        {
            get { return m_spatialElements; }
        }

        public void AddSpatialElement(OpSpatialContainerBase spatialElement)
        {
            if (spatialElement == null || m_spatialElements.Contains(spatialElement))
                return;

            spatialElement.Container = this;
            m_spatialElements.Add(spatialElement);
        }

        /// <summary>
        /// Copy of the container without its Fw object, kept after the import (see OpHostExtendedDataHelper.AttachToDatabase)
        /// </summary>
        public abstract OpSpatialContainerBase CreateSlimObject();

        /// <summary>
        /// Name of the property set that holds the IFC attributes of the container
        /// </summary>
        protected abstract string ObjectAttributesPSetName();

        /// <summary>
        /// Takes the IFC attributes that are still empty from the attribute property set of the container
        /// </summary>
        protected virtual void UpdateObjectAttributesFromPSet()
        {
            if (PropertySets == null || PropertySets.PropertyDictionary == null)
                return;

            IList<FwProperty> properties;
            if (!PropertySets.PropertyDictionary.TryGetValue(ObjectAttributesPSetName(), out properties) || properties == null)
                return;

            foreach (FwProperty property in properties)
            {
                FwPropertySingleValue singleValue = property as FwPropertySingleValue;
                if (singleValue == null || singleValue.Value == null || string.IsNullOrEmpty(property.Name))
                    continue;

                string value = OpUtils.GetStringFromFwValue(singleValue.Value);
                if (string.IsNullOrEmpty(value))
                    continue;

                if (property.Name.Equals(s_propDefGUID) && string.IsNullOrEmpty(GUID))
                    GUID = value;
                else if (property.Name.Equals(s_propDefName) && string.IsNullOrEmpty(Name))
                    Name = value;
                else if (property.Name.Equals(s_propDefDescription) && string.IsNullOrEmpty(Description))
                    Description = value;
                else if (property.Name.Equals(s_propDefLongName) && string.IsNullOrEmpty(LongName))
                    LongName = value;
                else if (property.Name.Equals(s_propDefObjectType) && string.IsNullOrEmpty(ObjectType))
                    ObjectType = value;
                else if (property.Name.Equals(s_propDefCompositionType) && string.IsNullOrEmpty(CompositionType))
                    CompositionType = value;
            }
        }

        /// <summary>
        /// Writes the IFC attributes of the container into its attribute property set on the given object
        /// </summary>
        protected virtual void getAttributes(ObjectId idPPsetDef, DBObject aecObject)
        {
            if (aecObject == null || !OpUtils.IsValidObjectId(idPPsetDef))
                return;

            Database db = aecObject.Database;
            if (db == null)
                return;

            OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefGUID, GUID);
            OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefName, Name);
            OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefDescription, Description);
            OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefLongName, LongName);
            OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefObjectType, ObjectType);
            if (!string.IsNullOrEmpty(CompositionType))
                OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefCompositionType, CompositionType);
        }

        /// <summary>
        /// Reads the name and the description from the properties of an attribute property set
        /// </summary>
        protected static void GetNameAndDescriptionFromProperties(IList<FwProperty> properties, out string name, out string description)
        {
            name = string.Empty;
            description = string.Empty;
            if (properties == null)
                return;

            foreach (FwProperty property in properties)
            {
                FwPropertySingleValue singleValue = property as FwPropertySingleValue;
                if (singleValue == null || singleValue.Value == null)
                    continue;

                if (string.Equals(property.Name, s_propDefName, StringComparison.OrdinalIgnoreCase))
                    name = OpUtils.GetStringFromFwValue(singleValue.Value) ?? string.Empty;
                else if (string.Equals(property.Name, s_propDefDescription, StringComparison.OrdinalIgnoreCase))
                    description = OpUtils.GetStringFromFwValue(singleValue.Value) ?? string.Empty;
            }
        }

        /// <summary>
        /// Imports the body of the container (the survey points of a site) as a multi-view block, which becomes its AutoCAD object
        /// </summary>
        protected void ImportGeometryAsMVBlock()
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            using (Transaction tr = tm.StartTransaction())
            {
                using (OpMvBlockImporter opMvBlockImporter = new OpMvBlockImporter(FwObject as FwProductBase, kCounterType.OpSiteGeometry))
                {
                    opMvBlockImporter.CreateMvBlock();
                    AcadObjectId = opMvBlockImporter.AcadObjectId;
                }

                MultiViewBlockReference acadMVBlockReference = tr.GetObject(AcadObjectId, OpenMode.ForWrite) as MultiViewBlockReference;
                acadMVBlockReference.Description = GetImportName();
                tr.Commit();
            }
        }

        /// <summary>
        /// Gives the AutoCAD object of the container the classification of an IFC class
        /// </summary>
        protected void SetClassification(enumIfcObjectClassification enClassification)
        {
            if (enumIfcObjectClassification.kUnspecified == enClassification || !OpUtils.IsValidObjectId(AcadObjectId))
                return;

            TransactionManager tm = HostApplicationServices.WorkingDatabase.TransactionManager;
            using (Transaction tr = tm.StartTransaction())
            {
                AecEntity entity = tm.GetObject(AcadObjectId, OpenMode.ForWrite) as AecEntity;
                ObjectId classificationId;
                if (entity != null && OpIfcObjectClassification.Create(enClassification, out classificationId) && !entity.Classifications.Contains(classificationId))
                {
                    entity.Classifications.Add(classificationId);
                }
                tr.Commit();
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            if (!m_alreadyDisposedOpSpatialContainerBase && isDisposing)
            {
                foreach (OpSpatialContainerBase spatialElement in m_spatialElements)
                {
                    spatialElement.Dispose();
                }
                m_spatialElements.Clear();
            }
            m_alreadyDisposedOpSpatialContainerBase = true;

            base.Dispose(isDisposing);
        }
        #endregion
    }
}
