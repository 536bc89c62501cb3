using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.PropertyData;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.Arch;
using Autodesk.Aec.Geometry;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.Ifc.Common;

using System;

using IFC = Autodesk.Aec.Ifc;
using C = Autodesk.Aec.Ifc.Common;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// The class OpPropertySetProcessorUtils handles the retrieval of values for both Ansi_Boma and Ansi/Boma properties and quantities.
    /// AutoCAD property/quantity names cannot include the '/' character and are replaced by a named constant.
    /// The post-processing step is when a name is read from a property/quantity set in an AutoCAD file and any constants are replaced with the correct characters.
    /// The pre-processing step is when a name is read from an IFC file property and any occurrences of the '/' character are replaced with a constant in order to show that it can be found in an AutoCAD file.
    /// </summary>
    internal class OpPropertySetProcessorUtils
    {
        #region Constructors

        /// <summary>
        /// OpPropertySetProcessorUtils
        /// The one and only private constructor. This ensures that an instance of this class cannot be created directly.
        /// </summary>
        private OpPropertySetProcessorUtils()
        {

        }
        #endregion

        #region Static Methods

        /// <summary>
        /// PostProcess
        /// Replaces the AutoCAD spellings ANSI_BOMA or ANSI-BOMA in the name of the property with ANSI/BOMA.
        /// </summary>
        /// <param name="fwProp"></param>
        public static void PostProcess(ref Autodesk.Aec.Ifc.FrameWork.FwProperty fwProp)
        {
            fwProp.Name = PostProcessName(fwProp.Name);
        }

        /// <summary>
        /// PostProcess
        /// Replaces the AutoCAD spellings ANSI_BOMA or ANSI-BOMA in the name of the quantity with ANSI/BOMA.
        /// </summary>
        /// <param name="fwQty"></param>
        public static void PostProcess(ref Autodesk.Aec.Ifc.FrameWork.FwPhysicalQuantity fwQty)
        {
            fwQty.Name = PostProcessName(fwQty.Name);
        }

        /// <summary>
        /// PreProcess
        /// Replaces ANSI/BOMA in the name of the property with ANSI-BOMA, as the '/' character cannot be used in
        /// an AutoCAD property name.
        /// </summary>
        /// <param name="fwProp"></param>
        public static void PreProcess(ref Autodesk.Aec.Ifc.FrameWork.FwProperty fwProp)
        {
            fwProp.Name = PreProcessName(fwProp.Name);
        }

        /// <summary>
        /// PreProcess
        /// Replaces ANSI/BOMA in the name of the quantity with ANSI-BOMA, as the '/' character cannot be used in
        /// an AutoCAD property name.
        /// </summary>
        /// <param name="fwQty"></param>
        public static void PreProcess(ref Autodesk.Aec.Ifc.FrameWork.FwPhysicalQuantity fwQty)
        {
            fwQty.Name = PreProcessName(fwQty.Name);
        }
        #endregion

        #region Static Private Methods

        /// <summary>
        /// PostProcessName
        /// Used by the 2 public post-processing methods of this class to replace the AutoCAD spellings ANSI_BOMA or ANSI-BOMA
        /// in the string parameter with ANSI/BOMA.
        /// </summary>
        /// <param name="name"></param>
        /// <returns>The name with the replacement applied, otherwise the name unchanged. </returns>
        private static string PostProcessName(string name)
        {
            string postName = name;

            if (name.Contains(s_AnsiUnderscoreBoma)) //ANSI_BOMA
            {
                postName = name.Replace(s_AnsiUnderscoreBoma, OpPropertySetProcessorUtils.s_AnsiBackslashBoma);
            }
            else if (name.Contains(s_AnsiHyphenBoma))
            {
                postName = name.Replace(s_AnsiHyphenBoma, OpPropertySetProcessorUtils.s_AnsiBackslashBoma);
            }
            return postName;
        }

        /// <summary>
        /// PreProcessName
        /// Used by the 2 public pre-processing methods of this class to check for the '/' character in ANSI/BOMA, which is defined as
        /// illegal for AutoCAD property/quantity set names. If found, ANSI/BOMA is replaced by ANSI-BOMA.
        /// </summary>
        /// <param name="name"></param>
        /// <returns>The name with the replacement applied, otherwise the name unchanged. </returns>
        private static string PreProcessName(string name)
        {
            string preName = name;

            if (name.Contains(s_AnsiBackslashBoma))
            {
                preName = name.Replace(s_AnsiBackslashBoma, s_AnsiHyphenBoma);
            }
            return preName;
        }
        #endregion

        #region Private Members

        private static readonly string s_AnsiUnderscoreBoma = "ANSI_BOMA";
        private static readonly string s_AnsiHyphenBoma    = "ANSI-BOMA";
        private static readonly string s_AnsiBackslashBoma = "ANSI/BOMA";

        #endregion
    }
}
