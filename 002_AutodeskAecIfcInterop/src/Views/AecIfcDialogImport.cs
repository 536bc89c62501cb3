/*
 * Collects what an IFC import needs and keeps the Import button in step with it. Every text change
 * and browse ends in ValidToImport, which enables Import only when the IFC file is flagged valid,
 * the template passes ValidateDwtPath, and the drawing name completed by GetDwgFileName is a
 * well-formed name of a file that does not exist. The IFC file is not read here: ValidateIfcFile
 * raises ValidateIfcEvent and depends on the handler calling SetIsIfcFileValid during the event,
 * before the flag is read back. On Import the options are written to OpAecIfcRegistry and
 * OpValidator, then ImportInitiated hands the three paths to the caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Aec.Ifc.Common;

namespace Autodesk.Aec.Ifc.Interop.Views
{
    /// <summary>
    /// Dialog to import an IFC file: the IFC file, the drawing template and the drawing to create, then the
    /// import options (objects, duplicate styles, units, import as project). The check of the drawing template browses through
    /// it for another template.
    /// </summary>
    public class AecIfcDialogImport : AecIfcDialogBase, IIfcDialogImport
    {
        /// <summary>
        /// Each prompt passes its own name to GetDialogsInitialDirectory, so each one starts from
        /// its own folder.
        /// </summary>
        private const string IFC_DIALOG_NAME = "AecIfcImportDialog";
        private const string TEMPLATE_DIALOG_NAME = "AecIfcTemplateDialog";
        private const string DWG_DIALOG_NAME = "AecIfcImportDwgDialog";
        /// <summary>
        /// Separates the excluded type names in IFC_ImportObjectOption; for example, unchecked
        /// types A and B are stored as A|B.
        /// </summary>
        private const char OBJECTS_SELECTION_SEPARATOR = '|';

        // Fields
        private bool m_bIsIfcFileValid = false;
        private bool m_bIsIfcNameValidated = false; // false once the IFC file name is typed, until it is validated
        private string m_sDefaultDwgFileName = string.Empty; // the drawing name given from the IFC file

        /// <summary>
        /// ImportInitiated carries all three full paths. ValidateIfcEvent carries only the IFC
        /// path, with the template and drawing left empty.
        /// </summary>
        public event EventHandler ImportInitiated;
        public event EventHandler ValidateIfcEvent;

        // Ctor
        public AecIfcDialogImport()
        {
            InitializeComponent();
            InitializeControls();

            // Cancel remains the result unless Import completes, so closing the dialog any other
            // way reports Cancel.
            DialogResult = DialogResult.Cancel;
            // No IFC file has been validated yet, so Import starts disabled.
            ValidToImport();
        }

        /// <summary>
        /// Tells the dialog whether the IFC file could be read: Import is enabled only for a valid file.
        /// </summary>
        public void SetIsIfcFileValid(bool bIsValid)
        {
            // ValidateIfcFile clears the flag before raising its event, so only a call made during
            // that event counts for the current name.
            m_bIsIfcFileValid = bIsValid;
            ValidToImport();
        }

        // The options as the settings keep them; the template last used, else the QNEW template
        protected void InitializeControls()
        {
            // The setting lists excluded types, so an item is checked when its type name is
            // missing from that list, and a type absent from the setting starts checked. Items are
            // added in ObjectTypes order, which SaveImportOptions relies on to map an index back
            // to its type.
            List<string> excludedTypes = new List<string>(OpAecIfcRegistry.GetInstance().IFC_ImportObjectOption.Split(OBJECTS_SELECTION_SEPARATOR));
            foreach (KeyValuePair<Type, string> objectType in AecIfcDialoglessImport.ObjectTypes)
                lstObjects.Items.Add(objectType.Value.Trim(), !excludedTypes.Contains(objectType.Key.Name));

            // The duplicate-style choice is read from OpValidator and the others from the
            // registry. Each radio pair is set as complements, so exactly one button in each group
            // is on.
            rdoLeaveExisting.Checked = OpValidator.GetInstance().UseFirstStyle;
            rdoRenameToUnique.Checked = !rdoLeaveExisting.Checked;
            rdoUnitsWarn.Checked = OpAecIfcRegistry.GetInstance().IFC_ImportWarnUnitsDifferent;
            rdoUnitsIgnore.Checked = !rdoUnitsWarn.Checked;
            chkImportAsProject.Checked = OpAecIfcRegistry.GetInstance().IFC_ImportAsProject;

            string sTemplatePath = OpAecIfcRegistry.GetInstance().ImportTemplatePath;
            // An empty stored path falls back to the QNEW template.
            if (string.IsNullOrEmpty(sTemplatePath))
                sTemplatePath = OpValidator.GetInstance().GetQNEWTemplatePath();
            // Setting the text raises txtTemplate_TextChanged, which reruns ValidToImport.
            txtTemplate.Text = sTemplatePath;
        }

        #region Event handlers
        private void txtIfcFileName_TextChanged(object sender, EventArgs e)
        {
            // Any edit voids the earlier check. Import stays off until the name is validated
            // again, either on Leave or by browsing.
            m_bIsIfcNameValidated = false;
            m_bIsIfcFileValid = false;
            ValidToImport();
        }

        private void txtIfcFileName_Leave(object sender, EventArgs e)
        {
            // Leaving the box without an edit since the last check does not raise ValidateIfcEvent
            // again.
            if (!m_bIsIfcNameValidated)
                ValidateIfcFile();
        }

        private void txtTemplate_TextChanged(object sender, EventArgs e)
        {
            ValidToImport();
        }

        private void txtDwgFileName_TextChanged(object sender, EventArgs e)
        {
            ValidToImport();
        }

        private void btnBrowseIfc_Click(object sender, EventArgs e)
        {
            PerformBrowseIfcFile(txtIfcFileName.Text);
        }

        private void btnBrowseTemplate_Click(object sender, EventArgs e)
        {
            string sDwtPath;
            // Cancelling the prompt leaves the template text as it was.
            if (DialogResult.OK != PerformBrowseTemplate(txtTemplate.Text, out sDwtPath))
                return;

            // The picked path is shown even if it fails validation; the text change then keeps
            // Import disabled while the user sees the warning.
            txtTemplate.Text = sDwtPath;
            if (!AecIfcTemplateValidateDialog.ValidateDwtPath(sDwtPath))
            {
                // The format fills its two placeholders with one and two line breaks.
                string msg = string.Format(res.AecIfcDialogImport.MSG_WARNING_TEMPLATE_NOTFOUND_MAIN_INSTRUCTION, Environment.NewLine, Environment.NewLine + Environment.NewLine);
                MessageBox.Show(this, msg, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void btnBrowseDwg_Click(object sender, EventArgs e)
        {
            PerformBrowseDwgFile(GetDwgFileName());
        }

        private void btnImport_Click(object sender, EventArgs e)
        {
            try
            {
                // The guard keeps a call that arrives while Import is disabled from saving options
                // or raising the event.
                if (!btnImport.Enabled)
                    return;

                // Options are saved first, so a handler of ImportInitiated already sees the
                // choices made here.
                SaveImportOptions();
                string sIfcFileName = OpUtils.ToFullPathFilename(txtIfcFileName.Text.Trim());
                string sTemplatePath = OpUtils.ToFullPathFilename(txtTemplate.Text.Trim());
                if (ImportInitiated != null)
                    ImportInitiated(this, new AecIfcDialogImportDataEnteredEvent(sIfcFileName, sTemplatePath, GetDwgFileName()));
                // Setting OK closes a modally shown dialog. If saving or the handler throws, the
                // exception is logged, the result stays Cancel and the dialog stays open.
                this.DialogResult = DialogResult.OK;
            }
            catch (System.Exception ex)
            {
                AppLogger.LogException(ex);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
        #endregion

        #region Operations
        // Asks the caller to read the IFC file; once the file is valid, the drawing to create defaults to the IFC file's name
        private void ValidateIfcFile()
        {
            // The name counts as validated even when the check fails, so Leave does not repeat it.
            // The file flag is cleared so that only SetIsIfcFileValid(true) from the event handler
            // can set it.
            m_bIsIfcNameValidated = true;
            m_bIsIfcFileValid = false;
            string sIfcFileName = OpUtils.ToFullPathFilename(txtIfcFileName.Text.Trim());
            // Without a well-formed name or a listener, the file stays invalid.
            if (OpUtils.IsValidFileName(sIfcFileName) && ValidateIfcEvent != null)
                ValidateIfcEvent(this, new AecIfcDialogImportDataEnteredEvent(sIfcFileName, string.Empty, string.Empty));

            // The drawing name follows the IFC file only while it is empty or still equal to the
            // last default. Picking C:\p\a.ifc gives C:\p\a.dwg; picking C:\p\b.ifc next gives
            // C:\p\b.dwg, unless the box was edited in between.
            if (m_bIsIfcFileValid && (txtDwgFileName.Text.Length == 0 || txtDwgFileName.Text == m_sDefaultDwgFileName))
            {
                m_sDefaultDwgFileName = Path.ChangeExtension(sIfcFileName, "dwg");
                txtDwgFileName.Text = m_sDefaultDwgFileName;
            }
            ValidToImport();
        }

        // Import needs a valid IFC file, a valid template and the name of a drawing that doesn't exist yet
        private void ValidToImport()
        {
            // Each check can only narrow the result, and once it is false the later checks are
            // skipped.
            bool bValidToImport = m_bIsIfcFileValid;
            try
            {
                // The template is checked again on every call, including calls caused by a text
                // change in another box.
                if (bValidToImport && !AecIfcTemplateValidateDialog.ValidateDwtPath(txtTemplate.Text.Trim()))
                    bValidToImport = false;

                string sDwgFileName = GetDwgFileName();
                // A drawing that already exists on disk keeps Import disabled.
                if (bValidToImport && (!OpUtils.IsValidFileName(sDwgFileName) || OpUtils.HasInvalidCharFileName(sDwgFileName) || File.Exists(sDwgFileName)))
                    bValidToImport = false;
            }
            catch (System.Exception ex)
            {
                AppLogger.LogException(ex);
                // An exception from any check disables Import rather than leaving its earlier
                // state.
                bValidToImport = false;
            }
            btnImport.Enabled = bValidToImport;
        }

        // The drawing to create, completed as the command line completes it: in the IFC file's folder, a .dwg
        private string GetDwgFileName()
        {
            // When the IFC name isn't a valid file name, an empty folder is passed, so a relative
            // drawing name is not tied to the IFC folder.
            string sDwgFileName = txtDwgFileName.Text.Trim();
            string sIfcFolder = OpUtils.IsValidFileName(txtIfcFileName.Text) ? Path.GetDirectoryName(OpUtils.ToFullPathFilename(txtIfcFileName.Text.Trim())) : string.Empty;
            OpUtils.GetFullNameFromRelPath(sIfcFolder, "dwg", ref sDwgFileName);
            return sDwgFileName;
        }

        // The options are kept in the settings, where the import reads them
        private void SaveImportOptions()
        {
            OpAecIfcRegistry registry = OpAecIfcRegistry.GetInstance();
            // Stored names that are not in ObjectTypes are kept, and only the listed types are
            // rewritten. With X|A stored, A checked and B unchecked, A is removed and B is added,
            // giving X|B.
            List<string> excludedTypes = new List<string>(registry.IFC_ImportObjectOption.Split(OBJECTS_SELECTION_SEPARATOR));
            // Item i is matched to ObjectTypes[i], the order InitializeControls added the items
            // in.
            for (int i = 0; i < AecIfcDialoglessImport.ObjectTypes.Length; i++)
            {
                string sTypeName = AecIfcDialoglessImport.ObjectTypes[i].Key.Name;
                excludedTypes.Remove(sTypeName);
                if (!lstObjects.GetItemChecked(i))
                    excludedTypes.Add(sTypeName);
            }
            // Splitting an empty setting yields a single empty string, which is removed here.
            excludedTypes.RemoveAll(string.IsNullOrEmpty);
            registry.IFC_ImportObjectOption = string.Join(OBJECTS_SELECTION_SEPARATOR.ToString(), excludedTypes);

            // The choice goes to OpValidator, which InitializeControls reads it from, and also to
            // the registry.
            OpValidator.GetInstance().UseFirstStyle = rdoLeaveExisting.Checked;
            registry.IFC_UseFirstStyle = rdoLeaveExisting.Checked;
            registry.IFC_ImportWarnUnitsDifferent = rdoUnitsWarn.Checked;
            registry.IFC_ImportAsProject = chkImportAsProject.Checked;
        }

        private DialogResult PerformBrowseIfcFile(string sInitialFilePath)
        {
            try
            {
                // The folder of a well-formed typed name replaces the remembered folder, but only
                // if that folder exists.
                string initialDir = AcadUi.GetDialogsInitialDirectory(IFC_DIALOG_NAME);
                string initialFileName = string.Empty;
                if (OpUtils.IsValidFileName(sInitialFilePath))
                {
                    string sFullPath = OpUtils.ToFullPathFilename(sInitialFilePath.Trim());
                    initialFileName = Path.GetFileName(sFullPath);
                    if (Directory.Exists(Path.GetDirectoryName(sFullPath)))
                        initialDir = Path.GetDirectoryName(sFullPath);
                }

                PromptFileNameResult openFileDialogResult = AecIfcDialoglessBase.PromptOpenFileDialog(res.AecIfcDialoglessImport.IMPORT_FROM_IFC, IFC_DIALOG_NAME,
                                                                                                      "IFC (*.ifc;*.ifczip)|*.ifc;*.ifczip", 0, initialDir, initialFileName);
                if (openFileDialogResult == null || openFileDialogResult.Status != PromptStatus.OK)
                    return DialogResult.Cancel;

                string sIfcFileName = OpUtils.ToFullPathFilename(openFileDialogResult.StringResult);
                // The picked file's folder is stored, so the next IFC prompt starts there.
                OpAecIfcRegistry.GetInstance().SetDialogDirectory(IFC_DIALOG_NAME, Path.GetDirectoryName(sIfcFileName));
                // Setting the text clears both flags through TextChanged, so ValidateIfcFile is
                // called directly instead of waiting for Leave.
                txtIfcFileName.Text = sIfcFileName;
                ValidateIfcFile();
                return DialogResult.OK;
            }
            catch (Exception ex)
            {
                AppLogger.LogException(ex);
            }
            return DialogResult.Cancel;
        }

        private DialogResult PerformBrowseDwgFile(string sInitialFilePath)
        {
            try
            {
                string initialDir = AcadUi.GetDialogsInitialDirectory(DWG_DIALOG_NAME);
                string initialFileName = string.Empty;
                if (OpUtils.IsValidFileName(sInitialFilePath))
                {
                    // The path passed in is already completed by GetDwgFileName, so it is used
                    // without ToFullPathFilename.
                    initialFileName = Path.GetFileName(sInitialFilePath);
                    if (Directory.Exists(Path.GetDirectoryName(sInitialFilePath)))
                        initialDir = Path.GetDirectoryName(sInitialFilePath);
                }

                PromptFileNameResult saveFileDialogResult = AcadUi.PromptSaveFileDialog(res.AecIfcDialoglessImport.ENTER_DRAWING_FILENAME, DWG_DIALOG_NAME,
                                                                                        "Drawing (*.dwg)|*.dwg", initialDir, initialFileName);
                if (saveFileDialogResult == null || saveFileDialogResult.Status != PromptStatus.OK)
                    return DialogResult.Cancel;

                // The text change reruns ValidToImport, so choosing an existing file here leaves
                // Import disabled.
                txtDwgFileName.Text = saveFileDialogResult.StringResult;
                return DialogResult.OK;
            }
            catch (Exception ex)
            {
                AppLogger.LogException(ex);
            }
            return DialogResult.Cancel;
        }

        /// <summary>
        /// Lets the user pick a drawing template (.dwt), starting at the given one.
        /// </summary>
        /// <param name="sTemplatePath">The current template</param>
        /// <param name="sDwtPath">The picked template, empty if none</param>
        /// <returns>OK if a template was picked, else Cancel</returns>
        public static DialogResult PerformBrowseTemplate(string sTemplatePath, out string sDwtPath)
        {
            // The out value is set first, so it is empty on every Cancel return.
            sDwtPath = string.Empty;
            string initialDir = AcadUi.GetDialogsInitialDirectory(TEMPLATE_DIALOG_NAME);
            string initialFileName = string.Empty;
            if (OpUtils.IsValidFileName(sTemplatePath))
            {
                initialFileName = Path.GetFileName(sTemplatePath);
                string directory = Path.GetDirectoryName(sTemplatePath);
                if (!string.IsNullOrEmpty(directory) && Directory.Exists(directory))
                    initialDir = directory;
            }

            string sTitle = res.AecIfcDialoglessImport.KWD_TEMPLATE;
            // The filter label reuses the title text, and the filter allows only .dwt files.
            PromptFileNameResult result = AecIfcDialoglessBase.PromptOpenFileDialog(sTitle, TEMPLATE_DIALOG_NAME, sTitle + " (*.dwt)|*.dwt", 0, initialDir, initialFileName);
            // An OK with an empty path also counts as Cancel.
            if (result == null || result.Status != PromptStatus.OK || string.IsNullOrEmpty(result.StringResult))
                return DialogResult.Cancel;

            sDwtPath = result.StringResult;
            return DialogResult.OK;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on an explicit Dispose, not during
            // finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
            // Every scaling pass is also handed to OnScaleControl with the same factor.
            Autodesk.Windows.Forms.ContainerExtensions.OnScaleControl(this, factor);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AecIfcDialogImport));
            this.lblIfcFile = new System.Windows.Forms.Label();
            this.txtIfcFileName = new System.Windows.Forms.TextBox();
            this.btnBrowseIfc = new System.Windows.Forms.Button();
            this.lblTemplate = new System.Windows.Forms.Label();
            this.txtTemplate = new System.Windows.Forms.TextBox();
            this.btnBrowseTemplate = new System.Windows.Forms.Button();
            this.lblDwgFile = new System.Windows.Forms.Label();
            this.txtDwgFileName = new System.Windows.Forms.TextBox();
            this.btnBrowseDwg = new System.Windows.Forms.Button();
            this.lblObjects = new System.Windows.Forms.Label();
            this.lstObjects = new System.Windows.Forms.CheckedListBox();
            this.grpDuplicates = new System.Windows.Forms.GroupBox();
            this.rdoLeaveExisting = new System.Windows.Forms.RadioButton();
            this.rdoRenameToUnique = new System.Windows.Forms.RadioButton();
            this.grpUnits = new System.Windows.Forms.GroupBox();
            this.rdoUnitsWarn = new System.Windows.Forms.RadioButton();
            this.rdoUnitsIgnore = new System.Windows.Forms.RadioButton();
            this.chkImportAsProject = new System.Windows.Forms.CheckBox();
            this.btnImport = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.grpDuplicates.SuspendLayout();
            this.grpUnits.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblIfcFile
            // 
            resources.ApplyResources(this.lblIfcFile, "lblIfcFile");
            this.lblIfcFile.Name = "lblIfcFile";
            // 
            // txtIfcFileName
            // 
            resources.ApplyResources(this.txtIfcFileName, "txtIfcFileName");
            this.txtIfcFileName.Name = "txtIfcFileName";
            this.txtIfcFileName.TextChanged += new System.EventHandler(this.txtIfcFileName_TextChanged);
            this.txtIfcFileName.Leave += new System.EventHandler(this.txtIfcFileName_Leave);
            // 
            // btnBrowseIfc
            // 
            resources.ApplyResources(this.btnBrowseIfc, "btnBrowseIfc");
            this.btnBrowseIfc.Name = "btnBrowseIfc";
            this.btnBrowseIfc.UseVisualStyleBackColor = true;
            this.btnBrowseIfc.Click += new System.EventHandler(this.btnBrowseIfc_Click);
            // 
            // lblTemplate
            // 
            resources.ApplyResources(this.lblTemplate, "lblTemplate");
            this.lblTemplate.Name = "lblTemplate";
            // 
            // txtTemplate
            // 
            resources.ApplyResources(this.txtTemplate, "txtTemplate");
            this.txtTemplate.Name = "txtTemplate";
            this.txtTemplate.TextChanged += new System.EventHandler(this.txtTemplate_TextChanged);
            // 
            // btnBrowseTemplate
            // 
            resources.ApplyResources(this.btnBrowseTemplate, "btnBrowseTemplate");
            this.btnBrowseTemplate.Name = "btnBrowseTemplate";
            this.btnBrowseTemplate.UseVisualStyleBackColor = true;
            this.btnBrowseTemplate.Click += new System.EventHandler(this.btnBrowseTemplate_Click);
            // 
            // lblDwgFile
            // 
            resources.ApplyResources(this.lblDwgFile, "lblDwgFile");
            this.lblDwgFile.Name = "lblDwgFile";
            // 
            // txtDwgFileName
            // 
            resources.ApplyResources(this.txtDwgFileName, "txtDwgFileName");
            this.txtDwgFileName.Name = "txtDwgFileName";
            this.txtDwgFileName.TextChanged += new System.EventHandler(this.txtDwgFileName_TextChanged);
            // 
            // btnBrowseDwg
            // 
            resources.ApplyResources(this.btnBrowseDwg, "btnBrowseDwg");
            this.btnBrowseDwg.Name = "btnBrowseDwg";
            this.btnBrowseDwg.UseVisualStyleBackColor = true;
            this.btnBrowseDwg.Click += new System.EventHandler(this.btnBrowseDwg_Click);
            // 
            // lblObjects
            // 
            resources.ApplyResources(this.lblObjects, "lblObjects");
            this.lblObjects.Name = "lblObjects";
            // 
            // lstObjects
            // 
            resources.ApplyResources(this.lstObjects, "lstObjects");
            this.lstObjects.CheckOnClick = true;
            this.lstObjects.FormattingEnabled = true;
            this.lstObjects.Name = "lstObjects";
            // 
            // grpDuplicates
            // 
            this.grpDuplicates.Controls.Add(this.rdoLeaveExisting);
            this.grpDuplicates.Controls.Add(this.rdoRenameToUnique);
            resources.ApplyResources(this.grpDuplicates, "grpDuplicates");
            this.grpDuplicates.Name = "grpDuplicates";
            this.grpDuplicates.TabStop = false;
            // 
            // rdoLeaveExisting
            // 
            resources.ApplyResources(this.rdoLeaveExisting, "rdoLeaveExisting");
            this.rdoLeaveExisting.Name = "rdoLeaveExisting";
            this.rdoLeaveExisting.TabStop = true;
            this.rdoLeaveExisting.UseVisualStyleBackColor = true;
            // 
            // rdoRenameToUnique
            // 
            resources.ApplyResources(this.rdoRenameToUnique, "rdoRenameToUnique");
            this.rdoRenameToUnique.Name = "rdoRenameToUnique";
            this.rdoRenameToUnique.UseVisualStyleBackColor = true;
            // 
            // grpUnits
            // 
            this.grpUnits.Controls.Add(this.rdoUnitsWarn);
            this.grpUnits.Controls.Add(this.rdoUnitsIgnore);
            resources.ApplyResources(this.grpUnits, "grpUnits");
            this.grpUnits.Name = "grpUnits";
            this.grpUnits.TabStop = false;
            // 
            // rdoUnitsWarn
            // 
            resources.ApplyResources(this.rdoUnitsWarn, "rdoUnitsWarn");
            this.rdoUnitsWarn.Name = "rdoUnitsWarn";
            this.rdoUnitsWarn.TabStop = true;
            this.rdoUnitsWarn.UseVisualStyleBackColor = true;
            // 
            // rdoUnitsIgnore
            // 
            resources.ApplyResources(this.rdoUnitsIgnore, "rdoUnitsIgnore");
            this.rdoUnitsIgnore.Name = "rdoUnitsIgnore";
            this.rdoUnitsIgnore.UseVisualStyleBackColor = true;
            // 
            // chkImportAsProject
            // 
            resources.ApplyResources(this.chkImportAsProject, "chkImportAsProject");
            this.chkImportAsProject.Name = "chkImportAsProject";
            this.chkImportAsProject.UseVisualStyleBackColor = true;
            // 
            // btnImport
            // 
            resources.ApplyResources(this.btnImport, "btnImport");
            this.btnImport.Name = "btnImport";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // AecIfcDialogImport
            // 
            this.AcceptButton = this.btnImport;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.lblIfcFile);
            this.Controls.Add(this.txtIfcFileName);
            this.Controls.Add(this.btnBrowseIfc);
            this.Controls.Add(this.lblTemplate);
            this.Controls.Add(this.txtTemplate);
            this.Controls.Add(this.btnBrowseTemplate);
            this.Controls.Add(this.lblDwgFile);
            this.Controls.Add(this.txtDwgFileName);
            this.Controls.Add(this.btnBrowseDwg);
            this.Controls.Add(this.lblObjects);
            this.Controls.Add(this.lstObjects);
            this.Controls.Add(this.grpDuplicates);
            this.Controls.Add(this.grpUnits);
            this.Controls.Add(this.chkImportAsProject);
            this.Controls.Add(this.btnImport);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "AecIfcDialogImport";
            this.grpDuplicates.ResumeLayout(false);
            this.grpDuplicates.PerformLayout();
            this.grpUnits.ResumeLayout(false);
            this.grpUnits.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Nothing assigns it after construction, so it stays null and Dispose passes straight to
        /// the base.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblIfcFile;
        private System.Windows.Forms.TextBox txtIfcFileName;
        private System.Windows.Forms.Button btnBrowseIfc;
        private System.Windows.Forms.Label lblTemplate;
        private System.Windows.Forms.TextBox txtTemplate;
        private System.Windows.Forms.Button btnBrowseTemplate;
        private System.Windows.Forms.Label lblDwgFile;
        private System.Windows.Forms.TextBox txtDwgFileName;
        private System.Windows.Forms.Button btnBrowseDwg;
        private System.Windows.Forms.Label lblObjects;
        /// <summary>
        /// Items follow ObjectTypes order; a checked item means that type is imported.
        /// </summary>
        private System.Windows.Forms.CheckedListBox lstObjects;
        private System.Windows.Forms.GroupBox grpDuplicates;
        private System.Windows.Forms.RadioButton rdoLeaveExisting;
        private System.Windows.Forms.RadioButton rdoRenameToUnique;
        private System.Windows.Forms.GroupBox grpUnits;
        private System.Windows.Forms.RadioButton rdoUnitsWarn;
        private System.Windows.Forms.RadioButton rdoUnitsIgnore;
        private System.Windows.Forms.CheckBox chkImportAsProject;
        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.Button btnCancel;
        #endregion
    }
}
