using System;
using System.Collections.Generic;

using res = Autodesk.Aec.Ifc.Interop.res;

using Autodesk.AutoCAD.DatabaseServices;
using acDB = Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;

using AecDb = Autodesk.Aec.DatabaseServices;

using fr = Autodesk.Aec.Ifc.FrameWork;
using fc = Autodesk.Aec.Ifc.Customized;
using ut = Autodesk.Aec.Ifc.Interop.Utils;
using ct = Autodesk.Aec.Ifc.Interop.CacheManagement;
using ht = Autodesk.Aec.Ifc.Interop;
using cm = Autodesk.Aec.Ifc.Common;

using Autodesk.Aec.Ifc.Interop.Controllers;

namespace Autodesk.Aec.Ifc.Interop
{
	internal class OpSiteGeometry : OpProductBase, ct.ICacheableExportFactory
	{
		public OpSiteGeometry(ObjectId id, Matrix3d transformation)
			: base(id, transformation)
		{
			CounterType = kCounterType.OpSiteGeometry;
		}
		public OpSiteGeometry(fr.FwProductBase obj)
			: base(obj)
		{
			CounterType = kCounterType.OpSiteGeometry;
		}
		public OpSiteGeometry(fr.AecIfcCacheNode cacheNode)
			: base(cacheNode)
		{
			CounterType = kCounterType.OpSiteGeometry;
		}

		public override void Export(bool generateFwObject)
		{
			if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
			{
				cm::AppLogger.LogDebug("Import/Export cancelled");
				return;
			}
			bool fatalError = false;
			int warningCount = cm.AppLogger.GetMessageStackWarningCount();
			try
			{
				acDB.Database currentDatabase = acDB.HostApplicationServices.WorkingDatabase;
				acDB.TransactionManager tm = currentDatabase.TransactionManager;

				if (Container == null)
					throw new fr.FwException("Null Container");
				if (!(Container is OpSite))
					throw new fr.FwException("Container is not OpSite");

				if (Container.FwObject == null)
					throw new fr.FwException("Null FwObject container");
				if (!(Container.FwObject is fr.FwSite))
					throw new fr.FwException("FwObject Container is not FwSite");

				fr::FwCoordinate currentOrigin = OpUtils.AcadCoord3dToFwCoord(m_transformation.CoordinateSystem3d);
				IList<fr::FwGeometry> geometryList = fc::CmStream.GetBody(AcadObjectId, OpObjectConfigManager.GetInstance().DispRepSetId, currentOrigin);
				if (geometryList.Count == 0)
				{
					string errMsg = String.Format(ht::res.AecIfcInteropCommon.MSG_ERR_NO_GEOMETRY_FROM_STREAM, AcadObjectId);
					throw new fr.FwException(errMsg);
				}
				fr.FwSite fwSite = Container.FwObject as fr.FwSite;
				fr.FwGeneralPresentation presentationData = GetPresentation();
				fr.FwPresentationStyle fwPresentationStyle = new fr::FwPresentationStyle(presentationData.Colour, fr.enumPresentationStyleType.eSURFACE);
				foreach (fr::FwGeometry fwGeo in geometryList)
				{
					fwGeo.AddPresentationStyle(fwPresentationStyle);
					fwSite.BodyRepresentationAdd(fwGeo);
				}

				string fwobjectId = String.Empty;
				FwObject = new fr.FwGenericElement(ref fwobjectId, ref fwobjectId);

				if (fwSite.Layer == null
				   && fwSite.BodyRepresentation != null)
				{
					using (tm.StartTransaction())
					{
						Entity entity = tm.GetObject(AcadObjectId, OpenMode.ForRead) as Entity;
						fr::FwLayer assignedLayer = OpLayerController.GetInstance().GetFwLayer(entity.LayerId, this);
						if (assignedLayer.AssignedRepresentations.Contains(fwSite.BodyRepresentation) == false)
						{
							assignedLayer.AssignedRepresentations.Add(fwSite.BodyRepresentation);
							if (assignedLayer.GetOdIfcLineNumber() == UInt64.MinValue)
								assignedLayer.Generate();
							else
								assignedLayer.UpdateRepresentationToLayer(fwSite.BodyRepresentation);
							fwSite.Layer = assignedLayer;
						}
					}

				}
			}
			catch (OutOfMemoryException ex)
			{
				cm::AppLogger.LogError("System.OutOfMemoryException");
				cm::AppLogger.LogException(ex);
				fatalError = true;
			}
			catch (System.Runtime.InteropServices.SEHException ex)
			{
				cm::AppLogger.LogError("System.Runtime.InteropServices.SEHException");
				cm::AppLogger.LogException(ex);
				fatalError = true;
			}
#if !DEBUG
			catch (fr::FwException ex)
			{
				cm::AppLogger.LogException(ex);
				string errMsg = String.Format(res::AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_EXCEPTION, "OpSiteGeometry", AcadObjectId);
				errMsg += Environment.NewLine;
				cm::AppLogger.LogError(errMsg);
			}
			catch (Exception ex)
			{
				cm::AppLogger.LogException(ex);
				string errMsg = String.Format(res::AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_SYSTEM_EXCEPTION, "OpSiteGeometry", AcadObjectId);
				errMsg += Environment.NewLine;
				cm::AppLogger.LogError(errMsg);
			}
#endif
			finally
			{
				if (fatalError)
				{
					cm::AppLogger.LogError("Exiting operation");
					IStatefulContoller controller = OpDefaultStateController.GetInstance().GetActiveController();
					if (controller != null)
						controller.SetState(ControllerState.Stopped);
				}
				if (warningCount != cm::AppLogger.GetMessageStackWarningCount())
				{
					string errMsg = String.Format(ht::res.AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_WARNING, "OpSiteGeometry", AcadObjectId);
					errMsg += Environment.NewLine;
					cm::AppLogger.LogWarning(errMsg);
				}
			}
		}

