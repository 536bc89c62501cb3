using System;
using System.ComponentModel;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Base of the resources that the resource assignment dialog edits (addresses, persons,
    /// organizations, ...): a named, reference counted object kept in the drawing.
    /// </summary>
    public abstract class IfcResource : IDisposable, IValid
    {
        protected bool m_disposed = false;
        private string m_resName = string.Empty;
        private int m_refCount = 0;

        protected IfcResource()
        {
        }

        /// <summary>
        /// Name of the resource, unique among the resources of its kind.
        /// </summary>
        [Browsable(false)]
        public string ResName
        {
            get { return m_resName; }
            set { m_resName = value; }
        }

        /// <summary>
        /// Another resource or assignment refers to this one.
        /// </summary>
        public void AddRef()
        {
            m_refCount++;
        }

        /// <summary>
        /// A resource or assignment no longer refers to this one.
        /// </summary>
        public void DelRef()
        {
            if (m_refCount > 0)
                m_refCount--;
        }

        /// <summary>
        /// True while other resources refer to this one (it may not be deleted then).
        /// </summary>
        public bool IsReferred()
        {
            return m_refCount > 0;
        }

        /// <returns>A not-null ResErrInfo object if errors exist </returns>
        public abstract ResErrInfo Validate();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            m_disposed = true;
        }

        /// <summary>
        /// The resource shows by its name (property grid, drop-down lists).
        /// </summary>
        public override string ToString()
        {
            return m_resName;
        }
    }
}
