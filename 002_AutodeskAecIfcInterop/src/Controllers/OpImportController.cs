using System;
using System.Collections.Generic;
using System.Diagnostics;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;

using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop.Controllers
{
    public delegate void PostExportEventHandler(object sender, EventArgs e);
    public delegate void PostExportXrefEventHandler(object sender, EventArgs e);

    /// <summary>
    /// Controller of the IFC import: keeps the state of the import, the placement of the
    /// container being imported and the IFC objects already imported
    /// </summary>
    public class OpImportController : IStatefulControllerWithSubState, IStatefulContoller
    {
        #region Imported objects
        // IFC step ids of the objects already imported, so that no object is imported twice
        private static HashSet<ulong> s_importedObjects = new HashSet<ulong>();

        private static FwObjectPlacement s_currentContainerPlacement = null;

        /// <summary>
        /// Placement of the spatial container whose elements are being imported: the elements
        /// are placed relative to it
        /// </summary>
        public static FwObjectPlacement CurrentContainerPlacement
        {
            get { return s_currentContainerPlacement; }
            set { s_currentContainerPlacement = value; }
        }

        /// <summary>
        /// Marks an IFC object as imported, so that it is not imported again on its own
        /// </summary>
        public static void SetObjectImported(FwObjectBase fwObject)
        {
            if (fwObject != null)
            {
                s_importedObjects.Add(fwObject.GetStepID());
            }
        }

        /// <summary>
        /// Marks the IFC object of an imported OpObject as imported
        /// </summary>
        public static void SetObjectImported(OpObjectBase opObject)
        {
            if (opObject != null && opObject.GetStepID() != default(ulong))
            {
                s_importedObjects.Add(opObject.GetStepID());
            }
        }

        /// <summary>
        /// Imports a building element into the drawing and marks it as imported
        /// </summary>
        public static void ImportBuildingElement(OpObjectBase opObject)
        {
            if (opObject == null)
            {
                return;
            }

            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                Common.AppLogger.LogDebug("Import cancelled");
                return;
            }

            opObject.Import();
            SetObjectImported(opObject);
        }

        /// <summary>
        /// Tells whether asking for the given number of bytes would run out of memory: more than the
        /// physical memory still available
        /// </summary>
        public static bool IsExpectingOutOfMemory(long requiredBytes)
        {
            return requiredBytes > GetAvailablePhysicalMemory();
        }

        /// <summary>
        /// Physical memory available, from the performance counters of the platform
        /// ("Memory" on Windows, "Mono Memory" under Mono); long.MaxValue when none tells
        /// </summary>
        private static long GetAvailablePhysicalMemory()
        {
            string[][] counters = { new[] { "Memory", "Available Bytes" }, new[] { "Mono Memory", "Available Physical Memory" } };
            foreach (string[] counter in counters)
            {
                try
                {
                    using (PerformanceCounter performanceCounter = new PerformanceCounter(counter[0], counter[1], true))
                    {
                        long available = (long)performanceCounter.NextValue();
                        if (available > 0)
                        {
                            return available;
                        }
                    }
                }
                catch (SystemException)
                {
                    // the category does not exist on this platform
                }
            }
            return long.MaxValue;
        }
        #endregion

        #region Execute
        private const string IFC_DIALOG_NAME = "AecIfcImportDialog";

        /// <summary>
        /// The IFC file that the user picked for the import
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Runs the IFC import: asks for the IFC file to import
        /// </summary>
        public void Execute()
        {
            SetState(ControllerState.Started);
            string sTitle = res.AecIfcDialoglessImport.IMPORT_FROM_IFC;
            PromptFileNameResult result = Views.AecIfcDialoglessBase.PromptOpenFileDialog(sTitle, IFC_DIALOG_NAME,
                "IFC (*.ifc;*.ifczip)|*.ifc;*.ifczip", 0, AcadUi.GetDialogsInitialDirectory(IFC_DIALOG_NAME), string.Empty);
            if (result != null && result.Status == PromptStatus.OK && !string.IsNullOrEmpty(result.StringResult))
            {
                FileName = result.StringResult;
                Common.AppLogger.LogDebug("Import of " + FileName);
            }
            SetState(ControllerState.Stopped);
        }
        #endregion

        #region IStatefulControllerWithSubState
        private ControllerState m_state = ControllerState.Undefined;
        private ControllerSubState m_subState = ControllerSubState.Undefined;

        public void SetState(ControllerState state)
        {
            m_state = state;
        }

        public ControllerState GetState()
        {
            return m_state;
        }

        public void SetSubState(ControllerSubState subState)
        {
            m_subState = subState;
        }

        public ControllerSubState GetSubState()
        {
            return m_subState;
        }
        #endregion
    }
}
