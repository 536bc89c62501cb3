/*
 * Lifecycle states a controller can be in, and a contract to set and read that state.
 */
namespace Autodesk.Aec.Ifc.Interop.Controllers
{
    public enum ControllerState
    {
        Started,
        Stopped,
        Completed,
        Error,
        Undefined
    }

    public interface IStatefulContoller
    {
        void SetState(ControllerState state);
        ControllerState GetState();
    }
}
