/*
 * Simulates an export by raising a progress event ten times, at 10, 20 and so on up to 100
 * percent, blocking the calling thread for 200 ms after each step.
 */
using Autodesk.Aec.Ifc.Common;

namespace Autodesk.Aec.Ifc.Interop.Controllers
{
    public class OpModel
    {
        public event ProgressUpdateHandler ProgressUpdatedEvent;

        public OpModel()
        {
        }

        public void Export()
        {
            int progBarInteger = 0;
            while (progBarInteger < 100)
            {
                progBarInteger += 10;
                // The null check means no handler runs when none is subscribed, and invoking a
                // null delegate would throw.
                if (ProgressUpdatedEvent != null)
                {
                    ProgressUpdatedEvent(this, new OpProgressEventArgs(progBarInteger));
                }
                System.Threading.Thread.Sleep(200);
            }
        }
    }
}
