/*
 * Builds the list of file description strings for an export in a fixed order: view definitions,
 * exchange requirement, excluded object types and, if given, the user's description. The view list
 * always names three base views and adds quantity takeoff and space boundary add-ons from
 * OpConfiguration. Each group goes through OpUtils.SplitString with its own bracketed prefix, a
 * "]" suffix and a 256 limit. The user description is kept in a field between GetFileDescriptions
 * and the helper that reads it.
 */
namespace Autodesk.Aec.Ifc.Interop
{
    using Autodesk.Aec.Ifc.Interop.res;
    using System.Collections.Generic;
    class OpFileDescriptionHelper
    {
        /// <summary>
        /// Set at the start of each GetFileDescriptions call and read by GetUserDesriptions, so
        /// that helper only sees the current call's text.
        /// </summary>
        private string m_userDescription = string.Empty;
        /// <summary>
        /// Limit passed to OpUtils.SplitString for every group.
        /// </summary>
        private static readonly uint MAX_STRING = 256;
        private static readonly string SUFFIX = "]";
        #region Internal implementation

        public IList<string> GetFileDescriptions(string sUserDescription)
        {
             m_userDescription = sUserDescription;

             var list = new List<string>();

             list.AddRange(GetViewDefinitions());
             
             list.AddRange(GetExchangeRequirement());
             
             list.AddRange(GetExludedObjectsExport());

             list.AddRange(GetUserDesriptions());
             return list;
        }

        private IList<string> GetViewDefinitions()
		{
			var sSpaceBoundaryView = string.Empty;
			// Only levels 1 and 2 add a space boundary view; any other level adds none.
			if(OpConfiguration.SpaceBoundaryLevel == 1)
			{
				sSpaceBoundaryView = AecIfcDNTResource.IFC_SPACE_BOUNDARY_1ST_ADDON_VIEW;
			}
            else if(OpConfiguration.SpaceBoundaryLevel == 2)
			{
				sSpaceBoundaryView = AecIfcDNTResource.IFC_SPACE_BOUNDARY_2ND_ADDON_VIEW;
			}

			var sQuantityTakeoffView = string.Empty;
			if(OpConfiguration.Quantity)
			{
				sQuantityTakeoffView = AecIfcDNTResource.IFC_QUANTITY_TAKEOFF_ADDON_VIEW;
			}

			var sViewDefinition = AecIfcDNTResource.IFC_COORDINATION_VIEW + ", " 
                + AecIfcDNTResource.IFC_FM_HANDOVER_VIEW + ", " 
                + AecIfcDNTResource.IFC_ConceptDesignBIM_2010;

			if(sQuantityTakeoffView != string.Empty)
			{
				sViewDefinition += ", ";
				sViewDefinition += sQuantityTakeoffView;
			}
			
			if(sSpaceBoundaryView != string.Empty)
			{
				sViewDefinition += ", ";
				sViewDefinition += sSpaceBoundaryView;
			}

			string prefix = string.Format("{0} [", AecIfcDNTResource.VIEW_DEFINITION);
			
			return OpUtils.SplitString(sViewDefinition, MAX_STRING, prefix, SUFFIX);
		}

		private IList<string> GetExludedObjectsExport()
		{
			string sExcludeObjects = OpObjectFilter.GetInstance().ExcludedObjectsExport();
			if (!string.IsNullOrEmpty(sExcludeObjects))
			{
				// Removes database class prefixes, e.g. "AecDbWall" becomes "Wall".
				sExcludeObjects = sExcludeObjects.Replace("AcDb", string.Empty);
				sExcludeObjects = sExcludeObjects.Replace("AecDb", string.Empty);
				sExcludeObjects = sExcludeObjects.Replace("AecsDb", string.Empty);	
			}

			string prefix = string.Format("{0} [{1}: ", AecIfcDNTResource.OPTION,  AecIfcDNTResource.EXCLUDED_OBJECTS);
			return OpUtils.SplitString(sExcludeObjects, MAX_STRING, prefix, SUFFIX);
		}

		private IList<string> GetUserDesriptions()
		{
			// An empty user description contributes no entries, unlike the other groups, which
			// always call SplitString.
			if (string.IsNullOrEmpty(m_userDescription))
			{
                return new List<string>();
			}
			string sPrefix = string.Format("{0} [", AecIfcDNTResource.USER_DESCRIPTION);
			return OpUtils.SplitString(m_userDescription, MAX_STRING, sPrefix, SUFFIX);
		}

        private IList<string> GetExchangeRequirement()
        {
            string prefix = "ExchangeRequirement[";
            return OpUtils.SplitString(OpConfiguration.ExchangeRequirement, MAX_STRING, prefix, SUFFIX);
         }
        #endregion
    }
}
