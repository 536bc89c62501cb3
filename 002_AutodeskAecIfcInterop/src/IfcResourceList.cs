using System.Collections.Generic;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// The resources of one kind that the drawing holds, found by their names.
    /// </summary>
    public class IfcResourceList<T> where T : IfcResource
    {
        protected IList<T> m_items = new List<T>();

        /// <summary>
        /// The resource of the given name, null if there is none.
        /// </summary>
        public T this[string resName]
        {
            get
            {
                foreach (T item in m_items)
                {
                    if (item.ResName == resName)
                        return item;
                }
                return null;
            }
        }
    }
}
