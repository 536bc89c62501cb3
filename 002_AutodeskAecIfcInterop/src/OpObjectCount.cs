using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using Autodesk.Aec.Ifc.Interop.Utils;
using Autodesk.Aec.Ifc.Interop.res;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Aec.Ifc.Common;

namespace Autodesk.Aec.Ifc.Interop
{
	/// <summary>
	/// Class stores total count in a dictionary
	/// For failed objects, it stores the object count if writing object fail or does not have a 3D geometry
	/// </summary>
	class OpObjectCount : ICleanable, IInitializable, IRegistable
	{
		private IDictionary<string, int> m_TotalObjectCountDict;
		private IDictionary<string, int> m_FailObjectCountDict;
		private IDictionary<string, int> m_FailObjectNo3DGeoDict;

		public OpObjectCount()
		{
			m_TotalObjectCountDict = new SortedDictionary<string, int>();
			m_FailObjectCountDict = new SortedDictionary<string, int>();
			m_FailObjectNo3DGeoDict = new SortedDictionary<string, int>();
			RegisterMe();
		}

		#region Private Method
		/// <summary>
		/// Adds counter to dictionary.
		/// </summary>
		private void AddCounterToDictionary(ref IDictionary<string, int> dic, string sObjType, bool bAdd)
		{
			string lookupStr = sObjType;
			if (!dic.ContainsKey(lookupStr))
			{
				dic.Add(lookupStr, 0);
			}
			dic[lookupStr] = dic[lookupStr] + (bAdd ?  1 : -1);
		}
		/// <summary>
		/// Clears this instance.
		/// </summary>
		private void Clear()
		{
			m_TotalObjectCountDict.Clear();
			m_FailObjectCountDict.Clear();
			m_FailObjectNo3DGeoDict.Clear();
		}
		/// <summary>
		/// Adds the char to max length.
		/// </summary>
		private String AddCharToMaxLength(string sName, char charAdd, int nMaxNameLength)
		{
			if (string.IsNullOrEmpty(sName))
				return sName;
			if (sName.Length >= nMaxNameLength)
				return sName;
			int nLoop = nMaxNameLength - sName.Length;
			String sNewName = sName;
			for (int i = 0; i < nLoop; i++)
			{
				sNewName = sNewName + charAdd;
			}
			return sNewName;
		}
		/// <summary>
		/// Gets the longest key length.
		/// </summary>
		/// <returns></returns>
		private int GetLongestKeyLength(IDictionary<string, int> dic)
		{
			int nLongestLength = 0;
			foreach (KeyValuePair<string, int> kvp in m_TotalObjectCountDict)
			{
				if (kvp.Key.Length > nLongestLength)
				{
					nLongestLength = kvp.Key.Length;
				}
			}
			return nLongestLength;
		}
		#endregion

		#region Public Method

		static OpObjectCount m_instance = new OpObjectCount();
		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <returns></returns>
		public static OpObjectCount GetInstance()
		{
			return m_instance;
		}

		/// <summary>
		/// Adds the object as not failed.
		/// </summary>
		public void AddObject(String sObjType)
		{
			AddObject(sObjType, false);
		}
		/// <summary>
		/// Adds the object.
		/// </summary>
		/// <param name="sObjType">Type of the object.</param>
		public void AddObject(String sObjType, Boolean isFail)
		{
			if (!isFail)
			{
				AddCounterToDictionary(ref m_TotalObjectCountDict, sObjType, true);
			}
			else
			{
				AddCounterToDictionary(ref m_FailObjectCountDict, sObjType, true);
			}
		}