		public override void Import()
		{
			if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
			{
				cm::AppLogger.LogDebug("Import/Export cancelled");
				return;
			}
			bool fatalError = false;
			int warningCount = cm.AppLogger.GetMessageStackWarningCount();
			List<ObjectId> atfSiteIds = new List<ObjectId>();
			try
			{
				if (UseATF)
				{
					foreach (fr.AecIfcCacheNode bodyGeometryNode in ATFCacheNode.GetBodies())
					{
						acDB.Database currentDatabase = acDB.HostApplicationServices.WorkingDatabase;
						acDB.TransactionManager tm = currentDatabase.TransactionManager;
						using (acDB.Transaction tr = tm.StartTransaction())
						{
							using (OpMvBlockImporter mvBlockImporter = new OpMvBlockImporter(bodyGeometryNode, CounterType))
							{
								mvBlockImporter.CreateMvBlockATF();
								AcadObjectId = mvBlockImporter.AcadObjectId;
							}

							AecDb.MultiViewBlockReference acadSiteRef = tm.GetObject(AcadObjectId, OpenMode.ForWrite) as AecDb.MultiViewBlockReference;
							(acadSiteRef as AecDb.Entity).Description = GetImportName();

							if (ATFCacheNode.TransformationMatrix != null)
							{
								acadSiteRef.TransformBy(new Matrix3d(ATFCacheNode.TransformationMatrix));
							}

							tr.Commit();
						}
						atfSiteIds.Add(AcadObjectId);
						SetClassification(ut::enumIfcObjectClassification.kIfcSiteGeometry);
					}
					OpAtfUtils.LogSuccessAtfTranslation(ATFCacheNode);
					return;
				}
			}
			catch (Exception ex)
			{
				// the fall back imports all the bodies again
				foreach (ObjectId atfSiteId in atfSiteIds)
				{
					AcadObjectId = atfSiteId;
					RemoveObject();
				}
				AcadObjectId = ObjectId.Null;
				if (FwObject == null)
					FwObject = fr.FwProductFactory.CreateProduct(ATFCacheNode.StepId);
				fr::AecAtfLogger.LogException(ex, "Site processing ERROR. Fall back to QUALENIX. {0}", OpAtfUtils.ObjectAsString(ATFCacheNode));
			}

			try
			{
				FwObject.Retrieve();
				PreImportValidation();

				if (!(FwObject is fr::FwSite))
				{
					string errMsg = String.Format(ht::res.AecIfcInteropCommon.MSG_WARNING_UNSUPPORTED_PRODUCT, FwObject.ObjectType, FwObject.GetOdIfcLineNumber());
					errMsg += Environment.NewLine;
					throw new fr.FwException(errMsg);
				}

			if (FwObject.BodyRepresentation == null
				|| FwObject.BodyRepresentation.GeometryList.Count == 0)
				{
					// Nothing to import
					return;
				}

				// create a dummy FwBuildingElementProxy
				foreach (fr::FwGeometry fwGeo in FwObject.BodyRepresentation.GeometryList)
				{
					string guid = OpGuidGenerator.GenerateGUID(ObjectId.Null);
					string name = string.Empty;
					fr::FwProductBase dummyObj = new fr::FwBuildingElementProxy(ref guid, ref name);
					fr::FwCoordinate localOrigin =
						new fr::FwCoordinate(new fr::FwPoint(0.0, 0.0, 0.0),
											 new fr::FwVector(1.0, 0.0, 0.0),
											 new fr::FwVector(0.0, 1.0, 0.0),
											 new fr::FwVector(0.0, 0.0, 1.0));
					dummyObj.Placement = new fr::FwPlacement(ref localOrigin);
					fr::FwRepresentation fwRep = new fr::FwRepresentation("Body");
					fwRep.GeometryList.Add(fwGeo);
					dummyObj.GeoRep = new List<fr::FwRepresentation>();
					dummyObj.GeoRep.Add(fwRep);

					IList<Type> forbiddenEntityTypes = new List<Type>();

					using (OpMvBlockImporter mvBlockImporter = new OpMvBlockImporter(dummyObj, CounterType, forbiddenEntityTypes))
					{
						mvBlockImporter.CreateMvBlock();
						AcadObjectId = mvBlockImporter.AcadObjectId;
						SetClassification(ut::enumIfcObjectClassification.kIfcSiteGeometry);
					}
				}
				return;
			}
			catch (OutOfMemoryException ex)
			{
				cm::AppLogger.LogError("System.OutOfMemoryException");
				cm::AppLogger.LogException(ex);
				fatalError = true;
			}
			catch (System.Runtime.InteropServices.SEHException ex)
			{
				string errorCode = string.Format("System.Runtime.InteropServices.SEHException {0}:{1}", ex.ErrorCode, ex.Message);
				cm::AppLogger.LogError(errorCode);
				cm::AppLogger.LogException(ex);
				fatalError = true;
			}
#if !DEBUG
			catch (fr::FwException ex)
			{
				cm::AppLogger.LogException(ex);
				string errMsg = String.Format(res::AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_EXCEPTION, "OpSiteGeometry", FwObject.GetOdIfcLineNumber());
				errMsg += Environment.NewLine;
				cm::AppLogger.LogError(errMsg);
			}
			catch (Exception ex)
			{
				cm::AppLogger.LogException(ex);
				string errMsg = String.Format(res::AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_SYSTEM_EXCEPTION, "OpSiteGeometry", FwObject.GetOdIfcLineNumber());
				errMsg += Environment.NewLine;
				cm::AppLogger.LogError(errMsg);
			}
#endif
			finally
			{
				if (fatalError)
				{
					cm::AppLogger.LogError("Exiting operation");
					IStatefulContoller controller = OpDefaultStateController.GetInstance().GetActiveController();
					if (controller != null)
						controller.SetState(ControllerState.Stopped);
				}

				if (warningCount != cm.AppLogger.GetMessageStackWarningCount())
				{
					string errMsg = String.Format(res::AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_WARNING, "OpSiteGeometry", FwObject.GetOdIfcLineNumber());
					errMsg += Environment.NewLine;
					cm::AppLogger.LogWarning(errMsg);
				}
			}
		}

