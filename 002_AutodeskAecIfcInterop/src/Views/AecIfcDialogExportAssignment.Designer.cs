namespace Autodesk.Aec.Ifc.Interop.Views
{
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Drawing;

    partial class AecIfcDialogExportAssignment
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private IContainer components = null;

        private ErrorProvider propErrorProvider;

        #region 控件变量

        private Button btOk;
        private Button btCancel;
        private Button btHelp;
        private ContextMenuStrip contextMenuStrip1;
        private ContextMenuStrip contextMenuStrip2;
        private ToolStripMenuItem renameToolStripMenuItem;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private TreeView tvResource;
        private TabControl tbCtrlResAssgn;
        private TabPage tpResource;
        private TabPage tpAssignment;
        private TreeView tvAssignment;
        private TabPage tpIfcBuilding;
        private Button btApply;
        private TextBox textBox1;
        private TextBox textBox2;
        private ToolStripMenuItem toolStripMenuItemNewResource;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem copyToolStripMenuItem;
        private TreeView tvIfcBuilding;
        private Autodesk.Aec.Ifc.Interop.Controls.PropertyGridExt pgResource;
        private PropertyGrid pgAssign;
        private PropertyGrid pgIfcBuilding;

        #endregion

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AecIfcDialogExportAssignment));
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemNewResource = new System.Windows.Forms.ToolStripMenuItem();
            this.btOk = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.btHelp = new System.Windows.Forms.Button();
            this.contextMenuStrip2 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.renameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tvResource = new System.Windows.Forms.TreeView();
            this.tbCtrlResAssgn = new System.Windows.Forms.TabControl();
            this.tpResource = new System.Windows.Forms.TabPage();
            this.pgResource = new Autodesk.Aec.Ifc.Interop.Controls.PropertyGridExt();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.tpAssignment = new System.Windows.Forms.TabPage();
            this.pgAssign = new System.Windows.Forms.PropertyGrid();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.tvAssignment = new System.Windows.Forms.TreeView();
            this.tpIfcBuilding = new System.Windows.Forms.TabPage();
            this.pgIfcBuilding = new System.Windows.Forms.PropertyGrid();
            this.tvIfcBuilding = new System.Windows.Forms.TreeView();
            this.btApply = new System.Windows.Forms.Button();
            this.contextMenuStrip1.SuspendLayout();
            this.contextMenuStrip2.SuspendLayout();
            this.tbCtrlResAssgn.SuspendLayout();
            this.tpResource.SuspendLayout();
            this.tpAssignment.SuspendLayout();
            this.tpIfcBuilding.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemNewResource});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(99, 26);
            // 
            // toolStripMenuItemNewResource
            // 
            resources.ApplyResources(this.toolStripMenuItemNewResource, "toolStripMenuItemNewResource");
            this.toolStripMenuItemNewResource.Name = "toolStripMenuItemNewResource";
            this.toolStripMenuItemNewResource.Size = new System.Drawing.Size(98, 22);
            this.toolStripMenuItemNewResource.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
            // 
            // btOk
            // 
            resources.ApplyResources(this.btOk, "btOk");
            this.btOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOk.Location = new System.Drawing.Point(332, 406);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(75, 23);
            this.btOk.TabIndex = 1;
            this.btOk.UseVisualStyleBackColor = true;
            this.btOk.Click += new System.EventHandler(this.btOk_Click);
            // 
            // btCancel
            // 
            resources.ApplyResources(this.btCancel, "btCancel");
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.Location = new System.Drawing.Point(413, 406);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 2;
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.CausesValidation = false;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btHelp
            // 
            resources.ApplyResources(this.btHelp, "btHelp");
            this.btHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btHelp.Location = new System.Drawing.Point(575, 406);
            this.btHelp.Name = "btHelp";
            this.btHelp.Size = new System.Drawing.Size(75, 23);
            this.btHelp.TabIndex = 3;
            this.btHelp.UseVisualStyleBackColor = true;
            this.btHelp.Click += new System.EventHandler(this.btHelp_Click);
            // 
            // contextMenuStrip2
            // 
            this.contextMenuStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyToolStripMenuItem,
            this.renameToolStripMenuItem,
            this.toolStripSeparator1,
            this.deleteToolStripMenuItem});
            this.contextMenuStrip2.Name = "contextMenuStrip2";
            this.contextMenuStrip2.Size = new System.Drawing.Size(118, 76);
            this.contextMenuStrip2.Opened += new System.EventHandler(this.contextMenuStrip2_Opened);
            // 
            // copyToolStripMenuItem
            // 
            resources.ApplyResources(this.copyToolStripMenuItem, "copyToolStripMenuItem");
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.Size = new System.Drawing.Size(117, 22);
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // renameToolStripMenuItem
            // 
            resources.ApplyResources(this.renameToolStripMenuItem, "renameToolStripMenuItem");
            this.renameToolStripMenuItem.Name = "renameToolStripMenuItem";
            this.renameToolStripMenuItem.Size = new System.Drawing.Size(117, 22);
            this.renameToolStripMenuItem.Click += new System.EventHandler(this.renameToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(114, 6);
            // 
            // deleteToolStripMenuItem
            // 
            resources.ApplyResources(this.deleteToolStripMenuItem, "deleteToolStripMenuItem");
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(117, 22);
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // tvResource
            // 
            this.tvResource.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.tvResource.HideSelection = false;
            this.tvResource.LabelEdit = true;
            this.tvResource.Location = new System.Drawing.Point(6, 6);
            this.tvResource.Name = "tvResource";
            this.tvResource.Size = new System.Drawing.Size(289, 341);
            this.tvResource.TabIndex = 0;
            this.tvResource.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvResource_BeforeLabelEdit);
            this.tvResource.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvResource_AfterLabelEdit);
            this.tvResource.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvResource_AfterSelect);
            this.tvResource.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvResource_NodeMouseClick);
            // 
            // tbCtrlResAssgn
            // 
            this.tbCtrlResAssgn.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tbCtrlResAssgn.Controls.Add(this.tpResource);
            this.tbCtrlResAssgn.Controls.Add(this.tpAssignment);
            this.tbCtrlResAssgn.Controls.Add(this.tpIfcBuilding);
            this.tbCtrlResAssgn.Location = new System.Drawing.Point(12, 12);
            this.tbCtrlResAssgn.Name = "tbCtrlResAssgn";
            this.tbCtrlResAssgn.SelectedIndex = 0;
            this.tbCtrlResAssgn.Size = new System.Drawing.Size(642, 379);
            this.tbCtrlResAssgn.TabIndex = 5;
            // 
            // tpResource
            // 
            resources.ApplyResources(this.tpResource, "tpResource");
            this.tpResource.Controls.Add(this.textBox1);
            this.tpResource.Controls.Add(this.pgResource);
            this.tpResource.Controls.Add(this.tvResource);
            this.tpResource.Location = new System.Drawing.Point(4, 22);
            this.tpResource.Name = "tpResource";
            this.tpResource.Padding = new System.Windows.Forms.Padding(3);
            this.tpResource.Size = new System.Drawing.Size(634, 353);
            this.tpResource.TabIndex = 0;
            this.tpResource.UseVisualStyleBackColor = true;
            // 
            // pgResource
            // 
            this.pgResource.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pgResource.HelpVisible = false;
            this.pgResource.Location = new System.Drawing.Point(316, 6);
            this.pgResource.Name = "pgResource";
            this.pgResource.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            this.pgResource.Size = new System.Drawing.Size(312, 341);
            this.pgResource.TabIndex = 5;
            this.pgResource.ToolbarVisible = false;
            this.pgResource.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.pgProperties_PropertyValueChanged);
            this.pgResource.SelectedGridItemChanged += new System.Windows.Forms.SelectedGridItemChangedEventHandler(this.pgProperties_SelectedGridItemChanged);
            this.pgResource.Validating += new System.ComponentModel.CancelEventHandler(this.pgResource_Validating);
            this.pgResource.Validated += new System.EventHandler(this.pgResource_Validated);
            // 
            // textBox1
            // 
            this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox1.BackColor = System.Drawing.SystemColors.Window;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Location = new System.Drawing.Point(317, 7);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(310, 50);
            this.textBox1.TabIndex = 0;
            this.textBox1.Text = "";
            this.textBox1.Visible = false;
            // 
            // tpAssignment
            // 
            resources.ApplyResources(this.tpAssignment, "tpAssignment");
            this.tpAssignment.Controls.Add(this.textBox2);
            this.tpAssignment.Controls.Add(this.pgAssign);
            this.tpAssignment.Controls.Add(this.tvAssignment);
            this.tpAssignment.Location = new System.Drawing.Point(4, 22);
            this.tpAssignment.Name = "tpAssignment";
            this.tpAssignment.Padding = new System.Windows.Forms.Padding(3);
            this.tpAssignment.Size = new System.Drawing.Size(634, 353);
            this.tpAssignment.TabIndex = 1;
            this.tpAssignment.UseVisualStyleBackColor = true;
            // 
            // pgAssign
            // 
            this.pgAssign.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pgAssign.HelpVisible = false;
            this.pgAssign.Location = new System.Drawing.Point(316, 6);
            this.pgAssign.Name = "pgAssign";
            this.pgAssign.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            this.pgAssign.Size = new System.Drawing.Size(312, 341);
            this.pgAssign.TabIndex = 5;
            this.pgAssign.ToolbarVisible = false;
            this.pgAssign.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.pgProperties_PropertyValueChanged);
            this.pgAssign.SelectedGridItemChanged += new System.Windows.Forms.SelectedGridItemChangedEventHandler(this.pgProperties_SelectedGridItemChanged);
            // 
            // textBox2
            // 
            this.textBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox2.BackColor = System.Drawing.SystemColors.Window;
            this.textBox2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox2.Location = new System.Drawing.Point(317, 7);
            this.textBox2.Multiline = true;
            this.textBox2.Name = "textBox2";
            this.textBox2.ReadOnly = true;
            this.textBox2.Size = new System.Drawing.Size(310, 50);
            this.textBox2.TabIndex = 0;
            this.textBox2.Text = "";
            this.textBox2.Visible = false;
            // 
            // tvAssignment
            // 
            this.tvAssignment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.tvAssignment.HideSelection = false;
            this.tvAssignment.LabelEdit = true;
            this.tvAssignment.Location = new System.Drawing.Point(6, 6);
            this.tvAssignment.Name = "tvAssignment";
            this.tvAssignment.Size = new System.Drawing.Size(289, 341);
            this.tvAssignment.TabIndex = 0;
            this.tvAssignment.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvAssignment_BeforeLabelEdit);
            this.tvAssignment.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvAssignment_AfterLabelEdit);
            this.tvAssignment.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvAssignment_AfterSelect);
            this.tvAssignment.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvAssignment_NodeMouseClick);
            // 
            // tpIfcBuilding
            // 
            resources.ApplyResources(this.tpIfcBuilding, "tpIfcBuilding");
            this.tpIfcBuilding.Controls.Add(this.pgIfcBuilding);
            this.tpIfcBuilding.Controls.Add(this.tvIfcBuilding);
            this.tpIfcBuilding.Location = new System.Drawing.Point(4, 22);
            this.tpIfcBuilding.Name = "tpIfcBuilding";
            this.tpIfcBuilding.Padding = new System.Windows.Forms.Padding(3);
            this.tpIfcBuilding.Size = new System.Drawing.Size(634, 353);
            this.tpIfcBuilding.TabIndex = 2;
            this.tpIfcBuilding.UseVisualStyleBackColor = true;
            // 
            // pgIfcBuilding
            // 
            this.pgIfcBuilding.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pgIfcBuilding.HelpVisible = false;
            this.pgIfcBuilding.Location = new System.Drawing.Point(316, 6);
            this.pgIfcBuilding.Name = "pgIfcBuilding";
            this.pgIfcBuilding.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            this.pgIfcBuilding.Size = new System.Drawing.Size(312, 341);
            this.pgIfcBuilding.TabIndex = 5;
            this.pgIfcBuilding.ToolbarVisible = false;
            // 
            // tvIfcBuilding
            // 
            this.tvIfcBuilding.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.tvIfcBuilding.Location = new System.Drawing.Point(6, 6);
            this.tvIfcBuilding.Name = "tvIfcBuilding";
            this.tvIfcBuilding.Size = new System.Drawing.Size(289, 341);
            this.tvIfcBuilding.TabIndex = 0;
            this.tvIfcBuilding.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvIfcBuilding_AfterSelect);
            this.tvIfcBuilding.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvIfcBuilding_NodeMouseClick);
            // 
            // btApply
            // 
            resources.ApplyResources(this.btApply, "btApply");
            this.btApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btApply.Location = new System.Drawing.Point(494, 406);
            this.btApply.Name = "btApply";
            this.btApply.Size = new System.Drawing.Size(75, 23);
            this.btApply.TabIndex = 6;
            this.btApply.UseVisualStyleBackColor = true;
            this.btApply.Click += new System.EventHandler(this.btApply_Click);
            // 
            // AecIfcDialogExportAssignment
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(666, 441);
            this.MinimumSize = new System.Drawing.Size(550, 300);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Controls.Add(this.btApply);
            this.Controls.Add(this.tbCtrlResAssgn);
            this.Controls.Add(this.btHelp);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.btCancel);
            this.Name = "AecIfcDialogExportAssignment";
            this.Load += new System.EventHandler(this.AecIfcDialogExportAssignment_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AecIfcDialogExportAssignment_FormClosed);
            this.contextMenuStrip1.ResumeLayout(false);
            this.contextMenuStrip2.ResumeLayout(false);
            this.tbCtrlResAssgn.ResumeLayout(false);
            this.tpResource.ResumeLayout(false);
            this.tpAssignment.ResumeLayout(false);
            this.tpIfcBuilding.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
