using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.Utils;


namespace Autodesk.Aec.Ifc.Interop
{
	class OpObjectFilter
	{
		static OpObjectFilter m_Instance = new OpObjectFilter();
		IList<string> m_ObjectNameFilterList; // AutoCAD filterlist which is actual filter 
		IList<string> m_TemporaryObjectNameFilterList; // Temporary filter list
		IList<string> m_TemporaryObjectNameAllowList;
		IDictionary<string, Boolean> m_UserExportSelectionList; //User selection filterlist which is not actual filter, filtering need to be done in OpObjectFilter.cs
		IDictionary<string, string> m_mappingList; //Using this to identify esp. classification objects from MVB.
		IDictionary<System.Type, Boolean> m_UserImportSelectionList;

		private OpObjectFilter()
		{
			Initialize();
		}

		private void Initialize()
		{
			m_ObjectNameFilterList = new List<string>();
			m_TemporaryObjectNameFilterList = new List<string>();
			m_TemporaryObjectNameAllowList = new List<string>();
			m_ObjectNameFilterList.Add("AcDbText");
			m_ObjectNameFilterList.Add("AcDbMText");
			m_ObjectNameFilterList.Add("AcDbPolyline");
			m_ObjectNameFilterList.Add("AcDbHatch");
			m_ObjectNameFilterList.Add("AcDbCircle");
			m_ObjectNameFilterList.Add("AcDbArc");
			m_ObjectNameFilterList.Add("AcDbLine");
			m_ObjectNameFilterList.Add("AcDbLeader");
			m_ObjectNameFilterList.Add("AcDbEllipse");
			m_ObjectNameFilterList.Add("AcDbPoint");

			foreach (OpObjectFactoryBase objFactory in OpObjectFactoryManager.GetInstance().ObjectFactories)
			{
                foreach (string filterObjectType in objFactory.FilteredObjectTypes)
				{
                    if (!m_ObjectNameFilterList.Contains(filterObjectType))
                        m_ObjectNameFilterList.Add(filterObjectType);
				}
			}

			// User export selection list      
			m_UserExportSelectionList = new Dictionary<string, Boolean>();
            foreach (OpObjectFactoryBase objFactory in OpObjectFactoryManager.GetInstance().ObjectFactories)
            {                
				foreach (OpObjectType objType in objFactory.ObjectTypes)
                    m_UserExportSelectionList.Add(objType.Name, true);
            }

            //MVB workaround
			m_mappingList = new Dictionary<string, string>();
			m_mappingList.Add("IFCRAILING", RXObject.GetClass(typeof(Aec.Arch.DatabaseServices.Railing)).Name);
			m_mappingList.Add("IFCSTAIR", RXObject.GetClass(typeof(Aec.Arch.DatabaseServices.Stair)).Name);
			m_mappingList.Add("IFCROOF", RXObject.GetClass(typeof(Aec.Arch.DatabaseServices.Roof)).Name);

            // User import selection list
			m_UserImportSelectionList = new Dictionary<Type, Boolean>();

			using (FwObjectCategorizer fwCat = new FwObjectCategorizer())
			{
                foreach (Type objType in fwCat.SequenceIndex.Values)
                    m_UserImportSelectionList.Add(objType, true);
            }            
		}        

		public static OpObjectFilter GetInstance()
		{
			return m_Instance;
		}

