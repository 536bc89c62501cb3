/*
 * Internal import dialog contract: raises import and validation events and receives the
 * file-validity result.
 */
using System;
using System.Windows.Forms;

namespace Autodesk.Aec.Ifc.Interop.Views
{
    internal interface IIfcDialogImport
    {
        event EventHandler ImportInitiated;
        event EventHandler ValidateIfcEvent;
        void SetIsIfcFileValid(bool bIsValid);
    }
}
