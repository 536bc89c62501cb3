using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.Views;
using AcadApplication = Autodesk.AutoCAD.ApplicationServices.Application;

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
                AppLogger.LogDebug("Import cancelled");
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
            // When no performance counter gives a value the available memory is long.MaxValue, so
            // this never expects running out of memory.
            return requiredBytes > GetAvailablePhysicalMemory();
        }

        /// <summary>
        /// Physical memory available, from the performance counters of the platform
        /// ("Memory" on Windows, "Mono Memory" under Mono); long.MaxValue when none tells
        /// </summary>
        private static long GetAvailablePhysicalMemory()
        {
            // Tried in order: the Windows category first, then the Mono one; the first positive
            // value wins.
            string[][] counters = { new[] { "Memory", "Available Bytes" }, new[] { "Mono Memory", "Available Physical Memory" } };
            foreach (string[] counter in counters)
            {
                try
                {
                    using (PerformanceCounter performanceCounter = new PerformanceCounter(counter[0], counter[1], true))
                    {
                        // NextValue gives a float, truncated here; a zero reading counts as no
                        // answer and the next category is tried.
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
        private AecIfcProgressDialog m_progressDlg;
        private OpEscapeKeyHook m_EscapeKeyHook = new OpEscapeKeyHook();
        private OpProgressReport m_progressReport = new OpProgressReport();
        private AecIfcDialogImportDataEnteredEvent m_importEvent;

        /// <summary>
        /// The IFC file that the user picked for the import
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// The drawing that the import made
        /// </summary>
        public string DwgFileName { get; private set; }

        /// <summary>
        /// Runs the IFC import: asks for the IFC file, the drawing template and the drawing to create
        /// (in the import dialog or at the command line), then imports the file into a new drawing
        /// </summary>
        public void Execute()
        {
            SetState(ControllerState.Started);
            Initialize();
            try
            {
                AppLogger.SeverityLevel = OpConfiguration.LogSeverity;

                IIfcDialogImport dialog;
                DialogResult dr;
                if (AecIfcInterop.Commands.IsDialogless)
                {
                    AecIfcDialoglessImport importDialogless = new AecIfcDialoglessImport();
                    dialog = importDialogless;
                    dialog.ValidateIfcEvent += OnValidateIfc;
                    dialog.ImportInitiated += OnImportInitiated;
                    dr = importDialogless.Show();
                }
                else
                {
                    AecIfcDialogImport importDialog = new AecIfcDialogImport();
                    dialog = importDialog;
                    dialog.ValidateIfcEvent += OnValidateIfc;
                    dialog.ImportInitiated += OnImportInitiated;
                    dr = AcadApplication.ShowModalDialog(importDialog);
                }

                // OK alone is not enough: the import data comes only from the ImportInitiated
                // event, so without it there is nothing to import.
                if (DialogResult.OK != dr || m_importEvent == null)
                {
                    SetState(ControllerState.Stopped);
                    // This return is inside the try, so the finally block still closes the log and
                    // runs Cleanup.
                    return;
                }

                try
                {
                    m_EscapeKeyHook.BeginHook();
                    m_progressDlg = new AecIfcProgressDialog(m_progressReport);
                    // Cancelling from the progress dialog only marks the controller stopped; the
                    // import loops test for Started between steps and return early.
                    m_progressDlg.ButtonCancelPressed += (sender, e) => SetState(ControllerState.Stopped);
                    m_progressDlg.Text = res.AecIfcProgressDialog.TITLE_DRAWING_CREATION_PROGRESS;
                    m_progressDlg.Show();
                    if (OpAecIfcRegistry.GetInstance().IFC_ImportAsProject)
                    {
                        m_progressDlg.SetProjectFolder(Path.GetDirectoryName(m_importEvent.m_dwgFileName));
                    }
                    // Lets the progress dialog paint before the long import runs on this thread.
                    System.Windows.Forms.Application.DoEvents();

                    DoImport(m_importEvent);
                    m_progressDlg.CloseMe();

                    // Only a run still Started counts as completed; Stopped and Error are kept as
                    // they are.
                    if (ControllerState.Started == GetState())
                    {
                        SetState(ControllerState.Completed);
                    }
                }
                finally
                {
                    // The Escape key hook is released even when the import throws.
                    m_EscapeKeyHook.EndHook();
                }
            }
            catch (System.Exception exc)
            {
                AppLogger.LogException(exc);
                SetState(ControllerState.Error);
            }
            finally
            {
                // Closes the progress dialog when an exception skipped the close after DoImport.
                if (m_progressDlg != null && !m_progressDlg.IsDisposed)
                {
                    m_progressDlg.CloseMe();
                }
                AppLogger.DumpMessageStack();
                Cleanup();
            }
        }

        /// <summary>
        /// Resets the framework and the plug-in's caches for a new import and makes this controller the active one
        /// </summary>
        private void Initialize()
        {
            OpCleanupController.GetInstance().Initialize();
            FwCleanupController.GetInstance().Initialize();
            OpCleanupController.GetInstance().InitializeAll();
            FwCleanupController.GetInstance().InitializeAll();
            // These fields are static and outlive this controller, so they are reset for each
            // import.
            s_importedObjects.Clear();
            s_currentContainerPlacement = null;

            // The counters that number the names of the imported objects, blocks, layers and styles: a
            // counter of each kind, from 0; the kinds without a class of their own count as styles
            foreach (Type type in typeof(OpCounterBase).Assembly.GetTypes().Where(t => typeof(OpCounterBase).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null))
            {
                OpStaticCounters.AddCounter(Activator.CreateInstance(type) as ICounter);
            }
            OpStaticCounters.AddCounter(new OpLayerCounter(kCounterType.OpLayerCounter));
            foreach (kCounterType counterType in Enum.GetValues(typeof(kCounterType)))
            {
                OpStaticCounters.AddCounter(new OpStyleCounter(counterType));
            }
            OpStaticCounters.Initialize();

            OpDefaultStateController.GetInstance().Initialize();
            OpDefaultStateController.GetInstance().RegisterMe(this);

            foreach (Assembly assembly in OpAssmeblyManager.GetInstance().OtherInterops)
            {
                foreach (Type type in assembly.GetTypes())
                {
                    // Each type in the other interop assemblies with an interface named
                    // IControllerCustomizer is fetched through its static GetInstance and may
                    // change this controller before the import starts.
                    if (type.GetInterface("IControllerCustomizer") != null)
                    {
                        IControllerCustomizer customizer = type.GetMethod("GetInstance").Invoke(null, null) as IControllerCustomizer;
                        if (customizer != null)
                        {
                            customizer.Initialize();
                            customizer.CustomizeImportController(this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Says at the command line how the import ended
        /// </summary>
        private void Cleanup()
        {
            switch (GetState())
            {
                case ControllerState.Completed:
                    AcadUi.PrintToCmdLine(string.Format("\n{0}: {1}\n", res.AecIfcDialoglessImport.IMPORT, DwgFileName));
                    break;
                case ControllerState.Error:
                    // The sub state picks the out-of-memory message over the general error one.
                    AcadUi.PrintToCmdLine(ControllerSubState.ErrorOOM == GetSubState() ? res.AecIfcApp.Export_error_oom : res.AecIfcApp.Export_error);
                    break;
                default:
                    AppLogger.LogDebug("Import was not completed.");
                    break;
            }
            // The framework and plug-in caches and the IFC file are released whatever the outcome.
            OpCleanupController.GetInstance().OverallCleanUp();
            FwCleanupController.GetInstance().OverallCleanUp();
            FwConfigurator.GetInstance().CloseFile();
        }

        /// <summary>
        /// The file that the user gave is read by the framework: valid when it holds an IFC project
        /// </summary>
        private void OnValidateIfc(object sender, EventArgs e)
        {
            AecIfcDialogImportDataEnteredEvent data = e as AecIfcDialogImportDataEnteredEvent;
            IIfcDialogImport dialog = sender as IIfcDialogImport;
            bool bIsValid = false;
            // Without data the file name is empty and the file is reported as not valid, unless
            // loading it succeeds.
            string fileName = data == null ? string.Empty : data.m_ifcFileName;
            FwConfigurator fwConfig = FwConfigurator.GetInstance();
            try
            {
                // Passed by ref: the call may replace the name with the full path.
                fwConfig.SetFileNameFullPath(ref fileName);
                // Valid only when loading yields an object; an IO or framework error logs and
                // leaves it false, and other exceptions reach the caller.
                bIsValid = fwConfig.Load() != null;
            }
            catch (System.IO.IOException ex)
            {
                AppLogger.LogException(ex);
                AcadUi.PrintToCmdLine(res.AecIfcDialoglessImport.IFC_FILE_NOT_FOUND + "\n");
            }
            catch (FwException ex)
            {
                AppLogger.LogException(ex);
                AcadUi.PrintToCmdLine(res.AecIfcDialoglessImport.IFC_FILE_NOT_SUPPORTED + "\n");
            }
            // The dialog is always told the result, false after a caught error.
            if (dialog != null)
            {
                dialog.SetIsIfcFileValid(bIsValid);
            }
        }

        private void OnImportInitiated(object sender, EventArgs e)
        {
            // A later event replaces the earlier data; arguments of another type leave it null.
            m_importEvent = e as AecIfcDialogImportDataEnteredEvent;
        }

        /// <summary>
        /// Imports the IFC file into a new drawing made from the template: the project and its spatial
        /// structure, then the elements of each container, placed relative to it; the drawing is saved
        /// under the name given
        /// </summary>
        private void DoImport(AecIfcDialogImportDataEnteredEvent data)
        {
            FileName = data.m_ifcFileName;
            // The log sits beside the drawing: C:\p\House.dwg logs to C:\p\House.log.
            AppLogger.SetLogFile(Path.ChangeExtension(data.m_dwgFileName, ".log"), false);
            AppLogger.startEmptyLogging();
            AppLogger.Log("Import started: " + DateTime.Now.ToString() + Environment.NewLine);

            string fileName = FileName;
            // A local copy, since the ref call may rewrite it while FileName keeps the path the
            // user gave.
            FwConfigurator.GetInstance().SetFileNameFullPath(ref fileName);
            OpObjectFilter.GetInstance().UpDateImportSelectionOption();

            using (OpProject opProject = new OpProject(Path.GetFileNameWithoutExtension(data.m_dwgFileName)))
            {
                m_progressReport.MainProgressDesc = res.AecIfcProgressDialog.LABEL_PROCESSING_SPATIAL_STRUCTURE;
                m_progressDlg.RaiseMainProgressChangedEvent();
                opProject.Import();
                // Checked after each long step, so a cancel stops before a template is chosen or a
                // drawing is made.
                if (ControllerState.Started != GetState())
                {
                    return;
                }

                // The template: its units are checked against the file's, the user may pick another
                OpValidator.GetInstance().SetUserPreferredTemplate(data.m_templatePath);
                OpValidator.GetInstance().SetUnitsToTemplate(opProject);
                if (ControllerState.Started != GetState())
                {
                    return;
                }

                // Read after SetUnitsToTemplate, which may replace the template; stored again so
                // the storey drawings are made from the same one.
                string templatePath = OpValidator.GetInstance().TemplatePath;
                Document document = DocumentCollectionExtension.Add(AcadApplication.DocumentManager, templatePath);
                // The imported objects go to this drawing, so it must be the active one before the
                // containers are imported.
                AcadApplication.DocumentManager.MdiActiveDocument = document;
                OpValidator.GetInstance().SetUserPreferredTemplate(templatePath);

                foreach (OpSpatialContainerBase container in opProject.SpatialElements)
                {
                    ImportContainer(container, opProject);
                }

                OpHostExtendedDataHelper.AttachToDatabase(document.Database, opProject.CreateSlimObject());
                if (ControllerState.Started != GetState())
                {
                    // A stopped or failed import leaves no drawing behind.
                    document.CloseAndDiscard();
                    return;
                }

                document.CloseAndSave(data.m_dwgFileName);
                AcadApplication.DocumentManager.Open(data.m_dwgFileName);
                // Set only when the drawing was saved, so Cleanup names it only on completion.
                DwgFileName = data.m_dwgFileName;
            }
            OpObjectCount.GetInstance().LogObjectCount();
            AppLogger.Log("Import ended: " + DateTime.Now.ToString() + Environment.NewLine);
        }

        /// <summary>
        /// Imports the container, its own body (the site's) and the elements in it, then the containers
        /// under it. The elements of a building's storeys are placed relative to the building, so that
        /// the storeys stand one above the other in the drawing; on import as project, a storey's
        /// elements go into a drawing of its own, relative to the storey, which the building's drawing
        /// references where the storey stands.
        /// </summary>
        private void ImportContainer(OpSpatialContainerBase container, OpSpatialContainerBase drawingContainer)
        {
            if (ControllerState.Started != GetState())
            {
                return;
            }

            m_progressReport.MainProgressDesc = container.FwObject is FwSite ? res.AecIfcProgressDialog.LABEL_PROCESSING_SITE
                : container.FwObject is FwBuilding ? res.AecIfcProgressDialog.LABEL_PROCESSING_BUILDING
                : res.AecIfcProgressDialog.LABEL_PROCESSING_BUILDING_LEVEL;
            m_progressDlg.RaiseMainProgressChangedEvent();
            System.Windows.Forms.Application.DoEvents();

            container.Import();
            // The container the caller draws into, kept to place this storey's reference in that
            // drawing.
            OpSpatialContainerBase parentDrawingContainer = drawingContainer;
            Document storeyDocument = null;
            Document parentDocument = AcadApplication.DocumentManager.MdiActiveDocument;
            // A storey gets a drawing of its own only when importing as project; otherwise its
            // elements stay relative to the building's placement.
            if (container is OpBuildingStorey && OpAecIfcRegistry.GetInstance().IFC_ImportAsProject)
            {
                storeyDocument = DocumentCollectionExtension.Add(AcadApplication.DocumentManager, OpValidator.GetInstance().TemplatePath);
                AcadApplication.DocumentManager.MdiActiveDocument = storeyDocument;
                // The caches of the objects of a drawing are emptied because the active drawing
                // changed.
                OpCleanupController.GetInstance().StoreyCleanUp();
                drawingContainer = container;
            }
            else if (!(container.FwObject is FwBuildingStorey))
            {
                drawingContainer = container;
            }
            FwProductBase fwContainer = container.FwObject as FwProductBase;
            // Null when the drawing container's object is not a product.
            CurrentContainerPlacement = (drawingContainer.FwObject as FwProductBase)?.Placement;
            if (container is OpSite)
            {
                (container as OpSite).ImportSiteGeometry();
            }
            else if (container is OpBuilding)
            {
                OpHostExtendedDataHelper.AttachToDatabase(HostApplicationServices.WorkingDatabase, container.CreateSlimObject());
            }

            // The elements in the container: its spaces, grids and contained elements, kind by kind
            List<FwProductBase> elements = new List<FwProductBase>();
            elements.AddRange(fwContainer.AggregationChildren.OfType<FwSpace>());
            elements.AddRange(FwConfigurator.GetInstance().Entities.OfType<FwGrid>().Where(g => g.Container == fwContainer));
            FwSpatialElementBase fwSpatial = fwContainer as FwSpatialElementBase;
            if (fwSpatial != null)
            {
                elements.AddRange(fwSpatial.ContainedElements);
            }

            // The total counts every element, including those of filtered types or of no listed
            // type, so the count may stop short of it.
            m_progressReport.DetailElementTotal = elements.Count;
            m_progressReport.DetailElementCount = 0;
            using (FwObjectCategorizer categorizer = new FwObjectCategorizer())
            {
                foreach (Type type in categorizer.SequenceIndex.Values)
                {
                    if (!OpObjectFilter.GetInstance().ImportObject(type))
                    {
                        continue;
                    }
                    // Exact type match: an element of a subclass is handled only when its own type
                    // is listed.
                    foreach (FwProductBase element in elements.Where(e => e.GetType() == type))
                    {
                        if (ControllerState.Started != GetState())
                        {
                            return;
                        }
                        // Counted before the already-imported check, so skipped elements still
                        // advance the progress.
                        m_progressReport.DetailElementCount++;
                        m_progressReport.DetailProgressDesc = string.Format(res.AecIfcProgressDialog.LABEL_PROCESSING_OBJECT,
                            m_progressReport.DetailElementCount, m_progressReport.DetailElementTotal);
                        m_progressDlg.RaiseDetailProgressChangedEvent();
                        System.Windows.Forms.Application.DoEvents();

                        // Skips elements that were already imported, through another object or
                        // another container.
                        if (s_importedObjects.Contains(element.GetStepID()))
                        {
                            continue;
                        }
                        ImportBuildingElement(OpObjectFactoryManager.GetInstance().CreateObject(element));
                    }
                }
            }

            // Child containers come after this container's elements, each with the drawing
            // container chosen above.
            foreach (OpSpatialContainerBase child in container.SpatialElements)
            {
                ImportContainer(child, drawingContainer);
            }

            if (storeyDocument != null)
            {
                // The parent drawing must be active again before the storey reference is attached
                // to the working database.
                AcadApplication.DocumentManager.MdiActiveDocument = parentDocument;
                AttachStoreyDrawing(container as OpBuildingStorey, storeyDocument, parentDrawingContainer);
            }
        }

        /// <summary>
        /// Saves the drawing of the storey beside the drawing being made, named after both (numbered where
        /// a file of that name is there already), and references it in that drawing where the storey
        /// stands, with the storey's attributes and property sets on the reference. The caches of the
        /// objects of a drawing are emptied on each change of drawing.
        /// </summary>
        private void AttachStoreyDrawing(OpBuildingStorey storey, Document storeyDocument, OpSpatialContainerBase drawingContainer)
        {
            string dwgFileName = m_importEvent.m_dwgFileName;
            // Each character not allowed in a file name becomes "_": storey "Level 1/2" in
            // C:\p\House.dwg gives C:\p\House-Level 1_2.
            string baseName = Path.Combine(Path.GetDirectoryName(dwgFileName), Path.GetFileNameWithoutExtension(dwgFileName) + "-" +
                string.Join("_", storey.Name.Split(Path.GetInvalidFileNameChars())));
            string storeyDwgFileName = baseName + ".dwg";
            // Numbering starts at 2: House-Level 1_2.dwg, then House-Level 1_2 (2).dwg.
            for (int i = 2; File.Exists(storeyDwgFileName); i++)
            {
                storeyDwgFileName = string.Format("{0} ({1}).dwg", baseName, i);
            }
            // Saved before the reference is attached, since the reference reads the file.
            storeyDocument.CloseAndSave(storeyDwgFileName);
            OpCleanupController.GetInstance().StoreyCleanUp();

            Database db = HostApplicationServices.WorkingDatabase;
            BlockReference xref;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The reference is named after the file, which the numbering above keeps apart
                // from the other storeys' files.
                ObjectId xrefBlockId = db.AttachXref(storeyDwgFileName, Path.GetFileNameWithoutExtension(storeyDwgFileName));
                xref = new BlockReference(Point3d.Origin, xrefBlockId);
                // The storey's placement relative to the drawing container's, so the storey stands
                // where it does in that container.
                xref.BlockTransform = OpUtils.FwCoordToAcadMatrix3d(OpUtils.GetRelativePlacement((storey.FwObject as FwProductBase).Placement,
                    (drawingContainer.FwObject as FwProductBase).Placement));
                // The reference goes into the current space of the drawing.
                BlockTableRecord modelSpace = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                modelSpace.AppendEntity(xref);
                tr.AddNewlyCreatedDBObject(xref, true);
                tr.Commit();
            }
            // Runs after the commit, on the reference now in the drawing.
            storey.AttachToXref(xref);
        }
        #endregion

        #region IStatefulControllerWithSubState
        /// <summary>
        /// Undefined until Execute starts an import.
        /// </summary>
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
