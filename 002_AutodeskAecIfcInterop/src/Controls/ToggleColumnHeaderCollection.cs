/*
 * Keeps the columns of a ListViewExt in order. After each insert or remove, every column gets its
 * position as Index and the list as Owner, and the list then recomputes its scrollbars. A removed
 * column loses its Owner first, so its later property changes no longer reach the list.
 */
using System.Collections.ObjectModel;

namespace Autodesk.Aec.Ifc.Interop.Controls
{
    /// <summary>
    /// The columns of a ListViewExt.
    /// </summary>
    public class ToggleColumnHeaderCollection : Collection<ToggleColumnHeader>
    {
        private ListViewExt m_owner;

        public ToggleColumnHeaderCollection(ListViewExt owner)
        {
            m_owner = owner;
        }

        public void AddRange(ToggleColumnHeader[] columns)
        {
            foreach (ToggleColumnHeader column in columns)
                Add(column);
        }

        protected override void InsertItem(int index, ToggleColumnHeader item)
        {
            base.InsertItem(index, item);
            Renumber();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Owner = null;
            base.RemoveItem(index);
            Renumber();
        }

        private void Renumber()
        {
            for (int i = 0; i < Count; i++)
            {
                this[i].Index = i;
                this[i].Owner = m_owner;
            }
            m_owner.AdjustScrollbars();
        }
    }
}
