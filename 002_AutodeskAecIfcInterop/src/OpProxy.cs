/*
 * Maps drawing entities (mass elements, multi-view blocks, plain blocks, solids, slabs and other
 * AEC entities) to IFC element objects on export, and rebuilds drawing objects from IFC elements
 * on import. On export, the ObjectId constructor first creates the matching framework element and
 * picks up materials. Export then fills in name, style, attributes, property sets, placement,
 * geometry, layer and presentation, and can generate the entity. On import, Import retrieves the
 * framework object, derives the element type, builds geometry by the ATF or the multi-view-block
 * path, then writes attributes, properties and layer back. The m_ElementType field is shared
 * state: construction, CreateGenericName and SetElementType write it, and the property set names,
 * CreateFwStyle and getGenericType read it, so it must be set before those run. Block-based
 * geometry is shared per block definition through the export cache, built by
 * CreateCachedObjectForExport.
 */
using System.Linq;

namespace Autodesk.Aec.Ifc.Interop
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using Autodesk.Aec.Ifc.Common;
    using Autodesk.Aec.Ifc.FrameWork;
    using Autodesk.Aec.Ifc.Interop.Controllers;
    using Autodesk.Aec.Ifc.Interop.res;
    using Autodesk.Aec.Ifc.Interop.Utils;
    using Autodesk.Aec.Ifc.Interop.CacheManagement;
    using acDb = Autodesk.AutoCAD.DatabaseServices;
    using acGm = Autodesk.AutoCAD.Geometry;
    using acRt = Autodesk.AutoCAD.Runtime;
    using aecDb = Autodesk.Aec.DatabaseServices;
    using aecArchDb = Autodesk.Aec.Arch.DatabaseServices;
    using aecStDb = Autodesk.Aec.Structural.DatabaseServices;
    using Autodesk.Aec.Ifc.Customized;
    using System.Collections.Specialized;

    /// <summary>
    /// class used for an IfcProxy Object
    /// </summary>
	public class OpProxy : OpProductBase, IStyleFactoryAdapter, IValidateStyle, ICacheableExportFactory, ICacheableFactory
	{
        /// <summary>
        /// kElementType, this is more specific than the present kCounterType
        /// IfcRamp,
        /// IfcRoof,
        /// IfcStair,
        /// IfcProxy,
        /// IfcCovering,
        /// IfcDistributionElement,
        /// IfcElementAssembly,
        /// IfcFurnishingElement,
        /// IfcProjectionElement,
        /// IfcTransportationElement
        /// </summary>
        public enum kElementType
        {
            /// <summary>
            /// IfcRailing,
            /// </summary>
            Railing,
            /// <summary>
            /// The name of each member is turned into text by IfcAttributePPSetString and
            /// IfcTypeAttributePPSetString. For example, Ramp yields the property set names
            /// "IfcRamp" and "IfcRampType", so renaming a member changes which property sets are
            /// read and written.
            /// </summary>
            Ramp,
            Roof,
            Stair,
            BuildingElementProxy,
            Covering,
            DistributionElement,
            ElementAssembly,
            FurnishingElement,
            ProjectionElement,
            TransportElement,
            RampFlight,
            StairFlight,
            DistributionChamberElement,
            DistributionControlElement,
            DistributionFlowElement,
            EnergyConversionDevice,
            FlowController,
            FlowFitting,
            FlowMovingDevice,
            FlowSegment,
            FlowStorageDevice,
            FlowTerminal,
            FlowTreatmentDevice,
            ChamferEdgeFeature,
            RoundedEdgeFeature,
            DiscreteAccessory,
            Fastener,
            MechanicalFastener,
            BuildingElementPart,
            Footing,
            Pile,
            ReinforcingBar,
            ReinforcingMesh,
            Tendon,
            TendonAnchor,
            Plate
        }

        /// <summary>
        /// kACAType -> the type of the designated entity that holds the proxy symbolic representation
        /// </summary>
        protected enum kACAType
        {
            /// <summary>
            /// The constructor sets exactly one of these by testing the entity's runtime type. Only
            /// MassElement and Slab change DominantComponentName; every other value yields an empty
            /// component name.
            /// </summary>
            MassElement,
            MultiViewBlock,
            Block,
            Solid,
            Solid3D,
            Slab,
            Others
        }

        /// <summary>
        /// Attributes that are defined by ADT when generate ifc proxy
        /// </summary>
        public static readonly string s_propDefNameOverride                = "NameOverride";
        /// <summary>
        /// These strings are property names looked up in the element's attribute property set.
        /// setAttributes reads them on export, and getAttributes and getAttributesATF write them on
        /// import, so both directions must use the same names.
        /// </summary>
        public static readonly string s_propDefDescriptionOverride         = "DescriptionOverride";
        /// <summary>
        /// Used instead of PredefinedType for building element proxies when OpUtils.IsSchema2xx()
        /// is true, both when reading and when writing.
        /// </summary>
        public static readonly string s_propDefCompositionType             = "CompositionType";
        /// <summary>
        /// Element-level predefined type, read for coverings, element assemblies, footings and
        /// piles, and for proxies outside the 2xx schema.
        /// </summary>
        public static readonly string s_propDefPredefinedType              = "PredefinedType";
        /// <summary>
        /// Read and written only for element assemblies; matched against the FACTORY and SITE enum
        /// names, and any other non-empty text becomes NOTDEFINED.
        /// </summary>
        public static readonly string s_propDefAssemblyPlace               = "AssemblyPlace";
        /// <summary>
        /// Read for transport elements with a direct double cast, so the stored value must be a
        /// boxed double; a missing value becomes 0.0.
        /// </summary>
        public static readonly string s_propDefCapacityByWeight            = "CapacityByWeight";
        /// <summary>
        /// Read for transport elements with a direct int cast, so the stored value must be a boxed
        /// int; a missing value becomes 0.
        /// </summary>
        public static readonly string s_propDefCapacityByNumber            = "CapacityByNumber";
        /// <summary>
        /// Holds the transport element's predefined type (ELEVATOR, ESCALATOR and so on), not a
        /// separate operation attribute.
        /// </summary>
        public static readonly string s_propDefOperationType               = "OperationType";
        public static readonly string s_propDefFeatureLength               = "FeatureLength";
        /// <summary>
        /// Read and written as a double for mechanical fasteners, together with NominalLength.
        /// </summary>
        public static readonly string s_propDefNominalDiameter             = "NominalDiameter";
        public static readonly string s_propDefNominalLength               = "NominalLength";
        /// <summary>
        /// Holds the pile construction type (CAST_IN_PLACE, COMPOSITE, ...), read and written only
        /// for piles.
        /// </summary>
        public static readonly string s_propDefConstructionType            = "ConstructionType";

        /// <summary>
        /// Property name on the style (type) property set, distinct from the element-level name
        /// even though the text is the same. setStyleAttributes reads it and getStyleAttributes
        /// writes it.
        /// </summary>
        public static readonly string s_typePropDefPredefinedType          = "PredefinedType";

        /// <summary>
        /// Material label used when a wall or slab style has no components and the style's
        /// shrinkwrap body material is exported instead.
        /// </summary>
        private static readonly string s_shirkBody = "Shrinkwrap";

        /// <summary>
        /// Defaults to true; within this class the flag is only stored and read back through
        /// DisposeWhenDone.
        /// </summary>
        private bool m_isDisposeWhenDone = true;

        /// <summary>
        /// Starts as BuildingElementProxy and is overwritten by CreateFwObject on export, by
        /// CreateGenericName for multi-view blocks, and by SetElementType on import. Any change
        /// here changes the property set names and the style class that CreateFwStyle builds.
        /// </summary>
        private OpProxy.kElementType      m_ElementType = kElementType.BuildingElementProxy;
        /// <summary>
        /// Set once by the ObjectId constructor from the entity's runtime type and read only by
        /// DominantComponentName; the FwProductBase constructor leaves it at Others.
        /// </summary>
        private kACAType            m_ACAType = kACAType.Others;

        /// <summary>
        /// Name of the attribute property set of the element
        /// </summary>
        /// <returns>"Ifc" followed by the element type</returns>
        protected override string IfcAttributePPSetString()
        {
            // Example: m_ElementType FlowTerminal gives "IfcFlowTerminal".
            string psetName = m_ElementType.ToString();
            psetName = "Ifc" + psetName;
            return psetName;
        }

        /// <summary>
        /// Name of the attribute property set of the element type (style)
        /// </summary>
        /// <returns>"Ifc" followed by the element type and "Type"</returns>
        protected override string IfcTypeAttributePPSetString()
        {
            // Example: m_ElementType Covering gives "IfcCoveringType", the property set read by
            // ExportStyleAttributes through FillFwStyle.
            string psetName = m_ElementType.ToString();
            psetName = "Ifc" + psetName + "Type";
            return psetName;
        }

        /// <summary>
        /// OpProxy constructor, called by OpObject instance by IOpObject based on the objectId
        /// </summary>
        /// <param name="id">ObjectId of the associated element</param>
        /// <param name="transformation">Transformation matrix</param>
        public OpProxy(
            acDb.ObjectId id, 
            acGm.Matrix3d transformation
            ) :
            base(id, transformation)
        {
            // Set before CreateFwObject runs, because that method overwrites CounterType with a
            // more specific counter when the entity has a recognised IFC classification.
            CounterType = kCounterType.OpBuildingElementProxy;
            // Builds the framework element from the entity's classification and also sets
            // m_ElementType and CounterType. If nothing matches, it falls back to a generic
            // BuildingElementProxy element.
            FwObject = CreateFwObject(AcadObjectId);

            // The entity is opened for read only, to classify it and read its style materials;
            // nothing is written.
            acDb.Database db = acDb.HostApplicationServices.WorkingDatabase;
            acDb.TransactionManager tm = db.TransactionManager;
            using (acDb.Transaction ent_tr = tm.StartTransaction())
            {
                acDb.DBObject aecObj = tm.GetObject(AcadObjectId, acDb.OpenMode.ForRead);

                // The type tests run top to bottom and the first match wins, so the order decides
                // which kACAType an entity gets when more than one test could hold.
                if (aecObj is aecDb.MassElement)
                {
                    m_ACAType = kACAType.MassElement;
                }
                else if (aecObj is aecDb.MultiViewBlockReference)
                {
                    m_ACAType = kACAType.MultiViewBlock;
                }
                else if (aecObj is acDb.BlockReference)
                {
                    m_ACAType = kACAType.Block;
                }
                else if (aecObj is acDb.Solid)
                {
                    m_ACAType = kACAType.Solid;
                }
                else if (aecObj is acDb.Solid3d)
                {
                    m_ACAType = kACAType.Solid3D;
                }
                else if (aecObj is aecArchDb.Slab)
                {
                    m_ACAType = kACAType.Slab;
                }
                else
                {
                    m_ACAType = kACAType.Others;
                }

                // Returns materials only for walls, slab bases and structural members; for any
                // other entity it returns null and MaterialComponents is left untouched.
                FwMaterialSelect fwMSelect = GetFwMetrialSelect(ref aecObj);
                if (fwMSelect != null)
                {
                    FwObject.MaterialComponents = fwMSelect;
                }

                // Committing not required
                ent_tr.Commit();
            }
        }

        /// <summary>
        /// OpProxy constructor, called by OpObject instance by IOpObject based on the FwObj
        /// </summary>
        /// <param name="obj">Associated element in ifc framework</param>
        public OpProxy(FwProductBase obj) :
            base(obj)
        {
            // Used on the import path. The framework object comes from the IFC file, so no drawing
            // entity is classified here and m_ACAType stays Others until SetElementType and the
            // classification in Import refine the type.
            CounterType = kCounterType.OpBuildingElementProxy;
        }

        /// <summary>
        /// Whether to have the FwObject DISPOSED when export is done
        /// </summary>
        public bool DisposeWhenDone
        {
            get
            {
                return m_isDisposeWhenDone;
            }

            set
            {
                m_isDisposeWhenDone = value;
            }
        }

        /// <summary>
        /// The element type defined in IFC
        /// IfcCovering
        /// IfcDistributionElement
        /// and etc.
        /// </summary>
        public kElementType ElementType
        {
            get
            {
                return m_ElementType;
            }

            set
            {
                m_ElementType = value;
            }
        }

        /// <summary>
        /// Export to FwObject
        /// </summary>
        /// <param name="generateFwObject">true = generate the Ifc file entities in the handler; false = otherwise</param>
        public override 
            void Export(bool generateFwObject)
        {
            // A stopped controller means the user cancelled. The method returns before any work,
            // leaving FwObject as it was.
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }

            // Snapshot of the logger's warning count. The finally block compares against it to
            // emit one summary warning if anything in this export added warnings.
            int warningCount = AppLogger.GetMessageStackWarningCount();

            try
            {

                /// get the transformation information
                acDb.Database db = acDb.HostApplicationServices.WorkingDatabase;
                acDb.TransactionManager tm = db.TransactionManager;

                // proxyEle is non-null only when FwObject is a FwGenericElement, the fallback type
                // from CreateFwObject. It also decides below whether the style is exported a
                // second time from the entity's StyleId.
                var proxyEle = FwObject as FwGenericElement;
                if (proxyEle != null)
                {
                    using (acDb.Transaction ent_tr = tm.StartTransaction())
                    {
                        acDb.DBObject aecObj = tm.GetObject(AcadObjectId, acDb.OpenMode.ForRead);

                        // For multi-view blocks, the IFC element type comes from the block
                        // definition name. CreateGenericName also updates m_ElementType, which
                        // must happen before ExportAttributes computes the property set name
                        // further down.
                        if (aecObj is aecDb.MultiViewBlockReference)
                        {
                            aecDb.MultiViewBlockReference mvb = aecObj as aecDb.MultiViewBlockReference;
                            aecDb.MultiViewBlockDefinition mvdef = mvb.BlockDefId.GetObject(acDb.OpenMode.ForRead)
                                as aecDb.MultiViewBlockDefinition;

                            string sElementType;
                            string block_name = mvdef.Name;

                            var genericElement = FwObject as FwGenericElement;
                            // Example: a definition named "IFCRAMPFLIGHT_Main" yields RampFlight
                            // and sets sElementType to the ramp flight label used for the element
                            // name.
                            genericElement.ElementType = CreateGenericName(block_name, out sElementType);
                            genericElement.Name = GetNameFromAECObject(sElementType);

                            // The style is looked up by the multi-view block's StyleId;
                            // OpStyleController passes this object as the style factory, so
                            // CreateFwStyle may be invoked.
                            FwStyleBase newFwStyle = OpStyleController.GetInstance().GetFwStyle(mvb.StyleId, this);
                            if(newFwStyle != null)
                            {
                                // The element stores a handle created from the style, not the
                                // style object returned by the controller.
                                FwObject.Style = (FwStyleBase)newFwStyle.CreateFwHandle();
                            }
                        }
                        else if (aecObj is acDb.BlockReference)
                        {
                            acDb.BlockReference blkRef = aecObj as acDb.BlockReference;
                            // Plain blocks are always named with the building element proxy label,
                            // whatever the block is called.
                            FwObject.Name = GetNameFromAECObject(AecIfcInteropCommon.BUILDINGELEMENTPROXY);

                            // Here the style key is the block reference's own ObjectId, not a
                            // style id. CreateFwStyle then builds a FwProxyStyle named after the
                            // block when m_ElementType is BuildingElementProxy.
                            FwStyleBase newFwStyle = OpStyleController.GetInstance().GetFwStyle(blkRef.ObjectId, this);
                            if (newFwStyle != null)
                            {
                                FwObject.Style = (FwStyleBase)newFwStyle.CreateFwHandle();
                            }
                        }
                        else if (aecObj is aecDb.MassElement)
                        {
                            aecDb.MassElement me = aecObj as aecDb.MassElement;
                            // Mass elements are named with the proxy label and take their style
                            // from the mass element style.
                            FwObject.Name = GetNameFromAECObject(AecIfcInteropCommon.BUILDINGELEMENTPROXY);

                            FwStyleBase newFwStyle = OpStyleController.GetInstance().GetFwStyle(me.StyleId, this);
                            if (newFwStyle != null)
                            {
                                FwObject.Style = (FwStyleBase)newFwStyle.CreateFwHandle();
                            }
                        }
                        else
                        {
                            // Any other entity held as a generic element gets only a name here; no
                            // style is assigned in this branch.
                            FwObject.Name = GetNameFromAECObject(AecIfcInteropCommon.BUILDINGELEMENTPROXY);
                        }
                        ent_tr.Commit();
                    }
                }

                // Description and object type are set for every FwObject, generic or specific,
                // after the name is settled.
                FwObject.Description = GetDescriptionFromAECObject();
                FwObject.ObjectType = GetIfcObjectTypeFromAECObject();

                using (acDb.Transaction ent_tr = tm.StartTransaction())
                {
                    acDb.DBObject aecObj = tm.GetObject(AcadObjectId, acDb.OpenMode.ForRead);
                    aecDb.Entity acEntity = aecObj as aecDb.Entity;

                    //export the style
                    if (acEntity != null && proxyEle == null)
                    {
                        FwStyleBase newFwStyle = OpStyleController.GetInstance().GetFwStyle(acEntity.StyleId, this);
                        if (newFwStyle != null)
                        {
                            FwObject.Style = (FwStyleBase)newFwStyle.CreateFwHandle();
                        }
                    }

                    // The attribute property set name comes from m_ElementType (for example
                    // "IfcCovering"), so this call depends on CreateGenericName having run first
                    // for multi-view blocks.
                    ExportAttributes(IfcAttributePPSetString(), aecObj, FwObject);

                    // Copies the entity's property sets onto FwObject inside the same transaction
                    // that holds the entity open.
                    var opPropertySetts = new OpPropertySetsExporter(aecObj, FwObject);
                    opPropertySetts.Export();

                    // Committing is cheaper than aborting.
                    ent_tr.Commit();
                }

                /// Get the local coordinates and assign it to the FwObject
                FwCoordinate fwPlacement = null;
                // Kept outside the transaction because the mapped-geometry branch later reuses it
                // to flip the Y axis of multi-view blocks.
                bool isRightHandRule = false;

                using (acDb.Transaction trans = tm.StartTransaction())
                {
                    acDb.Entity ent = tm.GetObject(AcadObjectId, acDb.OpenMode.ForRead) as acDb.Entity;

                    // The entity's ECS is used as its local placement; for left-handed setups it
                    // is mirrored on Y before conversion.
                    acGm.Matrix3d acMatrix = ent.Ecs;
                    isRightHandRule = IsRightHandRule();
                    if (!isRightHandRule)
                    {
                        // mirror for left hand
                        acMatrix = OpUtils.MirrorMatrixOnY(acMatrix);
                    }

                    // Converts the AutoCAD coordinate system (origin and three axes) into the
                    // framework's coordinate type.
                    fwPlacement = OpUtils.AcadCoord3dToFwCoord(acMatrix.CoordinateSystem3d);

                    // Committing is cheaper than aborting.
                    trans.Commit();
                }

                // This placement is kept only when FwObject has none yet, and even then it is
                // replaced a few lines below by a placement relative to the container.
                FwPlacement fwObjectPlacement = new FwPlacement(ref fwPlacement);
                if (FwObject.Placement == null)
                {
                    FwObject.Placement = fwObjectPlacement;

                    FwCoordinate fwLocalPlacement = FwObject.Placement.RelativePlacement;
                    // Row-major 4x4 matrix with the three axes as columns and the origin as the
                    // last column, i.e. the local-to-parent transform. Example: axes aligned with
                    // world and location (5,2,0) give a pure translation by (5,2,0).
                    double[] translationInfo =
                    {
                        fwLocalPlacement.XDir.X, fwLocalPlacement.YDir.X, fwLocalPlacement.ZDir.X, fwLocalPlacement.Location.X,
                        fwLocalPlacement.XDir.Y, fwLocalPlacement.YDir.Y, fwLocalPlacement.ZDir.Y, fwLocalPlacement.Location.Y,
                        fwLocalPlacement.XDir.Z, fwLocalPlacement.YDir.Z, fwLocalPlacement.ZDir.Z, fwLocalPlacement.Location.Z,
                        0.0, 0.0, 0.0, 1.0
                    };
                    var parentMatrix3d = new acGm.Matrix3d(translationInfo);
                    // PostMultiplyBy returns m_transformation times the local matrix, giving the
                    // entity's coordinate system in the outer frame. With an identity
                    // m_transformation the result equals the local placement unchanged.
                    var pureMatrix = m_transformation.PostMultiplyBy(parentMatrix3d);
                    var gloablFwCoord = OpUtils.AcadCoord3dToFwCoord(pureMatrix.CoordinateSystem3d);
                    FwPoint loc = gloablFwCoord.Location;
                    FwVector xdir = gloablFwCoord.XDir;
                    FwVector ydir = gloablFwCoord.YDir;
                    FwVector zdir = gloablFwCoord.ZDir;
                    // When there is no container, or its FwObject is not a product, parentProduct
                    // is null and the placement is built without a parent.
                    var parentProduct = Container?.FwObject as FwProductBase;
                    FwPlacement fwPlacement2 = new FwPlacement(ref loc, ref xdir, ref ydir, ref zdir, ref parentProduct);
                    FwObject.Placement = fwPlacement2;
                }

                /// get geometry information
                /// Create the FwRepresentation which will hold the premiative FwGeometry
                /// get searilized ACIS string; convert them into a list of FwGeometry
                FwRepresentation fwRep = new FwRepresentation("Body");
                IList<FwGeometry> geomList = new List<FwGeometry>();

                // Blocks and multi-view blocks are exported as mapped geometry, so every reference
                // to the same definition shares one representation map.
                bool isMappable = IsMappable(AcadObjectId);
                if (isMappable)
                {
                    // The cache is per type name of OpProxy, and the key is built from the
                    // definition id. This object is passed along and, being an
                    // ICacheableExportFactory, supplies CreateCachedObjectForExport to build the
                    // map.
                    ICacheManager cacheManager = OpExportCacheServices.GetInstance().GetCacheManager(OpCacheServices.GetTypeName<OpProxy>());
                    IKey key = new OpKeyStyleExportProxy(GetMappableObjectId(AcadObjectId));
                    ICacheable cachedObj = cacheManager.GetCachedObject(key, this);
                    // A missing or wrongly typed cache entry raises FwException, which the
                    // FwException handler below logs without aborting the whole export.
                    if (cachedObj == null || !(cachedObj is OpCachedProxyExport))
                    {
                        string msg = String.Format(
                            "ObjectId: {0} - Invalid cache type '{1}' return by cache manager or instance.",
                            AcadObjectId,
                            cachedObj?.GetType().ToString());
                        throw new FwException(msg);
                    }

                    var opCachedProxySty = cachedObj as OpCachedProxyExport;
                    var repMap = opCachedProxySty.GetValue() as FwRepresentationMap;

                    // Each element receives its own handle to the shared map rather than the
                    // cached map object itself.
                    FwRepresentationMap fwRepresentationMap = repMap.CreateFwHandle();

                    // Identity orientation and unit scale. These stay in effect for any mappable
                    // entity that is neither branch below.
                    FwPoint fwLocation = new FwPoint(0.0, 0.0, 0.0);
                    FwVector fwAxis1 = new FwVector(1.0, 0.0, 0.0);
                    FwVector fwAxis2 = new FwVector(0.0, 1.0, 0.0);
                    FwVector fwAxis3 = new FwVector(0.0, 0.0, 1.0);

                    double dScaleX = 1.0, dScaleY = 1.0, dScaleZ = 1.0;
                    using (acDb.Transaction trans = tm.StartTransaction())
                    {
                        acDb.DBObject aecObj = tm.GetObject(AcadObjectId, acDb.OpenMode.ForRead);
                        // For plain blocks, the origin and axes come straight from BlockTransform,
                        // so rotation and mirroring travel with the axes.
                        if (aecObj is acDb.BlockReference)
                        {
                            /// 01/23/2009: change to use GetScalingFactors() to support non-uniform 
                            /// scaling matrix. 
                            GetScalingFactor(AcadObjectId, out dScaleX, out dScaleY, out dScaleZ);
                            acDb.BlockReference bkRef = aecObj as acDb.BlockReference;
                            fwLocation = OpUtils.AcadPointToFwPoint(bkRef.BlockTransform.CoordinateSystem3d.Origin);
                            fwAxis1 = OpUtils.AcadVectorToFwVector(bkRef.BlockTransform.CoordinateSystem3d.Xaxis);
                            fwAxis2 = OpUtils.AcadVectorToFwVector(bkRef.BlockTransform.CoordinateSystem3d.Yaxis);
                            fwAxis3 = OpUtils.AcadVectorToFwVector(bkRef.BlockTransform.CoordinateSystem3d.Zaxis);
                        }
                        else if (aecObj is aecDb.MultiViewBlockReference)
                        {
                            // For multi-view blocks, the axes start world-aligned and are changed
                            // only by left-handedness and by negative scale signs; the insertion
                            // position itself is not copied here.
                            GetScalingFactor(AcadObjectId, out dScaleX, out dScaleY, out dScaleZ);
                            acGm.Vector3d xAxis = new acGm.Vector3d(1.0, 0.0, 0.0);
                            // In a left-handed setup the Y axis starts as (0,-1,0), matching the Y
                            // mirror applied to the ECS above.
                            acGm.Vector3d yAxis = isRightHandRule ? new acGm.Vector3d(0.0, 1.0, 0.0) : new acGm.Vector3d(0.0, -1.0, 0.0);//LHS
                            acGm.Vector3d zAxis = new acGm.Vector3d(0.0, 0.0, 1.0);

                            /// If the X/ Y/ Z scale is negative, reverse the X/ Y/ Z axis.
                            if (System.Math.Sign(dScaleX) < 0)
                            {
                                xAxis = xAxis.Negate();
                            }
                            if (System.Math.Sign(dScaleY) < 0)
                            {
                                yAxis = yAxis.Negate();
                            }
                            if (System.Math.Sign(dScaleZ) < 0)
                            {
                                zAxis = zAxis.Negate();
                            }

                            fwAxis1 = OpUtils.AcadVectorToFwVector(xAxis);
                            fwAxis2 = OpUtils.AcadVectorToFwVector(yAxis);
                            fwAxis3 = OpUtils.AcadVectorToFwVector(zAxis);
                        }

                        // Committing is cheaper than aborting.
                        trans.Commit();
                    }

                    FwMappedGeometry fwMappedGeometry = new FwMappedGeometry(fwRepresentationMap, fwLocation);
                    // Absolute values are stored because negative scales are already expressed by
                    // negated axes. Keeping the sign in both places would flip the geometry twice.
                    fwMappedGeometry.Scale1 = System.Math.Abs(dScaleX);
                    fwMappedGeometry.Scale2 = System.Math.Abs(dScaleY);
                    fwMappedGeometry.Scale3 = System.Math.Abs(dScaleZ);
                    fwMappedGeometry.Axis1 = fwAxis1;
                    fwMappedGeometry.Axis2 = fwAxis2;
                    fwMappedGeometry.Axis3 = fwAxis3;
                    // The axes are marked as ratio (direction) vectors rather than lengths.
                    fwMappedGeometry.Axis1.VectorType = enumVectorType.Ratio;
                    fwMappedGeometry.Axis2.VectorType = enumVectorType.Ratio;
                    fwMappedGeometry.Axis3.VectorType = enumVectorType.Ratio;
                    geomList.Add(fwMappedGeometry);
                    fwRep.GeometryList = geomList;
                }
                else
                {
                    // Explicit geometry path for solids, mass elements and other entities.
                    // CreateFwRep throws NoGeometryFromStreamException when it finds nothing,
                    // which the matching handler below turns into an info message.
                    fwRep = CreateFwRep();
                }

                // A null representation ends the export with an error log; FwObject keeps its
                // name, style and placement but gets no geometry and is not generated.
                if (fwRep == null)
                {
                    OpLogger.LogAppError(this, "Representation is not created");
                    return;
                }
                IList<FwRepresentation> reps = new List<FwRepresentation>();
                reps.Add(fwRep);

                // A roof does not hold geometry itself: the body goes to a single roof slab added
                // to its component list, sharing the roof's placement.
                if (FwObject is FwRoof)
                {
                    var fwRoof = FwObject as FwRoof;
                    // Example: a roof named "Roof A" gets a slab named "Roof A(1)"; the slab GUID
                    // is generated from the same entity id.
                    string roofSlabName = fwRoof.Name + "(" + (1).ToString() + ")";
                    string roofSlabGuid = OpGuidGenerator.GenerateGUID(AcadObjectId);
                    FwRoofSlab roofSlab = new FwRoofSlab(ref roofSlabGuid, ref roofSlabName);
                    roofSlab.Description = String.Empty;
                    roofSlab.GeoRep = reps;
                    roofSlab.Placement = fwRoof.Placement;
                    using (acDb.Transaction ent_tr = tm.StartTransaction())
                    {
                        acDb.Entity ent = tm.GetObject(AcadObjectId, acDb.OpenMode.ForRead) as acDb.Entity;
                        // The roof slab takes the layer of the source entity, looked up through
                        // the layer controller.
                        roofSlab.Layer = OpLayerController.GetInstance().GetFwLayer(ent.LayerId, this);
                    }
                    roofSlab.ObjectPresentation = GetPresentation();
                    fwRoof.ComponentList.Add(roofSlab);
                }
                else
                {
                    // All non-roof elements carry the representation list directly.
                    FwObject.GeoRep = reps;
                }

                FwElementBase ele = FwObject as FwElementBase;

                // Without a container, the element's spatial container is left as it was.
                if (Container != null)
                {
                    ele.Container = Container.FwObject as FwSpatialElementBase;
                }
                using (acDb.Transaction ent_tr = tm.StartTransaction())
                {
                    acDb.Entity ent = tm.GetObject(AcadObjectId, acDb.OpenMode.ForRead) as acDb.Entity;
                    // Layer lookup goes through OpLayerController using the entity's LayerId; the
                    // transaction is only needed to open the entity.
                    FwObject.Layer = OpLayerController.GetInstance().GetFwLayer(ent.LayerId, this);
                }
                // Presentation is taken from GetPresentation, which for blocks reads it from the
                // first entity inside the block definition.
                FwObject.ObjectPresentation = GetPresentation();

                // When generateFwObject is false, the element is filled in but its IFC entities
                // are left for the caller to generate.
                if (generateFwObject)
                {
                    FwObject.Generate();
                }
                return;
            }
            catch (IOException ex)
            {
                /// Log the error
                OpLogger.LogAppException(this, ex);
                // IO, out-of-memory and external errors stop the whole operation through the
                // controller state; FwException and other exceptions only log, and the caller can
                // continue with the next object.
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
                return;
            }
            catch (OutOfMemoryException ex)
            {
                /// log the error
                OpLogger.LogAppException(this, ex);
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
                return;
            }
            catch (ExternalException ex)
            {
                /// log the error
                OpLogger.LogAppException(this, ex);
                // External errors have no specific sub-state, so the controller is left with
                // Undefined.
                AbortOperation(ControllerState.Error, ControllerSubState.Undefined);
                return;
            }
            catch (FwException ex)
            {
                /// log the error, and errors are very likely coming from ADT
                OpLogger.LogAppException(this, ex);
                // The message names the class and the AcadObjectId so the failing entity can be
                // found in the drawing.
                string szMsg = String.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_EXCEPTION,
                                             "OpProxy",
                                             AcadObjectId);
                szMsg += Environment.NewLine;
                OpLogger.LogAppError(this, szMsg);
                return;
            }
            catch (NoGeometryFromStreamException)
            {
                // An entity without geometry is recorded in the object counter's failed list and
                // reported at info level, not as an error.
                OpObjectCount.GetInstance().AddToObjFailedNo3DGeoList(AcadObjectId);

                // warning
                AppLogger.LogInfo(
                    string.Format(AecIfcInteropCommon.MSG_INFO_NO_GEO_REP_IN_BUILDINGELEMENTPROXY, AcadObjectId));

                // FwObject is disposed and cleared, so after this path callers see a null FwObject
                // for this entity.
                if (FwObject != null)
                {
                    FwObject.Dispose();
                    FwObject = null;
                }
                return;
            }
            catch (Exception ex)
            {
                /// log the error
                OpLogger.LogAppException(this, ex);
                // Any other exception is logged with the system-exception message; the controller
                // state is not changed.
                string szMsg = String.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_SYSTEM_EXCEPTION,
                                             "OpProxy",
                                             AcadObjectId);
                szMsg += Environment.NewLine;
                OpLogger.LogAppError(this, szMsg);
                return;
            }
            finally
            {
                // Runs on every exit, including cancellation-free returns, and adds one summary
                // warning only if the warning count grew during this call.
                if (warningCount != AppLogger.GetMessageStackWarningCount())
                {
                    // General warnings
                    string szMsg = String.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_WARNING,
                                                 "OpProxy",
                                                 AcadObjectId);
                    szMsg += Environment.NewLine;
                    OpLogger.LogAppWarning(this, szMsg);
                }
            }
        }

        /// <summary>
        /// The name to the component that for which calculation is based
        /// </summary>
        protected override string DominantComponentName
        {
            get
            {
                // MassElement maps to "Entity" and Slab to "Boundary"; every other kACAType yields
                // the empty string. GetPresentation passes this to the base overload, and "Entity"
                // is what GetComponentName turns into "Body".
                string component = String.Empty;

                switch (m_ACAType)
                {
                    case kACAType.MassElement:
                        component = "Entity";
                        break;
                    case kACAType.Slab:
                        component = "Boundary";
                        break;
                }

                return component;
            }
        }

        /// <summary>
        /// GetStyleId, this is a utility method used in a concrete class, it is the responsibility of derived class 
        /// to call this method at the right time
        /// </summary>
        /// <returns></returns>
        public override acDb.ObjectId GetStyleId()
        {
            // Only mass elements provide a style id here; every other entity returns
            // ObjectId.Null.
            acDb.ObjectId styleId = acDb.ObjectId.Null;
            acDb.Database db = acDb.HostApplicationServices.WorkingDatabase;
            acDb.TransactionManager tm = db.TransactionManager;
            using (acDb.Transaction ent_tr = tm.StartTransaction())
            {
                acDb.DBObject aecObj = tm.GetObject(AcadObjectId, acDb.OpenMode.ForRead);

                if (aecObj is aecDb.MassElement)
                {
                    aecDb.MassElement massE = aecObj as aecDb.MassElement;
                    if (massE != null)
                    {
                        styleId = massE.StyleId;
                    }
                }

                // Committing not required
                ent_tr.Commit();
            }

            return styleId;
        }

        /// <summary>
        /// Get all the possible information that could be useful to calculate material information
        /// </summary>
        /// <param name="displayComponentName">name of the component that the material relevance is calculated at</param>
        /// <returns>material information</returns>
        protected override MaterialInformation GetMaterialInformation(string displayComponentName)
        {
            // Result stays null unless the entity is a mass element and a material definition can
            // be found for the requested component.
            MaterialInformation materialInfo = null;

            acDb.Database db = acDb.HostApplicationServices.WorkingDatabase;
            acDb.TransactionManager tm = db.TransactionManager;
            using (acDb.Transaction ent_tr = tm.StartTransaction())
            {
                var massE = tm.GetObject(AcadObjectId, acDb.OpenMode.ForRead) as aecDb.MassElement;
                if (massE != null)
                {
                    var massEStl = tm.GetObject(massE.StyleId, acDb.OpenMode.ForRead) as aecDb.MassElementStyle;
                    acGm.IntegerCollection icMatComponentId = new acGm.IntegerCollection();
                    StringCollection strColMatComponentNames = new StringCollection();
                    acDb.ObjectIdCollection idColMatDef = new acDb.ObjectIdCollection();

                    // Fills three parallel collections: for index i, the component id, the
                    // component name and the material definition id all describe the same style
                    // component.
                    massEStl.GetMaterialComponents(ref icMatComponentId, ref strColMatComponentNames, ref idColMatDef);

                    // Only "Entity" is translated (to "Body"); any other display name becomes the
                    // empty string and normally finds no style component.
                    string componentName = GetComponentName(displayComponentName);

                    acDb.ObjectId materialId = acDb.ObjectId.Null;

                    // -1 marks "no style component found". With -1, only an override whose
                    // ComponentId is also -1 would match below.
                    int componentId = -1;
                    if (strColMatComponentNames.Contains(componentName))
                    {
                        componentId = icMatComponentId[strColMatComponentNames.IndexOf(componentName)];
                    }

                    // Check for overide
                    foreach (aecDb.Override overrideInstance in massE.Overrides)
                    {
                        if (overrideInstance is aecDb.OverrideMaterialAssignment)
                        {
                            aecDb.OverrideMaterialAssignment matAssign = overrideInstance as aecDb.OverrideMaterialAssignment;
                            if (matAssign != null && matAssign.ComponentId == componentId)
                            {
                                materialId = matAssign.MaterialId;
                                break;
                            }
                        }
                    }

                    // if no override, but an actually component name --> retrieve from style 
                    if (materialId == acDb.ObjectId.Null && strColMatComponentNames.Contains(componentName))
                    {
                        materialId = idColMatDef[strColMatComponentNames.IndexOf(componentName)];
                    }

                    // Example: the style has components ("Body", id 3) and no override, so the
                    // material id at the "Body" index is opened and converted into
                    // MaterialInformation.
                    if (materialId != acDb.ObjectId.Null)
                    {
                        var materialDef = tm.GetObject(materialId, acDb.OpenMode.ForRead) as aecDb.MaterialDefinition;
                        materialInfo = InteropUtils.GetMaterialInformation(materialDef);
                    }
                }

                // Committing not necessary
                ent_tr.Commit();
            }

            return materialInfo;
        }

        /// <summary>
        /// Get the acad component name from the display component name used in the Material definition UI
        /// </summary>
        /// <param name="displayComponentName">Displayed component name</param>
        /// <returns></returns>
        private string GetComponentName(string displayComponentName)
        {
            // Maps the display name used by the material UI to the internal component name;
            // "Entity" becomes "Body", anything else the empty string.
            string componentName = string.Empty;

            if (displayComponentName == "Entity")
            {
                componentName = "Body";
            }

            return componentName;
        }

        /// <summary>
        /// Get Presentation information
        /// </summary>
        /// <param name="colorByMaterial">true/ false color by material</param>
        /// <returns>FwGeneralPresentation instance</returns>
        public override FwGeneralPresentation GetPresentation(out bool colorByMaterial)
        {
            // colorByMaterial is false unless the delegated call sets it.
            FwGeneralPresentation generalPresentation = null;
            colorByMaterial = false;

            acDb.Database db = acDb.HostApplicationServices.WorkingDatabase;
            acDb.TransactionManager tm = db.TransactionManager;
            using (acDb.Transaction ent_tr = tm.StartTransaction())
            {
                acDb.DBObject aecObj = tm.GetObject(AcadObjectId, acDb.OpenMode.ForRead);
                // For blocks and multi-view blocks, the presentation of the first entity inside
                // the referenced block definition is used, not that of the reference itself.
                if ((aecObj is aecDb.MultiViewBlockReference) || (aecObj is acDb.BlockReference))
                {
                    acDb.ObjectId BlkdefID = acDb.ObjectId.Null;
                    if (aecObj is aecDb.MultiViewBlockReference)
                    {
                        aecDb.MultiViewBlockReference mv = aecObj as aecDb.MultiViewBlockReference;
                        aecDb.MultiViewBlockDefinition mvDef = tm.GetObject(mv.BlockDefId, acDb.OpenMode.ForRead)
                            as aecDb.MultiViewBlockDefinition;
                        // A multi-view block may reference several blocks; only the first one
                        // returned is used, and an empty collection leaves BlkdefID Null and the
                        // presentation null.
                        acDb.ObjectIdCollection ref_blk = mvDef.GetAllBlocksReferenced();
                        if (ref_blk.Count != 0)
                        {
                            BlkdefID = ref_blk[0];
                        }

                    }
                    else if (aecObj is acDb.BlockReference)
                    {
                        acDb.BlockReference blockRef = aecObj as acDb.BlockReference;
                        BlkdefID = blockRef.BlockTableRecord;
                    }

                    if (BlkdefID != acDb.ObjectId.Null)
                    {
                        acDb.BlockTableRecord blkRef = tm.GetObject(BlkdefID, acDb.OpenMode.ForRead) as acDb.BlockTableRecord;
                        if (blkRef != null)
                        {
                            acDb.ObjectId objID = acDb.ObjectId.Null;
                            // The loop stops after the first object id, so the presentation comes
                            // from the first entity stored in the block; an empty block yields no
                            // presentation.
                            foreach (acDb.ObjectId subId in blkRef)
                            {
                                objID = subId;
                                break;
                            }

                            if (objID != acDb.ObjectId.Null)
                            {
                                // A temporary Op wrapper is created for the inner entity with an
                                // identity transform and this object's container, and its own
                                // GetPresentation logic supplies the result.
                                OpProductBase obj = OpObjectFactory.GetInstance().CreateObject(objID,
                                                                               acGm.Matrix3d.Identity,
                                                                               tm,
                                                                               true,
                                                                               this.Container) as OpProductBase;

                                if (obj != null)
                                {
                                    generalPresentation = obj.GetPresentation(out colorByMaterial);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Other entities use the base presentation logic, keyed by
                    // DominantComponentName ("Entity" for mass elements, "Boundary" for slabs,
                    // empty otherwise).
                    generalPresentation = GetPresentation(DominantComponentName, out colorByMaterial);
                }

                // Committing not required
                ent_tr.Commit();
            }

            return generalPresentation;
        }

        /// <summary>
        /// Create the new generic entity name
        /// </summary>
        /// <param name="blockname">name of the block</param>
        /// <param name="strname">variable to store the new name</param>
        /// <returns></returns>
        private enumGenericElementType CreateGenericName(string blockname, out string strname)
        {
            // Defaults returned when the name does not start with "IFC" or matches no keyword; in
            // the first case m_ElementType is left unchanged.
            enumGenericElementType genericEltype = enumGenericElementType.BuildingElementProxy;

            strname = AecIfcInteropCommon.BUILDINGELEMENTPROXY;

            string sIfc = "IFC";

            // if the name begins with "IFC"
            if (blockname.StartsWith(sIfc, StringComparison.Ordinal))
            {
                string strTemp = blockname;

                // Keywords are tested in order and the first substring match wins, so longer
                // keywords that contain shorter ones must come first. Example:
                // "IFCFLOWSEGMENT_ROOF" becomes FlowSegment, because FLOWSEGMENT is tested before
                // ROOF.
                if (strTemp.Contains("BUILDINGELEMENTPROXY"))
                {
                    genericEltype = enumGenericElementType.BuildingElementProxy;
                    strname = AecIfcInteropCommon.BUILDINGELEMENTPROXY;
                    m_ElementType = kElementType.BuildingElementProxy;
                }
                else if (strTemp.Contains("COVERING"))
                {
                    genericEltype = enumGenericElementType.Covering;
                    strname = AecIfcInteropCommon.COVERING;
                    m_ElementType = kElementType.Covering;
                }
                else if (strTemp.Contains("DISTRIBUTIONELEMENT"))
                {
                    genericEltype = enumGenericElementType.DistributionElement;
                    strname = AecIfcInteropCommon.DISTRIBUTIONELEMENT;
                    m_ElementType = kElementType.DistributionElement;
                }
                else if (strTemp.Contains("ELEMENTASSEMBLY"))
                {
                    genericEltype = enumGenericElementType.ElementAssembly;
                    strname = AecIfcInteropCommon.ELEMENTASSEMBLY;
                    m_ElementType = kElementType.ElementAssembly;
                }
                else if (strTemp.Contains("FURNISHINGELEMENT"))
                {
                    genericEltype = enumGenericElementType.FurnishingElement;
                    strname = AecIfcInteropCommon.FURNISHINGELEMENT;
                    m_ElementType = kElementType.FurnishingElement;
                }
                else if (strTemp.Contains("PROJECTIONELEMENT"))
                {
                    genericEltype = enumGenericElementType.ProjectionElement;
                    strname = AecIfcInteropCommon.PROJECTIONELEMENT;
                    m_ElementType = kElementType.ProjectionElement;
                }
                else if (strTemp.Contains("TRANSPORTELEMENT"))
                {
                    genericEltype = enumGenericElementType.TransportElement;
                    strname = AecIfcInteropCommon.TRANSPORTELEMENT;
                    m_ElementType = kElementType.TransportElement;
                }
                else if (strTemp.Contains("RAMPFLIGHT"))
                {
                    genericEltype = enumGenericElementType.RampFlight;
                    strname = AecIfcInteropCommon.RAMPFLIGHT;
                    m_ElementType = kElementType.RampFlight;
                }
                else if (strTemp.Contains("STAIRFLIGHT"))
                {
                    genericEltype = enumGenericElementType.StairFlight;
                    strname = AecIfcInteropCommon.STAIRFLIGHT;
                    m_ElementType = kElementType.StairFlight;
                }
                else if (strTemp.Contains("DISTRIBUTIONCHAMBERELEMENT"))
                {
                    genericEltype = enumGenericElementType.DistributionChamberElement;
                    strname = AecIfcInteropCommon.DISTRIBUTIONCHAMBERELEMENT;
                    m_ElementType = kElementType.DistributionChamberElement;
                }
                else if (strTemp.Contains("DISTRIBUTIONCONTROLELEMENT"))
                {
                    genericEltype = enumGenericElementType.DistributionControlElement;
                    strname = AecIfcInteropCommon.DISTRIBUTIONCONTROLELEMENT;
                    m_ElementType = kElementType.DistributionControlElement;
                }
                else if (strTemp.Contains("DISTRIBUTIONFLOWELEMENT"))
                {
                    genericEltype = enumGenericElementType.DistributionFlowElement;
                    strname = AecIfcInteropCommon.DISTRIBUTIONFLOWELEMENT;
                    m_ElementType = kElementType.DistributionFlowElement;
                }
                else if (strTemp.Contains("ENERGYCONVERSIONDEVICE"))
                {
                    genericEltype = enumGenericElementType.EnergyConversionDevice;
                    strname = AecIfcInteropCommon.ENERGYCONVERSIONDEVICE;
                    m_ElementType = kElementType.EnergyConversionDevice;
                }
                else if (strTemp.Contains("FLOWCONTROLLER"))
                {
                    genericEltype = enumGenericElementType.FlowController;
                    strname = AecIfcInteropCommon.FLOWCONTROLLER;
                    m_ElementType = kElementType.FlowController;
                }
                else if (strTemp.Contains("FLOWFITTING"))
                {
                    genericEltype = enumGenericElementType.FlowFitting;
                    strname = AecIfcInteropCommon.FLOWFITTING;
                    m_ElementType = kElementType.FlowFitting;
                }
                else if (strTemp.Contains("FLOWMOVINGDEVICE"))
                {
                    genericEltype = enumGenericElementType.FlowMovingDevice;
                    strname = AecIfcInteropCommon.FLOWMOVINGDEVICE;
                    m_ElementType = kElementType.FlowMovingDevice;
                }
                else if (strTemp.Contains("FLOWSEGMENT"))
                {
                    genericEltype = enumGenericElementType.FlowSegment;
                    strname = AecIfcInteropCommon.FLOWSEGMENT;
                    m_ElementType = kElementType.FlowSegment;
                }
                else if (strTemp.Contains("FLOWSTORAGEDEVICE"))
                {
                    genericEltype = enumGenericElementType.FlowStorageDevice;
                    strname = AecIfcInteropCommon.FLOWSTORAGEDEVICE;
                    m_ElementType = kElementType.FlowStorageDevice;
                }
                else if (strTemp.Contains("FLOWTERMINAL"))
                {
                    genericEltype = enumGenericElementType.FlowTerminal;
                    strname = AecIfcInteropCommon.FLOWTERMINAL;
                    m_ElementType = kElementType.FlowTerminal;
                }
                else if (strTemp.Contains("FLOWTREATMENTDEVICE"))
                {
                    genericEltype = enumGenericElementType.FlowTreatmentDevice;
                    strname = AecIfcInteropCommon.FLOWTREATMENTDEVICE;
                    m_ElementType = kElementType.FlowTreatmentDevice;
                }
                else if (strTemp.Contains("CHAMFEREDGEFEATURE"))
                {
                    genericEltype = enumGenericElementType.ChamferEdgeFeature;
                    strname = AecIfcInteropCommon.CHAMFEREDGEFEATURE;
                    m_ElementType = kElementType.ChamferEdgeFeature;
                }
                else if (strTemp.Contains("ROUNDEDEDGEFEATURE"))
                {
                    genericEltype = enumGenericElementType.RoundedEdgeFeature;
                    strname = AecIfcInteropCommon.ROUNDEDEDGEFEATURE;
                    m_ElementType = kElementType.RoundedEdgeFeature;
                }
                else if (strTemp.Contains("DISCRETEACCESSORY"))
                {
                    genericEltype = enumGenericElementType.DiscreteAccessory;
                    strname = AecIfcInteropCommon.DISCRETEACCESSORY;
                    m_ElementType = kElementType.DiscreteAccessory;
                }
                else if (strTemp.Contains("MECHANICALFASTENER"))
                {
                    genericEltype = enumGenericElementType.MechanicalFastener;
                    strname = AecIfcInteropCommon.MECHANICALFASTENER;
                    m_ElementType = kElementType.MechanicalFastener;
                }
                else if (strTemp.Contains("FASTENER"))
                {
                    genericEltype = enumGenericElementType.Fastener;
                    strname = AecIfcInteropCommon.FASTENER;
                    m_ElementType = kElementType.Fastener;
                }
                else if (strTemp.Contains("BUILDINGELEMENTPART"))
                {
                    genericEltype = enumGenericElementType.BuildingElementPart;
                    strname = AecIfcInteropCommon.BUILDINGELEMENTPART;
                    m_ElementType = kElementType.BuildingElementPart;
                }
                else if (strTemp.Contains("FOOTING"))
                {
                    genericEltype = enumGenericElementType.Footing;
                    strname = AecIfcInteropCommon.FOOTING;
                    m_ElementType = kElementType.Footing;
                }
                else if (strTemp.Contains("PILE"))
                {
                    genericEltype = enumGenericElementType.Pile;
                    strname = AecIfcInteropCommon.PILE;
                    m_ElementType = kElementType.Pile;
                }
                else if (strTemp.Contains("REINFORCINGBAR"))
                {
                    genericEltype = enumGenericElementType.ReinforcingBar;
                    strname = AecIfcInteropCommon.REINFORCINGBAR;
                    m_ElementType = kElementType.ReinforcingBar;
                }
                else if (strTemp.Contains("REINFORCINGMESH"))
                {
                    genericEltype = enumGenericElementType.ReinforcingMesh;
                    strname = AecIfcInteropCommon.REINFORCINGMESH;
                    m_ElementType = kElementType.ReinforcingMesh;
                }
                else if (strTemp.Contains("TENDONANCHOR"))
                {
                    genericEltype = enumGenericElementType.TendonAnchor;
                    strname = AecIfcInteropCommon.TENDONANCHOR;
                    m_ElementType = kElementType.TendonAnchor;
                }
                else if (strTemp.Contains("TENDON"))
                {
                    genericEltype = enumGenericElementType.Tendon;
                    strname = AecIfcInteropCommon.TENDON;
                    m_ElementType = kElementType.Tendon;
                }
                // 2.2 Arch
                else if (strTemp.Contains("RAILING"))
                {
                    genericEltype = enumGenericElementType.Railing;
                    strname = AecIfcInteropCommon.RAILING;
                    m_ElementType = kElementType.Railing;
                }
                else if (strTemp.Contains("RAMP"))
                {
                    genericEltype = enumGenericElementType.Ramp;
                    strname = AecIfcInteropCommon.RAMP;
                    m_ElementType = kElementType.Ramp;
                }
                else if (strTemp.Contains("ROOF"))
                {
                    genericEltype = enumGenericElementType.Roof;
                    strname = AecIfcInteropCommon.ROOF;
                    m_ElementType = kElementType.Roof;
                }
                else if (strTemp.Contains("STAIR"))
                {
                    genericEltype = enumGenericElementType.Stair;
                    strname = AecIfcInteropCommon.STAIR;
                    m_ElementType = kElementType.Stair;
                }
                else if (strTemp.Contains("PLATE"))
                {
                    genericEltype = enumGenericElementType.Plate;
                    strname = AecIfcInteropCommon.PLATE;
                    m_ElementType = kElementType.Plate;
                }
                else
                {
                    // An "IFC" name with no known keyword resets m_ElementType to
                    // BuildingElementProxy, unlike a name without the prefix, which leaves it
                    // unchanged.
                    genericEltype = enumGenericElementType.BuildingElementProxy;
                    strname = AecIfcInteropCommon.BUILDINGELEMENTPROXY;
                    m_ElementType = kElementType.BuildingElementProxy;
                }
            }

            return genericEltype;
        }

        /// <summary>
        /// Import FwObject
        /// </summary>
        /// <exception cref="System.IO.IOException"></exception>
        /// <exception cref="System.OutOfMemoryException"></exception>
        /// <exception cref="System.Runtime.InteropServices.ExternalException"></exception>
        /// <exception cref="Autodesk.Aec.Ifc.FrameWork.FwException"></exception>
        public override void Import()
        {
            // Same cancellation check as Export: a stopped controller returns before the framework
            // object is read.
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }
            // Snapshot used by the finally block to report whether this import added warnings.
            int warningCount = AppLogger.GetMessageStackWarningCount();
            try
            {
                // Loads the element's data from the IFC side; every later step reads from FwObject
                // and depends on this having run.
                FwObject.Retrieve();
                PreImportValidation();
                // Must run before ImportAttributes below, because the property set name is derived
                // from m_ElementType.
                SetElementType();

                // Only element objects are imported here; anything else raises FwException, logged
                // by the FwException handler without aborting the run.
                if (!(FwObject is FwElementBase))
                {
                    string szMsg = String.Format(
                        AecIfcInteropCommon.MSG_WARNING_UNSUPPORTED_PRODUCT,
                        FwObject.ObjectType,
                        FwObject.GetOdIfcLineNumber());
                    
                    szMsg += Environment.NewLine;
                    throw new FwException(szMsg);
                }

                /// Determine classification of element and set counter
                kCounterType counter = kCounterType.Undefined;

                // The classification is kept for SetClassification below; the counter replaces
                // CounterType only when it is defined, otherwise the value from SetElementType or
                // the constructor stays.
                enumIfcObjectClassification classification = GetClassificationType(FwObject as FwElementBase, out counter);
                if (kCounterType.Undefined != counter)
                {
                    CounterType = counter;
                }

                // ATF path: if the element's container is a cached space with a stored
                // transformation matrix, that matrix becomes the container transformation before
                // geometry is built.
                if (UseATF)
                {
                    var eleBase = FwObject as FwElementBase;
                    if (eleBase.Container != null)
                    {
                        var nodeId = eleBase.Container.GetStepID();
                        AecIfcCacheNode nd = AecIfcCache.GetInstance().GetNode(nodeId);
                        if (nd != null)
                        {
                            // Only containers cached as spaces contribute a transformation;
                            // storeys or buildings leave AtfContainerTransformation unchanged.
                            if (nd.IfcType == OpSpace.s_propIfcSpace && nd.TransformationMatrix != null)
                            {
                                AtfContainerTransformation = new acGm.Matrix3d(nd.TransformationMatrix);
                            }
                        }
                    }

                    // If ATF geometry fails, UseATF is switched off so the multi-view-block path
                    // below runs for this element, and later ATF-specific attribute code is
                    // skipped.
                    if (!base.ImportGeometryAsMvBlockATF())
                    {
                        UseATF = false;
                        AecAtfLogger.LogError(
                            "Proxy processing ERROR. Fall back to QUALENIX. {0}", OpAtfUtils.ObjectAsString(FwObject));
                    }
                }

                if (!UseATF)
                {
                    // ImportGeometryAsMVBlock creates the drawing entity and is expected to set
                    // AcadObjectId, which every later step opens.
                    ImportGeometryAsMVBlock();  // Create the actual AecBlock data.
                }

                acDb.Database db = acDb.HostApplicationServices.WorkingDatabase;
                acDb.TransactionManager tm = db.TransactionManager;

                ///set the classification type
                SetClassification(classification);

                // The description is written only when a valid entity exists and it is an AEC
                // entity; other entity types keep their description empty.
                if (OpUtils.IsValidObjectId(AcadObjectId))
                {
                    using (acDb.Transaction ent_tr = tm.StartTransaction())
                    {
                        aecDb.Entity ent = tm.GetObject(AcadObjectId, acDb.OpenMode.ForWrite) as aecDb.Entity;
                        if (ent != null)
                        {
                            ent.Description = GetImportDescription();
                        }
                        // Committing is cheaper than aborting.
                        ent_tr.Commit();
                    }
                }

                using (acDb.Transaction ent_tr = tm.StartTransaction())
                {
                    // The entity is opened through ObjectId.GetObject, which uses the transaction
                    // just started as the top transaction.
                    acDb.Entity ent = AcadObjectId.GetObject(acDb.OpenMode.ForWrite) as acDb.Entity;

                    // The property set name is "Ifc" plus the element type set by SetElementType,
                    // e.g. "IfcFooting".
                    ImportAttributes(IfcAttributePPSetString(), ent, FwObject);

                    // Committing is cheaper than aborting.
                    ent_tr.Commit();
                }

                // Properties are imported after attributes, and the layer and presentation are set
                // last, once the entity exists.
                ImportProperties(FwObject, AcadObjectId);

                /// changes the layers under which the object will reside
                ImportLayer();
                SetPresentation();
                return;
            }
            catch (IOException ex)
            {
                /// log the error
                OpLogger.LogAppException(this, ex);
                // The same three exception kinds as in Export stop the whole operation via the
                // controller state.
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
                return;
            }
            catch (OutOfMemoryException ex)
            {
                /// log the error
                OpLogger.LogAppException(this, ex);
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
                return;
            }
            catch (ExternalException ex)
            {
                /// log the error
                OpLogger.LogAppException(this, ex);
                AbortOperation(ControllerState.Error, ControllerSubState.Undefined);
                return;
            }
            catch (FwExternalSystemException)
            {
                /// not particularly significant cause an exception, ignore and continue

                // upcount the number of objs that failed
                enumIfcObjectClassification classification = GetClassificationType(FwObject as FwElementBase);
                string sClassificationName = OpIfcObjectClassification.ClassificationNames[classification];
                OpObjectCount.GetInstance().AddObject(sClassificationName, true);

                string szMsg = String.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_EXCEPTION,
                                             "OpProxy",
                                             FwObject.GetOdIfcLineNumber());
                szMsg += Environment.NewLine;
                OpLogger.LogAppError(this, szMsg);
                // The framework object is disposed and cleared, so the finally block must tolerate
                // a null FwObject.
                if (FwObject != null)
                {
                    FwObject.Dispose();
                    FwObject = null;
                }
                return;
            }
            catch (FwException ex)
            {
                /// log the error, and errors are very likely coming from ADT
                OpLogger.LogAppException(this, ex);
                // FwException only logs; the import of the remaining objects continues.
                string szMsg = String.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_EXCEPTION,
                                             "OpProxy",
                                             FwObject.GetOdIfcLineNumber());
                szMsg += Environment.NewLine;
                OpLogger.LogAppError(this, szMsg);
                return;
            }
            catch (Exception ex)
            {
                /// log the error
                string szMsg = String.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_SYSTEM_EXCEPTION,
                                             "OpProxy",
                                             FwObject.GetOdIfcLineNumber());
                szMsg += Environment.NewLine;
                // Virtual elements and generic objects are reported at medium severity and as a
                // warning; all other elements as an error.
                if (FwObject is FwVirtualElement || FwObject is FwGenericObject)
                {
                    OpLogger.LogAppException(this, ex, Common.LogSeverity.SeverityLevel.MEDIUM);
                    OpLogger.LogAppWarning(this, szMsg);
                }
                else
                {
                    OpLogger.LogAppException(this, ex);
                    OpLogger.LogAppError(this, szMsg);
                }
                return;
            }
            finally
            {
                // Uses FwObject?. because the FwExternalSystemException handler may already have
                // set FwObject to null.
                if (warningCount != AppLogger.GetMessageStackWarningCount())
                {
                    // General warnings
                    string szMsg = String.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_WARNING,
                                                    "OpProxy",
                                                    FwObject?.GetOdIfcLineNumber());
                    szMsg += Environment.NewLine;
                    OpLogger.LogAppWarning(this, szMsg);
                }
            }
        }

        /// <summary>
        /// Write member variable m_ElementType base on the type of FwObject
        /// </summary>
        private void SetElementType()
        {
            // Reset first so that an FwObject matching none of the tests below ends up as
            // BuildingElementProxy.
            this.m_ElementType = kElementType.BuildingElementProxy;
            // For generic elements, the ElementType value sets both m_ElementType and CounterType;
            // for the specific classes below, only m_ElementType changes.
            if (FwObject is FwGenericElement)
            {
                var genericElment = FwObject as FwGenericElement;
                switch (genericElment.ElementType)
                {
                    case enumGenericElementType.BuildingElementPart:
                        this.m_ElementType = kElementType.BuildingElementPart;
                        CounterType = kCounterType.OpBuildingElementPart;
                        break;
                    case enumGenericElementType.BuildingElementProxy:
                        this.m_ElementType = kElementType.BuildingElementProxy;
                        CounterType = kCounterType.OpBuildingElementProxy;
                        break;
                    case enumGenericElementType.ChamferEdgeFeature:
                        this.m_ElementType = kElementType.ChamferEdgeFeature;
                        CounterType = kCounterType.OpChamferEdgeFeature;
                        break;
                    case enumGenericElementType.Covering:
                        this.m_ElementType = kElementType.Covering;
                        CounterType = kCounterType.OpCovering;
                        break;
                    case enumGenericElementType.DiscreteAccessory:
                        this.m_ElementType = kElementType.DiscreteAccessory;
                        CounterType = kCounterType.OpDiscreteAccessory;
                        break;
                    case enumGenericElementType.DistributionChamberElement:
                        this.m_ElementType = kElementType.DistributionChamberElement;
                        CounterType = kCounterType.OpDistributionChamberElement;
                        break;
                    case enumGenericElementType.DistributionControlElement:
                        this.m_ElementType = kElementType.DistributionControlElement;
                        CounterType = kCounterType.OpDistributionControlElement;
                        break;
                    case enumGenericElementType.DistributionElement:
                        this.m_ElementType = kElementType.DistributionElement;
                        CounterType = kCounterType.OpDistributionElement;
                        break;
                    case enumGenericElementType.DistributionFlowElement:
                        this.m_ElementType = kElementType.DistributionFlowElement;
                        CounterType = kCounterType.OpDistributionFlowElement;
                        break;
                    case enumGenericElementType.ElementAssembly:
                        this.m_ElementType = kElementType.ElementAssembly;
                        CounterType = kCounterType.OpElementAssembly;
                        break;
                    case enumGenericElementType.EnergyConversionDevice:
                        this.m_ElementType = kElementType.EnergyConversionDevice;
                        CounterType = kCounterType.OpEnergyConversionDevice;
                        break;
                    case enumGenericElementType.Fastener:
                        this.m_ElementType = kElementType.Fastener;
                        CounterType = kCounterType.OpFastener;
                        break;
                    case enumGenericElementType.FlowController:
                        this.m_ElementType = kElementType.FlowController;
                        CounterType = kCounterType.OpFlowController;
                        break;
                    case enumGenericElementType.FlowFitting:
                        this.m_ElementType = kElementType.FlowFitting;
                        CounterType = kCounterType.OpFlowFitting;
                        break;
                    case enumGenericElementType.FlowMovingDevice:
                        this.m_ElementType = kElementType.FlowMovingDevice;
                        CounterType = kCounterType.OpFlowMovingDevice;
                        break;
                    case enumGenericElementType.FlowSegment:
                        this.m_ElementType = kElementType.FlowSegment;
                        CounterType = kCounterType.OpFlowSegment;
                        break;
                    case enumGenericElementType.FlowStorageDevice:
                        this.m_ElementType = kElementType.FlowStorageDevice;
                        CounterType = kCounterType.OpFlowStorageDevice;
                        break;
                    case enumGenericElementType.FlowTerminal:
                        this.m_ElementType = kElementType.FlowTerminal;
                        CounterType = kCounterType.OpFlowTerminal;
                        break;
                    case enumGenericElementType.FlowTreatmentDevice:
                        this.m_ElementType = kElementType.FlowTreatmentDevice;
                        CounterType = kCounterType.OpFlowTreatmentDevice;
                        break;
                    case enumGenericElementType.Footing:
                        this.m_ElementType = kElementType.Footing;
                        CounterType = kCounterType.OpFooting;
                        break;
                    case enumGenericElementType.FurnishingElement:
                        this.m_ElementType = kElementType.FurnishingElement;
                        CounterType = kCounterType.OpFurnishingElement;
                        break;
                    case enumGenericElementType.MechanicalFastener:
                        this.m_ElementType = kElementType.MechanicalFastener;
                        CounterType = kCounterType.OpMechanicalFastener;
                        break;
                    case enumGenericElementType.Pile:
                        this.m_ElementType = kElementType.Pile;
                        CounterType = kCounterType.OpPile;
                        break;
                    case enumGenericElementType.ProjectionElement:
                        this.m_ElementType = kElementType.ProjectionElement;
                        CounterType = kCounterType.OpProjectionElement;
                        break;
                    case enumGenericElementType.RampFlight:
                        this.m_ElementType = kElementType.RampFlight;
                        CounterType = kCounterType.OpRampFlight;
                        break;
                    case enumGenericElementType.ReinforcingBar:
                        this.m_ElementType = kElementType.ReinforcingBar;
                        CounterType = kCounterType.OpReinforcingBar;
                        break;
                    case enumGenericElementType.ReinforcingMesh:
                        this.m_ElementType = kElementType.ReinforcingMesh;
                        CounterType = kCounterType.OpReinforcingMesh;
                        break;
                    case enumGenericElementType.RoundedEdgeFeature:
                        this.m_ElementType = kElementType.RoundedEdgeFeature;
                        CounterType = kCounterType.OpRoundedEdgeFeature;
                        break;
                    case enumGenericElementType.StairFlight:
                        this.m_ElementType = kElementType.StairFlight;
                        CounterType = kCounterType.OpStairFlight;
                        break;
                    case enumGenericElementType.Tendon:
                        this.m_ElementType = kElementType.Tendon;
                        CounterType = kCounterType.OpTendon;
                        break;
                    case enumGenericElementType.TendonAnchor:
                        this.m_ElementType = kElementType.TendonAnchor;
                        CounterType = kCounterType.OpTendonAnchor;
                        break;
                    case enumGenericElementType.TransportElement:
                        this.m_ElementType = kElementType.TransportElement;
                        CounterType = kCounterType.OpTransportElement;
                        break;
                    case enumGenericElementType.Plate:
                        this.m_ElementType = kElementType.Plate;
                        CounterType = kCounterType.OpPlate;
                        break;
                    // Any generic type without a case, such as Railing, Ramp, Roof or Stair, is
                    // treated as a building element proxy.
                    default:
                        this.m_ElementType = kElementType.BuildingElementProxy;
                        CounterType = kCounterType.OpBuildingElementProxy;
                        break;
                }
            }
            else if (FwObject is FwDistributionChamberElement)
            {
                this.m_ElementType = kElementType.DistributionChamberElement;
            }
            else if (FwObject is FwDistributionControlElement)
            {
                this.m_ElementType = kElementType.DistributionControlElement;
            }
            else if (FwObject is FwDistributionFlowElement)
            {
                this.m_ElementType = kElementType.DistributionFlowElement;
            }
            else if (FwObject is FwEnergyConversionDevice)
            {
                this.m_ElementType = kElementType.EnergyConversionDevice;
            }
            else if (FwObject is FwFlowController)
            {
                this.m_ElementType = kElementType.FlowController;
            }
            else if (FwObject is FwFlowFitting)
            {
                this.m_ElementType = kElementType.FlowFitting;
            }
            else if (FwObject is FwFlowMovingDevice)
            {
                this.m_ElementType = kElementType.FlowMovingDevice;
            }
            else if (FwObject is FwFlowSegment)
            {
                this.m_ElementType = kElementType.FlowSegment;
            }
            else if (FwObject is FwFlowStorageDevice)
            {
                this.m_ElementType = kElementType.FlowStorageDevice;
            }
            else if (FwObject is FwFlowTerminal)
            {
                this.m_ElementType = kElementType.FlowTerminal;
            }
            else if (FwObject is FwFlowTreatmentDevice)
            {
                this.m_ElementType = kElementType.FlowTreatmentDevice;
            }
            else if (FwObject is FwDiscreteAccessory)
            {
                this.m_ElementType = kElementType.DiscreteAccessory;
            }
            else if (FwObject is FwMechanicalFastener)
            {
                this.m_ElementType = kElementType.MechanicalFastener;
            }
            else if (FwObject is FwFastener)
            {
                this.m_ElementType = kElementType.Fastener;
            }
            else if (FwObject is FwPlate)
            {
                this.m_ElementType = kElementType.Plate;
            }
            else if (FwObject is FwRailing)
            {
                this.m_ElementType = kElementType.Railing;
            }
            else if (FwObject is FwRamp)
            {
                this.m_ElementType = kElementType.Ramp;
            }
            else if (FwObject is FwRoof)
            {
                this.m_ElementType = kElementType.Roof;
            }
            else if (FwObject is FwStair)
            {
                this.m_ElementType = kElementType.Stair;
            }
            else if (FwObject is FwBuildingElementPart)
            {
                this.m_ElementType = kElementType.BuildingElementPart;
            }
            else if (FwObject is FwFooting)
            {
                this.m_ElementType = kElementType.Footing;
            }
            else if (FwObject is FwPile)
            {
                this.m_ElementType = kElementType.Pile;
            }
            else if (FwObject is FwCovering)
            {
                this.m_ElementType = kElementType.Covering;
            }
            else if (FwObject is FwDistributionElementBase)
            {
                this.m_ElementType = kElementType.DistributionElement;
            }
            else if (FwObject is FwElementAssembly)
            {
                this.m_ElementType = kElementType.ElementAssembly;
            }
            else if (FwObject is FwFurnishingElement)
            {
                this.m_ElementType = kElementType.FurnishingElement;
            }
            else if (FwObject is FwTransportElement)
            {
                this.m_ElementType = kElementType.TransportElement;
            }
        }

        /// <summary>
        /// Get classification types of FwMaterialSelect from the object in AutoCAD
        /// </summary>
        /// <param name="dbObj">DBObject in AutoCAD</param>
        /// <returns>classification types of FwMaterialSelect</returns>
        private FwMaterialSelect GetFwMetrialSelect(ref acDb.DBObject dbObj)
        {
            FwMaterialSelect fwMSelect = null;
            // Null input gives null, and the caller then leaves MaterialComponents unset.
            if (dbObj == null)
            {
                return null;
            }
            else
            {
                // Walls: a style without components exports the shrinkwrap body material under the
                // "Shrinkwrap" label; otherwise each component contributes one material named
                // after the component.
                aecArchDb.Wall aWall = dbObj as aecArchDb.Wall;
                if (aWall != null)
                {
                    acDb.ObjectId wallStyleId = aWall.StyleId;
                    aecArchDb.WallStyle wallStyle = wallStyleId.GetObject(acDb.OpenMode.ForRead) as aecArchDb.WallStyle;
                    // A style that is not a WallStyle yields null rather than falling through to
                    // the slab and member checks.
                    if (wallStyle == null)
                    {
                        return null;
                    }
                    else
                    {
                        aecArchDb.WallStyleComponentCollection WallComponents = wallStyle.Components;
                        if (WallComponents.Count == 0)
                        {
                            acDb.ObjectId matId = wallStyle.ShrinkwrapBodyMaterialId;
                            FwMaterial fMaterial = OpMaterialDefinitionController.GetInstance().GetMaterial(matId, s_shirkBody);
                            fwMSelect = new FwMaterialSelect(fMaterial);
                            return fwMSelect;
                        }
                        else
                        {
                            IList<FwMaterial> wallMat = new List<FwMaterial>();
                            foreach (aecArchDb.WallStyleComponent wallComponent in WallComponents)
                            {
                                acDb.ObjectId matId = wallComponent.MaterialId;
                                FwMaterial fwMat = OpMaterialDefinitionController.GetInstance().GetMaterial(matId, wallComponent.Name);
                                wallMat.Add(fwMat);
                            }
                            // One component gives a single material select, several give a
                            // material list. Example: 3 wall components produce a FwMaterialList
                            // of 3 materials in component order.
                            if (wallMat.Count == 1)
                            {
                                fwMSelect = new FwMaterialSelect(wallMat[0]);
                            }
                            else if (wallMat.Count > 1)
                            {
                                fwMSelect = new FwMaterialSelect(new FwMaterialList(wallMat));
                            }

                            return fwMSelect;
                        }
                    }
                }

                // Slab bases follow the same rules as walls: shrinkwrap material for an empty
                // component list, otherwise one material per component.
                aecArchDb.SlabBase slab = dbObj as aecArchDb.SlabBase;
                if (slab != null)
                {
                    acDb.ObjectId slabStyleId = slab.StyleId;
                    aecArchDb.SlabStyle slabStyle = slabStyleId.GetObject(acDb.OpenMode.ForRead) as aecArchDb.SlabStyle;
                    if (slabStyle == null)
                    {
                        return null;
                    }
                    else
                    {
                        aecArchDb.SlabStyleComponentCollection SlabComponents = slabStyle.Components;
                        if (SlabComponents.Count == 0)
                        {
                            acDb.ObjectId matId = slabStyle.ShrinkwrapBodyMaterialId;
                            FwMaterial fMaterial = OpMaterialDefinitionController.GetInstance().GetMaterial(matId, s_shirkBody);
                            fwMSelect = new FwMaterialSelect(fMaterial);
                            return fwMSelect;
                        }
                        else
                        {
                            IList<FwMaterial> slabMat = new List<FwMaterial>();
                            foreach (aecArchDb.SlabStyleComponent slabComponent in SlabComponents)
                            {
                                acDb.ObjectId matId = slabComponent.MaterialId;
                                FwMaterial fwMat = OpMaterialDefinitionController.GetInstance().GetMaterial(matId, slabComponent.Name);
                                slabMat.Add(fwMat);
                            }
                            if (slabMat.Count == 1)
                            {
                                fwMSelect = new FwMaterialSelect(slabMat[0]);
                            }
                            else if (slabMat.Count > 1)
                            {
                                fwMSelect = new FwMaterialSelect(new FwMaterialList(slabMat));
                            }

                            return fwMSelect;
                        }
                    }
                }

                // Structural members have no shrinkwrap fallback: a member style with zero
                // components gives null.
                aecStDb.Member member = dbObj as aecStDb.Member;
                if (member != null)
                {
                    acDb.ObjectId memStyleId = member.StyleId;
                    aecStDb.MemberStyle memStyle = memStyleId.GetObject(acDb.OpenMode.ForRead) as aecStDb.MemberStyle;
                    if (memStyle == null)
                    {
                        return null;
                    }
                    else
                    {
                        IList<FwMaterial> memberMat = new List<FwMaterial>();
                        foreach (aecStDb.MemberComponent memComponent in memStyle.Components)
                        {
                            acDb.ObjectId matId = memComponent.MaterialId;
                            FwMaterial fwMat = OpMaterialDefinitionController.GetInstance().GetMaterial(matId, memComponent.Name);
                            memberMat.Add(fwMat);
                        }
                        if (memberMat.Count == 1)
                        {
                            fwMSelect = new FwMaterialSelect(memberMat[0]);
                        }
                        else if (memberMat.Count > 1)
                        {
                            fwMSelect = new FwMaterialSelect(new FwMaterialList(memberMat));
                        }
                    }

                    return fwMSelect;
                }

                // Any other entity type gives null.
                return fwMSelect;
            }
        }

        /// <summary>
        /// Fill the new style
        /// </summary>
        /// <param name="newFwStyle">style that need to be written</param>
        /// <param name="ent">entity in AutoCAD</param>
        /// <param name="style">corresponding entity style in AutoCAD</param>
        /// <returns>The FwStyle that created from newFwStyle</returns>
        private FwStyleHandle FillFwStyle(FwStyleBase newFwStyle, ref aecDb.Entity ent, ref aecDb.DictionaryRecord style)
        {
            // Any missing input returns null without touching the framework style.
            if (newFwStyle == null)
                return null;

            if (style == null)
                return null;

            if (ent == null)
                return null;

            FwStyleHandle newStyleHandle = null;

            /// Need to add style atrributes mapping and property sets mapping for individual style types here
            OpGeneralStyleInfo sInfo = GetGeneralStyleInfo(style);
            newFwStyle.Description = sInfo.Description;
            // Style attributes are read from the property set named "Ifc" + element type + "Type",
            // so m_ElementType must already be final.
            ExportStyleAttributes(IfcTypeAttributePPSetString(), style, newFwStyle);

            // Style property sets are exported from the entity, not from the style record passed
            // in.
            var opPropertySetts = new OpStylePropertySetsExporter(ent, newFwStyle);
            opPropertySetts.Export();

            // Generate creates the IFC entities for the style; the returned handle is what
            // elements reference.
            newFwStyle.Generate();
            newStyleHandle = newFwStyle.CreateFwHandle();
            return newStyleHandle;
        }
        /// <summary>
        /// Create a new concrete FwStyle
        /// </summary>
        /// <returns>concrete FwStyle, which will be one of the following: FwRailingStyle, FwProxyStyle, FwCoveringStyle, FwTransportElementStyle, FwPlateStyle, FwProxyElementStyle </returns>
        /// 
        public FwStyleBase CreateFwStyle()
        {
            FwStyleBase fwStyle = null;

            try
            {
                // Opened through ObjectId.GetObject, which uses the database's top transaction.
                // Any failure in this method is caught below and logged, and null is returned.
                acDb.DBObject dbObj = AcadObjectId.GetObject(acDb.OpenMode.ForRead);

                if (dbObj == null)
                    return fwStyle;

                aecDb.Entity ent = dbObj as aecDb.Entity;
                if (ent != null)
                {
                    acDb.ObjectId styleId = ent.StyleId;
                    // An entity without a valid style id gets no style.
                    if (!OpUtils.IsValidObjectId(styleId))
                        return fwStyle;

                    aecDb.DictionaryRecord curStyle = styleId.GetObject(acDb.OpenMode.ForRead) as aecDb.DictionaryRecord;
                    if (curStyle != null)
                    {
                        OpGeneralStyleInfo sInfo = GetGeneralStyleInfo(curStyle);
                        string name = sInfo.Name;
                        // The style class depends on m_ElementType, which must already reflect the
                        // classification or the multi-view block name at this point.
                        switch (m_ElementType)
                        {
                            // Proxy branch: multi-view blocks use their definition and mass
                            // elements their mass element style. Both write the fixed
                            // "IfcBuildingElementProxyType" set; only other entities go through
                            // FillFwStyle with the pre-built FwProxyStyle.
                            case kElementType.BuildingElementProxy:
                                FwProxyStyle proxy = new FwProxyStyle(ref name);

                                aecDb.MultiViewBlockReference mvb = ent as aecDb.MultiViewBlockReference;
                                aecDb.MassElement massE = ent as aecDb.MassElement;
                                if (mvb != null)
                                {

                                    aecDb.MultiViewBlockDefinition mvbDef = curStyle as aecDb.MultiViewBlockDefinition;
                                    // For multi-view blocks, the style record must be the block
                                    // definition; anything else gives no style.
                                    if (mvbDef == null)
                                        return fwStyle;

                                    sInfo = GetGeneralStyleInfo(mvbDef);
                                    name = sInfo.Name;
                                    FwProxyStyle newFwStyle = new FwProxyStyle(ref name);

                                    ///set the style name & description
                                    newFwStyle.Description = sInfo.Description;

                                    ///export the style property
                                    ExportStyleAttributes("IfcBuildingElementProxyType", mvbDef, newFwStyle);

                                    var opPropertySetts = new OpStylePropertySetsExporter(mvb, newFwStyle);
                                    opPropertySetts.Export();

                                    newFwStyle.Generate();
                                    fwStyle = newFwStyle.CreateFwHandle();
                                }
                                else if (massE != null)
                                {
                                    aecDb.MassElementStyle massEStyle = curStyle as aecDb.MassElementStyle;
                                    // A mass element whose style record is not a MassElementStyle
                                    // gets no style.
                                    if (massEStyle == null)
                                    {
                                        return fwStyle;
                                    }

                                    sInfo = GetGeneralStyleInfo(massEStyle);
                                    name = sInfo.Name;
                                    FwProxyStyle newFwStyle = new FwProxyStyle(ref name);

                                    ///set the style name & description
                                    newFwStyle.Description = sInfo.Description;

                                    ///export the style property
                                    ExportStyleAttributes("IfcBuildingElementProxyType", massEStyle, newFwStyle);

                                    var opPropertySetts = new OpStylePropertySetsExporter(massE, newFwStyle);
                                    opPropertySetts.Export();

                                    newFwStyle.Generate();
                                    fwStyle = newFwStyle.CreateFwHandle();
                                }
                                else
                                {
                                    fwStyle = FillFwStyle(proxy, ref ent, ref curStyle);
                                }
                                break;
                            case kElementType.Covering:
                                FwCoveringStyle covering = new FwCoveringStyle(ref name);
                                fwStyle = FillFwStyle(covering, ref ent, ref curStyle);
                                break;
                            case kElementType.TransportElement:
                                FwTransportElementStyle transportElement = new FwTransportElementStyle(ref name);
                                fwStyle = FillFwStyle(transportElement, ref ent, ref curStyle);
                                break;
                            case kElementType.Plate:
                                FwPlateStyle plate = new FwPlateStyle(ref name);
                                fwStyle = FillFwStyle(plate, ref ent, ref curStyle);
                                break;
                            case kElementType.Railing:
                                FwRailingStyle railing = new FwRailingStyle(ref name);
                                fwStyle = FillFwStyle(railing, ref ent, ref curStyle);
                                break;
                            // All element types without their own style class use
                            // FwProxyElementStyle, tagged with the generic type from
                            // getGenericType (only five types map; the rest become
                            // BuildingElementProxy).
                            default:
                                FwProxyElementStyle proxyEle = new FwProxyElementStyle(ref name);
                                proxyEle.GenericElementType = getGenericType();
                                fwStyle = FillFwStyle(proxyEle, ref ent, ref curStyle);
                                break;
                        }
                    }
                }
                else if (dbObj is acDb.BlockReference
                    && m_ElementType == kElementType.BuildingElementProxy)
                {
                    acDb.BlockReference blockRef = dbObj as acDb.BlockReference;
                    string name = blockRef.Name;
                    FwProxyStyle newFwStyle = new FwProxyStyle(ref name);
                    /// Generate a style, if exists, it will reuse it instead of generating a new one
                    newFwStyle.Generate();
                    fwStyle = newFwStyle.CreateFwHandle();
                }
            }
            catch (Exception ex)
            {
                /// log the error
                OpLogger.LogAppException(this, ex);
            }

            // Null here means no style could be built, or an exception was logged; callers check
            // for null before creating a handle.
            return fwStyle;
        }
        /// <summary>
        /// Create a default concrete FwStyle
        /// </summary>
        /// <returns>always null, no default style is created for proxies</returns>
        /// 
        public FwStyleBase CreateStandardFwStyle()
        {
            // Proxies never supply a default style, so callers must accept null.
            return null;
        }

        /// <summary>
        /// Proxies do not create styles in AutoCAD
        /// </summary>
        /// <returns>ObjectId.Null</returns>
        public acDb.ObjectId CreateAcadStyle()
        {
            // Import never creates an AutoCAD style for proxies; ObjectId.Null tells the caller
            // there is none.
            return acDb.ObjectId.Null;
        }

        /// <summary>
        /// Set the Material infomation into the FwGenericElement for export
        /// </summary>
        private void SetMaterialAsPset()
        {
            // if multiple materials exist, create pset for them
            try
            {
                // Only generic elements carry material names in this form; any other FwObject type
                // is skipped with a debug message.
                var genericSubTypeObj = FwObject as FwGenericElement;
                if (genericSubTypeObj == null)
                {
                    OpLogger.LogAppDebug(this,
                        "OpProxy is not holding a FwGenericElement. SetMaterialAsPset method is ignored.");
                    return;
                }

                // Missing or empty material data is a silent no-op, and no property set is added.
                if (genericSubTypeObj.MaterialComponents == null)
                {
                    return;
                }

                if (genericSubTypeObj.MaterialComponents.ComponentList == null)
                {
                    return;
                }

                if (genericSubTypeObj.MaterialComponents.ComponentList.Count == 0)
                {
                    return;
                }

                // A property set container is created on demand so the material list can be added
                // to it.
                if(FwObject.PropertySets == null)
                {
                    FwObject.PropertySets = new FwPropertySet();
                }
                FwPropertySet ifcPropSet = m_fwObject.PropertySets;
                // Materials go into a set named "IFCMATERIAL", one single-value IfcLabel property
                // per material, named by an IncrementingString that starts at "Material".
                string pset = "IFCMATERIAL";
                IList<FwProperty> propList = new List<FwProperty>();
                IncrementingString iPropName = new IncrementingString("Material");
                string propName;
                foreach (FwMaterialSelect.Material material in genericSubTypeObj.MaterialComponents.ComponentList)
                {
                    string value = material.m_materialName;
                    // Empty names are skipped before the counter advances, so property names stay
                    // consecutive. Example: "Concrete", "", "Steel" produce two properties, the
                    // second named after one increment.
                    if (String.IsNullOrEmpty(value)) continue;

                    propName = iPropName.ToString();
                    FwPropertySingleValue singlePropValue = new FwPropertySingleValue(ref propName);
                    singlePropValue.Value = new FwValue(FwValue.enumSimpleValue.IfcLabel, ref value);

                    propList.Add(singlePropValue);
                    iPropName++;
                }

                // The set is added only when at least one non-empty material name was found.
                if (propList.Count > 0)
                {
                    FwObject.PropertySets.AddList(ref pset, propList);
                }
            }
            catch(Exception suppressed)
            {
                // Exceptions are logged and suppressed, so a failure here never interrupts the
                // export.
                OpLogger.LogAppException(this, suppressed);
            }
        }

        /// <summary>
        /// Check if is the block created for IsoView is defined or not
        /// </summary>
        /// <param name="blockDef"></param>
        /// <param name="blockRef"></param>
        /// <param name="blockInstance"></param>
        /// <returns></returns>
        private bool isBlockForIsoViewDefined(aecDb.MultiViewBlockDefinition blockDef,
                                              aecDb.MultiViewBlockReference blockRef,
                                              aecDb.MultiViewBlockViewInstance blockInstance)
        {
            // Scans every view definition of every display representation definition; true only if
            // one refers to the same block as the instance and has its Iso view switched on.
            for (int j = 0; j < blockDef.DisplayRepresentationDefinitions.Count; j++)
            {
                for (int k = 0; k < blockDef.DisplayRepresentationDefinitions[j].ViewDefinitions.Count; k++)
                {
                    if (blockDef.DisplayRepresentationDefinitions[j].ViewDefinitions[k].BlockId == blockInstance.BlockId)
                    {
                        if (blockDef.DisplayRepresentationDefinitions[j].ViewDefinitions[k].IsViewOn(aecDb.ViewDirection.Iso))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Create the FwRepresentation which will hold the primitive FwGeometry
        /// </summary>
        /// <returns></returns>
        private FwRepresentation CreateFwRep()
        {
            FwRepresentation fwRep = null;
            // The entity is opened through the top transaction; its runtime type picks one of
            // three geometry paths.
            acDb.Entity ent = AcadObjectId.GetObject(acDb.OpenMode.ForRead) as acDb.Entity;

            IList<FwGeometry> geomList = new List<FwGeometry>();
            // Multi-view blocks: only blocks that have a view instance visible in the Iso view
            // contribute geometry, so plan-only blocks are skipped.
            if (ent is aecDb.MultiViewBlockReference)
            {
                /// get searilized ACIS string; convert them into a list of FwGeometry
                aecDb.MultiViewBlockReference mv = ent as aecDb.MultiViewBlockReference;
                aecDb.MultiViewBlockDefinition mvDef = mv.BlockDefId.GetObject(acDb.OpenMode.ForRead) as aecDb.MultiViewBlockDefinition;
                // The scale factors stay 1.0 here; scaling of mapped geometry is applied by Export
                // through the mapped item's scales instead.
                double scalex = 1.0;
                double scaley = 1.0;
                double scalez = 1.0;
                acDb.ObjectIdCollection ref_blk = mvDef.GetAllBlocksReferenced();
                foreach (acDb.ObjectId blkId in ref_blk)
                {
                    /// for some reason ref_blk only contains the model and paper view, nothing else,
                    /// therefore, to retrieve the block id for iso view, an additional step must be taken
                    /// to find the corresponding multiview block instance for iso view, starts here:
                    aecDb.MultiViewBlockViewInstance mvbi = null;

                    foreach (aecDb.MultiViewBlockViewInstance inst in mv.ViewInstances)
                    {
                        if (inst.BlockId == blkId && isBlockForIsoViewDefined(mvDef, mv, inst))
                        {
                            mvbi = inst;
                            break;
                        }
                    }
                    // ...until ends here

                    if (mvbi == null)
                        continue;

                    // The instance offset becomes a translation, and its inverse is the placement
                    // passed to the geometry reader. Example: an offset of (10,0,0) gives a
                    // placement with origin (-10,0,0).
                    acGm.Matrix3d mat_mvb = acGm.Matrix3d.Identity;

                    if (mvbi != null)
                    {
                        acGm.Vector3d mv_offset = mvbi.Offset;

                        double[] trans =
                        {
                            scalex, 0.0, 0.0, mv_offset.X,
                            0.0, scaley, 0.0, mv_offset.Y,
                            0.0, 0.0, scalez, mv_offset.Z,
                            0.0, 0.0, 0.0, 1.0
                        };

                        mat_mvb = new acGm.Matrix3d(trans);
                    }
                    FwCoordinate fwPlacement = OpUtils.AcadCoord3dToFwCoord(mat_mvb.Inverse().CoordinateSystem3d);

                    acDb.BlockTableRecord bkdef = blkId.GetObject(acDb.OpenMode.ForRead) as acDb.BlockTableRecord;
                    // Entities on layers that are off are skipped; each remaining entity is
                    // converted with the configured display representation set.
                    foreach (acDb.ObjectId subOId in bkdef)
                    {
                        if (isLayerOff(subOId))
                            continue;

                        IList<FwGeometry> lstGeom = Customized.CmStream.GetBody(subOId, OpObjectConfigManager.GetInstance().DispRepSetId, fwPlacement);

                        // Null entries returned by the geometry reader are dropped rather than
                        // added to the body.
                        foreach (FwGeometry objGeom in lstGeom)
                        {
                            if (objGeom != null)
                            {
                                geomList.Add(objGeom);
                            }
                        }
                    }
                }
            }
            else if (ent is acDb.BlockReference)
            {
                // Plain blocks: each entity of the block definition is read in the block's own
                // coordinates, with an identity placement.
                acDb.BlockReference blk = ent as acDb.BlockReference;
                acDb.BlockTableRecord bkdef = blk.BlockTableRecord.GetObject(acDb.OpenMode.ForRead) as acDb.BlockTableRecord;
                foreach (acDb.ObjectId subOId in bkdef)
                {
                    if (isLayerOff(subOId))
                        continue;

                    FwCoordinate fwPlacement =
                        new FwCoordinate(
                            new FwPoint(0.0, 0.0, 0.0),
                            new FwVector(1.0, 0.0, 0.0),
                            new FwVector(0.0, 1.0, 0.0),
                            new FwVector(0.0, 0.0, 1.0));

                    IList<FwGeometry> lstGeom = Customized.CmStream.GetBody(subOId, OpObjectConfigManager.GetInstance().DispRepSetId, fwPlacement);

                    foreach (FwGeometry objGeom in lstGeom)
                    {
                        if (objGeom != null)
                        {
                            geomList.Add(objGeom);
                        }
                    }
                }
            }
            else
            {
                // Other entities: the whole entity is read once, placed by its ECS, which is
                // mirrored on Y in a left-handed setup just as in Export.
                acGm.Matrix3d acMatrix = ent.Ecs;
                bool isRightHandRule = IsRightHandRule();
                if (!isRightHandRule)
                {
                    // mirror for left hand
                    acMatrix = OpUtils.MirrorMatrixOnY(acMatrix);
                }

                FwCoordinate fwPlacement = OpUtils.AcadCoord3dToFwCoord(acMatrix.CoordinateSystem3d);

                geomList = Customized.CmStream.GetBody(AcadObjectId, OpObjectConfigManager.GetInstance().DispRepSetId, fwPlacement);
            }

            // No geometry at all raises NoGeometryFromStreamException, which Export catches to
            // count the entity as failed and dispose its framework object.
            if (geomList.Count == 0)
            {
                throw new NoGeometryFromStreamException();
            }

            FwCoordinate fwLocalPlacement = new FwCoordinate(
                new FwPoint(0.0, 0.0, 0.0),
                new FwVector(1.0, 0.0, 0.0),
                new FwVector(0.0, 1.0, 0.0),
                new FwVector(0.0, 0.0, 1.0));
            // Geometry always goes into a representation labelled "Body", the same label used for
            // mapped geometry in Export.
            fwRep = new FwRepresentation("Body");
            fwRep.GeometryList = geomList;

            return fwRep;
        }

        /// <summary>
        /// Create cached object for export
        /// </summary>
        /// <param name="key">key used for the cache manager</param>
        /// <returns>cache object for export</returns>
        public ICacheable CreateCachedObjectForExport(IKey key)
        {
            // The map origin is the identity, so mapped items in Export supply the whole instance
            // transform.
            FwCoordinate localPlacement =
                new FwCoordinate(
                    new FwPoint(0.0, 0.0, 0.0),
                    new FwVector(1.0, 0.0, 0.0),
                    new FwVector(0.0, 1.0, 0.0),
                    new FwVector(0.0, 0.0, 1.0));

            // Built from the entity being exported when the cache has no entry for its definition;
            // if this throws, the exception reaches Export's handlers.
            FwRepresentation fwRep = CreateFwRep();
            FwRepresentationMap fwRepresentationMap = new FwRepresentationMap(localPlacement, fwRep);
            // The map is generated once here, so every element that reuses this cache entry points
            // at the same mapped representation.
            fwRepresentationMap.Generate(); // Will create a new MappedRepresentation, the next step, clone it, and return the FwRepresentationMap
            FwRepresentationMap rawHandle = fwRepresentationMap.CreateFwHandle();
            // The handle is stored under the definition-based key; Export takes the value back out
            // as a FwRepresentationMap.
            ICacheable cachedObj = new OpCachedProxyExport(key, rawHandle);

            return cachedObj;
        }

        /// <summary>
        /// Set the attributes for Style
        /// </summary>
        /// <param name="idPPsetDef">objection id of Style Property Set</param>
        /// <param name="dictRec">style object in AutoCAD</param>
        /// <param name="fwStyle">New FwStyle that need to be set</param>
        protected override void setStyleAttributes(acDb.ObjectId idPPsetDef, aecDb.DictionaryRecord dictRec, FwStyleBase fwStyle)
        {
            /// Invalid parameters check
            if (dictRec == null)
                return;
            if (!OpUtils.IsValidObjectId(idPPsetDef))
                return;
            acDb.Database db = dictRec.Database;
            if (db == null)
                return;
            if (fwStyle == null)
                return;

            // Only one of these casts can be non-null for a given style; the first non-null branch
            // below handles it, and other style types go straight to the base call.
            FwProxyStyle proxyEleStyle = fwStyle as FwProxyStyle;
            FwCoveringStyle covering = fwStyle as FwCoveringStyle;
            FwTransportElementStyle transportElement = fwStyle as FwTransportElementStyle;
            FwPlateStyle plate = fwStyle as FwPlateStyle;
            if (proxyEleStyle != null)
            {
                // A missing or non-string value leaves the type unchanged. For proxies, any text
                // other than USERDEFINED or NOTDEFINED also leaves ProxyType unchanged.
                object obj = OpPropertySetUtils.GetPropertyData(db, dictRec, idPPsetDef, OpProxy.s_typePropDefPredefinedType);
                if (obj != null)
                {
                    string strValue = obj as string;
                    if (strValue != null)
                    {
                        if (strValue.Equals("USERDEFINED", StringComparison.OrdinalIgnoreCase))
                        {
                            proxyEleStyle.ProxyType = enumBuildingElementProxyType.USERDEFINED;
                        }
                        else if (strValue.Equals(
                            "NOTDEFINED",
                            StringComparison.OrdinalIgnoreCase))
                        {
                            proxyEleStyle.ProxyType = enumBuildingElementProxyType.NOTDEFINED;
                        }
                    }
                }
            }
            else if (covering != null)
            {
                object obj = OpPropertySetUtils.GetPropertyData(db, dictRec, idPPsetDef, OpProxy.s_typePropDefPredefinedType);
                if (obj != null)
                {
                    string strValue = obj as string;
                    if (strValue != null)
                    {
                        // Comparisons ignore case, e.g. "ceiling" maps to CEILING; unlike the
                        // proxy branch, any unrecognised text becomes NOTDEFINED.
                        if (strValue.Equals("CEILING", StringComparison.OrdinalIgnoreCase))
                        {
                            covering.CoveringType = enumCoveringType.CEILING;
                        }
                        else if (strValue.Equals("FLOORING", StringComparison.OrdinalIgnoreCase))
                        {
                            covering.CoveringType = enumCoveringType.FLOORING;
                        }
                        else if (strValue.Equals("CLADDING", StringComparison.OrdinalIgnoreCase))
                        {
                            covering.CoveringType = enumCoveringType.CLADDING;
                        }
                        else if (strValue.Equals("ROOFING", StringComparison.OrdinalIgnoreCase))
                        {
                            covering.CoveringType = enumCoveringType.ROOFING;
                        }
                        else if (strValue.Equals("INSULATION", StringComparison.OrdinalIgnoreCase))
                        {
                            covering.CoveringType = enumCoveringType.INSULATION;
                        }
                        else if (strValue.Equals("MEMBRANE", StringComparison.OrdinalIgnoreCase))
                        {
                            covering.CoveringType = enumCoveringType.MEMBRANE;
                        }
                        else if (strValue.Equals("SLEEVING", StringComparison.OrdinalIgnoreCase))
                        {
                            covering.CoveringType = enumCoveringType.SLEEVING;
                        }
                        else if (strValue.Equals("WRAPPING", StringComparison.OrdinalIgnoreCase))
                        {
                            covering.CoveringType = enumCoveringType.WRAPPING;
                        }
                        else if (strValue.Equals("USERDEFINED", StringComparison.OrdinalIgnoreCase))
                        {
                            covering.CoveringType = enumCoveringType.USERDEFINED;
                        }
                        else if (strValue.Equals("MOLDING", StringComparison.OrdinalIgnoreCase))
                        {
                            covering.CoveringType = enumCoveringType.MOLDING;
                        }
                        else if (strValue.Equals("SKIRTINGBOARD", StringComparison.OrdinalIgnoreCase))
                        {
                            covering.CoveringType = enumCoveringType.SKIRTINGBOARD;
                        }
                        else
                        {
                            covering.CoveringType = enumCoveringType.NOTDEFINED;
                        }
                    }
                }
            }
            else if (transportElement != null)
            {
                object obj = OpPropertySetUtils.GetPropertyData(db, dictRec, idPPsetDef, OpProxy.s_typePropDefPredefinedType);
                if (obj != null)
                {
                    string strValue = obj as string;
                    if (strValue != null)
                    {
                        // Unrecognised text becomes NOTDEFINED, e.g. "LIFT" is not mapped to
                        // ELEVATOR.
                        if (strValue.Equals("ELEVATOR", StringComparison.OrdinalIgnoreCase))
                        {
                            transportElement.TransElemType = enumTransportElementType.ELEVATOR;
                        }
                        else if (
                            strValue.Equals(
                                "ESCALATOR",
                                StringComparison.OrdinalIgnoreCase))
                        {
                            transportElement.TransElemType = enumTransportElementType.ESCALATOR;
                        }
                        else if (strValue.Equals(
                            "MOVINGWALKWAY",
                            StringComparison.OrdinalIgnoreCase))
                        {
                            transportElement.TransElemType = enumTransportElementType.MOVINGWALKWAY;
                        }
                        else if (strValue.Equals(
                            "USERDEFINED",
                            StringComparison.OrdinalIgnoreCase))
                        {
                            transportElement.TransElemType = enumTransportElementType.USERDEFINED;
                        }
                        else
                        {
                            transportElement.TransElemType = enumTransportElementType.NOTDEFINED;
                        }
                    }
                }
            }
            else if (plate != null)
            {
                object obj = OpPropertySetUtils.GetPropertyData(db, dictRec, idPPsetDef, OpProxy.s_typePropDefPredefinedType);
                if (obj != null)
                {
                    string strValue = obj as string;
                    if (strValue != null)
                    {
                        // Only CURTAIN_PANEL, SHEET and USERDEFINED are recognised; anything else
                        // becomes NOTDEFINED.
                        if (strValue.Equals(
                            "CURTAIN_PANEL",
                            StringComparison.OrdinalIgnoreCase))
                        {
                            plate.PlateType = enumPlateType.CURTAIN_PANEL;
                        }
                        else if (strValue.Equals("SHEET", StringComparison.OrdinalIgnoreCase))
                        {
                            plate.PlateType = enumPlateType.SHEET;
                        }
                        else if (strValue.Equals(
                            "USERDEFINED",
                            StringComparison.OrdinalIgnoreCase))
                        {
                            plate.PlateType = enumPlateType.USERDEFINED;
                        }
                        else
                        {
                            plate.PlateType = enumPlateType.NOTDEFINED;
                        }
                    }
                }
            }

            // The base class adds the attributes common to all styles after the type-specific
            // predefined type.
            base.setStyleAttributes(idPPsetDef, dictRec, fwStyle);
        }

        /// <summary>
        /// Get Ifc GenericElement Type from class memeber m_ElementType
        /// </summary>
        /// <returns>Ifc GenericElement Type</returns>
        private enumGenericElementType getGenericType()
        {
            // Only these five element types have their own generic type; everything else, e.g.
            // FlowTerminal, is reported as BuildingElementProxy.
            enumGenericElementType sType = enumGenericElementType.BuildingElementProxy;
            switch (this.m_ElementType)
            {
                case kElementType.DistributionElement:
                    sType = enumGenericElementType.DistributionElement;
                    break;
                case kElementType.FurnishingElement:
                    sType = enumGenericElementType.FurnishingElement;
                    break;
                case kElementType.DiscreteAccessory:
                    sType = enumGenericElementType.DiscreteAccessory;
                    break;
                case kElementType.Fastener:
                    sType = enumGenericElementType.Fastener;
                    break;
                case kElementType.MechanicalFastener:
                    sType = enumGenericElementType.MechanicalFastener;
                    break;
                default:
                    break;
            }

            return sType;
        }

        /// <summary>
        /// Get attributes of FwStyle
        /// </summary>
        /// <param name="idPPsetDef">object id of PropertySetDef</param>
        /// <param name="dictRec">object of style in AutoCAD</param>
        /// <param name="fwStyle">object of FwStyle</param>
        protected override void getStyleAttributes(acDb.ObjectId idPPsetDef, aecDb.DictionaryRecord dictRec, FwStyleBase fwStyle)
        {
            /// Invalid parameters check
            if (dictRec == null)
                return;
            if (!OpUtils.IsValidObjectId(idPPsetDef))
                return;
            acDb.Database db = dictRec.Database;
            if (db == null)
                return;
            if (fwStyle == null)
                return;

            FwProxyStyle proxyEleStyle = fwStyle as FwProxyStyle;
            if (proxyEleStyle != null)
            {
                // Import writes the proxy style type back as text: USERDEFINED stays USERDEFINED,
                // and every other value is written as NOTDEFINED.
                switch (proxyEleStyle.ProxyType)
                {
                    case enumBuildingElementProxyType.USERDEFINED:
                        OpPropertySetUtils.SetPropertyData(db, dictRec, idPPsetDef, OpProxy.s_typePropDefPredefinedType, "USERDEFINED");
                        break;
                    case enumBuildingElementProxyType.NOTDEFINED:
                    default:
                        OpPropertySetUtils.SetPropertyData(db, dictRec, idPPsetDef, OpProxy.s_typePropDefPredefinedType, "NOTDEFINED");
                        break;
                }
            }
            // Only proxy styles get a predefined type here; the base call writes the common style
            // attributes for all styles.
            base.getStyleAttributes(idPPsetDef, dictRec, fwStyle);
        }

        /// <summary>
        /// Test if the object can be exported as a MappdGeometry/ Block after calling
        /// CreateCachedObjectForExport()
        /// </summary>
        /// <param name="objId"></param>
        /// <returns></returns>
        private bool IsMappable(acDb.ObjectId objId)
        {
            try
            {
                // True for multi-view blocks and plain block references; any exception while
                // opening is logged and the object is treated as not mappable.
                acDb.DBObject dbObj = AcadObjectId.GetObject(acDb.OpenMode.ForRead);
                if (dbObj is aecDb.MultiViewBlockReference ||
                    dbObj is acDb.BlockReference)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                OpLogger.LogAppException(this, ex);
            }

            return false;
        }

        /// <summary>
        /// Get the object id of the object that can be mapped onto if Mappable
        /// </summary>
        /// <param name="proxyAcadId"></param>
        /// <returns></returns>
        private acDb.ObjectId GetMappableObjectId(acDb.ObjectId proxyAcadId)
        {
            // The cache key uses the definition, so all references to one block or multi-view
            // block definition share one representation map; other entities key on their own id.
            acDb.ObjectId mappableEntId = proxyAcadId;
            acDb.DBObject dbObj = proxyAcadId.GetObject(acDb.OpenMode.ForRead);
            if (dbObj is aecDb.MultiViewBlockReference)
            {
                aecDb.MultiViewBlockReference mvb = dbObj as aecDb.MultiViewBlockReference;
                mappableEntId = mvb.BlockDefId;
            }
            else if (dbObj is acDb.BlockReference)
            {
                acDb.BlockReference blkRef = dbObj as acDb.BlockReference;
                mappableEntId = blkRef.BlockTableRecord;
            }
            return mappableEntId;
        }

        /// <summary>
        /// Obtain the is scale X, scale Y, scale Z values of the proxy mapped object
        /// </summary>
        /// <param name="proxyAcadId"></param>
        /// <param name="dScaleX"></param>
        /// <param name="dScaleY"></param>
        /// <param name="dScaleZ"></param>
        private void GetScalingFactor(acDb.ObjectId proxyAcadId,
                                      out double dScaleX, out double dScaleY, out double dScaleZ)
        {
            // Defaults to 1.0 for every axis when the entity is neither kind of block. Signs are
            // kept, because Export uses them to flip axes.
            dScaleX = dScaleY = dScaleZ = 1.0;

            acDb.DBObject dbObj = proxyAcadId.GetObject(acDb.OpenMode.ForRead);
            if (dbObj is aecDb.MultiViewBlockReference)
            {
                aecDb.MultiViewBlockReference blkRef = dbObj as aecDb.MultiViewBlockReference;
                // Multi-view blocks expose their scale through Scale, plain blocks through
                // ScaleFactors; both give per-axis values, so non-uniform scaling is preserved.
                dScaleX = blkRef.Scale.X;
                dScaleY = blkRef.Scale.Y;
                dScaleZ = blkRef.Scale.Z;
            }
            else if (dbObj is acDb.BlockReference)
            {
                acDb.BlockReference blkRef = dbObj as acDb.BlockReference;
                dScaleX = blkRef.ScaleFactors.X;
                dScaleY = blkRef.ScaleFactors.Y;
                dScaleZ = blkRef.ScaleFactors.Z;
            }
        }

        /// <summary>
        /// Create the ifc element in ADT and return its pointer
        /// </summary>
        /// <param name="objId">ObjectId of the object</param>
        /// <returns></returns>
        private FwElementBase CreateFwObject(acDb.ObjectId objId)
        {
            FwElementBase fwObj = null;

            string sGUID = GetGUIDFromAECObject();
            string sName = String.Empty;

            // Recognised classifications produce a specific IFC class and set m_ElementType and
            // CounterType; kUnspecified skips straight to the generic fallback.
            enumIfcObjectClassification enClassification = OpIfcObjectClassification.GetClassificationType(objId);
            if (enumIfcObjectClassification.kUnspecified != enClassification)
            {
                fwObj = CreateFwObject(enClassification, sGUID, sName);
            }

            // Fallback when no specific class applies: a generic element of type
            // BuildingElementProxy with an empty name, which Export names later.
            if (fwObj == null)
            {
                FwGenericElement fwGenericType = new FwGenericElement(ref sGUID, ref sName);
                fwGenericType.ElementType = enumGenericElementType.BuildingElementProxy;
                fwObj = fwGenericType;
            }

            return fwObj;
        }

        // Create the ifc element in ADT and return its pointer
        private FwElementBase CreateFwObject(enumIfcObjectClassification enClassification, string sGUID, string sName)
        {
            FwElementBase fwObj = null;
            string sAecUiLabelName = String.Empty;
            // Each case creates the IFC class, picks the UI label used for the name, and sets
            // CounterType and m_ElementType together, so the three stay consistent.
            switch (enClassification)
            {
                case enumIfcObjectClassification.kIfcBuildingElementPart:
                    fwObj = new FwBuildingElementPart(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.BUILDINGELEMENTPART;
                    CounterType = kCounterType.OpBuildingElementPart;
                    this.m_ElementType = kElementType.BuildingElementPart;
                    break;
                case enumIfcObjectClassification.kIfcBuildingElementProxy:
                    fwObj = new FwBuildingElementProxy(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.BUILDINGELEMENTPROXY;
                    CounterType = kCounterType.OpBuildingElementProxy;
                    this.m_ElementType = kElementType.BuildingElementProxy;
                    break;
                case enumIfcObjectClassification.kIfcCovering:
                    fwObj = new FwCovering(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.COVERING;
                    CounterType = kCounterType.OpCovering;
                    this.m_ElementType = kElementType.Covering;
                    break;
                case enumIfcObjectClassification.kIfcDiscreteAccessory:
                    fwObj = new FwDiscreteAccessory(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.DISCRETEACCESSORY;
                    CounterType = kCounterType.OpDiscreteAccessory;
                    this.m_ElementType = kElementType.DiscreteAccessory;
                    break;
                case enumIfcObjectClassification.kIfcDistributionChamberElement:
                    fwObj = new FwDistributionChamberElement(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.DISTRIBUTIONCHAMBERELEMENT;
                    CounterType = kCounterType.OpDistributionChamberElement;
                    this.m_ElementType = kElementType.DistributionChamberElement;
                    break;
                case enumIfcObjectClassification.kIfcDistributionControlElement:
                    fwObj = new FwDistributionControlElement(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.DISTRIBUTIONCONTROLELEMENT;
                    CounterType = kCounterType.OpDistributionControlElement;
                    this.m_ElementType = kElementType.DistributionControlElement;
                    break;
                case enumIfcObjectClassification.kIfcDistributionElement:
                    fwObj = new FwDistributionElementBase(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.DISTRIBUTIONELEMENT;
                    CounterType = kCounterType.OpDistributionElement;
                    this.m_ElementType = kElementType.DistributionElement;
                    break;
                case enumIfcObjectClassification.kIfcDistributionFlowElement:
                    fwObj = new FwDistributionFlowElement(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.DISTRIBUTIONFLOWELEMENT;
                    CounterType = kCounterType.OpDistributionFlowElement;
                    this.m_ElementType = kElementType.DistributionFlowElement;
                    break;
                // Electric distribution points exist only under the 2xx schema. Otherwise fwObj
                // stays null and the caller uses the generic fallback. m_ElementType is not
                // changed in either case.
                case enumIfcObjectClassification.kIfcElectricDistributionPoint:
                    if (OpUtils.IsSchema2xx())
                    {
                        fwObj = new FwElectricDistributionPoint(ref sGUID, ref sName);

                        sAecUiLabelName = AecIfcInteropCommon.ELECTRICDISTRIBUTIONPOINT;
                        CounterType = kCounterType.OpElectricDistributionPoint;
                    }
                    break;
                case enumIfcObjectClassification.kIfcElementAssembly:
                    fwObj = new FwElementAssembly(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.ELEMENTASSEMBLY;
                    CounterType = kCounterType.OpElementAssembly;
                    this.m_ElementType = kElementType.ElementAssembly;
                    break;
                case enumIfcObjectClassification.kIfcEnergyConversionDevice:
                    fwObj = new FwEnergyConversionDevice(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.ENERGYCONVERSIONDEVICE;
                    CounterType = kCounterType.OpEnergyConversionDevice;
                    this.m_ElementType = kElementType.EnergyConversionDevice;
                    break;
                case enumIfcObjectClassification.kIfcFastener:
                    fwObj = new FwFastener(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.FASTENER;
                    CounterType = kCounterType.OpFastener;
                    this.m_ElementType = kElementType.Fastener;
                    break;
                case enumIfcObjectClassification.kIfcFlowController:
                    fwObj = new FwFlowController(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.FLOWCONTROLLER;
                    CounterType = kCounterType.OpFlowController;
                    this.m_ElementType = kElementType.FlowController;
                    break;
                case enumIfcObjectClassification.kIfcFlowFitting:
                    fwObj = new FwFlowFitting(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.FLOWFITTING;
                    CounterType = kCounterType.OpFlowFitting;
                    this.m_ElementType = kElementType.FlowFitting;
                    break;
                case enumIfcObjectClassification.kIfcFlowMovingDevice:
                    fwObj = new FwFlowMovingDevice(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.FLOWMOVINGDEVICE;
                    CounterType = kCounterType.OpFlowMovingDevice;
                    this.m_ElementType = kElementType.FlowMovingDevice;
                    break;
                case enumIfcObjectClassification.kIfcFlowSegment:
                    fwObj = new FwFlowSegment(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.FLOWSEGMENT;
                    CounterType = kCounterType.OpFlowSegment;
                    this.m_ElementType = kElementType.FlowSegment;
                    break;
                case enumIfcObjectClassification.kIfcFlowStorageDevice:
                    fwObj = new FwFlowStorageDevice(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.FLOWSTORAGEDEVICE;
                    CounterType = kCounterType.OpFlowStorageDevice;
                    this.m_ElementType = kElementType.FlowStorageDevice;
                    break;
                case enumIfcObjectClassification.kIfcFlowTerminal:
                    fwObj = new FwFlowTerminal(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.FLOWTERMINAL;
                    CounterType = kCounterType.OpFlowTerminal;
                    this.m_ElementType = kElementType.FlowTerminal;
                    break;
                case enumIfcObjectClassification.kIfcFlowTreatmentDevice:
                    fwObj = new FwFlowTreatmentDevice(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.FLOWTREATMENTDEVICE;
                    CounterType = kCounterType.OpFlowTreatmentDevice;
                    this.m_ElementType = kElementType.FlowTreatmentDevice;
                    break;
                case enumIfcObjectClassification.kIfcFooting:
                    fwObj = new FwFooting(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.FOOTING;
                    CounterType = kCounterType.OpFooting;
                    this.m_ElementType = kElementType.Footing;
                    break;
                case enumIfcObjectClassification.kIfcFurnishingElement:
                    fwObj = new FwFurnishingElement(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.FURNISHINGELEMENT;
                    CounterType = kCounterType.OpFurnishingElement;
                    this.m_ElementType = kElementType.FurnishingElement;
                    break;
                case enumIfcObjectClassification.kIfcMechanicalFastener:
                    fwObj = new FwMechanicalFastener(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.MECHANICALFASTENER;
                    CounterType = kCounterType.OpMechanicalFastener;
                    this.m_ElementType = kElementType.MechanicalFastener;
                    break;
                case enumIfcObjectClassification.kIfcPile:
                    fwObj = new FwPile(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.PILE;
                    CounterType = kCounterType.OpPile;
                    this.m_ElementType = kElementType.Pile;
                    break;
                case enumIfcObjectClassification.kIfcPlate:
                    fwObj = new FwPlate(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.PLATE;
                    CounterType = kCounterType.OpPlate;
                    this.m_ElementType = kElementType.Plate;
                    break;
                // Add 2.2 Archs
                case enumIfcObjectClassification.kIfcRailing:
                    fwObj = new FwRailing(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.RAILING;
                    CounterType = kCounterType.OpRailing;
                    this.m_ElementType = kElementType.Railing;
                    break;
                case enumIfcObjectClassification.kIfcRamp:
                    // Ramps, roofs and stairs are created with a NOTDEFINED shape or roof type; no
                    // shape is derived from the drawing here.
                    enumRampShapeType rampType = enumRampShapeType.NOTDEFINED;
                    fwObj = new FwRamp(ref sGUID, ref sName, ref rampType);

                    sAecUiLabelName = AecIfcInteropCommon.RAMP;
                    CounterType = kCounterType.OpRamp;
                    this.m_ElementType = kElementType.Ramp;
                    break;
                case enumIfcObjectClassification.kIfcRoof:
                    enumRoofType roofType = enumRoofType.NOTDEFINED;
                    fwObj = new FwRoof(ref sGUID, ref sName, ref roofType);

                    sAecUiLabelName = AecIfcInteropCommon.ROOF;
                    CounterType = kCounterType.OpRoof;
                    this.m_ElementType = kElementType.Roof;
                    break;
                case enumIfcObjectClassification.kIfcStair:
                    enumStairShapeType stairType = enumStairShapeType.NOTDEFINED;
                    fwObj = new FwStair(ref sGUID, ref sName, ref stairType);

                    sAecUiLabelName = AecIfcInteropCommon.STAIR;
                    CounterType = kCounterType.OpStair;
                    this.m_ElementType = kElementType.Stair;
                    break;
                case enumIfcObjectClassification.kIfcTransportElement:
                    fwObj = new FwTransportElement(ref sGUID, ref sName);

                    sAecUiLabelName = AecIfcInteropCommon.TRANSPORTELEMENT;
                    CounterType = kCounterType.OpTransportElement;
                    this.m_ElementType = kElementType.TransportElement;
                    break;
                default:
                    fwObj = null;
                    break;
            }

            // GlobalId and Name are set only for created objects; the name combines the AEC object
            // with the label chosen above.
            if(fwObj != null)
            {
                fwObj.GlobalId = GetGUIDFromAECObject();
                fwObj.Name = GetNameFromAECObject(sAecUiLabelName);
            }

            return fwObj;
        }

        /// <summary>
        /// set the attributes
        /// </summary>
        /// <param name="idPPsetDef">objection id of the element Property Set</param>
        /// <param name="aecObject">object in AutoCAD</param>
        /// <param name="fwObject">FwObject which holding the data that need to be imported</param>
        protected override void setAttributes(acDb.ObjectId idPPsetDef, acDb.DBObject aecObject, FwObjectBase fwObject)
        {
            /// Invalid parameters check
            if (aecObject == null)
                return;
            // Any invalid input returns early, and then even the base attributes are not set.
            if (!OpUtils.IsValidObjectId(idPPsetDef))
                return;
            if (fwObject == null)
                return;
            acDb.Database db = aecObject.Database;
            if (db == null)
                return;

            // Generic elements skip all type-specific mapping and get only the base attributes.
            if (fwObject is FwGenericElement)
            {
                base.setAttributes(idPPsetDef, aecObject, fwObject);
                return;
            }

            FwElementBase fwEle = fwObject as FwElementBase;
            if (fwEle != null)
            {
                // GetType().Equals is an exact match, so a subclass of one of these types gets no
                // type-specific attributes here, only the base ones.
                Type fwObjType = fwEle.GetType();
                if (fwObjType.Equals(typeof(FwBuildingElementProxy)))
                {
                    FwBuildingElementProxy fwEleProxy = fwObject as FwBuildingElementProxy;
                    if (fwEleProxy != null)
                    {
                        // Under the 2xx schema, the proxy type is read from CompositionType,
                        // otherwise from PredefinedType; getAttributes uses the same choice when
                        // writing.
                        string sPropName = OpUtils.IsSchema2xx() ? s_propDefCompositionType : s_propDefPredefinedType;
                        object complexSemelyObj = OpPropertySetUtils.GetPropertyData(db, aecObject, idPPsetDef, sPropName);
                        string sPropValue = string.Empty;
                        if (complexSemelyObj != null)
                        {
                            sPropValue = complexSemelyObj as string;
                        }

                        // An empty, missing or non-string value leaves PredefinedType untouched;
                        // any other unrecognised text becomes NOTDEFINED.
                        if (sPropValue != null && sPropValue != string.Empty)
                        {
                            if (string.Compare(sPropValue, "COMPLEX", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwEleProxy.PredefinedType = enumBuildingElementProxyType.COMPLEX;
                            }
                            else if (string.Compare(sPropValue, "ELEMENT", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwEleProxy.PredefinedType = enumBuildingElementProxyType.ELEMENT;
                            }
                            else if (string.Compare(sPropValue, "PARTIAL", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwEleProxy.PredefinedType = enumBuildingElementProxyType.PARTIAL;
                            }
                            else if (
                                string.Compare(sPropValue, "PROVISIONFORVOID", StringComparison.OrdinalIgnoreCase)
                                == 0)
                            {
                                fwEleProxy.PredefinedType = enumBuildingElementProxyType.PROVISIONFORVOID;
                            }
                            else
                            {
                                fwEleProxy.PredefinedType = enumBuildingElementProxyType.NOTDEFINED;
                            }
                        }
                    }
                }
                else if (fwObjType.Equals(typeof(FwCovering)))
                {
                    FwCovering submodel = fwObject as FwCovering;
                    if (submodel != null)
                    {
                        object complexSemelyObj = OpPropertySetUtils.GetPropertyData(
                            db,
                            aecObject,
                            idPPsetDef,
                            s_propDefPredefinedType);
                        string sPropValue = string.Empty;
                        if (complexSemelyObj != null)
                        {
                            sPropValue = complexSemelyObj as string;
                        }

                        if (sPropValue != null && sPropValue != string.Empty)
                        {
                            if (
                                string.Compare(
                                    sPropValue,
                                    enumCoveringType.CEILING.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                submodel.PredefinedTypeOpt = enumCoveringType.CEILING;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumCoveringType.FLOORING.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                submodel.PredefinedTypeOpt = enumCoveringType.FLOORING;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumCoveringType.CLADDING.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                submodel.PredefinedTypeOpt = enumCoveringType.CLADDING;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumCoveringType.ROOFING.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                submodel.PredefinedTypeOpt = enumCoveringType.ROOFING;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumCoveringType.INSULATION.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                submodel.PredefinedTypeOpt = enumCoveringType.INSULATION;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumCoveringType.MEMBRANE.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                submodel.PredefinedTypeOpt = enumCoveringType.MEMBRANE;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumCoveringType.SLEEVING.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                submodel.PredefinedTypeOpt = enumCoveringType.SLEEVING;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumCoveringType.WRAPPING.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                submodel.PredefinedTypeOpt = enumCoveringType.WRAPPING;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumCoveringType.USERDEFINED.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                submodel.PredefinedTypeOpt = enumCoveringType.USERDEFINED;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumCoveringType.MOLDING.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                submodel.PredefinedTypeOpt = enumCoveringType.MOLDING;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumCoveringType.SKIRTINGBOARD.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                submodel.PredefinedTypeOpt = enumCoveringType.SKIRTINGBOARD;
                            }
                            else
                            {
                                submodel.PredefinedTypeOpt = enumCoveringType.NOTDEFINED;
                            }
                        }
                    }
                }
                else if(fwObjType.Equals(typeof(FwElementAssembly)))
                {
                    FwElementAssembly fwEleAss = fwObject as FwElementAssembly;
                    if(fwEleAss != null)
                    {
                        // AssemblyPlace
                        object complexSemelyObj = OpPropertySetUtils.GetPropertyData(
                            db,
                            aecObject,
                            idPPsetDef,
                            s_propDefAssemblyPlace);
                        string sPropValue = string.Empty;
                        if (complexSemelyObj != null)
                        {
                            sPropValue = complexSemelyObj as string;
                        }

                        if (sPropValue != null && sPropValue != string.Empty)
                        {
                            if (
                                string.Compare(
                                    sPropValue,
                                    enumAssemblyPlace.FACTORY.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwEleAss.AssemblyPlaceOpt = enumAssemblyPlace.FACTORY;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumAssemblyPlace.SITE.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwEleAss.AssemblyPlaceOpt = enumAssemblyPlace.SITE;
                            }
                            else
                            {
                                fwEleAss.AssemblyPlaceOpt = enumAssemblyPlace.NOTDEFINED;
                            }
                        }

                        // PredefinedType
                        complexSemelyObj = OpPropertySetUtils.GetPropertyData(
                            db,
                            aecObject,
                            idPPsetDef,
                            s_propDefPredefinedType);
                        sPropValue = string.Empty;
                        if (complexSemelyObj != null)
                        {
                            sPropValue = complexSemelyObj as string;
                        }

                        if (sPropValue != null && sPropValue != string.Empty)
                        {
                            if (
                                string.Compare(
                                    sPropValue,
                                    enumElementAssemblyType.ACCESSORY_ASSEMBLY.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwEleAss.PredefinedType = enumElementAssemblyType.ACCESSORY_ASSEMBLY;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumElementAssemblyType.ARCH.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwEleAss.PredefinedType = enumElementAssemblyType.ARCH;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumElementAssemblyType.BEAM_GRID.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwEleAss.PredefinedType = enumElementAssemblyType.BEAM_GRID;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumElementAssemblyType.BRACED_FRAME.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwEleAss.PredefinedType = enumElementAssemblyType.BRACED_FRAME;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumElementAssemblyType.GIRDER.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwEleAss.PredefinedType = enumElementAssemblyType.GIRDER;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumElementAssemblyType.REINFORCEMENT_UNIT.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwEleAss.PredefinedType = enumElementAssemblyType.REINFORCEMENT_UNIT;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumElementAssemblyType.RIGID_FRAME.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwEleAss.PredefinedType = enumElementAssemblyType.RIGID_FRAME;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumElementAssemblyType.SLAB_FIELD.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwEleAss.PredefinedType = enumElementAssemblyType.SLAB_FIELD;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumElementAssemblyType.TRUSS.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwEleAss.PredefinedType = enumElementAssemblyType.TRUSS;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumElementAssemblyType.USERDEFINED.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwEleAss.PredefinedType = enumElementAssemblyType.USERDEFINED;
                            }
                            else
                            {
                                fwEleAss.PredefinedType = enumElementAssemblyType.NOTDEFINED;
                            }
                        }
                    }
                }
                else if (fwObjType.Equals(typeof(FwTransportElement)))
                {
                    FwTransportElement fwEleTrans = fwObject as FwTransportElement;
                    if (fwEleTrans != null)
                    {
                        // CapacityByNumber
                        object complexSemelyObj = OpPropertySetUtils.GetPropertyData(
                            db,
                            aecObject,
                            idPPsetDef,
                            s_propDefCapacityByNumber);
                        // The int cast is an unboxing, which succeeds only for a boxed int. A
                        // missing value writes 0 to CapacityByNumberOpt rather than leaving it
                        // unset.
                        int sPropValue = 0;
                        if (complexSemelyObj != null)
                        {
                            sPropValue = (int)complexSemelyObj;
                        }
                        fwEleTrans.CapacityByNumberOpt = sPropValue;

                        // CapacityByWeight
                        complexSemelyObj = OpPropertySetUtils.GetPropertyData(
                            db,
                            aecObject,
                            idPPsetDef,
                            s_propDefCapacityByWeight);
                        // Same for the weight: the value must be a boxed double, and absence
                        // writes 0.0.
                        double dbPropValue = 0.0;
                        if (complexSemelyObj != null)
                        {
                            dbPropValue = (double)complexSemelyObj;
                        }
                        fwEleTrans.CapacityByWeightOpt = dbPropValue;

                        // OperationType
                        complexSemelyObj = OpPropertySetUtils.GetPropertyData(
                            db,
                            aecObject,
                            idPPsetDef,
                            s_propDefOperationType);
                        string strPropValue = string.Empty;
                        if (complexSemelyObj != null)
                        {
                            strPropValue = complexSemelyObj as string;
                        }

                        // The transport element type is read from the OperationType property, not
                        // from PredefinedType.
                        if (strPropValue != null && strPropValue != string.Empty)
                        {
                            if (
                                string.Compare(
                                    strPropValue,
                                    enumTransportElementType.ELEVATOR.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwEleTrans.PredefinedType = enumTransportElementType.ELEVATOR;
                            }
                            else if (
                                string.Compare(
                                    strPropValue,
                                    enumTransportElementType.ESCALATOR.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwEleTrans.PredefinedType = enumTransportElementType.ESCALATOR;
                            }
                            else if (
                                string.Compare(
                                    strPropValue,
                                    enumTransportElementType.MOVINGWALKWAY.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwEleTrans.PredefinedType = enumTransportElementType.MOVINGWALKWAY;
                            }
                            else if (
                                string.Compare(
                                    strPropValue,
                                    enumTransportElementType.USERDEFINED.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwEleTrans.PredefinedType = enumTransportElementType.USERDEFINED;
                            }
                            else
                            {
                                fwEleTrans.PredefinedType = enumTransportElementType.NOTDEFINED;
                            }
                        }
                    }
                }
                else if (fwObjType.Equals(typeof(FwFooting)))
                {
                    FwFooting fwFooting = fwObject as FwFooting;
                    if (fwFooting != null)
                    {
                        object complexSemelyObj = OpPropertySetUtils.GetPropertyData(
                            db,
                            aecObject,
                            idPPsetDef,
                            s_propDefPredefinedType);
                        string sPropValue = string.Empty;
                        if (complexSemelyObj != null)
                        {
                            sPropValue = complexSemelyObj as string;
                        }
                        if (sPropValue != null && sPropValue != string.Empty)
                        {
                            if (
                                string.Compare(
                                    sPropValue,
                                    enumFootingType.CAISSON_FOUNDATION.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwFooting.PredefinedType = enumFootingType.CAISSON_FOUNDATION;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumFootingType.FOOTING_BEAM.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwFooting.PredefinedType = enumFootingType.FOOTING_BEAM;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumFootingType.PAD_FOOTING.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwFooting.PredefinedType = enumFootingType.PAD_FOOTING;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumFootingType.PILE_CAP.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwFooting.PredefinedType = enumFootingType.PILE_CAP;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumFootingType.STRIP_FOOTING.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwFooting.PredefinedType = enumFootingType.STRIP_FOOTING;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumFootingType.USERDEFINED.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwFooting.PredefinedType = enumFootingType.USERDEFINED;
                            }
                            else
                            {
                                fwFooting.PredefinedType = enumFootingType.NOTDEFINED;
                            }
                        }
                    }
                }
                else if (fwObjType.Equals(typeof(FwMechanicalFastener)))
                {
                    FwMechanicalFastener fwMechFast = fwObject as FwMechanicalFastener;
                    if (fwMechFast != null)
                    {
                        object complexSemelyObj = OpPropertySetUtils.GetPropertyData(
                            db,
                            aecObject,
                            idPPsetDef,
                            s_propDefNominalDiameter);
                        // Both nominal values are written even when missing, as 0.0, unlike the
                        // string-based types, which stay unchanged.
                        double propValue = 0.0;
                        if (complexSemelyObj != null)
                        {
                            propValue = (double)complexSemelyObj;
                        }
                        fwMechFast.NominalDiameterOpt = propValue;

                        complexSemelyObj = OpPropertySetUtils.GetPropertyData(
                            db,
                            aecObject,
                            idPPsetDef,
                            s_propDefNominalLength);
                        propValue = 0.0;
                        if (complexSemelyObj != null)
                        {
                            propValue = (double)complexSemelyObj;
                        }
                        fwMechFast.NominalLengthOpt = propValue;
                    }
                }
                else if (fwObjType.Equals(typeof(FwPile)))
                {
                    FwPile fwPile = fwObject as FwPile;
                    if (fwPile != null)
                    {
                        // Piles read ConstructionType and PredefinedType separately; each falls
                        // back to NOTDEFINED for unknown non-empty text.
                        object complexSemelyObj = OpPropertySetUtils.GetPropertyData(
                            db,
                            aecObject,
                            idPPsetDef,
                            s_propDefConstructionType);
                        string sPropValue = string.Empty;
                        if (complexSemelyObj != null)
                        {
                            sPropValue = complexSemelyObj as string;
                        }
                        if (sPropValue != null && sPropValue != string.Empty)
                        {
                            if (
                                string.Compare(
                                    sPropValue,
                                    enumPileConstruction.CAST_IN_PLACE.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwPile.ConstructionTypeOpt = enumPileConstruction.CAST_IN_PLACE;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumPileConstruction.COMPOSITE.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwPile.ConstructionTypeOpt = enumPileConstruction.COMPOSITE;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumPileConstruction.PRECAST_CONCRETE.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwPile.ConstructionTypeOpt = enumPileConstruction.PRECAST_CONCRETE;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumPileConstruction.PREFAB_STEEL.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwPile.ConstructionTypeOpt = enumPileConstruction.PREFAB_STEEL;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumPileConstruction.USERDEFINED.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwPile.ConstructionTypeOpt = enumPileConstruction.USERDEFINED;
                            }
                            else
                            {
                                fwPile.ConstructionTypeOpt = enumPileConstruction.NOTDEFINED;
                            }
                        }

                        // PredefinedType
                        complexSemelyObj = OpPropertySetUtils.GetPropertyData(
                            db,
                            aecObject,
                            idPPsetDef,
                            s_propDefPredefinedType);
                        sPropValue = string.Empty;
                        if (complexSemelyObj != null)
                        {
                            sPropValue = complexSemelyObj as string;
                        }
                        if (sPropValue != null && sPropValue != string.Empty)
                        {
                            if (
                                string.Compare(
                                    sPropValue,
                                    enumPileType.COHESION.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwPile.PredefinedType = enumPileType.COHESION;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumPileType.FRICTION.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwPile.PredefinedType = enumPileType.FRICTION;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumPileType.SUPPORT.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwPile.PredefinedType = enumPileType.SUPPORT;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumPileType.BORED.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwPile.PredefinedType = enumPileType.BORED;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumPileType.DRIVEN.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwPile.PredefinedType = enumPileType.DRIVEN;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumPileType.JETGROUTING.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwPile.PredefinedType = enumPileType.JETGROUTING;
                            }
                            else if (
                                string.Compare(
                                    sPropValue,
                                    enumPileType.USERDEFINED.ToString().TrimStart(new char[] { 'k' }),
                                    StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwPile.PredefinedType = enumPileType.USERDEFINED;
                            }
                            else
                            {
                                fwPile.PredefinedType = enumPileType.NOTDEFINED;
                            }
                        }
                    }
                }
                else if (fwObjType.Equals(typeof(FwRoof)))
                {
                    FwRoof fwObj = fwObject as FwRoof;
                    if (fwObj != null)
                    {
                        // Roof type mapping is handled by OpRoof, so roofs created by this class
                        // read the same attribute as native roofs.
                        OpRoof.setRoofTypeAttribute(idPPsetDef, aecObject, fwObj);
                    }
                }
            }

            // The base attributes are added after the type-specific ones, for every non-generic
            // element.
            base.setAttributes(idPPsetDef, aecObject, fwObject);
        }

        /// <summary>
        /// get the attributes for the ATF workflow implementation
        /// </summary>
        /// <param name="idPPsetDef">objection id of the element Property Set</param>
        /// <param name="aecObject">object in AutoCAD</param>
        protected override void getAttributesATF(acDb.ObjectId idPPsetDef,
            acDb.DBObject aecObject)
        {
            /// Invalid parameters check
            if (aecObject?.Database == null)
            {
                // The ATF variant writes only name and description overrides; invalid input is
                // logged as an ATF warning instead of returning silently.
                AecAtfLogger.LogWarning("\t Null aecObject.Database in the getAttributesATF method calling");
                return;
            }

            if (!OpUtils.IsValidObjectId(idPPsetDef))
            {
                AecAtfLogger.LogWarning("\t Invalid idPPsetDef in the getAttributesATF method calling");
                return;
            }

            acDb.Database db = aecObject.Database;

            // The name comes from the ATF cache node, not from FwObject, and is written only when
            // non-empty, so an existing override is not overwritten with an empty value.
            var name = ATFCacheNode.Name;
            if (!String.IsNullOrEmpty(name))
            {
                OpPropertySetUtils.SetPropertyData(
                    db,
                    aecObject,
                    idPPsetDef,
                    s_propDefNameOverride,
                    name);
            }

            // The description is written only when GetImportDescription returns text.
            var descripiton = GetImportDescription();
            if (!String.IsNullOrEmpty(descripiton))
            {
                OpPropertySetUtils.SetPropertyData(
                    db,
                    aecObject,
                    idPPsetDef,
                    s_propDefDescriptionOverride,
                    descripiton);
            }

            base.getAttributesATF(idPPsetDef, aecObject);
        }

        /// <summary>
        /// get the attributes
        /// </summary>
        /// <param name="idPPsetDef">objection id of the element Property Set</param>
        /// <param name="aecObject">object in AutoCAD</param>
        /// <param name="fwObject">FwObject which holding the data that need to be imported</param>
        protected override void getAttributes(acDb.ObjectId idPPsetDef,
            acDb.DBObject aecObject,
            FwObjectBase fwObject)
        {
            // Calling this in the ATF workflow only logs a warning; the method still runs in full.
            if (UseATF)
            {
                AecAtfLogger.LogWarning(
                    "\t QUALENIX version of getAttributes method should not be called in ATF workflow calling. " + OpAtfUtils.ObjectAsString(FwObject));
            }

            /// Invalid parameters check
            if (aecObject == null)
                return;
            if (!OpUtils.IsValidObjectId(idPPsetDef))
                return;
            acDb.Database db = aecObject.Database;
            if (db == null)
                return;
            if (fwObject == null)
                return;

            FwElementBase fwEle = fwObject as FwElementBase;
            if (fwEle != null)
            {
                // Tag
                string attrVal = fwEle.Tag;
                // The common attributes are written in this order for every element: Tag, Name,
                // Description, GlobalId and ObjectType.
                OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, OpProductBase.s_propTag, attrVal);

                // Name
                attrVal = fwEle.Name;
                OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefNameOverride, attrVal);

                // Description
                attrVal = fwEle.Description;
                OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefDescriptionOverride, attrVal);

                // GlobaId
                attrVal = fwEle.GlobalId;
                OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, OpObjectBase.s_propDefGUID, attrVal);

                // Object Type
                attrVal = fwEle.ObjectType;
                OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, OpObjectBase.s_propDefObjectType, attrVal);

                Type fwObjType = fwEle.GetType();
                if (fwObjType.Equals(typeof(FwBuildingElementProxy)))
                {
                    FwBuildingElementProxy fwEleProxy = fwObject as FwBuildingElementProxy;
                    // Same schema choice as setAttributes, so a value written here is read back
                    // from the same property on the next export.
                    string sPropName = OpUtils.IsSchema2xx() ? s_propDefCompositionType : s_propDefPredefinedType;
                    if (fwEleProxy == null)
                        return;

                    // NOTDEFINED, USERDEFINED and any other value fall into default and write
                    // nothing, so the property keeps its previous content.
                    switch (fwEleProxy.PredefinedType)
                    {
                        case enumBuildingElementProxyType.COMPLEX:
                            OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, sPropName, "COMPLEX");
                            break;

                        case enumBuildingElementProxyType.ELEMENT:
                            OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, sPropName, "ELEMENT");
                            break;

                        case enumBuildingElementProxyType.PARTIAL:
                            OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, sPropName, "PARTIAL");
                            break;

                        case enumBuildingElementProxyType.PROVISIONFORVOID:
                            OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, sPropName, "PROVISIONFORVOID");
                            break;

                        default:
                            break;
                    }
                }
                else if (fwObjType.Equals(typeof(FwCovering)))
                {
                    FwCovering submodel = fwObject as FwCovering;
                    if (submodel != null)
                    {
                        // Other types write the enum name with leading 'k' characters removed, the
                        // same text setAttributes compares against.
                        string sPropValue = submodel.PredefinedTypeOpt.ToString().TrimStart(new char[] { 'k' });
                        OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefPredefinedType, sPropValue);
                    }
                }
                else if(fwObjType.Equals(typeof(FwElementAssembly)))
                {
                    FwElementAssembly fwEleAss = fwObject as FwElementAssembly;
                    if(fwEleAss != null)
                    {
                        string sPropValue = fwEleAss.AssemblyPlaceOpt.ToString().TrimStart(new char[] { 'k' });
                        OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefAssemblyPlace, sPropValue);

                        sPropValue = fwEleAss.PredefinedType.ToString().TrimStart(new char[] { 'k' });
                        OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefPredefinedType, sPropValue);
                    }
                }
                else if (fwObjType.Equals(typeof(FwTransportElement)))
                {
                    FwTransportElement fwEleTrans = fwObject as FwTransportElement;
                    if(fwEleTrans != null)
                    {
                        // Capacities are written as raw numbers, which the int and double casts in
                        // setAttributes expect when reading back.
                        OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefCapacityByNumber, fwEleTrans.CapacityByNumberOpt);
                        OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefCapacityByWeight, fwEleTrans.CapacityByWeightOpt);

                        string sPropValue = fwEleTrans.PredefinedType.ToString().TrimStart(new char[] { 'k' });
                        // The transport type goes into OperationType, matching where setAttributes
                        // reads it.
                        OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefOperationType, sPropValue);
                    }
                }
                else if (fwObjType.Equals(typeof(FwFooting)))
                {
                    FwFooting fwFooting = fwObject as FwFooting;
                    if (fwFooting != null)
                    {
                        string sPropValue = fwFooting.PredefinedType.ToString().TrimStart(new char[] { 'k' });
                        OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefPredefinedType, sPropValue);
                    }
                }
                else if (fwObjType.Equals(typeof(FwMechanicalFastener)))
                {
                    FwMechanicalFastener fwMechFast = fwObject as FwMechanicalFastener;
                    if (fwMechFast != null)
                    {
                        OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefNominalLength, fwMechFast.NominalLengthOpt);
                        OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefNominalDiameter, fwMechFast.NominalDiameterOpt);
                    }
                }
                else if (fwObjType.Equals(typeof(FwPile)))
                {
                    FwPile fwPile = fwObject as FwPile;
                    if (fwPile != null)
                    {
                        string sPropValue = fwPile.ConstructionTypeOpt.ToString().TrimStart(new char[] { 'k' });
                        OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefConstructionType, sPropValue);

                        sPropValue = fwPile.PredefinedType.ToString().TrimStart(new char[] { 'k' });
                        OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefPredefinedType, sPropValue);
                    }
                }
                else if (fwObjType.Equals(typeof(FwRoof)))
                {
                    FwRoof fwObj = fwObject as FwRoof;
                    if (fwObj != null)
                    {
                        // Roof type writing is handled by OpRoof, mirroring setRoofTypeAttribute
                        // on export.
                        OpRoof.getRoofTypeAttribute(idPPsetDef, aecObject, fwObj);
                    }
                }
            }
        }

        /// <summary>
        /// Check if the layer associated with the entity is off
        /// </summary>
        /// <param name="blkId">object id of the entity</param>
        /// <returns>true if layer is off; false otherwire</returns>
        private bool isLayerOff(acDb.ObjectId blkId)
        {
            // The entity is opened through the top transaction, and its layer record through a new
            // nested transaction.
            acDb.Entity ent = blkId.GetObject(acDb.OpenMode.ForRead) as acDb.Entity;
            acDb.ObjectId layerId = ent.LayerId;
            acDb.Database db = acDb.HostApplicationServices.WorkingDatabase;
            acDb.TransactionManager tm = db.TransactionManager;
            using (acDb.Transaction ent_tr = tm.StartTransaction())
            {
                // Only the layer's On/Off state is checked; entities on frozen layers that are
                // still on are treated as visible.
                acDb.LayerTableRecord entLayer = tm.GetObject(layerId, acDb.OpenMode.ForRead, false) as  acDb.LayerTableRecord;

                // Committing is not necessary
                return entLayer.IsOff;
            }
        }
	}
}
