/*
 * Carries one progress percentage from the export loop to handlers of its progress event.
 */
using System;

namespace Autodesk.Aec.Ifc.Interop.Controllers
{
    public class OpProgressEventArgs : EventArgs
    {
        public int m_percentDone;

        public OpProgressEventArgs(int percent)
        {
            m_percentDone = percent;
        }
    }
}
