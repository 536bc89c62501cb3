using System.ComponentModel;
using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Base of the address resources: IfcPostalAddress and IfcTelecomAddress.
    /// </summary>
    public abstract class IfcAddressBase : IfcResource
    {
        private FwAddress m_fwObj;

        /// <summary>
        /// Hold the pointer that point to the corresponded framework object.
        /// </summary>
        [Browsable(false)]
        public FwAddress FwObj
        {
            get { return m_fwObj; }
            set { m_fwObj = value; }
        }

        /// <summary>
        /// Text naming the address in messages: its resource name.
        /// </summary>
        [Browsable(false)]
        public string Description
        {
            get { return ResName; }
        }

        /// <summary>
        /// Do the field mapping from UI object to framework object.
        /// </summary>
        public abstract void Export();

        /// <summary>
        /// Do the field mapping from framework object to UI object.
        /// </summary>
        public abstract void Import();

        protected override void Dispose(bool disposing)
        {
            if (m_disposed)
                return;
            if (disposing && m_fwObj != null)
            {
                m_fwObj.Dispose();
                m_fwObj = null;
            }
            base.Dispose(disposing);
        }
    }
}
