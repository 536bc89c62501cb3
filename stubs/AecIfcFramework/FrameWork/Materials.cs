// Stand-in for the IFC framework's materials and presentation (Autodesk.Aec.Ifc.FrameWork):
// materials, layers, layer sets and their usage, material lists, colours, presentation styles,
// presentation layers and classification references.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Aec.Ifc.FrameWork
{
    #region Colour and presentation
    /// A colour, each component from 0 to 1.
    public class FwColourRgb
    {
        public FwColourRgb(double red, double green, double blue) { Red = red; Green = green; Blue = blue; }

        public double Red { get; private set; }
        public double Green { get; private set; }
        public double Blue { get; private set; }
    }

    public class FwPresentationStyle : FwEntity
    {
        public FwPresentationStyle(FwColourRgb colour, enumPresentationStyleType styleType) { Colour = colour; StyleType = styleType; }

        public FwColourRgb Colour { get; private set; }
        public enumPresentationStyleType StyleType { get; private set; }
    }

    /// The colour in which an object or its material is presented.
    public class FwGeneralPresentation : FwEntity
    {
        public FwGeneralPresentation(FwColourRgb colour) { Colour = colour; }

        public FwColourRgb Colour { get; private set; }
    }

    /// A presentation layer with its state and the representations assigned to it.
    public class FwLayer : FwEntity
    {
        public FwLayer(ref string name) { Name = name; IsOn = true; }

        public string Name { get; set; }
        public string Description { get; set; }
        public FwColourRgb Color { get; set; }
        public bool IsOn { get; set; }
        public bool IsFrozen { get; set; }
        public bool IsBlocked { get; set; }
        public IList<FwRepresentation> AssignedRepresentations { get; } = new List<FwRepresentation>();

        /// Assigns the representation to this layer.
        public void UpdateRepresentationToLayer(FwRepresentation representation)
        {
            if (representation == null)
                return;
            if (!AssignedRepresentations.Contains(representation))
                AssignedRepresentations.Add(representation);
            representation.Layer = this;
        }
    }
    #endregion

    #region Classification
    public class FwClassification : FwEntity
    {
        public FwClassification(ref string source, ref string edition, ref string name) { Source = source; Edition = edition; Name = name; }

        public string Source { get; private set; }
        public string Edition { get; private set; }
        public string Name { get; private set; }
    }

    public class FwClassificationReference : FwEntity
    {
        public FwClassificationReference(string name) { Name = name; }

        public string Name { get; set; }
        public string Identification { get; set; }
        public string Location { get; set; }
        public FwClassification Classification { get; set; }
        /// The reference that this one is a part of.
        public FwClassificationReference ClassificationReference { get; set; }
    }
    #endregion

    #region Materials
    public class FwMaterial : FwEntity
    {
        public FwMaterial(string name) { Name = name; }

        public string Name { get; set; }
        public FwClassificationReference Classification { get; set; }
        public IList<FwPresentationStyle> PresentationList { get; } = new List<FwPresentationStyle>();
        /// The colour of the first presentation style of the material.
        public FwColourRgb Colour { get { return PresentationList.Select(p => p.Colour).FirstOrDefault(c => c != null); } }
    }

    public class FwMaterialLayer : FwEntity
    {
        public FwMaterialLayer(FwMaterial material) { Material = material; }

        public FwMaterial Material { get; private set; }
        public double Thickness { get; set; }
    }

    public class FwMaterialLayerSet : FwEntity
    {
        public FwMaterialLayerSet(string name, IList<FwMaterialLayer> layers) { Name = name; Layers = layers; }

        public string Name { get; private set; }
        public IList<FwMaterialLayer> Layers { get; private set; }
        public double TotalThickness { get { return Layers.Sum(l => l.Thickness); } }
    }

    public class FwMaterialList : FwEntity
    {
        public FwMaterialList(IList<FwMaterial> materials) { Materials = materials; }

        public IList<FwMaterial> Materials { get; private set; }
    }

    /// The material of a product: one material, a list, a layer set, or a layer set used along an
    /// axis in a direction from an offset.
    public class FwMaterialSelect : FwEntity
    {
        /// What the select holds (the slab import names one material MATERIAL_NONE, and a layer set's usage MATERIAL_LAYER).
        public enum enumHoldingHandle
        {
            kMaterial, MATERIAL_NONE = kMaterial, kMaterialList, kMaterialLayerSet, MATERIAL_LAYER_SET = kMaterialLayerSet, MaterialSet = kMaterialLayerSet,
            kMaterialLayerSetUsage, MATERIAL_LAYER = kMaterialLayerSetUsage, MaterialSetLayer = kMaterialLayerSetUsage
        }

        /// One component of the material: a material and (for layers) its thickness.
        public class Material
        {
            public Material(FwMaterial material, double thickness)
            {
                m_material = material; m_materialName = material == null ? string.Empty : material.Name; m_thickness = thickness;
            }

            public FwMaterial m_material;
            public string m_materialName;
            public double m_thickness;
            public FwColourRgb Colour { get { return m_material == null ? null : m_material.Colour; } }
        }

        public FwMaterialSelect(FwMaterial material)
        {
            MaterialType = enumHoldingHandle.kMaterial;
            MaterialList = new List<FwMaterial> { material };
        }

        public FwMaterialSelect(FwMaterialList list)
        {
            MaterialType = enumHoldingHandle.kMaterialList;
            MaterialList = list.Materials;
        }

        public FwMaterialSelect(FwMaterialLayerSet layerSet)
        {
            MaterialType = enumHoldingHandle.kMaterialLayerSet;
            SetLayerSet(layerSet);
        }

        public FwMaterialSelect(ref FwMaterialLayerSet layerSet, ref enumMaterialLayerSetAxis axis, ref enumDirectionSense sense, double offset)
        {
            MaterialType = enumHoldingHandle.kMaterialLayerSetUsage;
            SetLayerSet(layerSet);
            Axis = axis; DirectionSense = sense; Offset = offset;
        }

        public FwMaterialSelect(ref string layerSetName, ref IList<FwMaterialLayer> layers, ref enumMaterialLayerSetAxis axis, ref enumDirectionSense sense, double offset)
        {
            MaterialType = enumHoldingHandle.kMaterialLayerSetUsage;
            SetLayerSet(new FwMaterialLayerSet(layerSetName, layers));
            Axis = axis; DirectionSense = sense; Offset = offset;
        }

        public enumHoldingHandle MaterialType { get; private set; }
        public IList<FwMaterial> MaterialList { get; private set; }
        public FwMaterialLayerSet MaterialLayerSet { get; private set; }
        public enumMaterialLayerSetAxis Axis { get; private set; }
        public enumDirectionSense DirectionSense { get; private set; }
        public double Offset { get; private set; }

        /// The materials, with the thickness of each layer.
        public IList<Material> ComponentList
        {
            get
            {
                if (MaterialLayerSet != null)
                    return MaterialLayerSet.Layers.Select(l => new Material(l.Material, l.Thickness)).ToList();
                return (MaterialList ?? new List<FwMaterial>()).Select(m => new Material(m, 0.0)).ToList();
            }
        }

        public double Thickness() { return MaterialLayerSet == null ? 0.0 : MaterialLayerSet.TotalThickness; }

        public ulong GetOdMaterialSetLineNumber() { return MaterialLayerSet == null ? 0UL : MaterialLayerSet.GetOdIfcLineNumber(); }

        private void SetLayerSet(FwMaterialLayerSet layerSet)
        {
            MaterialLayerSet = layerSet;
            MaterialList = layerSet.Layers.Select(l => l.Material).ToList();
        }
    }
    #endregion
}
