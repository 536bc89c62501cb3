/*
 * Progress reporting contract that raises property change notifications, extends the common
 * IProgressReport, and exposes main and detail progress as percent and description.
 */
using System.Resources;
using System.ComponentModel;

namespace Autodesk.Aec.Ifc.Interop.Views
{
    public interface IProgressReport : INotifyPropertyChanged, Autodesk.Aec.Ifc.Common.IProgressReport
    {
        int GetMainProgressPercent();
        string GetMainProgressDescription();
        int GetDetailProgressPercent();
        string GetDetailProgressDescription();
    }
}
