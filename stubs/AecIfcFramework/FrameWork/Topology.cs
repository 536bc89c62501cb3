// Stand-in for the IFC framework's topology (Autodesk.Aec.Ifc.FrameWork): faces bounded by loops
// of points, and the connected face sets that make shells.
using System.Collections.Generic;

namespace Autodesk.Aec.Ifc.FrameWork
{
    /// A loop of points bounding a face, outer or inner.
    public class FwFaceBound : FwEntity
    {
        private readonly List<FwPoint> m_vertices = new List<FwPoint>();

        public bool OuterBound { get; set; } = true;

        public void AddVertex(FwPoint vertex) { m_vertices.Add(vertex); }
        public IList<FwPoint> GetVertices() { return m_vertices; }
    }

    public class FwFace : FwEntity
    {
        private readonly List<FwFaceBound> m_bounds = new List<FwFaceBound>();

        public void AddBound(FwFaceBound bound) { m_bounds.Add(bound); }
        public IList<FwFaceBound> GetBounds() { return m_bounds; }
    }

    /// A connected set of faces: a closed or open shell.
    public class FwFaceSet : FwEntity
    {
        private readonly List<FwFace> m_faces = new List<FwFace>();

        public enumFaceSetType FaceSetType { get; set; }

        public void AddFace(FwFace face) { m_faces.Add(face); }
        public int FaceCount() { return m_faces.Count; }
        public IList<FwFace> GetFaces() { return m_faces; }
    }
}
