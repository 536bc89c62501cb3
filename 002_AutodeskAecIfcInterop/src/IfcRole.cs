using System.ComponentModel;
using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// The role of a person, organization or project actor. The user defined role and its
    /// description are only writable for enumIfcRole.USERDEFINED (the dialog switches their ReadOnly).
    /// </summary>
    public class IfcRole
    {
        private enumIfcRole m_role = enumIfcRole.USERDEFINED;
        private string m_userDefinedRole = string.Empty;
        private string m_description = string.Empty;

        public IfcRole()
        {
        }

        public IfcRole(enumIfcRole role, string userDefinedRole, string description)
        {
            m_role = role;
            m_userDefinedRole = userDefinedRole ?? string.Empty;
            m_description = description ?? string.Empty;
        }

        /// <summary>
        /// Create the role of an imported framework role.
        /// </summary>
        public IfcRole(FwRole fwRole) : this(fwRole.Role, fwRole.UserdefinedRole, fwRole.RoleDescription)
        {
        }

        [LocalizedDisplayName("Role")]
        public enumIfcRole Role
        {
            get { return m_role; }
            set { m_role = value; }
        }

        [LocalizedDisplayName("UserDefinedRole")]
        [ReadOnly(true)]
        public string UserDefinedRole
        {
            get { return m_userDefinedRole; }
            set { m_userDefinedRole = value; }
        }

        [LocalizedDisplayName("Description")]
        [ReadOnly(true)]
        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        public override string ToString()
        {
            return (m_role == enumIfcRole.USERDEFINED && !string.IsNullOrEmpty(m_userDefinedRole)) ? m_userDefinedRole : m_role.ToString();
        }
    }
}
