/*
 * Builds a comparable key for a material from its name and display color, either given directly or
 * read from a material definition in its drawing database. Unlike the layer fingerprint, no
 * defaults are applied, so the name and color can stay null. Equals treats a null color as its own
 * value, and the hash uses the name alone.
 */
using System;
using Autodesk.AutoCAD.Colors;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Ifc.Customized;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.Ifc.Interop
{
   class OpMaterialFingerPrint
    {
       private string m_name = null;
        private Color m_color = null;


       /// <summary>
       /// Stores both arguments exactly as given, including null.
       /// </summary>
       public OpMaterialFingerPrint(string sMatName, Color color)
       {

           m_name =  sMatName;
           m_color = color;


       }

       public OpMaterialFingerPrint(Autodesk.Aec.DatabaseServices.MaterialDefinition matDef)
       {
           m_name = null;
           m_color = null;
           var database = matDef.Database;
           Autodesk.AutoCAD.DatabaseServices.TransactionManager transM = database.TransactionManager;
           // The color lookup needs this transaction, so reading the material information and its
           // color both happen before Commit.
           using (Transaction trans = transM.StartTransaction())
           {
               MaterialInformation materialInformation = InteropUtils.GetMaterialInformation(matDef);
               // GetMaterialColor returns a framework color, which is converted here to an AutoCAD
               // Color to match the other constructor.
               m_color = OpUtils.FwColor2AcColor(OpMaterialDefinitionController.GetMaterialColor(materialInformation, trans));
               m_name = matDef.Name;
               trans.Commit();
           }
           
       }

       public override bool Equals(object obj)
       {
           if (obj == null)
           {
               return false;
           }

           if (!(obj is OpMaterialFingerPrint))
           {
               return false;
           }

           OpMaterialFingerPrint materialFingerPrint = obj as OpMaterialFingerPrint;
          
            if (this.Name != materialFingerPrint.Name)
           {
               return false;
           }
           // One null color against a non-null one means unequal, two null colors mean equal
           // without any conversion, and otherwise both colors are compared as FwColourRgb values.
           if (null == this.Color && materialFingerPrint.Color != null)
           {
               return false;
           }
           if(materialFingerPrint.Color != null && this.Color == null)
           {
               return false;
           }
           if (null == materialFingerPrint.Color && null == this.Color)
           {
               return true;
           }
           if (!OpUtils.ACAColor2FwColor(this.Color).Equals(OpUtils.ACAColor2FwColor(materialFingerPrint.Color)))
           {
               return false;
           }

           return true;
       }

       /// <summary>
       /// This stays consistent with Equals, because fingerprints that compare equal share the same
       /// name.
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
