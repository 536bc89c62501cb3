using System.Collections.Generic;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Drops down the postal addresses for the address of the project (IfcAddress).
    /// </summary>
    public class PostalAddressEditor : IfcResourceEditor
    {
        protected override IEnumerable<object> GetChoices(object currentValue)
        {
            foreach (IfcAddressBase address in Resources.AddressRes.Addresses)
            {
                if (address is IfcPostalAddress)
                    yield return address;
            }
        }
    }
}
