#region Namespaces Configuration
#endregion

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// entity OpGeneralStyleInfo
    /// </summary>
    public class OpGeneralStyleInfo
    {
        #region ctor
        /// <summary>
        /// The constructor with name, description and keynote
        /// </summary>
        /// <param name="name">name</param>
        /// <param name="description">description</param>
        /// <param name="keynote">keynote</param>
        public OpGeneralStyleInfo(string name, string description, string keynote)
        {
            this.m_name = name;
            this.m_description = description;
            this.m_keyNote = keynote;
        }
        /// <summary>
        /// The constructor with name, description, keynote, and a boolean value stands for whether to use it as boundary for revit automatic space creation.
        /// </summary>
        /// <param name="name">name</param>
        /// <param name="description">description</param>
        /// <param name="keynote">keynote</param>
        /// <param name="isBoundaryForAutomaticSpaces">whether to use it as boundary for revit automatic space creation, default true.</param>
        public OpGeneralStyleInfo(string name, string description, string keynote, bool isBoundaryForAutomaticSpaces)
        {
            this.m_name = name;
            this.m_description = description;
            this.m_keyNote = keynote;
            this.m_isBoundaryForAutomaticSpaces = isBoundaryForAutomaticSpaces;
        }
        #endregion
        #region public Property
        /// <summary>
        /// the getter for name property
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }
        /// <summary>
        /// the getter for description property
        /// </summary>
        public string Description
        {
            get { return m_description; }
        }
        /// <summary>
        /// the getter for keynote property
        /// </summary>
        public string Keynote
        {
            get { return m_keyNote; }
        }
        /// <summary>
        /// the getter for whether to use it as boundary for revit automatic space creation, default true.
        /// </summary>
        public bool IsBoundaryForAutomaticSpaces
        {
            get { return m_isBoundaryForAutomaticSpaces; }
        }
        #endregion

        #region Private Properties
        //the name string
        private string m_name = string.Empty;
        //the description string
        private string m_description = string.Empty;
        //the keynote string
        private string m_keyNote = string.Empty;
        //default true.
        private bool m_isBoundaryForAutomaticSpaces = true;
        #endregion
    }
}
