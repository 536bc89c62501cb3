namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// The error that the validation of a resource found: the resource, the main instruction
    /// and the detailed text of the warning shown to the user.
    /// </summary>
    public class ResErrInfo
    {
        private string m_resName;
        private string m_mainInfo;
        private string m_contextInfo;

        public ResErrInfo(string resName, string mainInfo) : this(resName, mainInfo, string.Empty)
        {
        }

        public ResErrInfo(string resName, string mainInfo, string contextInfo)
        {
            m_resName = resName;
            m_mainInfo = mainInfo;
            m_contextInfo = contextInfo;
        }

        public string ResName
        {
            get { return m_resName; }
        }

        public string MainInfo
        {
            get { return m_mainInfo; }
        }

        public string ContextInfo
        {
            get { return m_contextInfo; }
        }
    }
}
