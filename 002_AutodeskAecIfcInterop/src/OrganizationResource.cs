/*
 * Exposes the organization list held by its base as Organizations.
 */
using System.Collections.Generic;

namespace Autodesk.Aec.Ifc.Interop
{
    public class OrganizationResource : IfcResourceList<IfcOrganization>
    {
        public IList<IfcOrganization> Organizations
        {
            get { return m_items; }
        }
    }
}
