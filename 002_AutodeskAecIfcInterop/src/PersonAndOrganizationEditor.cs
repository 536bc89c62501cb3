using System.Collections.Generic;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Drops down the persons and organizations for the owning user of the owner history.
    /// </summary>
    public class PersonAndOrganizationEditor : IfcResourceEditor
    {
        protected override IEnumerable<object> GetChoices(object currentValue)
        {
            foreach (IfcPersonAndOrganization personAndOrg in Resources.PersonAndOrganizationRes.PersonAndOrganizations)
                yield return personAndOrg;
        }
    }
}
