namespace Autodesk.AutoCAD.AcImpressionUI
{
    /// <summary>
    /// The data of a style import, handed to <see cref="IImportStyle.ImportStyle"/>.
    /// </summary>
    public class ImportData
    {
    }
}
