using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Structural.DatabaseServices;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Base of the AEC structural members: beams, columns and other members (braces), exported with
    /// the materials of the components of their member style.
    /// The import cache of the member styles is registered under this class.
    /// </summary>
    internal abstract class OpStructuralMember : OpElementBase
    {
        protected OpStructuralMember(ObjectId id, Matrix3d transformation)
            : base(id, transformation)
        {
        }

        protected OpStructuralMember(FwProductBase obj)
            : base(obj)
        {
        }

        protected override void ExportSpecificData(Entity entity)
        {
            Member member = entity as Member;
            MemberStyle memberStyle = member == null || !OpUtils.IsValidObjectId(member.StyleId) ? null : member.StyleId.GetObject(OpenMode.ForRead) as MemberStyle;
            if (memberStyle == null)
                return;

            IList<FwMaterial> materials = new List<FwMaterial>();
            foreach (MemberComponent component in memberStyle.Components)
            {
                materials.Add(OpMaterialDefinitionController.GetInstance().GetMaterial(component.MaterialId, component.Name));
            }

            if (materials.Count == 1)
            {
                FwObject.MaterialComponents = new FwMaterialSelect(materials[0]);
            }
            else if (materials.Count > 1)
            {
                FwObject.MaterialComponents = new FwMaterialSelect(new FwMaterialList(materials));
            }
        }
    }
}
