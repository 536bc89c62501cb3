using System;

namespace Autodesk.Aec.Ifc.Interop.Controls
{
    /// <summary>
    /// Data of ListViewExt.ItemsChanged: the number of items the list holds now.
    /// </summary>
    public class ItemsChangedEventArgs : EventArgs
    {
        private int m_numItems;

        public ItemsChangedEventArgs(int numItems)
        {
            m_numItems = numItems;
        }

        public int NumItems
        {
            get { return m_numItems; }
        }
    }
}
