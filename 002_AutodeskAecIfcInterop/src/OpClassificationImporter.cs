/*
 * Imports the classification references of one imported object into the drawing database. Import
 * returns at once if the controller is stopped. Otherwise it tries AtfImport, which reads the
 * cache node's special attributes, and only when that returns false walks the ClassificationRefs
 * of the framework object. Both paths do the same three steps: GetAecClassificationDef finds or
 * creates a definition for the classification system, AddClassification finds or adds a node for
 * the item's identification, and SetClassification attaches that node to the object. Each step
 * opens and commits its own transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;


using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Colors;

using Autodesk.Aec.Geometry;
using Autodesk.Aec.ApplicationServices;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Interop.Controllers;

using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;
using Entity = Autodesk.Aec.DatabaseServices.Entity;

namespace Autodesk.Aec.Ifc.Interop
{
	internal class OpClassificationImporter
	{
		/// <summary>
		/// Stands in for a missing system name, so every unnamed classification system shares one
		/// definition.
		/// </summary>
		static readonly string s_strUnDefined = "UndefinedClassification";
		ObjectId m_objId = ObjectId.Null;
		FwObjectBase m_fwObject = null;
		Database m_db = HostApplicationServices.WorkingDatabase;
		readonly AecIfcCacheNode m_atfCacheNode;

		public OpClassificationImporter(ObjectId objId, FwObjectBase fwObject, AecIfcCacheNode atfCacheNode)
		{
			m_objId = objId;
			m_fwObject = fwObject;
			m_atfCacheNode = atfCacheNode;
			m_db = HostApplicationServices.WorkingDatabase;
		}
		/// <summary>
		/// Returns true as soon as at least one classification-reference attribute exists, even if
		/// every entry is then skipped, and Import then never tries the ClassificationRefs path.
		/// </summary>
		public bool AtfImport()
		{
			if (m_atfCacheNode == null)
				return false;

			var attrs = m_atfCacheNode.GetSpecialAttributes(AEC_IFC_STR.SPECIAL_ATTR_CLASSIFICATION_REFERENCE);
			if (attrs == null || !attrs.Any())
				return false;

			foreach (AecIfcSpecialAttrDictionary attr in attrs)
			{
				var classData = attr.GetAttributeValueOrDefault<AecIfcSpecialAttrDictionary>("IfcClassification", null);
				if (classData == null)
					continue;

				string strName = attr.GetAttributeValueOrDefault<string>("name", string.Empty);
				string strLocation = attr.GetAttributeValueOrDefault<string>("Location", string.Empty);

				string strIdentification = attr.GetAttributeValueOrDefault<string>("ItemReference", string.Empty);
				// A present Identification wins over ItemReference. For example, if only
				// ItemReference "21-02" is present, the identification stays "21-02".
				strIdentification = attr.GetAttributeValueOrDefault<string>("Identification", strIdentification);

				string strClassName = classData.GetAttributeValueOrDefault<string>("name", string.Empty);
				string strEdition = classData.GetAttributeValueOrDefault<string>("Edition", string.Empty);
				string strSource = classData.GetAttributeValueOrDefault<string>("Source", string.Empty);

				// Entries whose definition cannot be obtained are skipped, and the remaining
				// entries are still processed.
				ObjectId idClassDef = GetAecClassificationDef(strClassName, strEdition, strSource, strLocation);
				if (idClassDef.IsNull)
					continue;

				ObjectId idClassification = AddClassification(idClassDef, strIdentification, strName);
				if (!idClassification.IsNull)
				{
					SetClassification(idClassification);
				}
			}


			return true;
		}

		public void Import()
		{
			// A stopped controller ends the call before anything is written.
			if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
			{
				AppLogger.LogDebug("Import/Export canceled");
				return;
			}

			if (AtfImport())
				return;
			
			try
			{
				IList<FwClassificationReference> list = m_fwObject.ClassificationRefs;
				foreach (FwClassificationReference fwRef in list)
				{
					FwClassificationReference clRef = fwRef;
					// Follows nested references down to the innermost one. Its Classification,
					// Location, Identification and Name are the ones used.
					while (clRef.ClassificationReference != null)
						clRef = clRef.ClassificationReference;

					if (clRef.Classification != null)
					{
						string sLoc = clRef.Location;
						FwClassification fwClassification = clRef.Classification;
						ObjectId idClassDef = GetAecClassificationDef(fwClassification.Name, fwClassification.Edition, fwClassification.Source, sLoc);

						string sClassificationName = clRef.Identification;
						string sClassificationDesc = clRef.Name;
						// Returns a null id when the definition id is invalid or the
						// identification is empty. SetClassification then does nothing.
						ObjectId idClassificaion = AddClassification(idClassDef, sClassificationName, sClassificationDesc);

						if (FwConfigurator.GetInstance().IsAecIfcTechPreviewImportOn())
							OpAtfUtils.LogQUALENIXFallback($"Classification processing ERROR. {sClassificationName}({sClassificationDesc})", m_fwObject);

						SetClassification(idClassificaion);
					}
				}
			}
			catch (Autodesk.AutoCAD.Runtime.Exception ee)
			{
				AppLogger.LogException(ee);
			}
			catch (System.Exception ee)
			{
				AppLogger.LogException(ee);
			}
		}
		/// <summary>
		/// Definitions are keyed only by the converted system name, so the edition, source and
		/// location are not part of the lookup.
		/// </summary>
		ObjectId GetAecClassificationDef(string strName, string strEdition, string strSource, string strLocation)
		{
			strName = (string.IsNullOrEmpty(strName)) ? s_strUnDefined : strName;
			strName = OpACANameHelper.GetInstance().convertToACAvalidString(GetType(), strName);
			ObjectId idClassDef = ObjectId.Null;
			TransactionManager tManager = m_db.TransactionManager;
			using (Transaction t = tManager.StartTransaction())
			{
				DictionaryClassificationDefinition dClassDef = new DictionaryClassificationDefinition(m_db);
				if (dClassDef.Has(strName, t))
				{
					idClassDef = dClassDef.GetAt(strName);
					DBObject obj = tManager.GetObject(idClassDef, OpenMode.ForWrite);
					if (obj is ClassificationDefinition)
					{
						ClassificationDefinition cDef = obj as ClassificationDefinition;
						// A definition that already exists is widened to also apply to this
						// object's class. For example, a definition created for walls gains the
						// door class when a door uses it.
						if (!cDef.AppliesTo(m_objId.ObjectClass.Name))
						{
							StringCollection c = cDef.AppliesToFilter;
							if (c == null)
								c = new StringCollection();
							c.Add(m_objId.ObjectClass.Name);
							cDef.AppliesToFilter = c;
						}
					}
				}
				else
				{
					ClassificationDefinition acClassDef = new ClassificationDefinition();
					acClassDef.SetToStandard(m_db);
					Database db = m_objId.Database;
					// The ObjectId is read after AddNewRecord has placed the definition in the
					// dictionary.
					dClassDef.AddNewRecord(strName, acClassDef);
					StringCollection c = new StringCollection();
					c.Add(m_objId.ObjectClass.Name); ;
					acClassDef.AppliesToFilter = c;
					idClassDef = acClassDef.ObjectId;
					tManager.AddNewlyCreatedDBObject(acClassDef, true);

					// The note is written only when the definition is created, so later imports
					// with another location or edition leave it unchanged.
					String sNote = "Location: " + strLocation + "\r\n";
					sNote += "Source: " + strSource + "\r\n";
					sNote += "Edition: " + strEdition + "\r\n";
					TextNote.SetStandardNote(acClassDef, sNote);
				}
				t.Commit();
			}
			return idClassDef;
		}
		ObjectId AddClassification(ObjectId idClassDef, string sClassificationName, string sClassificationDesc)
		{
			ObjectId idClassificaion = ObjectId.Null;
			if (!OpUtils.IsValidObjectId(idClassDef))
				return idClassificaion;

			if (string.IsNullOrEmpty(sClassificationName))
				return idClassificaion;

			sClassificationName = OpACANameHelper.GetInstance().convertToACAvalidString(GetType(), sClassificationName);

			TransactionManager tManager = m_db.TransactionManager;
			using (Transaction t = tManager.StartTransaction())
			{
				ClassificationDefinition classDef = tManager.GetObject(idClassDef, OpenMode.ForWrite) as ClassificationDefinition;
				// Reuses an existing node with the same converted name, otherwise adds one at the
				// tree root.
				idClassificaion = classDef.GetClassification(sClassificationName);
				if (!OpUtils.IsValidObjectId(idClassificaion))
				{
					idClassificaion = classDef.ClassificationTree.AddNode(sClassificationName);
				}
				Classification classData = tManager.GetObject(idClassificaion, OpenMode.ForWrite) as Classification;
				if (classData != null)
				{
					// The description is overwritten on every call, so the last reference imported
					// for a name decides its description.
					classData.Description = sClassificationDesc;
				}
				t.Commit();
			}
			return idClassificaion;
		}
		void SetClassification(ObjectId idClassificaion)
		{
			if (!OpUtils.IsValidObjectId(idClassificaion))
				return;

			if (!OpUtils.IsValidObjectId(m_objId))
				return;

			TransactionManager tManager = m_db.TransactionManager;
			using (Transaction t = tManager.StartTransaction())
			{
				DBObject obj = tManager.GetObject(m_objId, OpenMode.ForWrite);
				// Only entities and dictionary records receive the classification. Any other
				// object type is committed unchanged. The Contains checks keep repeated imports
				// from adding duplicates.
				if (obj is Entity)
				{
					Entity entity = obj as Entity;
					if (!entity.Classifications.Contains(idClassificaion))
					{
						entity.Classifications.Add(idClassificaion);
					}
				}
				else if (obj is DictionaryRecord)
				{
					DictionaryRecord record = obj as DictionaryRecord;
					if (!record.Classifications.Contains(idClassificaion))
					{
						record.Classifications.Add(idClassificaion);
					}
				}

				t.Commit();
			}

		}

	}
}
