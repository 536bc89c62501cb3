/*
 * Shows a modal dialog that exports a drawing and its external references to an IFC file, with
 * project name, number and target file entered by the user. On construction, a tree-list is built
 * from OpDwgRepository: one row per drawing, each with a level combo box and a description text
 * box that are hidden until clicked. Two dictionaries map each embedded control to its sub-item
 * and each sub-item to its row, so edit events can find the row they belong to. m_editedControl is
 * set when a control is entered or a combo selection changes, and Control_Leave consumes it to
 * spread the edit to all selected rows. On OK, the file name is completed and checked, then the
 * tree's containment is written back to the repository and ButtonOkPressed is raised once.
 */
namespace Autodesk.Aec.Ifc.Interop.Views {
	using System;
	using System.IO;
	using System.Drawing;
	using System.Windows.Forms;
	using Autodesk.AutoCAD.DatabaseServices;
	using Autodesk.Aec.Ifc.Common;
	using Autodesk.Aec.Ifc.Interop.res;
	using System.Collections.Generic;
	using Autodesk.Aec.Ifc.Interop.Controls;

	/// <summary>
	/// Dialog to export DWG to IFC
	/// </summary>
	public class AecIfcDialogExport : AecIfcDialogBase {
		// Invalid characters for level name
		private static readonly char[] INVALID_CHARS = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

		/// <summary>
		/// Backing field for ResourceManager; stays null until the property is first read.
		/// </summary>
		private static System.Resources.ResourceManager resourceMan = null;
		
		// Fields
		private OpDwgRepository m_DwgRep;
		/// <summary>
		/// Set back to true by every text change, including programmatic ones, so code that sets
		/// the text box and wants false must clear it afterwards.
		/// </summary>
		private bool m_bIsIfcNameType = true; // true when typing the value and false when name obtained from save dialog
		/// <summary>
		/// Level names offered in every combo box. IncrementString is advanced to make numbered
		/// levels.
		/// </summary>
		private ContainerCollection m_ContainList;
		/// <summary>
		/// Also makes ValidToExport keep the OK button disabled and makes txtIfcFileName_Leave do
		/// nothing.
		/// </summary>
		private bool m_bExecuted = false; // once the dialog has executed don't allow to press OK again
		/// <summary>
		/// The control being edited and the rows selected when editing began. It is cleared in
		/// Control_Leave's finally block and replaced on each Enter or combo selection change.
		/// </summary>
		private EditedControl m_editedControl;
		/// <summary>
		/// Embedded control to its sub-item. UpdateRelDictionary uses Add, so a control registered
		/// twice throws.
		/// </summary>
		private Dictionary<Control, ListViewExtSubItem> m_dicRelControlLVSubItem = new Dictionary<Control, ListViewExtSubItem>();
		/// <summary>
		/// Sub-item to the tree row that owns it; read by GetOwningNode to find which row an edited
		/// combo belongs to.
		/// </summary>
		private Dictionary<ListViewExtSubItem, TreeListViewNode> m_dicRelLVSubItemTLVNode = new Dictionary<ListViewExtSubItem, TreeListViewNode>();

		/// <summary>
		/// Raised from btnOK_Click after the repository has been updated, with an
		/// AecIfcDialogExportDataEnteredEvent carrying file name, project name, project number and
		/// repository.
		/// </summary>
		public event EventHandler ButtonOkPressed;

		/// <summary>
		/// Created lazily from this type's resources and cached in resourceMan.
		/// </summary>
		internal static System.Resources.ResourceManager ResourceManager {
			get {
				if (resourceMan == null)
					resourceMan = new System.Resources.ResourceManager(typeof(AecIfcDialogExport));
				return resourceMan;
			}
		}

		// Ctor
		public AecIfcDialogExport(OpDwgRepository dwgRep) {
			// The repository must be stored before InitializeControls, which reads project data
			// and the xref tree from it.
			m_DwgRep = dwgRep;
			m_editedControl = null;
			// Designer controls must exist before InitializeControls fills them and attaches
			// handlers to treeLV_DWG.
			InitializeComponent();
			InitializeControls();
			
			InitLocalization();
						
			// Cancel is the default result, so closing the form any way other than a successful OK
			// reports Cancel.
			DialogResult = DialogResult.Cancel;
			// Sets the initial enabled state of the OK button from the project fields just loaded.
			ValidToExport();
		}

		/// <summary>
		/// Replaces the designer's fixed column header texts with localized resource strings.
		/// </summary>
		protected override void InitLocalization() { 
			base.InitLocalization();
			
			// Init TreeView Headers
			treeLV_DWG.Columns[0].Text = res.AecIfcDialogExport.lblTreeLV_DWGColHeaderDrawingFiles; 
			treeLV_DWG.Columns[1].Text = res.AecIfcDialogExport.lblTreeLV_DWGColHeaderIFCStructure;
			treeLV_DWG.Columns[2].Text = res.AecIfcDialogExport.lblTreeLV_DWGColHeaderDescription;
		}

		/// <summary>
		/// Fills the file name box with an .ifc path beside the root drawing; the TextChanged
		/// handler then marks it as typed and revalidates.
		/// </summary>
		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			txtIfcFileName.Text = GetIfcFileNameFromCurrentActiveDrawing();
		}

		/// <summary>
		/// Builds the tree from the repository. The root row gets a fixed container label and a
		/// description box but no level combo; child rows are added recursively by
		/// GenerateTreeLV_DWG.
		/// </summary>
		protected void InitializeControls() {
			txtProjName.Text = m_DwgRep.ProjectName;
			txtProjNumber.Text = m_DwgRep.ProjectNumber;
			
			// Probably this will be user option to use full row select or not, but we not want it to be true because of schematic look - need to have first column with checkboxes and second with control
			treeLV_DWG.FullRowSelect = false;
			// Handlers are attached before any nodes are added, so events raised while building
			// the tree reach them.
			treeLV_DWG.SelectedItemChanged += treeLV_DWG_SelectedItemChanged;
			treeLV_DWG.OnNodeChecked += treeLV_DWG_OnNodeChecked;
			treeLV_DWG.Enter += treeLV_DWG_Enter;
			treeLV_DWG.OnSubItemClicked += treeLV_DWG_OnSubItemClicked;

			TreeListViewNode root = new TreeListViewNode();
			// Only the file name without extension is shown; the full xref name is read again
			// where a path is needed.
			string sRootName = m_DwgRep.GetXrefFileName(m_DwgRep.GetRoot());
			root.Id = m_DwgRep.GetRoot();
			root.Text = Path.GetFileNameWithoutExtension(sRootName);
			root.Checked = true;
			root.Icon = GetXrefIcon(XrefStatus.NotAnXref, false);
			treeLV_DWG.Nodes.Add(root);

			// Root container cell: plain text with no embedded control, so the root's container
			// cannot be edited directly.
			ListViewExtSubItem subItemRoot = new ListViewExtSubItem();
			IList<int> listChildIDs = m_DwgRep.GetAllDescendents( m_DwgRep.GetRoot() );
			
			m_ContainList = new ContainerCollection(res.AecIfcDialogExport.Level);

			// The stored check state replaces the true set above before any children exist.
			bool bXrefEnabled = m_DwgRep.IsXrefChecked(m_DwgRep.GetRoot());
			string sXrefAssignment = m_DwgRep.GetXrefAssignment(m_DwgRep.GetRoot());
			string sXrefDescription = m_DwgRep.GetXrefDescription(m_DwgRep.GetRoot());
			
			root.Checked = bXrefEnabled;

			// With exactly one id from GetAllDescendents the root is labelled Building and no
			// child rows are built; any other count makes it a Site with child rows.
			if (listChildIDs.Count == 1) {
				// root is building
				m_ContainList.AddContainer(res.AecIfcDialogExport.Building);
				subItemRoot.Text = res.AecIfcDialogExport.Building;
				root.SubItems.Add(subItemRoot);
				root.SubItems.Add(CreateTreeViewSubItemWithTextBox(sXrefDescription));
				// Registers the root's sub-items so GetOwningNode can find the root from its
				// description box.
				UpdateRelDictionary(root);
				
				return;
			}

			// root is site
			m_ContainList.AddContainer(res.AecIfcDialogExport.Site);
			subItemRoot.Text = res.AecIfcDialogExport.Site;
			root.SubItems.Add(subItemRoot);
			root.SubItems.Add(CreateTreeViewSubItemWithTextBox(sXrefDescription));
			UpdateRelDictionary(root);

			// Level 1 is always drawing 
			m_ContainList.AddContainer(m_ContainList.IncrementString.ToString());
			GenerateTreeLV_DWG(m_DwgRep.GetRoot(), root); 
			root.Sort();
			root.Expand();
			root.Collapse();
			root.Expand();
			this.treeLV_DWG.AdjustScrollbars();
		}