		private bool ObjectNameMatches(string sObjectName, string sObjectNameCriteria)
		{
			String sTemp = sObjectNameCriteria;
			if (sTemp.EndsWith("*", StringComparison.Ordinal))
			{
				sTemp = sTemp.Remove(sTemp.Length - 1);
				if (sObjectName.StartsWith(sTemp, StringComparison.Ordinal))
				{
					return true;
				}
			}

			if (sTemp.Equals(sObjectName))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Determines whether the specified obj name is filtered.
		/// </summary>
		/// <param name="sObjectName">Name of the obj.</param>
		/// <returns>
		/// 	<c>true</c> if the specified obj name is filtered; otherwise, <c>false</c>.
		/// </returns>
		public bool IsFiltered(string sObjectName)
		{
			if (m_TemporaryObjectNameAllowList.Count > 0)
			{
				foreach (String sTempAllowName in m_TemporaryObjectNameAllowList)
				{
					if (ObjectNameMatches(sObjectName, sTempAllowName))
					{
						return false; //just exit, not filtered
					}
				}
				return true;
			}

			foreach (String sFilterName in m_ObjectNameFilterList)
			{
				if (ObjectNameMatches(sObjectName, sFilterName))
				{
					return true;
				}
			}

			foreach (String sTempFilterName in m_TemporaryObjectNameFilterList)
			{
				if (ObjectNameMatches(sObjectName, sTempFilterName))
				{
					return true;
				}
			}
			return false;

		}

		/// <summary>
		/// Used to screen the objects based on the users OpObjectFilter option.
		/// </summary>
		/// <param name="obj">DBObject for which to determine if it should be filtered out of the export to IFC process.
		///          Classified entities are checked by their classification, MultiView Blocks by the
		///          'IFCRAILING', 'IFCSTAIR', 'IFCROOF' parts of their definition name, other objects by their class name.
		/// </param>
		/// <returns>
		/// <c>true</c> if the user chose not to export the object; otherwise, <c>false</c>.
		/// </returns>
		public bool IsUserFiltered(DBObject obj)
		{
            if (obj is Aec.DatabaseServices.Entity)
            {
                if (HasClassification(obj))
                    return !UserExportClassification(obj);
            }

			if (obj is Aec.DatabaseServices.MultiViewBlockReference)
			{
				Aec.DatabaseServices.MultiViewBlockReference mvBR = obj as Aec.DatabaseServices.MultiViewBlockReference;
				Aec.DatabaseServices.MultiViewBlockDefinition mvbd = mvBR.BlockDefId.GetObject(OpenMode.ForRead) as Aec.DatabaseServices.MultiViewBlockDefinition;

                foreach (KeyValuePair<string, string> kvp in m_mappingList)
                {
                    if (mvbd.Name.Contains(kvp.Key) && m_UserExportSelectionList[kvp.Value] == false)
                        return true;
                    else if (mvbd.Name.Contains(kvp.Key) && m_UserExportSelectionList[kvp.Value] == true)
                        return false;
                }
			}

			if (m_UserExportSelectionList.ContainsKey(obj.GetRXClass().Name) && m_UserExportSelectionList[obj.GetRXClass().Name] == false)
				return true;

			return false;

		}

		/// <summary>
		/// Used to screen the adapter type objects based on the users OpImportObject option.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public bool IsUserFiltered(Type type)
		{
			if (m_UserImportSelectionList.ContainsKey(type) && m_UserImportSelectionList[type] == false)
				return true;
			return false;
		}

		public void ResetTemporaryFilterList()
		{
			m_TemporaryObjectNameFilterList.Clear();
		}

		public void AddToTemporaryFilterList(string objTypeName)
		{
			m_TemporaryObjectNameFilterList.Add(objTypeName);
		}

		public void ResetTemporaryAllowList()
		{
			m_TemporaryObjectNameAllowList.Clear();
		}
		public void AddToTemporaryAllowList(string objTypeName)
		{
			m_TemporaryObjectNameAllowList.Add(objTypeName);	
		}


		public bool ContainsCivilElementsToExport()
		{
			string[] keyArray = new string[m_UserExportSelectionList.Count];
			m_UserExportSelectionList.Keys.CopyTo(keyArray, 0);
			for (int i = 0; i < m_UserExportSelectionList.Count; i++)
			{
				Boolean bCieItem = ObjectNameMatches(keyArray[i], "AeccDb*");
				Boolean bTrue = m_UserExportSelectionList[keyArray[i]];
				if (bCieItem && bTrue)
				{
					return true;
				}
			}
			return false;
		}

		public bool ContainsNonCivilElementsToExport()
		{
			string[] keyArray = new string[m_UserExportSelectionList.Count];
			m_UserExportSelectionList.Keys.CopyTo(keyArray, 0);
			for (int i = 0; i < m_UserExportSelectionList.Count; i++)
			{
                // Openings are not counted, the name is too generic a term to make any assumptions
				if (!ObjectNameMatches(keyArray[i], "AecDbOpening")) 
				{
					Boolean bCieItem = !ObjectNameMatches(keyArray[i], "AeccDb*");
					Boolean bTrue = m_UserExportSelectionList[keyArray[i]];
					if (bCieItem && bTrue)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Updates the export selection option from the registry.
		/// </summary>
		public void UpdateExportSelectionOption()
		{
			string userExportSelection = OpAecIfcRegistry.GetInstance().IFC_ExportObjectOption;

			string[] selections = userExportSelection.Split('|');

			string[] keyArray = new string[m_UserExportSelectionList.Count];
            m_UserExportSelectionList.Keys.CopyTo(keyArray, 0);
            for (int i = 0; i < m_UserExportSelectionList.Count; i++)
            {
                m_UserExportSelectionList[keyArray[i]] = true;
            }

            foreach (String selection in selections)
			{
					m_UserExportSelectionList[selection] = false;
			}
		}

		public void UpDateImportSelectionOption()
		{
			string userImportSelection = OpAecIfcRegistry.GetInstance().IFC_ImportObjectOption;

			string[] selections = userImportSelection.Split('|');

			Type[] keyArray = new Type[m_UserImportSelectionList.Count];
			m_UserImportSelectionList.Keys.CopyTo(keyArray, 0);
			for (int i = 0; i < m_UserImportSelectionList.Count; i++)
			{
				m_UserImportSelectionList[keyArray[i]] = true;
			}

			foreach (String selection in selections)
			{
				for (int j = 0; j < m_UserImportSelectionList.Count; j++)
				{
					if (keyArray[j].Name.Equals(selection))
					{
						m_UserImportSelectionList[keyArray[j]] = false;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Determines whether to import the specified adapter type.
		/// </summary>
		/// <param name="type">Type of the adapter.</param>
		/// <returns>
		/// <c>true</c> if the specified adapter type is not chosen to be ommited;
		/// otherwise, <c>false</c>.
		/// </returns>
		public Boolean ImportObject(Type type)
		{
			if (!m_UserImportSelectionList.ContainsKey(type))
				return true;

			return m_UserImportSelectionList[type];
		}


		public String ExcludedObjectsExport()
		{
			String sExcluded = OpAecIfcRegistry.GetInstance().IFC_ExportObjectOption;
			sExcluded = sExcluded.Replace("|", ", ");
			return sExcluded.Trim();
		}


		/// <summary>
		/// Performs a check to determine if the object has an Analytical Type.
		/// </summary>
		/// <param name="obj">Autodesk.AutoCAD.DatabaseServices::DBObject This parameter object is checked to see if it has an analytical type; called from the IsUserFiltered(Autodesk.AutoCAD.DatabaseServices::DBObject obj) method.
		/// Remarks If the objects's Classification type == Autodesk::Aec::Ifc::Interop::enumIfcObjectClassification::kUnspecified it indicates that an Analytical Type is not found.</param>
		/// <returns>Bool value true if the object has an Analytical Type; otherwise false.</returns>
		private bool HasClassification(DBObject obj)
		{
			enumIfcObjectClassification objClassfification = OpIfcObjectClassification.GetClassificationType(obj.ObjectId);

			if (objClassfification == enumIfcObjectClassification.kUnspecified)
				return false;

			return true;
		}

		/// <summary>
		/// Performs a check to determine if the export option was chosen by the user
		/// </summary>
		/// <param name="obj">Autodesk.AutoCAD.DatabaseServices::DBObject This parameter object is checked to see if the Railing, Roof or Stair was chosen to export;  called from the IsUserFiltered(Autodesk.AutoCAD.DatabaseServices::DBObject obj) method.</param>
		/// <returns>
		/// false if the classification type is kIfcRailing, kIfcRoof, kIfcRamp or kIfcStair and the matching entry
		/// in the m_UserExportSelectionList dictionary is false; otherwise true.
		/// </returns>
		private bool UserExportClassification(DBObject obj)
		{
			enumIfcObjectClassification objClassfification = OpIfcObjectClassification.GetClassificationType(obj.ObjectId);

			if (objClassfification == enumIfcObjectClassification.kIfcRailing)
			{
				if (!m_UserExportSelectionList[RXObject.GetClass(typeof(Aec.Arch.DatabaseServices.Railing)).Name])
					return false;
			}

			else if (objClassfification == enumIfcObjectClassification.kIfcRoof)
			{
				if (!m_UserExportSelectionList[RXObject.GetClass(typeof(Aec.Arch.DatabaseServices.Roof)).Name])
					return false;
			}

			else if (objClassfification == enumIfcObjectClassification.kIfcRamp)
			{
				if (!m_UserExportSelectionList[RXObject.GetClass(typeof(Aec.Arch.DatabaseServices.Stair)).Name])
					return false;
			}

			else if (objClassfification == enumIfcObjectClassification.kIfcStair)
			{
				if (!m_UserExportSelectionList[RXObject.GetClass(typeof(Aec.Arch.DatabaseServices.Stair)).Name])
					return false;
			}

			return true;
		}
	}
}
