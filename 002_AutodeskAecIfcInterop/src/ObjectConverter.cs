using System;
using System.ComponentModel;
using System.Globalization;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Shows an object of properties (the building property sets, the building information) expanded in
    /// a property grid, with an empty text on its own line
    /// </summary>
    public class ObjectConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return string.Empty;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