		/// <summary>
		/// On entering the tree with nothing selected, selects and focuses the first row and keeps
		/// its editing controls hidden.
		/// </summary>
		private void treeLV_DWG_Enter(object sender, EventArgs e) {
			if(treeLV_DWG.SelectedNodes.Count == 0 && treeLV_DWG.Nodes.Count > 0) {
				treeLV_DWG.SelectedNodes.Add(treeLV_DWG.Nodes[0]);
				treeLV_DWG.Nodes[0].Selected = true;
				treeLV_DWG.Nodes[0].Focused = true;
				treeLV_DWG.Nodes[0].ShowChildControl = false;
			}
		}

		/// <summary>
		/// Hides the editing controls of rows that lost the selection and mirrors the selection in
		/// the status bar.
		/// </summary>
		private void treeLV_DWG_SelectedItemChanged(object sender, EventArgs e) {
			if (sender is TreeListView == false)
				return;

			if (e is TreeListViewSelectionChangedEventArgs == false)
				return;

			TreeListView tlv = sender as TreeListView;
			TreeListViewSelectionChangedEventArgs tlvEventArgs = e as TreeListViewSelectionChangedEventArgs;
			// Controls of rows no longer selected are hidden so they do not float over other rows.
			if (tlvEventArgs.OriginalSelections.Count > 0) {
				foreach (TreeListViewNode node in tlvEventArgs.OriginalSelections)
					node.ShowChildControl = false;
			}
			TreeListViewSelectedNodeCollection collSelected = tlv.SelectedNodes;
			
			// The status text ends up as the focused selected row's text, or the last selected
			// row's text if none is focused.
			foreach (TreeListViewNode node in collSelected) {
				if (statStrip.Items.Count > 0) {
					statStrip.Items[0].Text = node.Text;
					if (node.Focused)
						break;
				}
			}
			
			if (collSelected.Count == 0)
				statStrip.Items[0].Text = "";
		}		
	
		/// <summary>
		/// Revalidates on every check change and relabels the root: Site when IsCheckBoxesTicked
		/// reports true, Building otherwise.
		/// </summary>
		private void treeLV_DWG_OnNodeChecked(object sender, EventArgs e) {
			ValidToExport();
			
			TreeListView tlv = this.treeLV_DWG;
			if(tlv.Nodes.Count > 0 && tlv.Nodes[0] != null && tlv.Nodes[0].SubItems[0] != null) {
				TreeListViewNode root = tlv.Nodes[0];
				if(!root.Checked)
					return;
				
				// The root is unchecked while IsCheckBoxesTicked is queried and checked again
				// afterwards, so the query runs with the root unchecked; an unchecked root is left
				// untouched by the early return above.
				root.Checked = false;
				if(root.IsCheckBoxesTicked())
					root.SubItems[0].Text = res.AecIfcDialogExport.Site;
				else
					root.SubItems[0].Text = res.AecIfcDialogExport.Building;
				root.Checked = true;
			}
		}

		/// <summary>
		/// Hides the editing controls of every top-level row, then shows the controls of the
		/// clicked row only; a click on no row just hides them.
		/// </summary>
		private void treeLV_DWG_OnSubItemClicked(object sender, MouseEventArgs e) {
			if (e is TreeListViewMouseEventArgs == false)
				return;

			TreeListViewMouseEventArgs me = e as TreeListViewMouseEventArgs;
			
			foreach (TreeListViewNode tlvNode in treeLV_DWG.Nodes) {
				tlvNode.ShowSubItemsControl(false, true);
			}

			if (me.Node == null)
				return;
			
			me.Node.ShowChildControl = true;
		}

		/// <summary>
		/// Commits an edit when an embedded control loses focus. Nothing happens unless the leaving
		/// control is the one recorded in m_editedControl and its text changed.
		/// </summary>
		private void Control_Leave(object sender, EventArgs e) {
			if (!(sender is Control))
				return;
            Control senderControl = sender as Control;

            if (m_editedControl == null)
                return;

            try{
                // A Leave from a control other than the one being edited is ignored, but the
                // finally block still clears m_editedControl.
                if (!m_editedControl.Control.Equals(sender))
                    return;

                if (m_editedControl.OriginalText.Equals(senderControl.Text))
                    return;

                // Combo Level Drop-down 
                if (senderControl is ComboBox)
                {
                    ComboBox cmbLevel = senderControl as ComboBox;

                    // Level combos are parented to treeLV_DWG in GenerateTreeLV_DWG, which is how
                    // this branch tells them apart from other combo boxes.
                    if (senderControl.Parent is TreeListView)
                    {
                        // Verify invalid characters
                        if (cmbLevel.Text.IndexOfAny(INVALID_CHARS) >= 0) {
                            MessageBox.Show(res.AecIfcDialogExport.MSG_WARNING_LEVEL_NAME_CONTAINS_INVALID_CHARS, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            try {
                                // The selection handler is detached while restoring, so the
                                // restore is not treated as a new level choice; finally reattaches
                                // it even on the early return.
                                cmbLevel.SelectedIndexChanged -= new EventHandler(cmbBoxContainer_SelectedIndexChanged);
                                SetComboBoxSelIndex(cmbLevel, m_editedControl.OriginalText, cmbLevel.SelectedIndex);
                                ListViewExtSubItem lvOwner = GetOwningSubItem(cmbLevel);
                                if (lvOwner != null) 
                                    lvOwner.Text = cmbLevel.Text;
                                cmbLevel.Focus();
                                return;
                            }
                            finally {
                                cmbLevel.SelectedIndexChanged += new EventHandler(cmbBoxContainer_SelectedIndexChanged);
                            }
                        }

                        // An empty level name is reverted to the original text without a warning.
                        if (String.IsNullOrEmpty(senderControl.Text)) {
                            try {
                                cmbLevel.SelectedIndexChanged -= new EventHandler(cmbBoxContainer_SelectedIndexChanged);
                                SetComboBoxSelIndex(cmbLevel, m_editedControl.OriginalText, cmbLevel.SelectedIndex);
                                ListViewExtSubItem lvOwner = GetOwningSubItem(cmbLevel);
                                if (lvOwner != null) 
                                    lvOwner.Text = cmbLevel.Text;
                                return;
                            }
                            finally {
                                cmbLevel.SelectedIndexChanged += new EventHandler(cmbBoxContainer_SelectedIndexChanged);
                            }
                        }
                        
                        // Typing the Add level entry itself creates the next numbered level and
                        // assigns it to all selected rows.
                        if (senderControl.Text.Equals(res.AecIfcDialogExport.Add_level, StringComparison.CurrentCultureIgnoreCase)) {
                            m_ContainList.AddContainer((++m_ContainList.IncrementString).ToString());
                            UpdateSelectedNodesComboBoxes(m_editedControl.SelectedNodes, m_ContainList.IncrementString.ToString(), true);
                        } else {
                            // Any other typed name is added as a container and assigned to every
                            // selected row.
                            bool bAdded = m_ContainList.AddContainer(senderControl.Text);
                            UpdateSelectedNodesComboBoxes(m_editedControl.SelectedNodes, senderControl.Text, true);
                        }

                        // Only a single-row edit is copied down to that row's descendants.
                        if (m_editedControl.SelectedNodes.Count == 1) {
                            UpdateSubTreeNodeInfo(cmbLevel);
                        }
                    }
                }
                else {
                    // Text box edits are copied into the same-type control of every selected row,
                    // so one description can be applied to several drawings at once.
                    foreach (TreeListViewNode node in m_editedControl.SelectedNodes) {
                        foreach (ListViewExtSubItem subItem in node.SubItems) {
                            if (subItem.ItemControl != null && subItem.ItemControl.GetType().Equals(senderControl.GetType()))
                                subItem.ItemControl.Text = senderControl.Text;
                        }
                    }
                    return;
                }
            }
            finally {
                // Runs on every path, including the early returns, so each edit session ends here
                // and the tree repaints.
                this.m_editedControl = null;
                treeLV_DWG.Invalidate();
            }
		}

        /// <summary>
        /// Arrow keys step between embedded controls: Left at caret position 0 moves to the
        /// previous control, Right at the end of the text moves on, but only from a combo box.
        /// </summary>
        private void Control_KeyUp(object sender, KeyEventArgs e) {
			// Jump to next/prev control if cursor at text/box bounderies
			if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right) {
				// Stays -1 for other control types, so Left never matches 0 for them.
				int iSelectionStart = -1;

				Control senderControl = sender as Control;

				if (sender is ComboBox) {
					ComboBox cmbb = sender as ComboBox;
					iSelectionStart = cmbb.SelectionStart;
				}
				else if (sender is TextBox) {
					TextBox txtb = sender as TextBox;
					iSelectionStart = txtb.SelectionStart;
				}

				if (e.KeyCode.Equals(Keys.Left)) {
					if (iSelectionStart == 0) {
						this.SelectNextControl(senderControl, false, true, true, true);
					}
				}
				else if (e.KeyCode.Equals(Keys.Right)) {
					if (sender is ComboBox) {
						if (iSelectionStart == senderControl.Text.Length) {
							this.SelectNextControl(senderControl, true, true, true, true);
						}
					}
				}
			}
		}
        
