/*
 * A task that, when executed, puts the currently active controller into the state and sub-state
 * given at construction and logs the abort reason. Execute fetches the active controller from
 * OpDefaultStateController. The sub-state is set only when that controller also implements
 * IStatefulControllerWithSubState. Any exception is caught and its stack trace is written to
 * Trace. Terminate does nothing.
 */
using System;
using System.Diagnostics;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Common.Tasks;

namespace Autodesk.Aec.Ifc.Interop
{
    internal class OpImportAbortTask : ITask
    {
        public OpImportAbortTask(   ControllerState     state, 
                                    ControllerSubState  subState,
                                    String              abortReason)
        {
            m_ControllerState = state;
            m_ControllerSubState = subState;
            m_AbortReason = abortReason;
        }

        #region ITask Members

        public void Execute()
        {
            try
            {
                IStatefulContoller activeController = OpDefaultStateController.GetInstance().GetActiveController();

                // With no active controller, nothing is changed and the reason is neither logged
                // nor traced.
                if (activeController != null)
                {
                    activeController.SetState(m_ControllerState);

                    IStatefulControllerWithSubState controllerWithSubState = activeController as IStatefulControllerWithSubState;

                    if (controllerWithSubState != null)
                    {
                        controllerWithSubState.SetSubState(m_ControllerSubState);
                    }

                    // The reason goes both to the application log and to Trace, and only after the
                    // state has been set.
                    AppLogger.LogError(m_AbortReason);
                    Trace.WriteLine("Watchdog aborted import operations. " + m_AbortReason);
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is written, not the exception message, and the exception
                // does not propagate to the caller.
                String sTrace = "OpImportAbortTask " + System.Environment.NewLine + ex.StackTrace;
                Trace.WriteLine(sTrace);
            }
        }

        public void Terminate()
        {}

        #endregion

        #region Attributes
        private String m_AbortReason = String.Empty;

        private ControllerState m_ControllerState = ControllerState.Undefined;
        private ControllerSubState m_ControllerSubState = ControllerSubState.Undefined;
        #endregion
    }
}
