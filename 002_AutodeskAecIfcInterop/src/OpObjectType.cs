/*
 * Describes one supported RX class for display, with optional delegates that supply its icon and
 * display name. When a delegate is absent or yields nothing, the getters create an instance of the
 * class and use the Aec Geo object's own name or icon. Failing that, they fall back to the class
 * name or null. OpObjectTypeComparer sorts by an ordinal comparison of those display names.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Aec.DatabaseServices;

namespace Autodesk.Aec.Ifc.Interop
{
    public class OpObjectType
    {
        private RXClass m_RxClass = null;
        private MyGetIcon m_GetIcon = null;
        private MyGetDisplayName m_GetDisplayName = null;

        private OpObjectType()
        {}

        public OpObjectType(RXClass rxClass)
        {
            m_RxClass = rxClass;
        }

        public OpObjectType(RXClass rxClass, MyGetIcon getIcon)
        {
            m_RxClass = rxClass;
            m_GetIcon = getIcon;
        }

        public OpObjectType(RXClass rxClass, MyGetDisplayName getDisplayName)
        {
            m_RxClass = rxClass;
            m_GetDisplayName = getDisplayName;
        }

        public OpObjectType(RXClass rxClass, MyGetIcon getIcon, MyGetDisplayName getDisplayName)
        {
            m_RxClass = rxClass;
            m_GetIcon = getIcon;
            m_GetDisplayName = getDisplayName;
        }

        public RXClass RxClass
        {
            get
            {
                return m_RxClass;
            }
        }

        public string Name
        {
            get
            {
                return m_RxClass.Name;
            }
        }

        /// <summary>
        /// Preference order: the delegate result if non-empty, then Geo.DisplayName of a freshly
        /// created instance, then the RX class name. Each call without a delegate result creates a
        /// new object through RXClass.Create.
        /// </summary>
        public string DisplayName
        {
            get
            {
                string dispName = null;
                if (m_GetDisplayName != null)
                {
                    dispName = m_GetDisplayName(m_RxClass);
                }

                if (!string.IsNullOrEmpty(dispName))
                {
                    return dispName;
                }

                RXObject rxObj = m_RxClass.Create();
                Geo aecObj = rxObj as Geo;
                if (aecObj != null)
                {
                    return aecObj.DisplayName;
                }
                return m_RxClass.Name;
            }
        }

        /// <summary>
        /// Follows the same order as DisplayName, but the last fallback yields null rather than a
        /// name, so callers must handle a missing icon.
        /// </summary>
        public Icon Icon
        {
            get
            {
                Icon typeIcon = null;
                if (m_GetIcon != null)
                {
                    typeIcon = m_GetIcon(m_RxClass);
                }

                if (typeIcon != null)
                {
                    return typeIcon;
                }

                RXObject rxObj = m_RxClass.Create();
                Geo aecObj = rxObj as Geo;
                if (aecObj != null)
                {
                    return aecObj.TypeIcon;
                }
                return null;
            }
        }

        /// <summary>
        /// The ordinal comparison is case-sensitive and culture-independent; each comparison
        /// evaluates both DisplayName getters, which may create objects.
        /// </summary>
        public int CompareTo(OpObjectType type)
        {
            return string.Compare(DisplayName, type.DisplayName, StringComparison.Ordinal);
        }
    }

    public class OpObjectTypeComparer : IComparer<OpObjectType>
    {
        public int Compare(OpObjectType x, OpObjectType y)
        {
            return x.CompareTo(y);
        }
    }
}