		/// <summary>
		/// Applies a combo list choice to all rows selected when editing began, then records a new
		/// edit session for this combo.
		/// </summary>
		private void cmbBoxContainer_SelectedIndexChanged(object sender, EventArgs e) {
			if (sender is ComboBox == false)
				return;

			ComboBox cmbBox = sender as ComboBox;

			// A null SelectedItem means the text was typed rather than picked; typed text is
			// handled by Control_Leave.
			if (cmbBox.SelectedItem == null)
				return;

			if (m_editedControl == null)
				return;
			
			if (m_editedControl.Control.Equals(sender) && !m_editedControl.OriginalText.Equals(cmbBox.Text)) {
				
				string sSelectedItem = cmbBox.SelectedItem.ToString();
				
				// Picking Add level creates the next numbered level, for example the level after 3
				// becomes 4, instead of storing the Add level entry as a name.
				if (sSelectedItem.Equals(res.AecIfcDialogExport.Add_level, StringComparison.CurrentCultureIgnoreCase)) {
					m_ContainList.AddContainer((++m_ContainList.IncrementString).ToString());
					UpdateSelectedNodesComboBoxes(m_editedControl.SelectedNodes, m_ContainList.IncrementString.ToString(), true);
				}
				else {
					UpdateSelectedNodesComboBoxes(m_editedControl.SelectedNodes, sSelectedItem, true);
				}

				if (m_editedControl.SelectedNodes.Count == 1)
					UpdateSubTreeNodeInfo(cmbBox);
			}

			// A new edit session starts from the combo and the current selection, even when no
			// change was applied above.
			m_editedControl = new EditedControl(cmbBox, treeLV_DWG.SelectedNodes);

			treeLV_DWG.Invalidate();
		}

		/// <summary>
		/// Records which control is being edited and with which rows selected; combos get their
		/// lists rebuilt so levels added elsewhere appear.
		/// </summary>
		private void SubItemControl_Enter(object sender, EventArgs e) {
			if (sender is Control == false)
				return;

			m_editedControl = new EditedControl((sender as Control), treeLV_DWG.SelectedNodes);

			if (sender is ComboBox)
				UpdateComboBox(sender as ComboBox);
		}

		/// <summary>
		/// Rebuilds a combo's list as all containers followed by the Add level entry, then
		/// reselects the owning sub-item's text, falling back to index 0.
		/// </summary>
		private void UpdateComboBox(ComboBox cmbBox) {

			// Detached so clearing and refilling the list does not raise the selection handler
			// with a transient selection.
			cmbBox.SelectedIndexChanged -= new EventHandler(cmbBoxContainer_SelectedIndexChanged);
			int iSelected = cmbBox.SelectedIndex;
			cmbBox.Items.Clear();

			foreach (String s in m_ContainList.Items) {
				cmbBox.Items.Add(s);
			}

			cmbBox.Items.Add(res.AecIfcDialogExport.Add_level);

            // Combos not registered in the dictionaries, such as a combo still being built, keep
            // the cleared selection.
            ListViewExtSubItem lvOwner = GetOwningSubItem(cmbBox);
            if (lvOwner != null)
                SetComboBoxSelIndex(cmbBox, lvOwner.Text, 0);

			cmbBox.SelectedIndexChanged += new EventHandler(cmbBoxContainer_SelectedIndexChanged);
            // Selecting all text lets the user type over the current level name at once.
            cmbBox.SelectAll();
		}

		/// <summary>
		/// Writes the chosen level to every enabled selected row's combo and, when bUpdateOwnerText
		/// is set, to the sub-item text that AssignContainment later reads.
		/// </summary>
		private void UpdateSelectedNodesComboBoxes(TreeListViewSelectedNodeCollection selectedNodes, string sSelectedItem, bool bUpdateOwnerText) {
			if (selectedNodes.Count < 1)
				return;

			foreach (TreeListViewNode node in selectedNodes) {
				if (node.Enabled) {
					foreach (ListViewExtSubItem subItem in node.SubItems) {
						if (subItem.ItemControl != null && subItem.ItemControl is ComboBox) {
							ComboBox cmbBox = subItem.ItemControl as ComboBox;

							if (bUpdateOwnerText)
								subItem.Text = sSelectedItem;

							UpdateComboBox(cmbBox);

							// The current index is the fallback when the text is not in the list.
							SetComboBoxSelIndex(cmbBox, sSelectedItem, cmbBox.SelectedIndex);
						}
					}
				}
			}
		}

		/// <summary>
		/// Selects the item whose text equals sText exactly, else iDefault. With items Site, 1, 2,
		/// Add level, text 2 selects index 2 and text X selects iDefault.
		/// </summary>
		private void SetComboBoxSelIndex(ComboBox cmbBox, string sText, int iDefault) {
			
			if (cmbBox.Items.Count < 1)
				return;

			// The Add level entry is never selected by this method.
			if (sText.Equals(res.AecIfcDialogExport.Add_level, StringComparison.CurrentCultureIgnoreCase))
				return;

			int iIdx = cmbBox.FindStringExact(sText);
			iIdx = iIdx < 0 ? iDefault : iIdx;
			// Skipping an unchanged index avoids raising SelectedIndexChanged needlessly.
			if (cmbBox.SelectedIndex != iIdx)
				cmbBox.SelectedIndex = iIdx;
		}

		// Event handlers
		private void btnHelp_Click(object sender, System.EventArgs e) {
			// Opens the host application's help at the export topic; F1 in Form_HelpRequested
			// opens the same topic.
			AecIfcDialogBase.acedHelp(null, "AEC_IFC_IDH_EXPORT", 0);
		}

		private void Form_HelpRequested(object sender, HelpEventArgs hlpevent) {
			AecIfcDialogBase.acedHelp(null, "AEC_IFC_IDH_EXPORT", 0);
		}

		/// <summary>
		/// Passes only the file name part, so the browse dialog starts in its remembered directory
		/// rather than the typed one.
		/// </summary>
		private void btnBrowse_Click(object sender, System.EventArgs e) {
			// check if there is a valid ifc file in the ifc file textbox
			// if valid then initialize FileName property
			string loadFileName = string.Empty;
			if (OpUtils.IsValidFileName(txtIfcFileName.Text))
				loadFileName = System.IO.Path.GetFileName(txtIfcFileName.Text);
			
			PerformBrowseIfcFile(loadFileName);
		}

