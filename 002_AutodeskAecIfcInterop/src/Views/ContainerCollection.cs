/*
 * Keeps a list of container names that rejects duplicates, alongside an IncrementingString built
 * from a caller-supplied base. Items hands out the list itself, so entries added through it skip
 * AddContainer's duplicate check.
 */
using System.Collections.Generic;

using Autodesk.Aec.Ifc.Common;

namespace Autodesk.Aec.Ifc.Interop.Views
{
    // maps containers (ifc-xml-files) to anything (referenced object like BuildingStorey, Space, Zone, ...)
    class ContainerCollection
    {
        #region Member

        //saves the different containers
        private IList<string> m_Items;
        #endregion

        public ContainerCollection(string sBaseIncString)
        {
            m_Items = new List<string>();
            m_sInc = new IncrementingString(sBaseIncString, IncrementingString.enFormatStyle.Seperator, 1, uint.MaxValue);
        }

        public IList<string> Items
        {
            get
            {
                return m_Items;
            }
        }

        public IncrementingString IncrementString
        {
            get { return m_sInc; }
            set { m_sInc = value; }
        }
        public IncrementingString m_sInc;

        /// <summary>
        /// Scans every stored name before appending, so each add costs linear time. Adding "Level1"
        /// after "LEVEL1" returns false and leaves the list unchanged; a new name is appended and
        /// true returned.
        /// </summary>
        public bool AddContainer(string sContain)
        {
            // check if already exists
            bool bExists = false;
            foreach (string sItem in m_Items)
            {
                // With CurrentCultureIgnoreCase, whether two names count as equal can depend on
                // the thread's current culture.
                if (sItem.Equals(sContain, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    bExists = true;
                    break;
                }
            }

            // add if not exists already
            if (bExists)
                return false;

            m_Items.Add(sContain);
            return true;
        }
    }
}
