/*
 * Builds a comparable key for a layer from its name and color, taken from an IFC framework layer,
 * a drawing layer table record or given values. Every constructor passes through Init, which
 * replaces a null name or color with a default. Two fingerprints are equal when their names match
 * and their colors match after conversion to FwColourRgb, while the hash uses the name alone.
 */
using System;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Common;

namespace Autodesk.Aec.Ifc.Interop
{
    public class OpLayerFingerPrint
    {
        private string m_name = null;
        private Color m_color = null;


        /// <summary>
        /// A null layer, or a layer without a color, still yields a fingerprint through the
        /// defaults in Init.
        /// </summary>
        public OpLayerFingerPrint(FwLayer layer)
        {
            string name = null;
            Color color = null;
            
            if (layer != null)
            {
                name = layer.Name;
                if (layer.Color != null)
                {
                    // The framework color is converted so that all constructors store the same
                    // AutoCAD Color type.
                    color = OpUtils.FwColor2AcColor(layer.Color);
                }
            }
            
           Init(name, color);
        }



        public OpLayerFingerPrint(LayerTableRecord layer)
        {
            string name = null;
            Color color = null;
            if (layer != null)
            {
                name = layer.Name;
                color = layer.Color;
            }

            Init(name, color);
        }


        public OpLayerFingerPrint(String name, Color color)
        {
           Init(name, color);
        }

        /// <summary>
        /// Init turns a null name into an empty string and a null color into color index 0, so
        /// Equals and GetHashCode can read both fields without null checks after construction.
        /// </summary>
        private void Init(string name, Color color)
        {
            m_name = name;
            m_color = color;

            if (m_name == null)
            {
                m_name = String.Empty;
            }
             if (m_color == null)
             {
                 m_color = Color.FromColorIndex(ColorMethod.ByAci, 0);
             }

        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is OpLayerFingerPrint))
            {
                return false;
            }

            OpLayerFingerPrint layerFingerPrint = obj as OpLayerFingerPrint;
            if (layerFingerPrint == null)
            {
                return false;
            }
            // Names compare by value and case-sensitively, and a mismatch returns before any color
            // conversion is done.
            if (this.m_name != layerFingerPrint.m_name)
            {
                return false;
            }
            // Colors are compared as FwColourRgb values, so equality follows that conversion
            // rather than the Color type's own Equals.
            FwColourRgb thisColor = OpUtils.ACAColor2FwColor(this.m_color);
            FwColourRgb thatColor = OpUtils.ACAColor2FwColor(((OpLayerFingerPrint) obj).m_color);
            if (!thisColor.Equals(thatColor))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Hashing on the name alone stays consistent with Equals, because fingerprints that
        /// compare equal always have equal names.
        /// </summary>
        public override int GetHashCode()
        {
            return this.m_name.GetHashCode();
        }

        public String Name
        {
            get
            {
                return m_name;
            }
            // Name feeds GetHashCode, so changing it while the object is a key in a hashed
            // collection leaves the object under its old hash.
            set
            {
                m_name = value;
            }
        }

        public Color Color
        {
            get
            {
                return m_color;
            }
        }
    }
}
