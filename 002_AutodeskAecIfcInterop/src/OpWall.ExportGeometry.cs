/*
 * Turns one AEC wall into framework export data: a material layer set built from its style
 * components, a Body representation, Axis and base-curve representations, a placement, and
 * openings with the doors, windows and window assemblies that fill them. Components are walked in
 * the order GetSortedAecWallComponent returns them. Air-gap layers are inserted between
 * components, and layers from the first overlap onward are left out. Geometry and placement
 * combine the wall's GeoEcs with the shared m_transformation and attach results to the shared
 * FwObject, relative to Container's object. Width, style, center offset and material lookups
 * reopen the wall by AcadObjectId in their own transactions, while CreateWallComponents reads the
 * style through ObjectId.GetObject and so needs a transaction already open by its caller.
 */
using System;
using System.Collections.Generic;
using Autodesk.Aec;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.Ifc.Customized;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Interop.res;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Modeler;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Geo = Autodesk.Aec.DatabaseServices.Geo;
using MaterialDefinition = Autodesk.Aec.DatabaseServices.MaterialDefinition;
using Override = Autodesk.Aec.DatabaseServices.Override;
using OverrideMaterialAssignment = Autodesk.Aec.DatabaseServices.OverrideMaterialAssignment;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Autodesk.Aec.Ifc.Interop.OpWall is a class used to export AEC wall object data to FF
    /// </summary>
    internal partial class OpWall : OpProductBase,
                            IStyleFactoryAdapter,
                            IValidateStyle,
                            IStdStyleFactoryAdapter,
                            IStyleFingerprintAdapter
    {
        #region Create IFC Materials

        /// <summary>
        /// Create FwMaterialSelect from AEC Wall
        /// </summary>
        /// <param name="aecWall">AEC Wall</param>
        private FwMaterialSelect CreateWallComponents(Wall aecWall)
        {
            // Retrieve WallStyle object
            ObjectId styleId = aecWall.StyleId;
            // ObjectId.GetObject reads through the top transaction, so a caller must have one open
            // before calling this method.
            WallStyle wallStyle = styleId.GetObject(OpenMode.ForRead) as WallStyle;
            // noAirGap is recomputed for each component after the first. add_wall is never reset
            // once it becomes true, so the overlapping component and every later one are left out
            // of the layer set.
            bool noAirGap = true;
            bool add_wall = false;
            IList<FwMaterialLayer> FwLayersThickness = new List<FwMaterialLayer>();

            // Each entry carries the component's EdgeOffset and ComponentWidth, plus Index, the
            // position of the matching component in wallStyle.Components. Layers are appended in
            // the order of this list.
            List<WallCompEdgeOffset> SortedAecWallComponent = GetSortedAecWallComponent(aecWall);

            WallElevation elevation = null;

            WallElevation elevation1 = null;

            // The Last* values hold the previous entry's offset and width, so each iteration can
            // compare its own start with where the previous component ended.
            double LastEdgeOffset = 0;
            double LastComponentWidth = 0;
            double FirstEdgeOffset = 0;

            for (int iWallComponent = 0; iWallComponent < SortedAecWallComponent.Count; iWallComponent += 1)
            {
                double edgeOffset = SortedAecWallComponent[iWallComponent].EdgeOffset;
                int iAecComponentIndex = SortedAecWallComponent[iWallComponent].Index;

                // Retrieve AEC wall component
                WallStyleComponent wallComponent = wallStyle.Components[iAecComponentIndex];

                // Retrieve AEC wall component position
                WallStyleComponentPosition wallComponentPosition = wallComponent.Position;

                // Retrive AEC component width and edge offset
                double wallComponentWidth = SortedAecWallComponent[iWallComponent].ComponentWidth;

                if (iWallComponent == 0)
                {
                    FirstEdgeOffset = edgeOffset;
                }

                // Retrieve AEC component elevations
                WallElevation startElevation = wallComponentPosition.StartElevation;
                WallElevation endElevation = wallComponentPosition.EndElevation;

                // check for air gap or overlap
                if (iWallComponent != 0)
                {
                    // Gap test: the previous component ends at LastEdgeOffset +
                    // LastComponentWidth. Example: a previous offset of 0 with width 100 ends at
                    // 100, so an offset of 120 leaves a gap and an offset of 100 does not.
                    if (OpUtils.IsLesserThan(LastEdgeOffset + LastComponentWidth, edgeOffset)) // AirGap
                    {
                        noAirGap = false;
                    }
                    else
                    {
                        noAirGap = true;
                    }

                    if (add_wall == false)
                    {
                        // Overlap test: the start must lie in the half-open range from the
                        // previous start to the previous end. With a previous offset of 0 and
                        // width 100, an offset of 50 sets add_wall, while 100 or 120 do not.
                        if (OpUtils.IsLesserThanOrEqual(LastEdgeOffset, edgeOffset) && OpUtils.IsLesserThan(edgeOffset, LastEdgeOffset + LastComponentWidth))
                        {
                            add_wall = true;
                        }
                    }
                }

                FwWallComponent aecComponent = null;
                if (add_wall == false)
                {

                    //AirGap
                    if (noAirGap == false)
                    {
                        // The gap layer fills exactly the space between the two components.
                        // Example: a previous end of 100 and a current offset of 120 give a gap at
                        // offset 100 with thickness 20. A negative difference is turned positive.
                        double _offset = LastEdgeOffset + LastComponentWidth;
                        double _width = edgeOffset - LastEdgeOffset - LastComponentWidth;
                        _width = OpUtils.IsLesserThan(_width, 0) ? (_width * -1) : _width;
                        // Air gaps have no AEC material, so the material is requested with a null
                        // id and the air-gap name.
                        FwMaterial gap = OpMaterialDefinitionController.GetInstance().GetMaterial(ObjectId.Null,
                            AecIfcDialogExport.AirGap);
                        FwWallComponent gapComponent = new FwWallComponent(ref gap);
                        gapComponent.EdgeOffset = _offset;
                        gapComponent.Priority = 1;
                        gapComponent.Thickness = _width;

                        FwLayersThickness.Add(gapComponent);
                    }

                    // Retrive the AEC component name
                    string componentName = string.Empty;
                    // A component without a name keeps the empty string as its material name.
                    if (!string.IsNullOrEmpty(wallComponent.Name))
                    {
                        componentName = wallComponent.Name;
                    }

                    // Retrieve the AEC component MaterialId
                    ObjectId wallComponentMaterialId = GetComponentMaterialId(aecWall, wallStyle.Components[iAecComponentIndex]);

                    // Create the FwMaterial object
                    FwMaterial aecMaterial = OpMaterialDefinitionController.GetInstance().GetMaterial(
                        wallComponentMaterialId, componentName);

                    // Create the FwWallComponent object
                    aecComponent = new FwWallComponent(ref aecMaterial);
                    // Offset and thickness come from the sorted entry rather than from the style
                    // component, while the priority is the style component's own.
                    aecComponent.EdgeOffset = edgeOffset;
                    aecComponent.Priority = wallComponent.Priority;
                    aecComponent.Thickness = wallComponentWidth;

                    FwLayersThickness.Add(aecComponent);
                }

                // These values are updated even when the component was skipped, so the next gap
                // and overlap tests compare against this component rather than against the last
                // one added.
                LastEdgeOffset = edgeOffset;
                LastComponentWidth = wallComponentWidth;

                elevation = wallComponent.Position.StartElevation;
                elevation1 = wallComponent.Position.EndElevation;
            }

            // Retrieve AEC wall style name
            string wallLayerSetName = !string.IsNullOrEmpty(wallStyle.Name) ? wallStyle.Name : wallStyle.AlternateName;

            // Create the FwMaterialLayerSet object
            FwMaterialLayerSet aecMaterialLayer = new FwMaterialLayerSet(wallLayerSetName, FwLayersThickness);

            // The layer set keeps the layers in the order they were added, air gaps included. It
            // is named after the style, or after its AlternateName when the name is null or empty.
            FwMaterialSelect aecMaterialSelect = new FwMaterialSelect(aecMaterialLayer);
            return aecMaterialSelect;
        }

        // There can be multiple ways to justify a wall. Look at the
        // WallJustificationType attribute of the wall and
        // calculate the center offset accordingly.
        public double GetWallCenterOffset()
        {
            // Opens its own transaction on the working database. The objects are only read, and
            // the transaction is disposed without a commit.
            var db = HostApplicationServices.WorkingDatabase;
            var tm = db.TransactionManager;
            double centerOffset = 0;
            using (tm.StartTransaction())
            {
                var aecWall = tm.GetObject(AcadObjectId, OpenMode.ForRead, false) as Wall;
                var aecWallStyle = tm.GetObject(aecWall.StyleId, OpenMode.ForRead, false) as WallStyle;

                // With no components the method returns 0, whatever the justification.
                var SortedAecWallComponent = GetSortedAecWallComponent(aecWall);
                if (SortedAecWallComponent.Count > 0)
                {
                    var edgeOffset = SortedAecWallComponent[0].EdgeOffset;
                    var lastIdx = SortedAecWallComponent.Count - 1;
                    var endOffset = SortedAecWallComponent[lastIdx].EdgeOffset;
                    var endWidth = SortedAecWallComponent[lastIdx].ComponentWidth;
                    // endOffset becomes the far side of the last entry. Example: a first offset of
                    // -50 and a last offset of 50 with width 100 give a span from -50 to 150.
                    endOffset = endOffset + endWidth;

                    // With edgeOffset -50 and endOffset 150: BoundaryCenterLine and the default
                    // give 50, BoundaryLeft gives 0, BoundaryRight gives -100, and
                    // ComponentCustomLine gives 100.
                    switch (aecWall.JustificationType)
                    {
                        case WallJustificationType.BoundaryCenterLine:
                            centerOffset = (edgeOffset + endOffset) / 2.0;
                            break;
                        case WallJustificationType.BoundaryLeft:
                            centerOffset = 0;
                            break;
                        case WallJustificationType.BoundaryRight:
                            centerOffset = -(endOffset - edgeOffset) / 2.0;
                            break;
                        case WallJustificationType.ComponentCustomLine:
                            centerOffset = (endOffset - edgeOffset) / 2.0;
                            break;
                        default: // WallJustificationType.CoreCenterLine
                            centerOffset = (edgeOffset + endOffset) / 2.0;
                            break;
                    }
                }
            }

            return centerOffset;
        }

        #endregion Create IFC Materials

        /// <summary>
        /// Collects the custom geometry entries whose Description begins with either OpSAGConvert
        /// prefix. The comparison is ordinal and therefore case-sensitive. The wall's order is
        /// kept, and an empty list is returned when nothing matches.
        /// </summary>
        private IList<WallCustomGeometry> GetAllObjectifiedCustomGeometry(Wall aecWall)
        {
            IList<WallCustomGeometry> returnVal = new List<WallCustomGeometry>();
            foreach (WallCustomGeometry customGeometry in aecWall.WallCustomGeometry)
            {
                if (customGeometry.Description.StartsWith(OpSAGConvert.SAG_AS_RAILING, System.StringComparison.Ordinal)
                 || customGeometry.Description.StartsWith(OpSAGConvert.SAG_AS_INSERT, System.StringComparison.Ordinal))
                {
                    returnVal.Add(customGeometry);
                }
            }
            return returnVal;
        }



        #region Create Brep Geometry

        /// <summary>
        /// Adds one Body representation to FwObject. The shrink-wrap body is tried first, and if
        /// its conversion yields null, faces are streamed from the wall instead. If an AutoCAD
        /// exception is raised, a streamed body placed in the wall's own ECS is used. An empty
        /// streamed result ends in an FwException.
        /// </summary>
        private void GenerateBrep(Wall aecWall)
        {
 
            try
            {
                FwRepresentation aRep = new FwRepresentation("Body");
                aecWall.GetShrinkWrapBody(out Body aecBody, true, true, false, true, true);
                FwGeometry aGeom = Customized.CmStream.CreateFwGeometryFromAModelerBody(aecBody);
                // A null conversion result routes to the streamed faces below.
                if (aGeom != null)
                {
                    aRep.GeometryList.Add(aGeom);
                }
                else
                {
                    // for some walls generate body API fails. so get the topological faces and create body.
                    Matrix3d matrix = m_transformation.PostMultiplyBy(aecWall.GeoEcs);
                    // The streamed faces are placed with m_transformation post-multiplied by the
                    // wall's GeoEcs, the same matrix GeneratePlacement builds for the wall.
                    FwCoordinate aGeomPlacement = OpUtils.AcadCoord3dToFwCoord(matrix.CoordinateSystem3d);

                    IList<FwGeometry> fwGeometryList = CmStream.GetBody(AcadObjectId, OpObjectConfigManager.GetInstance().DispRepSetId, aGeomPlacement);
                    // An empty list means no geometry came from either attempt, so export of this
                    // wall fails with an FwException carrying its object id.
                    if (fwGeometryList.Count == 0)
                    {
                        string exceptStr = string.Format(AecIfcInteropCommon.MSG_ERR_NO_GEOMETRY_FROM_STREAM, AcadObjectId);
                        throw new FwException(exceptStr);
                    }
                    aRep.GeometryList = fwGeometryList;
                }

                // Reached only when geometry was found; the catch path adds its own Body
                // representation instead.
                FwObject.GeoRep.Add(aRep);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
                OpLogger.LogAppWarning(this, $"Unable to get complete body of wall {AcadObjectId}. So a cut body is used instead");

                // Unlike the fallback in the try block, this placement uses only the wall's
                // GeoEcs, without m_transformation.
                IList<FwGeometry> fwGeometryList = CmStream.GetBody
                    (AcadObjectId, OpObjectConfigManager.GetInstance().DispRepSetId, 
                    OpUtils.AcadCoord3dToFwCoord(aecWall.GeoEcs.CoordinateSystem3d));

                // Nothing in this method catches the FwException thrown here, so it propagates out
                // of GenerateBrep.
                if (fwGeometryList.Count == 0)
                {
                    string exceptStr = string.Format(AecIfcInteropCommon.MSG_ERR_NO_GEOMETRY_FROM_STREAM, AcadObjectId);
                    throw new FwException(exceptStr);
                }

                FwRepresentation aRep = new FwRepresentation("Body");
                aRep.GeometryList = fwGeometryList;

                FwObject.GeoRep.Add(aRep);
            }
        }
        #endregion Create Brep Geometry

        #region Create Cuting Geometry

        /// <summary>
        /// A linear base curve always yields false. A non-linear base curve is handled as a
        /// CircularArc3d: the unit vector from the wall's start point to the arc center is compared
        /// with the Y axis of the wall's ECS at the default tolerance, and any difference counts as
        /// flipped.
        /// </summary>
        private bool IsFlippedWall(Wall aecWall)
        {
            Autodesk.AutoCAD.Geometry.Curve3d baseLineCurve = aecWall.BaseCurve(false);

            // Determine if curved wall is flipped
            bool flip = false;
            Line3d seg;
            if (!baseLineCurve.IsLinear(out seg))
            {
                CircularArc3d arc = baseLineCurve as CircularArc3d;
                Point3d center = arc.Center;
                Vector3d toCenter = new Vector3d(center.X - aecWall.StartPoint.X, center.Y - aecWall.StartPoint.Y,
                                                    center.Z - aecWall.StartPoint.Z);
                toCenter = toCenter.GetNormal();
                if (!aecWall.GeoEcs.CoordinateSystem3d.Yaxis.IsEqualTo(toCenter))
                {
                    flip = true;
                }
            }

            return flip;
        }

        private FwHalfSpaceSolid CreateHalfSpaceFromModifier(Wall aecWall, WallStyle style, WallCustomGeometry modifier)
        {
          

            FwHalfSpaceSolid returnValue = null;
            // +Z remains the normal whenever the description does not supply one.
            Vector3d normalVect = new Vector3d(0, 0, 1);
            try
            {
                string modifierFlipped = modifier.Description;
                // On an empty description, IndexOf with start index 1 throws
                // ArgumentOutOfRangeException. The catch below absorbs it and the default normal
                // is kept.
                int idxOpBrace = modifierFlipped.IndexOf('(', 1);
                int idxFirstComma = modifierFlipped.IndexOf(',', 1); // idxFirstComma
                char[] splitDirVect = { '(', ',', ')' };
                string[] vector3d = modifierFlipped.Split(splitDirVect);
                // A vector is read only when the split yields exactly four parts, with parts one
                // to three parsed using the current culture. Example: "A(0,1,0" gives A, 0, 1, 0
                // and a normal of (0,1,0), while "A(0,1,0)" gives five parts, the last empty, so
                // +Z remains.
                if (vector3d.Length == 4)
                {
                    normalVect = new Vector3d(Double.Parse(vector3d[1]), Double.Parse(vector3d[2]), Double.Parse(vector3d[3]));
                }
            }
            catch (ArgumentOutOfRangeException)
            { // do nothing here
            }

            Body aecBody = modifier.GetBody(aecWall, style);
            Point3d centroid = aecBody.Centroid;

            return returnValue;
        }

        #endregion Create Cuting Geometry

        #region Create Axis Geometry

        /// <summary>
        /// Adds an Axis representation in 2D coordinates local to the wall. A line segment becomes
        /// a two-point polyline and an arc becomes a trimmed circle; any other curve type adds
        /// nothing.
        /// </summary>
        private void GenerateAxis(Wall aecWall)
        {
            Curve3d curve = GetBaseLineCurve();

            // Transform curve to local coordinate system
            Matrix3d ecs = aecWall.GeoEcs;
            // Mapping by the inverse of GeoEcs expresses the curve in the wall's ECS, the frame
            // GeneratePlacement places the wall in. Only X and Y are kept below.
            curve.TransformBy(ecs.Inverse());

            FwGeometry aGeom = null;
            if (curve is LineSegment3d)
            {
                LineSegment3d seg = curve as LineSegment3d;

                IList<FwPoint> points = new List<FwPoint>();
                FwPoint pt = new FwPoint(seg.StartPoint.X, seg.StartPoint.Y);
                points.Add(pt);
                pt = new FwPoint(seg.EndPoint.X, seg.EndPoint.Y);
                points.Add(pt);
                FwPolyline line = new FwPolyline(points);
                aGeom = line;
            }
            else if (curve is CircularArc3d)
            {
                CircularArc3d arc = curve as CircularArc3d;
                FwPoint point = new FwPoint(arc.Center.X, arc.Center.Y);
                FwVector XAxis = new FwVector(1.0, 0.0);
                FwVector YAxis = new FwVector(0.0, 1.0);
                // The circle gets an axis-aligned frame centered on the arc center.
                FwCoordinate Coord = new FwCoordinate(point, XAxis, YAxis);
                FwCircle circle = new FwCircle(Coord, arc.Radius);
                double startAngle = arc.StartAngle;
                double endAngle = arc.EndAngle;
                bool SenseAgreement = true;
                // An arc whose normal points down has its angles negated and shifted by a quarter
                // turn, and its sense flag is cleared. Example: a start of pi/4 and an end of pi/2
                // become pi/4 and 0.
                if (arc.Normal.Z < 0)
                {
                    startAngle = (-startAngle);
                    endAngle = (-endAngle);
                    startAngle = (startAngle + (Math.PI / 2));
                    endAngle = (endAngle + (Math.PI / 2));
                    SenseAgreement = false;
                }
                else
                {
                    // For an upward normal the angles are shifted back by a quarter turn. Example:
                    // a start of 0 and an end of pi/2 become -pi/2 and 0.
                    startAngle = (startAngle - (Math.PI / 2));
                    endAngle = (endAngle - (Math.PI / 2));
                }
                // Each angle is brought into the range [0, 2pi); the -pi/2 above becomes 3pi/2.
                while (startAngle < 0.0)
                {
                    startAngle = (startAngle + (2 * Math.PI));
                }
                while (startAngle >= (2 * Math.PI))
                {
                    startAngle = (startAngle - (2 * Math.PI));
                }
                while (endAngle < 0.0)
                {
                    endAngle = (endAngle + (2 * Math.PI));
                }

                while (endAngle >= (2 * Math.PI))
                {
                    endAngle = (endAngle - (2 * Math.PI));
                }

                // Trim parameters are passed in degrees, so 3pi/2 becomes 270.
                FwTrimmedCurve trimmedCurve = new FwTrimmedCurve(circle, (startAngle / Math.PI * 180), (endAngle / Math.PI * 180), SenseAgreement);

                aGeom = trimmedCurve;
            }

            if (aGeom != null)
            {
                FwRepresentation aRep = new FwRepresentation("Axis");
                aRep.GeometryList.Add(aGeom);

                FwObject.GeoRep.Add(aRep);
            }
        }

        #endregion Create Axis Geometry

        #region Create BaseCurve Geometry

        /// <summary>
        /// Builds the same polyline or trimmed-circle geometry as GenerateAxis, but from
        /// BaseCurve(true) and without mapping it into the wall's ECS. The result is stored under
        /// the name held in str_ADT_Extended_BaseCurve, and only X and Y are kept.
        /// </summary>
        private void GenerateBaseCurve(Wall aecWall)
        {
            Curve3d curve = aecWall.BaseCurve(true);

            FwGeometry aGeom = null;
            if (curve is LineSegment3d)
            {
                LineSegment3d seg = curve as LineSegment3d;

                IList<FwPoint> points = new List<FwPoint>();
                FwPoint pt = new FwPoint(seg.StartPoint.X, seg.StartPoint.Y);
                points.Add(pt);
                pt = new FwPoint(seg.EndPoint.X, seg.EndPoint.Y);
                points.Add(pt);
                FwPolyline line = new FwPolyline(points);
                aGeom = line;
            }
            else if (curve is CircularArc3d)
            {
                CircularArc3d arc = curve as CircularArc3d;
                FwPoint point = new FwPoint(arc.Center.X, arc.Center.Y);
                FwVector XAxis = new FwVector(1.0, 0.0);
                FwVector YAxis = new FwVector(0.0, 1.0);
                FwCoordinate Coord = new FwCoordinate(point, XAxis, YAxis);
                FwCircle circle = new FwCircle(Coord, arc.Radius);
                double startAngle = arc.StartAngle;
                double endAngle = arc.EndAngle;
                bool SenseAgreement = true;
                // Same angle conversion as in GenerateAxis: a downward normal negates and shifts
                // the angles and reverses the sense.
                if (arc.Normal.Z < 0)
                {
                    startAngle = (-startAngle);
                    endAngle = (-endAngle);
                    startAngle = (startAngle + (Math.PI / 2));
                    endAngle = (endAngle + (Math.PI / 2));
                    SenseAgreement = false;
                }
                else
                {
                    startAngle = (startAngle - (Math.PI / 2));
                    endAngle = (endAngle - (Math.PI / 2));
                }
                while (startAngle < 0.0)
                {
                    startAngle = (startAngle + (2 * Math.PI));
                }
                while (startAngle >= (2 * Math.PI))
                {
                    startAngle = (startAngle - (2 * Math.PI));
                }
                while (endAngle < 0.0)
                {
                    endAngle = (endAngle + (2 * Math.PI));
                }

                while (endAngle >= (2 * Math.PI))
                {
                    endAngle = (endAngle - (2 * Math.PI));
                }

                FwTrimmedCurve trimmedCurve = new FwTrimmedCurve(circle, (startAngle / Math.PI * 180), (endAngle / Math.PI * 180), SenseAgreement);

                aGeom = trimmedCurve;
            }

            if (aGeom != null)
            {
                FwRepresentation aRep = new FwRepresentation(str_ADT_Extended_BaseCurve);
                aRep.GeometryList.Add(aGeom);

                FwObject.GeoRep.Add(aRep);
            }
        }

        #endregion

        #region Wall Placement
        /// <summary>
        /// Generate placement information for AEC wall item
        /// </summary>
        /// <param name="aecWall">Wall to generate location for</param>
        private void GeneratePlacement(Wall aecWall)
        {
            // Get the ECS for the wall
            Matrix3d ecs = aecWall.GeoEcs;
            // GeoEcs is applied first and m_transformation after it, which carries the wall's
            // frame into the export coordinate system.
            Matrix3d outputMatrix = m_transformation * ecs;

            FwCoordinate aPlacement = OpUtils.AcadCoord3dToFwCoord(outputMatrix.CoordinateSystem3d);
            // The placement is relative to the container's object. When that object is not an
            // FwProductBase, the relative reference is null.
            FwProductBase aRelTo = Container.FwObject as FwProductBase;
            FwObject.Placement = new FwPlacement(ref aPlacement, ref aRelTo);
        }
        #endregion Wall Placement

        /// <summary>
        /// Re-expresses the placement of a door, window or window assembly relative to the opening
        /// it fills, so that chaining the opening's placements gives back the filler's world
        /// position.
        /// </summary>
        private void UpdateDoorWindowPlacement(Wall aecWall, Geo filler, OpProductBase fillerObject, FwOpening opening)
        {
            // Only two pairings pass: an OpenFiller with an OpOpeningBase, or a WindowAssembly
            // with an OpDoorWindowAssembly. Anything else, or a null argument, leaves the
            // placement unchanged.
            if (filler == null || fillerObject == null ||
                (!(filler is OpenFiller) || !(fillerObject is OpOpeningBase)) &&
                (!(filler is WindowAssembly) || !(fillerObject is OpDoorWindowAssembly)))
                return;

            Matrix3d openingMatrix = OpUtils.FwCoordToAcadMatrix3d(opening.Placement.RelativePlacement);

            // Only one parent level is considered. An opening with no relative reference uses the
            // identity for its parent.
            FwCoordinate parent = opening.Placement.PlacementRelTo == null ? null : opening.Placement.PlacementRelTo.RelativePlacement;
            Matrix3d openingParentMatrix = parent == null ? Matrix3d.Identity : OpUtils.FwCoordToAcadMatrix3d(parent);

            Matrix3d currentMatrix = Matrix3d.Identity;
            if (fillerObject is OpOpeningBase)
            {
                currentMatrix = ((OpOpeningBase)fillerObject).GetPosition();
            }
            else if (fillerObject is OpDoorWindowAssembly)
            {
                currentMatrix = ((OpDoorWindowAssembly)fillerObject).GetPosition();
            }
            // The filler's world matrix is m_transformation applied after the filler's own
            // position.
            Matrix3d outputMatrix = m_transformation.PostMultiplyBy(currentMatrix);

            Matrix3d resMatrix = openingMatrix.Inverse();
            resMatrix = resMatrix.PostMultiplyBy(openingParentMatrix.Inverse());
            // The result is inverse(opening) times inverse(parent) times world, which equals
            // (parent·opening)⁻¹·world. Applying parent, then opening, to it therefore gives back
            // the world matrix.
            outputMatrix = resMatrix.PostMultiplyBy(outputMatrix);

            FwCoordinate aPlacement = OpUtils.AcadCoord3dToFwCoord(outputMatrix.CoordinateSystem3d);
            FwProductBase aRelTo = opening;
            fillerObject.FwObject.Placement = new FwPlacement(ref aPlacement, ref aRelTo);
        }

        #region Create Opening

        /// <summary>
        /// Returns null for a null object. Otherwise it builds an FwOpening whose GUID comes from
        /// this wall's AcadObjectId rather than the filler's id. Its representation and placement
        /// are taken from OpOpening for the filler.
        /// </summary>
        private FwOpening CreateOpening(Wall aecWall, Geo obj, TransactionManager tm)
        {
            if (obj == null)
            {
                return null;
            }

            // Create an FwOpening object
            string name = AecIfcInteropCommon.OPENING;
            string guid = OpGuidGenerator.GenerateGUID(AcadObjectId);
            FwOpening opening = new FwOpening(ref guid, ref name);

            // CreateRepresentation sets mapped and CreatePlacement reads it, so the representation
            // must be built first.
            bool mapped = false;

            // Create the opening representation
            FwRepresentation representation = OpOpening.CreateRepresentation(obj, ref mapped);
            if (representation != null)
            {
                opening.GeoRep.Add(representation);
            }

            // Create the opening placement
            FwPlacement placement = OpOpening.CreatePlacement(obj, FwObject, Matrix3d.Identity, this, mapped);
            // The placement is relative to this wall's FwObject, with an identity extra transform.
            opening.Placement = placement;

            return opening;
        }

        /// <summary>
        /// Exports an IfcOpeningElement voiding the wall for each door, window, window assembly and opening anchored
        /// to it; the door, window or window assembly is exported with it, placed in the opening that it fills
        /// </summary>
        private void GenerateOpeningObjects(Wall aecWall, TransactionManager tm, bool generateFwObject)
        {
            // Anchored ids are visited in the order GetAnchoredObjectsFor returns them. An erased
            // id is treated as null and skipped without being opened.
            FwWall fwWall = FwObject as FwWall;
            foreach (ObjectId id in aecWall.GetAnchoredObjectsFor(false))
            {
                Geo filler = id.IsErased ? null : tm.GetObject(id, OpenMode.ForRead) as Geo;
                if (!(filler is OpeningBase) && !(filler is WindowAssembly))
                {
                    continue;
                }

                // the factory gives an object once only, so that the export controller does not export it again
                OpProductBase fillerObject = OpObjectFactory.GetInstance().CreateObject(id, m_transformation, tm, Container) as OpProductBase;
                // A null from the factory skips the filler, and no opening is made for it.
                if (fillerObject == null)
                {
                    continue;
                }

                // The opening is created and added to the wall before the filler is exported. It
                // is generated only when generateFwObject is true.
                FwOpening opening = CreateOpening(aecWall, filler, tm);
                if (generateFwObject)
                {
                    opening.Generate();
                }
                fwWall.AddOpening(opening);

                // an AEC opening is the IfcOpeningElement itself, a door or a window fills it
                if (filler is Opening || fillerObject.FwObject == null)
                {
                    // The opening stays on the wall even when the filler is discarded here.
                    fillerObject.Dispose();
                    continue;
                }
                fillerObject.Container = Container;
                // The container and the placement relative to the opening are both set before
                // Export runs.
                UpdateDoorWindowPlacement(aecWall, filler, fillerObject, opening);
                fillerObject.Export(generateFwObject);
                // The fill-in and the line-number mapping are recorded only if the export left an
                // FwObject.
                if (fillerObject.FwObject != null)
                {
                    opening.AddFillin(fillerObject.FwObject as FwBuildingElementBase);
                    OpMapAcDbObjectIdToIfcLineNumber.GetInstance().Add(id, fillerObject.FwObject.GetOdIfcLineNumber());
                }
            }
        }

        #endregion Create Opening

        /// <summary>
        /// Calculate thickness of an opening
        /// </summary>
        /// <returns>thickness of opening</returns>
        private double OpeningThickness()
        {
            // Eight times the wall width; a width of 200 gives 1600.
            return Width() * 8;
        }

        /// <summary>
        /// Calculate Offset of an opening
        /// </summary>
        /// <returns>Offset of opening</returns>
        private double OpeningOffset()
        {
            // Half the opening thickness; a wall width of 200 gives 800.
            return OpeningThickness() / 2;
        }

        /// <summary>
        /// Opens the wall by AcadObjectId in a transaction on that id's own database, unlike the
        /// working-database lookups elsewhere, and defers to the Width(Wall) overload. The
        /// transaction is disposed without a commit.
        /// </summary>
        private double Width()
        {
            double returnVal = 0.0;
            var db = AcadObjectId.Database;
            var tm = db.TransactionManager;
            using (tm.StartTransaction())
            {
                var aecWall = tm.GetObject(AcadObjectId, OpenMode.ForRead, false) as Wall;
                returnVal = Width(aecWall);
            }
            return returnVal;
        }

        /// <summary>
        /// Get the wall component material and find if there is any overriden material
        /// This is required for wall-style by object
        /// </summary>
        /// <param name="wall"></param>
        /// <param name="component"></param>
        /// <returns></returns>
        private static ObjectId GetComponentMaterialId(Wall wall, WallStyleComponent component)
        {
            // The first OverrideMaterialAssignment on the wall whose ComponentId equals the
            // component's wins, and the search stops there. With no match, or a matching override
            // whose MaterialId is null, the style component's MaterialId is returned.
            ObjectId matId = ObjectId.Null;
            foreach (Override ovr in wall.Overrides)
            {
                if (ovr is OverrideMaterialAssignment)
                {
                    OverrideMaterialAssignment matOvr = ovr as OverrideMaterialAssignment;
                    if (matOvr == null)
                    {
                        continue;
                    }

                    if (matOvr.ComponentId == component.ComponentId)
                    {
                        matId = matOvr.MaterialId;
                        break;
                    }
                }
            }

            // If we do not find any overriden material assignment
            if (matId == ObjectId.Null)
            {
                matId = component.MaterialId;
            }

            return matId;
        }

        protected override string DominantComponentName
        {
            get
            {
                // Equals GetComponentDisplayName(0), so the dominant component is the first one in
                // the style's order.
                return "Boundary 1";
            }
        }

        public override ObjectId GetStyleId()
        {
            var objId = ObjectId.Null;
            var db = HostApplicationServices.WorkingDatabase;
            var tm = db.TransactionManager;
            using (Transaction trans = tm.StartTransaction())
            {
                // The direct cast throws if the object is not a Wall; the null check only covers a
                // null result.
                var wall = (Wall)tm.GetObject(AcadObjectId, OpenMode.ForRead);
                if (wall != null)
                {
                    objId = wall.StyleId;
                }
                trans.Commit();
            }
            return objId;
        }

        protected override MaterialInformation GetMaterialInformation(string displayComponentName)
        {
            MaterialInformation material = null;
            var db = HostApplicationServices.WorkingDatabase;
            var tm = db.TransactionManager;
            using (Transaction trans = tm.StartTransaction())
            {
                var aecWall = (Wall)tm.GetObject(AcadObjectId, OpenMode.ForRead);
                if (aecWall != null)
                {
                    var aecWallStyle = (WallStyle)tm.GetObject(aecWall.StyleId, OpenMode.ForRead);
                    // Components are scanned in the style's own order, not the sorted order used
                    // by CreateWallComponents. The first whose display name starts with the
                    // requested name wins. Example: "Boundary 1" matches index 0 before "Boundary
                    // 10" is reached; no match leaves null.
                    for (int iAecComponentIndex = 0; iAecComponentIndex < aecWallStyle.Components.Count; ++iAecComponentIndex)
                    {
                        WallStyleComponent wallComponent = aecWallStyle.Components[iAecComponentIndex];
                        var compName = GetComponentDisplayName(iAecComponentIndex);
                        if (compName.StartsWith(displayComponentName, StringComparison.Ordinal))
                        {
                            var wallComponentMaterialId = GetComponentMaterialId(aecWall, wallComponent);
                            // The override-aware material id is opened and converted; the direct
                            // cast throws if the object is not a MaterialDefinition.
                            var wallComponentMaterial = (MaterialDefinition)tm.GetObject(wallComponentMaterialId, OpenMode.ForRead);
                            material = Customized.InteropUtils.GetMaterialInformation(wallComponentMaterial);
                            break;
                        }
                    }
                }
                trans.Commit();
            }

            return material;
        }

        private string GetComponentDisplayName(int componentIdx)
        {
            // One-based: index 0 gives "Boundary 1" and index 9 gives "Boundary 10".
            return string.Format("Boundary {0}", componentIdx + 1);
        }
    }
}
