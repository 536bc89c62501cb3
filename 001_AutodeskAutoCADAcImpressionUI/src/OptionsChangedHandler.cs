namespace Autodesk.AutoCAD.AcImpressionUI
{
    /// <summary>
    /// Defines a delegate that is used to handle the OptionsChanged event.
    /// </summary>
    /// <param name="sender">The sender of this event.</param>
    /// <param name="args">Event arguments.</param>
    public delegate void OptionsChangedHandler(object sender, OptionsChangedEventArgs args);
}
