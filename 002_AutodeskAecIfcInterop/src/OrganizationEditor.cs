using System.Collections.Generic;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Drops down the organizations for the Organization of a person and organization.
    /// </summary>
    public class OrganizationEditor : IfcResourceEditor
    {
        protected override IEnumerable<object> GetChoices(object currentValue)
        {
            foreach (IfcOrganization org in Resources.OrganizationRes.Organizations)
                yield return org;
        }
    }
}
