/*
 * Internal template validator dialog contract with validate and cancel events, whose Show returns
 * a DialogResult.
 */
using System;

using System.Windows.Forms;

namespace Autodesk.Aec.Ifc.Interop.Views
{
    internal interface IIfcDialogTemplateValidator
    {
        event EventHandler ValidateTemplateEvent;
        event EventHandler CancelEvent;

        DialogResult Show();
    }
}
