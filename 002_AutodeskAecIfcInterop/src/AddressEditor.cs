using System.Collections.Generic;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Drops down the postal and telecom addresses for the Address of a person or organization.
    /// </summary>
    public class AddressEditor : IfcResourceEditor
    {
        protected override IEnumerable<object> GetChoices(object currentValue)
        {
            foreach (IfcAddressBase address in Resources.AddressRes.Addresses)
                yield return address;
        }
    }
}
