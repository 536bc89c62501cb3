/*
 * Stores an integer index with an edge offset and a width as plain mutable values, without
 * validating or computing anything.
 */
using Autodesk.AutoCAD.Geometry;
using System;

namespace Autodesk.Aec.Ifc.Interop
{
    class RoofSlabCompEdgeOffset
    {
        private int m_Index;
        private double m_width;
        private double m_EdgeOffset;
        /// <summary>
        /// Arguments arrive as index, edge offset, then width, so swapping the two doubles compiles
        /// silently; negative or zero values are kept as given.
        /// </summary>
        public RoofSlabCompEdgeOffset(int index, double edgeOffset, double width)
        {
            Width = width;
            Index = index;
            EdgeOffset = edgeOffset;
        }

        public int Index { get => m_Index; set => m_Index = value; }
        public double EdgeOffset { get => m_EdgeOffset; set => m_EdgeOffset = value; }
        public double Width { get => m_width; set => m_width = value; }
    }
}
