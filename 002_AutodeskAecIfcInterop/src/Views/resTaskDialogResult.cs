namespace Autodesk.Aec.Ifc.Interop.Views
{
    /// <summary>
    /// Ids of the common buttons that a task dialog returns (the Win32 dialog command ids)
    /// </summary>
    internal enum resTaskDialogResult
    {
        IDOK = 1,
        IDCANCEL = 2,
        IDCLOSE = 8
    }
}
