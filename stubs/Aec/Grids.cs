// Stand-in for AutoCAD Architecture's grid-based objects (Autodesk.Aec.Arch.DatabaseServices):
// curtain wall layouts and window assemblies with their nested-grid styles (divisions, infills,
// edges, cell assignments).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Aec.Arch.DatabaseServices
{
    #region Nested grids

    public enum GridAssemblyComponentType
    {
        Cell = 0,
        Frame = 1,
        Mullion = 2,
        Infill = 3,
        Tool = 4
    }

    public enum DivisionDirection
    {
        Horizontal = 0,
        Vertical = 1,
        West_East = 2,
        South_North = 3
    }

    public enum AxisReference
    {
        West_Begin = 0,
        West_End = 1,
        South_Begin = 2,
        South_End = 3
    }

    public enum YAlignment
    {
        Bottom = 0,
        Center = 1,
        Top = 2
    }

    // A part of a nested-grid style that has an id and a name.
    public abstract class NestedGridComponent : ImpObject
    {
        private static int s_nextId;

        public int Id { get; internal set; } = ++s_nextId;

        public string Name { get; set; }
    }

    // A division of a grid: the direction and where it divides.
    public abstract class NestedGridDivision : NestedGridComponent
    {
        public DivisionDirection DivisionDirection { get; set; }

        public double StartOffset { get; set; }

        public double EndOffset { get; set; }
    }

    // Divides the grid into a number of equal cells.
    public class NestedGridDivisionDivideBy : NestedGridDivision
    {
        public int DivideByCount { get; set; } = 1;
    }

    // One grid line of a manual division: measured from an axis end.
    public class NestedGridDivisionManualEdgeDefinition : ImpObject
    {
        public AxisReference AxisReference { get; set; }

        public double Offset { get; set; }
    }

    // Divides the grid at the given lines.
    public class NestedGridDivisionManual : NestedGridDivision
    {
        public List<NestedGridDivisionManualEdgeDefinition> ManualEdgeDefinitions { get; } = new List<NestedGridDivisionManualEdgeDefinition>();

        public void AddManualEdgeDefinition(NestedGridDivisionManualEdgeDefinition edge)
        {
            ManualEdgeDefinitions.Add(edge);
        }
    }

    public class NestedGridEdgeDefinition : NestedGridComponent
    {
        public double EdgeWidth { get; set; }

        public double EdgeDepth { get; set; }
    }

    public class NestedGridInfillDefinition : NestedGridComponent
    {
        public YAlignment YAlignment { get; set; }

        public double YOffset { get; set; }
    }

    // A list of nested-grid components, found by id.
    public class NestedGridComponentCollection<T> : List<T> where T : NestedGridComponent
    {
        public T GetId(int id)
        {
            return this.FirstOrDefault(c => c.Id == id);
        }

        public void ReplaceAt(int index, T component)
        {
            this[index] = component;
        }
    }

    // The divisions, infills and edges that a nested-grid style's definitions refer to.
    public class GridComponentSet
    {
        public NestedGridComponentCollection<NestedGridDivision> DivisionComponents { get; } = new NestedGridComponentCollection<NestedGridDivision>();

        public NestedGridComponentCollection<NestedGridInfillDefinition> InfillComponents { get; } = new NestedGridComponentCollection<NestedGridInfillDefinition>();

        public NestedGridComponentCollection<NestedGridEdgeDefinition> BoundaryEdgeComponents { get; } = new NestedGridComponentCollection<NestedGridEdgeDefinition>();

        public NestedGridComponentCollection<NestedGridEdgeDefinition> InteriorEdgeComponents { get; } = new NestedGridComponentCollection<NestedGridEdgeDefinition>();
    }

    // Which cells of a division (first, middle, last) an assignment applies to.
    public class IndexSpecifierLocation : ImpObject
    {
        public bool AppliesToStartIndex { get; set; }

        public bool AppliesToMiddleIndex { get; set; }

        public bool AppliesToEndIndex { get; set; }
    }

    // Fills the specified cells with a nested grid.
    public class NestedGridCellAssignment : ImpObject
    {
        public string Name { get; set; }

        public IndexSpecifierLocation CellSpecifier { get; set; }

        public NestedGridDefinition NestedGridDefinition { get; set; }
    }

    public class EdgeAssignment
    {
        public int EdgeDefinitionId { get; set; }
    }

    public class EdgeAssignmentCollection : List<EdgeAssignment>
    {
        public EdgeAssignment Default { get; } = new EdgeAssignment();
    }

    public abstract class GridAssemblyDefinition : ImpObject
    {
        public EdgeAssignmentCollection SpecificBoundaryEdgeAssignments { get; } = new EdgeAssignmentCollection();

        public EdgeAssignmentCollection SpecificInteriorEdgeAssignments { get; } = new EdgeAssignmentCollection();
    }

    // A grid: the division that divides it and the nested grids of its cells.
    public class NestedGridDefinition : GridAssemblyDefinition
    {
        public int GridDivisionId { get; set; }

        public List<NestedGridCellAssignment> SpecificCellAssignments { get; } = new List<NestedGridCellAssignment>();

        public NestedGridDefinition Clone()
        {
            var copy = new NestedGridDefinition { GridDivisionId = GridDivisionId };
            copy.SpecificCellAssignments.AddRange(SpecificCellAssignments);
            copy.SpecificBoundaryEdgeAssignments.Default.EdgeDefinitionId = SpecificBoundaryEdgeAssignments.Default.EdgeDefinitionId;
            copy.SpecificInteriorEdgeAssignments.Default.EdgeDefinitionId = SpecificInteriorEdgeAssignments.Default.EdgeDefinitionId;
            return copy;
        }
    }

    // A style built of a nested grid: its components and the materials of its parts.
    public abstract class GridAssemblyStyle : DictionaryRecord
    {
        // A style has its default horizontal and vertical divisions, infill, boundary and interior
        // edges; its grid is divided by the first division and assigns the edges.
        protected GridAssemblyStyle()
        {
            ComponentSet.DivisionComponents.Add(new NestedGridDivisionDivideBy { Name = "Primary Grid", DivisionDirection = DivisionDirection.Horizontal });
            ComponentSet.DivisionComponents.Add(new NestedGridDivisionDivideBy { Name = "Secondary Grid", DivisionDirection = DivisionDirection.Vertical });
            ComponentSet.InfillComponents.Add(new NestedGridInfillDefinition { Name = "Default Infill" });
            ((NestedGridDefinition)GridAssemblyDefinition).GridDivisionId = ComponentSet.DivisionComponents[0].Id;
            var boundaryEdge = new NestedGridEdgeDefinition { Name = "Default" };
            var interiorEdge = new NestedGridEdgeDefinition { Name = "Default" };
            ComponentSet.BoundaryEdgeComponents.Add(boundaryEdge);
            ComponentSet.InteriorEdgeComponents.Add(interiorEdge);
            GridAssemblyDefinition.SpecificBoundaryEdgeAssignments.Default.EdgeDefinitionId = boundaryEdge.Id;
            GridAssemblyDefinition.SpecificInteriorEdgeAssignments.Default.EdgeDefinitionId = interiorEdge.Id;
        }

        public GridComponentSet ComponentSet { get; } = new GridComponentSet();

        public GridAssemblyDefinition GridAssemblyDefinition { get; private set; } = new NestedGridDefinition();

        // The materials by part type: (component index, material) pairs.
        public Dictionary<GridAssemblyComponentType, List<Tuple<int, string, ObjectId>>> Materials { get; } = new Dictionary<GridAssemblyComponentType, List<Tuple<int, string, ObjectId>>>();

        public void GetMaterialIds(GridAssemblyComponentType type, ref IntegerCollection indices, ref ObjectIdCollection materialIds)
        {
            List<Tuple<int, string, ObjectId>> materials;
            if (!Materials.TryGetValue(type, out materials))
                return;
            foreach (var material in materials)
            {
                indices.Add(material.Item1);
                materialIds.Add(material.Item3);
            }
        }

        public void GetMaterialComponents(ref IntegerCollection componentIds, ref StringCollection names, ref ObjectIdCollection materialIds)
        {
            foreach (var material in Materials.Values.SelectMany(m => m))
            {
                componentIds.Add(material.Item1);
                names.Add(material.Item2);
                materialIds.Add(material.Item3);
            }
        }
    }

    public class CurtainWallLayoutStyle : GridAssemblyStyle
    {
    }

    public class WindowAssemblyStyle : GridAssemblyStyle
    {
    }

    // An object laid out on a nested grid along a base line, with objects anchored to its cells.
    public abstract class GridAssembly : Geo
    {
        public Point3d StartPoint { get; set; }

        public Point3d EndPoint { get; set; }

        public double Height { get; set; }

        // The length along the base line; setting it moves the end point.
        public double Length
        {
            get { return StartPoint.DistanceTo(EndPoint); }
            set
            {
                var direction = EndPoint - StartPoint;
                EndPoint = StartPoint + (direction.IsZeroLength() ? Vector3d.XAxis : direction.GetNormal()) * value;
            }
        }

        // The ids of the objects anchored to the assembly: the cell infills or the frames and mullions.
        public ObjectIdCollection AnchoredInfills { get; internal set; } = new ObjectIdCollection();

        public ObjectIdCollection AnchoredFramesAndMullions { get; internal set; } = new ObjectIdCollection();

        public ObjectIdCollection GetAnchoredObjectsFor(bool infills)
        {
            return infills ? AnchoredInfills : AnchoredFramesAndMullions;
        }

        /// <summary>
        /// The normal is ignored in this stub, which keeps only the two points; in AutoCAD
        /// Architecture the normal sets the orientation of the base curve.
        /// </summary>
        public void SetLinearBaseCurve(Point3d start, Point3d end, Vector3d normal)
        {
            StartPoint = start;
            EndPoint = end;
        }
    }

    public class CurtainWallLayout : GridAssembly
    {
    }

    // The outline of a window assembly's opening.
    public class OpenShape
    {
        public OpenShapeType ShapeType { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    public class WindowAssembly : GridAssembly
    {
        public OpenShape OpenShape { get; } = new OpenShape();

        // The wall the assembly is anchored to, kept in the drawing.
        public ObjectId AnchorWallId { get; set; }

        public void UpdateFromAnchor(AnchorEntityToWall anchor)
        {
            AnchorWallId = anchor.WallId;
        }
    }

    #endregion
}
