// Stand-in for the IFC framework's helpers on AutoCAD Architecture objects
// (Autodesk.Aec.Ifc.Customized): material information, display overrides kept as overriding
// display properties, slab and grid display names and labels, wall connections found from the
// walls' end points, conversions of Aec and AutoCAD curves, and colours set by block.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Structural.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcColor = Autodesk.AutoCAD.Colors.Color;
using AcColorMethod = Autodesk.AutoCAD.Colors.ColorMethod;
using AcCurve = Autodesk.AutoCAD.DatabaseServices.Curve;
using AcEntity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace Autodesk.Aec.Ifc.Customized
{
    /// How a material draws: its colour and its layer.
    public class MaterialInformation
    {
        public MaterialInformation(AcColor color, ObjectId layerId) { Color = color; LayerId = layerId; }

        public AcColor Color { get; private set; }
        public ObjectId LayerId { get; private set; }
    }

    public static class InteropUtils
    {
        #region Materials and colours
        /// The colour and layer of the first drawn component of the material's display properties;
        /// by layer "0" where they have none.
        public static MaterialInformation GetMaterialInformation(MaterialDefinition material)
        {
            AcColor color = AcColor.FromColorIndex(AcColorMethod.ByLayer, 256);
            ObjectId layerId = material == null ? ObjectId.Null : ((LayerTable)material.Database.LayerTableId.GetObject(OpenMode.ForRead))["0"];
            if (material != null && material.DisplayPropertiesId.IsValid)
            {
                var display = material.DisplayPropertiesId.GetObject(OpenMode.ForRead) as DisplayProperties;
                DisplayComponentEntity component = display == null ? null : display.Components.OfType<DisplayComponentEntity>().FirstOrDefault();
                if (component != null)
                {
                    color = component.Color ?? color;
                    layerId = component.LayerId;
                }
            }
            return new MaterialInformation(color, layerId);
        }

        public static void SetColorToByBlock(AcEntity entity)
        {
            if (entity != null)
                entity.Color = AcColor.FromColorIndex(AcColorMethod.ByBlock, 0);
        }
        #endregion

        #region Names and icons
        /// The name of the class as a person reads it: "Block Reference" for AcDbBlockReference.
        public static string GetDisplayNameForObject(RXClass rxClass)
        {
            if (rxClass == null)
                return string.Empty;
            string name = rxClass.Name.StartsWith("AcDb") || rxClass.Name.StartsWith("AecDb") ? rxClass.Name.Substring(rxClass.Name.IndexOf("Db") + 2) : rxClass.Name;
            var text = new System.Text.StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i]) && char.IsLower(name[i - 1]))
                    text.Append(' ');
                text.Append(name[i]);
            }
            return text.ToString();
        }

        /// A 16-pixel icon that shows the initial of the class's display name.
        public static Icon GetIconForObject(RXClass rxClass)
        {
            string name = GetDisplayNameForObject(rxClass);
            using (var bitmap = new Bitmap(16, 16))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                using (var font = new Font(FontFamily.GenericSansSerif, 8f))
                {
                    g.Clear(Color.White);
                    g.DrawRectangle(Pens.DimGray, 0, 0, 15, 15);
                    g.DrawString(name.Length > 0 ? name.Substring(0, 1) : "?", font, Brushes.Black, 2, 1);
                }
                return Icon.FromHandle(bitmap.GetHicon());
            }
        }
        #endregion

        #region Curves
        /// A lightweight polyline through the segments of the curve, arcs as bulges.
        public static Polyline Curve2dToDbPolyline(CompoundCurve2d curve)
        {
            var polyline = new Polyline();
            if (curve == null || curve.SegmentCount == 0)
                return polyline;
            int index = 0;
            foreach (Segment2d segment in curve.Segments)
            {
                double bulge = 0.0;
                var arc = segment.Curve as CircularArc2d;
                if (arc != null)
                {
                    bulge = Math.Tan((arc.EndAngle - arc.StartAngle) / 4.0);
                    if (arc.IsClockWise)
                        bulge = -bulge;
                }
                polyline.AddVertexAt(index++, segment.StartPoint, bulge, 0, 0);
            }
            if (curve.IsClosed)
                polyline.Closed = true;
            else
                polyline.AddVertexAt(index, curve.EndPoint, 0, 0, 0);
            return polyline;
        }

        /// A 3D polyline through the curve: its lines as they are, its arcs in short chords.
        public static AcCurve GeCurveToDbCurve(CompositeCurve3d curve)
        {
            var polyline = new Polyline3d();
            if (curve == null)
                return polyline;
            Curve3d[] pieces = curve.GetCurves();
            for (int i = 0; i < pieces.Length; i++)
            {
                Curve3d piece = pieces[i];
                int steps = piece is LineSegment3d ? 1 : 16;
                Interval interval = piece.GetInterval();
                for (int s = i == 0 ? 0 : 1; s <= steps; s++)
                    polyline.AppendVertex(new PolylineVertex3d(piece.EvaluatePoint(interval.LowerBound + (interval.UpperBound - interval.LowerBound) * s / steps)));
            }
            return polyline;
        }

        /// The ellipse (or elliptical arc) as 36 chords a turn.
        public static IList<LineSegment2d> EllipseToLineSegments(EllipticalArc2d ellipse)
        {
            var segments = new List<LineSegment2d>();
            Interval interval = ellipse.GetInterval();
            double span = interval.UpperBound - interval.LowerBound;
            int count = Math.Max(4, (int)Math.Ceiling(36 * Math.Abs(span) / (2 * Math.PI)));
            Point2d previous = ellipse.EvaluatePoint(interval.LowerBound);
            for (int i = 1; i <= count; i++)
            {
                Point2d next = ellipse.EvaluatePoint(interval.LowerBound + span * i / count);
                segments.Add(new LineSegment2d(previous, next));
                previous = next;
            }
            return segments;
        }

        /// A copy of the profile without the segments of zero length that draw nothing.
        public static Profile RemoveInvisibleSegments(Profile profile)
        {
            var result = new Profile();
            foreach (Ring ring in profile.Rings)
            {
                var copy = new Ring { IsVoid = ring.IsVoid };
                foreach (Segment2d segment in ring.Segments)
                    if (!segment.StartPoint.IsEqualTo(segment.EndPoint) || segment.IsCurveCircularArc2d)
                        copy.AddSegment(segment.Clone(), true);
                if (copy.SegmentCount > 0)
                    result.AddRing(copy);
            }
            return result;
        }
        #endregion

        #region Walls and corner windows
        /// The walls of the wall's space whose ends meet this wall, at its start, end or along it.
        public static IList<FwWallConnection> GetConnectedWalls(ObjectId wallId)
        {
            var connections = new List<FwWallConnection>();
            var wall = wallId.GetObject(OpenMode.ForRead) as Wall;
            if (wall == null)
                return connections;
            double tol = Math.Max(FwConfigurator.GetInstance().Precision, 1e-6);
            foreach (Wall other in WallsOf(wall))
            {
                if (other.ObjectId == wallId)
                    continue;
                enumWallConnectionType mine = ConnectionAt(wall, other, tol), theirs = ConnectionAt(other, wall, tol);
                if (mine != enumWallConnectionType.NONE || theirs != enumWallConnectionType.NONE)
                    connections.Add(new FwWallConnection(wallId, other.ObjectId, mine, theirs));
            }
            return connections;
        }

        /// Where the other wall's ends touch this wall: at its start, its end, along its path, or not at all.
        private static enumWallConnectionType ConnectionAt(Wall wall, Wall other, double tol)
        {
            foreach (Point3d p in new[] { other.StartPoint, other.EndPoint })
            {
                if (p.DistanceTo(wall.StartPoint) <= tol + wall.InstanceWidth / 2)
                    return enumWallConnectionType.START;
                if (p.DistanceTo(wall.EndPoint) <= tol + wall.InstanceWidth / 2)
                    return enumWallConnectionType.END;
                if (new LineSegment3d(wall.StartPoint, wall.EndPoint).GetDistanceTo(p) <= tol + wall.InstanceWidth / 2)
                    return enumWallConnectionType.PATH;
            }
            return enumWallConnectionType.NONE;
        }

        private static IEnumerable<Wall> WallsOf(AcEntity entity)
        {
            Database db = entity.Database ?? HostApplicationServices.WorkingDatabase;
            var space = (BlockTableRecord)(entity.OwnerId.IsValid ? entity.OwnerId : db.CurrentSpaceId).GetObject(OpenMode.ForRead);
            foreach (ObjectId id in space)
            {
                var w = id.GetObject(OpenMode.ForRead) as Wall;
                if (w != null)
                    yield return w;
            }
        }

        /// Cleans the two walls up with each other the given way (none keeps them apart).
        public static void WallCleanup(ObjectId wallIdA, ObjectId wallIdB, enumWallCleanupType cleanupType)
        {
            foreach (ObjectId id in new[] { wallIdA, wallIdB })
            {
                var wall = id.GetObject(OpenMode.ForWrite) as Wall;
                if (wall == null)
                    continue;
                wall.DontCleanup = cleanupType == enumWallCleanupType.None;
                if (cleanupType == enumWallCleanupType.Radical)
                    wall.CleanupRadius = Math.Max(wall.CleanupRadius, wall.InstanceWidth);
            }
        }

        /// The wall the corner window sits on and the wall that meets it at the corner.
        public static void GetWallIdForCW(Window window, ref ObjectId wallIdA, ref ObjectId wallIdB)
        {
            double tol = Math.Max(FwConfigurator.GetInstance().Precision, 1e-6);
            Point3d location = Point3d.Origin.TransformBy(window.GeoEcs);
            List<Wall> walls = WallsOf(window).ToList();
            Wall host = walls.OrderBy(w => new LineSegment3d(w.StartPoint, w.EndPoint).GetDistanceTo(location)).FirstOrDefault();
            if (host == null)
                return;
            wallIdA = host.ObjectId;
            Point3d corner = window.CornerWindowIsAtStart ? host.StartPoint : host.EndPoint;
            Wall other = walls.FirstOrDefault(w => w != host && (w.StartPoint.DistanceTo(corner) <= tol + w.InstanceWidth || w.EndPoint.DistanceTo(corner) <= tol + w.InstanceWidth));
            if (other != null)
                wallIdB = other.ObjectId;
        }

        /// The turn of the corner window's second part about its normal at its location (back again when not forward).
        public static Matrix3d GetRotateMatForCW(Window window, bool forward)
        {
            double angle = forward ? window.CornerWindowAngle : -window.CornerWindowAngle;
            return Matrix3d.Rotation(angle, Vector3d.ZAxis.TransformBy(window.GeoEcs).GetNormal(), Point3d.Origin.TransformBy(window.GeoEcs));
        }
        #endregion
    }

    /// Settings of the drawing that the framework changes while it works.
    public static class InteropDwgUtils
    {
        private static bool s_suppressReferencedObjects;

        /// Whether objects that an xref references are left out of the reference check.
        public static bool GetSuppressReferencedObjects() { return s_suppressReferencedObjects; }
        public static void SetSuppressReferencedObjects(bool suppress) { s_suppressReferencedObjects = suppress; }

        /// Drops from the drawing's display overrides those whose object is no longer there.
        public static void ForcePropSetContainersToUpdateReferences(Database db)
        {
            foreach (ObjectId id in CmOverride.OverrideIds(db).ToList())
            {
                var props = (DisplayProperties)id.GetObject(OpenMode.ForRead);
                if (!props.OverriddenObjectId.IsNull && !props.OverriddenObjectId.IsValid)
                    CmOverride.RemoveOverride(db, id);
            }
        }
    }

    /// A display component drawn by a block in place of the object (or of one of its components).
    public class DisplayComponentBlock : DisplayComponent
    {
        public ObjectId BlockId { get; set; }
        public int ComponentIndex { get; set; }
    }

    /// A display component that the override turns on or off.
    public class DisplayComponentVisibility : DisplayComponent
    {
        public bool Visible { get; set; } = true;
    }

    /// Per-object display overrides, kept as display properties that name the object they override.
    public static class CmOverride
    {
        private const string DictionaryName = "AEC_DISPLAY_PROPS";

        internal static IEnumerable<ObjectId> OverrideIds(Database db)
        {
            var named = (DBDictionary)db.NamedObjectsDictionaryId.GetObject(OpenMode.ForRead);
            ObjectId dictId = named.GetAt(DictionaryName);
            if (dictId.IsNull)
                yield break;
            foreach (DBDictionaryEntry entry in (DBDictionary)dictId.GetObject(OpenMode.ForRead))
                yield return entry.Value;
        }

        internal static void RemoveOverride(Database db, ObjectId id)
        {
            var named = (DBDictionary)db.NamedObjectsDictionaryId.GetObject(OpenMode.ForRead);
            var dict = (DBDictionary)named.GetAt(DictionaryName).GetObject(OpenMode.ForWrite);
            dict.Remove(id);
            id.GetObject(OpenMode.ForWrite).Erase();
        }

        private static IEnumerable<DisplayProperties> OverridesOf(ObjectId objectId)
        {
            return OverrideIds(objectId.Database).Select(id => (DisplayProperties)id.GetObject(OpenMode.ForRead)).Where(p => p.OverriddenObjectId == objectId);
        }

        /// The display override of the object, made when it has none.
        private static DisplayProperties OverrideOf(ObjectId objectId)
        {
            DisplayProperties existing = OverridesOf(objectId).FirstOrDefault();
            if (existing != null)
                return existing;
            Database db = objectId.Database;
            var named = (DBDictionary)db.NamedObjectsDictionaryId.GetObject(OpenMode.ForWrite);
            ObjectId dictId = named.GetAt(DictionaryName);
            if (dictId.IsNull)
                dictId = named.SetAt(DictionaryName, new DBDictionary());
            var props = new DisplayProperties { OverriddenObjectId = objectId };
            ((DBDictionary)dictId.GetObject(OpenMode.ForWrite)).SetAt("Override_" + objectId.Handle, props);
            return props;
        }

        private static IEnumerable<DisplayComponentEntity> EntityComponents(DisplayProperties props)
        {
            if (!props.Components.OfType<DisplayComponentEntity>().Any())
                props.Components.Add(new DisplayComponentEntity { Name = "Body", AllowByMaterial = true });
            return props.Components.OfType<DisplayComponentEntity>();
        }

        /// Draws the object (or its component) by the block.
        public static void attachBlockAsOverride(ObjectId blockId, ObjectId objectId) { attachBlockAsOverride(blockId, objectId, 0); }

        public static void attachBlockAsOverride(ObjectId blockId, ObjectId objectId, int componentIndex)
        {
            DisplayProperties props = OverrideOf(objectId);
            props.Components.RemoveAll(c => c is DisplayComponentBlock && ((DisplayComponentBlock)c).ComponentIndex == componentIndex);
            props.Components.Add(new DisplayComponentBlock { Name = "Custom Block", BlockId = blockId, ComponentIndex = componentIndex });
            props.BlockId = blockId;
        }

        /// The block that draws the object in place of its model; null for none.
        internal static ObjectId OverrideBlockOf(ObjectId objectId)
        {
            return OverridesOf(objectId).Select(p => p.BlockId).FirstOrDefault(id => !id.IsNull);
        }

        public static bool hasDoorDisplayOverrideModel(ObjectId doorId) { return OverridesOf(doorId).Any(); }
        public static bool hasWindowDisplayOverrideModel(ObjectId windowId) { return OverridesOf(windowId).Any(); }

        /// Takes every display override off the object.
        public static void setDispPropsToStandard(ObjectId objectId)
        {
            foreach (ObjectId id in OverrideIds(objectId.Database).Where(i => ((DisplayProperties)i.GetObject(OpenMode.ForRead)).OverriddenObjectId == objectId).ToList())
                RemoveOverride(objectId.Database, id);
        }

        public static void SetByMaterialDisplayOverride(ObjectId objectId, bool byMaterial)
        {
            foreach (DisplayComponentEntity c in EntityComponents(OverrideOf(objectId)))
                c.ByMaterial = byMaterial && c.AllowByMaterial;
        }

        public static void SetDispPropsOverrideColor(ObjectId objectId, AcColor color)
        {
            foreach (DisplayComponentEntity c in EntityComponents(OverrideOf(objectId)))
            {
                c.Color = color; c.ByMaterial = false;
            }
        }

        /// Gives the components of the object the colours in turn.
        public static void SetDispPropsOverrideColorByMatColorList(ObjectId objectId, List<AcColor> colors)
        {
            DisplayProperties props = OverrideOf(objectId);
            for (int i = 0; i < colors.Count; i++)
            {
                var c = props.Components.OfType<DisplayComponentEntity>().ElementAtOrDefault(i);
                if (c == null)
                    props.Components.Add(c = new DisplayComponentEntity { Name = "Component " + (i + 1) });
                c.Color = colors[i]; c.ByMaterial = false;
            }
        }

        /// Sets the colour in which the material definition draws.
        public static void SetMaterialColorOverride(ObjectId materialId, AcColor color)
        {
            var material = materialId.GetObject(OpenMode.ForRead) as MaterialDefinition;
            if (material == null)
                return;
            DisplayProperties props = material.DisplayPropertiesId.IsValid ? material.DisplayPropertiesId.GetObject(OpenMode.ForWrite) as DisplayProperties : null;
            if (props == null)
            {
                props = OverrideOf(materialId);
                material.UpgradeOpen();
                material.DisplayPropertiesId = props.ObjectId;
            }
            foreach (DisplayComponentEntity c in EntityComponents(props))
                c.Color = color;
        }

        /// Hides the sill of the window in plan.
        public static void TurnOffDispPropsOverrideWindowSillPlan(ObjectId windowId)
        {
            DisplayProperties props = OverrideOf(windowId);
            props.Components.RemoveAll(c => c.Name == "Sill");
            props.Components.Add(new DisplayComponentVisibility { Name = "Sill", Visible = false });
        }
    }

    /// The names of the display components of slabs.
    public static class CmSlabHelper
    {
        public static string FasciaDispCompName() { return "Fascia"; }
        public static string SoffitDispCompName() { return "Soffit"; }

        /// The name of the slab style's component at the index; "Boundary n" without a style or name.
        public static string BoundaryDispCompNameAt(ObjectId styleId, int index)
        {
            var style = styleId.IsValid ? styleId.GetObject(OpenMode.ForRead) as SlabStyle : null;
            if (style != null && index >= 0 && index < style.Components.Count && !string.IsNullOrEmpty(style.Components[index].Name))
                return style.Components[index].Name;
            return "Boundary " + (index + 1);
        }
    }

    /// The labels of the lines of column grids: numbers along one axis, letters along the other.
    public static class CmColumnGridHelper
    {
        /// The label of the grid line that starts or ends at the node: U lines by number, V lines by letter.
        public static string GetGridNodeLabel(ObjectId gridId, int nodeId, enumAxisType axis)
        {
            var grid = gridId.GetObject(OpenMode.ForRead) as ColumnGrid;
            LayoutGrid2dNode node = grid == null || grid.BaseGrid == null ? null : grid.BaseGrid.GetLayoutGrid2dNode(nodeId);
            if (node == null)
                return string.Empty;
            if (axis == enumAxisType.U)
            {
                int i = grid.BaseGrid.VParameters.Cast<double>().ToList().FindIndex(v => Math.Abs(v - node.VPosition) < 1e-9);
                return i < 0 ? string.Empty : (i + 1).ToString();
            }
            int j = grid.BaseGrid.UParameters.Cast<double>().ToList().FindIndex(u => Math.Abs(u - node.UPosition) < 1e-9);
            return j < 0 ? string.Empty : Letters(j);
        }

        /// The label of the custom grid line at whose end the node is: its number.
        public static string GetGridNodeLabel(ObjectId gridId, int nodeId)
        {
            var grid = gridId.GetObject(OpenMode.ForRead) as ColumnGrid;
            GridCustomNode node = grid == null ? null : grid.CustomGrid.Nodes.FirstOrDefault(n => n.NodeId == nodeId);
            if (node == null)
                return string.Empty;
            int i = grid.CustomGrid.Segments.FindIndex(s => s.Id == node.SegmentId);
            return i < 0 ? string.Empty : (i + 1).ToString();
        }

        private static string Letters(int index)
        {
            string s = string.Empty;
            for (index++; index > 0; index = (index - 1) / 26)
                s = (char)('A' + (index - 1) % 26) + s;
            return s;
        }
    }
}
