/*
 * Declares ListViewExtItemsChangedEventHandler, a void delegate taking a sender and
 * ItemsChangedEventArgs.
 */
namespace Autodesk.Aec.Ifc.Interop.Controls
{
    public delegate void ListViewExtItemsChangedEventHandler(object sender, ItemsChangedEventArgs e);
}
