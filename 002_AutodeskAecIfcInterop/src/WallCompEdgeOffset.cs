/*
 * Holds one wall component's index, edge offset and width as a mutable record, with plain get and
 * set properties.
 */
using System;

namespace Autodesk.Aec.Ifc.Interop
{
    internal class WallCompEdgeOffset
    {
        private int m_Index;
        private double m_EdgeOffset;
        private double m_CompWidth;

        /// <summary>
        /// The constructor assigns through the property setters and stores each value as given, so
        /// zero, negative or out-of-range numbers are accepted unchanged.
        /// </summary>
        public WallCompEdgeOffset(int index, double edgeOffset, double compWidth)
        {
            this.Index = index;
            this.EdgeOffset = edgeOffset;
            this.ComponentWidth = compWidth;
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

        public double ComponentWidth
        {
            get { return m_CompWidth; }
            set { m_CompWidth = value; }
        }
    }
}
