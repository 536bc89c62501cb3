using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Autodesk.Aec.Ifc.Interop.Controls.Dialogs;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Property grid editor that drops down the resources the property may refer to;
    /// the first, empty entry clears the reference.
    /// </summary>
    public abstract class IfcResourceEditor : UITypeEditor
    {
        /// <summary>
        /// The values to choose from.
        /// </summary>
        protected abstract IEnumerable<object> GetChoices(object currentValue);

        /// <summary>
        /// The value that a picked entry gives to the property.
        /// </summary>
        protected virtual object ToValue(object pickedItem, object currentValue)
        {
            return pickedItem;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService editorService = (provider == null) ? null : provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (editorService == null)
                return value;

            using (PickListDropDown list = new PickListDropDown(editorService))
            {
                list.Items.Add(string.Empty);
                object current = string.Empty;
                foreach (object choice in GetChoices(value))
                {
                    list.Items.Add(choice);
                    if (choice.Equals(value))
                        current = choice;
                }
                list.ShowDropDown(current);
                if (!list.Picked)
                    return value;
                object picked = string.Empty.Equals(list.PickedItem) ? null : list.PickedItem;
                return (picked == null) ? null : ToValue(picked, value);
            }
        }

        protected static OpResourceManager Resources
        {
            get { return OpResourceManager.GetInstance(); }
        }
    }
}
