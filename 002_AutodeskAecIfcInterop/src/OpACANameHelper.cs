/*
 * Cleans a string for use as a name by choosing a string checker from the type passed in. A single
 * instance is created on first call to GetInstance and returned on every later call.
 */
using System;

using Autodesk.Aec.Ifc.Common;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.Ifc.Interop
{
    public class OpACANameHelper
    {
        private static OpACANameHelper m_instance = null;

        private OpACANameHelper()
        {}

        public static OpACANameHelper GetInstance()
        {
            if (m_instance == null)
                m_instance = new OpACANameHelper();

            return m_instance;
        }

        public String convertToACAvalidString(Type objType, String str)
        {
            // The first matching rule wins. A type whose name contains "Property" gets the
            // property checker even if it also derives from OpSpatialContainerBase. Types matching
            // none of the three rules fall through to the normal checker.
            if (objType.Name.Contains("Property"))
            {
                OpPropertyStringChecker propStrChecker = new OpPropertyStringChecker();
                return propStrChecker.CheckString(str);
            }
            if (objType.IsSubclassOf(typeof(OpSpatialContainerBase)))
            {
                OpDirectoryStringChecker dirStrChecker = new OpDirectoryStringChecker();
                return dirStrChecker.CheckString(str);
            }
            if (objType == typeof(Controllers.OpImportController))
            {
                OpFolderNameStringChecker folderStrChecker = new OpFolderNameStringChecker();
                return folderStrChecker.CheckString(str);
            }

            // default normal
            OpNormalStringChecker objNormalStrChecker = new OpNormalStringChecker();
            return objNormalStrChecker.CheckString(str);
        }
    }
}
