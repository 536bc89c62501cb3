/*
 * Lets the user edit IFC export settings on three tabs and stores them through the
 * OpAecIfcRegistry singleton. The constructor builds the controls, then fills the header grid, the
 * object-type list and the view options from the registry, and presets DialogResult to Cancel.
 * Only btnOK_Click writes anything back: it saves the header, object and view tabs in that order
 * and closes with OK, so Cancel or closing the window leaves the registry as it was. The header
 * grid is paired with a dictionary holding each row's starting value, so on save only edited,
 * editable rows are written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Aec.Ifc.Interop.res;

namespace Autodesk.Aec.Ifc.Interop.Views
{
    /// <summary>
    /// Derives from AecIfcDialogBase; all edits live in the controls and the header dictionary
    /// until OK is pressed.
    /// </summary>
    public class AecIfcDialogExportOptions : AecIfcDialogBase
    {
        OpDwgRepository m_dwgRep;
        string m_sSourceFileName = String.Empty;
        /// <summary>
        /// Starting value of each header row, keyed by the row's localized label text;
        /// SaveTabHeaderIfcChanges compares the grid against it to find edits.
        /// </summary>
        private Dictionary<string, Object> m_HeaderIfcDataGridData = null;
        /// <summary>
        /// Static, so one instance is shared by every dialog of this type once the ResourceManager
        /// property has created it.
        /// </summary>
        private static System.Resources.ResourceManager resourceMan;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.TabControl TabCtrlExport;
        private System.Windows.Forms.TabPage TabPgHeader;
        private System.Windows.Forms.Label lblHeaderInformation;
        private System.Windows.Forms.DataGridView dataGridViewHeaderIfc;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewHeaderIfcColumnProperty;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewHeaderIfcColumnValue;
        private System.Windows.Forms.TabPage TabPgObject;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnSelectAll;
        private System.Windows.Forms.Button btnClearAll;
        private System.Windows.Forms.ListView lstObjects;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.TabPage TabPgView;
        private System.Windows.Forms.RadioButton radioButtonLevel2;
        private System.Windows.Forms.RadioButton radioButtonLevel1;
        private System.Windows.Forms.CheckBox checkBoxQuantity;
        private System.Windows.Forms.CheckBox CheckBoxSpaceBoundary;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cmbIfcSchema;
        private System.Windows.Forms.Label SelectSchema_Label;

        /// <summary>
        /// Creates the dictionary on first access, so InitializeDataGridView can add to it without
        /// a separate setup step; SaveTabHeaderIfcChanges reads the field directly, which works
        /// because the constructor has filled it before OK can be pressed.
        /// </summary>
        private Dictionary<string, Object> HeaderIfcDataGridData
        {
            get
            {
                if (m_HeaderIfcDataGridData == null)
                {
                    m_HeaderIfcDataGridData = new Dictionary<string, Object>();
                }
                return m_HeaderIfcDataGridData;
            }
        }

        /// <summary>
        /// Builds one ResourceManager for this dialog type's resources on first access and returns
        /// the same object for every later access and every instance.
        /// </summary>
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager(typeof(AecIfcDialogExportOptions));
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Order matters: InitializeComponent creates every control the three Initialize methods
        /// fill, and InitializeDataGridView relies on the combo box already holding its three
        /// resource items. sSourceFileName is shown as a read-only header row and is never written
        /// back.
        /// </summary>
        public AecIfcDialogExportOptions(string sSourceFileName, OpDwgRepository dwgRepository)
        {
            this.m_sSourceFileName = sSourceFileName;
            this.m_dwgRep = dwgRepository;
            InitializeComponent();
            InitializeDataGridView();
            InitializeObject();
            InitializeView();
            // Presetting Cancel means any way of closing other than OK reports Cancel to the
            // caller.
            DialogResult = DialogResult.Cancel;
        }

        private void InitializeView()
        {
            // The stored space-boundary option maps to the controls as follows: zero or negative
            // unchecks the box, 1 checks it with level 1, and any larger value, such as 2 or 5,
            // checks it with level 2. When unchecked, the radio buttons keep the designer default
            // of level 1.
            int iRegistryOption = OpAecIfcRegistry.GetInstance().IFC_SpaceBoundaryOption;
            if (iRegistryOption <= 0)
            {
                CheckBoxSpaceBoundary.Checked = false;
            }
            else
            {
                CheckBoxSpaceBoundary.Checked = true;
                if (iRegistryOption == 1)
                {
                    radioButtonLevel1.Checked = true;
                }
                else
                {
                    radioButtonLevel2.Checked = true;
                }
            }

            // Only a stored value of exactly 1 checks the quantity box; 0, 2 or any other value
            // leaves it unchecked.
            iRegistryOption = OpAecIfcRegistry.GetInstance().IFC_QuantityOption;
            if (iRegistryOption == 1)
            {
                checkBoxQuantity.Checked = true;
            }
            else
            {
                checkBoxQuantity.Checked = false;
            }
        }

        private void InitializeDataGridView()
        {
            #region Header Information and keys of the Dictionary
            // Each header row follows the same pattern: the localized label is both the first cell
            // and the dictionary key, and the value is recorded in the dictionary as well as
            // shown. If two labels happen to be the same string, only the first of them gets a
            // row.
            string sPropertyName = Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportOptions.lblLvxHeaderIfcFileDescription;
            string sPropertyValue = OpAecIfcRegistry.GetInstance().IFC_FileDescription;
            if (!this.HeaderIfcDataGridData.ContainsKey(sPropertyName))
            {
                this.HeaderIfcDataGridData.Add(sPropertyName, sPropertyValue);
                this.dataGridViewHeaderIfc.Rows.Add(new string[] { sPropertyName, sPropertyValue });
            }

            #region IFC Schema
            sPropertyName = Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportOptions.lblLvxHeaderIfcSourceFileName;
            sPropertyValue = this.m_sSourceFileName;
            if (!this.HeaderIfcDataGridData.ContainsKey(sPropertyName))
            {
                this.HeaderIfcDataGridData.Add(sPropertyName, sPropertyValue);
                this.dataGridViewHeaderIfc.Rows.Add(new string[] { sPropertyName, sPropertyValue });
            }

            // Coordination model is Civil3d only
            if (!(OpAssmeblyManager.GetInstance().Civil3DInstalled))
            {
                // Removing index 2 only when three items are present keeps the combo at two items
                // even if this runs again.
                if (this.cmbIfcSchema.Items.Count == 3) this.cmbIfcSchema.Items.RemoveAt(2);
            }

            // Only two schema values select a combo entry, and index 2 is never selected here. Any
            // other stored schema leaves the selection unchanged; if none was made,
            // SaveTabHeaderIfcChanges saves the -1 index through its default branch as
            // enumOdBim2x3Ifc2x3.
            Autodesk.Aec.Ifc.FrameWork.enumOdIfcSchema eSchema = OpAecIfcRegistry.GetInstance().IFC_Schema;

            switch (eSchema)
            {
                case Autodesk.Aec.Ifc.FrameWork.enumOdIfcSchema.enumOdBim2x3Ifc2x3:
                    this.cmbIfcSchema.SelectedIndex = 0;
                    break;
                case Autodesk.Aec.Ifc.FrameWork.enumOdIfcSchema.enumOdC3dCoordMod:
                    this.cmbIfcSchema.SelectedIndex = 1;
                    break;
            }
            // Both controls are shown whichever schema branch ran.
            this.cmbIfcSchema.Visible = true;
            this.SelectSchema_Label.Visible = true;
            #endregion

            #region Author First Name
            sPropertyName = Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportOptions.lblLvxHeaderIfcAuthorFirstName;
            sPropertyValue = OpAecIfcRegistry.GetInstance().IFC_AuthorFirstName;
            if (!this.HeaderIfcDataGridData.ContainsKey(sPropertyName))
            {
                this.HeaderIfcDataGridData.Add(sPropertyName, sPropertyValue);
                this.dataGridViewHeaderIfc.Rows.Add(new string[] { sPropertyName, sPropertyValue });
            }
            #endregion
            #region Author Last Name
            sPropertyName = Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportOptions.lblLvxHeaderIfcAuthorLastName;
            sPropertyValue = OpAecIfcRegistry.GetInstance().IFC_AuthorLastName;
            if (!this.HeaderIfcDataGridData.ContainsKey(sPropertyName))
            {
                this.HeaderIfcDataGridData.Add(sPropertyName, sPropertyValue);
                this.dataGridViewHeaderIfc.Rows.Add(new string[] { sPropertyName, sPropertyValue });
            }
            #endregion
            #region Organization
            sPropertyName = Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportOptions.lblLvxHeaderIfcOrganization;
            sPropertyValue = OpAecIfcRegistry.GetInstance().IFC_Organization;
            if (!this.HeaderIfcDataGridData.ContainsKey(sPropertyName))
            {
                this.HeaderIfcDataGridData.Add(sPropertyName, sPropertyValue);
                this.dataGridViewHeaderIfc.Rows.Add(new string[] { sPropertyName, sPropertyValue });
            }
            #endregion
            #region Authorization
            sPropertyName = Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportOptions.lblLvxHeaderIfcAuthorization;
            sPropertyValue = OpAecIfcRegistry.GetInstance().IFC_Authorization;
            if (!this.HeaderIfcDataGridData.ContainsKey(sPropertyName))
            {
                this.HeaderIfcDataGridData.Add(sPropertyName, sPropertyValue);
                this.dataGridViewHeaderIfc.Rows.Add(new string[] { sPropertyName, sPropertyValue });
            }
            #endregion
            #region Application Name
            sPropertyName = Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportOptions.lblLvxHeaderIfcApplication;
            // Application name and version come from the product root key rather than from
            // OpAecIfcRegistry, and these rows are made read-only below.
            sPropertyValue = OpRegistryUtils.ReadPropertyFromProductRootKey("ProductName");
            if (!this.HeaderIfcDataGridData.ContainsKey(sPropertyName))
            {
                this.HeaderIfcDataGridData.Add(sPropertyName, sPropertyValue);
                this.dataGridViewHeaderIfc.Rows.Add(new string[] { sPropertyName, sPropertyValue });
            }
            #endregion
            #region Application Version
            sPropertyName = Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportOptions.lblLvxHeaderIfcVersion;
            sPropertyValue = OpRegistryUtils.ReadPropertyFromProductRootKey("Release");
            if (!this.HeaderIfcDataGridData.ContainsKey(sPropertyName))
            {
                this.HeaderIfcDataGridData.Add(sPropertyName, sPropertyValue);
                this.dataGridViewHeaderIfc.Rows.Add(new string[] { sPropertyName, sPropertyValue });
            }
            #endregion
            #region Location
            sPropertyName = Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportOptions.lblLvxHeaderIfcLocation;
            sPropertyValue = OpAecIfcRegistry.GetInstance().IFC_Location;
            if (!this.HeaderIfcDataGridData.ContainsKey(sPropertyName))
            {
                this.HeaderIfcDataGridData.Add(sPropertyName, sPropertyValue);
                this.dataGridViewHeaderIfc.Rows.Add(new string[] { sPropertyName, sPropertyValue });
            }
            #endregion
            this.dataGridViewHeaderIfc.Update();
            #endregion

            #region Some Property Values are ReadOnly
            // Locks the application, version and source-file rows and greys their value cell. The
            // property column is already read-only from the designer, so these three rows end up
            // fully read-only and the save step skips them.
            foreach (DataGridViewRow eachRow in this.dataGridViewHeaderIfc.Rows)
            {
                DataGridViewCell firstColumnCell = eachRow.Cells[0];
                if (firstColumnCell != null && firstColumnCell.Value != null)
                {
                    string p_Name = firstColumnCell.Value.ToString();
                    if (p_Name.Equals(Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportOptions.lblLvxHeaderIfcApplication)
                        || p_Name.Equals(Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportOptions.lblLvxHeaderIfcSourceFileName)
                        || p_Name.Equals(Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportOptions.lblLvxHeaderIfcVersion))
                    {
                        eachRow.ReadOnly = true;
                        if (eachRow.Cells[1] != null)
                        {
                            eachRow.Cells[1].Style.ForeColor = SystemColors.GrayText;
                        }
                    }
                }
            }
            #endregion
        }

        private void InitializeObject()
        {
            // Clears the placeholder items that InitializeComponent loaded from resources before
            // the real types are listed.
            this.lstObjects.Items.Clear();
            // The stored option lists the names of excluded object types joined by '|'; an empty
            // or null option means nothing is excluded.
            string sIFC_ExportObjectOption = OpAecIfcRegistry.GetInstance().IFC_ExportObjectOption;
            string[] checkedItems = null;
            if (!string.IsNullOrEmpty(sIFC_ExportObjectOption))
            {
                checkedItems = sIFC_ExportObjectOption.Split('|');
            }
            foreach (OpObjectFactoryBase eachObjectFactory in OpObjectFactoryManager.GetInstance().ObjectFactories)
            {
                foreach (OpObjectType eachObjectType in eachObjectFactory.ObjectTypes)
                {
                    // Opening types are never listed, so they never appear in the saved exclusion
                    // string either.
                    if (eachObjectType.RxClass != Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Autodesk.Aec.Arch.DatabaseServices.Opening)))
                    {
                        // The type Name serves as both the image key and the item key, and
                        // SaveTabObjectIfcSettings reads that key back through ListViewItem.Name.
                        this.imageList1.Images.Add(eachObjectType.Name, eachObjectType.Icon);
                        ListViewItem item = this.lstObjects.Items.Add(eachObjectType.Name, eachObjectType.DisplayName, eachObjectType.Name);
                        // Items start checked, meaning exported, and are unchecked only when their
                        // Name matches an entry of the stored list exactly, case included.
                        item.Checked = true;
                        if (checkedItems != null)
                        {
                            foreach (string str in checkedItems)
                            {
                                if (eachObjectType.Name.Equals(str))
                                {
                                    item.Checked = false;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // A list in details view shows its items in its columns only: one, as wide as the list.
            this.lstObjects.Columns.Add(string.Empty, -2);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.SaveTabHeaderIfcChanges();
            this.SaveTabObjectIfcSettings();
            this.SaveTabViewIfcSettings();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            acedHelp(null, "AEC_IFC_IDH_EXPORT", 0);
        }

        private void SaveTabHeaderIfcChanges()
        {
            // Index 1 and index 2 both save the coordination-model schema; index 0 and any other
            // value, including -1 when nothing is selected, save enumOdBim2x3Ifc2x3.
            int iSchemaSelected = this.cmbIfcSchema.SelectedIndex;
            switch (iSchemaSelected)
            {
                case 0:
                    OpAecIfcRegistry.GetInstance().IFC_Schema = Autodesk.Aec.Ifc.FrameWork.enumOdIfcSchema.enumOdBim2x3Ifc2x3;
                    break;
                case 1:
                case 2:
                    OpAecIfcRegistry.GetInstance().IFC_Schema = Autodesk.Aec.Ifc.FrameWork.enumOdIfcSchema.enumOdC3dCoordMod;
                    break;
                default:
                    OpAecIfcRegistry.GetInstance().IFC_Schema = Autodesk.Aec.Ifc.FrameWork.enumOdIfcSchema.enumOdBim2x3Ifc2x3;
                    break;
            }
            foreach (DataGridViewRow eachRow in this.dataGridViewHeaderIfc.Rows)
            {
                DataGridViewCell firstColumnCell = eachRow.Cells[0];
                if (firstColumnCell != null && firstColumnCell.Value != null)
                {
                    // Rows are only added together with a dictionary entry and the user cannot add
                    // rows, so this label finds the starting value recorded when the grid was
                    // filled.
                    string p_Name = firstColumnCell.Value.ToString();
                    DataGridViewCell secondColumnCell = eachRow.Cells[1];
                    // A cleared value cell yields an empty string, which counts as an edit if the
                    // starting value was not empty.
                    string new_Value =  String.Empty;
                    if (secondColumnCell != null && secondColumnCell.Value != null)
                    {
                        // Read-only value cells are skipped here; the name checks below also
                        // exclude the same three rows when their value cell is empty.
                        if (secondColumnCell.ReadOnly)
                            continue;
                        new_Value = secondColumnCell.Value.ToString();
                    }
                    // A row is written only if its text differs from the starting value, so
                    // untouched fields keep whatever the registry holds. For example, an author
                    // first name that starts empty and is typed in writes IFC_AuthorFirstName,
                    // while leaving it unchanged writes nothing.
                    if (!this.m_HeaderIfcDataGridData[p_Name].ToString().Equals(new_Value)
                        && !p_Name.Equals(Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportOptions.lblLvxHeaderIfcApplication)
                        && !p_Name.Equals(Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportOptions.lblLvxHeaderIfcVersion)
                        && !p_Name.Equals(Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportOptions.lblLvxHeaderIfcSourceFileName))
                    {
                        if (p_Name.Equals(Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportOptions.lblLvxHeaderIfcAuthorFirstName))
                        {
                            OpAecIfcRegistry.GetInstance().IFC_AuthorFirstName = new_Value;
                        }
                        else if (p_Name.Equals(Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportOptions.lblLvxHeaderIfcAuthorization))
                        {
                            OpAecIfcRegistry.GetInstance().IFC_Authorization = new_Value;
                        }
                        else if (p_Name.Equals(Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportOptions.lblLvxHeaderIfcAuthorLastName))
                        {
                            OpAecIfcRegistry.GetInstance().IFC_AuthorLastName = new_Value;
                        }
                        else if (p_Name.Equals(Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportOptions.lblLvxHeaderIfcFileDescription))
                        {
                            OpAecIfcRegistry.GetInstance().IFC_FileDescription = new_Value;
                        }
                        else if (p_Name.Equals(Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportOptions.lblLvxHeaderIfcOrganization))
                        {
                            OpAecIfcRegistry.GetInstance().IFC_Organization = new_Value;
                        }
                        else if (p_Name.Equals(Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportOptions.lblLvxHeaderIfcLocation))
                        {
                            OpAecIfcRegistry.GetInstance().IFC_Location = new_Value;
                        }
                    }
                }
            }
        }

        private void SaveTabObjectIfcSettings()
        {
            string result = string.Empty;
            // Writes the Name of every unchecked item and a '|' between every pair of items,
            // checked or not. With items A, B and C in list order and only B unchecked, the result
            // is "|B|"; reading it back splits into "", "B" and "", and the empty pieces only
            // match a type whose Name is empty. With three items all checked, the result is "||".
            for (int i = 0; i < this.lstObjects.Items.Count; i++)
            {
                if (!this.lstObjects.Items[i].Checked)
                {
                    result += this.lstObjects.Items[i].Name;
                }
                if (i < this.lstObjects.Items.Count - 1)
                {
                    result += "|";
                }
            }
            OpAecIfcRegistry.GetInstance().IFC_ExportObjectOption = result;
        }

        private void SaveTabViewIfcSettings()
        {
            // Write Settings to registry
            if (!this.CheckBoxSpaceBoundary.Checked)
            {
                // Space boundaries are saved as 0 when the box is unchecked, otherwise as 1 or 2
                // by radio button, the same encoding InitializeView reads back.
                OpAecIfcRegistry.GetInstance().IFC_SpaceBoundaryOption = 0;
            }
            else
            {
                if (radioButtonLevel1.Checked)
                {
                    OpAecIfcRegistry.GetInstance().IFC_SpaceBoundaryOption = 1;
                }
                else
                {
                    OpAecIfcRegistry.GetInstance().IFC_SpaceBoundaryOption = 2;
                }
            }
            // Quantities are saved as 0 or 1, matching InitializeView, where only 1 checks the
            // box.
            if (!this.checkBoxQuantity.Checked)
            {
                OpAecIfcRegistry.GetInstance().IFC_QuantityOption = 0;
            }
            else
            {
                OpAecIfcRegistry.GetInstance().IFC_QuantityOption = 1;
            }
        }

        /// <summary>
        /// Checks every item, marking all types for export; InitializeComponent attaches this
        /// handler to btnSelectAll's Click.
        /// </summary>
        private void btnClearAll_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem i in lstObjects.Items)
            {
                i.Checked = true;
            }
        }

        /// <summary>
        /// Unchecks every item, so on OK every listed type name is saved as excluded;
        /// InitializeComponent attaches this handler to btnClearAll's Click.
        /// </summary>
        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem i in lstObjects.Items)
            {
                i.Checked = false;
            }
        }

        private void AecIfcDialogExportOptions_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Disposes the designer container, which owns imageList1, then lets the base release the
        /// form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// After the base scaling, passes the same factor to ContainerExtensions.OnScaleControl so
        /// that its extra scaling runs alongside.
        /// </summary>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
            Autodesk.Windows.Forms.ContainerExtensions.OnScaleControl(this, factor);
        }

        /// <summary>
        /// Builds and lays out the controls, with ApplyResources supplying text, positions and the
        /// three combo items from this type's resources. The nineteen list items loaded here are
        /// replaced by InitializeObject. btnOK is the AcceptButton and btnCancel the CancelButton,
        /// so Enter and Escape click them, and the grid disallows adding or deleting rows by the
        /// user.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AecIfcDialogExportOptions));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.TabCtrlExport = new System.Windows.Forms.TabControl();
            this.TabPgHeader = new System.Windows.Forms.TabPage();
            this.cmbIfcSchema = new System.Windows.Forms.ComboBox();
            this.SelectSchema_Label = new System.Windows.Forms.Label();
            this.dataGridViewHeaderIfc = new System.Windows.Forms.DataGridView();
            this.dataGridViewHeaderIfcColumnProperty = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewHeaderIfcColumnValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.lblHeaderInformation = new System.Windows.Forms.Label();
            this.TabPgObject = new System.Windows.Forms.TabPage();
            this.lstObjects = new System.Windows.Forms.ListView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.btnSelectAll = new System.Windows.Forms.Button();
            this.btnClearAll = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.TabPgView = new System.Windows.Forms.TabPage();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.radioButtonLevel2 = new System.Windows.Forms.RadioButton();
            this.radioButtonLevel1 = new System.Windows.Forms.RadioButton();
            this.checkBoxQuantity = new System.Windows.Forms.CheckBox();
            this.CheckBoxSpaceBoundary = new System.Windows.Forms.CheckBox();
            this.TabCtrlExport.SuspendLayout();
            this.TabPgHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewHeaderIfc)).BeginInit();
            this.TabPgObject.SuspendLayout();
            this.TabPgView.SuspendLayout();
            this.SuspendLayout();
            //
            // btnOK
            //
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            //
            // btnCancel
            //
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            //
            // btnHelp
            //
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            //
            // TabCtrlExport
            //
            resources.ApplyResources(this.TabCtrlExport, "TabCtrlExport");
            this.TabCtrlExport.Controls.Add(this.TabPgHeader);
            this.TabCtrlExport.Controls.Add(this.TabPgObject);
            this.TabCtrlExport.Controls.Add(this.TabPgView);
            this.TabCtrlExport.Name = "TabCtrlExport";
            this.TabCtrlExport.SelectedIndex = 0;
            //
            // TabPgHeader
            //
            this.TabPgHeader.Controls.Add(this.cmbIfcSchema);
            this.TabPgHeader.Controls.Add(this.SelectSchema_Label);
            this.TabPgHeader.Controls.Add(this.dataGridViewHeaderIfc);
            this.TabPgHeader.Controls.Add(this.lblHeaderInformation);
            resources.ApplyResources(this.TabPgHeader, "TabPgHeader");
            this.TabPgHeader.Name = "TabPgHeader";
            this.TabPgHeader.UseVisualStyleBackColor = true;
            //
            // cmbIfcSchema
            //
            this.cmbIfcSchema.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbIfcSchema.FormattingEnabled = true;
            this.cmbIfcSchema.Items.AddRange(new object[] {
                resources.GetString("cmbIfcSchema.Items"),
                resources.GetString("cmbIfcSchema.Items1"),
                resources.GetString("cmbIfcSchema.Items2")});
            resources.ApplyResources(this.cmbIfcSchema, "cmbIfcSchema");
            this.cmbIfcSchema.Name = "cmbIfcSchema";
            //
            // SelectSchema_Label
            //
            resources.ApplyResources(this.SelectSchema_Label, "SelectSchema_Label");
            this.SelectSchema_Label.Name = "SelectSchema_Label";
            //
            // dataGridViewHeaderIfc
            //
            this.dataGridViewHeaderIfc.AllowUserToAddRows = false;
            this.dataGridViewHeaderIfc.AllowUserToDeleteRows = false;
            resources.ApplyResources(this.dataGridViewHeaderIfc, "dataGridViewHeaderIfc");
            Autodesk.Windows.Forms.DataGridViewExtensions.EnableAutoScaleColumnWidth(this.dataGridViewHeaderIfc, this);
            this.dataGridViewHeaderIfc.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridViewHeaderIfc.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dataGridViewHeaderIfc.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewHeaderIfc.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
                this.dataGridViewHeaderIfcColumnProperty,
                this.dataGridViewHeaderIfcColumnValue});
            this.dataGridViewHeaderIfc.GridColor = System.Drawing.SystemColors.Control;
            this.dataGridViewHeaderIfc.Name = "dataGridViewHeaderIfc";
            this.dataGridViewHeaderIfc.RowHeadersVisible = false;
            //
            // dataGridViewHeaderIfcColumnProperty
            //
            resources.ApplyResources(this.dataGridViewHeaderIfcColumnProperty, "dataGridViewHeaderIfcColumnProperty");
            this.dataGridViewHeaderIfcColumnProperty.Name = "dataGridViewHeaderIfcColumnProperty";
            this.dataGridViewHeaderIfcColumnProperty.ReadOnly = true;
            //
            // dataGridViewHeaderIfcColumnValue
            //
            resources.ApplyResources(this.dataGridViewHeaderIfcColumnValue, "dataGridViewHeaderIfcColumnValue");
            this.dataGridViewHeaderIfcColumnValue.Name = "dataGridViewHeaderIfcColumnValue";
            //
            // lblHeaderInformation
            //
            resources.ApplyResources(this.lblHeaderInformation, "lblHeaderInformation");
            this.lblHeaderInformation.Name = "lblHeaderInformation";
            //
            // TabPgObject
            //
            this.TabPgObject.Controls.Add(this.lstObjects);
            this.TabPgObject.Controls.Add(this.btnSelectAll);
            this.TabPgObject.Controls.Add(this.btnClearAll);
            this.TabPgObject.Controls.Add(this.label1);
            resources.ApplyResources(this.TabPgObject, "TabPgObject");
            this.TabPgObject.Name = "TabPgObject";
            this.TabPgObject.UseVisualStyleBackColor = true;
            //
            // lstObjects
            //
            resources.ApplyResources(this.lstObjects, "lstObjects");
            this.lstObjects.CheckBoxes = true;
            this.lstObjects.GridLines = true;
            this.lstObjects.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
                ((System.Windows.Forms.ListViewItem)(resources.GetObject("lstObjects.Items"))),
                ((System.Windows.Forms.ListViewItem)(resources.GetObject("lstObjects.Items1"))),
                ((System.Windows.Forms.ListViewItem)(resources.GetObject("lstObjects.Items2"))),
                ((System.Windows.Forms.ListViewItem)(resources.GetObject("lstObjects.Items3"))),
                ((System.Windows.Forms.ListViewItem)(resources.GetObject("lstObjects.Items4"))),
                ((System.Windows.Forms.ListViewItem)(resources.GetObject("lstObjects.Items5"))),
                ((System.Windows.Forms.ListViewItem)(resources.GetObject("lstObjects.Items6"))),
                ((System.Windows.Forms.ListViewItem)(resources.GetObject("lstObjects.Items7"))),
                ((System.Windows.Forms.ListViewItem)(resources.GetObject("lstObjects.Items8"))),
                ((System.Windows.Forms.ListViewItem)(resources.GetObject("lstObjects.Items9"))),
                ((System.Windows.Forms.ListViewItem)(resources.GetObject("lstObjects.Items10"))),
                ((System.Windows.Forms.ListViewItem)(resources.GetObject("lstObjects.Items11"))),
                ((System.Windows.Forms.ListViewItem)(resources.GetObject("lstObjects.Items12"))),
                ((System.Windows.Forms.ListViewItem)(resources.GetObject("lstObjects.Items13"))),
                ((System.Windows.Forms.ListViewItem)(resources.GetObject("lstObjects.Items14"))),
                ((System.Windows.Forms.ListViewItem)(resources.GetObject("lstObjects.Items15"))),
                ((System.Windows.Forms.ListViewItem)(resources.GetObject("lstObjects.Items16"))),
                ((System.Windows.Forms.ListViewItem)(resources.GetObject("lstObjects.Items17"))),
                ((System.Windows.Forms.ListViewItem)(resources.GetObject("lstObjects.Items18")))});
            this.lstObjects.Name = "lstObjects";
            this.lstObjects.ShowGroups = false;
            Autodesk.Windows.Forms.ImageListExtensions.EnableAutoScale(this.imageList1, this);
            this.lstObjects.SmallImageList = this.imageList1;
            this.lstObjects.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lstObjects.UseCompatibleStateImageBehavior = false;
            this.lstObjects.View = System.Windows.Forms.View.Details;
            //
            // imageList1
            //
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.imageList1, "imageList1");
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            //
            // btnSelectAll
            //
            resources.ApplyResources(this.btnSelectAll, "btnSelectAll");
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.UseVisualStyleBackColor = true;
            this.btnSelectAll.Click += new System.EventHandler(this.btnClearAll_Click);
            //
            // btnClearAll
            //
            resources.ApplyResources(this.btnClearAll, "btnClearAll");
            this.btnClearAll.Name = "btnClearAll";
            this.btnClearAll.UseVisualStyleBackColor = true;
            this.btnClearAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            //
            // label1
            //
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            //
            // TabPgView
            //
            this.TabPgView.Controls.Add(this.label5);
            this.TabPgView.Controls.Add(this.label4);
            this.TabPgView.Controls.Add(this.label3);
            this.TabPgView.Controls.Add(this.radioButtonLevel2);
            this.TabPgView.Controls.Add(this.radioButtonLevel1);
            this.TabPgView.Controls.Add(this.checkBoxQuantity);
            this.TabPgView.Controls.Add(this.CheckBoxSpaceBoundary);
            resources.ApplyResources(this.TabPgView, "TabPgView");
            this.TabPgView.Name = "TabPgView";
            this.TabPgView.UseVisualStyleBackColor = true;
            //
            // label5
            //
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            //
            // label4
            //
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            //
            // label3
            //
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            //
            // radioButtonLevel2
            //
            resources.ApplyResources(this.radioButtonLevel2, "radioButtonLevel2");
            this.radioButtonLevel2.Name = "radioButtonLevel2";
            this.radioButtonLevel2.UseVisualStyleBackColor = true;
            //
            // radioButtonLevel1
            //
            resources.ApplyResources(this.radioButtonLevel1, "radioButtonLevel1");
            this.radioButtonLevel1.Checked = true;
            this.radioButtonLevel1.Name = "radioButtonLevel1";
            this.radioButtonLevel1.TabStop = true;
            this.radioButtonLevel1.UseVisualStyleBackColor = true;
            //
            // checkBoxQuantity
            //
            resources.ApplyResources(this.checkBoxQuantity, "checkBoxQuantity");
            this.checkBoxQuantity.Name = "checkBoxQuantity";
            this.checkBoxQuantity.UseVisualStyleBackColor = true;
            //
            // CheckBoxSpaceBoundary
            //
            resources.ApplyResources(this.CheckBoxSpaceBoundary, "CheckBoxSpaceBoundary");
            this.CheckBoxSpaceBoundary.Name = "CheckBoxSpaceBoundary";
            this.CheckBoxSpaceBoundary.UseVisualStyleBackColor = true;
            //
            // AecIfcDialogExportOptions
            //
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.TabCtrlExport);
            this.Name = "AecIfcDialogExportOptions";
            this.Load += new System.EventHandler(this.AecIfcDialogExportOptions_Load);
            this.TabCtrlExport.ResumeLayout(false);
            this.TabPgHeader.ResumeLayout(false);
            this.TabPgHeader.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewHeaderIfc)).EndInit();
            this.TabPgObject.ResumeLayout(false);
            this.TabPgObject.PerformLayout();
            this.TabPgView.ResumeLayout(false);
            this.TabPgView.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
