/*
 * Declares layer creation for IFC work: an FwLayer, AutoCAD layers built from an FwLayer or from
 * name, on, frozen and color values, and a standard AutoCAD layer, returned as ObjectIds.
 */
namespace Autodesk.Aec.Ifc.Interop
{
    public interface ILayerFactoryAdapter
    {

        #region Standard IFC Layers
        Autodesk.Aec.Ifc.FrameWork.FwLayer CreateFwLayer();
        Autodesk.AutoCAD.DatabaseServices.ObjectId CreateAcadLayer(Autodesk.Aec.Ifc.FrameWork.FwLayer layer);
        Autodesk.AutoCAD.DatabaseServices.ObjectId CreateAcadLayer(string layerName, bool isOn, bool isFrozen, Autodesk.AutoCAD.Colors.Color layerColor);
        #endregion

        Autodesk.AutoCAD.DatabaseServices.ObjectId CreateStandardAcadLayer();
    }
}
