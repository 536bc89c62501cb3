using System.Collections.Generic;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Drops down the actors (persons, organizations, persons and organizations) for a project actor.
    /// </summary>
    public class ActorEditor : IfcResourceEditor
    {
        protected override IEnumerable<object> GetChoices(object currentValue)
        {
            foreach (IfcPerson person in Resources.PersonRes.Persons)
                yield return person;
            foreach (IfcOrganization org in Resources.OrganizationRes.Organizations)
                yield return org;
            foreach (IfcPersonAndOrganization personAndOrg in Resources.PersonAndOrganizationRes.PersonAndOrganizations)
                yield return personAndOrg;
        }
    }
}
