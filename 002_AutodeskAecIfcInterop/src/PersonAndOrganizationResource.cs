/*
 * Lists the person-and-organization resources and returns the inherited item list itself rather
 * than a copy.
 */
using System.Collections.Generic;

namespace Autodesk.Aec.Ifc.Interop
{
    public class PersonAndOrganizationResource : IfcResourceList<IfcPersonAndOrganization>
    {
        public IList<IfcPersonAndOrganization> PersonAndOrganizations
        {
            get { return m_items; }
        }
    }
}
