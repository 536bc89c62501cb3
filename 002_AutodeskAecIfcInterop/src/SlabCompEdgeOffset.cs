/*
 * Holds one slab component's index, edge offset and width as plain mutable values, with no checks
 * on range or sign.
 */
using System;

namespace Autodesk.Aec.Ifc.Interop
{
    class SlabCompEdgeOffset
    {
        int m_Index;
        double m_width;
        double m_EdgeOffset;
        /// <summary>
        /// The order of the arguments is index, edge offset, then width, so callers must not swap
        /// the two doubles.
        /// </summary>
        public SlabCompEdgeOffset(int index, double edgeOffset, double width)
        {
            Width = width;
            Index = index;
            EdgeOffset = edgeOffset;
        }
        public int Index
        {
            get { return m_Index; }
            set { m_Index = value; }
        }
        public double EdgeOffset
        {
            get { return m_EdgeOffset; }
            set { m_EdgeOffset = value; }
        }

        public double Width
        {
            get { return m_width; }
            set { m_width = value; }
        }
    }
}