		/// <summary>
		/// Validates the target file and the tree, writes the tree to the repository and raises
		/// ButtonOkPressed. Any exception is logged and the dialog stays open.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e) {
			try {
				// Blocks a second export from the same dialog even if the button gets pressed
				// again.
				if (m_bExecuted)
					return;

				Autodesk.Aec.Ifc.FrameWork.enumOdIfcSchema opIfcSchema = OpAecIfcRegistry.GetInstance().IFC_Schema;
			
			    Autodesk.Aec.Utility.CIPUtilites.WaypointButton("IfcExport", opIfcSchema.ToString());

				// An empty file name is replaced by a default beside the root drawing and the user
				// is told; for the handled results the click ends there and OK must be pressed
				// again.
				if (txtIfcFileName.Text == string.Empty) {
					// load the ifc with the same name as dwg root drawing
					string sRootName = m_DwgRep.GetXrefFileName(m_DwgRep.GetRoot());
					string sRootNameNoExtn = Path.GetFileNameWithoutExtension(sRootName);
					string sDirectory = Path.GetDirectoryName(sRootName);
					// A root xref name without a directory falls back to the working database's
					// folder when it is a .dwg file, else to My Documents.
					if (sDirectory == string.Empty) {
						string sDbFullPath = HostApplicationServices.WorkingDatabase.Filename;
						if (Path.GetExtension(sDbFullPath).ToUpper() == ".DWG") {
							sDirectory = Path.GetDirectoryName(sDbFullPath);
						} else
							// get default document filder
							sDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
					}
						
					// For example, directory C:\proj and root model give C:\proj\model.ifc.
					sRootNameNoExtn = sDirectory + Path.DirectorySeparatorChar + sRootNameNoExtn + ".ifc";
					txtIfcFileName.Text = sRootNameNoExtn;
					string sInfo = res.AecIfcDialogExport.MSG_INFO_DEFAULT_FILE_NAME;
					sInfo = string.Format(sInfo, txtIfcFileName.Text);
					
					Autodesk.Windows.TaskDialog tdInfo = new Autodesk.Windows.TaskDialog();
					tdInfo.AllowDialogCancellation = true;
					tdInfo.WindowTitle = res.AecIfcDialogExport.MSG_INFO;
					tdInfo.MainInstruction = sInfo;
					tdInfo.CommonButtons = Autodesk.Windows.TaskDialogCommonButtons.Ok;
					tdInfo.MainIcon = Autodesk.Windows.TaskDialogIcon.Information;
					tdInfo.DefaultButton = 1;
					resTaskDialogResult tdInfoResult = (resTaskDialogResult) tdInfo.Show(this);
					switch (tdInfoResult) {
						case resTaskDialogResult.IDOK:
						case resTaskDialogResult.IDCANCEL:
						case resTaskDialogResult.IDCLOSE:
							return;
					}
				}

				// we are good to go for export will use ifc file name provided
				txtIfcFileName.Text = CompleteFileName(txtIfcFileName.Text, "ifc");
				// Asks about overwriting only when the name was typed and the file exists.
				AecIfcDialogBase.OpFileAction fileRes = this.GetIfcFileAction(txtIfcFileName.Text);

				if (fileRes == AecIfcDialogBase.OpFileAction.kCancel)
					return;
				else if (fileRes == AecIfcDialogBase.OpFileAction.kSelectNewFile) {
                    DialogResult drRes = PerformBrowseIfcFile(txtIfcFileName.Text);
					if(drRes == DialogResult.Cancel)
						return;
				}
				else if (fileRes == AecIfcDialogBase.OpFileAction.kOverwrite) {
					// Cleared so later steps do not treat the name as typed again after overwrite
					// was confirmed.
					this.m_bIsIfcNameType = false;
				}
				
				// Completes the name and probes write access; a failure has already been reported
				// to the user.
				if (!isIfcFileNameValid())
                    return;

                if (treeLV_DWG.Nodes[0]==null) 
                    return;
                TreeListViewNode tlv = treeLV_DWG.Nodes[0];
                // With no drawing ticked, a warning is shown and the click ends whatever button is
                // pressed, so no empty IFC is exported.
                if (!tlv.IsCheckBoxesTicked())
                {
                    int btnOK = 100;
                    String CreateEmpIFCSelectDwgOK = res.AecIfcDialogExport.MSG_WARNING_CREATE_EMPTY_IFC_BTN_SELECT_DRAWING;
                    Autodesk.Windows.TaskDialog tdWarning = new Autodesk.Windows.TaskDialog();
                    tdWarning.WindowTitle = res.AecIfcDialogExport.MSG_TITLE_EXPORT_TO_IFC;
                    tdWarning.MainInstruction = res.AecIfcDialogExport.MSG_WARNING_CREATE_EMPTY_IFC_MAIN_INSTRUCTION;
                    tdWarning.ContentText = res.AecIfcDialogExport.MSG_WARNING_CREATE_EMPTY_IFC_CONTENT;
                    tdWarning.CommonButtons = Autodesk.Windows.TaskDialogCommonButtons.Cancel;
                    tdWarning.MainIcon = Autodesk.Windows.TaskDialogIcon.None;

                    Autodesk.Windows.TaskDialogButtonCollection btns = new Autodesk.Windows.TaskDialogButtonCollection();
                    tdWarning.Buttons.Add(new Autodesk.Windows.TaskDialogButton(btnOK, CreateEmpIFCSelectDwgOK + System.Environment.NewLine + " ")); //"\n" does not work
                    tdWarning.DefaultButton = btnOK;
                    tdWarning.UseCommandLinks = true;
                    tdWarning.UseCommandLinksNoIcon = false;
                    tdWarning.AllowDialogCancellation = true;

                    int buttonPressed = tdWarning.Show(this); // on cancel and red x the buttonPressed is 2
                    return;
                }

                // OK may have been disabled by isIfcFileNameValid or by revalidation during the
                // steps above.
                if (!btnOK.Enabled)
					return;

				// The project fields and the tree are written to the repository only after all
				// checks pass, in this order: clear, project data, containment, refresh.
				m_DwgRep.ClearData();
				m_DwgRep.ProjectName = txtProjName.Text;
				m_DwgRep.ProjectNumber = txtProjNumber.Text;
				this.AssignContainment(treeLV_DWG.Nodes[0]);
				m_DwgRep.RefreshRepository();
				// Set before ValidToExport so the call disables the OK button.
				m_bExecuted = true;
				this.ValidToExport();
				this.DialogResult = DialogResult.OK;
				
				if (ButtonOkPressed != null) {
					// Cleared before raising the event so later file name handling does not treat
					// the name as typed.
					this.m_bIsIfcNameType = false;
					ButtonOkPressed(this, new AecIfcDialogExportDataEnteredEvent(txtIfcFileName.Text, txtProjName.Text, txtProjNumber.Text, m_DwgRep));
				}
			}
			catch (System.Exception ex) {
				AppLogger.LogException(ex);
			}

		}

		/// <summary>
		/// Closing the modal form makes ShowDialog return Cancel.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e) {
			DialogResult = DialogResult.Cancel;
			Close();
		}

		/// <summary>
		/// Opens the options dialog modally with the root drawing's file name including extension.
		/// </summary>
		private void btnOptions_Click(object sender, System.EventArgs e) {
            string sRootName = m_DwgRep.GetXrefFileName(m_DwgRep.GetRoot());
            sRootName = System.IO.Path.GetFileName(sRootName);
			AecIfcDialogExportOptions IfcExportOptions = new AecIfcDialogExportOptions(sRootName, m_DwgRep);
			IfcExportOptions.ShowDialog(this);
		}

		/// <summary>
		/// Checks and enables every row below each top-level node; ClearAll below only unchecks and
		/// leaves enabled states alone.
		/// </summary>
		private void toolStripMenuItemSelectAll_Click(object sender, EventArgs e) {
			foreach(TreeListViewNode tlv in this.treeLV_DWG.Nodes) {
				tlv.SetAllCheckStatus(checkState:true, bAlsoSetEnabled:true);
			}
			treeLV_DWG.Invalidate();
		}
		
		private void toolStripMenuItemClearAll_Click(object sender, EventArgs e) {
			foreach(TreeListViewNode tlv in this.treeLV_DWG.Nodes) {
				tlv.SetAllCheckStatus(checkState:false);
			}
			treeLV_DWG.Invalidate();
		}

		/// <summary>
		/// Enables OK only when the dialog has not yet exported, both project fields are non-empty
		/// and any file name given passes the checks. An empty file name is allowed, since
		/// btnOK_Click then supplies a default.
		/// </summary>
		private void ValidToExport() {
            
			bool bValidToExport = true;
            try
            {
                if (m_bExecuted)
                {
                    bValidToExport = false;
                }
                else if (txtProjName.Text.Length == 0 || txtProjNumber.Text.Length == 0)
                {
                    bValidToExport = false;
                }
                else if (bValidToExport && txtIfcFileName.Text.Length > 0)
                {
                    // Basic file name validations as per MSDN documentation
                    // ref: http://msdn.microsoft.com/en-us/library/system.io.path_methods(v=vs.80).aspx
                    if (!OpUtils.IsValidFileName(txtIfcFileName.Text))
                        bValidToExport = false;

                    if (bValidToExport && OpUtils.HasInvalidCharFileName(txtIfcFileName.Text))
                        bValidToExport = false;

                    // A name with an extension must end in .ifc or .ifczip, case-insensitive;
                    // C:\a\b.txt disables OK while C:\a\b without extension passes.
                    if (bValidToExport &&
                        Path.HasExtension(txtIfcFileName.Text) &&
                        Path.GetExtension(txtIfcFileName.Text).ToUpper() != ".IFC" && Path.GetExtension(txtIfcFileName.Text).ToUpper() != ".IFCZIP")
                        bValidToExport = false;

                    // Rejects names that are only an extension, such as .ifc.
                    if (bValidToExport && string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(txtIfcFileName.Text)))
                        bValidToExport = false;
                }
            }
            catch (System.Exception ex)
            {
                AppLogger.LogException(ex);
                // Any exception during validation disables OK.
                bValidToExport = false;
            }
            btnOK.Enabled = bValidToExport;
		}

		private void txtProjName_TextChanged(object sender, EventArgs e) {
			ValidToExport();
		}

		private void txtProjName_LostFocus(object sender, EventArgs e) {
			txtProjName.Text = txtProjName.Text;
		}

		private void txtProjNumber_TextChanged(object sender, EventArgs e) {
			ValidToExport();
		}

		private void txtProjNumber_LostFocus(object sender, EventArgs e) {
			txtProjNumber.Text = txtProjNumber.Text;
		}

		/// <summary>
		/// Completes a typed name into a full path with .ifc when the box loses focus; names set
		/// from the save dialog are left as they are.
		/// </summary>
		private void txtIfcFileName_Leave(object sender, EventArgs e) {
			if (m_bExecuted)
				return;
			if (!m_bIsIfcNameType)
				return;
			txtIfcFileName.Text = CompleteFileName(txtIfcFileName.Text, "ifc");
			ValidToExport();
		}

		/// <summary>
		/// Any change, typed or set in code, marks the name as typed and revalidates.
		/// </summary>
		private void txtIfcFileName_TextChanged(object sender, EventArgs e) {
            m_bIsIfcNameType = true;
			ValidToExport();
		}

		// Operations
		private DialogResult PerformBrowseIfcFile(string sInitialFilePath) {
			// based on dialog
			try {
                // Key the host uses to remember the last directory of this save dialog.
                string dialogIdentifier = "AecIfcSaveDialog";
                string initialDir = AcadUi.GetDialogsInitialDirectory(dialogIdentifier);
                string initialFileName = string.Empty;
				try {
					// An existing directory in the given path overrides the remembered one, and
					// its file name is offered with an .ifc extension.
					if (OpUtils.IsValidFileName(sInitialFilePath)) {
						FileInfo fileInfo = new FileInfo(sInitialFilePath);
						initialFileName = Path.ChangeExtension(fileInfo.Name, "ifc");
						string directory = Path.GetDirectoryName(sInitialFilePath);
						if (String.IsNullOrEmpty(directory) == false && String.IsNullOrEmpty(fileInfo.DirectoryName) == false && fileInfo.Directory.Exists)
							initialDir = fileInfo.DirectoryName;
					}
					// If the directory is still unusable, the active drawing's IFC path gives the
					// starting directory.
					if (OpUtils.IsValidDirectoryName(initialDir) == false || !Directory.Exists(initialDir)) {
						string fileName = GetIfcFileNameFromCurrentActiveDrawing();
						if (OpUtils.IsValidFileName(fileName)) {
							FileInfo fileInfo = new FileInfo(fileName);
							initialDir = fileInfo.DirectoryName;
						}
					}
				}
				catch(Exception ex) {
					AppLogger.LogException(ex);
				}
				
				Autodesk.AutoCAD.EditorInput.PromptFileNameResult saveFileDialogResult = AcadUi.PromptSaveFileDialog(res.AecIfcDialogExport.TITLE_DIALOG_IFC_FILE_NAV, dialogIdentifier, res.AecIfcDialogExport.File_Filter_IFC, initialDir, initialFileName);

				// Only the OK status fills the box; every other status and any exception give
				// Cancel.
				if (saveFileDialogResult.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.Cancel)
					return DialogResult.Cancel;

                 if (saveFileDialogResult.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                 {
                     this.txtIfcFileName.Text = saveFileDialogResult.StringResult;
                     // Must follow the text assignment, because the TextChanged handler has just
                     // set the flag back to true.
                     this.m_bIsIfcNameType = false;
					return DialogResult.OK;
                 }
			}
			catch (Exception ex) {
				AppLogger.LogException(ex);
			}

			return DialogResult.Cancel;
		}
		
		/// <summary>
		/// Returns kNoAction unless the name was typed, is non-empty, ends in .ifc or .ifczip and
		/// the file exists; then it asks overwrite, choose another file or cancel.
		/// </summary>
		private AecIfcDialogBase.OpFileAction GetIfcFileAction(string sFileName) {
            AecIfcDialogBase.OpFileAction fileAction = AecIfcDialogBase.OpFileAction.kNoAction;
			try {
				if (!m_bIsIfcNameType)
					return fileAction;

				if (string.IsNullOrEmpty(sFileName))
					return fileAction;

				if (false == Path.GetExtension(sFileName).Equals(".IFC", StringComparison.OrdinalIgnoreCase) && false == Path.GetExtension(sFileName).Equals(".IFCZIP", StringComparison.OrdinalIgnoreCase))
					return fileAction;

				if (!File.Exists(sFileName))
					return fileAction;

				// prompt user if they want to overwrite
				// do not overwrite, select new file
				// cancel
				String selNewFile = res.AecIfcDialogExport.MSG_WARNING_FILE_EXIST_BTN_SELECT_NEW_FILE;
				String OverWrite = res.AecIfcDialogExport.MSG_WARNING_FILE_EXIST_BTN_OVERWRITE;
				// Custom button ids chosen outside the standard result values handled below.
				int btnNew = 100;
				int btnOverWrite = 101;

				Autodesk.Windows.TaskDialog tdWarning = new Autodesk.Windows.TaskDialog();
				tdWarning.WindowTitle = res.AecIfcDialogExport.MSG_WARNING_FILE_EXIST_TITLE;
				tdWarning.MainInstruction = res.AecIfcDialogExport.MSG_WARNING_FILE_EXIST_MAIN_INSTRUCTION;
				tdWarning.ContentText = sFileName;
				tdWarning.CommonButtons = Autodesk.Windows.TaskDialogCommonButtons.Cancel;
				tdWarning.MainIcon = Autodesk.Windows.TaskDialogIcon.None;

				Autodesk.Windows.TaskDialogButtonCollection btns = new Autodesk.Windows.TaskDialogButtonCollection();
				tdWarning.Buttons.Add(new Autodesk.Windows.TaskDialogButton(btnNew, selNewFile + System.Environment.NewLine + " ")); //"\n" does not work
				tdWarning.Buttons.Add(new Autodesk.Windows.TaskDialogButton(btnOverWrite, OverWrite + System.Environment.NewLine + " "));
				tdWarning.DefaultButton = btnNew;
				tdWarning.UseCommandLinks = true;
				tdWarning.UseCommandLinksNoIcon = false;
				tdWarning.AllowDialogCancellation = true;

				int buttonPressed = tdWarning.Show(this); // on cancel and red x the buttonPressed is 2

				// Standard results for close, cancel or OK map to kCancel; any other value leaves
				// kNoAction.
				if (buttonPressed == btnOverWrite) {
					fileAction = AecIfcDialogBase.OpFileAction.kOverwrite;
				}
				else if (buttonPressed == btnNew) {
					fileAction = AecIfcDialogBase.OpFileAction.kSelectNewFile;
				}
				else if (buttonPressed == (int)resTaskDialogResult.IDCANCEL || 
					buttonPressed == (int)resTaskDialogResult.IDCLOSE || 
					buttonPressed == (int)resTaskDialogResult.IDOK) {
					fileAction = AecIfcDialogBase.OpFileAction.kCancel;
				}
			}
			catch (Exception ex) {
				AppLogger.LogException(ex);
			}
			return fileAction;
		}

		/// <summary>
		/// Builds the root drawing's path with .ifc. A bare name is made into a full path;
		/// C:\model.dwg gives C:\model.ifc without a doubled separator because C:\ is its own path
		/// root, and C:\proj\model.dwg gives C:\proj\model.ifc.
		/// </summary>
		private string GetIfcFileNameFromCurrentActiveDrawing() {
			string sRootFile = m_DwgRep.GetXrefFileName(m_DwgRep.GetRoot());
			string sRootFileNamoExtn = Path.GetFileNameWithoutExtension(sRootFile);
			if (String.IsNullOrEmpty(Path.GetDirectoryName(sRootFile))) {
				sRootFileNamoExtn = OpUtils.ToFullPathFilename(sRootFileNamoExtn + ".ifc");
			}
			else {
				string sDir = Path.GetDirectoryName(sRootFile);
				string sRoot = Path.GetPathRoot(sDir);

				sRootFileNamoExtn = sDir + (sDir.Equals(sRoot) ? string.Empty : System.IO.Path.DirectorySeparatorChar.ToString()) + sRootFileNamoExtn + ".ifc";
			}
			return sRootFileNamoExtn;
		} 
		
		/// <summary>
		/// Registers a row's sub-items and their controls. Dictionary.Add throws on a duplicate
		/// key, so each row must be registered once; disabled rows have no sub-items and register
		/// nothing.
		/// </summary>
		private void UpdateRelDictionary(TreeListViewNode tlvNode) {
			foreach (ListViewExtSubItem lvSubItem in tlvNode.SubItems) {
				m_dicRelLVSubItemTLVNode.Add(lvSubItem, tlvNode);
				if(lvSubItem.ItemControl != null)
					m_dicRelControlLVSubItem.Add(lvSubItem.ItemControl, lvSubItem);
			}
		}

        /// <summary>
        /// Finds the row of an embedded control through both dictionaries; null if either lookup
        /// fails.
        /// </summary>
        private TreeListViewNode GetOwningNode(Control ctrl)
        {
            ListViewExtSubItem lvSubItem = GetOwningSubItem(ctrl);
            if (lvSubItem != null)
                return GetOwningNode(lvSubItem);
            return null;
        }

		private TreeListViewNode GetOwningNode(ListViewExtSubItem lvSubItem) {
			
			TreeListViewNode tlvNode = null;
			if (m_dicRelLVSubItemTLVNode.TryGetValue(lvSubItem, out tlvNode)) {
				return tlvNode;
			}
			return null;
		}

		private ListViewExtSubItem GetOwningSubItem(Control ctrl) {

			ListViewExtSubItem lvSubItem = null;
			if (m_dicRelControlLVSubItem.TryGetValue(ctrl, out lvSubItem)) {
				return lvSubItem;
			}
			return null;
		}
        
		/// <summary>
		/// Copies a combo's row values down its whole subtree, including the description.
		/// </summary>
		private void UpdateSubTreeNodeInfo(ComboBox cmbBox){
            TreeListViewNode tlvNode = GetOwningNode(cmbBox);
			if(tlvNode == null)
				return;
			if (tlvNode.SubItems[0]==null)
				return;
			UpdateSubTreeNodeInfo(tlvNode, true);
			treeLV_DWG.Invalidate();
		}

		/// <summary>
		/// Copies column 0, and column 1 when both rows have it and bIncludeDescription is set,
		/// from a row to each child, then recurses. Every row below gets the same values, and
		/// recursion stops below rows without sub-items.
		/// </summary>
		private void UpdateSubTreeNodeInfo(TreeListViewNode tlvNode, bool bIncludeDescription) {
			if (tlvNode.Nodes.Count < 1)
				return;
			if (tlvNode.SubItems.Count < 1)
				return;

			bool bDescHasControl = tlvNode.SubItems.Count > 1;
			
			foreach (TreeListViewNode tlvChildNode in tlvNode.Nodes) {
				if (tlvChildNode.SubItems.Count > 0) {
					string sContainerText = tlvNode.SubItems[0].Text;
					tlvChildNode.SubItems[0].Text = sContainerText;
					if (tlvChildNode.SubItems[0].ItemControl != null) {
						Control ctrl = tlvChildNode.SubItems[0].ItemControl;
						ctrl.Text = sContainerText;
						if (ctrl is ComboBox) {
							ComboBox cmbBox = ctrl as ComboBox;
							// Rebuilt so the child combo's list contains the copied level and
							// selects it.
							UpdateComboBox(cmbBox);
						}
					}
				}

				if ((tlvChildNode.SubItems.Count > 1) & bDescHasControl & bIncludeDescription) {
					string sDescriptionText = tlvNode.SubItems[1].Text;
					if (tlvChildNode.SubItems[1].ItemControl != null)
						tlvChildNode.SubItems[1].ItemControl.Text = sDescriptionText;
					tlvChildNode.SubItems[1].Text = sDescriptionText;
				}
				
				UpdateSubTreeNodeInfo(tlvChildNode, bIncludeDescription);
			}
		}

		/// <summary>
		/// Trims, makes a full path and adds the extension when there is none. C:\out\model gives
		/// C:\out\model.ifc, but model.v2 already has an extension and keeps it.
		/// </summary>
		private string CompleteFileName(string fileName, string extension) {
			string sFileName = fileName.Trim();
			if (sFileName.Length == 0)
				return String.Empty;

			sFileName = OpUtils.ToFullPathFilename(sFileName);
			// Names that fail the check are returned as full paths without an extension added.
			if (OpUtils.IsValidFileName(sFileName) ==false)
				return sFileName;

			bool bHasExtn = Path.HasExtension(sFileName);

			if (!bHasExtn) {
				sFileName = Path.ChangeExtension(sFileName, extension);
			}

			FileInfo fileInfo = new FileInfo(sFileName);
			// A separator is added unless the directory already ends with one, as a drive root
			// such as C:\ does.
			String dirPath = fileInfo.DirectoryName.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ? string.Empty : System.IO.Path.DirectorySeparatorChar.ToString();
			sFileName = fileInfo.DirectoryName + dirPath + fileInfo.Name;

			return sFileName;
		}

        /// <summary>
        /// Completes the name, then probes write access by creating and deleting a temporary file
        /// beside it. On failure it shows an error, focuses the box and disables OK.
        /// </summary>
        private bool isIfcFileNameValid()
        {
            try {
                txtIfcFileName.Text = CompleteFileName(txtIfcFileName.Text, "ifc");
                if (txtIfcFileName.Text.Length == 0)
                    return false;
                FileInfo fileInfo = new FileInfo(txtIfcFileName.Text);
                bool hasWriteAccess = true;
                FileStream tempfs = null;
                // For C:\out\model.ifc the probe file is C:\out\model._tmp.
                string tempFilName = Path.ChangeExtension(fileInfo.FullName, "_tmp");
                try {
                    try {
                        // A missing target directory is created here, before the user confirms the
                        // export.
                        if (!fileInfo.Directory.Exists)
                            fileInfo.Directory.Create();
                        tempfs = System.IO.File.Create(tempFilName);
                    }
                    catch (UnauthorizedAccessException) {
                        hasWriteAccess = false;
                    }
                    catch (System.Exception ex) {
                        AppLogger.LogException(ex);
                        hasWriteAccess = false;
                    }
                }
                finally {
                    if (null != tempfs) {
                        tempfs.Flush();
                        tempfs.Close();

                    }
                }
                try {
                    // Deletion errors are ignored; access was already decided by the create step.
                    if (System.IO.File.Exists(tempFilName))
                        System.IO.File.Delete(tempFilName);
                }
                catch (System.Exception) { };
                if (!hasWriteAccess) {
                    MessageBox.Show(res.AecIfcDialogExport.MSG_ERR_NO_WRITE_ACCESS, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    if (!txtIfcFileName.Focused)
                        txtIfcFileName.Focus();
                    btnOK.Enabled = false;
                    return false;
                }
                return true;
            }
            catch (Exception e) {
                AppLogger.LogException(e);
                return false;
            }
        }

		/// <summary>
		/// Adds one row per child xref of iDb and recurses into it. Invalid xrefs become disabled,
		/// unchecked rows with no controls. An exception is logged and ends this level's loop.
		/// </summary>
		private void GenerateTreeLV_DWG(int iDb, TreeListViewNode tlvParentNode){
			try {
				IList<int> listChildIds = m_DwgRep.GetChildXrefs(iDb);

				foreach (int id in listChildIds) {
					TreeListViewNode newNode = new TreeListViewNode();
					string sName = m_DwgRep.GetXrefFileName(id);
					
					newNode.Id = id;
					newNode.Text = Path.GetFileNameWithoutExtension(sName);

					string sAssignment = m_DwgRep.GetXrefAssignment(id);
					string sDescription = m_DwgRep.GetXrefDescription(id);
					bool bIsXrefValid = m_DwgRep.IsXrefValid(id);
					newNode.Enabled = bIsXrefValid;
					newNode.ShowChildControl = false;
					newNode.SelectionAffectChildNode = true;
					newNode.Checked = bIsXrefValid ? m_DwgRep.IsXrefChecked(id) : false;
					newNode.Icon = GetXrefIcon(id, m_DwgRep);

					// Repeated code used
					tlvParentNode.Nodes.Add(newNode);
					if (newNode.Enabled) {
						// Each valid row gets its own combo; the handlers wired here drive editing
						// through Enter, selection change, Leave and KeyUp.
						CustomComboBox lvSubItem = new CustomComboBox();
						lvSubItem.Enter += new EventHandler(SubItemControl_Enter);
						lvSubItem.SelectedIndexChanged += new EventHandler(cmbBoxContainer_SelectedIndexChanged);
						UpdateComboBox(lvSubItem);
						// New rows default to the current numbered level.
						SetComboBoxSelIndex(lvSubItem, m_ContainList.IncrementString.ToString(), lvSubItem.SelectedIndex);
						lvSubItem.Visible = false;
						lvSubItem.Leave += new EventHandler(Control_Leave);
						lvSubItem.KeyUp += new KeyEventHandler(Control_KeyUp);
						
						// Level
						ListViewExtSubItem subItem = new ListViewExtSubItem();
						subItem.ItemControl = lvSubItem;
						if (!string.IsNullOrEmpty(sAssignment)) {
							// When AddContainer returns false, the assignment's position in
							// m_ContainList.Items is used; it matches the combo because
							// UpdateComboBox lists those items in the same order.
							if (m_ContainList.AddContainer(sAssignment) == false)
								lvSubItem.SelectedIndex = m_ContainList.Items.IndexOf(sAssignment);

							UpdateComboBox(lvSubItem);
							subItem.ItemControl.Text = sAssignment;
						}

						subItem.Text = lvSubItem.Text;
						newNode.SubItems.Add(subItem);
						// Parenting to the tree lets Control_Leave recognise level combos.
						lvSubItem.Parent = treeLV_DWG;
						// Description
						newNode.SubItems.Add(CreateTreeViewSubItemWithTextBox(sDescription));
					}
					
					// Registered before recursing, so the dictionaries hold parents before their
					// children.
					UpdateRelDictionary(newNode);
					GenerateTreeLV_DWG(id, newNode);
				}
			}
			catch(Exception e) {
				AppLogger.LogException(e);
			}
		}
		
		/// <summary>
		/// Throws ArgumentNullException for a null repository, then picks the icon from the xref's
		/// status and overlay flag.
		/// </summary>
		private Icon GetXrefIcon(int iXrefId, OpDwgRepository dwgRepository) {
			if(dwgRepository == null)
				throw new ArgumentNullException();

			XrefStatus status = dwgRepository.GetXrefStatus(iXrefId);
			bool isOverlay = dwgRepository.GetOverlayStatus(iXrefId);
			return GetXrefIcon(status, isOverlay);
		}
		
		/// <summary>
		/// Resolved and unloaded statuses have attached and overlay variants; any status not listed
		/// gets the disabled icon.
		/// </summary>
		private Icon GetXrefIcon(XrefStatus status, bool isOverlay) {
			switch (status) {
				case XrefStatus.NotAnXref:
					return res.AecIfcDialogExportAssignment.not_an_xref;
				case XrefStatus.Resolved:
					if (isOverlay == false) 
						return res.AecIfcDialogExportAssignment.attached;
					else
						return res.AecIfcDialogExportAssignment.overlay;
				case XrefStatus.Unloaded:
					if (isOverlay == false)
						return res.AecIfcDialogExportAssignment.unloaded;
					else
						return res.AecIfcDialogExportAssignment.overlay_unloaded;
				default:
					return res.AecIfcDialogExportAssignment.attach_overlay_disabled;
			}

		}

		/// <summary>
		/// Writes each row to the repository depth-first. A checked row is registered as Site,
		/// Building or storey by its column 0 text; an unchecked row only keeps that text as its
		/// assignment. An exception is logged and its descendants are skipped.
		/// </summary>
		private void AssignContainment(TreeListViewNode tlvParent) {
			try {
				m_DwgRep.SetXrefChecked(tlvParent.Id, tlvParent.Checked);

				string sContainer = tlvParent.SubItems[0].Text;
				
				if (tlvParent.Checked) {
					if (sContainer.Equals(res.AecIfcDialogExport.Site)) {
						m_DwgRep.SetSiteXref(tlvParent.SubItems[0].Text, tlvParent.Id);
					}
					else if (sContainer.Equals(res.AecIfcDialogExport.Building)) {
						m_DwgRep.SetBuildingXref(tlvParent.SubItems[0].Text, tlvParent.Id);
					}
					else {
						m_DwgRep.SetStoreyXref(tlvParent.SubItems[0].Text, tlvParent.Id);
					}
				}
				else { // update container
					m_DwgRep.SetXrefAssignment(tlvParent.Id, sContainer);
				}

				// Reads column 1 for every row.
				m_DwgRep.SetXrefDescription(tlvParent.Id, tlvParent.SubItems[1].Text);

				TreeListViewNodeCollection childNodes = tlvParent.Nodes;

				foreach (TreeListViewNode childNode in childNodes) {
					AssignContainment(childNode);
				}
			}
			catch (Exception e) {
				AppLogger.LogException(e);
			}
		}
		
		/// <summary>
		/// Creates a hidden bordered text box wired to the same Enter, Leave and KeyUp handlers as
		/// the combos.
		/// </summary>
		private ListViewExtSubItem CreateTreeViewSubItemWithTextBox(string sInitialText) {
			CustomTextBox txtBox = new CustomTextBox();
			txtBox.BorderStyle = BorderStyle.FixedSingle;
			txtBox.Visible = false;
			txtBox.Text = sInitialText;
			txtBox.Enter += new EventHandler(SubItemControl_Enter);
			txtBox.Leave += new EventHandler(Control_Leave);
			txtBox.KeyUp += new KeyEventHandler(Control_KeyUp);
			
			ListViewExtSubItem subItem = new ListViewExtSubItem();
			subItem.ItemControl = txtBox;
			subItem.Text = txtBox.Text;
			return subItem;
		}

		/// <summary>
		/// Opens the assignment dialog modally, with no owner form.
		/// </summary>
		private void btnResAssign_Click(object sender, EventArgs e) {
			AecIfcDialogExportAssignment Dlg = new AecIfcDialogExportAssignment();
			Dlg.ShowDialog();
		}

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code
		/// <summary>
		/// Read by InitializeComponent for column widths and row height; for example a factor of
		/// 1.5 makes the first column 330 instead of 220.
		/// </summary>
		SizeF scaleFactor = new SizeF(1.0F, 1.0F);
		
        /// <summary>
        /// Keeps the latest factor and scales the tree header height before the base scaling runs.
        /// </summary>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified) {
        scaleFactor = new SizeF(factor.Width, factor.Height);
        
		if (this.treeLV_DWG != null) {
            this.treeLV_DWG.HeaderHeight = (int)(this.treeLV_DWG.HeaderHeight * factor.Height);
		}

        // call base implementation
        base.ScaleControl(factor, specified);
		Autodesk.Windows.Forms.ContainerExtensions.OnScaleControl(this, factor);
    }
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AecIfcDialogExport));
        Autodesk.Aec.Ifc.Interop.Controls.ToggleColumnHeader toggleColumnHeader1 = new Autodesk.Aec.Ifc.Interop.Controls.ToggleColumnHeader();
        Autodesk.Aec.Ifc.Interop.Controls.ToggleColumnHeader toggleColumnHeader2 = new Autodesk.Aec.Ifc.Interop.Controls.ToggleColumnHeader();
        Autodesk.Aec.Ifc.Interop.Controls.ToggleColumnHeader toggleColumnHeader3 = new Autodesk.Aec.Ifc.Interop.Controls.ToggleColumnHeader();
        this.lblIfcFile = new System.Windows.Forms.Label();
        this.txtIfcFileName = new System.Windows.Forms.TextBox();
        this.btnBrowse = new System.Windows.Forms.Button();
        this.btnOK = new System.Windows.Forms.Button();
        this.lblProjName = new System.Windows.Forms.Label();
        this.lblProjNumber = new System.Windows.Forms.Label();
        this.txtProjName = new System.Windows.Forms.TextBox();
        this.txtProjNumber = new System.Windows.Forms.TextBox();
        this.btnCancel = new System.Windows.Forms.Button();
        this.btnHelp = new System.Windows.Forms.Button();
        this.treeLV_DWG = new Autodesk.Aec.Ifc.Interop.Controls.TreeListView();
        this.contextMenuStripSelect = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.toolStripMenuItemSelectAll = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripMenuItemClearAll = new System.Windows.Forms.ToolStripMenuItem();
        this.statStrip = new System.Windows.Forms.StatusStrip();
        this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
        this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
        this.btnOptions = new System.Windows.Forms.Button();
        this.btnResAssign = new System.Windows.Forms.Button();
        this.contextMenuStripSelect.SuspendLayout();
        this.statStrip.SuspendLayout();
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
        // btnBrowse
        // 
        resources.ApplyResources(this.btnBrowse, "btnBrowse");
        this.btnBrowse.Name = "btnBrowse";
        this.btnBrowse.UseVisualStyleBackColor = true;
        this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
        // 
        // btnOK
        // 
        resources.ApplyResources(this.btnOK, "btnOK");
        this.btnOK.Name = "btnOK";
        this.btnOK.UseVisualStyleBackColor = true;
        this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
        // 
        // lblProjName
        // 
        resources.ApplyResources(this.lblProjName, "lblProjName");
        this.lblProjName.Name = "lblProjName";
        // 
        // lblProjNumber
        // 
        resources.ApplyResources(this.lblProjNumber, "lblProjNumber");
        this.lblProjNumber.Name = "lblProjNumber";
        // 
        // txtProjName
        // 
        resources.ApplyResources(this.txtProjName, "txtProjName");
        this.txtProjName.Name = "txtProjName";
        this.txtProjName.TextChanged += new System.EventHandler(this.txtProjName_TextChanged);
        this.txtProjName.LostFocus += new System.EventHandler(this.txtProjName_LostFocus);
        // 
        // txtProjNumber
        // 
        resources.ApplyResources(this.txtProjNumber, "txtProjNumber");
        this.txtProjNumber.Name = "txtProjNumber";
        this.txtProjNumber.TextChanged += new System.EventHandler(this.txtProjNumber_TextChanged);
        this.txtProjNumber.LostFocus += new System.EventHandler(this.txtProjNumber_LostFocus);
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
        // treeLV_DWG
        // 
        this.treeLV_DWG.AlwaysShowSubControl = false;
        resources.ApplyResources(this.treeLV_DWG, "treeLV_DWG");
        this.treeLV_DWG.BackColor = System.Drawing.SystemColors.Window;
        this.treeLV_DWG.CheckAffectChild = true;
        toggleColumnHeader1.Hovered = false;
        toggleColumnHeader1.Image = null;
        toggleColumnHeader1.Index = 0;
        toggleColumnHeader1.Pressed = false;
        toggleColumnHeader1.ScaleStyle = Autodesk.Aec.Ifc.Interop.Controls.enumColumnScaleStyle.Slide;
        toggleColumnHeader1.Selected = false;
        toggleColumnHeader1.Text = "Drawing Files";
        toggleColumnHeader1.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
        toggleColumnHeader1.Visible = true;
        toggleColumnHeader1.Width = (int)(220*scaleFactor.Width);
        toggleColumnHeader2.Hovered = false;
        toggleColumnHeader2.Image = null;
        toggleColumnHeader2.Index = 0;
        toggleColumnHeader2.Pressed = false;
        toggleColumnHeader2.ScaleStyle = Autodesk.Aec.Ifc.Interop.Controls.enumColumnScaleStyle.Slide;
        toggleColumnHeader2.Selected = false;
        toggleColumnHeader2.Text = "IFC Structure";
        toggleColumnHeader2.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
        toggleColumnHeader2.Visible = true;
        toggleColumnHeader2.Width = (int)(184 * scaleFactor.Width);
        toggleColumnHeader3.Hovered = false;
        toggleColumnHeader3.Image = null;
        toggleColumnHeader3.Index = 0;
        toggleColumnHeader3.Pressed = false;
        toggleColumnHeader3.ScaleStyle = Autodesk.Aec.Ifc.Interop.Controls.enumColumnScaleStyle.Slide;
        toggleColumnHeader3.Selected = false;
        toggleColumnHeader3.Text = "Description";
        toggleColumnHeader3.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
        toggleColumnHeader3.Visible = true;
        toggleColumnHeader3.Width = (int)(160 * scaleFactor.Width);
        this.treeLV_DWG.Columns.AddRange(new Autodesk.Aec.Ifc.Interop.Controls.ToggleColumnHeader[] {
            toggleColumnHeader1,
            toggleColumnHeader2,
            toggleColumnHeader3});
        this.treeLV_DWG.ColumnSortColor = System.Drawing.Color.Gainsboro;
        this.treeLV_DWG.ContexMenu = null;
        this.treeLV_DWG.GridLineColor = System.Drawing.Color.WhiteSmoke;
        this.treeLV_DWG.HeaderMenu = null;
        this.treeLV_DWG.ItemHeight = (int)(20 * scaleFactor.Height);
        this.treeLV_DWG.ItemMenu = this.contextMenuStripSelect;
        this.treeLV_DWG.MultiSelect = true;
        this.treeLV_DWG.Name = "treeLV_DWG";
        this.treeLV_DWG.RowSelectColor = System.Drawing.SystemColors.Highlight;
        this.treeLV_DWG.ShowLines = true;
        this.treeLV_DWG.SmallImageList = null;
        this.treeLV_DWG.StateImageList = null;
        // 
        // contextMenuStripSelect
        // 
        this.contextMenuStripSelect.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.toolStripMenuItemSelectAll,
        this.toolStripMenuItemClearAll});
        this.contextMenuStripSelect.Name = "contextMenuStrip1";
        resources.ApplyResources(this.contextMenuStripSelect, "contextMenuStripSelect");
        // 
        // toolStripMenuItemSelectAll
        // 
        this.toolStripMenuItemSelectAll.Name = "toolStripMenuItemSelectAll";
        resources.ApplyResources(this.toolStripMenuItemSelectAll, "toolStripMenuItemSelectAll");
        this.toolStripMenuItemSelectAll.Click += new System.EventHandler(this.toolStripMenuItemSelectAll_Click);
        // 
        // toolStripMenuItemClearAll
        // 
        this.toolStripMenuItemClearAll.Name = "toolStripMenuItemClearAll";
        resources.ApplyResources(this.toolStripMenuItemClearAll, "toolStripMenuItemClearAll");
        this.toolStripMenuItemClearAll.Click += new System.EventHandler(this.toolStripMenuItemClearAll_Click);
        // 
        // statStrip
        // 
        this.statStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.toolStripStatusLabel1,
        this.toolStripStatusLabel2});
        resources.ApplyResources(this.statStrip, "statStrip");
        this.statStrip.Name = "statStrip";
        // 
        // toolStripStatusLabel1
        // 
        this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
        resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");
        // 
        // toolStripStatusLabel2
        // 
        this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
        resources.ApplyResources(this.toolStripStatusLabel2, "toolStripStatusLabel2");
        // 
        // btnOptions
        // 
        resources.ApplyResources(this.btnOptions, "btnOptions");
        this.btnOptions.Name = "btnOptions";
        this.btnOptions.UseVisualStyleBackColor = true;
        this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
        // 
        // btnResAssign
        // 
        resources.ApplyResources(this.btnResAssign, "btnResAssign");
        this.btnResAssign.Name = "btnResAssign";
        this.btnResAssign.UseVisualStyleBackColor = true;
        this.btnResAssign.Click += new System.EventHandler(this.btnResAssign_Click);
        // 
        // AecIfcDialogExport
        // 
        this.AcceptButton = this.btnOK;
        resources.ApplyResources(this, "$this");
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.Controls.Add(this.btnOptions);
        this.Controls.Add(this.btnResAssign);
        this.Controls.Add(this.statStrip);
        this.Controls.Add(this.txtProjNumber);
        this.Controls.Add(this.btnHelp);
        this.Controls.Add(this.txtProjName);
        this.Controls.Add(this.lblProjNumber);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.lblProjName);
        this.Controls.Add(this.treeLV_DWG);
        this.Controls.Add(this.btnOK);
        this.Controls.Add(this.txtIfcFileName);
        this.Controls.Add(this.lblIfcFile);
        this.Controls.Add(this.btnBrowse);
        this.Name = "AecIfcDialogExport";
        this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
        this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.Form_HelpRequested);
        this.contextMenuStripSelect.ResumeLayout(false);
        this.statStrip.ResumeLayout(false);
        this.statStrip.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblIfcFile;
        private System.Windows.Forms.TextBox txtIfcFileName;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Label lblProjName;
        private System.Windows.Forms.Label lblProjNumber;
        private System.Windows.Forms.TextBox txtProjName;
        private System.Windows.Forms.TextBox txtProjNumber;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripSelect;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSelectAll;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemClearAll;
        private System.Windows.Forms.StatusStrip statStrip;
        /// <summary>
        /// Tree with check boxes and embedded editors; its columns are drawing files, IFC structure
        /// and description.
        /// </summary>
        private Autodesk.Aec.Ifc.Interop.Controls.TreeListView treeLV_DWG;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
        private System.Windows.Forms.Button btnOptions;
        private System.Windows.Forms.Button btnResAssign;
        #endregion
    }
}
