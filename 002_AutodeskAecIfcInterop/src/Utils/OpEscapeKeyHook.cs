using Autodesk.Aec.Ifc.Interop.Controllers;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Watches for the Escape key while an export or import runs. On this host the key press is a plain
    /// flag: whoever sees the user press Escape sets EscapePressed, and while the hook is on that stops
    /// the active controller, which then ends its operation as cancelled.
    /// </summary>
    public class OpEscapeKeyHook
    {
        #region Data Members
        private bool m_bHooked;
        private bool m_bEscapePressed;
        #endregion

        #region Public Methods
        /// <summary>
        /// Starts watching for the Escape key; a press from before is forgotten.
        /// </summary>
        public void BeginHook()
        {
            m_bEscapePressed = false;
            m_bHooked = true;
        }

        /// <summary>
        /// Stops watching for the Escape key.
        /// </summary>
        public void EndHook()
        {
            m_bHooked = false;
        }

        public bool IsHooked
        {
            get { return m_bHooked; }
        }

        /// <summary>
        /// Whether the user pressed Escape since the hook began; setting it while hooked cancels the running operation.
        /// </summary>
        public bool EscapePressed
        {
            get { return m_bEscapePressed; }
            set
            {
                m_bEscapePressed = value;
                if (!value || !m_bHooked)
                    return;
                IStatefulContoller controller = OpDefaultStateController.GetInstance().GetActiveController();
                if (controller != null && ControllerState.Started == controller.GetState())
                    controller.SetState(ControllerState.Stopped);
            }
        }
        #endregion
    }
}
