using System;
using System.Windows.Forms;

namespace Autodesk.Aec.Ifc.Interop.Controls
{
    /// <summary>
    /// Property grid of the resource assignment dialog: it opens the nested objects of the
    /// selected resource (role, ...) so that all of its values can be edited at once.
    /// </summary>
    public class PropertyGridExt : PropertyGrid
    {
        protected override void OnSelectedObjectsChanged(EventArgs e)
        {
            base.OnSelectedObjectsChanged(e);
            if (this.SelectedObject != null)
                ExpandAllGridItems();
        }

        /// <summary>
        /// Redraws the values and keeps the nested objects opened.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (this.SelectedObject != null)
                ExpandAllGridItems();
        }
    }
}
