/*
 * Used during IFC import to decide whether styles, layers, profiles, blocks, multi-view blocks and
 * materials already exist in the working drawing and, if so, what free name an incoming one should
 * take; it also checks the chosen drawing template's linear unit against the IFC project's unit.
 * OpValidator is one shared instance that passes each ExistInDatabase overload on to a comparator
 * singleton, chosen by argument types or by kType, and each comparator reads the working database
 * in its own transaction. The template path and the UseFirstStyle flag are shared state, and the
 * layer and material comparators read UseFirstStyle back through OpValidator.GetInstance().
 * SetUnitsToTemplate opens whatever path SetUserPreferredTemplate or the validation dialog last
 * stored. The dialog's events then either write that path to the registry or stop the active
 * import controller.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Com = Autodesk.AutoCAD.Internal;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using TransactionManager = Autodesk.AutoCAD.DatabaseServices.TransactionManager;

using AecBase = Autodesk.Aec;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.ApplicationServices;
using Autodesk.Aec.Geometry;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Interop.Views;
using Autodesk.Aec.Ifc.Interop.res;

namespace Autodesk.Aec.Ifc.Interop
{
    public class OpValidator
    {
        /// <summary>
        /// Created eagerly with the type, so the constructor's registry read of IFC_UseFirstStyle
        /// happens once, and only the UseFirstStyle setter changes the flag afterwards.
        /// </summary>
        private static OpValidator m_instance = new OpValidator();

        /// <summary>
        /// Each kType overload of ExistInDatabase accepts only its own pair: kProfile and
        /// kStruturalMemberNodeShape for the profile overload, kMVBlockDef and kBlockDef for the
        /// block overload. Any other value is logged and gives ObjectId.Null.
        /// </summary>
        public enum kType { kMVBlockDef, kProfile, kStruturalMemberNodeShape, kBlockDef, };

        /// <summary>
        /// Written only by SetUserPreferredTemplate, from OpUtils.IsAecTemplate on the same path.
        /// </summary>
        private bool m_bIsAecTemplate = false;

        public string TemplatePath
        {
            get { return m_sTemplatePath; }
        }

        public bool IsAecTemplate
        {
            get { return m_bIsAecTemplate; }
        }

        /// <summary>
        /// Stays empty until SetUserPreferredTemplate or OnValidateChanges assigns it, and
        /// SetUnitsToTemplate opens whatever path is held here.
        /// </summary>
        private string m_sTemplatePath = string.Empty;
        /// <summary>
        /// When true, the layer and material comparators take an existing record with the same name
        /// as it is, without comparing fingerprints. In that case the layer comparator hands back
        /// the original name and the material comparator hands back an empty newName.
        /// </summary>
        private bool m_bUseFirstStyle = false;

        public bool UseFirstStyle
        {
            get
            {
                return m_bUseFirstStyle;
            }
            set
            {
                m_bUseFirstStyle = value;
            }
        }

        private OpValidator()
        {
            m_bUseFirstStyle = OpAecIfcRegistry.GetInstance().IFC_UseFirstStyle;
        }

        /// <summary>
        /// Reports a mismatch between the template unit and the IFC unit, either on the command
        /// line in dialogless mode or in a dialog, and does nothing when the registry turns the
        /// unit-change warning off.
        /// </summary>
        private void ShowValidationDialog(string templateUnit, string ifcUnit)
        {
            // bail out anyway if user doesn't want warning on unit change
            if (!OpAecIfcRegistry.GetInstance().IFC_ImportWarnUnitsDifferent)
                return;

            // Callers pass the enum name, so kMm arrives as "kMm" and becomes "Mm", and kUnknown
            // becomes "Unknown". TrimStart removes every leading lowercase 'k', not just one.
            if (ifcUnit.StartsWith("k", StringComparison.Ordinal)) // some files give units like 'kMillimeter'
            {
                ifcUnit = ifcUnit.TrimStart('k');
            }

            IIfcDialogTemplateValidator dlg = null;

            // In dialogless mode the notification text, with the drawing unit and the IFC unit on
            // separate lines, is printed before the dialogless validator is built, so the message
            // appears even if Show changes nothing.
            if (AecIfcInterop.Commands.IsDialogless)
            {
                string drawingUnitString = string.Format("{0} {1}", AecIfcDialogValidate.DrawingUnit, AecIfcTemplateValidateDialog.GetUnits(templateUnit));
                string ifcUnitString = string.Format("{0} {1}", AecIfcDialogValidate.IFCUnit, AecIfcTemplateValidateDialog.GetUnits(ifcUnit));
                string message = string.Format("{0}{1}{2} ", AecIfcDialogValidate.LblNotification + Environment.NewLine, drawingUnitString + Environment.NewLine, ifcUnitString + Environment.NewLine);
                AcadUi.PrintToCmdLine(message);
                dlg = new AecIfcTemplateValidateDialogless(templateUnit, ifcUnit);
            }
            else
            {
                dlg = new AecIfcTemplateValidateDialog(templateUnit, ifcUnit);
            }
            
            if (dlg == null)
                return;

            // These handlers are added on every call. Validation stores the chosen template path
            // and cancel stops the active import, so either one can run during Show.
            dlg.ValidateTemplateEvent += new EventHandler(OnValidateChanges);
            dlg.CancelEvent += new EventHandler(OnCancel);
            DialogResult result;
            // A Retry result shows the dialog again, and any other result ends the loop and
            // returns.
            do
            {
                result = dlg.Show();
            }
            while (DialogResult.Retry == result); // If the user decides not to change the template file, the validation dialog will reappear, until user cancels it.
        }

        /// <summary>
        /// The path is taken from the event args only when they are AecIfcTemplateValidateEventArgs
        /// with a non-empty m_dwtPath. The registry write below runs either way, so a plain
        /// EventArgs still saves the current m_sTemplatePath, as long as that path is not empty.
        /// </summary>
        public void OnValidateChanges(object sender, EventArgs e)
        {
            if (e is AecIfcTemplateValidateEventArgs)
            {
                AecIfcTemplateValidateEventArgs eventArgs = e as AecIfcTemplateValidateEventArgs;
                if (!string.IsNullOrEmpty(eventArgs.m_dwtPath))
                {
                    m_sTemplatePath = eventArgs.m_dwtPath;
                }
            }

            if (!string.IsNullOrEmpty(m_sTemplatePath))
            {
                OpAecIfcRegistry.GetInstance().ImportTemplatePath = m_sTemplatePath;
            }
        }

        /// <summary>
        /// Stops the import only when the active controller is an OpImportController, and does
        /// nothing for any other controller or for none.
        /// </summary>
        public void OnCancel(object sender, EventArgs e)
        {
            // stop import
            IStatefulContoller statefulController = OpDefaultStateController.GetInstance().GetActiveController();
            if (statefulController is OpImportController)
            {
                OpImportController importController = statefulController as OpImportController;
                importController.SetState(ControllerState.Stopped); // cancel import
            }
        }

        // Macro for getting the QNEW template path
        public string GetQNEWTemplatePath()
        {
            string qnewPath = string.Empty;
            // Reads QnewTemplate from the current profile's General settings, with an empty string
            // as the fallback value, and the using block disposes the profile key before
            // returning.
            using (var currentProfile = OpRegistryUtils.GetAcadCurrentProfileGeneral())
            {
                var qTemplate = currentProfile.ReadProperty("QnewTemplate", string.Empty);
                qnewPath = OpUtils.ObjectAsString(qTemplate);
            }
            return qnewPath;
        }
        #region
        public static OpValidator GetInstance()
        {
            return m_instance;
        }

        public ObjectId ExistInDatabase(IValidateStyle adaptor, FrameWork.FwStyleBase fwStyle)
        {
            return OpStyleComparator.GetInstance().ExistInDatabase(adaptor, fwStyle);
        }

        public ObjectId ExistInDatabaseATF(IValidateStyle adaptor)
        {
            return OpStyleComparator.GetInstance().ExistInDatabaseATF(adaptor);
        }

        public ObjectId ExistInDatabase(OpLayerFingerPrint fingerPrint, out string newName)
        {
            return OpLayerComparator.GetInstance().ExistInDatabase(fingerPrint, out newName);
        }

        /// <summary>
        /// newName is set to empty first so the out parameter is assigned even on the rejected-type
        /// path.
        /// </summary>
        public ObjectId ExistInDatabase(kType type, string recName, out string newName, Profile aecProf)
        {
            newName = string.Empty;
            if ((type == kType.kProfile) || (type == kType.kStruturalMemberNodeShape))
            {
                return OpProfileComparator.GetInstance().ExistInDatabase(type, recName, out newName, aecProf);
            }
            AppLogger.LogError("Incorrect type passed into the ExistInDatabase() method for profile comparison");
            return ObjectId.Null;
        }

        /// <summary>
        /// As with the profile overload, newName is empty whenever the type is not a block kind.
        /// </summary>
        public ObjectId ExistInDatabase(kType type, string recName, out string newName)
        {
            newName = string.Empty;
            if ((type == kType.kMVBlockDef) || (type == kType.kBlockDef))
            {
                return OpMVBlockComparator.GetInstance().ExistInDatabase(type, recName, out newName);
            }
            AppLogger.LogError("Incorrect type passed into the ExistInDatabase() method for MV Block or block comparison");
            return ObjectId.Null;
        }

        public ObjectId ExistInDatabase(string sMatName, Color color, out string newName)
        {
            return OpMaterialComparator.GetInstance().ExistInDatabase(sMatName, color, out newName);
        }

        #endregion

        /// <summary>
        /// Reads the linear unit of the template at m_sTemplatePath and compares it with the IFC
        /// project's unit. A match stores the path in the registry, and a mismatch goes through
        /// ShowValidationDialog, whose handlers may store a different path.
        /// </summary>
        public void SetUnitsToTemplate(OpProject proj)
        {
            Trace.WriteLine(string.Format("Default template path = {0}", m_sTemplatePath));
            // An empty unit list is only logged: the loop below then leaves ifcUnits at kUnknown,
            // and any recognised template unit shows the dialog.
            if (OpProject.Units.Count == 0)
            {
                AppLogger.LogError("OpProject has not been imported prior to this function call");
            }
            FwUnit.enumDrawingUnits ifcUnits = FwUnit.enumDrawingUnits.kUnknown;
            // The first unit whose drawing type is not kUnknown wins: for units giving kUnknown,
            // kMm, kFoot, the loop stops with kMm.
            foreach (FwUnit unit in OpProject.Units)
            {
                if (ifcUnits != FwUnit.enumDrawingUnits.kUnknown)
                    break;

                ifcUnits = unit.GetDrawingUnitType();
            }
            // The template is opened as a new document, and the finally block closes and discards
            // it even on the early return below.
            Document doc = DocumentCollectionExtension.Add(Application.DocumentManager, m_sTemplatePath);
            try
            {
            Database db = doc.Database;
            TransactionManager tm = db.TransactionManager;
            // Without a drawing setup object the method returns with no dialog and no registry
            // write.
            ObjectId drawingStepVariablesId = DrawingSetupVariables.GetInstance(db, false);
            if (!OpUtils.IsValidObjectId(drawingStepVariablesId))
            {
                return;
            }
            using (Transaction tr = tm.StartTransaction())
            {
                object oDrawingStepVariable = tr.GetObject(drawingStepVariablesId, OpenMode.ForRead);
                DrawingSetupVariables drawingSetupVariable = oDrawingStepVariable as DrawingSetupVariables;
                // Each recognised unit either matches, which writes the path to the registry
                // directly, or shows the dialog. For example, a Meter template with IFC units kMm
                // calls ShowValidationDialog("Meters", "kMm"). Units outside these six are only
                // logged, so neither the registry nor the dialog is touched.
                switch (drawingSetupVariable.LinearUnit)
                {
                    case BuiltInUnit.Inches:
                        if (ifcUnits != FwUnit.enumDrawingUnits.kInch)
                            ShowValidationDialog("Inch", ifcUnits.ToString());
                        else
                            OpAecIfcRegistry.GetInstance().ImportTemplatePath = m_sTemplatePath;
                        break;
                    case BuiltInUnit.Feet:
                        if (ifcUnits != FwUnit.enumDrawingUnits.kFoot)
                            ShowValidationDialog("Foot", ifcUnits.ToString());
                        else
                            OpAecIfcRegistry.GetInstance().ImportTemplatePath = m_sTemplatePath;
                        break;
                    case BuiltInUnit.Millimeter:
                        if (ifcUnits != FwUnit.enumDrawingUnits.kMm)
                            ShowValidationDialog("MilliMeters", ifcUnits.ToString());
                        else
                            OpAecIfcRegistry.GetInstance().ImportTemplatePath = m_sTemplatePath;
                        break;
                    case BuiltInUnit.Centimeter:
                        if (ifcUnits != FwUnit.enumDrawingUnits.kCm)
                            ShowValidationDialog("CentiMeters", ifcUnits.ToString());
                        else
                            OpAecIfcRegistry.GetInstance().ImportTemplatePath = m_sTemplatePath;
                        break;
                    case BuiltInUnit.Decimeter:
                        if (ifcUnits != FwUnit.enumDrawingUnits.kDm)
                            ShowValidationDialog("Decimeters", ifcUnits.ToString());
                        else
                            OpAecIfcRegistry.GetInstance().ImportTemplatePath = m_sTemplatePath;
                        break;
                    case BuiltInUnit.Meter:
                        if (ifcUnits != FwUnit.enumDrawingUnits.kM)
                            ShowValidationDialog("Meters", ifcUnits.ToString());
                        else
                            OpAecIfcRegistry.GetInstance().ImportTemplatePath = m_sTemplatePath;
                        break;
                    default:
                        AppLogger.LogInfo("Defaulting IFC drawing unit to Millimeter");
                        break;
                }
                // The transaction only read the setup object, so committing changes nothing in the
                // template.
                tr.Commit();
            }
            }
            finally
            {
                // Closing without saving leaves the template file as it was on disk.
                doc.CloseAndDiscard();
            }
        }

        /// <summary>
        /// Opens the template and maps its drawing setup linear unit to an IFC drawing unit,
        /// falling back to kMm for any unit not listed. Unlike SetUnitsToTemplate, it does not
        /// check the setup object id first.
        /// </summary>
        private FwUnit.enumDrawingUnits GetUnitsFromTemplate(string dwtPath)
        {
            // set to default value in case of error
            FwUnit.enumDrawingUnits ifcUnits = FwUnit.enumDrawingUnits.kMm;
            Document doc = DocumentCollectionExtension.Add(Application.DocumentManager, dwtPath);
            Database db = doc.Database;
            TransactionManager tm = db.TransactionManager;
            ObjectId drawingStepVariablesId = DrawingSetupVariables.GetInstance(db, false);
            using (Transaction tr = tm.StartTransaction())
            {
                object oDrawingStepVariable = tr.GetObject(drawingStepVariablesId, OpenMode.ForRead);
                DrawingSetupVariables drawingSetupVariable = oDrawingStepVariable as DrawingSetupVariables;
                switch (drawingSetupVariable.LinearUnit)
                {
                    case BuiltInUnit.Inches:
                        ifcUnits = FwUnit.enumDrawingUnits.kInch;
                        break;
                    case BuiltInUnit.Feet:
                        ifcUnits = FwUnit.enumDrawingUnits.kFoot;
                        break;
                    case BuiltInUnit.Millimeter:
                        ifcUnits = FwUnit.enumDrawingUnits.kMm;
                        break;
                    case BuiltInUnit.Centimeter:
                        ifcUnits = FwUnit.enumDrawingUnits.kCm;
                        break;
                    case BuiltInUnit.Decimeter:
                        ifcUnits = FwUnit.enumDrawingUnits.kDm;
                        break;
                    case BuiltInUnit.Meter:
                        ifcUnits = FwUnit.enumDrawingUnits.kM;
                        break;
                    default:
                        AppLogger.LogInfo("Defaulting IFC drawing unit to Millimeter");
                        break;
                }
            }
            // The template document is discarded, so reading its unit never saves it.
            doc.CloseAndDiscard();
            return ifcUnits;
        }

        /// <summary>
        /// Sets the template path to m_sTemplatePath
        /// which influences m_bIsAecTemplate
        /// </summary>
        public void SetUserPreferredTemplate(string templatePath)
        {
            // The AEC-template flag is recomputed from the new path, so the two fields always
            // describe the same template.
            m_sTemplatePath = templatePath;
            m_bIsAecTemplate = OpUtils.IsAecTemplate(m_sTemplatePath); // checking and setting the validator's property -m_bIsAecTemplate
        }
    }

    /// <summary>
    /// Holds no state of its own: the style comparison happens inside the IValidateStyle adaptor
    /// passed by the caller.
    /// </summary>
    class OpStyleComparator
    {
        private static OpStyleComparator m_instance = new OpStyleComparator();

        private OpStyleComparator()
        {
        }

        public static OpStyleComparator GetInstance()
        {
            return m_instance;
        }

        public ObjectId ExistInDatabase(IValidateStyle adaptor, FrameWork.FwStyleBase fwStyle)
        {
            return adaptor.validateStyle(fwStyle);
        }

        public ObjectId ExistInDatabaseATF(IValidateStyle adaptor)
        {
            return adaptor.validateStyleATF();
        }
    }

    class OpLayerComparator
    {
        private static OpLayerComparator m_instance = new OpLayerComparator();

        private OpLayerComparator()
        {
        }

        public static OpLayerComparator GetInstance()
        {
            return m_instance;
        }

        /// <summary>
        /// Returns the id of an existing layer that matches the fingerprint, or ObjectId.Null if
        /// none does, and in newName a layer name free at the time of the check.
        /// </summary>
        public ObjectId ExistInDatabase(OpLayerFingerPrint fingerPrint, out string newName)
        {
            ObjectId oid = ObjectId.Null;
            newName = string.Empty;
            // A null fingerprint returns ObjectId.Null and an empty name without opening a
            // transaction.
            if (fingerPrint == null)
            {
                return oid;
            }
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            using (Transaction tr = tm.StartTransaction())
            {
                try
                {
                    object oTable = tm.GetObject(db.LayerTableId, OpenMode.ForRead);
                    LayerTable layerTable = oTable as LayerTable;
                    newName = fingerPrint.Name;
                    // With UseFirstStyle on, any layer of the same name is reused and newName
                    // keeps the original name.
                    if (OpValidator.GetInstance().UseFirstStyle && layerTable.Has(newName))
                    {
                        oid = layerTable[newName];
                    }
                    else
                    {
                        bool exitFlag = false;
                        // Walks the chain of incremented names while each one exists, comparing
                        // that layer's fingerprint with one built from the candidate name and the
                        // requested color. A match records the id and stops the walk, and a miss
                        // moves on to the next incremented name.
                        while (layerTable.Has(newName) && !exitFlag)
                        {
                            object oLayerTableRecord = tm.GetObject(layerTable[newName], OpenMode.ForRead);
                            LayerTableRecord layerTableRecord = oLayerTableRecord as LayerTableRecord;
                            OpLayerFingerPrint localFingerPrint = new OpLayerFingerPrint(layerTableRecord);
                            OpLayerFingerPrint aecLayerFp = new OpLayerFingerPrint(newName, fingerPrint.Color);
                            if (localFingerPrint.Equals(aecLayerFp))
                            {
                                oid = layerTableRecord.ObjectId;
                                exitFlag = true;
                            }
                            else
                            {
                                newName = OpUtils.GetIncrementedName(newName);
                            }
                        }
                        // Runs after a match as well, so the caller gets both the matched layer's
                        // id and the next unused name beyond it. If no candidate existed, newName
                        // is already free and this loop does not run.
                        while (layerTable.Has(newName))
                        {
                            newName = OpUtils.GetIncrementedName(newName);
                        }
                    }
                    tr.Commit();
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    // Only AutoCAD runtime exceptions are caught. The transaction is then disposed
                    // without commit, and whatever oid and newName were set so far are returned.
                    AppLogger.LogException(ex);
                }
            }
            return oid;
        }
    }

    class OpProfileComparator
    {
        private static OpProfileComparator m_instance = new OpProfileComparator();

        /// <summary>
        /// Names of the entries in the named objects dictionary that hold profile definitions and
        /// member node shapes.
        /// </summary>
        private readonly string AECPROFILEDEF = "AEC_PROFILE_DEFS";
        private readonly string AECMEMBERNODEDICT = "AECS_MEMBER_NODE_SHAPE";

        private OpProfileComparator()
        {
        }

        public static OpProfileComparator GetInstance()
        {
            return m_instance;
        }

        /// <summary>
        /// kStruturalMemberNodeShape searches the member node shape dictionary, and every other
        /// type searches the profile definition dictionary.
        /// </summary>
        public ObjectId ExistInDatabase(OpValidator.kType type, string recName, out string newRecName, Profile aecProf)
        {
            if (type == OpValidator.kType.kStruturalMemberNodeShape)
            {
                return ProfileDefExistInDatabase(AECMEMBERNODEDICT, recName, out newRecName, aecProf);
            }
            return ProfileDefExistInDatabase(AECPROFILEDEF, recName, out newRecName, aecProf);
        }

        /// <summary>
        /// The result is carried in newRecName: it is empty when recName is free or the dictionary
        /// is absent, and otherwise it is the first incremented name not in the dictionary. The
        /// returned id is ObjectId.Null on every path.
        /// </summary>
        private ObjectId ProfileDefExistInDatabase(string dicName, string recName, out string newRecName, Profile aecProf)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            newRecName = string.Empty;
            TransactionManager tm = db.TransactionManager;
            ObjectId oid = ObjectId.Null;
            using (tm.StartTransaction())
            {
                object oDict = tm.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead, false);
                DBDictionary dict = (DBDictionary)oDict;
                if (dict.Contains(dicName))
                {
                    object oProfDefDict = tm.GetObject(dict.GetAt(dicName), OpenMode.ForRead, false);
                    DBDictionary profDefDict = (DBDictionary)oProfDefDict;
                    if (profDefDict.Count == 0)
                    {
                        newRecName = string.Empty;
                    }
                    // The do-while increments at least once, so an existing recName never comes
                    // back unchanged.
                    if (profDefDict.Contains(recName))
                    {
                        newRecName = recName;
                        do
                        {
                            newRecName = OpUtils.GetIncrementedName(newRecName);
                        }
                        while (profDefDict.Contains(newRecName));
                    }
                    else
                    {
                        newRecName = string.Empty;
                    }
                }
            }
            if (!newRecName.Equals(recName))
            {
                if (!String.IsNullOrEmpty(newRecName))
                {
                    // For profile definitions, the OpOpening counter is advanced until the name it
                    // generates equals the chosen name, so that later counter-based names continue
                    // from that point.
                    if (dicName.Equals(AECPROFILEDEF))
                    {
                        string possibleAecProfileName = string.Empty;
                        bool looping = true;
                        while (looping)
                        {
                            OpStaticCounters.Increment(kCounterType.OpOpening);
                            possibleAecProfileName = OpStaticCounters.GetIncrementedName(kCounterType.OpOpening);
                            if (newRecName.Equals(possibleAecProfileName))
                            {
                                looping = false;
                            }
                        }
                    }
                }
            }
            return oid;
        }
    }

    class OpMVBlockComparator
    {
        private static OpMVBlockComparator m_instance = new OpMVBlockComparator();
        private readonly string AECMVBLOCKDEFS = "AEC_MVBLOCK_DEFS";

        private OpMVBlockComparator()
        {
        }

        public static OpMVBlockComparator GetInstance()
        {
            return m_instance;
        }

        /// <summary>
        /// Always returns ObjectId.Null, with the outcome in newRecName: empty means recName is
        /// free, or that the dictionary is absent for the multi-view block case.
        /// </summary>
        public ObjectId ExistInDatabase(OpValidator.kType type, string recName, out string newRecName)
        {
            newRecName = string.Empty;
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            using (Transaction tr = tm.StartTransaction())
            {
                if (type == OpValidator.kType.kBlockDef)
                {
                    object oBlockTable = tm.GetObject(db.BlockTableId, OpenMode.ForRead);
                    BlockTable blockTable = oBlockTable as BlockTable;
                    bool looping = true;
                    // A clashing block name is replaced with a name from the OpBlock counter, not
                    // one derived from recName, and the counter advances until the block table
                    // does not hold its name.
                    if (blockTable.Has(recName))
                    {
                        while (looping)
                        {
                            OpStaticCounters.Increment(kCounterType.OpBlock);
                            newRecName = OpStaticCounters.GetIncrementedName(kCounterType.OpBlock);
                            if (!blockTable.Has(newRecName))
                            {
                                looping = false;
                            }
                        }
                    }
                }
                else if (type == OpValidator.kType.kMVBlockDef)
                {
                    object oDict = tm.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead, false);
                    DBDictionary dict = (DBDictionary)oDict;
                    if (dict.Contains(AECMVBLOCKDEFS))
                    {
                        object oMVBlockDdfDict = tm.GetObject(dict.GetAt(AECMVBLOCKDEFS), OpenMode.ForRead, false);
                        DBDictionary MVBlockDefDict = (DBDictionary)oMVBlockDdfDict;
                        if (MVBlockDefDict.Count == 0)
                        {
                            newRecName = string.Empty;
                        }
                        // For multi-view block definitions the replacement is derived from
                        // recName, incremented until the definitions dictionary does not contain
                        // it.
                        if (MVBlockDefDict.Contains(recName))
                        {
                            newRecName = recName;
                            do
                            {
                                newRecName = OpUtils.GetIncrementedName(newRecName);
                            }
                            while (MVBlockDefDict.Contains(newRecName));
                        }
                        else
                        {
                            newRecName = string.Empty;
                        }
                    }
                }
                tr.Commit();
            }
            return ObjectId.Null;
        }
    }

    class OpMaterialComparator
    {
        private static OpMaterialComparator m_instance = new OpMaterialComparator();

        private readonly string MATERIALDEFDICNAME = "AEC_MATERIAL_DEFS";

        private OpMaterialComparator()
        {
        }

        public static OpMaterialComparator GetInstance()
        {
            return m_instance;
        }

        /// <summary>
        /// Returns the id of an existing material definition that matches the name and color, and
        /// in newName a definition name free at the time of the check.
        /// </summary>
        public ObjectId ExistInDatabase(string sMatName, Color color, out string newName)
        {
            ObjectId oid = ObjectId.Null;
            // An empty name takes the next name from the material counter; any other name is first
            // made valid by GetValidMaterialName.
            if (string.IsNullOrEmpty(sMatName))
            {
                OpStaticCounters.Increment(kCounterType.OpMaterialCounter);
                sMatName = OpStaticCounters.GetIncrementedName(kCounterType.OpMaterialCounter);
            }
            else
            {
                sMatName = Controllers.OpMaterialDefinitionController.GetValidMaterialName(sMatName);
            }

            newName = string.Empty;
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            using (Transaction tr = tm.StartTransaction())
            {
                try
                {
                    object oDict = tm.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead, false);
                    DBDictionary dict = (DBDictionary)oDict;
                    // Without the material definitions dictionary, oid stays null and newName
                    // stays empty.
                    if (dict.Contains(MATERIALDEFDICNAME))
                    {
                        object oMaterialDefDict = tm.GetObject(dict.GetAt(MATERIALDEFDICNAME), OpenMode.ForRead, false);
                        DBDictionary materialDefDict = (DBDictionary)oMaterialDefDict;

                        // With UseFirstStyle on, an existing definition of the same name is reused
                        // and newName stays empty.
                        if (OpValidator.GetInstance().UseFirstStyle && materialDefDict.Contains(sMatName))
                        {
                            oid = materialDefDict.GetAt(sMatName);
                        }
                        else
                        {
                            if (materialDefDict.Contains(sMatName))
                            {
                                object oMaterialDef = tm.GetObject(materialDefDict.GetAt(sMatName), OpenMode.ForRead);
                                MaterialDefinition materialDef = oMaterialDef as MaterialDefinition;

                                OpMaterialFingerPrint materialFingerPrint = new OpMaterialFingerPrint(materialDef);
                                OpMaterialFingerPrint testFp = new OpMaterialFingerPrint(sMatName, color);
                                // A matching fingerprint sets oid, but newName is still
                                // incremented, so the caller gets both the match and a free name.
                                // For example, an existing "Brick" with the same color gives its
                                // id plus the first unused incremented name after "Brick".
                                if (materialFingerPrint.Equals(testFp))
                                {
                                    oid = materialDef.ObjectId;
                                }
                                newName = OpUtils.GetIncrementedName(sMatName);
                            }
                            else
                            {
                                // A name not in the dictionary is used unchanged, and the loop
                                // below does not run for it.
                                newName = sMatName;
                            }
                            while (materialDefDict.Contains(newName))
                            {
                                newName = OpUtils.GetIncrementedName(newName);
                            }
                        }
                    }
                    tr.Commit();

                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    // Only AutoCAD runtime exceptions are caught and logged, and the transaction
                    // is disposed without commit.
                    AppLogger.LogException(ex);
                }
            }
            return oid;
        }
    }
}
