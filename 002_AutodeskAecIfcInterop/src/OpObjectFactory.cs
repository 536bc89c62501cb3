/*
 * Maps drawing objects and IFC framework objects to the Op wrapper classes, through one shared
 * factory instance. Initialize fills the inherited ObjectTypes and FilteredObjectTypes lists when
 * that instance is built. For a drawing ObjectId, CreateObject first checks the inherited
 * CachedIds list. InstantiateObject then opens the object through the caller's TransactionManager,
 * applies the user filter and any IFC classification, and otherwise picks a wrapper from the RX
 * class name, using IsStair to split stairs from ramps. CreateObject(FwObjectBase) does the
 * reverse mapping by framework type, and Sort reorders an id collection so walls, curtain walls,
 * window assemblies, slabs, roofs and members come before everything else.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.res;
using Autodesk.Aec.Ifc.Interop.Utils;

namespace Autodesk.Aec.Ifc.Interop
{
    public class OpObjectFactory : OpObjectFactoryBase
    {
        /// <summary>
        /// Built by the static initializer when the type is first used, so Initialize runs once for
        /// the instance that GetInstance hands out.
        /// </summary>
        private static OpObjectFactory m_instance = new OpObjectFactory();

        /// <summary>
        /// Private, so m_instance is the only instance of this factory.
        /// </summary>
        private OpObjectFactory()
        {
            Initialize();
        }

        public static OpObjectFactory GetInstance()
        {
            return m_instance;
        }

        private void Initialize()
        {
            // Clearing first keeps the inherited lists free of duplicates if Initialize runs
            // again.
            ObjectTypes.Clear();
            // Only the BlockReference and Solid3d entries below get these resource delegates;
            // every other entry has none, so OpObjectType falls back to the Aec object's own
            // display name and icon.
            MyGetIcon getIcon = new MyGetIcon(OpResUtils.GetIconForType);
            MyGetDisplayName getDisplayName = new MyGetDisplayName(OpResUtils.GetDisplayNameForType);
            // CanObjectBeHandled matches each entry against an object's exact RX class, so a class
            // derived from one of these types is not covered by its base entry.
            ObjectTypes.Add(new OpObjectType(RXObject.GetClass(typeof(BlockReference)), getIcon, getDisplayName));
            ObjectTypes.Add(new OpObjectType(RXObject.GetClass(typeof(Arch.DatabaseServices.CurtainWallLayout))));
            ObjectTypes.Add(new OpObjectType(RXObject.GetClass(typeof(Arch.DatabaseServices.Door))));
            ObjectTypes.Add(new OpObjectType(RXObject.GetClass(typeof(Arch.DatabaseServices.WindowAssembly))));
            ObjectTypes.Add(new OpObjectType(RXObject.GetClass(typeof(DatabaseServices.EntityReference))));
            ObjectTypes.Add(new OpObjectType(RXObject.GetClass(typeof(DatabaseServices.MassElement))));
            ObjectTypes.Add(new OpObjectType(RXObject.GetClass(typeof(DatabaseServices.MassGroup))));
            ObjectTypes.Add(new OpObjectType(RXObject.GetClass(typeof(DatabaseServices.MultiViewBlockReference))));
            ObjectTypes.Add(new OpObjectType(RXObject.GetClass(typeof(Arch.DatabaseServices.Opening))));
            ObjectTypes.Add(new OpObjectType(RXObject.GetClass(typeof(Arch.DatabaseServices.Railing))));
            ObjectTypes.Add(new OpObjectType(RXObject.GetClass(typeof(Arch.DatabaseServices.Roof))));
            ObjectTypes.Add(new OpObjectType(RXObject.GetClass(typeof(Arch.DatabaseServices.RoofSlab))));
            ObjectTypes.Add(new OpObjectType(RXObject.GetClass(typeof(Arch.DatabaseServices.Slab))));
            ObjectTypes.Add(new OpObjectType(RXObject.GetClass(typeof(Solid3d)), getIcon, getDisplayName));
            ObjectTypes.Add(new OpObjectType(RXObject.GetClass(typeof(Arch.DatabaseServices.Space))));
            ObjectTypes.Add(new OpObjectType(RXObject.GetClass(typeof(Arch.DatabaseServices.Stair))));
            ObjectTypes.Add(new OpObjectType(RXObject.GetClass(typeof(Structural.DatabaseServices.Member))));
            ObjectTypes.Add(new OpObjectType(RXObject.GetClass(typeof(Arch.DatabaseServices.Wall))));
            ObjectTypes.Add(new OpObjectType(RXObject.GetClass(typeof(Arch.DatabaseServices.Window))));
            ObjectTypes.Add(new OpObjectType(RXObject.GetClass(typeof(Arch.DatabaseServices.Zone))));
            ObjectTypes.Add(new OpObjectType(RXObject.GetClass(typeof(Structural.DatabaseServices.ColumnGrid))));

            // These are RX class names held as plain strings rather than RXClass objects; this
            // factory fills the list but does not read it itself.
            FilteredObjectTypes.Clear();
            FilteredObjectTypes.Add("AecDbDimensionGroup");
            FilteredObjectTypes.Add("AcDbRotatedDimension");
            FilteredObjectTypes.Add("AecDb2dSection");
            FilteredObjectTypes.Add("AecDbPolygon");
            FilteredObjectTypes.Add("AecDbClipVol");
            FilteredObjectTypes.Add("AecDbDisplayTheme");
            FilteredObjectTypes.Add("AecDbLayoutCurve");
            FilteredObjectTypes.Add("AecDbLayoutGrid2d");
            FilteredObjectTypes.Add("AecDbLayoutGrid3d");
            FilteredObjectTypes.Add("AecDbMaskBlockRef");
            FilteredObjectTypes.Add("AecDbSlice");
            FilteredObjectTypes.Add("AecDbPoint");
        }

        /// <summary>
        /// Forwards with alwaysReturnObject false, so repeated requests for the same id go through
        /// the cache and return null after the first success.
        /// </summary>
        public override OpObjectBase CreateObject(ObjectId id, Matrix3d transformation, TransactionManager tm, OpSpatialContainerBase container)
        {
            return CreateObject(id, transformation, tm, false, container);
        }

        public override OpObjectBase CreateObject(ObjectId id, Matrix3d transformation, TransactionManager tm, bool alwaysReturnObject, OpSpatialContainerBase container)
        {
            OpObjectBase ret = null;
            // Bypasses the cache entirely: the object is built even if the id was seen before, and
            // the id is not added to CachedIds.
            if (alwaysReturnObject)
            {
                return InstantiateObject(id, transformation, tm, container);
            }

            // An id already in CachedIds yields null. Only a non-null result is cached, so an id
            // that was invalid or user-filtered is tried again on the next call; Contains on the
            // list is a linear scan.
            if (!CachedIds.Contains(id))
            {
                ret = InstantiateObject(id, transformation, tm, container);
                if (ret != null)
                {
                    CachedIds.Add(id);
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns null only for an invalid id or a user-filtered entity; past those checks every
        /// path assigns a wrapper, with OpProxy as the fallback. The object is opened for read
        /// through tm, so the call needs an active transaction on tm.
        /// </summary>
        private OpObjectBase InstantiateObject(ObjectId id, Matrix3d transformation, TransactionManager tm, OpSpatialContainerBase container)
        {
            if (!OpUtils.IsValidObjectId(id))
            {
                return null;
            }

            OpObjectBase ret = null;
            DBObject dbObj = tm.GetObject(id, OpenMode.ForRead);
            // User filtering applies only to entities; non-entity objects skip it.
            if (dbObj is DatabaseServices.Entity && OpObjectFilter.GetInstance().IsUserFiltered(dbObj as DatabaseServices.Entity))
            {
                return ret;
            }

            // For object with Aec classification data only, handle object differently
            if (dbObj is DatabaseServices.Entity && !(dbObj is Arch.DatabaseServices.Opening))
            {
                // Openings are excluded from this branch and always go to the class-name switch. A
                // kUnspecified classification leaves ret null, so the object falls through to the
                // switch; any other classification returns here. Example: a wall classified as
                // kIfcOccupant becomes OpOccupant, not OpWall.
                enumIfcObjectClassification eType = OpIfcObjectClassification.GetClassificationType(id);
                if (enumIfcObjectClassification.kUnspecified != eType)
                {
                    // SiteGeometry is only build in a site, export as proxy for other container
                    if (enumIfcObjectClassification.kIfcSiteGeometry == eType)
                    {
                        // Example: a kIfcSiteGeometry object inside an OpSite container becomes
                        // OpSiteGeometry; the same object in any other container, or with a null
                        // container, becomes OpProxy.
                        if (container is OpSite)
                        {
                            ret = new OpSiteGeometry(id, transformation);
                        }
                        else
                        {
                            ret = new OpProxy(id, transformation);
                        }
                    }
                    else if (enumIfcObjectClassification.kIfcOccupant == eType)
                    {
                        ret = new OpOccupant(id, transformation);
                    }
                    else
                    {
                        // Every other specified classification becomes a proxy rather than the
                        // wrapper its class would get in the switch below.
                        ret = new OpProxy(id, transformation);
                    }
                }
                if (ret != null)
                {
                    return ret;
                }
            }

            // Dispatch is on the RX class name string, so only these exact class names get
            // dedicated wrappers; a derived class with another name lands in the default branch.
            switch (dbObj.GetRXClass().Name)
            {
                case "AecDbDoor":
                    ret = new OpDoor(id, transformation);
                    break;
                case "AecDbWall":
                    ret = new OpWall(id, transformation);
                    break;
                case "AecDbWindow":
                    ret = new OpWindow(id, transformation);
                    break;
                case "AecDbOpening":
                    ret = new OpOpening(id, transformation);
                    break;
                case "AecsDbMember":
                    Structural.DatabaseServices.Member member = dbObj as Structural.DatabaseServices.Member;
                    // The member type decides the wrapper: Beam gives OpBeam, Column gives
                    // OpColumn, and any other type gives the generic OpMember.
                    if (member.MemberType == Structural.DatabaseServices.MemberType.Beam)
                    {
                        ret = new OpBeam(id, transformation);
                    }
                    else if (member.MemberType == Structural.DatabaseServices.MemberType.Column)
                    {
                        ret = new OpColumn(id, transformation);
                    }
                    else
                    {
                        ret = new OpMember(id, transformation);
                    }
                    break;
                case "AecDbSlab":
                    ret = new OpSlab(id, transformation);
                    break;
                case "AecDbRoofSlab":
                    ret = new OpRoofSlab(id, transformation);
                    break;
                case "AecDbStair":
                    Arch.DatabaseServices.Stair stair = dbObj as Arch.DatabaseServices.Stair;
                    // The stair style, not the stair itself, decides the wrapper. IsStair
                    // returning false gives OpRamp, which includes the case where reading the
                    // style throws.
                    if (IsStair(stair, tm))
                    {
                        ret = new OpStair(id, transformation);
                    }
                    else
                    {
                        ret = new OpRamp(id, transformation);
                    }
                    break;
                case "AecDbRailing":
                    ret = new OpRailing(id, transformation);
                    break;
                case "AecDbCurtainWallLayout":
                    ret = new OpCurtainWall(id, transformation);
                    break;
                case "AecDbRoof":
                    ret = new OpRoof(id, transformation);
                    break;
                case "AecDbWindowAssembly":
                    ret = new OpDoorWindowAssembly(id, transformation);
                    break;
                case "AecDbSpace":
                    ret = new OpSpace(id, transformation);
                    break;
                case "AecDbZone":
                    ret = new OpZone(id, transformation);
                    break;
                case "AecDbColumnGrid":
                    ret = new OpGrid(id, transformation);
                    break;
                default:
                    // Objects with no dedicated case are checked by OpVirtualElement.IsSupported;
                    // anything it rejects still becomes OpProxy, so this switch never leaves ret
                    // null.
                    if (OpVirtualElement.IsSupported(id))
                    {
                        ret = new OpVirtualElement(id, transformation);
                    }
                    else
                    {
                        ret = new OpProxy(id, transformation);
                    }
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Builds a proxy without the cache, filter or classification checks that CreateObject
        /// applies.
        /// </summary>
        public OpProxy CreateProxyObject(ObjectId id, Matrix3d transformation)
        {
            return new OpProxy(id, transformation);
        }

        /// <summary>
        /// The framework factory builds the product for the given stepId, and
        /// CreateObject(FwObjectBase) maps the result to a wrapper.
        /// </summary>
        public OpObjectBase CreateObject(ulong stepId)
        {
            FwObjectBase fwObj = FwProductFactory.CreateProduct(stepId);
            return CreateObject(fwObj);
        }

        public override OpObjectBase CreateObject(FwObjectBase fwObj)
        {
            // The checks run in order and return on the first is-match, so if any listed type
            // derives from another, the derived one must stay above it. For example, moving FwSlab
            // above FwRoofSlab would change the result if FwRoofSlab derives from FwSlab.
            if (fwObj is FwBuildingElementProxy)
            {
                return new OpProxy(fwObj as FwBuildingElementProxy);
            }
            if (fwObj is FwWall)
            {
                return new OpWall(fwObj as FwWall);
            }
            if (fwObj is FwDoor)
            {
                return new OpDoor(fwObj as FwDoor);
            }
            if (fwObj is FwWindow)
            {
                return new OpWindow(fwObj as FwWindow);
            }
            if (fwObj is FwOpening)
            {
                return new OpOpening(fwObj as FwOpening);
            }
            if (fwObj is FwRoofSlab)
            {
                return new OpRoofSlab(fwObj as FwRoofSlab);
            }
            if (fwObj is FwSlab)
            {
                return new OpSlab(fwObj as FwSlab);
            }
            if (fwObj is FwStair)
            {
                return new OpStair(fwObj as FwStair);
            }
            if (fwObj is FwRailing)
            {
                return new OpRailing(fwObj as FwRailing);
            }
            if (fwObj is FwBeam)
            {
                return new OpBeam(fwObj as FwBeam);
            }
            if (fwObj is FwColumn)
            {
                return new OpColumn(fwObj as FwColumn);
            }
            if (fwObj is FwMember)
            {
                return new OpMember(fwObj as FwMember);
            }
            if (fwObj is FwRoof)
            {
                return new OpRoof(fwObj as FwRoof);
            }
            if (fwObj is FwSpace)
            {
                return new OpSpace(fwObj as FwSpace);
            }
            if (fwObj is FwRamp)
            {
                return new OpRamp(fwObj as FwRamp);
            }
            if (fwObj is FwCurtainWall)
            {
                return new OpCurtainWall(fwObj as FwCurtainWall);
            }
            if (fwObj is FwGrid)
            {
                return new OpGrid(fwObj as FwGrid);
            }
            else
            {
                // Anything unmatched becomes a proxy; the as-cast passes null when fwObj is not an
                // FwProductBase, including when fwObj is null.
                return new OpProxy(fwObj as FwProductBase);
            }
        }

        /// <summary>
        /// Returns false, meaning a ramp, only when the style sets both NoTreadAtTop and
        /// NoTreadAtBottom and every component definition is a stringer that is closed on both
        /// sides or open on both sides, with at least one such stringer. Any other combination
        /// returns true. An exception anywhere in the lookup, such as a style id that does not open
        /// as a StairStyle, is logged and falls through to false.
        /// </summary>
        private bool IsStair(Arch.DatabaseServices.Stair aecStair, TransactionManager tm)
        {
            try
            {
                ObjectId styleId = aecStair.StyleId;
                Arch.DatabaseServices.StairStyle style = tm.GetObject(styleId, OpenMode.ForRead) as Arch.DatabaseServices.StairStyle;

                // If any floor at both top and bottom, then the ADT Stair is termed as an IfcStair
                Arch.DatabaseServices.StairStyleFlags flags = style.Flags;
                // A masked test equal to zero means that flag is clear. Example: a style with
                // NoTreadAtBottom set but NoTreadAtTop clear returns true here; the loop below
                // runs only when both flags are set.
                if ((flags & Arch.DatabaseServices.StairStyleFlags.NoTreadAtTop) == 0 ||
                    (flags & Arch.DatabaseServices.StairStyleFlags.NoTreadAtBottom) == 0
                    )
                {
                    return true;
                }

                // If not limited to strings, then the ADT Stair is termed as an IfcStair
                int nCount = 0;
                Arch.DatabaseServices.StairComponentDefinitionCollection coll = style.ComponentDefinitions;
                // The loop returns true at the first component that is not a stringer, or whose
                // stringer type is not one of the two symmetric types; nCount counts the stringers
                // that pass.
                foreach (Arch.DatabaseServices.StairComponentDefinition def in coll)
                {
                    if (def is Arch.DatabaseServices.StairStringerComponentDefinition)
                    {
                        Arch.DatabaseServices.StairStringerComponentDefinition stringer = def as Arch.DatabaseServices.StairStringerComponentDefinition;
                        // If one of the string is neither open on both side nor closed on both sides, then the ADT Stair is termed as an IfcStair
                        if (stringer.Type != Arch.DatabaseServices.StairStringerType.ClosedBothSides && stringer.Type != Arch.DatabaseServices.StairStringerType.OpenBothSides)
                        {
                            return true;
                        }
                        ++nCount;
                    }
                    else
                    {
                        // If any of the component is not a string, then the ADT Stair is termed as an IfcStair
                        return true;
                    }
                }

                // Reached only when every component passed; an empty component collection leaves
                // nCount at 0 and is treated as a stair.
                if (nCount < 1)
                {
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                // The exception is only logged; control continues to return false, so the caller
                // builds a ramp.
                AppLogger.LogException(ex);
                AppLogger.LogWarning("Exception occured, ADT stair is defaulted to be an IfcStair");
            }
            return false;
        }

        /// <summary>
        /// Buckets the ids by RX class name, then rebuilds the same collection in a fixed order,
        /// keeping the input order inside each bucket. Some ids are dropped entirely: block
        /// references to external references or with an invalid block record, and mass elements
        /// that belong to a parent massing group. Every id is opened for read through tm.
        /// </summary>
        public override void Sort(ref ObjectIdCollection ids, TransactionManager tm)
        {
            ObjectIdCollection curtainWallLayoutIds = new ObjectIdCollection();
            ObjectIdCollection windowAssemblyIds = new ObjectIdCollection();
            ObjectIdCollection roofIds = new ObjectIdCollection();
            ObjectIdCollection roofSlabIds = new ObjectIdCollection();
            ObjectIdCollection slabIds = new ObjectIdCollection();
            ObjectIdCollection beamIds = new ObjectIdCollection();              // Must be processed before (structural) dimensions
            ObjectIdCollection wallIds = new ObjectIdCollection();              // Must be processed before columns, doors, windows, railings, stairs, curtain walls
            ObjectIdCollection unknownIds = new ObjectIdCollection();           // Rest

            // Process the unsorted objects
            foreach (ObjectId id in ids)
            {
                DBObject dbobj = tm.GetObject(id, OpenMode.ForRead);
                string typeName = dbobj.GetRXClass().Name;

                switch (typeName)
                {
                    case "AecDbWall": wallIds.Add(id); break;

                    case "AecDbCurtainWallLayout": curtainWallLayoutIds.Add(id); break;
                    case "AecDbWindowAssembly": windowAssemblyIds.Add(id); break;

                    case "AecDbRoof": roofIds.Add(id); break;
                    case "AecDbRoofSlab": roofSlabIds.Add(id); break;
                    case "AecDbSlab": slabIds.Add(id); break;
                    // Every structural member goes into this bucket, whatever its member type.
                    case "AecsDbMember": beamIds.Add(id); break;

                    // blockreference / mass element filtering
                    case "AcDbBlockReference":
                    {
                        var blkRef = dbobj as BlockReference;
                        // Only block references with a valid block definition that is not an
                        // external reference are kept; the others are left out of the sorted
                        // result.
                        if (blkRef != null && blkRef.BlockTableRecord.IsValid)
                        {
                            var btr = tm.GetObject(blkRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                            if (!btr.IsFromExternalReference)
                                unknownIds.Add(id);
                        }
                    }
                    break;

                    case "AecDbMassElem":
                    try
                    {
                        var massElem = dbobj as Autodesk.Aec.DatabaseServices.MassElement;
                        ObjectId massId = ObjectId.Null;
                        Autodesk.Aec.DatabaseServices.Operation oper = default(Autodesk.Aec.DatabaseServices.Operation);
                        // ParentMassing reports the owning mass group through massId. A null id
                        // means the element stands alone and it is kept; an element with a parent
                        // is dropped from the list.
                        massElem.ParentMassing(ref massId, ref oper);
                        if (massId == ObjectId.Null)
                            unknownIds.Add(id);
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception e)
                    {
                        // An AmbiguousOutput error still keeps the element; any other AutoCAD
                        // runtime error drops it, and exceptions of other types propagate out of
                        // Sort.
                        Autodesk.AutoCAD.Runtime.ErrorStatus es = e.ErrorStatus;
                        if (es == Autodesk.AutoCAD.Runtime.ErrorStatus.AmbiguousOutput)
                            unknownIds.Add(id);
                    }
                        break;

                    // The remaining object types can be processed in arbitrary order
                    default: unknownIds.Add(id); break;
                }
            }

            // Re-create the array sorted as a concatenation of the sorted sub collections
            ids.Clear();

            // The order of these loops, not the bucketing order in the switch, sets the processing
            // order. Slabs come before roof slabs and roofs, and members follow them. Example:
            // input roof, door, wall becomes wall, roof, door.
            foreach (ObjectId id in wallIds)
                ids.Add(id);

            foreach (ObjectId id in curtainWallLayoutIds)
                ids.Add(id);

            foreach (ObjectId id in windowAssemblyIds)
                ids.Add(id);

            foreach (ObjectId id in slabIds)
                ids.Add(id);

            foreach (ObjectId id in roofSlabIds)
                ids.Add(id);

            foreach (ObjectId id in roofIds)
                ids.Add(id);

            foreach (ObjectId id in beamIds)
                ids.Add(id);

            foreach (ObjectId id in unknownIds)
                ids.Add(id);
        }
    }
}
