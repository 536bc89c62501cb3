/*
 * Exposes the inherited m_items list of addresses as Addresses, the list itself, not a copy.
 */
using System.Collections.Generic;

namespace Autodesk.Aec.Ifc.Interop
{
    public class AddressResource : IfcResourceList<IfcAddressBase>
    {
        public IList<IfcAddressBase> Addresses
        {
            get { return m_items; }
        }
    }
}
