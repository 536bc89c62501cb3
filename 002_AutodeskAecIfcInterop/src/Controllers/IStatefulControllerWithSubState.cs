/*
 * Adds a sub-state, ErrorOOM, ErrorIO or Undefined, to the stateful controller contract, with a
 * setter and getter.
 */
namespace Autodesk.Aec.Ifc.Interop.Controllers
{
    public enum ControllerSubState
    {
        ErrorOOM,
        ErrorIO,
        Undefined
    }

    public interface IStatefulControllerWithSubState : IStatefulContoller
    {
        void SetSubState(ControllerSubState subState);
        ControllerSubState GetSubState();
    }
}
