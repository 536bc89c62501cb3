/*
 * Shared base for product converters that move building elements between the AutoCAD/AEC drawing
 * database and IFC framework objects. It holds the cached framework product (FwObject) and the
 * counter type used for generated names. On export it reads layers, style information and display
 * colours. Colours are resolved from entity overrides, then style overrides, then the standard
 * display representation, and within those from material, display component and entity colour. On
 * import it places objects, builds multi-view block geometry, imports aggregated children, and
 * sets layers, colours and classifications. Most import steps branch on UseATF between the ATF
 * cache node and the framework object. Every database access opens its own transaction on the
 * working database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.Ifc.FrameWork;
using res = Autodesk.Aec.Ifc.Interop.res;
using Autodesk.Aec.Ifc.Customized;
using Autodesk.Aec.Ifc.Interop.Utils;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Common;
using Rxc = Autodesk.AutoCAD.Runtime;
using DictionaryRecord = Autodesk.Aec.DatabaseServices.DictionaryRecord;
using AutomaticSpaceBoundary = Autodesk.Aec.DatabaseServices.AutomaticSpaceBoundary;
using MultiViewBlockReference = Autodesk.Aec.DatabaseServices.MultiViewBlockReference;
using DisplayProperties = Autodesk.Aec.DatabaseServices.DisplayProperties;
using DisplayComponent = Autodesk.Aec.DatabaseServices.DisplayComponent;
using DisplayComponentEntity = Autodesk.Aec.DatabaseServices.DisplayComponentEntity;
using DisplayRepresentation = Autodesk.Aec.DatabaseServices.DisplayRepresentation;
using DisplayRepresentationManager = Autodesk.Aec.DatabaseServices.DisplayRepresentationManager;

namespace Autodesk.Aec.Ifc.Interop
{
	public abstract partial class OpProductBase : OpObjectBase, ILayerFactoryAdapter, IValidateStyle
	{
		/// <summary>
		/// Passed to OpMvBlockImporter when geometry is imported as a multi-view block; stays
		/// Undefined unless a derived type sets it.
		/// </summary>
		private kCounterType m_counterType = kCounterType.Undefined;
		public kCounterType CounterType
		{
			get { return m_counterType; }
			set { m_counterType = value; }
		}

		#region construction

		/// <summary>
		/// Export-side constructor; the base receives an empty name.
		/// </summary>
		protected OpProductBase(ObjectId id, Matrix3d transformation)
			: base(id, "", transformation)
		{
		}

		public OpProductBase(FwProductBase fwObject)
			: base(fwObject)
		{
		}

		public OpProductBase(ulong stepID)
			: base(stepID)
		{
		}

		protected OpProductBase(AecIfcCacheNode cacheNode)
			: base(cacheNode)
		{
		}
		#endregion

		#region abstract methods
		/// <summary>
		/// Derived types implement the actual export; the parameterless overload always asks for
		/// the framework object to be generated.
		/// </summary>
		public abstract void Export(bool generateFwObject);

		public override void Export()
		{
			Export(true);
		}
		
		#endregion

		/// <summary>
		/// Defaults to an empty string; derived types may supply their own value.
		/// </summary>
		protected virtual String IfcTypeAttributePPSetString()
		{
			String returnValue = String.Empty;
			return returnValue;
		}
		#region overriding object members

		/// <summary>
		/// Adds locating details for log messages. On export it appends " @" plus the entity origin
		/// and " (" plus the drawing file name ")", and uses GeoEcs for Geo objects. On import it
		/// appends the IFC class in brackets, the IFC line number as "(#n)" and the GUID. Empty
		/// parts are left out.
		/// </summary>
		public override String ToString()
		{
			String returnValue = base.ToString();

			if (this.ExportOrImport == enumExportOrImport.kExport)
			{
				if (OpUtils.IsValidObjectId(AcadObjectId))
				{
					String origin = String.Empty;
					String fileName = String.Empty;
					// A separate read-only transaction is used, so this can be called outside any
					// transaction.
					Database db = HostApplicationServices.WorkingDatabase;
					TransactionManager tm = db.TransactionManager;
					using (Transaction tr = tm.StartTransaction())
					{
						Entity entity = tm.GetObject(AcadObjectId, OpenMode.ForRead) as Entity;
						Aec.DatabaseServices.Geo geo = entity as Aec.DatabaseServices.Geo;
						if (geo != null)
						{
							origin = geo.GeoEcs.CoordinateSystem3d.Origin.ToString();
						}
						else if (entity != null)
						{
							origin = entity.Ecs.CoordinateSystem3d.Origin.ToString();
						}

						if (entity != null)
						{
							fileName = entity.Database.Filename;
						}

						tr.Commit();
					}

					returnValue = origin != String.Empty ? returnValue + " @" + origin : returnValue;
					returnValue = fileName != String.Empty ? returnValue + " (" + fileName + ")" : returnValue;
				}
			}
			else if (this.ExportOrImport == enumExportOrImport.kImport)
			{
				string ifcClassName = String.Empty;
				string ifcLineNumber = String.Empty;
				string guid = String.Empty;
				if (FwObject != null)
				{
					ifcClassName = FwObject.GetOdIfcClassName();
					ifcLineNumber = FwObject.GetOdIfcLineNumber().ToString();
					guid = FwObject.GlobalId;
				}

				returnValue = ifcClassName != String.Empty ? returnValue + " [" + ifcClassName + "]" : returnValue;
				returnValue = ifcLineNumber != String.Empty ? returnValue + " (#" + ifcLineNumber + ")" : returnValue;
				returnValue = guid != String.Empty ? returnValue + " (GUID: " + guid + ")" : returnValue;
			}

			return returnValue;
		}
		#endregion

		#region caching
		/// <summary>
		/// Typed view of the shared framework object; it reads as null when the stored object is
		/// not an FwProductBase.
		/// </summary>
		public FwProductBase FwObject
		{
			get { return m_fwObject as FwProductBase; }
			set { m_fwObject = value; }
		}
		#endregion

		#region layer handling

		/// <summary>
		/// Copies the entity's layer name, description, frozen and on state, and colour into a new
		/// FwLayer. IsBlocked is always false.
		/// </summary>
		public FwLayer CreateFwLayer()
		{
			FwLayer fwLayer = null;
			Database db = HostApplicationServices.WorkingDatabase;
			TransactionManager tm = db.TransactionManager;
			Entity entity = (AcadObjectId.GetObject(OpenMode.ForRead)) as Entity;
			ObjectId layerId = entity.LayerId;
			using (Transaction tr = tm.StartTransaction())
			{
				LayerTableRecord acadLayer = tr.GetObject(layerId, OpenMode.ForRead, false) as LayerTableRecord;
				string name = acadLayer.Name;
				fwLayer = new FwLayer(ref name);
				fwLayer.Description = acadLayer.Description;
				fwLayer.IsBlocked = false;
				fwLayer.IsFrozen = acadLayer.IsFrozen;
				fwLayer.IsOn = !acadLayer.IsOff;
				fwLayer.Color = OpUtils.ACAColor2FwColor(acadLayer.Color);
			}
			return fwLayer;
		}

		public virtual ObjectId CreateAcadLayer(FwLayer fwLayer)
		{
			return CreateAcadLayer(fwLayer.Name, fwLayer.IsOn, fwLayer.IsFrozen, OpUtils.FwColor2AcColor(fwLayer.Color));
		}

		/// <summary>
		/// The new layer is cloned from layer "0", so anything not set here comes from that layer.
		/// A null colour becomes ACI 0. An empty name gets a generated counter name; other names
		/// are converted to valid drawing names. If the layer already exists, its id is returned
		/// and the given colour and flags are not applied. Exceptions are logged, and the id
		/// returned is then null.
		/// </summary>
		public virtual ObjectId CreateAcadLayer(System.String layerName, bool isOn, bool isFrozen, Autodesk.AutoCAD.Colors.Color layerColor)
		{
			Database db = HostApplicationServices.WorkingDatabase;
			TransactionManager tm = db.TransactionManager;
			ObjectId layerId = new ObjectId();
			using (Transaction tr = tm.StartTransaction())
			{
				try
				{
					LayerTable lt = tr.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;

					LayerTableRecord zeroLayer = tr.GetObject(lt["0"], OpenMode.ForWrite) as LayerTableRecord;
					LayerTableRecord acadLayer = zeroLayer.Clone() as LayerTableRecord; ;
					if (null != layerColor)
					{
						acadLayer.Color = layerColor;
					}
					else
					{
						acadLayer.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, 0);
					}

					acadLayer.IsFrozen = isFrozen;
					acadLayer.IsOff = !isOn;
					string layerAcadName = System.String.Empty;
					if (System.String.IsNullOrEmpty(layerName))
					{
						OpStaticCounters.Increment(kCounterType.OpLayerCounter);
						layerAcadName = OpStaticCounters.GetIncrementedName(kCounterType.OpLayerCounter);
					}
					else
					{
						layerAcadName = OpACANameHelper.GetInstance().convertToACAvalidString(GetType(), layerName);
					}

					acadLayer.Name = layerAcadName;
					// Lookup uses the converted name, so two IFC names that convert to the same
					// string share one layer.
					if (lt.Has(acadLayer.Name))
					{
						layerId = lt[acadLayer.Name];
					}
					else
					{
						layerId = lt.Add(acadLayer);
					}

					tr.Commit();
					zeroLayer.Dispose();
					acadLayer.Dispose();
				}
				catch (Rxc.Exception xp)
				{
					AppLogger.LogException(xp);
				}
			}
			return layerId;
		}

		/// <summary>
		/// Learns which layer the entity would default to. It calls SetDefaultLayer, reads the
		/// resulting layer, then restores the original layer, so the entity ends up unchanged.
		/// Multi-view block references are skipped and give ObjectId.Null.
		/// </summary>
		public virtual ObjectId CreateStandardAcadLayer()
		{
			ObjectId layerId = ObjectId.Null;

			Database db = HostApplicationServices.WorkingDatabase;
			TransactionManager tm = db.TransactionManager;
			using (Transaction tr = tm.StartTransaction())
			{
				try
				{
					Aec.DatabaseServices.Entity product = tr.GetObject(AcadObjectId, OpenMode.ForWrite) as Aec.DatabaseServices.Entity;
					if (!(product is MultiViewBlockReference))	// MV block reference handles layers itself
					{
						ObjectId layerIdTemp = product.LayerId;
						product.SetDefaultLayer();
						layerId = product.LayerId;
						product.SetLayerId(layerIdTemp, false);
					}

					tr.Commit();
				}
				catch (Rxc.Exception xp)
				{
					AppLogger.LogException(xp);
				}
			}

			return layerId;
		}
		#endregion

		/// <summary>
		/// Erased or invalid ids are ignored. Any failure during the erase aborts the transaction
		/// and is logged instead of thrown.
		/// </summary>
		protected void RemoveObject()
		{
			if (AcadObjectId.IsErased || AcadObjectId.IsEffectivelyErased)
			{
				return;
			}

			if (!AcadObjectId.IsValid)
			{
				return;
			}

			Database db = HostApplicationServices.WorkingDatabase;
			TransactionManager tm = db.TransactionManager;
			Transaction tr = tm.StartTransaction();

			try
			{
				DBObject acadObject = tm.GetObject(AcadObjectId, OpenMode.ForWrite, false, false);
				if (AcadObjectId.IsValid)
				{
					acadObject.Erase();
					tr.Commit();
				}
			}
			catch (Exception ex)
			{
				tr.Abort();
				AppLogger.LogError("Failed to remove object");
				AppLogger.LogException(ex);
			}
			finally
			{
				tr.Dispose();
			}

		}

		#region display style helpers
		/// <summary>
		/// With the DictionaryRecord constraint, the cast yields null only for a null argument,
		/// which raises the ArgumentException. A missing keynote (KeyNotFound) quietly leaves it
		/// empty; other errors are logged.
		/// </summary>
		protected OpGeneralStyleInfo GetGeneralStyleInfo<T>(T dictRec)
			where T : DictionaryRecord
		{
			T ds = dictRec as T;
			if (ds == null)
			{
				throw new ArgumentException("Style argument is not derived class DictionaryRecord");
			}

			String name = ds.Name;
			String description = ds.Description;

			String keyNote = String.Empty;
			Boolean isBoundaryForAutomaticSpaces = true;
			try
			{
				keyNote = ds.Keynote;
			}
			catch (Autodesk.AutoCAD.Runtime.Exception xp)
			{
				if (xp.ErrorStatus != Rxc.ErrorStatus.KeyNotFound)
				{
					OpLogger.LogAppException(this, xp);
				}
			}
			catch (Exception xp)
			{
				OpLogger.LogAppException(this, xp);
			}
			isBoundaryForAutomaticSpaces = GetAutoSpaceBoundary(dictRec);
			return new OpGeneralStyleInfo(name, description, keyNote, isBoundaryForAutomaticSpaces);
		}

		/// <summary>
		/// Yes maps to true; No and any other value map to false. If reading the property throws,
		/// the result keeps its initial value true.
		/// </summary>
		private bool GetAutoSpaceBoundary(DictionaryRecord dictRec)
		{
			bool val = true;
			try
			{
				AutomaticSpaceBoundary enoughInfo = dictRec.AutomaticallyBoundSpaces;

				switch ((int)enoughInfo)
				{
					case (int)AutomaticSpaceBoundary.No:
						val = false;
						break;
					case (int)AutomaticSpaceBoundary.Yes:
						val = true;
						break;
					default:
						val = false;
						break;
				}
			}
			catch (Autodesk.AutoCAD.Runtime.Exception xp)
			{
				if (xp.ErrorStatus != Rxc.ErrorStatus.KeyNotFound)
				{
					OpLogger.LogAppException(this, xp);
				}
			}
			catch (Exception xp)
			{
				OpLogger.LogAppException(this, xp);
			}

			return val;
		}

		/// <summary>
		/// The description is set outside the try, so its exceptions reach the caller. If setting
		/// the keynote throws, the boundary flag is not written.
		/// </summary>
		protected void SetGeneralStyleInfo<T>(T dictRec, FwStyleBase fwStyle)
			where T : DictionaryRecord
		{
			T ds = dictRec as T;
			if (ds == null)
			{
				throw new ArgumentException("Style argument is not derived class DictionaryRecord");
			}

			ds.Description = fwStyle.Description;
			try
			{
				ds.Keynote = fwStyle.KeyNote;
				if (fwStyle.IsBoundaryForAutomaticSpaces)
				{
					ds.AutomaticallyBoundSpaces = AutomaticSpaceBoundary.Yes;
				}
				else
				{
					ds.AutomaticallyBoundSpaces = AutomaticSpaceBoundary.No;
				}
			}
			catch (Autodesk.AutoCAD.Runtime.Exception xp)
			{
				if (xp.ErrorStatus != Rxc.ErrorStatus.KeyNotFound)
				{
					OpLogger.LogAppException(this, xp);
				}
			}
			catch (Exception xp)
			{
				OpLogger.LogAppException(this, xp);
			}
		}

		/// <summary>
		/// Same as SetGeneralStyleInfo, but reads values from the cached ATF style. The keynote
		/// defaults to empty and the automatic-space boundary defaults to No.
		/// </summary>
		protected void SetGeneralStyleInfoATF<T>(T dictRec)
			where T : DictionaryRecord
		{
			T ds = dictRec as T;
			if (ds == null)
			{
				throw new ArgumentException("Style argument is not derived class DictionaryRecord");
			}

			ds.Description = GetStyleDescription();
			try
			{
				ds.Keynote = AecIfcCacheUtils.GetADTPropValueOrDefault(this.ATFCacheNode.Style, AEC_IFC_STR.PROP_KEYNOTE, string.Empty);
				bool isBoundary = AecIfcCacheUtils.GetADTPropValueOrDefault(this.ATFCacheNode.Style, AEC_IFC_STR.PROP_IS_BOUNDARY_FOR_AUTO_SPACES, false);
				ds.AutomaticallyBoundSpaces = isBoundary ? AutomaticSpaceBoundary.Yes : AutomaticSpaceBoundary.No;
			}
			catch (Autodesk.AutoCAD.Runtime.Exception xp)
			{
				if (xp.ErrorStatus != Rxc.ErrorStatus.KeyNotFound)
				{
					OpLogger.LogAppException(this, xp);
				}
			}
			catch (Exception xp)
			{
				OpLogger.LogAppException(this, xp);
			}
		}
		#endregion

		#region Pre-validation
		/// <summary>
		/// Validate FwObject before importing
		/// </summary>
		public void PreImportValidation()
		{
			//special case for openings
			if (FwObject is FwDoor || FwObject is FwWindow)
			{
				// Doors and windows skip every check below.
				return;
			}

			// Aggregates are accepted without their own geometry, because their bodies come from
			// the children.
			if (FwObject.AggregationChildren != null && FwObject.AggregationChildren.Count > 0)
			{
				return;
			}

			//check body geometry exists
			if (FwObject.GeoRep == null)
			{
				throw new ApplicationException("Pre-validation failed, object import skip, object does not have representation");
			}

			// Counts representations whose identifier is "BODY" in any letter case; the count is
			// used only for the warnings below.
			int bodyRepsCnt = 0;
			foreach (FwRepresentation dt in FwObject.GeoRep)
			{
				if (dt.RepresentationIdentifier.ToUpper().Equals("BODY"))
				{
					bodyRepsCnt++;
				}
			}

			// BodyRepresentation can be non-null even when no identifier is "BODY", which is the
			// case the zero-count warning reports.
			if (FwObject.BodyRepresentation == null)
			{
				throw new ApplicationException("Pre-validation failed, object import skip, object does not have BODY representation");
			}

			if (bodyRepsCnt == 0)
			{
				//alternative identifier has been chosen
				AppLogger.LogWarning("Object does not have representation with identifier Body, an alternative one will be chosen as body representation");
			}
			else if (bodyRepsCnt > 1)
			{
				AppLogger.LogWarning("Object has more than one representation with identifier Body, only one will be used and the rest will be ignored");
			}
		}
		#endregion

		#region customized layer handling
		/// <summary>
		/// Takes the colour source from the ATF cache node or from the framework object's
		/// presentation.
		/// </summary>
		protected virtual void SetPresentation()
		{
			if (this.UseATF)
			{
				SetPresentationATF(this.ATFCacheNode.GetObjectPresentation());
			}
			else
			{
				SetPresentationQUALENIX(FwObject.ObjectPresentation);
			}
		}
		
		/// <summary>
		/// Beams, columns, members, roof slabs, slabs and walls with more than one material
		/// component get one override colour per material. All other objects go through the
		/// single-colour path. A missing component list counts as single layer.
		/// </summary>
		protected void SetPresentationQUALENIX(FwGeneralPresentation presentation, FwGeneralPresentation materialPresentation = null)
		{
			//for single material objects, get presentation information from material colour
			bool isSingleLayerObject = true;
			if (FwObject.MaterialComponents != null && FwObject.MaterialComponents.ComponentList != null)
			{
				if (FwObject.MaterialComponents.ComponentList.Count > 1)
				{
					isSingleLayerObject = false;
				}
			}

			bool isQualifiedObject = (this is OpBeam || this is OpColumn || this is OpMember || this is OpRoofSlab || this is OpSlab || this is OpWall);
			if (isQualifiedObject && !isSingleLayerObject)
			{
				List<AutoCAD.Colors.Color> overrideColors = new List<AutoCAD.Colors.Color>();
				FwMaterialSelect materialComponents = FwObject.MaterialComponents;
				// Colours come from MaterialList; materials without a convertible colour are
				// skipped, and no override is set when none remain.
				foreach (var matLayer in materialComponents.MaterialList)
				{
					AutoCAD.Colors.Color color = OpUtils.FwColor2AcColor(matLayer.Colour);
					if (color != null)
					{
						overrideColors.Add(color);
					}
				}

				if (overrideColors.Count > 0)
				{
					CmOverride.SetDispPropsOverrideColorByMatColorList(AcadObjectId, overrideColors);
				}
			}
			else
			{
				SetPresentation(presentation == null ? null : presentation.Colour, 
					materialPresentation == null ? null : materialPresentation.Colour,
					isSingleLayerObject, isQualifiedObject);
			}
		}

		/// <summary>
		/// ATF counterpart of SetPresentationQUALENIX. The layer count comes from
		/// ATFMatLayerSetData, and the override colours are the diffuse colours of the cached
		/// materials.
		/// </summary>
		protected void SetPresentationATF(AecIfcRenderStyleData presentation, AecIfcRenderStyleData materialPresentation = null)
		{
			//for single material objects, get presentation information from material colour
			bool isSingleLayerObject = true;
			if (ATFMatLayerSetData!=null && ATFMatLayerSetData.MaterialLayers.Count > 1)
			{
				isSingleLayerObject = false;
			}

			bool isQualifiedObject = (this is OpBeam || this is OpColumn || this is OpMember || this is OpRoofSlab || this is OpSlab || this is OpWall);
			if (isQualifiedObject && !isSingleLayerObject)
			{
				List<AutoCAD.Colors.Color> overrideColors = new List<AutoCAD.Colors.Color>();
				List<AecIfcCacheNode> materialComponents = ATFCacheNode.Materials;
				foreach (var matLayer in materialComponents)
				{
					AutoCAD.Colors.Color color = OpUtils.FwColor2AcColor(matLayer.GetDiffuseColor());
					if (color != null)
					{
						overrideColors.Add(color);
					}
				}

				if (overrideColors.Count > 0)
				{
					CmOverride.SetDispPropsOverrideColorByMatColorList(AcadObjectId, overrideColors);
				}
			}
			else
			{
				SetPresentation(presentation == null ? null : presentation.DiffuseColor,
					materialPresentation == null ? null : materialPresentation.DiffuseColor,
					isSingleLayerObject, isQualifiedObject);
			}
		}

		/// <summary>
		/// Does nothing without a body colour or a valid object. It resets the display-properties
		/// override to ACI 0, then picks the entity colour. If the body colour's RGB matches the
		/// layer colour, the entity uses ByLayer (256). Otherwise it uses ACI 7 when
		/// OpUtils.IsBlackOrWhite accepts the colour, or else a true colour. Example: layer RGB
		/// (255,0,0) and body (255,0,0) gives ByLayer.
		/// </summary>
		private void SetPresentation(FwColourRgb bodyColor, FwColourRgb materialColor, bool isSingleLayerObject, bool isQualifiedObject)
		{
			if ((null == bodyColor) ||
					!OpUtils.IsValidObjectId(AcadObjectId))
			{
				return;
			}

			try
			{
				Database db = HostApplicationServices.WorkingDatabase;
				TransactionManager tm = db.TransactionManager;
				if (null != bodyColor)
				{
					using (Transaction tr = tm.StartTransaction())
					{
						Entity entity = tm.GetObject(AcadObjectId, OpenMode.ForRead) as Entity;
						LayerTableRecord entityLayer = tm.GetObject(entity.LayerId, OpenMode.ForRead) as LayerTableRecord;
						AutoCAD.Colors.Color acBodyColor = OpUtils.FwColor2AcColor(bodyColor);
						// Write access is needed only for the colour change; the entity is
						// downgraded again before commit.
						entity.UpgradeOpen();
						AutoCAD.Colors.Color clrByMaterial = AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, 0);
						CmOverride.SetDispPropsOverrideColor(entity.ObjectId, clrByMaterial);
						if (entityLayer.Color.ColorValue.R != acBodyColor.Red ||
							entityLayer.Color.ColorValue.G != acBodyColor.Green ||
							entityLayer.Color.ColorValue.B != acBodyColor.Blue)
						{
							System.Drawing.Color drawingColor = System.Drawing.Color.FromArgb(acBodyColor.Red, acBodyColor.Green, acBodyColor.Blue);
							if (OpUtils.IsBlackOrWhite(drawingColor))
							{
								entity.Color = AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, 7); // index 7 to ensure white or black based on background color (refer to AutoCAD object propertie help)
							}
							else
							{
								entity.Color = AutoCAD.Colors.Color.FromColor(drawingColor);
							}
						}
						else
						{
							entity.Color = AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, 256); // ByLayer
						}
						
						AutoCAD.Colors.Color acMaterialColor = OpUtils.FwColor2AcColor(materialColor);

						// The ByMaterial display override is switched on only for a qualified
						// single-layer object whose material colour equals its body colour; in
						// every other case it is switched off.
						if (isQualifiedObject && isSingleLayerObject && materialColor != null && acMaterialColor == acBodyColor) // Check for qualified wall type and single layer criteria
						{
							CmOverride.SetByMaterialDisplayOverride(entity.ObjectId, true);
						}
						else
						{
							CmOverride.SetByMaterialDisplayOverride(entity.ObjectId, false);
						}

						entity.DowngradeOpen();
						tr.Commit();
					}
				}
			}
			catch (System.Exception ex)
			{
				OpLogger.LogAppException(this, ex);
			}
		}

		/// <summary>
		/// An empty name matches every component in the ordinal StartsWith checks, so by default
		/// the first display component is used.
		/// </summary>
		protected virtual string DominantComponentName
		{
			get { return String.Empty; }
		}

		public virtual ObjectId GetStyleId()
		{
			return ObjectId.Null;
		}

		protected virtual MaterialInformation GetMaterialInformation(string displayComponentName)
		{
			return null;
		}

		public FwGeneralPresentation GetPresentation()
		{
			Boolean colorByMaterial;
			return GetPresentation(out colorByMaterial);
		}

		/// <summary>
		/// Returns null when the object id is invalid or no colour resolves; exceptions are logged
		/// and also give null.
		/// </summary>
		public virtual FwGeneralPresentation GetPresentation(out bool colorByMaterial)
		{
			return GetPresentation(DominantComponentName, out colorByMaterial);
		}

		protected FwGeneralPresentation GetPresentation(string displayComponentName, out bool colorByMaterial)
		{
			FwGeneralPresentation returnRep = null;

			colorByMaterial = false;
			try
			{
				if (!OpUtils.IsValidObjectId(AcadObjectId))
				{
					return returnRep;
				}

				DisplayProperties dispProp = GetDisplayProperty(displayComponentName);
				FwColourRgb colorRgb = GetDisplayPropertyColor(dispProp, displayComponentName, out colorByMaterial);
				if (colorRgb != null)
				{
					returnRep = new FwGeneralPresentation(colorRgb);
				}
			}
			catch (Exception xp)
			{
				OpLogger.LogAppException(this, xp);
			}

			return returnRep;
		}

		/// <summary>
		/// Uses the first display component whose name starts with displayComponentName. Only
		/// components of exactly type DisplayComponentEntity are read. The material colour is taken
		/// only when the component allows and uses ByMaterial and GetMaterialInformation returns
		/// data. The component's own colour and layer are read in all those cases, and the entity
		/// colour and layer are read always.
		/// </summary>
		protected FwColourRgb GetDisplayPropertyColor(DisplayProperties theDisplayProperties, string displayComponentName, out bool colorByMaterial)
		{
			FwColourRgb retVal = null;

			
			Database db = HostApplicationServices.WorkingDatabase;
			TransactionManager tm = db.TransactionManager;
			using (Transaction tr = tm.StartTransaction())
			{
				Entity entity = tm.GetObject(AcadObjectId, OpenMode.ForRead) as Entity;
				AutoCAD.Colors.Color materialColor = null;
				AutoCAD.Colors.Color displayPropColor = null;
				AutoCAD.Colors.Color entityColor = null;
				LayerTableRecord materialLayer = null;
				LayerTableRecord displayPropLayer = null;
				LayerTableRecord entityLayer = null;

				if (theDisplayProperties != null)
				{
					System.Collections.Specialized.StringCollection dispCompNames = new System.Collections.Specialized.StringCollection();
					DisplayComponent[] dispComps = theDisplayProperties.GetDisplayComponents(ref dispCompNames);
					int numberIndex = -1;
					
					foreach (string item in dispCompNames)
					{
						if (item.StartsWith(displayComponentName, StringComparison.Ordinal))
						{
							numberIndex = dispCompNames.IndexOf(item);
							break;
						}
					}

					// The index comes from the name collection and is used on dispComps, which
					// relies on both arrays being in the same order.
					if (numberIndex >= 0 && numberIndex < dispCompNames.Count)
					{
						if (dispComps[numberIndex].GetType() == typeof(DisplayComponentEntity))
						{
							DisplayComponentEntity dispComp = dispComps[numberIndex] as DisplayComponentEntity;
							if (dispComp.AllowByMaterial)
							{
								if (dispComp.ByMaterial) // Determine entity appearance according to material colour
								{
									MaterialInformation materialInfo = GetMaterialInformation(displayComponentName);
									if (materialInfo != null)
									{
										materialColor = materialInfo.Color;
										materialLayer = tm.GetObject(materialInfo.LayerId, OpenMode.ForRead) as LayerTableRecord;
									}
								}
							}

							//regardless allowByMaterial is true or false, override colour may be used for single layer objects
							displayPropColor = dispComp.Color;
							displayPropLayer = tm.GetObject(dispComp.LayerId, OpenMode.ForRead) as LayerTableRecord;
						}
					}
				}

				entityColor = entity.Color;
				entityLayer = tm.GetObject(entity.LayerId, OpenMode.ForRead) as LayerTableRecord;

				retVal = GetDisplayColor(materialColor, materialLayer, displayPropColor, displayPropLayer, entityColor, entityLayer, out colorByMaterial);
				tr.Commit();
			}
			

			return retVal;
		}

		/// <summary>
		/// Priority is material colour, then display-component colour, then entity colour.
		/// Whichever is non-null first wins, even if its colour method resolves nothing. ByLayer on
		/// layer "0" falls back to the entity layer's colour. ByBlock resolves through the entity
		/// colour, or through its layer when that is ByLayer. Example: no material, component
		/// ByLayer on a layer with ACI 1 returns ACI 1 with colorByMaterial false.
		/// </summary>
		protected FwColourRgb GetDisplayColor(AutoCAD.Colors.Color materialColor, LayerTableRecord materialLayer,
			AutoCAD.Colors.Color displayPropColor, LayerTableRecord displayPropLayer,
			AutoCAD.Colors.Color entityColor, LayerTableRecord entityLayer, out bool colorByMaterial)
		{
			AutoCAD.Colors.Color color = null;
			colorByMaterial = false;
			AutoCAD.Colors.ColorMethod method;
			if (materialColor != null)
			{
				// If overrided at AECC level
				method = materialColor.ColorMethod;
				if (method == Autodesk.AutoCAD.Colors.ColorMethod.ByAci || method == Autodesk.AutoCAD.Colors.ColorMethod.ByColor)
				{
					color = materialColor;
					// colorByMaterial is true only when the material itself supplies the colour:
					// an explicit ACI or true colour, or a non-"0" material layer.
					colorByMaterial = true;
				}
				else if (method == Autodesk.AutoCAD.Colors.ColorMethod.ByLayer)
				{
					if (materialLayer.Name == "0")
					{
						color = entityLayer.Color;
					}
					else
					{
						color = materialLayer.Color;
						colorByMaterial = true;
					}
				}
				else if (method == Autodesk.AutoCAD.Colors.ColorMethod.ByBlock)
				{
					if (entityColor.ColorMethod == Autodesk.AutoCAD.Colors.ColorMethod.ByLayer)
					{
						color = entityLayer.Color;
					}
					else
					{
						color = entityColor;
					}
				}
			}
			else if (displayPropColor != null)
			{
				// Else if overrided in style
				method = displayPropColor.ColorMethod;
				if (method == Autodesk.AutoCAD.Colors.ColorMethod.ByAci || method == Autodesk.AutoCAD.Colors.ColorMethod.ByColor)
				{
					color = displayPropColor;
				}
				else if (method == Autodesk.AutoCAD.Colors.ColorMethod.ByLayer)
				{
					if (displayPropLayer.Name == "0")
					{
						color = entityLayer.Color;
					}
					else
					{
						color = displayPropLayer.Color;
					}
				}
				else if (method == Autodesk.AutoCAD.Colors.ColorMethod.ByBlock)
				{
					if (entityColor.ColorMethod == Autodesk.AutoCAD.Colors.ColorMethod.ByLayer)
					{
						color = entityLayer.Color;
					}
					else
					{
						color = entityColor;
					}
				}
			}
			else if (entityColor != null)
			{
				// Else default color
				if (entityColor.ColorMethod == Autodesk.AutoCAD.Colors.ColorMethod.ByLayer)
				{
					color =  entityLayer.Color;
				}
				else
				{
					color = entityColor;
				}
			}

			FwColourRgb retVal = null;
			if (color != null)
			{
				method = color.ColorMethod;
				// Only ByAci, ByBlock and ByColor results are converted; any other method leaves
				// the result null.
				if (method != Autodesk.AutoCAD.Colors.ColorMethod.ByLayer &&
					(method == Autodesk.AutoCAD.Colors.ColorMethod.ByAci || method == Autodesk.AutoCAD.Colors.ColorMethod.ByBlock || method == Autodesk.AutoCAD.Colors.ColorMethod.ByColor))
				{
					retVal = OpUtils.ACAColor2FwColor(color);
				}
			}

			return retVal;
		}

		/// <summary>
		/// Lookup order: the entity's own display-property override, then the style's override,
		/// then the default properties of the standard display representation.
		/// </summary>
		protected DisplayProperties GetDisplayProperty(string displayComponentName)
		{
			DisplayProperties objDisplayProperties = GetDisplayPropertyFromOverride(AcadObjectId, displayComponentName);
			if (objDisplayProperties == null)
			{
				objDisplayProperties = GetDisplayPropertyFromOverride(GetStyleId(), displayComponentName);
			}

			if (objDisplayProperties == null)
			{
				objDisplayProperties = GetStandardDisplayProperty();
			}

			return objDisplayProperties;
		}

		/// <summary>
		/// The object config always comes from this product's entity, even when entId is the style.
		/// Override properties count only if their owning display representation has the config's
		/// primary representation name and they contain a component starting with
		/// displayComponentName. The first match is returned; no config or no match gives null.
		/// </summary>
		private DisplayProperties GetDisplayPropertyFromOverride(ObjectId entId, string displayComponentName)
		{
			DisplayProperties returnValue = null;
			Database db = HostApplicationServices.WorkingDatabase;
			TransactionManager tm = db.TransactionManager;
			using (Transaction tr = tm.StartTransaction())
			{
				Entity objEntity = tm.GetObject(AcadObjectId, OpenMode.ForRead) as Entity;
				OpObjectConfig config = OpObjectConfigManager.GetInstance().GetObjectConfig(objEntity);
				if (null != config && null != config.PrimaryDisplayRep)
				{
					DisplayRepresentation dispRep = config.PrimaryDisplayRep;
					ObjectIdCollection ids = DisplayProperties.GetDisplayPropertiesFromOverride(entId);
					foreach (ObjectId propId in ids)
					{
						DisplayProperties dispProperties = tm.GetObject(propId, OpenMode.ForRead) as DisplayProperties;
						DisplayRepresentation currentDispRep = tm.GetObject(dispProperties.OwningDisplayRep, OpenMode.ForRead) as DisplayRepresentation;
						if (currentDispRep.Name != dispRep.Name)
						{
							continue;
						}

						System.Collections.Specialized.StringCollection dispCompNames = new System.Collections.Specialized.StringCollection();
						DisplayComponent[] dispComps = dispProperties.GetDisplayComponents(ref dispCompNames);
						Boolean exists = false;
						foreach (string item in dispCompNames)
						{
							if (item.StartsWith(displayComponentName, StringComparison.Ordinal))
							{
								exists = true;
								break;
							}
						}

						if (exists)
						{
							returnValue = dispProperties;
							break;
						}
					}
				}
				tr.Commit();
			}

			return returnValue;
		}

		/// <summary>
		/// Looks for the display representation that works for the object's class and has the same
		/// name as the standard one. It returns that representation's default display properties,
		/// or null when there are none. Only the first name match is examined.
		/// </summary>
		private DisplayProperties GetStandardDisplayProperty()
		{
			DisplayProperties objDisplayProperties = null;
			ObjectId idDispRep = GetStandardDisplayRep();
			if (idDispRep == ObjectId.Null)
			{
				return null;
			}

			DisplayRepresentation dispRep = idDispRep.GetObject(OpenMode.ForRead) as DisplayRepresentation;

			Database db = HostApplicationServices.WorkingDatabase;
			TransactionManager tm = db.TransactionManager;
			using (Transaction tr = tm.StartTransaction())
			{
				DisplayRepresentationManager dispRepMgr = new DisplayRepresentationManager(AcadObjectId.Database);

				DBObject objDBObject = tm.GetObject(AcadObjectId, OpenMode.ForRead);
				ObjectIdCollection ids = dispRepMgr.GetAllDisplayRepresentationsWorkForSpecifiedClass(objDBObject.GetRXClass());
				foreach (ObjectId id in ids)
				{
					DisplayRepresentation currentDispRep = tm.GetObject(id, OpenMode.ForRead) as DisplayRepresentation;
					if (currentDispRep.Name != dispRep.Name)
					{
						continue;
					}

					if (currentDispRep.DefaultDisplayPropertiesId.IsNull)
					{
						break;
					}

					objDisplayProperties = tm.GetObject(currentDispRep.DefaultDisplayPropertiesId, OpenMode.ForRead) as DisplayProperties;

					break;
				}
				tr.Commit();
			}

			return objDisplayProperties;
		}
		#endregion

		#region create geo without fascia
		/// <summary>
		/// The importer builds the block from FwObject within the outer transaction. AcadObjectId
		/// is then switched to the new block reference, and the reference's description is set from
		/// GetImportName.
		/// </summary>
		protected virtual void ImportGeometryAsMVBlock(IList<System.Type> filters)
		{
			Database db = HostApplicationServices.WorkingDatabase;
			TransactionManager tm = db.TransactionManager;
			using (Transaction tr = tm.StartTransaction())
			{
				//Create geometry
				using (OpMvBlockImporter opMvBlockImporter = new OpMvBlockImporter(FwObject as FwElementBase, CounterType, filters))
				{
					opMvBlockImporter.CreateMvBlock();
					AcadObjectId = opMvBlockImporter.AcadObjectId;
				}

				MultiViewBlockReference acadMVBlockReference = tr.GetObject(AcadObjectId, OpenMode.ForWrite) as MultiViewBlockReference;
				acadMVBlockReference.Description = GetImportName();
				tr.Commit();
			}
		}

		protected virtual void ImportGeometryAsMVBlock()
		{
			IList<System.Type> filters = new List<System.Type>();
			ImportGeometryAsMVBlock(filters);
		}
		#endregion create geo without fascia

		#region placement
		/// <summary>
		/// Under ATF the result is the container transformation times the node's matrix, with
		/// identity when the node has none. Example: container moves by (100,0,0) and node by
		/// (5,0,0), giving a move by (105,0,0). Otherwise the object's own placement is used, or
		/// the first child product's placement; with neither it throws an FwException that names
		/// the IFC line. Elements and spaces are made relative to the current container placement,
		/// which defaults to the world axes.
		/// </summary>
		protected override Matrix3d GetImportPlacement()
		{
			if (this.UseATF)
			{
				Matrix3d transformation = this.ATFCacheNode.TransformationMatrix == null ? Matrix3d.Identity :
						new Matrix3d(ATFCacheNode.TransformationMatrix);

				Matrix3d parentTransformation = this.AtfContainerTransformation;
				transformation = parentTransformation * transformation;

				AecAtfLogger.LogMessage($"  Object placement imported from ATF. Object:'({OpAtfUtils.ObjectAsString(FwObject)})'. Placement:'{transformation}'");
				return transformation;
			}
			else
			{
				//Get transformation information, if object does not have placement, try get placement from its first placement child.
				FwObjectPlacement objectPlacement = FwObject.Placement;
				if (null == objectPlacement)
				{
					foreach (FwObjectBase child in FwObject.AggregationChildren)
					{
						if (child is FwProductBase)
						{
							FwProductBase childProduct = child as FwProductBase;
							objectPlacement = childProduct.Placement;
							if (null != objectPlacement)
							{
								break;
							}
						}
					}
				}

				if (null == objectPlacement)
				{
					String errMsg = String.Format(res.AecIfcInteropCommon.MSG_ERR_OBJECT_WITHOUT_PLACEMENT, FwObject.GetOdIfcLineNumber());
					throw new FwException(errMsg);
				}

				FwCoordinate coord = objectPlacement.RelativePlacement;

				if (FwObject is FwElementBase || FwObject is FwBuildingElementBase || FwObject is FwSpace)
				{
					// Rather than using container placements,
					// we use a changeable global placement parameter (set at the action level) 
					// to avoid additional complexity
					FwObjectPlacement containerPlacement = OpImportController.CurrentContainerPlacement;
					if (containerPlacement == null)
					{
						FwPoint origin = new FwPoint(0, 0, 0);
						FwVector xAxis = new FwVector(1, 0, 0);
						FwVector yAxis = new FwVector(0, 1, 0);
						FwVector zAxis = new FwVector(0, 0, 1);

						containerPlacement = new FwPlacement(ref origin, ref xAxis, ref yAxis, ref zAxis);
					}
					coord = OpUtils.GetRelativePlacement(objectPlacement, containerPlacement);
				}

				return OpUtils.FwCoordToAcadMatrix3d(coord);
			}
		}
		#endregion placement

		#region create custom geometry
		/// <summary>
		/// Without ATF this only logs a warning and returns false, leaving customGeometry null.
		/// </summary>
		protected bool CreateCustomGeometryFromMergedBodyATF(out OpCustomGeometry customGeometry, Matrix3d offsetTransform)
		{
			customGeometry = null;
			if (!this.UseATF)
			{
				AecAtfLogger.LogWarning($"Object({FwObject.GetType().Name}) {OpAtfUtils.ObjectAsString(FwObject)} not found in AecIfcCache.");
				return false;
			}

			return OpGeometryFactory.GetInstance().CreateCustomGeometryFromMergedBodyATF(out customGeometry,
					ATFCacheNode, offsetTransform, OpCustomGeometryType.ActualBody, OpCustomGeometryOperationType.Replace);
			
		}

		protected bool CreateCustomGeometryFromMergedBodyATF(out OpCustomGeometry customGeometry)
		{
			return CreateCustomGeometryFromMergedBodyATF(out customGeometry, Matrix3d.Identity);
		}
		#endregion create custom geometry

		#region layer
		/// <summary>
		/// The layer comes from the ATF node or the framework layer. The entity is updated only
		/// when the controller returns a valid layer id.
		/// </summary>
		protected void ImportLayer()
		{
			if (!OpUtils.IsValidObjectId(AcadObjectId))
			{
				return;
			}

			ObjectId layerId = ObjectId.Null;
			if (UseATF)
			{
				layerId = OpLayerController.GetInstance().GetAcadLayer(ATFCacheNode, this);
			}
			else
			{
				layerId = OpLayerController.GetInstance().GetAcadLayer(FwObject.Layer, this);
			}

			if(OpUtils.IsValidObjectId(layerId))
			{
				Database db = HostApplicationServices.WorkingDatabase;
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					Entity entity = tr.GetObject(AcadObjectId, OpenMode.ForWrite) as Entity;
					entity.SetLayerId(layerId, false);
					tr.Commit();
				}
			}
		}
		#endregion layer

		#region import aggregations ATF
		/// <summary>
		/// Returns false when the node has no cached children; otherwise returns true, even if the
		/// filter admits none. A null or empty filter admits every IFC type. Each child that
		/// resolves to an element inherits this object's container, not this object itself. It is
		/// imported with the accumulated transformation and registered as imported.
		/// </summary>
		protected bool ImportAggregationsATF(IList<string> typesFilterIn = null)
		{
			if (this.ATFCacheNode?.AggregatedChildren == null || !this.ATFCacheNode.AggregatedChildren.Any ())
			{
				return false;
			}

			FwElementBase fwContainer = (this.FwObject as FwElementBase);

			foreach (AecIfcCacheNode childNode in this.ATFCacheNode.AggregatedChildren)
			{
				if (typesFilterIn?.Any() == true && !typesFilterIn.Contains(childNode.IfcType))
				{
					continue;
				}
				
				FwElementBase fwElement = FwProductFactory.CreateProduct(childNode.StepId) as FwElementBase;
				if (fwElement != null)
				{
					fwElement.Container = fwContainer.Container;
					OpObjectBase opObject = OpObjectFactory.GetInstance().CreateObject(fwElement);
					// The child's container transformation is this object's container
					// transformation times this node's matrix, the same composition
					// GetImportPlacement uses.
					opObject.AtfContainerTransformation = this.ATFCacheNode.TransformationMatrix == null ? this.AtfContainerTransformation :
						this.AtfContainerTransformation * new Matrix3d(this.ATFCacheNode.TransformationMatrix);
					opObject.Import();
					OpImportController.SetObjectImported(opObject);
				}
			}

			// Aggregation children are re-pointed to this object's container, except inside
			// curtain walls.
			foreach (FwElementBase child in FwObject.AggregationChildren)
			{
				if (!(fwContainer is FwCurtainWall))
				{
					child.Container = fwContainer.Container;
				}
			}

			return true;
		}

		protected bool ImportAggregationsATF(string typeFilterIn)
		{
			IList<string> typesFilterIn = new List<string> { typeFilterIn };
			return ImportAggregationsATF(typesFilterIn);
		}


		/// <summary>
		/// Returns false with no cache node, or when building the block throws; in that case the
		/// transaction is aborted and the error logged. The node's matrix is applied before the
		/// container transformation, which equals transforming once by container times node.
		/// </summary>
		protected bool ImportGeometryAsMvBlockATF(IList<string> typesFilterOut = null)
		{
			if (this.ATFCacheNode == null)
			{
				return false;
			}

			Database db = HostApplicationServices.WorkingDatabase;
			TransactionManager tm = db.TransactionManager;
			using (var tr = tm.StartTransaction())
			{
				//Create geometry
				try
				{
					using (var opMvBlockImporter = new OpMvBlockImporter(ATFCacheNode, CounterType, typesFilterOut))
					{
						opMvBlockImporter.CreateMvBlockATF();
						AcadObjectId = opMvBlockImporter.AcadObjectId;
					}
				}
				catch (Exception xp)
				{
					tr.Abort();
					AecAtfLogger.LogException(xp, "MvBlock import Error");
					return false;
				}

				MultiViewBlockReference acadMVBlockReference = tr.GetObject(AcadObjectId, OpenMode.ForWrite) as MultiViewBlockReference;
				acadMVBlockReference.Description = GetImportName();

				if (this.ATFCacheNode.TransformationMatrix != null)
				{
					acadMVBlockReference.TransformBy(new Matrix3d(this.ATFCacheNode.TransformationMatrix));
				}

				// Skipped for identity, where it would change nothing.
				if (this.AtfContainerTransformation != Matrix3d.Identity)
				{
					acadMVBlockReference.TransformBy(this.AtfContainerTransformation);
				}

				tr.Commit();
				return true;
			}
		}

		protected bool ImportGeometryAsMvBlockATF(string typeFilterOut)
		{
			IList<string> typesFilterOut = new List<string> { typeFilterOut };
			return ImportGeometryAsMvBlockATF(typesFilterOut);
		}
		#endregion create mv block

		#region classification handling
		/// <summary>
		/// Matches exact runtime types only, so a subclass of a listed type gets kUnspecified and
		/// Undefined. Electric distribution points are recognised only under a 2xx schema. A null
		/// element also gives kUnspecified.
		/// </summary>
		protected enumIfcObjectClassification GetClassificationType(FwElementBase element, out kCounterType counterType)
		{
			enumIfcObjectClassification classification = enumIfcObjectClassification.kUnspecified;
			counterType = kCounterType.Undefined;
			if (element == null)
			{
				return classification;
			}

			if (element.GetType().Equals(typeof(FwDistributionChamberElement)))
			{
				classification = enumIfcObjectClassification.kIfcDistributionChamberElement;
				counterType = kCounterType.OpDistributionChamberElement;
			}
			else if (element.GetType().Equals(typeof(FwDistributionControlElement)))
			{
				classification = enumIfcObjectClassification.kIfcDistributionControlElement;
				counterType = kCounterType.OpDistributionControlElement;

			}
			else if (element.GetType().Equals(typeof(FwDistributionFlowElement)))
			{
				classification = enumIfcObjectClassification.kIfcDistributionFlowElement;
				counterType = kCounterType.OpDistributionFlowElement;
			}
			else if (element.GetType().Equals(typeof(FwEnergyConversionDevice)))
			{
				classification = enumIfcObjectClassification.kIfcEnergyConversionDevice;
				counterType = kCounterType.OpEnergyConversionDevice;
			}
			else if (OpUtils.IsSchema2xx() && element.GetType().Equals(typeof(FwElectricDistributionPoint)))
			{
				classification = enumIfcObjectClassification.kIfcElectricDistributionPoint;
				counterType = kCounterType.OpElectricDistributionPoint;
			}
			else if (element.GetType().Equals(typeof(FwFlowController)))
			{
				classification = enumIfcObjectClassification.kIfcFlowController;
				counterType = kCounterType.OpFlowController;
			}
			else if (element.GetType().Equals(typeof(FwFlowFitting)))
			{
				classification = enumIfcObjectClassification.kIfcFlowFitting;
				counterType = kCounterType.OpFlowFitting;
			}
			else if (element.GetType().Equals(typeof(FwFlowMovingDevice)))
			{
				classification = enumIfcObjectClassification.kIfcFlowMovingDevice;
				counterType = kCounterType.OpFlowMovingDevice;
			}
			else if (element.GetType().Equals(typeof(FwFlowSegment)))
			{
				classification = enumIfcObjectClassification.kIfcFlowSegment;
				counterType = kCounterType.OpFlowSegment;
			}
			else if (element.GetType().Equals(typeof(FwFlowStorageDevice)))
			{
				classification = enumIfcObjectClassification.kIfcFlowStorageDevice;
				counterType = kCounterType.OpFlowStorageDevice;
			}
			else if (element.GetType().Equals(typeof(FwFlowTerminal)))
			{
				classification = enumIfcObjectClassification.kIfcFlowTerminal;
				counterType = kCounterType.OpFlowTerminal;
			}
			else if (element.GetType().Equals(typeof(FwFlowTreatmentDevice)))
			{
				classification = enumIfcObjectClassification.kIfcFlowTreatmentDevice;
				counterType = kCounterType.OpFlowTreatmentDevice;
			}
			else if (element.GetType().Equals(typeof(FwDiscreteAccessory)))
			{
				classification = enumIfcObjectClassification.kIfcDiscreteAccessory;
				counterType = kCounterType.OpDiscreteAccessory;
			}
			else if (element.GetType().Equals(typeof(FwFastener)))
			{
				classification = enumIfcObjectClassification.kIfcFastener;
				counterType = kCounterType.OpFastener;
			}
			else if (element.GetType().Equals(typeof(FwMechanicalFastener)))
			{
				classification = enumIfcObjectClassification.kIfcMechanicalFastener;
				counterType = kCounterType.OpMechanicalFastener;
			}
			else if (element.GetType().Equals(typeof(FwPlate)))
			{
				classification = enumIfcObjectClassification.kIfcPlate;
				counterType = kCounterType.OpPlate;
			}
			else if (element.GetType().Equals(typeof(FwRailing)))
			{
				classification = enumIfcObjectClassification.kIfcRailing;
				counterType = kCounterType.OpRailing;
			}
			else if (element.GetType().Equals(typeof(FwRamp)))
			{
				classification = enumIfcObjectClassification.kIfcRamp;
				counterType = kCounterType.OpRamp;
			}
			else if (element.GetType().Equals(typeof(FwRoof)))
			{
				classification = enumIfcObjectClassification.kIfcRoof;
				counterType = kCounterType.OpRoof;
			}
			else if (element.GetType().Equals(typeof(FwStair)))
			{
				classification = enumIfcObjectClassification.kIfcStair;
				counterType = kCounterType.OpStair;
			}
			else if (element.GetType().Equals(typeof(FwBuildingElementPart)))
			{
				classification = enumIfcObjectClassification.kIfcBuildingElementPart;
				counterType = kCounterType.OpBuildingElementPart;
			}
			else if (element.GetType().Equals(typeof(FwFooting)))
			{
				classification = enumIfcObjectClassification.kIfcFooting;
				counterType = kCounterType.OpFooting;
			}
			else if (element.GetType().Equals(typeof(FwPile)))
			{
				classification = enumIfcObjectClassification.kIfcPile;
				counterType = kCounterType.OpPile;
			}
			else if (element.GetType().Equals(typeof(FwBuildingElementProxy)))
			{
				classification = enumIfcObjectClassification.kIfcBuildingElementProxy;
				counterType = kCounterType.OpBuildingElementProxy;
			}
			else if (element.GetType().Equals(typeof(FwCovering)))
			{
				classification = enumIfcObjectClassification.kIfcCovering;
				counterType = kCounterType.OpCovering;
			}
			else if (element.GetType().Equals(typeof(FwDistributionElementBase)))
			{
				classification = enumIfcObjectClassification.kIfcDistributionElement;
				counterType = kCounterType.OpDistributionElement;
			}
			else if (element.GetType().Equals(typeof(FwElementAssembly)))
			{
				classification = enumIfcObjectClassification.kIfcElementAssembly;
				counterType = kCounterType.OpElementAssembly;
			}

			else if (element.GetType().Equals(typeof(FwFurnishingElement)))
			{
				classification = enumIfcObjectClassification.kIfcFurnishingElement;
				counterType = kCounterType.OpFurnishingElement;
			}
			else if (element.GetType().Equals(typeof(FwTransportElement)))
			{
				classification = enumIfcObjectClassification.kIfcTransportElement;
				counterType = kCounterType.OpTransportElement;
			}

			return classification;
		}

		protected enumIfcObjectClassification GetClassificationType(FwElementBase element)
		{
			kCounterType counterType = kCounterType.Undefined;
			return GetClassificationType(element, out counterType);
		}

		/// <summary>
		/// kUnspecified and invalid object ids do nothing. Only AEC entities are changed, and the
		/// classification is added only if it is not already attached, so repeated calls do not add
		/// duplicates.
		/// </summary>
		protected void SetClassification(enumIfcObjectClassification enClassification)
		{
			if (enumIfcObjectClassification.kUnspecified == enClassification)
			{
				return;
			}

			Database db = HostApplicationServices.WorkingDatabase;
			TransactionManager tm = db.TransactionManager;

			if (OpUtils.IsValidObjectId(AcadObjectId))
			{
				using (Transaction tr = tm.StartTransaction())
				{
					DBObject dbObject = tm.GetObject(AcadObjectId, OpenMode.ForWrite);
					if (dbObject is Aec.DatabaseServices.Entity)
					{
						Aec.DatabaseServices.Entity entity = dbObject as Aec.DatabaseServices.Entity;
						ObjectId classificationId = ObjectId.Null;
						if (OpIfcObjectClassification.Create(enClassification, out classificationId))
						{
							if (OpUtils.IsValidObjectId(classificationId) && !entity.Classifications.Contains(classificationId))
							{
								entity.Classifications.Add(classificationId);
							}
						}
					}
					tr.Commit();
				}
			}
		}

		protected void SetClassification()
		{
			enumIfcObjectClassification enClassification = GetClassificationType(FwObject as FwElementBase);
			SetClassification(enClassification);
		}
		#endregion

		#region create display properties, which can be shared by style or entity
		/// <summary>
		/// Under ATF it builds the block from the ATF body by GlobalId. Any exception is logged and
		/// it falls back to the framework body representation, which is also the only path without
		/// ATF.
		/// </summary>
		protected virtual ObjectId CreateBlockTableForDisplayOverride()
		{
			ObjectId bdDef;

			if (UseATF)
			{
				try
				{
					bdDef = OpGeometryFactory.GetInstance().CreateBlockDefFromAtfBody(FwObject.GlobalId);
					OpAtfUtils.LogSuccessAtfTranslation(FwObject);
					return bdDef;
				}
				catch (Exception xp)
				{
					AecAtfLogger.LogException(xp);
					AecAtfLogger.LogError("Block processing ERROR. Fall back to QUALENIX. {0}", OpAtfUtils.ObjectAsString(FwObject));
				}
			}

			bdDef = OpGeometryFactory.GetInstance().CreateBlockDefFromFwRepresentation(FwObject.BodyRepresentation);
			return bdDef;
		}
		#endregion

		#region Right Hand Rule
		public bool IsRightHandRule()
		{
			return IsRightHandRule(AcadObjectId);
		}

		protected ObjectId GetStandardDisplayRep()
		{
			return OpUtils.GetStandardDisplayRep(AcadObjectId);
		}
		/// <summary>
		/// A null id or any exception counts as right-handed, so callers treat unknown cases as
		/// unmirrored.
		/// </summary>
		private bool IsRightHandRule(ObjectId objectId)
		{
			try
			{
				if (objectId.IsNull)
				{
					return true;
				}
				Entity entity = objectId.GetObject(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Entity;
				return IsRightHandRule(entity.Ecs);
			}
			catch (System.Exception ex)
			{
				AppLogger.LogException(ex);
			}
			return true;
		}

		/// <summary>
		/// Normalises the axes and checks X × Y against Z. Identity gives (1,0,0) × (0,1,0) =
		/// (0,0,1), so true. A frame whose Z is (0,0,-1) gives false.
		/// </summary>
		private bool IsRightHandRule(Matrix3d matx)
		{
			try
			{
				Matrix3d m = matx;
				Vector3d XAxis = m.CoordinateSystem3d.Xaxis;
				Vector3d YAxis = m.CoordinateSystem3d.Yaxis;
				Vector3d ZAxis = m.CoordinateSystem3d.Zaxis;
				Point3d origin = m.CoordinateSystem3d.Origin;
				if (XAxis.Length > 0)
				{
					XAxis = XAxis.GetNormal();
				}
				if (YAxis.Length > 0)
				{
					YAxis = YAxis.GetNormal();
				}
				if (ZAxis.Length > 0)
				{
					ZAxis = ZAxis.GetNormal();
				}
				Vector3d cross = XAxis.CrossProduct(YAxis);
				return cross.Equals(ZAxis);
			}
			catch (System.Exception ex)
			{
				AppLogger.LogException(ex);
			}
			return true;
		}
		#endregion 

		public void RemovePropSetInStyleCreation(ObjectId objid)
		{
			OpPropertySetUtils.RemovePropertySetInObjects(objid);
		}
	}
}
