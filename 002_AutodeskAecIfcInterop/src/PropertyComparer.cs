using System;
using System.Collections.Generic;
using System.Reflection;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Compares objects by the value of one of their properties, given by name (e.g. to sort components by "EdgeOffset")
    /// </summary>
    public class PropertyComparer<T> : IComparer<T>
    {
        private PropertyInfo m_property;

        public PropertyComparer(string propertyName)
        {
            m_property = typeof(T).GetProperty(propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (m_property == null)
            {
                throw new ArgumentException(string.Format("{0} has no property {1}", typeof(T).Name, propertyName));
            }
        }

        public int Compare(T x, T y)
        {
            object xValue = x == null ? null : m_property.GetValue(x, null);
            object yValue = y == null ? null : m_property.GetValue(y, null);
            return Comparer<object>.Default.Compare(xValue, yValue);
        }
    }
}
