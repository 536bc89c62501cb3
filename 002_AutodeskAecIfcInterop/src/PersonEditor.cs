using System.Collections.Generic;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Drops down the persons for the Person of a person and organization.
    /// </summary>
    public class PersonEditor : IfcResourceEditor
    {
        protected override IEnumerable<object> GetChoices(object currentValue)
        {
            foreach (IfcPerson person in Resources.PersonRes.Persons)
                yield return person;
        }
    }
}
