using System;
using System.Collections.Generic;
using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Drops down the IFC roles for a Role property; picking another role gives a new IfcRole
    /// that keeps the user defined role and description of the former one.
    /// </summary>
    public class RoleEditor : IfcResourceEditor
    {
        protected override IEnumerable<object> GetChoices(object currentValue)
        {
            IfcRole role = currentValue as IfcRole;
            List<enumIfcRole> roles = new List<enumIfcRole>();
            foreach (enumIfcRole value in Enum.GetValues(typeof(enumIfcRole)))
            {
                // a role spelled twice is listed once
                if (roles.Contains(value))
                    continue;
                roles.Add(value);
                yield return (role != null && role.Role == value) ? (object)role : value;
            }
        }

        protected override object ToValue(object pickedItem, object currentValue)
        {
            if (pickedItem is IfcRole)
                return pickedItem;
            IfcRole role = currentValue as IfcRole;
            return (role == null) ? new IfcRole((enumIfcRole)pickedItem, string.Empty, string.Empty) : new IfcRole((enumIfcRole)pickedItem, role.UserDefinedRole, role.Description);
        }
    }
}
