/*
 * Declares a single contract for applying a style from ImportData.
 */
namespace Autodesk.AutoCAD.AcImpressionUI
{
    public interface IImportStyle
    {
        void ImportStyle(ImportData data);
    }
}
