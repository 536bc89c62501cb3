/*
 * Drives one DWG-to-IFC export. The constructor wires up the cleanup singletons, the plug-in
 * customizers and the progress dialog with its cancel handler. Execute shows the export dialog,
 * and its OK handler stores the entered file path, project name and number for DoExport. DoExport
 * configures the framework writer, then exports the project, an optional site and an optional
 * building with its storeys. Under each level it exports the xrefs the drawing repository assigns
 * to it, classifying and writing every xref's objects in one transaction. ControllerState is the
 * shared stop signal: every loop returns as soon as it leaves Started.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using AcadUi = Autodesk.Aec.Ifc.Interop.AcadUi;
using AppLogger = Autodesk.Aec.Ifc.Common.AppLogger;
using Application = System.Windows.Forms.Application;
using BlockReference = Autodesk.AutoCAD.DatabaseServices.BlockReference;
using BlockTableRecord = Autodesk.AutoCAD.DatabaseServices.BlockTableRecord;
using Database = Autodesk.AutoCAD.DatabaseServices.Database;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using FileInfo = System.IO.FileInfo;
using FwBuilding = Autodesk.Aec.Ifc.FrameWork.FwBuilding;
using FwCleanupController = Autodesk.Aec.Ifc.FrameWork.FwCleanupController;
using FwConfigurator = Autodesk.Aec.Ifc.FrameWork.FwConfigurator;
using FwCoordinate = Autodesk.Aec.Ifc.FrameWork.FwCoordinate;
using FwCoordinateOperation = Autodesk.Aec.Ifc.FrameWork.FwCoordinateOperation;
using FwCoordinateReferenceSystemSelect = Autodesk.Aec.Ifc.FrameWork.FwCoordinateReferenceSystemSelect;
using FwException = Autodesk.Aec.Ifc.FrameWork.FwException;
using FwFileHeader = Autodesk.Aec.Ifc.FrameWork.FwFileHeader;
using FwMapConversion = Autodesk.Aec.Ifc.FrameWork.FwMapConversion;
using FwOwnerHistoryAttr = Autodesk.Aec.Ifc.FrameWork.FwOwnerHistoryAttr;
using FwPlacement = Autodesk.Aec.Ifc.FrameWork.FwPlacement;
using FwProject = Autodesk.Aec.Ifc.FrameWork.FwProject;
using FwProjectedCRS = Autodesk.Aec.Ifc.FrameWork.FwProjectedCRS;
using FwPropertySet = Autodesk.Aec.Ifc.FrameWork.FwPropertySet;
using FwRepresentation = Autodesk.Aec.Ifc.FrameWork.FwRepresentation;
using FwSite = Autodesk.Aec.Ifc.FrameWork.FwSite;
using FwSpatialElementBase = Autodesk.Aec.Ifc.FrameWork.FwSpatialElementBase;
using FwVector = Autodesk.Aec.Ifc.FrameWork.FwVector;
using GC = System.GC;
using GeoCoordinateSystem = Autodesk.AutoCAD.DatabaseServices.GeoCoordinateSystem;
using GeoLocationData = Autodesk.AutoCAD.DatabaseServices.GeoLocationData;
using HostApplicationServices = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices;
using IAecIfcExportData = Autodesk.Aec.Ifc.FrameWork.IAecIfcExportData;
using ICollection = System.Collections.ICollection;
using List = System.Collections.Generic.List<Autodesk.Aec.Ifc.Interop.OpDwgRepository>;
using Math = System.Math;
using ObjectId = Autodesk.AutoCAD.DatabaseServices.ObjectId;
using ObjectIdCollection = Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection;
using OpCleanupController = Autodesk.Aec.Ifc.Interop.OpCleanupController;
using OpConfiguration = Autodesk.Aec.Ifc.Interop.OpConfiguration;
using OpDefaultStateController = Autodesk.Aec.Ifc.Interop.Controllers.OpDefaultStateController;
using OpEscapeKeyHook = Autodesk.Aec.Ifc.Interop.OpEscapeKeyHook;
using OpenMode = Autodesk.AutoCAD.DatabaseServices.OpenMode;
using OpFileDescriptionHelper = Autodesk.Aec.Ifc.Interop.OpFileDescriptionHelper;
using OpGuidGenerator = Autodesk.Aec.Ifc.Interop.OpGuidGenerator;
using OpHostExtendedDataHelper = Autodesk.Aec.Ifc.Interop.OpHostExtendedDataHelper;
using OpMapAcDbObjectIdToIfcLineNumber = Autodesk.Aec.Ifc.Interop.OpMapAcDbObjectIdToIfcLineNumber;
using OpObjectCount = Autodesk.Aec.Ifc.Interop.OpObjectCount;
using OpObjectConfig = Autodesk.Aec.Ifc.Interop.OpObjectConfig;
using OpObjectConfigManager = Autodesk.Aec.Ifc.Interop.OpObjectConfigManager;
using OpObjectFactory = Autodesk.Aec.Ifc.Interop.OpObjectFactory;
using OpObjectFactoryBase = Autodesk.Aec.Ifc.Interop.OpObjectFactoryBase;
using OpObjectFactoryManager = Autodesk.Aec.Ifc.Interop.OpObjectFactoryManager;
using OpObjectFilter = Autodesk.Aec.Ifc.Interop.OpObjectFilter;
using OpProgressReport = Autodesk.Aec.Ifc.Interop.OpProgressReport;
using OpPropertySetUtils = Autodesk.Aec.Ifc.Interop.OpPropertySetUtils;
using OpPropertySetsExporter = Autodesk.Aec.Ifc.Interop.OpPropertySetsExporter;
using OpResourceManager = Autodesk.Aec.Ifc.Interop.OpResourceManager;
using OpSpaceContainment = Autodesk.Aec.Ifc.Interop.OpSpaceContainment;
using OpUtils = Autodesk.Aec.Ifc.Interop.OpUtils;
using PostExportEventArgs = Autodesk.Aec.Ifc.Interop.Controllers.PostExportEventArgs;
using PostExportXrefEventArgs = Autodesk.Aec.Ifc.Interop.Controllers.PostExportXrefEventArgs;
using PropertyDataServices = Autodesk.Aec.PropertyData.DatabaseServices.PropertyDataServices;
using PropertyValueUnitPair = Autodesk.Aec.PropertyData.DatabaseServices.PropertyValueUnitPair;
using String = System.String;
using StringBuilder = System.Text.StringBuilder;
using Transaction = Autodesk.AutoCAD.DatabaseServices.Transaction;
using TransactionManager = Autodesk.AutoCAD.DatabaseServices.TransactionManager;
using TypeOfCoordinates = Autodesk.AutoCAD.DatabaseServices.TypeOfCoordinates;
using Vector2d = Autodesk.AutoCAD.Geometry.Vector2d;
using Vector3d = Autodesk.AutoCAD.Geometry.Vector3d;
using Point3d = Autodesk.AutoCAD.Geometry.Point3d;
using Matrix3d = Autodesk.AutoCAD.Geometry.Matrix3d;

using IfcBuildingProperty = Autodesk.Aec.Ifc.Interop.IfcBuildingProperty;

using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.Aec.Ifc.Interop.Controllers;

using SiteXrefSet = System.Collections.Generic.IList<int>;
using BuildingXrefSet = System.Collections.Generic.IList<int>;
using StoreyXrefSet = System.Collections.Generic.IList<int>;
using Autodesk.Aec.Ifc.Interop.Views;


namespace Autodesk.Aec.Ifc.Interop.Controllers
{
    /// <summary>
    /// Controller for export DWG file to IFC file
    /// </summary>
    public class OpExportController : IStatefulControllerWithSubState, IStatefulContoller
    {

        /// <summary>
        /// Static, so it is shared by every controller instance in the session. Execute looks here
        /// for a repository that is logically equivalent to a freshly built one and reuses it. The
        /// dialog then opens with the data kept from an earlier export of the same drawing.
        /// DoExport appends the new repository only when no match was found.
        /// </summary>
        private static IList<OpDwgRepository> m_lPersistentList = new List();

        /// <summary>
        /// Rebuilt for each xref by ClassifyTheObjectsIntoList. It maps every registered factory to
        /// the ids that factory claimed, in the order the factory's Sort left them.
        /// SequentialExportList walks it once classification has finished.
        /// </summary>
        private IDictionary<IObjectFactory, ObjectIdCollection> m_dicFactoryToList;
        /// <summary>
        /// Holds the ids no factory claimed during classification. It also receives ids whose
        /// factory returned null from CreateObject in ExportList. ExportProxyList writes them after
        /// all factory lists. It is recreated for each xref.
        /// </summary>
        private ObjectIdCollection m_lOpProxy;
        /// <summary>
        /// Set to true in the constructor. Execute clears it when an equivalent repository already
        /// sits in m_lPersistentList, which stops DoExport from adding a second entry for the same
        /// drawing.
        /// </summary>
        private bool m_bAddToPersistentList;

        /// <summary>
        /// Sentinel meaning that no xref is currently being exported. ActiveDwgIndex compares
        /// against it to decide its boolean result.
        /// </summary>
        private static readonly int INVALID_DWG_INDEX = -1;
        /// <summary>
        /// Index of the xref being exported. It is set at the start of ExportXref and set back to
        /// the sentinel after that xref's transaction commits. Customizers read it through
        /// ActiveDwgIndex.
        /// </summary>
        private int m_activeDwgIndex;
        /// <summary>
        /// Fingerprint GUID of the root drawing, read from the repository during DoExport. It is
        /// empty until an export reaches that step, and MasterGuid returns it unchanged.
        /// </summary>
        private String m_masterGuid;

        private AecIfcProgressDialog m_progressDlg;
        private OpEscapeKeyHook m_EscapeKeyHook;
        private OpProgressReport m_progressReport;
        /// <summary>
        /// Assigned only by OnButtonOkPressed, after the project fields and the log path have
        /// passed its checks. Execute treats a null value after the dialog closes as nothing to
        /// export, and clears it in its finally block.
        /// </summary>
        private AecIfcDialogExportDataEnteredEvent m_exportEvent;
        private String m_sProcessDescPrefix = String.Empty;

        #region Constructors


        /// <summary>
        /// Default constructor
        /// </summary>
        public OpExportController()
        {
            // Runs first so the cleanup singletons are reset and customizers from other interop
            // assemblies receive this controller before the remaining fields are set. Initialize
            // logs any failure itself, so construction continues even when customization failed.
            Initialize();                           // controller bits
            m_bAddToPersistentList = true;

            m_activeDwgIndex = INVALID_DWG_INDEX;   // an illegal index
            m_masterGuid = String.Empty;

            m_sProcessDescPrefix = res.AecIfcProgressDialog.LABEL_CURRENT_PROCESS_FILE;

            // The progress dialog is built on this report, so the report must exist first.
            ProgressReport = new OpProgressReport();
            m_progressDlg  = new AecIfcProgressDialog(ProgressReport);

            // Must come after the progress dialog is created, because it attaches the cancel
            // handler to that dialog.
            SubscribeToViewChanges();
            SubscribeToModelChanges();

            // The GUID generator is reset and bound to this controller here. DoExport's finally
            // block unbinds it with UnsetController once an export ends.
            OpGuidGenerator.Reset();
            OpGuidGenerator.SetController(this);

            m_EscapeKeyHook = new OpEscapeKeyHook();    // initialize here so that it's not created each time

        } // OpExportController()

        #endregion // Constructors


        /// <summary>
        /// Initialize
        /// </summary>
        private void Initialize()               // controller bits
        {
            try
            {
                // Both cleanup controllers receive Initialize and then InitializeAll, with the
                // interop controller before the framework controller at each step.
                OpCleanupController.GetInstance().Initialize(); // AecIfcInterop
                Autodesk.Aec.Ifc.FrameWork.FwCleanupController.GetInstance().Initialize();  // AecIfcFrameWork
            
                OpCleanupController.GetInstance().InitializeAll();    // AecIfcInterop
                Autodesk.Aec.Ifc.FrameWork.FwCleanupController.GetInstance().InitializeAll(); // AecIfcFrameWork

                // Registers this controller with the default state controller once that controller
                // has been initialized.
                OpDefaultStateController.GetInstance().Initialize();
                OpDefaultStateController.GetInstance().RegisterMe(this);

                // The standard post-export processor is attached to both events before any
                // customizer runs. Multicast delegates call their handlers in subscription order,
                // so handlers a customizer adds in CustomizeExportController run after this
                // processor.
                OpDwgExportPostEventProcessor dwgExportProc = new OpDwgExportPostEventProcessor();

                m_postExportXrefEventHandler += dwgExportProc.PostExportXrefExecute;
                m_postExportEventHandler += dwgExportProc.PostExportExecute;

                // Reflection scan. Every type in OtherInterops that implements an interface named
                // IControllerCustomizer must expose a static, parameterless GetInstance. Its
                // result, when it casts to IControllerCustomizer, is initialized and then handed
                // this controller. Any exception, including a type without GetInstance, ends the
                // whole scan and is only logged.
                foreach (Assembly assembly in OpAssmeblyManager.GetInstance().OtherInterops)
                {
                    Type[] types = assembly.GetTypes();
                    foreach (Type type in types)
                    {
                        if (type.GetInterface("IControllerCustomizer") != null)
                        {
                            MethodInfo methodInfo = type.GetMethod("GetInstance");
                            IControllerCustomizer customizer = methodInfo.Invoke(null, null) as IControllerCustomizer;
                            if (customizer != null)
                            {
                                customizer.Initialize();
                                customizer.CustomizeExportController(this);
                            }
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                AppLogger.LogException(exc);
            }
            finally
            {
                // The message stack is dumped whether initialization succeeded or failed.
                AppLogger.DumpMessageStack();
            }
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        private void Cleanup()
        {
            // Reports the outcome on the command line from the final state. Completed prints the
            // completed message and Stopped prints the cancelled one. Error prints a separate
            // out-of-memory message when the sub-state is ErrorOOM. Started and any other state
            // fall to the default branch, which is what happens when the dialog was dismissed or
            // the OK data was rejected.
            ControllerState state = GetState();
            switch (state)
            {
                case ControllerState.Completed:
                    AcadUi.PrintToCmdLine(res.AecIfcApp.Export_completed);
                    break;
                case ControllerState.Stopped:
                    AcadUi.PrintToCmdLine(res.AecIfcApp.Export_cancelled);
                    break;
                case ControllerState.Error:
                    if (ControllerSubState.ErrorOOM == GetSubState())
                    {
                        AcadUi.PrintToCmdLine(res.AecIfcApp.Export_error_oom);
                    }
                    else
                    {
                        AcadUi.PrintToCmdLine(res.AecIfcApp.Export_error);
                    }
                    break;
                default:
                    AppLogger.LogDebug("Export Controller state is undefined, operation was probably not started.");
                    break;
            }

            // After Cleanup, the ProgressReport property of this instance is null. The progress
            // dialog still holds the report it was constructed with.
            ProgressReport = null;
        }

        #region Export Controller State

        protected OpProgressReport ProgressReport
        {
            get
            {
                return m_progressReport;
            }
            set
            {
                m_progressReport = value;
            }
        }


        /// <summary>
        /// Count and total are set to the same value, so the report reads as complete at that
        /// value.
        /// </summary>
        protected void SetProgessValue(int value)
        {
            ProgressReport.MainElementCount = value;
            ProgressReport.MainElementTotal = value;
        }


        /// <summary>
        /// DoExport raises the second event after a building and all its storeys are written.
        /// ExportXref raises the first after each xref's elements, inside that xref's transaction
        /// before commit. Both are invoked without a null check, so they depend on the handlers
        /// Initialize attaches.
        /// </summary>
        public event PostExportXrefEventHandler m_postExportXrefEventHandler;
        public event PostExportEventHandler m_postExportEventHandler;


        /// <summary>
        /// The state every export loop polls; anything other than Started makes the loop return.
        /// Execute sets it to Started and later to Completed, the cancel button sets Stopped, and
        /// caught exceptions or a failed zip set Error.
        /// </summary>
        private ControllerState m_state;
        /// <summary>
        /// Read only by Cleanup, to choose the out-of-memory message when the state is Error.
        /// </summary>
        private ControllerSubState m_subState = ControllerSubState.Undefined;

        /// <summary>
        /// Sets the export controller state
        /// </summary>
        /// <param name="state">The state to be set</param>
        public void SetState(ControllerState state)
        {
            m_state = state;
        }


        /// <summary>
        /// Gets the export controller state
        /// </summary>
        /// <returns>The state of the export controller</returns>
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

        #endregion // Export Controller State

        #region Public Methods

        /// <summary>
        /// Execute the controller
        /// </summary>
        public void Execute()
        {
            // Started is set before anything else. Cleanup in the finally block can then tell a
            // run that never got past the dialog, which stays Started, from a finished, cancelled
            // or failed one.
            SetState(ControllerState.Started);

            try
            {
                // A new repository describes the current drawing. When an equivalent repository
                // was kept from an earlier export, the new transient data is copied into the old
                // object. That old object is then used, so the dialog shows its earlier settings,
                // and the persistent list gets no duplicate.
                OpDwgRepository dwgRep = new OpDwgRepository();
                foreach (OpDwgRepository opDwgRep in m_lPersistentList)
                {
                    if (opDwgRep.IsLogicallyEquivalentTo(ref dwgRep))
                    {
                        opDwgRep.CopyTransientData(ref dwgRep);
                        dwgRep = opDwgRep;
                        m_bAddToPersistentList = false;
                        break;
                    }
                }
                // The configured log severity is applied before the dialog opens, so messages
                // logged from the dialog and the export are filtered by it.
                Autodesk.Aec.Ifc.Common.AppLogger.SeverityLevel = OpConfiguration.LogSeverity;

                DialogResult dr;

                // Both branches attach OnButtonOkPressed, which fills m_exportEvent. Any result
                // other than OK returns at once. The finally block still runs, and Cleanup then
                // sees the Started state.
                if (AecIfcInterop.Commands.IsDialogless)
                {
                    // get filename here
                    var exportDialogless = new AecIfcDialoglessExport(dwgRep);
                    exportDialogless.ExportInitiated += OnButtonOkPressed;
                    dr = exportDialogless.Show();
                    if (DialogResult.OK != dr)
                    {
                        return;
                    }
                }
                else
                {
                    AecIfcDialogExport dialog = new AecIfcDialogExport(dwgRep);
                    dialog.ButtonOkPressed += OnButtonOkPressed;

                    dr = dialog.ShowDialog();  // wait for the user to enter data
                    if (DialogResult.OK != dr)  // if not ok, then quit without event
                    {
                        return;
                    }
                }

                // An OK result does not guarantee data. OnButtonOkPressed leaves m_exportEvent
                // null when the project name or number is empty, or when the log path is rejected.
                // In those cases nothing is exported.
                if (m_exportEvent == null)
                {
                    return;
                }

                try
                {
                    // begin hooking the escape key
                    m_EscapeKeyHook.BeginHook();
                    // The progress dialog is shown modelessly, and DoEvents lets it paint before
                    // the long DoExport call. DoExport and its helpers keep calling DoEvents so
                    // the dialog's cancel button can be clicked while they run.
                    m_progressDlg.BringToFront();
                    m_progressDlg.Focus();
                    String progressDlgTitle = res.AecIfcProgressDialog.TITLE_IFC_EXPORT_PROGRESS;
                    m_progressDlg.Text = progressDlgTitle;
                    m_progressDlg.Show();
                    Application.DoEvents();

                    DoExport(m_exportEvent);
                    // The outer finally block calls CloseMe again, but only when the dialog has
                    // not been disposed yet.
                    m_progressDlg.CloseMe();

                    AppLogger.Log(res.AecIfcApp.Export_ended + DateTime.Now.ToString() + System.Environment.NewLine);
                    // Only Started turns into Completed. A cancel (Stopped) or an error set inside
                    // DoExport keeps its value, and Cleanup prints the matching message.
                    if (ControllerState.Started == GetState())
                    {
                        SetState(ControllerState.Completed);
                    }
                }
                finally
                {
                    // unhook escape key
                    if (m_EscapeKeyHook != null) m_EscapeKeyHook.EndHook();
                }
            }
            catch (System.Exception exc)
            {
                // DoExport catches exceptions thrown in its own try block. Failures that land here
                // therefore come from outside that block, such as the repository lookup, the
                // dialogs, the progress dialog calls or DoExport's finally block.
                AppLogger.LogException(exc);
                SetState(ControllerState.Error);
            }
            finally
            {
                if (m_progressDlg != null && !m_progressDlg.IsDisposed)
                {
                    m_progressDlg.CloseMe();
                }
                // Clearing the stored data means the next Execute on this instance exports nothing
                // until the OK handler runs again.
                m_exportEvent = null;
                AppLogger.DumpMessageStack();

                Cleanup();
            }
        } // Execute

        #endregion // Public Methods

        #region Domain Logic

        #region Event Handler

        /// <summary>
        /// When the Cancel button is pressed in the Progress Dialog
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="evt">Progress Dialog Event</param>
        private void OnProgressButtonCancelPressed(Object sender, EventArgs evt)
        {
            // Stopped is polled by the export loops, so the export ends at the next check rather
            // than at once. DoEvents lets the click finish processing. Disabling every control
            // prevents a second click.
            SetState(ControllerState.Stopped);
            Application.DoEvents();
            // Disable every control on the progress dialog
            foreach (Control ctrl in m_progressDlg.Controls)
            {
                ctrl.CausesValidation = false;
                ctrl.Enabled = false;
            }
        }

        /// <summary>
        /// Disable Cancel button on Progress Dialog, 
        /// because it should not be cancelled anymore when
        /// the I/O is already started
        /// </summary>
        private void DisableProgressCancel()
        {
            // Called just before fwConfig.Flush, so the file write can no longer be cancelled from
            // the dialog. It returns quietly when the dialog is gone or disposed.
            if (m_progressDlg == null || m_progressDlg.IsDisposed) return;
            // Disable every control on the progress dialog
            foreach (Control ctrl in m_progressDlg.Controls)
            {
                ctrl.CausesValidation = false;
                ctrl.Enabled = false;
            }
        }

        /// <summary>
        /// Subscribe to the View Events
        /// </summary>
        private void SubscribeToViewChanges()
        {
            m_progressDlg.ButtonCancelPressed += OnProgressButtonCancelPressed;
        }

        /// <summary>
        /// Subscribe to the Model Changed Event
        /// </summary>
        private void SubscribeToModelChanges()
        {
        }

        /// <summary>
        /// Validates the dialog data and keeps a copy of it for Execute. It requires an
        /// AecIfcDialogExportDataEnteredEvent with a non-empty project name and number; otherwise
        /// nothing is stored. The log file sits next to the IFC file with the same base name, so
        /// C:\out\model.ifc gives C:\out\model.log.
        /// </summary>
        public void OnButtonOkPressed(Object sender, EventArgs evt)
        {
            AecIfcDialogExportDataEnteredEvent opEvt = evt as AecIfcDialogExportDataEnteredEvent;
            if (opEvt != null && opEvt.m_ProjectName.Length != 0 && opEvt.m_ProjectNumber.Length != 0)
            {
                try
                {
                    string logFilePath = Path.GetDirectoryName(opEvt.m_ifcFileName);
                    logFilePath += ('\\' + Path.GetFileNameWithoutExtension(opEvt.m_ifcFileName) + ".log");
                    AppLogger.SetLogFile(logFilePath, false);
                }
                catch (System.ArgumentException)
                {
                    SetState(ControllerState.Error);	// invalid path sent by the client, notify client via status
                    return;
                }
                catch (System.IO.PathTooLongException)
                {
                    SetState(ControllerState.Error);	// file path exceeds OS character limit, notify client via status
                    return;
                }
                // Logging starts, and the start time is written, only after the log file has been
                // set successfully.
                AppLogger.startEmptyLogging();
                AppLogger.Log(res.AecIfcApp.Export_started + DateTime.Now.ToString() + System.Environment.NewLine);

                // A fresh event object is built from the entered fields instead of keeping the
                // sender's instance.
                m_exportEvent = new AecIfcDialogExportDataEnteredEvent(opEvt.m_ifcFileName,
                    opEvt.m_ProjectName, opEvt.m_ProjectNumber, opEvt.m_DwgRep);

                AppLogger.DumpMessageStack();
            }
        } // OnButtonOkPressed

        #endregion // Event Handler

        #region Public Helper Methods

        /// <summary>
        /// Public method provided for the export controller customizor
        /// to get the current processing drawing index
        /// </summary>
        public Boolean ActiveDwgIndex(out int index)
        {
            // Returns true with the current xref index only while ExportXref runs between setting
            // the index and committing its transaction. For example, during the export of xref 3,
            // index is 3 and the result is true. Otherwise index is -1 and the result is false.
            Boolean result = false;

            index = m_activeDwgIndex;
            if (m_activeDwgIndex != INVALID_DWG_INDEX)
                result = true;

            return result;
        }

        /// <summary>
        /// Public method provided for the export controller customizor
        /// to get the master Guid
        /// </summary>
        public String MasterGuid()
        {
            // Returns an empty string until DoExport has read the root fingerprint. After that it
            // keeps the value from the last drawing exported by this instance.
            return m_masterGuid;
        }

        #endregion // Public Helper Methods

        #region Private Helper Methods

        /// <summary>
        /// Call all the export functions 
        /// to export from the DWG file to IFC file
        /// </summary>
        private void DoExport(AecIfcDialogExportDataEnteredEvent data)
        {
            FwConfigurator fwConfig = FwConfigurator.GetInstance();

            // bHasSite decides, in the finally block, whether the drawing's geographic location is
            // logged as not written. bIsProjWCS turns false for the 2x3 schema, and no map
            // conversion is written then.
            Boolean bHasSite      = false;
            Boolean bIsProjWCS    = true;
            Boolean geoForNonSite = false;

            OpDwgRepository dwgRep = data.m_DwgRep;

            String ifcTempFileName = String.Empty;

            try
            {
                // The temporary filter and allow lists are reset at the start. Entries from a
                // previous export, such as the "AeccDb*" pattern added during the site pass,
                // therefore do not carry over.
                OpObjectFilter.GetInstance().ResetTemporaryFilterList();
                OpObjectFilter.GetInstance().ResetTemporaryAllowList();

                OpConfiguration opConfig = new OpConfiguration();
                fwConfig.SetSchema(opConfig.Schema);

                // A failed pre-export returns before the output path or header is set. The
                // controller state is left as it is, and the finally block still runs cleanup,
                // CloseFile and the zip step.
                if (fwConfig.PreExport() == false)
                {
                    AppLogger.LogError("Pre-export function failed!");
                    return;
                }

                OpObjectConfigManager displayConfig = OpObjectConfigManager.GetInstance();
                displayConfig.InitdisplayConfig();

                OpObjectFilter.GetInstance().UpdateExportSelectionOption();

                Application.DoEvents();

                // For a zipped target, the IFC is first written to the temp folder under the same
                // name with an .IFC extension. For example, D:\out\model.ifczip becomes model.IFC
                // in the temp folder. The finally block zips that file to the chosen path and
                // deletes the temporary one.
                if (OpUtils.IsIfcZipFile(data.m_ifcFileName))
                {
                    String iftTempFolder = OpUtils.getIfcTempFolder();
                    ifcTempFileName = Path.Combine(iftTempFolder, Path.GetFileName(data.m_ifcFileName));
                    ifcTempFileName = Path.ChangeExtension(ifcTempFileName, ".IFC");
                }
                else
                {
                    ifcTempFileName = data.m_ifcFileName;
                }
                OpHostExtendedDataHelper.GetResourceAssignment(HostApplicationServices.WorkingDatabase);



                // Set file descriptions, file name, and etc. information
                List <String> aFileDesc = new List<String>();
                // The header's description lines come from the configured file description,
                // expanded by OpFileDescriptionHelper. The configured author, company, location
                // and authorization are added alongside them.
                OpFileDescriptionHelper strHelper = new OpFileDescriptionHelper();
                aFileDesc.AddRange(strHelper.GetFileDescriptions(opConfig.FileDesc));
                FwFileHeader fileHeader = new FwFileHeader(aFileDesc,
					opConfig.Author, opConfig.Company,
					opConfig.Location, opConfig.Authorization);

                fwConfig.SetFileHeader(ref fileHeader);

				// Without the tech preview exporter, the owner history is set here, before the
				// file name. With it, the owner history is set only after the translator has
				// written its file, further down.
				if (!fwConfig.IsAecIfcTechPreviewExportOn())
				{
				    SetOwnerHistory(fwConfig, opConfig);
				}
				fwConfig.SetFileNameFullPath(ref ifcTempFileName);

                geoInfoContainer geoContainer;
                // GetGeographicLocation fills geoContainer even when it returns false. True north
                // is set from the drawing's north direction, as a 2D axis vector, only when
                // geographic data was found.
                Boolean drawingHasGeoForSite = GetGeographicLocation(HostApplicationServices.WorkingDatabase, out geoContainer);
                if (drawingHasGeoForSite)
                {
                    FwVector trueNorth = new FwVector(geoContainer.northDir.X, geoContainer.northDir.Y);
                    trueNorth.VectorType = Autodesk.Aec.Ifc.FrameWork.enumVectorType.VtAxis2;
                    fwConfig.SetTrueNorth(trueNorth);
                }

                // The repository is refreshed before it is stored in the persistent list and
                // before its GUID, xref count and site and building data are read.
                dwgRep.RefreshRepository();
                if (m_bAddToPersistentList)
                {
                    m_lPersistentList.Add(dwgRep);
                }

                m_masterGuid = dwgRep.GetRootFingerPrintGuid();

                double tolerance = Autodesk.Aec.Ifc.Customized.CmStream.GetAModelerTolerance();
                fwConfig.Precision = tolerance;

                // The main progress total is the repository's xref count. ExportXref advances the
                // count by one per call and stops at this total, even though building and storey
                // xrefs can be visited in both the site pass and the building pass.
                ProgressReport.MainElementTotal = dwgRep.GetXrefTotalCount();
                Application.DoEvents();


                // Check schema
				if (fwConfig.IsSchema2x3())
				{
					bIsProjWCS = false;
				}


                // need map conversion or site lat, long if geographic location is present
				if (bIsProjWCS && drawingHasGeoForSite)
				{
					fwConfig.MapConversion = new FwMapConversion();
					fwConfig.MapConversion.SourceCRS = null;
					fwConfig.MapConversion.TargetCRS = new FwProjectedCRS(geoContainer.name);
                    fwConfig.MapConversion.TargetCRS.Description = geoContainer.description;
					fwConfig.MapConversion.TargetCRS.GeodeticDatum = geoContainer.datum;
					fwConfig.MapConversion.Eastings = geoContainer.eastings;
					fwConfig.MapConversion.Northings = geoContainer.northings;
					fwConfig.MapConversion.OrthogonalHeight = geoContainer.orthogonalHeight;
				}

                // Creates the output folder when it does not exist, so the file can later be
                // opened there.
                if (!String.IsNullOrEmpty(ifcTempFileName))
                {
                    FileInfo fileInfo = new FileInfo(ifcTempFileName);
                    if (!fileInfo.Directory.Exists)
                    {
                        fileInfo.Directory.Create();
                    }
                }

                // These three stay null unless the tech preview branch loads a site that contains
                // a building. The ?? fallbacks below then build new project, site and building
                // objects.
                OpProject opAecReaderProject = null;
                OpSite opAecReaderSite = null;
                OpBuilding opAecReaderBuilding = null;

                // Tech preview path: the project GUID comes from the drawing's extended data or is
                // generated. The building GUID comes from the building resource or is generated,
                // and the building is named after the project. The managed translator writes the
                // file. The project is then loaded back, and its first site and first building are
                // wrapped so the classic path below reuses them.
                if (fwConfig.IsAecIfcTechPreviewExportOn())
                {
                    IAecIfcExportData newData = new IAecIfcExportData();
                    newData.DwgFileName = HostApplicationServices.WorkingDatabase.Filename;
                    newData.IfcFileName = ifcTempFileName;

                    // NOTE: Probably need to find out if this is maintained from the IFC, 
                    //       if so we could use this as opposed to generating a new GUID
                    String hostExtProjGuid, hostExtProjName, hostExtProjDesc, hostExtProjNum;
                    OpHostExtendedDataHelper.GetProjectAttributes(HostApplicationServices.WorkingDatabase,
                        out hostExtProjGuid,
                        out hostExtProjName,
                        out hostExtProjDesc,
                        out hostExtProjNum);
                    if (String.IsNullOrEmpty(hostExtProjGuid))
                    {
                        hostExtProjGuid = OpGuidGenerator.GenerateGUID(OpGuidGenerator.ProjectLevelType.Project);
                    }
                    newData.ProjectGuid = hostExtProjGuid;
                    // OnButtonOkPressed accepts only non-empty name and number, so the host values
                    // are used here only when these fields are null.
                    newData.ProjectName = data.m_ProjectName ?? hostExtProjName;
                    newData.ProjectNumber = data.m_ProjectNumber ?? hostExtProjNum;
                    newData.ProjectDescription = hostExtProjDesc;

                    newData.SiteGuid = OpGuidGenerator.GenerateGUID(OpGuidGenerator.ProjectLevelType.Site);
                    newData.SiteName = dwgRep.GetSiteName();
                    newData.SiteDescription = dwgRep.GetSiteDescription();

                    // NOTE: we are faking one building
                    IfcBuildingProperty ifcBuildingProperty = OpResourceManager.GetInstance().IfcBuilding;
                    newData.BuildingGuid = ifcBuildingProperty.GUID;
                    if (String.IsNullOrEmpty(newData.BuildingGuid))
                    {
                        newData.BuildingGuid = OpGuidGenerator.GenerateGUID(OpGuidGenerator.ProjectLevelType.Building);
                    }
                    newData.BuildingName = newData.ProjectName;

                    Autodesk.Aec.Ifc.FrameWork.AecIfcTranslatorMgd.Export(fwConfig, newData);

                    FwProject aecReaderProject = fwConfig.LoadQUALENIX();
                    // Only the first spatial element, taken as a site, and its first building are
                    // used. The site's aggregation children are cleared after Retrieve. If either
                    // object is missing, all three wrappers stay null, and new objects are built
                    // from the dialog data instead.
                    FwSite aecReaderSite = aecReaderProject?.SpatialElements?.FirstOrDefault() as FwSite;
                    if (aecReaderSite != null)
                    {
                        aecReaderSite.Retrieve();
                        aecReaderSite.AggregationChildren?.Clear();
                        FwBuilding aecReaderBuilding = aecReaderSite.Buildings?.FirstOrDefault();
                        if (aecReaderBuilding != null)
                        {
                            aecReaderBuilding.Retrieve();

                            opAecReaderProject = new OpProject(aecReaderProject);
                            opAecReaderSite = new OpSite(aecReaderSite);
                            opAecReaderBuilding = new OpBuilding(aecReaderBuilding);
                        }
                    }
                    SetOwnerHistory(fwConfig, opConfig);
                }
                // Export the Project =============================================
                using (OpProject opProject = opAecReaderProject ?? new OpProject(data.m_ProjectNumber, data.m_ProjectName))
                {
                    String hostExtProjGuid, hostExtProjName, hostExtProjDesc, hostExtProjNum;
                    OpHostExtendedDataHelper.GetProjectAttributes(HostApplicationServices.WorkingDatabase,
                        out hostExtProjGuid,
                        out hostExtProjName,
                        out hostExtProjDesc,
                        out hostExtProjNum);

                    opProject.GUID = hostExtProjGuid;
                    if (String.IsNullOrEmpty(opProject.Name))
                    {
                        opProject.Name = hostExtProjName;
                    }

                    if (String.IsNullOrEmpty(opProject.Description))
                    {
                        opProject.Description = hostExtProjDesc;
                    }

                    if (String.IsNullOrEmpty(opProject.LongName))
                    {
                        opProject.LongName = opProject.Name;
                    }

                    opProject.PropertySets = OpHostExtendedDataHelper.GetProjectPropertySet(HostApplicationServices.WorkingDatabase);

                    opProject.Export();
                    // The first cancellation check comes after the project is written, so a cancel
                    // pressed earlier still leaves a file containing the project.
                    if (ControllerState.Started != GetState())
                    {
                        AppLogger.LogDebug("DoExport cancelled");
                        return;
                    }

                    OpSpatialContainerBase container = opProject;

                    // Export the Site ============================================
                    // NOTE: If there are no xrefs, we can't export a site, because the site containts no
                    // placement info.  We might be able to change this in the future and still
                    // export a site and placement.
                    Boolean hasAeccEntity = dwgRep.ContainsAeccObjects() && OpObjectFilter.GetInstance().ContainsCivilElementsToExport();
                    OpSite opSite = null;
                    if (dwgRep.GetChildXrefs(dwgRep.GetRoot()).Count > 0 | hasAeccEntity)
                    {
                        bHasSite = true;
                        Application.DoEvents();

                        opSite = opAecReaderSite ?? new OpSite(dwgRep.GetSiteName(),
                                   dwgRep.GetSiteTransformation(),
                                   dwgRep.GetSiteDescription());

                        // The site's property sets are merged from all site xrefs. For keys that
                        // repeat, the set from the first xref in the list is kept.
                        opSite.PropertySets = GetPSetFromXrefs(dwgRep, dwgRep.GetSiteXrefs());
                        if (geoForNonSite == false && drawingHasGeoForSite)
                        {
                            // Degrees are split into the four-part integer form built by
                            // GeographicLocationDouble2IntArray; the elevation is copied as is.
                            opSite.Latitude = GeographicLocationDouble2IntArray(geoContainer.latitude);
                            opSite.Longitude = GeographicLocationDouble2IntArray(geoContainer.longitude);
                            opSite.Elevation = geoContainer.altitude;
                        }
                        opSite.Container = opProject;
                        opSite.Export();

                        // Export xrefs contained by the site [usually, this is XTOP]
                        SiteXrefSet     listAeccXrefSite     = dwgRep.GetSiteXrefs();
                        foreach (Int32 idx in listAeccXrefSite)
                        {
                            if (ControllerState.Started != GetState())
                            {
                                AppLogger.LogDebug("DoExport cancelled");
                                return;
                            }
                            ExportXref(dwgRep, idx, opSite);
                        }

                        // Export xrefs contained by the building in the site
                        OpObjectFilter.GetInstance().AddToTemporaryAllowList("AeccDb*");

                        BuildingXrefSet listAeccXrefBuilding = dwgRep.GetBuildingXrefs();
                        foreach (Int32 idx in listAeccXrefBuilding)
                        {
                            if (ControllerState.Started != GetState())
                            {
                                AppLogger.LogDebug("DoExport cancelled");
                                return;
                            }
                            ExportXref(dwgRep, idx, opSite);
                        }

                        Int32 i, iStoreyCount;
                        iStoreyCount = dwgRep.GetStoreyCount();
                        for (i = 0; i < iStoreyCount; i++)
                        {
                            StoreyXrefSet listXrefsInStorey = dwgRep.GetStoreyXrefs(i);
                            foreach (Int32 idx in listXrefsInStorey)
                            {
                                if (ControllerState.Started != GetState())
                                {
                                    AppLogger.LogDebug("DoExport cancelled");
                                    return;
                                }
                                ExportXref(dwgRep, idx, opSite);
                            }
                        }
                        // After the site pass, the pattern moves from the allow list to the filter
                        // list. The building pass below then visits the same building and storey
                        // xrefs with classes matching "AeccDb*" filtered out.
                        OpObjectFilter.GetInstance().ResetTemporaryAllowList();
                        OpObjectFilter.GetInstance().AddToTemporaryFilterList("AeccDb*");

                        // The site becomes the container, so when there is a site the building is
                        // placed under it.
                        container = opSite;
                    }

                    // Export the building if there are elements in the drawing ( not AEC )
                    if (OpObjectFilter.GetInstance().ContainsNonCivilElementsToExport())
                    {
                        using (OpBuilding opBuilding = opAecReaderBuilding ??
                            new OpBuilding(data.m_ProjectName, dwgRep.GetBuildingTransformation(), dwgRep.GetBuildingDescription()))
                        {
                            opBuilding.Container = container;

                            // Building data comes from the shared building resource. The GUID is
                            // always overwritten from it. Name, description, long name and object
                            // type are filled only when empty, so values from a building loaded in
                            // the tech preview branch win.
                            IfcBuildingProperty ifcBuildingProperty = OpResourceManager.GetInstance().IfcBuilding;

                            //building guid, name, longname, description from building object stored in global object (from resources)
                            opBuilding.GUID = ifcBuildingProperty.GUID;
                            if (String.IsNullOrEmpty(opBuilding.Name))
                            {
                                opBuilding.Name = ifcBuildingProperty.Name;
                            }
                            if (String.IsNullOrEmpty(opBuilding.Description))
                            {
                                opBuilding.Description = ifcBuildingProperty.Description;
                            }
                            if (String.IsNullOrEmpty(opBuilding.LongName))
                            {
                                opBuilding.LongName = ifcBuildingProperty.LongName;
                            }
                            if (String.IsNullOrEmpty(opBuilding.ObjectType))
                            {
                                opBuilding.ObjectType = ifcBuildingProperty.ObjectType;
                            }
                            // TrimStart removes any leading run of the characters k, I, f and c,
                            // not a fixed prefix. For example, "kIfcElement" becomes "Element".
                            opBuilding.CompositionType = ifcBuildingProperty.CompositionType.ToString().TrimStart('k', 'I', 'f', 'c');


                            opBuilding.ReferenceHeightElevation = ifcBuildingProperty.ElevationOfRefHeight;
                            opBuilding.TerrainElevation = ifcBuildingProperty.ElevationOfTerrain;
                            FwPropertySet fwpSet = new FwPropertySet();
                            ifcBuildingProperty.updatePropertySet(ref fwpSet);
                            opBuilding.PropertySets = fwpSet;
                            // Quantity sets are attached only when quantities are enabled in the
                            // configuration and the resource provides a non-null set.
                            if (OpConfiguration.Quantity)
                            {
                                if (ifcBuildingProperty.getQuantity() != null)
                                    opBuilding.QuantitySets.Add(ifcBuildingProperty.getQuantity());
                            }
                            opBuilding.Export();

                            // Export xrefs contained by the building
                            BuildingXrefSet listAeccXrefBuilding = dwgRep.GetBuildingXrefs();
                            foreach (Int32 idx in listAeccXrefBuilding)
                            {
                                if (ControllerState.Started != GetState())
                                {
                                    AppLogger.LogDebug("DoExport cancelled");
                                    return;
                                }
                                ExportXref(dwgRep, idx, opBuilding);
                            }

                            Int32 i, iStoreyCount;
                            iStoreyCount = dwgRep.GetStoreyCount();
                            for (i = 0; i < iStoreyCount; i++)
                            {
                                // Cancellation is checked once per storey and again before each
                                // storey xref. A storey with no xrefs is skipped before its
                                // transformation is read.
                                if (ControllerState.Started != GetState())
                                {
                                    AppLogger.LogDebug("DoExport cancelled");
                                    return;
                                }

                                string storeyName = dwgRep.GetStoreyName(i);

                                if (0 == dwgRep.GetStoreyXrefs(i).Count) //no xrefs found
                                    continue;							   //shouldn't export the building storey, avoid get a invalid matrix.
                                Matrix3d storeyWcsTransform = dwgRep.GetStoreyTransformation(i);

                                // update storey transformation using global storey offset 			
                                double[] arrayTransform = storeyWcsTransform.ToArray();
                                if (16 == arrayTransform.Length)
                                {
                                    arrayTransform[11] += dwgRep.StoreyOffset;
                                }
                                storeyWcsTransform = new Matrix3d(arrayTransform);
                                using (OpBuildingStorey opStorey = new OpBuildingStorey(storeyName,
                                    storeyWcsTransform,
                                    dwgRep.GetStoreyDescription(i)))
                                {
                                    // The elevation is read from the storey's absolute location
                                    // after construction, so it comes from the offset-adjusted
                                    // transform.
                                    opStorey.Elevation = opStorey.AbsCoordinate.Location.Z;
                                    opStorey.Container = opBuilding;
                                    opStorey.PropertySets = GetPSetFromXrefs(dwgRep, dwgRep.GetStoreyXrefs(i));
                                    // The storey GUID comes from the storey drawing in the
                                    // repository, not from the generator.
                                    opStorey.GUID = dwgRep.GetStoreyDwgGUID(i);




                                    opStorey.Export();
                                    StoreyXrefSet storeyXrefSet = dwgRep.GetStoreyXrefs(i);
                                    foreach (Int32 idx in storeyXrefSet)
                                    {
                                        if (ControllerState.Started != GetState())
                                        {
                                            AppLogger.LogDebug("DoExport cancelled");
                                            return;
                                        }
                                        ExportXref(dwgRep, idx, opStorey);
                                    }
                                }
                            }

                            // Raised after all storeys are written and before the building is
                            // disposed, so handlers can still reach the building object.
                            m_postExportEventHandler(this, new PostExportEventArgs(opBuilding));
                        }
                    }

                    // The site is not in a using block, so it is disposed here once the building
                    // pass is finished.
                    if (opSite != null)
                    {
                        opSite.Dispose();
                    }

                    // Catches a cancel or an error set during the building pass before the
                    // progress is forced to 100% and the file is flushed.
                    if (ControllerState.Started != GetState())  // catch any modifications to state indicating termination
                    {
                        AppLogger.LogDebug("DoExport cancelled");
                        return;
                    }
                }

                // Force the progress dialog to be 100% complete
                ProgressReport.MainElementCount = ProgressReport.MainElementTotal;
                ProgressReport.DetailElementCount = ProgressReport.DetailElementTotal;
                m_progressDlg.RaiseMainProgressChangedEvent();
                m_progressDlg.RaiseDetailProgressChangedEvent();

                // The cancel button is disabled before Flush, so the file write cannot be
                // interrupted from the dialog.
                DisableProgressCancel();
                fwConfig.Flush();
            }
            catch (FwException exc)
            {
                // Framework exceptions and all other exceptions are handled the same way: they are
                // logged and the state becomes Error. The finally block still runs.
                AppLogger.LogException(exc);
                SetState(ControllerState.Error);
            }
            catch (System.Exception exc)
            {
                AppLogger.LogException(exc);
                SetState(ControllerState.Error);
            }
            finally
            {
                // Runs after success, cancel or error. It logs an unwritten geographic location
                // when no site was exported, logs the object count and runs overall cleanup in
                // both layers. It unbinds the GUID generator, then forces collection and
                // finalization before the file is closed.
                if (!bHasSite) LogGeographicLocation(geoForNonSite);
                OpObjectCount.GetInstance().LogObjectCount();
                OpCleanupController.GetInstance().OverallCleanUp();  // AecIfcInterop
                Autodesk.Aec.Ifc.FrameWork.FwCleanupController.GetInstance().OverallCleanUp();  // AecIfcFrameWork
                OpGuidGenerator.UnsetController();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                fwConfig.CloseFile();

                if (OpUtils.IsIfcZipFile(data.m_ifcFileName))
                {
                    // The zip step runs even after a cancel or an error. The temporary file is
                    // deleted whether or not zipping succeeded, and only a failed zip changes the
                    // state, to Error.
                    Boolean zipResult = OpUtils.ZipIfcFile(ifcTempFileName, data.m_ifcFileName);
                    File.Delete(ifcTempFileName);
                    if (!zipResult)
                    {
                        AppLogger.LogError("Zip .ifczip file failed");
                        SetState(ControllerState.Error);
                    }
                }
            }


        } // DoExport

        /// <summary>
        /// Builds the owner history from one of two sources. When the resource manager holds an
        /// owning user, that user is exported first and its framework object goes into the
        /// attribute. Otherwise the organisation and owning person from the configuration are used.
        /// Both forms carry the configured application id, version, name and platform.
        /// </summary>
        private static void SetOwnerHistory(FwConfigurator fwConfig, OpConfiguration opConfig)
        {
	        FwOwnerHistoryAttr ifcOwnerHistory;
            if (OpResourceManager.GetInstance().IfcOwnerHistory.OwningUser != null)
            {
                // Use ForgeId from DBIfcOwningUser, .ifcNativeOwnerHistory
                OpResourceManager.GetInstance().IfcOwnerHistory.OwningUser.Export();
                ifcOwnerHistory = new FwOwnerHistoryAttr(
                    opConfig.AppId, opConfig.AppVersion, opConfig.AppName,
                    opConfig.OsPlatform, OpResourceManager.GetInstance().IfcOwnerHistory.OwningUser.FwObj);
            }
            else
            {
                // Use standing OwningPerson, i.e. .ifcOwnerHistory

                ifcOwnerHistory = new FwOwnerHistoryAttr(opConfig.OrgId, opConfig.OrgName, opConfig.OrgDesc,
                    opConfig.AppId, opConfig.AppVersion, opConfig.AppName, opConfig.OsPlatform, opConfig.OwningPerson);
            }

            fwConfig.SetOwnerHistory(ref ifcOwnerHistory);
        }


        /// <summary>
        /// Writes the drawing's latitude, longitude and altitude to the log, with a note that they
        /// were not written to the file. The sign becomes a hemisphere word; for example, latitude
        /// -33.5 is logged as 33.5 SOUTH. Nothing is written when the flag is true or the drawing
        /// has no geographic data.
        /// </summary>
        void LogGeographicLocation(Boolean ifcHasSite)
        {
            geoInfoContainer geoContainer;
            if (!ifcHasSite && GetGeographicLocation(HostApplicationServices.WorkingDatabase, out geoContainer))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine();
                sb.AppendLine("\t===============================================================");
                sb.AppendLine("\tIFC export did not write geographic location into the IFC file.");
                sb.AppendLine("\tThe reason is that the exported IFC file has no IfcSite.");
                sb.AppendLine("\t===============================================================");
                sb.AppendLine("\tDrawing Geographic Location:");
                sb.AppendLine("\t    Latitude\t: " + Math.Abs(geoContainer.latitude) +
                    (geoContainer.latitude >= 0 ? " NORTH" : " SOUTH"));
                sb.AppendLine("\t    Longitude\t: " + Math.Abs(geoContainer.longitude) +
                    (geoContainer.longitude >= 0 ? " EAST" : " WEST"));
                sb.AppendLine("\t    Altitude\t: " + Math.Abs(geoContainer.altitude));
                AppLogger.Log(sb.ToString());
            }
        }


        Boolean GetGeographicLocation(Database db, out geoInfoContainer geo)
        {
            // Every field of the out struct is set first, to zeros, empty strings and the Z axis
            // as north, so callers get defined values even when the method returns false.
            geo.name = "";
            geo.description = "";
            geo.datum = "";
            geo.latitude = 0.0;
            geo.longitude = 0.0;
            geo.altitude = 0.0;
            geo.northDir = Vector3d.ZAxis;
            geo.eastings = 0;
            geo.northings = 0;
            geo.orthogonalHeight = 0;
            ObjectId geoDataObjId = ObjectId.Null;
            try
            {
                geoDataObjId = db.GeoDataObject;
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
                // The GeoDataObject property throws if the object is not open (open mode read or write)
            }

            // A drawing without a valid geographic data object returns false with the defaults
            // above.
            if (!OpUtils.IsValidObjectId(geoDataObjId))
            {
                return false;
            }

            Boolean geoResult = false;
            try
            {
                TransactionManager tm = db.TransactionManager;
                using (Transaction t = tm.StartTransaction())
                {
                    GeoLocationData geoData = tm.GetObject(geoDataObjId, OpenMode.ForRead) as GeoLocationData;
                    if (geoData != null)
                    {
                        Boolean isValidCoordSys = false;
                        Point3d designPoint = geoData.DesignPoint;
                        double scaleH = geoData.HorizontalUnitsScale;
                        double scaleV = geoData.VerticalUnitsScale;
                        Point3d refPoint = geoData.ReferencePoint;
                        Point3d units = new Point3d(0.0, 0.0, 0.0);
                        Point3d geographic = new Point3d(0.0, 0.0, 0.0);

                        try
                        {
                            // If the coordinate system cannot be created, isValidCoordSys stays
                            // false and each switch branch skips its projection. The coordinates
                            // then stay zero, yet the north vector is still read and the method
                            // still returns true.
                            using (GeoCoordinateSystem geoCoordSys = GeoCoordinateSystem.Create(geoData.CoordinateSystem))
                            {
                                geo.name = "EPSG:" + geoCoordSys.EPSGcode.ToString();
                                geo.datum = geoCoordSys.Description;
                                geo.description = "EPSG:" + geoCoordSys.EPSGcode.ToString();
                                isValidCoordSys = true;
                            }
                        }
                        catch (Autodesk.AutoCAD.Runtime.Exception)
                        {
                        }

                        switch (geoData.TypeOfCoordinates)
                        {
                            // Local coordinates: the reference point minus the scaled design point
                            // gives projected units. For example, reference (1000, 2000, 0) and
                            // design point (100, 50, 0) with both scales 1 give (900, 1950, 0),
                            // which is then converted to longitude, latitude and altitude.
                            case TypeOfCoordinates.CoordinateTypeLocal:
                                if (isValidCoordSys)
                                {
                                    units = new Point3d(refPoint.X - scaleH * designPoint.X, refPoint.Y - scaleH * designPoint.Y, refPoint.Z - scaleV * designPoint.Z);
                                    geographic = geoData.TransformToLonLatAlt(units);
                                }
                                break;
                            case TypeOfCoordinates.CoordinateTypeGrid:
                                if (isValidCoordSys)
                                {
                                    // Grid coordinates: the design point is taken to be already in
                                    // projected units and is converted to longitude, latitude and
                                    // altitude.
                                    units = new Point3d(designPoint.X, designPoint.Y, designPoint.Z);
                                    geographic = geoData.TransformToLonLatAlt(units);
                                }
                                break;
                            case TypeOfCoordinates.CoordinateTypeGeographic:
                                if (isValidCoordSys)
                                {
                                    // Geographic coordinates: the design point holds longitude,
                                    // latitude and altitude, and projected units are computed from
                                    // it.
                                    geographic = new Point3d(designPoint.X, designPoint.Y, designPoint.Z);
                                    units = geoData.TransformFromLonLatAlt(geographic);
                                }
                                break;
                        }
                        // X of the converted point is the longitude and Y is the latitude. The int
                        // casts truncate toward zero, so an easting of 1234.9 is stored as 1234.
                        geo.longitude = geographic.X;
                        geo.latitude = geographic.Y;
                        geo.altitude = geographic.Z;
                        geo.eastings = (int)units.X;
                        geo.northings = (int)units.Y;
                        geo.orthogonalHeight = (int)units.Z;
                        Vector2d myNorth = geoData.NorthDirectionVector;
                        // The 2D north direction gets a zero Z component.
                        geo.northDir = new Vector3d(myNorth.X, myNorth.Y, 0.0);
                        geoResult = true;
                    }
                    t.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception exc)
            {
                // A runtime exception raised before geoResult is set leaves the result false. The
                // struct fields may then already be partly filled.
                AppLogger.LogException(exc);
            }

            return geoResult;
        }

        /// <summary>
        /// Splits decimal degrees into degrees, minutes, seconds and millionths of a second. Each
        /// part is truncated toward zero, and the last part is rounded. For example, 12.5625 gives
        /// [12, 33, 45, 0], and -12.5625 gives [-12, -33, -45, 0], with the sign carried by every
        /// part.
        /// </summary>
        int[] GeographicLocationDouble2IntArray(double geoLocation)
        {
            int[] result = new int[4];
            result[0] = result[1] = result[2] = result[3] = 0;
            result[0] = (int)geoLocation;

            double frac = geoLocation - result[0];
            result[1] = (int)(frac * 60.0);

            frac = frac * 60.0 - result[1];
            result[2] = (int)(frac * 60.0);

            frac = frac * 60.0 - result[2];
            result[3] = (int)Math.Round(frac * 1000000.0);

            return result;
        }


        /// <summary>
        /// Export an Xref inside IFC container and one level below.
        /// </summary>
        /// <param name="dwgRep">Drawing respository</param>
        /// <param name="index">Xref index</param>
        /// <param name="container">IFC container, e.g. IfcSite, IfcBuilding and etc.</param>
        private void ExportXref(OpDwgRepository dwgRep, Int32 index, OpSpatialContainerBase container)
        {
            try
            {
                // The index is published before it is validated. An invalid index or an empty file
                // name logs an error and returns, and the finally block still runs storey cleanup.
                m_activeDwgIndex = index;
                String dwgName = dwgRep.GetXrefFileName(index);
                if (m_activeDwgIndex == OpExportController.INVALID_DWG_INDEX ||
                    string.IsNullOrEmpty(dwgName))
                {
                    String strError = "({0}) is an invalid drawing index";
                    AppLogger.LogError(String.Format(strError, index));
                    return;
                }

                String strProcessDesc = res.AecIfcProgressDialog.LABEL_PROCESSING_FILE;

                // The count stops at the total, so xrefs visited in both the site pass and the
                // building pass never push it past 100%.
                if (ProgressReport.MainElementCount < ProgressReport.MainElementTotal)
                {
                    ProgressReport.MainElementCount++;
                }

                //(0/2[25 Files]) Processing
                ProgressReport.MainProgressDesc = string.Format(strProcessDesc,
                    ProgressReport.MainElementCount.ToString(),
                    ProgressReport.MainElementTotal.ToString());
                // The dialog shows the xref's file name, then DoEvents lets it repaint before the
                // transaction starts.
                m_progressDlg.SetFolderFileInfo(dwgName);
                m_progressDlg.RaiseMainProgressChangedEvent();
                Application.DoEvents();

                TransactionManager tm = HostApplicationServices.WorkingDatabase.TransactionManager;
                Boolean encounteredErrorDuringTransaction = false;
                // One transaction spans the whole xref export. If ExportElements throws, the state
                // becomes Error and the method returns before Commit. The post-export event is
                // then not raised, and m_activeDwgIndex keeps this index.
                using (Transaction t = tm.StartTransaction())
                {
                    Application.DoEvents();
                    BlockTableRecord bt = tm.GetObject(dwgRep.GetXrefBlockTableRecordId(index), OpenMode.ForRead) as BlockTableRecord;
                    try
                    {
                        ExportElements(bt, dwgRep.GetXrefTransformation(index), container, tm);
                    }
                    catch (Exception exc)
                    {
                        AppLogger.LogException(exc);
                        SetState(ControllerState.Error);
                        encounteredErrorDuringTransaction = true;
                    }
                    if (encounteredErrorDuringTransaction) return;

                    Application.DoEvents();
                    // Customizers see the xref's objects through this event while the transaction
                    // is still open, before it commits.
                    m_postExportXrefEventHandler(this, new PostExportXrefEventArgs(dwgRep, index, container));
                    t.Commit();
                }
                m_activeDwgIndex = OpExportController.INVALID_DWG_INDEX;
            }
            finally
            {
                // Storey-level cleanup runs in both layers after every xref, whether its export
                // succeeded, failed or was rejected.
                OpCleanupController.GetInstance().StoreyCleanUp();  // AecIfcInterop
                Autodesk.Aec.Ifc.FrameWork.FwCleanupController.GetInstance().StoreyCleanUp();  // AecIfcFrameWork
            }
        }

        private void ExportElements(BlockTableRecord xrefRecord, Matrix3d transformation, OpSpatialContainerBase container, TransactionManager tm)
        {
            // Every id in the xref's block table record is gathered first; all filtering happens
            // during classification.
            ObjectIdCollection ids = GetObjectIdsInDatabase(xrefRecord, tm);

            String strProcessDesc = res.AecIfcProgressDialog.LABEL_PROCESSING_OBJECT;
            // The description is formatted from the counters as they stand before classification
            // resets them for this xref.
            ProgressReport.DetailProgressDesc = string.Format(strProcessDesc,
                ProgressReport.DetailElementCount.ToString(),
                ProgressReport.DetailElementTotal.ToString());

            // The detail total is the number of classified ids, including the proxies found during
            // classification. Ids that move to the proxy list during ExportList are not part of
            // this total.
            ProgressReport.DetailElementTotal = ClassifyTheObjectsIntoList(ids, tm);
            ProgressReport.DetailElementCount = 0;

            SequentialExportList(transformation, container, tm);

            // The factories' cached ids are cleared after each xref, so the CachedIds check in
            // ExportList only applies within one xref.
            OpObjectFactoryManager.GetInstance().ClearCachedIds();
        }

        /// <summary>
        /// Every factory list is exported first, then the proxy list. Ids that a factory failed to
        /// create in ExportList are therefore still tried as proxies within the same xref.
        /// </summary>
        private void SequentialExportList(Matrix3d transformation, OpSpatialContainerBase container, TransactionManager tm)
        {
            foreach (KeyValuePair<IObjectFactory, ObjectIdCollection> factoryList in m_dicFactoryToList)
            {
                ExportList(factoryList, transformation, container, tm);
            }
            ExportProxyList(transformation, container, tm);

        }

        private void CheckSpaceContainment(ObjectId id, OpObjectBase obj)
        {
            // Opens its own transaction on the object's database, nested inside the xref
            // transaction when called from the export loops.
            TransactionManager tm = id.Database.TransactionManager;
            using (Transaction t = tm.StartTransaction())
            {
                ObjectId spaceId = ObjectId.Null;
                DBObject acDBObj = t.GetObject(id, OpenMode.ForRead, false);
                if (acDBObj != null)
                {
                    PropertyValueUnitPair valUnitPair = OpPropertySetUtils.GetValueFromPropertySetByName(OpSpaceContainment.s_propSetDefName,
                        OpSpaceContainment.s_propDefID, acDBObj, null);
                    if (valUnitPair != null)
                    {
                        object val = valUnitPair.Value;
                        if (val != null)
                        {
                            if (val is ObjectId)
                            {
                                spaceId = (ObjectId)val;
                            }
                            else if (val is int || val is long)
                            {
                                // An int or long value is wrapped as a raw handle into an
                                // ObjectId. Any other value type leaves spaceId as ObjectId.Null,
                                // and the entry is added anyway.
                                IntPtr pos = new IntPtr(val is int ? (int)(val) : (long)(val));
                                spaceId = new ObjectId(pos);
                            }
                            // Each entry records the container's IFC line number, the object's
                            // line number and the space id. Both line numbers come from framework
                            // objects, so this step requires an exported object and container.
                            OpMapObjIfcLineNumberToSpaceObjId.GetInstance().Add(
                                obj.Container.FwObject.GetOdIfcLineNumber(),
                                obj.FwObject.GetOdIfcLineNumber(), spaceId);
                        }
                    }
                }
                t.Commit();
            }
        }

        private void ExportList(KeyValuePair<IObjectFactory,
            ObjectIdCollection> factoryList, Matrix3d transformation, OpSpatialContainerBase container, TransactionManager tm)
        {
            foreach (ObjectId id in factoryList.Value)
            {
                // The object is counted and the detail progress advanced before the cancellation
                // check. The id being processed when a stop is seen is therefore counted, but not
                // exported.
                OpObjectCount.GetInstance().AddObject(id);

                ProgressReport.DetailElementCount++;
                m_progressDlg.RaiseDetailProgressChangedEvent();

                if (ControllerState.Started != GetState())
                {
                    AppLogger.LogDebug("DoExport cancelled");
                    return;
                }

                OpObjectFactoryBase factory = factoryList.Key as OpObjectFactoryBase;
                // Ids already in the factory's cache are skipped here; the cache is cleared only
                // after the xref in ExportElements.
                if (!factory.CachedIds.Contains(id))
                {
                    //Need to screen here...the class that don't have a valid represntation need to be sent to CreateObject.
                    OpObjectBase obj = factory.CreateObject(id, transformation, tm, container);
                    if (obj == null)
                    {
                        // A null result sends the id to the proxy list, which ExportProxyList
                        // processes after all factory lists.
                        m_lOpProxy.Add(id);
                        Application.DoEvents();
                        continue;
                    }

                    obj.Container = container;

                    obj.Export();
                    // Logging... 
                    if (null == obj.FwObject)
                    {
                        // Means an empty object is exported / Object exported with something wrong.
                        OpObjectCount.GetInstance().AddObject(id, true);
                    }
                    // Only objects that produced a framework object get an IFC line-number
                    // mapping, space containment and classifications. Products also get their
                    // style's classifications.
                    if (obj.FwObject != null)
                    {
                        OpMapAcDbObjectIdToIfcLineNumber.GetInstance().Add(id, obj.FwObject.GetOdIfcLineNumber());
                        CheckSpaceContainment(id, obj);
                        OpClassificationExportController.GetInstance().ExportClassifications(id, obj.FwObject);
                        if (obj is OpProductBase)
                        {
                            OpProductBase OpProd = obj as OpProductBase;
                            ObjectId styleId = OpProd.GetStyleId();
                            if (OpUtils.IsValidObjectId(styleId))
                            {
                                OpClassificationExportController.GetInstance().ExportClassifications(styleId, obj.FwObject.Style);
                            }
                            if (OpProd.FwObject.GeoRep != null)
                            {
                                // The geometry representations are disposed, and the list emptied,
                                // once the object, its mapping and its classifications are
                                // written, so they are not held for the rest of the xref.
                                foreach (FwRepresentation repIt in OpProd.FwObject.GeoRep)
                                {
                                    repIt.Dispose();
                                }
                                OpProd.FwObject.GeoRep.Clear();
                            }
                        }
                    }
                    Application.DoEvents();
                }
            }
        }

        private void ExportProxyList(Matrix3d transformation, OpSpatialContainerBase container, TransactionManager tm)
        {
            // Follows the same steps as ExportList, but every id is turned into a proxy by the
            // object factory. A null proxy is only counted, and DoEvents runs after each id.
            foreach (ObjectId id in m_lOpProxy)
            {
                OpObjectCount.GetInstance().AddObject(id);

                ProgressReport.DetailElementCount++;
                m_progressDlg.RaiseDetailProgressChangedEvent();

                if (ControllerState.Started != GetState())
                {
                    AppLogger.LogDebug("DoExport cancelled");
                    return;
                }

                OpProxy obj = OpObjectFactory.GetInstance().CreateProxyObject(id, transformation);
                if (obj != null)
                {
                    obj.Container = container;

                    obj.Export();

                    // Logging... 
                    if (null == obj.FwObject)
                    {
                        // Means an empty object is exported / Object exported with something wrong.
                        OpObjectCount.GetInstance().AddObject(id, true);
                    }
                    if (obj.FwObject != null)
                    {
                        OpMapAcDbObjectIdToIfcLineNumber.GetInstance().Add(id, obj.FwObject.GetOdIfcLineNumber());
                        CheckSpaceContainment(id, obj);
                        OpClassificationExportController.GetInstance().ExportClassifications(id, obj.FwObject);
                        if (obj is OpProductBase)
                        {
                            OpProductBase OpProd = obj as OpProductBase;
                            ObjectId styleId = OpProd.GetStyleId();
                            if (OpUtils.IsValidObjectId(styleId))
                            {
                                OpClassificationExportController.GetInstance().ExportClassifications(styleId, obj.FwObject.Style);
                            }
                            if (OpProd.FwObject.GeoRep != null)
                            {
                                foreach (FwRepresentation repIt in OpProd.FwObject.GeoRep)
                                {
                                    repIt.Dispose();
                                }
                                OpProd.FwObject.GeoRep.Clear();
                            }
                        }
                    }
                }
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Get AcDbObjects and some extended primitives in DWG database.
        /// </summary>
        private ObjectIdCollection GetObjectIdsInDatabase(BlockTableRecord xrefRecord, TransactionManager tm)
        {
            // Every id in the block table record is added, whatever its type.
            ObjectIdCollection ids = new ObjectIdCollection();
            foreach (ObjectId id in xrefRecord)
            {
                Application.DoEvents();
                ids.Add(id);
            }
            return ids;
        }

        private int ClassifyTheObjectsIntoList(ObjectIdCollection ids, TransactionManager tm)
        {

            int count = 0;
            //建立分类列表
            m_dicFactoryToList = new Dictionary<IObjectFactory, ObjectIdCollection>();
            m_lOpProxy = new ObjectIdCollection();
            foreach (IObjectFactory factory in OpObjectFactoryManager.GetInstance().ObjectFactories)
            {
                // Every registered factory gets an empty list, even one that claims nothing. The
                // later indexing by factory, when adding ids and when sorting, therefore always
                // finds the key.
                if (!m_dicFactoryToList.ContainsKey(factory))
                {
                    m_dicFactoryToList[factory] = new ObjectIdCollection();
                }
            }

            foreach (ObjectId id in ids)
            {
                Application.DoEvents();
                DBObject acDbObj = (tm.GetObject(id, OpenMode.ForRead));
                // Need to check if the object was filtered - then continue                
                if (acDbObj is Autodesk.Aec.DatabaseServices.Entity)
                {
                    Entity entity = acDbObj as Entity;
                    OpObjectConfig displayConfigReference = OpObjectConfigManager.GetInstance().GetObjectConfig(entity);
                    if (displayConfigReference == null || !displayConfigReference.ToBeExported)
                    {
                        continue;
                    }
                }
                // Next, the class-name filter, which holds patterns such as "AeccDb*", and the
                // user filter are checked.
                string s = acDbObj.GetRXClass().Name;
                if (OpObjectFilter.GetInstance().IsFiltered(s) || OpObjectFilter.GetInstance().IsUserFiltered(acDbObj))
                    continue;

                // Check configuration
                if (acDbObj is Autodesk.Aec.DatabaseServices.Entity)
                {
                    Entity entity = acDbObj as Entity;
                    OpObjectConfig displayConfigReference = OpObjectConfigManager.GetInstance().GetObjectConfig(entity);
                    // The configuration is non-null here because of the first check. Visibility is
                    // tested only when the entity's configuration has a primary display
                    // representation.
                    if (displayConfigReference.PrimaryDisplayRep != null)
                    {
                        if (!OpUtils.IsComponentVisible(id)) continue;
                    }
                }

                Boolean bIsHandled = false;
                // The first factory that can handle an id takes it, so the order of
                // ObjectFactories decides which factory gets ids that several could handle. An id
                // no factory takes becomes a proxy.
                foreach (IObjectFactory factory in OpObjectFactoryManager.GetInstance().ObjectFactories)
                {
                    if (factory.CanObjectBeHandled(id, tm))
                    {
                        m_dicFactoryToList[factory].Add(id);
                        bIsHandled = true;
                        break;
                    }
                }
                if (!bIsHandled)
                {
                    m_lOpProxy.Add(id);
                }
            }

            foreach (IObjectFactory factory in OpObjectFactoryManager.GetInstance().ObjectFactories)
            {
                ObjectIdCollection idCollection = m_dicFactoryToList[factory];
                // Each factory sorts its own list, and that sorted order is the export order. For
                // example, lists of 10, 0 and 4 ids plus 2 proxies give a total of 16.
                factory.Sort(ref idCollection, tm);
                count += idCollection.Count;

            }
            count += m_lOpProxy.Count;

            return count;
        }

        #endregion // Private Helper Methods
        #endregion
        /// <summary>
        /// This just acts as a point of attachment for the PropertySets when there is nothing else to grab on to.
        /// </summary>
        static public FwPropertySet GetPSetFromXrefs(OpDwgRepository dwgRep, IList<Int32> xrefIndices)
        {
            // Merges the property sets of several xrefs into one set. When two xrefs give the same
            // key, the list from the first xref in xrefIndices is kept. For example, indices [2,
            // 5] that both have "Pset_X" keep xref 2's list.
            FwPropertySet oRetVal = new FwPropertySet();

            // For each of the indices, ask for it's pset and add to the list
            foreach (Int32 xrefIndex in xrefIndices)
            {
                FwPropertySet newPSs = GetPSetFromXrefs(dwgRep, xrefIndex);
                if (newPSs != null && newPSs.PropertyDictionary != null)
                {
                    foreach (KeyValuePair<String, IList<Autodesk.Aec.Ifc.FrameWork.FwProperty>> pair in newPSs.PropertyDictionary)
                    {
                        if (!oRetVal.PropertyDictionary.ContainsKey(pair.Key))
                        {
                            oRetVal.PropertyDictionary.Add(pair.Key, pair.Value);
                        }
                    }
                }
            }

            return oRetVal;
        }

        static public FwPropertySet GetPSetFromXrefs(OpDwgRepository dwgRep, Int32 idx)
        {
            string sName = String.Empty;
            string sDesc= String.Empty;

            // A temporary site with an empty name, an empty description and an identity placement
            // receives the property sets from the exporter. Only its PropertySets are returned.
            FwCoordinate coord = OpUtils.AcadCoord3dToFwCoord(Matrix3d.Identity.CoordinateSystem3d);
            FwPlacement placement = new FwPlacement(ref coord);



            FwSpatialElementBase oSite = new FwSite(ref sName, ref sDesc, ref placement);        

            try
            {
                Database dwgDb = HostApplicationServices.WorkingDatabase;
                TransactionManager tm = dwgDb.TransactionManager;
                using (Transaction t = tm.StartTransaction())
                {
                    ObjectId objId = dwgRep.GetXrefBlockReferenceId(idx);
                    // A null block reference id, or an object that is not a block reference, adds
                    // nothing.
                    if (objId != ObjectId.Null)
                    {
                        BlockReference br = tm.GetObject(objId, OpenMode.ForRead) as BlockReference;
                        if (br!=null)
                        {
                        ObjectIdCollection coll = PropertyDataServices.GetPropertySets (br);
                        // The exporter runs only when the block reference has at least one
                        // attached property set.
                        if (coll.Count !=0)
                        {
                       OpPropertySetsExporter obj = new OpPropertySetsExporter(br, oSite);
                       obj.Export();
                        }
                        }
                    }
                    t.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception exc)
            {
                // AutoCAD runtime exceptions are logged, and the temporary site's property sets
                // are still returned.
                AppLogger.LogException(exc);
            }
            return oSite.PropertySets;
        }
    }
}
