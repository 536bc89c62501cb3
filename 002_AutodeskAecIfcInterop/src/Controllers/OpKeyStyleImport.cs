using System;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop.Controllers {
    /// <summary>
    /// The definition of OpKeyStyleImport class.
    /// </summary>
    public class OpKeyStyleImport : OpDictionaryKeyBase {
        /// <summary>
        /// The corresponding FrameWork Style.
        /// </summary>
        internal FwStyleBase FwStyle { get; private set; }
        /// <summary>
        /// Whether the style is null.
        /// </summary>
        internal bool IsStyleNull { get; private set; }
        /// <summary>
        /// The step ID of the style.
        /// </summary>
        internal ulong StepID { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="styleBase">The FrameWork Style.</param>
        public OpKeyStyleImport(FwStyleBase styleBase) {
            // IsStyleNull stays false and StepID stays 0 here, so Equals and GetHashCode use only
            // the style's line number.
            FwStyle = styleBase;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="isStyleNull">Whether the style is null.</param>
        /// <param name="stepId">The step id of the style.</param>
        public OpKeyStyleImport(bool isStyleNull, ulong stepId) {
            // With no FwStyle, identity comes only from IsStyleNull and StepID.
            FwStyle = null;
            IsStyleNull = isStyleNull;
            StepID = stepId;
        }

        /// <summary>
        /// Override the equal function.
        /// </summary>
        /// <param name="obj">The compared OpKeyStyleImport object.</param>
        /// <returns>True for equal and false not.</returns>
        public override bool Equals(object obj) {
            if (obj is OpKeyStyleImport) {
                OpKeyStyleImport temp = obj as OpKeyStyleImport;
                if (FwStyle != null && temp.FwStyle != null) {
                    FwStyleBase compareStyle = temp.FwStyle;
                    if (compareStyle != null) {
                        if (compareStyle is FwStyleNull && FwStyle is FwStyleNull) {
                            return true;
                        }
                        // A style with line number 0 never matches anything, not even a key built
                        // from the same style. Two styles only match when their nonzero line
                        // numbers are equal, or when both are FwStyleNull.
                        if (compareStyle.GetOdIfcLineNumber() == 0UL)
                            return false;
                        if (compareStyle.GetOdIfcLineNumber() == FwStyle.GetOdIfcLineNumber()) {
                            return true;
                        }
                    }
                }
                else {
                    // This branch runs whenever either key has no FwStyle, so a style-built key
                    // compared with a step-id key is matched by StepID. A style-built key has
                    // StepID 0, so in that case the result is false.
                    if (IsStyleNull && temp.IsStyleNull) {
                        return true;
                    }
                    // A step id of 0 is never equal to anything. The two null-style flags only
                    // match each other.
                    if (temp.StepID == 0UL)
                        return false;
                    if (StepID == temp.StepID) {
                        return true;
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Override the GetHashCode function.
        /// </summary>
        /// <returns>The calculated hashcode.</returns>
        public override int GetHashCode() {
            if (FwStyle != null) {
                // FwStyleNull, and any key that can only match through the null-style rule, hash
                // to -1. This keeps equal keys on equal hash codes.
                if (FwStyle is FwStyleNull || FwStyle.GetOdIfcLineNumber() == 0UL)
                    return -1;
                // The decimal string of the line number is hashed, as StepID is below, so 42 from
                // a style and 42 from a step id hash alike.
                return Convert.ToString(FwStyle.GetOdIfcLineNumber()).GetHashCode();
            }
            else {
                if (IsStyleNull || StepID == 0UL)
                    return -1;
                return Convert.ToString(StepID).GetHashCode();
            }
        }
    }

    /// <summary>
    /// The definition of OpKeyWallStyleImport class
    /// </summary>
    public class OpKeyWallStyleImport : OpKeyStyleImport {
        /// <summary>
        /// The internal members of OpKeyWallStyleImport class
        /// They describe the Frame Work Wall layer information
        /// </summary>
        internal bool Justify { get; private set; }
        internal double Offset { get; private set; }
        internal string MaterialLayerSetID { get; private set; }
        internal bool DirectionSense { get; private set; }
        internal bool IsStandard { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="layer">The FrameWork material select.</param>
        /// <param name="style">The Frame Work wall style.</param>
        /// <param name="isStandard">The Frame Work isStandarded flag.</param>
        public OpKeyWallStyleImport(FwMaterialSelect layer, FwStyleBase style, bool isStandard)
            : base(style) {
            // This check runs after the base constructor has stored the style. A null style
            // reference also fails it and throws.
            if (!(style is FwWallStyle) && !(style is FwStyleNull)) {
                throw new FwException("Non-wall type passed into OpKeyWallStyleImport");
            }
            // The layer must not be null. Thickness is used only to decide justification and is
            // not kept in the key. The material set id is the decimal string of the material set
            // line number.
            PopulateMembers(layer.GetOdMaterialSetLineNumber().ToString(), layer.Offset, layer.Thickness(), layer.DirectionSense == enumDirectionSense.directionPos, isStandard);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="isStyleNull">Whether the style is null.</param>
        /// <param name="styleStepId">The step id of the style.</param>
        /// <param name="materialSetId">The step id of the material set.</param>
        /// <param name="offset">The offset of the wall layer.</param>
        /// <param name="thickness">The thickness of the wall layer.</param>
        /// <param name="directionSense">The direction sense of the wall layer.</param>
        /// <param name="isStandard">Whether the wall is standard.</param>
        public OpKeyWallStyleImport(bool isStyleNull, ulong styleStepId, string materialSetId, double offset,
            double thickness, bool directionSense, bool isStandard)
            : base(isStyleNull, styleStepId) {
            PopulateMembers(materialSetId, offset, thickness, directionSense, isStandard);
        }

        /// <summary>
        /// Initialize the OpKeyWallStyleImport class members.
        /// </summary>
        /// <param name="materialStepId">The wall layer's material step id.</param>
        /// <param name="offset">The wall layer's offset.</param>
        /// <param name="thickness">The wall layer's thickness.</param>
        /// <param name="directionSense">The wall layer's direction sense.</param>
        /// <param name="isStandard">Whether the wall is standard.</param>
        private void PopulateMembers(string materialStepId, double offset,
            double thickness, bool directionSense, bool isStandard) {
            // A justified layer stores offset 0, so justified layers with different raw offsets
            // compare and hash equal.
            if (OpUtils.GetJustified(offset, thickness, directionSense)) {
                Justify = true;
                Offset = 0.0;
            }
            else {
                Justify = false;
                Offset = offset;
            }
            DirectionSense = directionSense;
            MaterialLayerSetID = materialStepId;
            IsStandard = isStandard;
        }

        /// <summary>
        /// Override the Equals function.
        /// </summary>
        /// <param name="obj">The compared OpKeyWallStyleImport object.</param>
        /// <returns>True for equal and False for not.</returns>
        public override bool Equals(object obj) {
            // Only wall keys can match. The style identity is checked before the layer fields.
            if (!(obj is OpKeyWallStyleImport))
                return false;

            if (!base.Equals(obj))
                return false;

            OpKeyWallStyleImport key = obj as OpKeyWallStyleImport;
            if (key.DirectionSense != DirectionSense)
                return false;
            // Offsets are compared exactly, without a tolerance.
            if (key.Offset != Offset)
                return false;
            if (key.IsStandard != IsStandard)
                return false;
            if (key.MaterialLayerSetID != MaterialLayerSetID)
                return false;
            return true;
        }

        /// <summary>
        /// Override the GetHashCode function.
        /// </summary>
        /// <returns>The calculated hashcode.</returns>
        public override int GetHashCode() {
            // MaterialLayerSetID must not be null here, or hashing throws. Every field compared in
            // Equals feeds into the hash.
            int code = DirectionSense.GetHashCode()
                ^ Offset.GetHashCode()
                ^ Justify.GetHashCode()
                ^ IsStandard.GetHashCode()
                ^ base.GetHashCode()
                ^ MaterialLayerSetID.GetHashCode();
            return code;
        }
    }

    /// <summary>
    /// The definition ofOpKeySlabStyleBase class.
    /// All slab style keys sit on this class.
    /// It's for slab style import.
    /// </summary>
    public class OpKeySlabStyleBase : OpKeyStyleImport {
        /// <summary>
        /// The store of offset of the slab layer.
        /// </summary>
        private double m_dOffset;
        /// <summary>
        /// The IFC material layer set step id of the slab layer.
        /// </summary>
        private string m_nMaterialLayerSetID;
        /// <summary>
        /// The store of direction sense of the slab layer.
        /// </summary>
        private bool m_bDirection;
        /// <summary>
        /// Whether the slab is a roof slab.
        /// </summary>
        private bool m_bIsRoofSlab;

        /// <summary>
        /// Get the offset.
        /// </summary>
        public double Offset {
            get {
                return m_dOffset;
            }
        }

        /// <summary>
        /// Get material layer set.
        /// </summary>
        public string MaterialLayerSetID {
            get {
                return m_nMaterialLayerSetID;
            }
        }

        /// <summary>
        /// Get and set the direction sense.
        /// </summary>
        public bool DirectionSense {
            get {
                return m_bDirection;
            }
            // Changing the direction changes Equals and GetHashCode. Do not change it while the
            // key is held in a hashed collection.
            set {
                m_bDirection = value;
            }
        }

        /// <summary>
        /// Get whether the slab is a roof slab.
        /// </summary>
        public bool IsRoofSlab {
            get {
                return m_bIsRoofSlab;
            }
        }

        /// <summary>
        /// Constructor of OpKeySlabStyleBase.
        /// </summary>
        /// <param name="layer">The slab layer object.</param>
        /// <param name="style">The slab style object.</param>
        /// <param name="IsRoofSlab">Whether is a roof slab.</param>
        protected OpKeySlabStyleBase(FwMaterialSelect layer, FwStyleBase style, bool IsRoofSlab) :
            base(style) {
            // These defaults survive on every path that does not overwrite them: composite layers,
            // no layer at all, and the FwStyleNull path with no layer.
            m_bDirection = true;
            // default value for Material(non-composite) Base Slabs where layer is NULL
            m_dOffset = 0;          
            m_bIsRoofSlab = IsRoofSlab;

            // Only slab styles or FwStyleNull are accepted. A null style reference throws as well.
            if (!(style is FwSlabStyle) && !(style is FwStyleNull)) {
                throw new FwException("Non-wall type passed into OpKeyWallStyleImport");
            }

            if (style is FwSlabStyle) {
                FwSlabStyle slabStyle = style as FwSlabStyle;
                // The slab's own layer is preferred. The style's LayerList is used only when the
                // slab has none.
                if (layer != null || slabStyle.LayerList != null) {
                    if (layer == null && slabStyle.LayerList == null) {
                        m_nMaterialLayerSetID = string.Empty;
                        AppLogger.LogInfo(string.Format("Current slab does not have a material information attached to both the slab and slab style."));
                    }
                    else if (layer == null) {
                        // From here on, layer refers to the style's layer list.
                        layer = slabStyle.LayerList;
                    }
                    // Import as standard Slab.
                    if (layer.MaterialType == FwMaterialSelect.enumHoldingHandle.MaterialSet ||
                        layer.MaterialType == FwMaterialSelect.enumHoldingHandle.MaterialSetLayer) {
                        m_nMaterialLayerSetID = layer.GetOdMaterialSetLineNumber().ToString();
                        m_bDirection = layer.DirectionSense == enumDirectionSense.directionPos;
                        // Only a MaterialSetLayer carries an offset. A whole MaterialSet is keyed
                        // with offset 0.
                        m_dOffset = layer.MaterialType == FwMaterialSelect.enumHoldingHandle.MaterialSetLayer ? layer.Offset : 0.0;
                    }
                    else // Import as other slab(composite), like two IfcSlabTypeParts.
                    {
                        // A composite layer is keyed by its own line number. Direction stays true
                        // and offset stays 0.
                        m_nMaterialLayerSetID = layer.GetOdIfcLineNumber().ToString();
                    }
                }
                else {
                    // Neither the slab nor its style has a layer, so the key uses an empty
                    // material id and the default direction and offset.
                    m_nMaterialLayerSetID = string.Empty;
                }
            }
            else {
                // FwStyleNull with no layer gives an empty material id. Returning here keeps the
                // defaults.
                if (layer == null) {
                    m_nMaterialLayerSetID = string.Empty;
                    return;
                }
                // Import as standard Slab.
                if (layer.MaterialType == FwMaterialSelect.enumHoldingHandle.MaterialSet ||
                    layer.MaterialType == FwMaterialSelect.enumHoldingHandle.MaterialSetLayer) {
                    m_nMaterialLayerSetID = layer.GetOdMaterialSetLineNumber().ToString();
                    m_bDirection = layer.DirectionSense == enumDirectionSense.directionPos;
                    m_dOffset = layer.MaterialType == FwMaterialSelect.enumHoldingHandle.MaterialSetLayer ? layer.Offset : 0.0;
                }
                else // Import as other slab(composite), like two IfcSlabTypeParts.
                {
                    m_nMaterialLayerSetID = layer.GetOdIfcLineNumber().ToString();
                }
            }
        }

        /// <summary>
        /// Constructor of OpKeySlabStyleBase
        /// </summary>
        /// <param name="isStyleNull">Whether the style is null.</param>
        /// <param name="styleStepId">The step id of the style.</param>
        /// <param name="materialSetId">The step id of the material set.</param>
        /// <param name="directionSense">The direction of the slab layer.</param>
        /// <param name="offset">The offset of the slab layer.</param>
        /// <param name="IsRoofSlab">Whether the slab is a roof slab.</param>
        protected OpKeySlabStyleBase(bool isStyleNull, ulong styleStepId, string materialSetId, bool directionSense,
            double offset, bool IsRoofSlab)
            : base(isStyleNull, styleStepId) {
            m_bIsRoofSlab = IsRoofSlab;
            // The id, direction and offset are stored exactly as given, with no normalisation.
            // They must match what the layer constructor would have derived for the same slab, or
            // the keys will not be equal.
            m_nMaterialLayerSetID = materialSetId;
            m_bDirection = directionSense;
            m_dOffset = offset;
        }

        /// <summary>
        /// Override the Equals function.
        /// </summary>
        /// <param name="obj"> The compared object.</param>
        /// <returns>True for equal and false for not</returns>
        public override bool Equals(object obj) {
            // Any slab key can match here. Roof and non-roof keys are told apart by IsRoofSlab
            // below.
            if (!(obj is OpKeySlabStyleBase))
                return false;

            // The style identity must match before the layer fields are compared.
            if (!base.Equals(obj))
                return false;

            OpKeySlabStyleBase key = obj as OpKeySlabStyleBase;
            if (key.MaterialLayerSetID != MaterialLayerSetID)
                return false;

            if (key.DirectionSense != this.DirectionSense)
                return false;

            if (key.Offset != Offset)
                return false;

            if (key.IsRoofSlab != IsRoofSlab)
                return false;
            return true;
        }

        /// <summary>
        /// Override the GetHashCode function.
        /// </summary>
        /// <returns>The calculated hash code.</returns>
        public override int GetHashCode() {
            // The layer constructor always assigns a material id, empty when there is no layer.
            // The step-id constructor passes its argument through, so that argument must not be
            // null.
            int code = m_bDirection.GetHashCode()
                ^ m_dOffset.GetHashCode()
                ^ base.GetHashCode()
                ^ m_bIsRoofSlab.GetHashCode()
                ^ m_nMaterialLayerSetID.GetHashCode();
            return code;
        }
    }

    /// <summary>
    /// The definition of OpKeySlabStyleImport class.
    /// It's for common slab style import.
    /// </summary>
    public class OpKeySlabStyleImport : OpKeySlabStyleBase {
        /// <summary>
        /// Constructor of OpKeySlabStyleImport.
        /// </summary>
        /// <param name="layer">The slab layer object.</param>
        /// <param name="style">The slab style object.</param>
        public OpKeySlabStyleImport(FwMaterialSelect layer, FwStyleBase style)
            : base(layer, style, false) { }

        /// <summary>
        /// Constructor of OpKeySlabStyleImport.
        /// </summary>
        /// <param name="isStyleNull">Whether the style is null.</param>
        /// <param name="styleStepId">The step id of the style.</param>
        /// <param name="materialSetId">The step id of the material set.</param>
        /// <param name="directionSense">The direction of the slab layer.</param>
        /// <param name="offset">The offset of the slab layer.</param>
        public OpKeySlabStyleImport(bool isStyleNull, ulong styleStepId, string materialSetId, bool directionSense,
            double offset)
            : base(isStyleNull, styleStepId, materialSetId, directionSense, offset, false) { }
    }

    /// <summary>
    /// The definition of OpKeyRoofSlabStyleImport class.
    /// It's for IfcRoof style slab style import.
    /// </summary>
    public class OpKeyRoofSlabStyleImport : OpKeySlabStyleBase {
        /// <summary>
        /// Constructor of OpKeyRoofSlabStyleImport.
        /// </summary>
        /// <param name="layer">The slab layer object.</param>
        /// <param name="style">The slab style object.</param>
        public OpKeyRoofSlabStyleImport(FwMaterialSelect layer, FwStyleBase style)
            : base(layer, style, true) { }

        /// <summary>
        /// Constructor of OpKeyRoofSlabStyleImport.
        /// </summary>
        /// <param name="isStyleNull">Whether the style is null.</param>
        /// <param name="styleStepId">The step id of the style.</param>
        /// <param name="materialSetId">The step id of the material set.</param>
        /// <param name="directionSense">The direction of the slab layer.</param>
        /// <param name="offset">The offset of the slab layer.</param>
        public OpKeyRoofSlabStyleImport(bool isStyleNull, ulong styleStepId, string materialSetId, bool directionSense,
            double offset)
            : base(isStyleNull, styleStepId, materialSetId, directionSense, offset, true) { }
    }

    /// <summary>
    /// The definition of OpKeyDoorStyleImport class.
    /// It's for door style import.
    /// </summary>
    public class OpKeyDoorStyleImport : OpKeyStyleImport {
        /// <summary>
        /// The constructor of OpKeyDoorStyleImport.
        /// </summary>
        /// <param name="isStyleNull">Whether the style is null.</param>
        /// <param name="styleStepId">The step id of the style.</param>
        public OpKeyDoorStyleImport(bool isStyleNull, ulong styleStepId)
            : base(isStyleNull, styleStepId) { }
    }

    /// <summary>
    /// The definition of OpKeyWindowStyleImport class.
    /// It's for window style import.
    /// </summary>
    public class OpKeyWindowStyleImport : OpKeyStyleImport {
        /// <summary>
        /// Constructor of OpKeyWindowStyleImport.
        /// </summary>
        /// <param name="isStyleNull">Whether the style is null.</param>
        /// <param name="styleStepId">The step id of the style.</param>
        public OpKeyWindowStyleImport(bool isStyleNull, ulong styleStepId)
            : base(isStyleNull, styleStepId) { }

    }

    /// <summary>
    /// The definition of OpKeyCurtainWallStyleImport class.
    /// It's for curtain wall style import.
    /// </summary>
    public class OpKeyCurtainWallStyleImport : OpKeyStyleImport {
        /// <summary>
        /// The constructor of OpKeyCurtainWallStyleImport.
        /// </summary>
        /// <param name="isStyleNull">Whether the style is null.</param>
        /// <param name="styleStepId">The step id of the style.</param>
        public OpKeyCurtainWallStyleImport(bool isStyleNull, ulong styleStepId)
            : base(isStyleNull, styleStepId) { }
    }

    /// <summary>
    /// The definition of OpKeySpaceStyleImport class.
    /// It's for space style import.
    /// </summary>
    public class OpKeySpaceStyleImport : OpKeyStyleImport {
        /// <summary>
        /// The constructor of OpKeySpaceStyleImport.
        /// </summary>
        /// <param name="isStyleNull">Whether the style is null.</param>
        /// <param name="styleStepId">The step id of the style.</param>
        public OpKeySpaceStyleImport(bool isStyleNull, ulong styleStepId)
            : base(isStyleNull, styleStepId) { }
    }
}