		/// <summary>
		/// Adds the object as not failed.
		/// </summary>
		public void AddObject(ObjectId objectId)
		{
			AddObject(objectId, false);
		}
		/// <summary>
		/// Adds the object.
		/// </summary>
		/// <param name="objectId">The object id.</param>
		public void AddObject(ObjectId objectId, Boolean isFail)
		{
			// The sanity check must be done first
			if (!OpUtils.IsValidObjectId(objectId))
				return;	//return quietly when input is bogus            
			try
			{
				Database database = HostApplicationServices.WorkingDatabase;
				TransactionManager tm = database.TransactionManager;
				string sObjName = string.Empty;
				string sObjName2 = string.Empty;
				using (Transaction myT = tm.StartTransaction())
				{
					DBObject acObj = tm.GetObject(objectId, OpenMode.ForRead);
					sObjName = acObj.GetRXClass().Name;
					if (acObj is Aec.DatabaseServices.Entity)
					{
						Aec.DatabaseServices.Entity entity = acObj as Aec.DatabaseServices.Entity;
						enumIfcObjectClassification classificationType = OpIfcObjectClassification.GetClassificationType(objectId);
						if (enumIfcObjectClassification.kUnspecified != classificationType)
						{
							sObjName = OpIfcObjectClassification.ClassificationNames[classificationType];
							sObjName2 = string.Format("{0}**", acObj.GetRXClass().Name);
						}
					}
					myT.Commit();
				}
				if (!string.IsNullOrEmpty(sObjName))
				{
					AddObject(sObjName, isFail);
				}
				if (!string.IsNullOrEmpty(sObjName2))
				{
					AddObject(sObjName2, isFail);
				}
			}
			catch (Autodesk.AutoCAD.Runtime.Exception ex)
			{
				Trace.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// Gets the object count report.
		/// </summary>
		/// <returns></returns>
		public String[] GetObjectCountReport()
		{
			List<string> reportList = new List<String>();
			String newLine = System.Environment.NewLine;

			foreach (KeyValuePair<string, int> kvp in m_TotalObjectCountDict)
			{	
				StringBuilder sbLine = new StringBuilder();
				sbLine.Append(kvp.Key + " :");
				sbLine.AppendFormat("\tTotal: ({0})", kvp.Value);
				if (m_FailObjectCountDict.ContainsKey(kvp.Key))
				{
					sbLine.AppendFormat("\tFail: ({0})", m_FailObjectCountDict[kvp.Key]);
				}
                reportList.Add(sbLine.ToString());
				sbLine = null;
			}            
			String[] sArrayList = new string[reportList.Count];
			for(int i = 0; i < reportList.Count; i++)
				sArrayList[i] = reportList[i];
           
			return sArrayList;
		}

		/// <summary>
		/// Logs the object count.
		/// </summary>
		public void LogObjectCount()
		{
			if (m_TotalObjectCountDict.Count < 1)
				return;
			StringBuilder sb = new StringBuilder();
			String newLine = System.Environment.NewLine;
			sb.AppendLine();
			sb.AppendFormat("\t{0}{1}", Autodesk.Aec.Ifc.Interop.res.AecIfcApp.LINE_SEPARATOR, System.Environment.NewLine);
			sb.AppendFormat("\t{0}{1}", Autodesk.Aec.Ifc.Interop.res.AecIfcApp.Object_count, System.Environment.NewLine);
			sb.AppendFormat("\t{0}{1}", Autodesk.Aec.Ifc.Interop.res.AecIfcApp.LINE_SEPARATOR, System.Environment.NewLine);
			int nLongest = GetLongestKeyLength(m_TotalObjectCountDict);
			foreach (KeyValuePair<string, int> kvp in m_TotalObjectCountDict)
			{
	
				String nameToAdd = AddCharToMaxLength(kvp.Key, ' ', nLongest);
				sb.Append("\t- " + nameToAdd + " :");
				sb.AppendFormat("\t{0}  ({1})", Autodesk.Aec.Ifc.Interop.res.AecIfcApp.Total, kvp.Value);
				if (m_FailObjectCountDict.ContainsKey(kvp.Key))
				{
					int nFailCount = m_FailObjectCountDict[kvp.Key];
					
					if (m_FailObjectNo3DGeoDict.ContainsKey(kvp.Key))
					{
						//at least one of the failed objects is representing a missing geometry
						// show two numbers after the fail
						int nSkip = m_FailObjectNo3DGeoDict[kvp.Key];
						if (nFailCount > nSkip)
						{
							sb.AppendFormat("\t{0}  ({1})", Autodesk.Aec.Ifc.Interop.res.AecIfcApp.Fail, (nFailCount - nSkip));
						}
						sb.AppendFormat("\t{0}  ({1})", Autodesk.Aec.Ifc.Interop.res.AecIfcApp.Skipped, nSkip);
						
					}
					else
					{
						sb.AppendFormat("\t{0}  ({1})", Autodesk.Aec.Ifc.Interop.res.AecIfcApp.Fail, nFailCount);
					}
				}
				sb.AppendLine();
			}
			if (m_FailObjectNo3DGeoDict.Count > 0)
			{
				sb.AppendFormat ("\t  {0}{1}", Autodesk.Aec.Ifc.Interop.res.AecIfcApp.Skipped_Explanation, System.Environment.NewLine);
			}
			sb.AppendFormat("\t  {0}", Autodesk.Aec.Ifc.Interop.res.AecIfcApp.Object_classified_as); //New line already at the end of the line!
			AppLogger.Log(sb.ToString());
			sb = null;
		}
		/// <summary>
		/// Adds to obj failed no3 D geo list.
		/// </summary>
		/// <param name="objectId">The object id.</param>
		public void AddToObjFailedNo3DGeoList(ObjectId objectId)
		{
			// The sanity check must be done first
			if (!OpUtils.IsValidObjectId(objectId))
				return;	//return quietly when input is bogus 
			try
			{
				Database database = HostApplicationServices.WorkingDatabase;
				TransactionManager transactionManager = database.TransactionManager;
				string objectName = string.Empty;
				string sObjName2 = string.Empty;
				using (Transaction transaction = transactionManager.StartTransaction())
				{
					DBObject dbObject = transactionManager.GetObject(objectId, OpenMode.ForRead);
					objectName = dbObject.GetRXClass().Name;
					if (!m_FailObjectNo3DGeoDict.ContainsKey(objectName))
					{
						m_FailObjectNo3DGeoDict.Add(objectName, 0);
					}
					m_FailObjectNo3DGeoDict[objectName] = m_FailObjectNo3DGeoDict[objectName] + 1;
					transaction.Commit();
				}
			}
			catch (Autodesk.AutoCAD.Runtime.Exception ex)
			{
				Trace.WriteLine(ex.Message);
			}
		}

		#endregion //public method

		#region IInitializable Members
		/// <summary>
		/// Initializes this instance.
		/// </summary>
		public void Initialize()
		{
			Clear();
		}
		#endregion
		#region ICleanable Members
		/// <summary>
		/// Cleanups this instance.
		/// </summary>
		public void Cleanup()
		{
			Clear();
		}
		#endregion

		#region IRegistable Members

		public void RegisterMe()
		{
			OpCleanupController.GetInstance().RegisterIntialize(this);
			OpCleanupController.GetInstance().RegisterOverall(this);
		}

		#endregion
	}
}
