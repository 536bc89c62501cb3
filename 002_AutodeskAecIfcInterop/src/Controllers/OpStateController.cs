using System;
using Autodesk.Aec.Ifc.Common;
namespace Autodesk.Aec.Ifc.Interop.Controllers
{
    /// <summary>
    /// The set of controller states
    /// </summary>
    internal abstract class OpStateControllerBase
    {
        public virtual void Initialize()
        {
        }

        #region Public Methods
        /// <summary>
        /// Register a controller
        /// </summary>
        /// <param name="controller">The controller to register</param>
        public abstract void RegisterMe(IStatefulContoller controller);
        /// <summary>
        /// Return the current states
        /// </summary>
        /// <returns></returns>
        public abstract ControllerState GetControllerState();
        /// <summary>
        /// Return the current states for the given controller
        /// </summary>
        /// <param name="controller">The controller</param>
        /// <returns>The state</returns>
        public abstract ControllerState GetControllerState(IStatefulContoller controller);
        /// <summary>
        /// Return the active controller
        /// </summary>
        /// <returns>The controller</returns>
        public abstract IStatefulContoller GetActiveController();
        #endregion
    }

    /// <summary>
    /// This controller is used to clean up as less as possible internal representations in memory 
    /// between production states of consequtive controllers. It uses the states contract
    /// of the controllers, that are passed to it to manage the cleaning of the internal 
    /// represenation.
    /// Check IStatefulController how a controller can announce to participate in this cleanup process
    /// </summary>
    internal class OpDefaultStateController : OpStateControllerBase
    {
        #region Singleton
        private static OpStateControllerBase m_instance = new OpDefaultStateController();

        public static OpStateControllerBase GetInstance()
        {
            return m_instance;
        }

        private OpDefaultStateController()
        {
            Initialize();
        }
        #endregion

        #region Public Overrides
        public override void Initialize()
        {
            m_activeController = null;
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Register a controller
        /// </summary>
        /// <param name="controller">The controller to register</param>
        public override void RegisterMe(IStatefulContoller controller)
        {
            m_activeController = controller;
        }


        /// <summary>
        /// Return the current states
        /// </summary>
        /// <returns>The current states</returns>
        public override ControllerState GetControllerState()
        {
            ControllerState retState;
            if (m_activeController == null)
            {
                throw new ApplicationException("OpDefaultStateController is not initialized");
            }
            retState = m_activeController.GetState();

            return retState;
        }

        public override ControllerState GetControllerState(IStatefulContoller controller)
        {
            return GetControllerState();
        }

        public override IStatefulContoller GetActiveController()
        {
            return m_activeController;
        }
        #endregion
        private IStatefulContoller m_activeController;
    }
}
