/*
 * Contract for a hook with an Initialize step and methods that adjust a given export or import
 * controller.
 */
namespace Autodesk.Aec.Ifc.Interop.Controllers
{
    public interface IControllerCustomizer
    {
        void Initialize();
        void CustomizeExportController(OpExportController controller);
        void CustomizeImportController(OpImportController controller);
    }
}
