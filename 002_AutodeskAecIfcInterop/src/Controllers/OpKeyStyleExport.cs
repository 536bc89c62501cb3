using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.Structural.DatabaseServices;
using Autodesk.Aec.DatabaseServices;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;

namespace Autodesk.Aec.Ifc.Interop.Controllers {
	/// <summary>
	/// The definition of OpKeyStyleExport class
	/// </summary>
	public class OpKeyStyleExport : OpDictionaryKeyBase {
		private ObjectId m_StyleId;

		/// <summary>
		/// Get the style id
		/// </summary>
		public ObjectId StyleId {
			get { return m_StyleId; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="styleId">The style's object id</param>
		public OpKeyStyleExport(ObjectId styleId) {
			m_StyleId = styleId;
		}

		/// <summary>
		/// Override the equals function
		/// </summary>
		/// <param name="obj">The compared OpKeyStyleExport object</param>
		/// <returns>True for equal and false not</returns>
		public override bool Equals(object obj) {
			if (obj == null)
				return false;

			if (!(obj is OpKeyStyleExport))
				return false;

			OpKeyStyleExport key = obj as OpKeyStyleExport;

			if (StyleId != key.StyleId)
				return false;

			return true;
		}

		/// <summary>
		/// Override the GetHashCode function
		/// </summary>
		/// <returns>The claculated hashcode</returns>
		public override int GetHashCode() {
			return StyleId.GetHashCode();
		}
	}

	/// <summary>
	/// The definition of OpKeyClassificationExport class
	/// </summary>
	public class OpKeyClassificationExport : OpDictionaryKeyBase {
		#region Data Member
		private string m_sClassificationDef;
		private string m_sClassificationItem;
		private string m_sClassificationDesc;
		private string m_sClassificationSource;
		private string m_sClassificationEdition;
		private string m_sClassificationLocation;
		#endregion Data Member

		#region Properties

		public string ClassificationDef {
			get { return m_sClassificationDef; }
		}

		public string ClassificationItem {
			get { return m_sClassificationItem; }
		}

		public string ClassificationDesc {
			get { return m_sClassificationDesc; }
			set { m_sClassificationDesc = value; }
		}

		public string ClassificationSource {
			get { return m_sClassificationSource; }
			set { m_sClassificationSource = value; }
		}

		public string ClassificationEdition {
			get { return m_sClassificationEdition; }
			set { m_sClassificationEdition = value; }
		}

		public string ClassificationLocation {
			get { return m_sClassificationLocation; }
			set { m_sClassificationLocation = value; }
		}
		#endregion Properties

		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sClassificationDef">The classification's name </param>
		/// <param name="sClassificationItem">The item's name of item classification</param>
		public OpKeyClassificationExport(string sClassificationDef, string sClassificationItem) {
			m_sClassificationDef = sClassificationDef;
			m_sClassificationItem = sClassificationItem;
		}
		#endregion Constructor

		#region Others
		/// <summary>
		/// Override the function
		/// </summary>
		/// <param name="obj">The compared OpKeyClassificationExport object</param>
		/// <returns>True for equal and false not</returns>
		public override bool Equals(object obj) {
			if (obj == null)
				return false;

			if (!(obj is OpKeyClassificationExport))
				return false;

			OpKeyClassificationExport key = obj as OpKeyClassificationExport;
			if (string.Compare(m_sClassificationDef, key.m_sClassificationDef, StringComparison.OrdinalIgnoreCase) == 0
				&& string.Compare(m_sClassificationItem, key.m_sClassificationItem, StringComparison.OrdinalIgnoreCase) == 0) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Override the function
		/// </summary>
		/// <returns>The claculated hashcode of the key</returns>
		public override int GetHashCode() {
            int code = 0;
			code = m_sClassificationItem.ToLower().GetHashCode() ^ m_sClassificationDef.ToLower().GetHashCode();
			
			return code;
		}
		#endregion Others
	}

	/// <summary>
	/// The definition of OpKeyStyleWithMaterialExport class
	/// </summary>
	public abstract class OpKeyStyleWithMaterialExport : OpKeyStyleExport {
		private IDictionary<int, ObjectId> m_compMaterialOverrides = new Dictionary<int, ObjectId>();
		private IDictionary<int, ObjectId> m_styleCompMaterials = new Dictionary<int, ObjectId>();

        /// <summary>
		/// Initialize the style component's materials
		/// </summary>
		protected abstract void InitStyleComponentMaterials();

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="styleId">The style object id</param>
		/// <param name="entity">The styled entity</param>
		protected OpKeyStyleWithMaterialExport(ObjectId styleId, Autodesk.Aec.DatabaseServices.Entity entity)
			: base(styleId) {
			InitStyleComponentMaterials();
			if (entity != null) {
				foreach (Override styleOverride in entity.Overrides) {
					if (styleOverride is OverrideMaterialAssignment) {
						OverrideMaterialAssignment materialOverride = styleOverride as OverrideMaterialAssignment;
						if (materialOverride != null && materialOverride.LocationId == 1)
							m_compMaterialOverrides[(int)materialOverride.ComponentId] = materialOverride.MaterialId;
					}
				}
			}
		}

		/// <summary>
		/// Set the style's component materials
		/// </summary>
		/// <param name="componentId">The component id</param>
		/// <param name="materialId">The material object id</param>
		protected void SetStyleComponentMaterial(int componentId, ObjectId materialId) {
			m_styleCompMaterials[componentId] = materialId;
		}

		/// <summary>
		/// Override the Equals function
		/// </summary>
		/// <param name="obj">The compared OpKeyStyleWithMaterialExport object</param>
		/// <returns>True for equal and false not</returns>
		public override bool Equals(object obj) {
			if (obj == null)
				return false;

			if (!base.Equals(obj))
				return false;

			if (!(obj is OpKeyStyleWithMaterialExport))
				return false;

			OpKeyStyleWithMaterialExport key = obj as OpKeyStyleWithMaterialExport;
			foreach (var kvp in m_compMaterialOverrides) {
				if (key.m_compMaterialOverrides.ContainsKey(kvp.Key)) {
					if (key.m_compMaterialOverrides[kvp.Key] == kvp.Value)
						continue;
					else
						return false;
				}
				else if (key.m_styleCompMaterials.ContainsKey(kvp.Key)) {
					if (key.m_styleCompMaterials[kvp.Key] == kvp.Value)
						continue;
					else
						return false;
				}
			}

			foreach (var kvp in key.m_compMaterialOverrides) {
				if (m_compMaterialOverrides.ContainsKey(kvp.Key)) {
					if (m_compMaterialOverrides[kvp.Key] == kvp.Value)
						continue;
					else
						return false;
				}
				else if (m_styleCompMaterials.ContainsKey(kvp.Key)) {
					if (m_styleCompMaterials[kvp.Key] == kvp.Value)
						continue;
					else
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Override the GetHashCode function
		/// </summary>
		/// <returns>The hash code</returns>
		public override int GetHashCode() {
			return base.GetHashCode();

		}
	}

	/// <summary>
	/// The definition of OpKeyWallStyleExport class
	/// </summary>
	public class OpKeyWallStyleExport : OpKeyStyleWithMaterialExport {
		private double m_dInstanceWidth;
		/// <summary>
		/// Get the instance width
		/// </summary>
		public double InstanceWidth {
			get { return m_dInstanceWidth; }
		}

		/// <summary>
		/// The constructor
		/// </summary>
		/// <param name="styleId">The wall style's object id</param>
		/// <param name="wall">The wall object</param>
		public OpKeyWallStyleExport(ObjectId styleId, Wall wall)
			: base(styleId, wall) {
			if (wall != null) {
				m_dInstanceWidth = wall.InstanceWidth;
			}
		}

		/// <summary>
		/// Initialize the wall style's component materials
		/// </summary>
		protected override void InitStyleComponentMaterials() {
			if (OpUtils.IsValidObjectId(StyleId)) {
				Database db = HostApplicationServices.WorkingDatabase;
				Autodesk.AutoCAD.DatabaseServices.TransactionManager tm = db.TransactionManager;
				using (Transaction tr = tm.StartTransaction()) {
					WallStyle style = tm.GetObject(StyleId, OpenMode.ForRead) as WallStyle;
					if (style != null) {
						foreach (WallStyleComponent component in style.Components) {
							SetStyleComponentMaterial(component.ComponentId, component.MaterialId);
						}
					}
					tr.Commit();
				}
			}
		}

		/// <summary>
		/// Override the Equals function
		/// </summary>
		/// <param name="obj">The compared OpKeyWallStyleExport object</param>
		/// <returns>True for equal and false not </returns>
		public override bool Equals(object obj) {
			if (obj == null)
				return false;

			if (!base.Equals(obj))
				return false;

			if (!(obj is OpKeyWallStyleExport))
				return false;

			OpKeyWallStyleExport key = obj as OpKeyWallStyleExport;
			if (this.InstanceWidth != key.InstanceWidth)
				return false;
			return true;
		}

		/// <summary>
		/// Override the GetHashCode function
		/// </summary>
		/// <returns>The calculated hashcode</returns>
		public override int GetHashCode() {
			return base.GetHashCode() ^ this.InstanceWidth.GetHashCode();
		}
	}

	/// <summary>
	/// The definition of OpKeySlabStyleExport class
	/// </summary>
	public class OpKeySlabStyleExport : OpKeyStyleWithMaterialExport {
		private double m_dInstanceThickness;
		/// <summary>
		/// Get the instance thickness
		/// </summary>
		public double InstanceThickness {
			get { return m_dInstanceThickness; }
		}

		/// <summary>
		/// The constructor
		/// </summary>
		/// <param name="styleId">The slab style's object id</param>
		/// <param name="aecSlab">The slab object</param>
		public OpKeySlabStyleExport(ObjectId styleId, Slab aecSlab)
			: base(styleId, aecSlab) {
			if (aecSlab != null) {
				m_dInstanceThickness = aecSlab.BaseThickness;
			}
		}

		/// <summary>
		/// The constructor
		/// </summary>
		/// <param name="styleId">The slab style's object id</param>
		/// <param name="aecRoofSlab">The roof slab object</param>
		public OpKeySlabStyleExport(ObjectId styleId, RoofSlab aecRoofSlab)
			: base(styleId, aecRoofSlab) {
			if (aecRoofSlab != null) {
				m_dInstanceThickness = aecRoofSlab.BaseThickness;
			}
		}

		/// <summary>
		/// Initialize the slab style's component materials
		/// </summary>
		protected override void InitStyleComponentMaterials() {
			if (OpUtils.IsValidObjectId(StyleId)) {
				Database db = HostApplicationServices.WorkingDatabase;
				Autodesk.AutoCAD.DatabaseServices.TransactionManager tm = db.TransactionManager;
				using (Transaction tr = tm.StartTransaction()) {

					DBObject dbObject = tm.GetObject(StyleId, OpenMode.ForRead);
					SlabStyleComponentCollection components = null;
					if (dbObject is SlabStyle) {
						SlabStyle style = dbObject as SlabStyle;
						components = style.Components;
					}
					else if (dbObject is RoofSlabStyle) {
						RoofSlabStyle style = dbObject as RoofSlabStyle;
						components = style.Components;
					}

					if (components != null) {
						foreach (SlabStyleComponent component in components) {
							SetStyleComponentMaterial(component.Id, component.MaterialId);
						}
					}
					tr.Commit();
				}
			}
		}

		/// <summary>
		/// Override the Equals function
		/// </summary>
		/// <param name="obj">The compared OpKeySlabStyleExport object</param>
		/// <returns>True for equal and false not </returns>
		public override bool Equals(object obj) {
			if (obj == null)
				return false;

			if (!base.Equals(obj))
				return false;

			if (!(obj is OpKeySlabStyleExport))
				return false;

			OpKeySlabStyleExport key = obj as OpKeySlabStyleExport;
			if (this.InstanceThickness != key.InstanceThickness)
				return false;
			return true;
		}

		/// <summary>
		/// Override the GetHashCode function
		/// </summary>
		/// <returns>The calculated hashcode</returns>
		public override int GetHashCode() {
			return base.GetHashCode() ^ this.InstanceThickness.GetHashCode();
		}
	}

	/// <summary>
	/// The definition of OpKeyStructuralMemberStyleExport class
	/// </summary>
	public class OpKeyStructuralMemberStyleExport : OpKeyStyleWithMaterialExport {
		/// <summary>
		/// The constructor
		/// </summary>
		/// <param name="styleId">The structure style's object id</param>
		/// <param name="member">The member object</param>
		public OpKeyStructuralMemberStyleExport(ObjectId styleId, Member member)
			: base(styleId, member) {
		}

		/// <summary>
		/// Initialize the structure style's component materials
		/// </summary>
		protected override void InitStyleComponentMaterials() {
			if (OpUtils.IsValidObjectId(StyleId)) {
				Database db = HostApplicationServices.WorkingDatabase;
				Autodesk.AutoCAD.DatabaseServices.TransactionManager tm = db.TransactionManager;
				using (Transaction tr = tm.StartTransaction()) {
					MemberStyle style = tm.GetObject(StyleId, OpenMode.ForRead) as MemberStyle;
					if (style != null) {
						foreach (MemberComponent component in style.Components) {
							SetStyleComponentMaterial(component.Id, component.MaterialId);
						}
					}
					tr.Commit();
				}
			}
		}

		/// <summary>
		/// Override the Equals function
		/// </summary>
		/// <param name="obj">The compared OpKeyStructuralMemberStyleExport object</param>
		/// <returns>True for equal and false not </returns>
		public override bool Equals(object obj) {
			if (obj == null)
				return false;

			if (!base.Equals(obj))
				return false;

			if (!(obj is OpKeyStructuralMemberStyleExport))
				return false;

			return true;
		}

		/// <summary>
		/// Override the GetHashCode function
		/// </summary>
		/// <returns>The calculated hashcode</returns>
		public override int GetHashCode() {
			return base.GetHashCode();
		}
	}
}
