/*
 * Maps a building storey between the drawing and IFC in both directions. Export reuses or builds
 * an FwBuildingStorey, places it relative to its container when the container has an absolute
 * coordinate, pulls values from the storey's attribute property set, then copies the attributes
 * and generates it. Import fills the attributes either from the ATF cache node or from the
 * retrieved framework object, then takes name, description, GUID and long name from the shared
 * import getters. CreateSlimObject copies the result into a new storey, and AttachToXref writes
 * the attribute set, Elevation included, and the other property sets onto a block reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Aec.PropertyData;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.res;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Abstraction of IfcBuildingStorey: a level of the building, aggregated by an OpBuilding
    /// </summary>
    internal class OpBuildingStorey : OpSpatialContainerBase
    {
        public static readonly string s_propIfcBuildingStorey = "IfcBuildingStorey";
        private static readonly string PROPERTY_NAME_ELEVATION = "Elevation";
        /// <summary>
        /// Key of the storey's attribute property set; HasBuildingStoreyInformation,
        /// UpdateObjectAttributesFromPSet and AttachToXref all reach it through this name.
        /// </summary>
        private static readonly string s_propertySetStorey = AecIfcInteropCommon.IFC_STOREY_PSET_NAME;

        /// <summary>
        /// Stays 0.0 unless import or the attribute property set gives a value.
        /// </summary>
        private double m_elevation = 0.0;

        protected override string IfcAttributePPSetString()
        {
            return s_propIfcBuildingStorey;
        }

        /// <summary>
        /// Elevation of the storey above the building
        /// </summary>
        public double Elevation
        {
            get { return m_elevation; }
            set { m_elevation = value; }
        }

        #region Constructors
        public OpBuildingStorey(string name, Matrix3d absCoordinate)
            : base(name, absCoordinate)
        {
        }

        public OpBuildingStorey(string name, Matrix3d absCoordinate, string description)
            : this(name, absCoordinate)
        {
            Description = description;
        }

        public OpBuildingStorey(FwObjectBase fwObject)
            : base(fwObject)
        {
        }

        public OpBuildingStorey(AecIfcCacheNode cacheNode)
            : base(cacheNode)
        {
        }
        #endregion

        /// <summary>
        /// Tells whether a property set of an xref holds the attributes of a storey, and which
        /// </summary>
        static public bool HasBuildingStoreyInformation(ref FwPropertySet pset, out string name, out string description)
        {
            name = string.Empty;
            description = string.Empty;
            // False, with both outputs empty, when the set or its dictionary is null or lacks the
            // storey's attribute set; pset is only read here.
            if (pset == null || pset.PropertyDictionary == null || !pset.PropertyDictionary.ContainsKey(s_propertySetStorey))
                return false;

            GetNameAndDescriptionFromProperties(pset.PropertyDictionary[s_propertySetStorey], out name, out description);
            return true;
        }

        public override void Export()
        {
            OpUtils.RunExportOrImport(nameof(OpBuildingStorey), () => 0, true, AbortOperation, AppLogger.LogError, AppLogger.LogWarning, () =>
            {
                // The storey is placed relative to its building
                FwPlacement placement;
                // With a placed container, the local placement is the transformation between the
                // container's and the storey's matrices, and the placement refers to the
                // container's framework product.
                if (Container != null && Container.AbsCoordinate != null)
                {
                    Matrix3d storeyCoordinate = OpUtils.FwCoordToAcadMatrix3d(AbsCoordinate);
                    Matrix3d parentCoordinate = OpUtils.FwCoordToAcadMatrix3d(Container.AbsCoordinate);
                    Matrix3d storeyToParent = OpUtils.GetTransformationBetweenMatrixs(parentCoordinate, storeyCoordinate);
                    FwCoordinate localPlacement = OpUtils.AcadCoord3dToFwCoord(storeyToParent.CoordinateSystem3d);
                    FwProductBase parentFwObject = Container.FwObject as FwProductBase;
                    placement = new FwPlacement(ref localPlacement, ref parentFwObject);
                }
                else
                {
                    // Without a placed container, the absolute coordinate itself becomes the
                    // placement, with no parent.
                    FwCoordinate localPlacement = AbsCoordinate;
                    placement = new FwPlacement(ref localPlacement);
                }

                string hierarchicalRelationName = string.Empty;
                string hierarchicalRelationDescription = string.Empty;
                // An FwObject that is already a storey is reused, so the placement built above
                // only reaches a newly created storey.
                FwBuildingStorey storey = FwObject as FwBuildingStorey ??
                    new FwBuildingStorey(ref hierarchicalRelationName, ref hierarchicalRelationDescription, ref placement);
                if (Container != null)
                {
                    storey.AggregationParent = Container.FwObject;
                }

                // Must run before the defaults and the copying below: it can set attributes,
                // Elevation among them, from the attribute property set, and removes that set so
                // it is not exported as an ordinary property set.
                UpdateObjectAttributesFromPSet();
                // A missing GUID or name is filled in on this object too, so a later export keeps
                // the same values.
                if (string.IsNullOrEmpty(GUID))
                    GUID = OpGuidGenerator.GenerateGUID();
                if (string.IsNullOrEmpty(Name))
                    Name = DefaultLocalizedName;

                storey.GlobalId = GUID;
                storey.Name = Name;
                storey.Description = Description;
                storey.LongName = LongName;
                storey.ObjectType = ObjectType;
                storey.Elevation = Elevation;
                // Without property sets here, the framework storey keeps the ones it already has.
                if (PropertySets != null)
                {
                    storey.PropertySets = PropertySets;
                }

                storey.Generate();
                // Assigned only after Generate returns, so if Generate throws FwObject is left as
                // it was.
                FwObject = storey;
            });
        }

        public override void Import()
        {
            OpUtils.RunExportOrImport(nameof(OpBuildingStorey), () => GetStepID(), false, AbortOperation, AppLogger.LogError, AppLogger.LogWarning, () =>
            {
                if (UseATF)
                {
                    // ATF path: missing cache attributes default to elevation 0.0, an empty object
                    // type and composition type ELEMENT; PropertySets is not set here,
                    // CreateSlimObject reads the ATF property sets instead.
                    m_absCoordinate = OpUtils.AcadCoord3dToFwCoord(GetImportPlacement().CoordinateSystem3d);
                    Elevation = ATFCacheNode.GetAttributeValueOrDefault<double>("elevation", 0.0);
                    ObjectType = ATFCacheNode.GetAttributeValueOrDefault<string>("objecttype", string.Empty);
                    CompositionType = ATFCacheNode.GetAttributeValueOrDefault<string>("compositiontype", "ELEMENT");
                }
                else
                {
                    FwBuildingStorey storey = FwObject as FwBuildingStorey;
                    // Retrieve loads the framework storey's values before any of them is read.
                    storey.Retrieve();
                    if (storey.Placement != null && storey.Placement.RelativePlacement != null)
                    {
                        m_absCoordinate = OpUtils.GetAbsolutePlacement(storey.Placement);
                    }
                    else
                    {
                        // Without a relative placement the storey sits at the origin with the
                        // world axes.
                        m_absCoordinate = new FwCoordinate(new FwPoint(0.0, 0.0, 0.0), new FwVector(1.0, 0.0, 0.0), new FwVector(0.0, 1.0, 0.0), new FwVector(0.0, 0.0, 1.0));
                    }
                    Elevation = storey.Elevation;
                    ObjectType = storey.ObjectType;
                    PropertySets = storey.PropertySets;
                }

                // Shared by both paths; an empty imported name falls back to the localized default
                // name.
                string name = GetImportName();
                Name = string.IsNullOrEmpty(name) ? DefaultLocalizedName : name;
                Description = GetImportDescription();
                GUID = GetImportGuid();
                LongName = GetImportLongName();
            });
        }

        public override OpSpatialContainerBase CreateSlimObject()
        {
            // The copy gets only plain values: the absolute coordinate is turned back into a
            // matrix, and no framework object or cache node is passed.
            OpBuildingStorey storey = new OpBuildingStorey(Name, OpUtils.FwCoordToAcadMatrix3d(AbsCoordinate), Description);
            storey.GUID = GUID;
            storey.LongName = LongName;
            storey.ObjectType = ObjectType;
            storey.Elevation = Elevation;
            // Property sets come from the ATF cache or from the framework sets, matching the path
            // Import took.
            storey.ConvertedPropertySets = UseATF ? GetPropertySetsAtf(null, false) : OpPropertySetUtils.ConvertPSet(PropertySets, false);
            return storey;
        }

        protected override string ObjectAttributesPSetName()
        {
            return s_propertySetStorey;
        }

        protected override void UpdateObjectAttributesFromPSet()
        {
            base.UpdateObjectAttributesFromPSet();
            // The base attributes are taken first; without the attribute set there is nothing more
            // to read or remove.
            if (PropertySets == null || PropertySets.PropertyDictionary == null || !PropertySets.PropertyDictionary.ContainsKey(ObjectAttributesPSetName()))
                return;

            foreach (FwProperty property in PropertySets.PropertyDictionary[ObjectAttributesPSetName()])
            {
                FwPropertySingleValue singleValue = property as FwPropertySingleValue;
                // Only a single value property named Elevation whose value converts to a double
                // changes Elevation; other properties are skipped here.
                if (singleValue != null && singleValue.Value != null && PROPERTY_NAME_ELEVATION.Equals(property.Name))
                {
                    double elevation = 0.0;
                    if (singleValue.Value.GetValue(ref elevation))
                        Elevation = elevation;
                }
            }

            // Remove the attributes PSet from the PSet list after copying the attributes
            PropertySets.PropertyDictionary.Remove(ObjectAttributesPSetName());
        }

        /// <summary>
        /// Attaches the storey's attribute property set and its property sets to the reference of the drawing
        /// that holds the storey (on import as project), where the export finds the storey again
        /// </summary>
        public void AttachToXref(BlockReference xref)
        {
            // Six text properties plus Elevation as a real, the same values getAttributes writes
            // into the set.
            string[] textProperties = { s_propDefGUID, s_propDefName, s_propDefDescription, s_propDefLongName, s_propDefObjectType, s_propDefCompositionType };
            ObjectId idPPsetDef = OpPropertySetsImporter.AttachPropertySet(xref, ObjectAttributesPSetName(), false,
                textProperties.Select(name => new KeyValuePair<string, DataType>(name, DataType.Text))
                    .Concat(new[] { new KeyValuePair<string, DataType>(PROPERTY_NAME_ELEVATION, DataType.Real) }));
            getAttributes(idPPsetDef, xref);
            // The storey's other property sets are then imported from its framework object onto
            // the same reference.
            new OpPropertySetsImporter(FwObject as FwProductBase, xref).Import(false);
        }

        protected override void getAttributes(ObjectId idPPsetDef, DBObject aecObject)
        {
            // Returns early for a null object, one outside a database or an invalid definition id;
            // otherwise the base writes the common attributes and this override adds Elevation.
            if (aecObject == null || aecObject.Database == null || !OpUtils.IsValidObjectId(idPPsetDef))
                return;

            base.getAttributes(idPPsetDef, aecObject);
            OpPropertySetUtils.SetPropertyData(aecObject.Database, aecObject, idPPsetDef, PROPERTY_NAME_ELEVATION, Elevation);
        }
    }
}
