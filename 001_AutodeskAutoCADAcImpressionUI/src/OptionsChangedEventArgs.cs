using System;

namespace Autodesk.AutoCAD.AcImpressionUI
{
    /// <summary>
    /// Event arguments of the OptionsChanged event, see <see cref="OptionsChangedHandler"/>.
    /// </summary>
    public class OptionsChangedEventArgs : EventArgs
    {
    }
}
