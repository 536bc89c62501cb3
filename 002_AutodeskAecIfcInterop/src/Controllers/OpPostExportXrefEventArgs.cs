using System;

namespace Autodesk.Aec.Ifc.Interop.Controllers {
    /// <summary>
    /// The definition of PostExportXrefEventArgs class
    /// It's an event args class, which stores the xref dgw repository, the mapping index from the spatial
    /// structure to the xref frag lists, and the spatial container exported.
    /// </summary>
    public class PostExportXrefEventArgs : EventArgs {
        /// <summary>
        /// The store of the xref dwg repository
        /// </summary>
        public OpDwgRepository m_dwgRep;
        /// <summary>
        /// The store of the mapping index from the spatial structure to the xref frag lists
        /// </summary>
        public int m_index;
        /// <summary>
        /// The spatial container exported
        /// </summary>
        public OpSpatialContainerBase m_container;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dwgRep">The xref dgw repository</param>
        /// <param name="index">The mapping index from the spatial structure to the xref frag lists</param>
        /// <param name="container">The spatial container</param>
        public PostExportXrefEventArgs(OpDwgRepository dwgRep, int index, OpSpatialContainerBase container) {
            m_dwgRep = dwgRep;
            m_index = index;
            m_container = container;
        }
    }

    /// <summary>
    /// The difinition of PostExportEventArgs class
    /// It's an event args class, which stores the spatial container exported.
    /// </summary>
    public class PostExportEventArgs : EventArgs {
        /// <summary>
        /// The spatial container exported
        /// </summary>
        public OpSpatialContainerBase m_container;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="container">The spatial container.</param>
        public PostExportEventArgs(OpSpatialContainerBase container) {
            m_container=container;
        }
    }
}