		public ct::ICacheable CreateCachedObjectForExport(ct::IKey key)
		{
			acDB.Database currentDatabase = acDB.HostApplicationServices.WorkingDatabase;
			acDB.TransactionManager tm = currentDatabase.TransactionManager;
			if (!(key is ct.OpKeyStyleExportBase))
				return null;
			ct.OpKeyStyleExportBase keyClassTag = key as ct.OpKeyStyleExportBase;

			IList<fr.FwGeometry> fwGeometryCollection = new List<fr.FwGeometry>();
			using (acDB.Transaction tr = tm.StartTransaction())
			{
				acDB.DBObject dbObj = tm.GetObject(keyClassTag.StyleId, OpenMode.ForRead);
				if (dbObj is AecDb.MultiViewBlockDefinition)
				{
					AecDb.MultiViewBlockDefinition siteBlockDef = dbObj as AecDb.MultiViewBlockDefinition;

					foreach (acDB.ObjectId btrId in siteBlockDef.GetAllBlocksReferenced())
					{
						acDB.BlockTableRecord curBtr = btrId.GetObject(OpenMode.ForRead) as acDB.BlockTableRecord;
						foreach (ObjectId objId in curBtr)
						{
							fr.FwCoordinate currentOrigin = new fr::FwCoordinate(new fr::FwPoint(0.0, 0.0, 0.0),
																				 new fr::FwVector(1.0, 0.0, 0.0),
																				 new fr::FwVector(0.0, 1.0, 0.0),
																				 new fr::FwVector(0.0, 0.0, 1.0));

							IList<fr::FwGeometry> geometryList = fc::CmStream.GetBody(objId, OpObjectConfigManager.GetInstance().DispRepSetId, currentOrigin);
							foreach (fr::FwGeometry fwGeo in geometryList)
							{
								if (fwGeo != null)
									fwGeometryCollection.Add(fwGeo);
							}
						}
					}
				}
				tr.Commit();
			}

			if (fwGeometryCollection.Count == 0 )
			{
				string objDescr = String.Format("AecDb.MultiViewBlockDefinition [{0}]", keyClassTag.StyleId);
				string errMsg = String.Format(res::AecIfcInteropCommon.MSG_ERR_NO_GEOMETRY_FROM_STREAM, objDescr ); 
				throw new fr::FwException(errMsg);
			}

			fr.FwRepresentation bodyRep = new fr.FwRepresentation("Body");
			bodyRep.GeometryList = fwGeometryCollection;
			fr::FwCoordinate repMapOrigin = new fr::FwCoordinate(new fr::FwPoint(0.0, 0.0, 0.0),
																 new fr::FwVector(1.0, 0.0, 0.0),
																 new fr::FwVector(0.0, 1.0, 0.0),
																 new fr::FwVector(0.0, 0.0, 1.0));
			fr::FwRepresentationMap repMap = new fr::FwRepresentationMap(repMapOrigin, bodyRep);
			repMap.Generate();

			fr.FwRepresentationMap exportedRepMap = repMap.CreateFwHandle();

			ct.ICacheable cachedObject = new OpCachedSiteGeometryExport(key, exportedRepMap);

			return cachedObject;
		}
	}
}
