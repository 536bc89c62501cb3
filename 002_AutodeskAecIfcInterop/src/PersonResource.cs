/*
 * Lists the person resources and returns the inherited item list itself, not a copy.
 */
using System.Collections.Generic;

namespace Autodesk.Aec.Ifc.Interop
{
    public class PersonResource : IfcResourceList<IfcPerson>
    {
        public IList<IfcPerson> Persons
        {
            get { return m_items; }
        }
    }
}
