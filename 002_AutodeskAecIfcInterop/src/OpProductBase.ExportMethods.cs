/*
 * Builds the IFC body geometry for a drawing object and copies the IFC attributes Tag,
 * Description, ApplicableOccurrence and ElementType between AEC property sets and framework
 * objects. GetBodyRepresentation creates a product converter through the object factory and runs
 * its export. It takes the product's body, adds slab fascia and soffit geometry, and otherwise
 * merges the bodies of aggregated children. It then moves the geometry into the caller's ECS, and
 * falls back to a B-rep body from CmStream when nothing usable comes out. The attribute methods
 * find a property-set definition named from s_objAttrPPSetPrefix and the IFC type. On export they
 * copy values from that property set into the framework object; on import they copy the other way,
 * from either the framework style or the ATF cache node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rx = Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Customized;
using Autodesk.Aec.Ifc.Interop.Utils;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.FrameWork;
using DictionaryRecord = Autodesk.Aec.DatabaseServices.DictionaryRecord;

namespace Autodesk.Aec.Ifc.Interop
{
	public abstract partial class OpProductBase : OpObjectBase, ILayerFactoryAdapter, IValidateStyle
	{
		#region generating frameworks from object database
		#region Get body and fascia representation
		/// <summary>
		/// Tries, in order: the exported product's own body (plus fascia for slabs), then the
		/// merged bodies of its aggregation children, then the CmStream B-rep. Each of the first
		/// two is moved into the ECS frame. Returns null only if all three yield nothing.
		/// </summary>
		public static FwRepresentation GetBodyRepresentation(ObjectId id, Matrix3d ecs, Database db, OpSpatialContainerBase container)
		{
			FwRepresentation returnRep = null;
			// The object is created with an identity transformation. The cast gives null for
			// converters that are not products, and then the code goes straight to the B-rep
			// fallback.
			OpProductBase opProduct = OpObjectFactory.GetInstance().CreateObject(id, Matrix3d.Identity, db.TransactionManager, true, container) as OpProductBase;

			if (opProduct != null)
			{
                opProduct.Container = container;
                opProduct.Export(false);

				FwProductBase fwProduct = opProduct.FwObject;
				if (fwProduct != null)
				{
					returnRep = fwProduct.BodyRepresentation;
				}

				//Get fascia
				if ((opProduct is OpSlab == true) || (opProduct is OpRoofSlab == true))
				{
					if (null != returnRep)
					{
						OpSlab opSlab = opProduct as OpSlab;
						IList<FwGeometry> fascias = opSlab.GetFasciaAndSoffitGeometry();
						if (fascias != null)
						{
							foreach (FwGeometry fascia in fascias)
							{
								returnRep.GeometryList.Add(fascia);
							}
						}
					}
				}

				//if not a valid body representation, try to find the body geometry from the spatial children
				if (null == returnRep && fwProduct != null)
				{
					// The merged representation uses the identifier "BODY" and holds the
					// children's geometry objects themselves, not transformed copies.
					FwRepresentation rep = new FwRepresentation("BODY");
					foreach (FwObjectBase child in opProduct.FwObject.AggregationChildren)
					{
						FwProductBase childProd = child as FwProductBase;
						if (childProd != null)
						{
							FwRepresentation childRep = childProd.BodyRepresentation;
							if (null != childRep)
							{
								foreach (FwGeometry geo in childRep.GeometryList)
								{
									rep.GeometryList.Add(geo);
								}
							}
						}
					}

					// If no child has any body geometry, returnRep stays null, so the B-rep
					// fallback below runs.
					if (rep.GeometryList.Count != 0)
					{
						returnRep = rep;
					}
				}

				if (null != returnRep)
				{
					try
					{
						// ecs : model matrix, Csm
						// mx0 : object placement, Csc
						Matrix3d mx2 = ecs;
						Matrix3d mx0 = OpUtils.FwCoordToAcadMatrix3d(fwProduct.Placement.RelativePlacement);

						// mx3 : Csm^(-1) * Csc, to keep the original object relative position unchanged
						Matrix3d mx3 = ecs.Inverse().PostMultiplyBy(mx0);

						List<FwGeometry> newGeoList = new List<FwGeometry>();
						foreach (var item in returnRep.GeometryList)
						{
							// Transform can return several geometries for one input item, which is
							// why AddRange is used.
							newGeoList.AddRange(OpGeometryFactory.GetInstance().Transform(item, mx3));
						}

						returnRep.GeometryList = newGeoList;
					}
					catch (ArgumentException)
					{
						returnRep = null;
					}
					catch (FwException)
					{
						returnRep = null;
					}
				}
			}

			if (null == returnRep)
			{
				returnRep = GetBrepBodyRepresentation(id, ecs);
			}

			return returnRep;
		}

		/// <summary>
		/// Returns null when CmStream gives no geometry for the configured display rep set. This
		/// keeps the caller's null test meaningful. The identifier here is "Body", not "BODY".
		/// </summary>
		private static FwRepresentation GetBrepBodyRepresentation(ObjectId id, Matrix3d ecs)
		{
			FwRepresentation newRep = null;

			// Convert ECS to FwCoordinate
			FwCoordinate refCoord = OpUtils.AcadCoord3dToFwCoord(ecs.CoordinateSystem3d);

			IList<FwGeometry> theGeo = CmStream.GetBody(id, OpObjectConfigManager.GetInstance().DispRepSetId, refCoord);

			if (theGeo != null && theGeo.Count != 0)
			{
				newRep = new FwRepresentation("Body");
				newRep.GeometryList = theGeo;
			}

			return newRep;
		}
		#endregion
		#endregion

		#region attribute exports
		/// <summary>
		/// Property names looked up in the object-attribute property-set definition.
		/// </summary>
		public static readonly String s_propTag = "Tag";
		public static readonly String s_propDesc = "Description";
		public static readonly String s_propApplicableOccurence = "ApplicableOccurence";
		public static readonly String s_propElementType = "ElementType";

		/// <summary>
		/// Export direction: copies Tag and Description from the property set into an
		/// FwElementBase. A non-string Tag value still sets Tag, to an empty string. Description is
		/// changed only when it is non-empty. Any early return (null object, invalid definition id,
		/// no database) also skips the base call.
		/// </summary>
		protected override void setAttributes(ObjectId idPPsetDef, DBObject aecObject, FwObjectBase fwObject)
		{
			if (null == aecObject)
			{
				return;
			}

			if (!OpUtils.IsValidObjectId(idPPsetDef))
			{
				return;
			}

			Database db = aecObject.Database;
			if (null == db)
			{
				return;
			}

			if (fwObject is FwElementBase)
			{
				FwElementBase element = fwObject as FwElementBase;
				if (null == element)
				{
					return;
				}
				Object obj = OpPropertySetUtils.GetPropertyData(db, aecObject, idPPsetDef, s_propTag);
				if (null != obj)
				{
					String val = String.Empty;
					if (obj is String)
					{
						val = obj as String;
					}
					element.Tag = val;
				}

				obj = OpPropertySetUtils.GetPropertyData(db, aecObject, idPPsetDef, s_propDesc);
				if (null != obj)
				{
					String val = String.Empty;
					if (obj is String)
					{
						val = obj as String;
					}
					if (val != String.Empty)
					{
						element.Description = val;
					}
				}
			}
			base.setAttributes(idPPsetDef, aecObject, fwObject);
		}

		/// <summary>
		/// Import direction: writes the element's Tag into the property set. A null Tag is skipped,
		/// but an empty one is written. Only Tag is handled here; the rest is left to the base
		/// class.
		/// </summary>
		protected override void getAttributes(ObjectId idPPsetDef, DBObject aecObject, FwObjectBase fwObject)
		{
			if (null == aecObject)
			{
				return;
			}

			if (!OpUtils.IsValidObjectId(idPPsetDef))
			{
				return;
			}

			Database db = aecObject.Database;
			if (null == db)
			{
				return;
			}

			if (fwObject is FwElementBase)
			{
				FwElementBase element = fwObject as FwElementBase;
				if (null != element)
				{
					String val = element.Tag;
					if (val != null)
					{
						OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propTag, val);
					}
				}
			}
			base.getAttributes(idPPsetDef, aecObject, fwObject);
		}

		/// <summary>
		/// The property-set definition name is the prefix followed by " [" + sIfcType + "]". For
		/// sIfcType "IfcWallType" it ends in " [IfcWallType]". If no definition has that name,
		/// nothing is exported.
		/// </summary>
		protected void ExportStyleAttributes(String sIfcType, DictionaryRecord dictRec, FwStyleBase fwObject)
		{
			Database db = dictRec.Database;
			if (null == db)
			{
				return;
			}

			if (null == fwObject)
			{
				return;
			}

			if (null == dictRec)
			{
				return;
			}

			String PPName = s_objAttrPPSetPrefix + " [" + sIfcType + "]";
			ObjectId idPpsetDef = OpPropertySetUtils.GetPropertySetDef(db, PPName);
			if (!OpUtils.IsValidObjectId(idPpsetDef))
			{
				return;
			}

			setStyleAttributes(idPpsetDef, dictRec, fwObject);
		}

		/// <summary>
		/// A present Tag is always assigned (empty if not a string). ApplicableOccurrence and
		/// ElementType change only for non-empty strings, so values the style already holds are
		/// kept otherwise.
		/// </summary>
		protected virtual void setStyleAttributes(ObjectId idPPsetDef, DictionaryRecord dictRec, FwStyleBase fwStyle)
		{
			if (null == dictRec)
			{
				return;
			}

			if (!OpUtils.IsValidObjectId(idPPsetDef))
			{
				return;
			}

			Database db = dictRec.Database;
			if (null == db)
			{
				return;
			}

			if (null == fwStyle)
			{
				return;
			}

			Object obj = OpPropertySetUtils.GetPropertyData(db, dictRec, idPPsetDef, s_propTag);
			if (null != obj)
			{
				String val = String.Empty;
				if (obj is String)
				{
					val = obj as String;
				}
				fwStyle.Tag = val;
			}

			obj = OpPropertySetUtils.GetPropertyData(db, dictRec, idPPsetDef, s_propApplicableOccurence);
			if (null != obj)
			{
				String val = String.Empty;
				if (obj is String)
				{
					val = obj as String;
				}
				if (val != String.Empty)
				{
					fwStyle.ApplicableOccurrence = val;
				}
			}

			obj = OpPropertySetUtils.GetPropertyData(db, dictRec, idPPsetDef, s_propElementType);
			if (null != obj)
			{
				String val = String.Empty;
				if (obj is String)
				{
					val = obj as String;
				}
				if (val != String.Empty)
				{
					fwStyle.ElementType = val;
				}
			}
		}
		#endregion

		#region attributes import
		/// <summary>
		/// Import counterpart of ExportStyleAttributes. It bails out when the source for the active
		/// path is missing (the cache node's style under ATF, otherwise fwStyle). It creates the
		/// property set on the style before any value is written.
		/// </summary>
		protected void ImportStyleAttributes(String sIfcType, DictionaryRecord dictRec, FwStyleBase fwStyle)
		{
			Database db = dictRec.Database;
			if (db == null)
			{
				return;
			}

			if ((UseATF && ATFCacheNode?.Style == null) || (!UseATF && fwStyle == null))
			{
				return;
			}

			if (null == dictRec)
			{
				return;
			}

			string PPName = s_objAttrPPSetPrefix + " [" + sIfcType + "]";
			ObjectId idPpsetDef = OpPropertySetUtils.GetPropertySetDef(db, PPName);

			if (!OpUtils.IsValidObjectId(idPpsetDef))
			{
				return;
			}

			OpPropertySetUtils.CreatePropertySet(db, dictRec, idPpsetDef);

            // The ATF path is used unless the StyleAttributes fallback flag is on. Only that path
            // also imports the cached style properties.
            if (UseATF && !FwUtils.IsFallbackFlagOn(FallbackFlags.StyleAttributes))
            {
                getStyleAttributesATF(idPpsetDef, dictRec);
                ImportPropertiesAtf(dictRec.Id, ATFCacheNode.Style);
            }
            else
            {
                getStyleAttributes(idPpsetDef, dictRec, fwStyle);
            }
        }

		/// <summary>
		/// Writes every cached style attribute under its own name, not just the three named
		/// constants, and logs each id, name and value.
		/// </summary>
		protected virtual void getStyleAttributesATF(ObjectId idPPsetDef, DictionaryRecord styleRec)
		{
			if (styleRec == null)
			{
				return;
			}

            // Stops when the cache node has no style, or the style has no attributes.
            if (ATFCacheNode.Style?.GetAttributes()?.Any() != true)
            {
                return;
            }
		
            if (!OpUtils.IsValidObjectId(idPPsetDef))
            {
                return;
            }

            Database db = styleRec.Database;
            if (db == null)
            {
                return;
            }

            foreach (var attr in ATFCacheNode.Style.GetAttributes())
            {
                OpPropertySetUtils.SetPropertyData(db, styleRec, idPPsetDef, attr.Name, attr.Value);
                AecAtfLogger.LogMessage($"\t StyleAttribute id: '{attr.Id,-30}' name: '{attr.Name,-30}' value: '{attr.Value}' ");
            }		 
		}

		/// <summary>
		/// Writes ApplicableOccurrence, Tag and ElementType from the framework style. Null values
		/// are skipped, while empty strings are written.
		/// </summary>
		protected virtual void getStyleAttributes(ObjectId idPPsetDef, DictionaryRecord dictRec, FwStyleBase fwStyle)
		{
			if (dictRec == null)
			{
				return;
			}

			if (!OpUtils.IsValidObjectId(idPPsetDef))
			{
				return;
			}

			Database db = dictRec.Database;
			if (null == db)
			{
				return;
			}

			if (fwStyle != null)
			{
				string applicableOccurrence = fwStyle.ApplicableOccurrence;
				if (applicableOccurrence != null)
				{
					OpPropertySetUtils.SetPropertyData(db, dictRec, idPPsetDef, s_propApplicableOccurence, applicableOccurrence);
				}

				string tag = fwStyle.Tag;
				if (tag != null)
				{
					OpPropertySetUtils.SetPropertyData(db, dictRec, idPPsetDef, s_propTag, tag);
				}

				string elementType = fwStyle.ElementType;
				if (elementType != null)
				{
					OpPropertySetUtils.SetPropertyData(db, dictRec, idPPsetDef, s_propElementType, elementType);
				}
			}
		}
		#endregion

		#region validate style during export - use virtual for qualenix and atf specific implementation
		/// <summary>
		/// The default finds no style. Product types override these two methods to return a
		/// matching style id.
		/// </summary>
		public virtual ObjectId validateStyleATF()
		{
			return ObjectId.Null;
		}

		public virtual ObjectId validateStyle(FwStyleBase style)
		{
			return ObjectId.Null;
		}

        #endregion
    }
}
