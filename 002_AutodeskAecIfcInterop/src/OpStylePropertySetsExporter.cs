/*
 * Opens the style of an AEC object in its own transaction and hands it to OpPropertySetsExporter,
 * so the style's property sets land on the given IFC type.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.FrameWork;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;
using AecEntity = Autodesk.Aec.DatabaseServices.Entity;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Exports the property sets of the style of an AEC object into the property sets of the IFC type
    /// made of that style
    /// </summary>
    public class OpStylePropertySetsExporter
    {
        #region Data Members
        private readonly DBObject m_dbObject;
        private readonly FwStyleBase m_fwStyle;
        #endregion

        #region Constructors
        public OpStylePropertySetsExporter(DBObject dbObject, FwStyleBase fwStyle)
        {
            m_dbObject = dbObject;
            m_fwStyle = fwStyle;
        }
        #endregion

        #region Public Methods
        public void Export()
        {
            AecEntity entity = m_dbObject as AecEntity;
            // Nothing happens for an object that is not an AEC entity, for a null type, or for an
            // invalid style id.
            if (entity == null || m_fwStyle == null || !OpUtils.IsValidObjectId(entity.StyleId))
                return;

            try
            {
                TransactionManager tm = entity.Database.TransactionManager;
                using (Transaction tr = tm.StartTransaction())
                {
                    DBObject style = tm.GetObject(entity.StyleId, OpenMode.ForRead);
                    OpPropertySetsExporter exporter = new OpPropertySetsExporter(style, m_fwStyle);
                    exporter.Export();
                    tr.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                AppLogger.LogException(ex);
            }
        }
        #endregion
    }
}
