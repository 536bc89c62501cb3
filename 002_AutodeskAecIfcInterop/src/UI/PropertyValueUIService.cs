using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;

namespace Autodesk.Aec.Ifc.Interop.UI
{
    /// <summary>
    /// The service through which a property grid asks for the icons (validation hints, ...)
    /// to show beside the values: each added handler gives its items for a property.
    /// </summary>
    public class PropertyValueUIService : IPropertyValueUIService
    {
        private PropertyValueUIHandler m_handlers;

        public event EventHandler PropertyUIValueItemsChanged;

        public void AddPropertyValueUIHandler(PropertyValueUIHandler newHandler)
        {
            m_handlers += newHandler;
        }

        public void RemovePropertyValueUIHandler(PropertyValueUIHandler newHandler)
        {
            m_handlers -= newHandler;
        }

        public PropertyValueUIItem[] GetPropertyUIValueItems(ITypeDescriptorContext context, PropertyDescriptor propDesc)
        {
            ArrayList items = new ArrayList();
            if (m_handlers != null)
                m_handlers(context, propDesc, items);
            return (PropertyValueUIItem[])items.ToArray(typeof(PropertyValueUIItem));
        }

        public void NotifyPropertyValueUIItemsChanged()
        {
            if (PropertyUIValueItemsChanged != null)
                PropertyUIValueItemsChanged(this, EventArgs.Empty);
        }
    }
}
