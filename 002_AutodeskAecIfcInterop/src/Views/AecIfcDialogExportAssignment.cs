/*
 * Drives the IFC export assignment dialog. On Load it calls GetResourceAssignment on the AutoCAD
 * working database, then reads the collections of the shared OpResourceManager instance into three
 * trees. Each loaded object hangs under a fixed category node and is kept in that node's Tag, so
 * selecting a node shows the object in a property grid. Two context menus are shared by the trees.
 * The selected tab decides whether their New, Copy, Rename and Delete commands change the resource
 * tree or the assignment tree, and each command updates both the node and the matching manager
 * collection. OK and Apply validate everything and write it back to the database, and closing the
 * form always calls Cleanup on the manager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Autodesk.Aec.Ifc.Interop.UI;
using Autodesk.Aec.Ifc.Interop.Controls;
using System.Reflection;

namespace Autodesk.Aec.Ifc.Interop.Views
{
    using TreeView = System.Windows.Forms.TreeView;
    using Autodesk.Aec.Ifc.FrameWork;
    using res = Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportAssignment;
    using resDNT = Autodesk.Aec.Ifc.Interop.res.AecIfcDNTResource;

    public partial class AecIfcDialogExportAssignment : AecIfcDialogBase
    {
        /// <summary>
        /// 无参构造函数
        /// </summary>
        public AecIfcDialogExportAssignment()
        {
            // Must run first: InitTreeNodes and InitErrorInfo use the menus, the components
            // container and pgResource that it creates.
            InitializeComponent();
            // Builds only the fixed category nodes. Their Name values are the keys that the Load
            // handler and the menu handlers look up later, so renaming one here breaks those
            // lookups.
            InitTreeNodes();
            InitErrorInfo();
            // Expands the category nodes that exist now. The nodes added later in Load are
            // expanded parent by parent as children arrive.
            this.tvResource.ExpandAll();
            this.tvAssignment.ExpandAll();
            this.tvIfcBuilding.ExpandAll();
        }

        #region 方法

        /// <summary>
        /// 对资源进行校验，并保存修改到数据库中（若数据有错则不保存）
        /// </summary>
        /// <returns></returns>
        private bool validateAndSave()
        {          
            // Validate returns null when every resource passes. Otherwise it returns the first
            // problem, with a headline in MainInfo and details in ContextInfo.
            ResErrInfo resErrInfo = OpResourceManager.GetInstance().Validate();
            if (null != resErrInfo)
            {
                // Shows the problem with only a Close button and returns false without writing
                // anything. The caller decides whether the dialog stays open.
                Autodesk.Windows.TaskDialog taks = new Autodesk.Windows.TaskDialog();
                taks.WindowTitle = res.MSG_WARNING_INVALID_RESOURCE_TITLE;
                taks.MainInstruction = resErrInfo.MainInfo;
                taks.ContentText = resErrInfo.ContextInfo;
                taks.CommonButtons = Autodesk.Windows.TaskDialogCommonButtons.Close;
                taks.MainIcon = Autodesk.Windows.TaskDialogIcon.None;
                taks.Show(this);

                return false;
            } 
            else 
            {
                // Writes from the working database as it is now, which is the same database Load
                // read from when the active drawing has not changed.
                Autodesk.AutoCAD.DatabaseServices.Database db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
                // Runs only after validation succeeded, so the database never receives a set that
                // failed Validate.
                OpHostExtendedDataHelper.AttachResourceAssignmentToDatabase(db, false);

                // Returning true lets btOk_Click close the form. btApply_Click ignores the result.
                return true;
            }
        }

        /// <summary>
        /// 初始化Tree上的节点
        /// </summary>
        private void InitTreeNodes()
        {
            #region 资源

            // Category nodes for resources. The leaf categories carry contextMenuStrip1, which
            // offers only New; the two group nodes have no menu.
            TreeNode addressNode = new TreeNode("IfcPostalAddress");
            TreeNode telecomNode = new TreeNode("IfcTelecomAddress");
            TreeNode ifcAddressNode = new TreeNode("IfcAddress", new TreeNode[] { addressNode, telecomNode });
            TreeNode personNode = new TreeNode("IfcPerson");
            TreeNode orgNode = new TreeNode("IfcOrganzation");
            TreeNode personAndOrgNode = new TreeNode("IfcPersonAndOrganization");
            TreeNode ifcActorNode = new TreeNode("IfcActor", new TreeNode[] { personNode, orgNode, personAndOrgNode });

            // The Name set here, such as tnIfcPostalAddress, is what newToolStripMenuItem_Click
            // compares against, while Text is only what the user sees.
            addressNode.ContextMenuStrip = this.contextMenuStrip1;
            addressNode.Name = "tnIfcPostalAddress";
            addressNode.Text = "IfcPostalAddress";
            telecomNode.ContextMenuStrip = this.contextMenuStrip1;
            telecomNode.Name = "tnIfcTelecomAddress";
            telecomNode.Text = "IfcTelecomAddress";
            ifcAddressNode.ImageKey = "(default)";
            ifcAddressNode.Name = "tnIfcAddress";
            ifcAddressNode.SelectedImageKey = "(default)";
            ifcAddressNode.Text = "IfcAddress";
            personNode.ContextMenuStrip = this.contextMenuStrip1;
            personNode.Name = "tnIfcPerson";
            personNode.Text = "IfcPerson";
            orgNode.ContextMenuStrip = this.contextMenuStrip1;
            orgNode.Name = "tnIfcOrganization";
            orgNode.Text = "IfcOrganization";
            personAndOrgNode.ContextMenuStrip = this.contextMenuStrip1;
            personAndOrgNode.Name = "tnIfcPersonAndOrganization";
            personAndOrgNode.Text = "IfcPersonAndOrganization";
            ifcActorNode.ImageKey = "(default)";
            ifcActorNode.Name = "tnIfcActor";
            ifcActorNode.Text = "IfcActor";

            // Resource tree layout: IfcAddress holds the two address categories, and IfcActor
            // holds person, organization and person-and-organization.
            this.tvResource.Nodes.AddRange(new TreeNode[] { ifcAddressNode, ifcActorNode });

            #endregion

            #region 指派

            // Assignment roots. Only Project Actor takes child nodes and offers New. Address and
            // Owner History each get a single manager object as Tag in Load.
            TreeNode addressNodeDef = new TreeNode("Address");
            TreeNode ifcActorNodeDef = new TreeNode("Project Actor");
            TreeNode ifcOwnerHistoryNodeDef = new TreeNode("Owner History");

            addressNodeDef.Name = "tnAddress";
            addressNodeDef.Text = "Address";
            // Giving only this node contextMenuStrip1 means the New branch for tab 1 is only
            // reached with tnProjectActor selected.
            ifcActorNodeDef.ContextMenuStrip = this.contextMenuStrip1;
            ifcActorNodeDef.Name = "tnProjectActor";
            ifcActorNodeDef.Text = "Project Actor";
            ifcOwnerHistoryNodeDef.Name = "tnOwnerHistory";
            ifcOwnerHistoryNodeDef.Text = "Owner History";

            this.tvAssignment.Nodes.AddRange(new TreeNode[] { addressNodeDef, ifcActorNodeDef, ifcOwnerHistoryNodeDef });

            #endregion

            #region 配置

            // Image order sets the state index meaning used throughout: 0 is the ticked box and 1
            // is the empty box. tvIfcBuilding_NodeMouseClick toggles between them with 1 - index.
            this.tvIfcBuilding.StateImageList = new ImageList(components);
            this.tvIfcBuilding.StateImageList.Images.Add("CheckboxYes", res.checkbox_yes);
            this.tvIfcBuilding.StateImageList.Images.Add("CheckboxNo", res.checkbox_no);

            // One node per building property set. The Text of each node is also the key into
            // OpConfiguration.BuildingPSetsToBeSet, so Text must stay equal to the resDNT name.
            TreeNode psetBuidingCommon = new TreeNode();
            TreeNode psetBuidingUse = new TreeNode();
            TreeNode psetBuildingUseAdjacent = new TreeNode();
            TreeNode psetWaterStorage = new TreeNode();
            TreeNode psetEnergyTarget = new TreeNode();
            TreeNode baseQuantities = new TreeNode();

            psetBuidingCommon.Name = "tnPsetBuildingCommon";
            psetBuidingCommon.Text = resDNT.Pset_BuildingCommon;
            // Selected sets show the ticked image (index 0) and the others the empty one (index
            // 1).
            psetBuidingCommon.StateImageIndex = OpConfiguration.BuildingPSetsToBeSet[resDNT.Pset_BuildingCommon] ? 0 : 1;

            psetBuidingUse.Name = "tnPset_BuildingUse";
            psetBuidingUse.Text = resDNT.Pset_BuildingUse;
            psetBuidingUse.StateImageIndex = OpConfiguration.BuildingPSetsToBeSet[resDNT.Pset_BuildingUse] ? 0 : 1;

            psetBuildingUseAdjacent.Name = "tnPSetBuildingUseAdjacent";
            psetBuildingUseAdjacent.Text = resDNT.Pset_BuildingUseAdjacent;
            psetBuildingUseAdjacent.StateImageIndex = OpConfiguration.BuildingPSetsToBeSet[resDNT.Pset_BuildingUseAdjacent] ? 0 : 1;

            psetWaterStorage.Name = "tnPsetBuildingWaterStorage";
            psetWaterStorage.Text = resDNT.Pset_BuildingWaterStorage;
            psetWaterStorage.StateImageIndex = OpConfiguration.BuildingPSetsToBeSet[resDNT.Pset_BuildingWaterStorage] ? 0 : 1;

            psetEnergyTarget.Name = "tnPsetBuildingEnergyTarget";
            psetEnergyTarget.Text = resDNT.Pset_BuildingEnergyTarget;
            psetEnergyTarget.StateImageIndex = OpConfiguration.BuildingPSetsToBeSet[resDNT.Pset_BuildingEnergyTarget] ? 0 : 1;

            baseQuantities.Name = "tnBaseQuantities";
            baseQuantities.Text = resDNT.BaseQuantities;
            baseQuantities.StateImageIndex = OpConfiguration.BuildingPSetsToBeSet[resDNT.BaseQuantities] ? 0 : 1;

            // The grouping node gets state index -1, so it shows no checkbox and cannot be
            // toggled.
            TreeNode node = new TreeNode("Building", new TreeNode[] { psetBuidingCommon, psetBuidingUse, psetBuildingUseAdjacent, psetWaterStorage, psetEnergyTarget, baseQuantities});
            node.Name = "tnBuilding";
            node.Text = "Building";
            node.StateImageIndex = -1;

            // The root node also shows no checkbox. Load later reaches the children through the
            // path tnIfcBuilding, then tnBuilding.
            TreeNode ifcBuilding = new TreeNode("IfcBuilding", new TreeNode[]{node});
            ifcBuilding.Name = "tnIfcBuilding";
            ifcBuilding.Text = "IfcBuilding";
            ifcBuilding.StateImageIndex = -1;

            this.tvIfcBuilding.Nodes.AddRange(new TreeNode[] { ifcBuilding });

            #endregion
        }

        /// <summary>
        /// 初始化错误提示信息
        /// </summary>
        private void InitErrorInfo()
        {
            #region 属性验证信息提示

            // The provider is created here rather than in the designer, and it is only ever
            // attached to pgResource.
            this.propErrorProvider = new ErrorProvider();
            // Places the error icon at the grid's top-left with no gap. The icon shows while
            // pgResource_Validating has left a non-empty message.
            this.propErrorProvider.SetIconAlignment(this.pgResource, ErrorIconAlignment.TopLeft);
            this.propErrorProvider.SetIconPadding(this.pgResource, 0);

            // 错误图标不闪烁
            this.propErrorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;

            // The grid asks its Site for services. This container answers requests for
            // IPropertyValueUIService with a PropertyValueUIService instance.
            System.ComponentModel.Design.ServiceContainer serviceContainer = new System.ComponentModel.Design.ServiceContainer();
            // 注册下一个服务
            serviceContainer.AddService(typeof(System.Drawing.Design.IPropertyValueUIService), new PropertyValueUIService());
            // Assigning a Site replaces the grid's service source with this container wrapped in
            // DummySite.
            this.pgResource.Site = new DummySite(this.pgResource, serviceContainer);

            #endregion
        }

        #endregion

        #region 事件响应

        /// <summary>
        /// 资源节点选择变化的时候，设置PropertyGridExt显示的属性内容
        /// </summary>
        private void tvResource_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Category nodes have a null Tag, so the grid shows nothing for them.
            this.pgResource.SelectedObject = this.tvResource.SelectedNode.Tag;
            // A null Tag with a parent means a leaf category such as IfcPerson. These categories
            // get a help text laid over the top of the grid, formatted with the category name.
            // Root groups have no parent, so the text is hidden for them.
            if (null == this.tvResource.SelectedNode.Tag && null != this.tvResource.SelectedNode.Parent)
            {
                this.textBox1.Visible = true;
                this.textBox1.Text = string.Format(res.HELP_NEW_RESOURCE, this.tvResource.SelectedNode.Text);
            }
            else
            {
                this.textBox1.Visible = false;
            }
        }

        /// <summary>
        /// 资源节点开始编辑的时候，对于没有关联资源的节点，禁止其编辑
        /// </summary>
        private void tvResource_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // Only nodes carrying a resource object can be renamed. Category nodes have a null Tag
            // and keep their text.
            if (null == e.Node.Tag)
            {
                e.CancelEdit = true;    //禁止更改
            }
        }

        /// <summary>
        /// 重命名资源（在contextMenuStrip中选择的）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void renameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The menu is shared by both trees, so the active tab picks the tree. Tab 2 (building)
            // does nothing here.
            if (0 == this.tbCtrlResAssgn.SelectedIndex)
            {
                // BeginEdit leads to tvResource_BeforeLabelEdit and tvResource_AfterLabelEdit,
                // which check the new name and copy it into ResName.
                this.tvResource.SelectedNode.BeginEdit();
            }
            else if (1 == this.tbCtrlResAssgn.SelectedIndex)
            {
                this.tvAssignment.SelectedNode.BeginEdit();
            }
        }

        /// <summary>
        /// 删除资源（在contextMenuStrip中选择的）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Each branch removes the object from its manager collection, disposes it, and then
            // removes the node. A Tag of another type only loses its node.
            if (0 == this.tbCtrlResAssgn.SelectedIndex)
            {
                // The Opened handler has already disabled this item when the object's IsReferred
                // reports true, so only objects without references reach this point.
                if (tvResource.SelectedNode.Tag is IfcAddressBase)
                {
                    IfcAddressBase addressBase = tvResource.SelectedNode.Tag as IfcAddressBase;
                    OpResourceManager.GetInstance().AddressRes.Addresses.Remove(addressBase);
                    addressBase.Dispose();
                }
                else if (tvResource.SelectedNode.Tag is IfcPerson)
                {
                    IfcPerson person = tvResource.SelectedNode.Tag as IfcPerson;
                    OpResourceManager.GetInstance().PersonRes.Persons.Remove(person);
                    person.Dispose();
                }
                else if (tvResource.SelectedNode.Tag is IfcOrganization)
                {
                    IfcOrganization org = tvResource.SelectedNode.Tag as IfcOrganization;
                    OpResourceManager.GetInstance().OrganizationRes.Organizations.Remove(org);
                    org.Dispose();
                }
                else if (tvResource.SelectedNode.Tag is IfcPersonAndOrganization)
                {
                    IfcPersonAndOrganization personAndOrg = tvResource.SelectedNode.Tag as IfcPersonAndOrganization;
                    OpResourceManager.GetInstance().PersonAndOrganizationRes.PersonAndOrganizations.Remove(personAndOrg);
                    personAndOrg.Dispose();
                }

                // The node is removed after the object, so SelectedNode still points at the
                // deleted resource during the branches above.
                tvResource.SelectedNode.Remove();
            }
            else if (1 == this.tbCtrlResAssgn.SelectedIndex)
            {
                // Only Project Actor children can be deleted here. They are the only assignment
                // nodes given contextMenuStrip2.
                if (tvAssignment.SelectedNode.Tag is IfcRelAssignsToActor)
                {
                    IfcRelAssignsToActor actorAssignment = tvAssignment.SelectedNode.Tag as IfcRelAssignsToActor;
                    OpResourceManager.GetInstance().ProjectToActors.Remove(actorAssignment);
                    actorAssignment.Dispose();
                }

                tvAssignment.SelectedNode.Remove();
            }
        }

        /// <summary>
        /// 资源节点结束编辑的时候，检查重命名资源名称是否有误(为null，只有一个空格，或重复名字)
        /// </summary>
        private void tvResource_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // A null Label means the edit ended without a new text, and the node keeps its old
            // text.
            if ( string.IsNullOrEmpty(e.Label) )
            {
                e.CancelEdit = true;
                return;
            }

            // Whitespace-only names are rejected. For accepted names, the tree shows the label as
            // typed while ResName receives the trimmed text, so "  Home " is stored as "Home".
            string newLabel = e.Label.Trim();
            if (string.IsNullOrEmpty(newLabel))
            {
                e.CancelEdit = true;
                return;
            }

            // Siblings are compared exactly and case-sensitively. The edited node is itself a
            // sibling, so confirming its current text also counts as a duplicate.
            if (ExistsTreeNode(e.Node.Parent, newLabel))
            {
                Autodesk.Windows.TaskDialog taks = new Autodesk.Windows.TaskDialog();
                taks.WindowTitle = res.MSG_WARNING_RESOURCE_EXISTS_TITLE;
                taks.MainInstruction = string.Format(res.MSG_WARNING_RESOURCE_EXISTS_MAININSTRUCTION, newLabel);
                taks.ContentText = res.MSG_WARNING_RESOURCE_EXISTS_CONTENTTEXT;
                taks.CommonButtons = Autodesk.Windows.TaskDialogCommonButtons.Close;
                taks.MainIcon = Autodesk.Windows.TaskDialogIcon.None;
                taks.Show(this);

                // Cancels the edit and reopens the editor at once, so the user stays in edit mode
                // until the name is unique or the edit is abandoned.
                e.CancelEdit = true;
                e.Node.BeginEdit();
                return;
            }

            #region 名称信息修改

            // The name is copied into the object only after all checks pass. A cancelled edit
            // leaves both the node text and ResName unchanged.
            if ( e.Node.Tag is IfcAddressBase )
            {
                IfcAddressBase addressBase = e.Node.Tag as IfcAddressBase;
                addressBase.ResName = newLabel;
            }
            else if (  e.Node.Tag is IfcPerson  )
            {
                IfcPerson person = e.Node.Tag as IfcPerson;
                person.ResName = newLabel;
            }
            else if ( e.Node.Tag is IfcOrganization  )
            {
                IfcOrganization org = e.Node.Tag as IfcOrganization;
                org.ResName = newLabel;
            }
            else if (  e.Node.Tag is IfcPersonAndOrganization  )
            {
                IfcPersonAndOrganization personAndOrg = e.Node.Tag as IfcPersonAndOrganization;
                personAndOrg.ResName = newLabel;
            }

            #endregion
        }

        /// <summary>
        /// 按确定按钮的时候，对资源进行验证之后才提交到数据库
        /// </summary>
        private void btOk_Click(object sender, EventArgs e)
        {
            // The form stays open when validation fails, so the user can correct the listed
            // resource.
            if ( validateAndSave() )
            {
                this.Close();
            }
        }

        /// <summary>
        /// 按取消按钮的时候，直接退出
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            // Closes without saving. The FormClosed handler still runs Cleanup on the manager.
            this.Close();
        }

        /// <summary>
        /// 保存资源与属性指派到数据库中
        /// </summary>
        private void btApply_Click(object sender, EventArgs e)
        {
            // Saves without closing. On failure the same warning appears and the dialog simply
            // remains open.
            validateAndSave();
        }

        /// <summary>
        /// 显示帮助文档
        /// </summary>
        private void btHelp_Click(object sender, EventArgs e)
        {
            // Passes the key "AEC_IFC_IDH_EXPORT" with null and 0 to acedHelp.
            acedHelp(null, "AEC_IFC_IDH_EXPORT", 0);
        }

        /// <summary>
        /// Fills the trees after the constructor built the categories. Every lookup by Name below
        /// relies on the node names set in InitTreeNodes.
        /// </summary>
        private void AecIfcDialogExportAssignment_Load(object sender, EventArgs e)
        {
            #region 获取资源与属性指派内容

            Autodesk.AutoCAD.DatabaseServices.Database db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
            // Must come before the manager is read: the loops below show whatever the manager
            // holds after this call.
            OpHostExtendedDataHelper.GetResourceAssignment(db);

            #endregion

            #region 将Address资源加载到树型结构控件TreeView上

            OpResourceManager manager = OpResourceManager.GetInstance();
            foreach ( IfcAddressBase k in manager.AddressRes.Addresses )
            {
                // Addresses that are not IfcPostalAddress go under the telecom category.
                TreeNode tmpParent = ( k is IfcPostalAddress ) ? tvResource.Nodes["tnIfcAddress"].Nodes["tnIfcPostalAddress"] : tvResource.Nodes["tnIfcAddress"].Nodes["tnIfcTelecomAddress"];
                tmpParent.Expand();
                // Node text is the stored ResName. These nodes are not checked for duplicate
                // names.
                TreeNode node = tmpParent.Nodes.Add(k.ResName);
                node.Tag = k;
                // contextMenuStrip2 (Copy, Rename, Delete) goes only on nodes that carry an
                // object.
                node.ContextMenuStrip = this.contextMenuStrip2;
            }

            foreach ( IfcPerson k in manager.PersonRes.Persons )
            {
                TreeNode tmpParent = tvResource.Nodes["tnIfcActor"].Nodes["tnIfcPerson"];
                tmpParent.Expand();
                TreeNode node = tmpParent.Nodes.Add(k.ResName);
                node.Tag = k;
                node.ContextMenuStrip = this.contextMenuStrip2;
            }

            foreach ( IfcOrganization k in manager.OrganizationRes.Organizations )
            {
                TreeNode tmpParent = tvResource.Nodes["tnIfcActor"].Nodes["tnIfcOrganization"];
                tmpParent.Expand();
                TreeNode node = tmpParent.Nodes.Add(k.ResName);
                node.Tag = k;
                node.ContextMenuStrip = this.contextMenuStrip2;
            }

            foreach ( IfcPersonAndOrganization k in manager.PersonAndOrganizationRes.PersonAndOrganizations )
            {
                TreeNode tmpParent = tvResource.Nodes["tnIfcActor"].Nodes["tnIfcPersonAndOrganization"];
                tmpParent.Expand();
                TreeNode node = tmpParent.Nodes.Add(k.ResName);
                node.Tag = k;
                node.ContextMenuStrip = this.contextMenuStrip2;
            }

            // Only project actor assignments become child nodes. The single address and
            // owner-history objects become the Tag of their fixed nodes instead.
            foreach (IfcRelAssignsToActor act in manager.ProjectToActors)
            {
                TreeNode tmpParent = tvAssignment.Nodes["tnProjectActor"];
                tmpParent.Expand();
                TreeNode node = tmpParent.Nodes.Add(act.ResName);
                node.Tag = act;
                node.ContextMenuStrip = this.contextMenuStrip2;
            }
            tvAssignment.Nodes["tnAddress"].Tag = manager.IfcAddress;
            tvAssignment.Nodes["tnOwnerHistory"].Tag = manager.IfcOwnerHistory;

            // Tags for the building node and each property-set node, so tvIfcBuilding_AfterSelect
            // can show them in pgIfcBuilding.
            tvIfcBuilding.Nodes["tnIfcBuilding"].Nodes["tnBuilding"].Tag = manager.IfcBuilding;
            tvIfcBuilding.Nodes["tnIfcBuilding"].Nodes["tnBuilding"].Nodes["tnPsetBuildingCommon"].Tag = manager.IfcBuilding.Pset_BuildingCommon;
            tvIfcBuilding.Nodes["tnIfcBuilding"].Nodes["tnBuilding"].Nodes["tnPset_BuildingUse"].Tag = manager.IfcBuilding.Pset_BuildingUse;
            tvIfcBuilding.Nodes["tnIfcBuilding"].Nodes["tnBuilding"].Nodes["tnPSetBuildingUseAdjacent"].Tag = manager.IfcBuilding.Pset_BuildingUseAdjacent;
            tvIfcBuilding.Nodes["tnIfcBuilding"].Nodes["tnBuilding"].Nodes["tnPsetBuildingWaterStorage"].Tag = manager.IfcBuilding.Pset_BuildingWaterStorage;
            // The energy-target node takes its object from ePset_BuildingEnergyTarget, as named on
            // IfcBuilding.
            tvIfcBuilding.Nodes["tnIfcBuilding"].Nodes["tnBuilding"].Nodes["tnPsetBuildingEnergyTarget"].Tag = manager.IfcBuilding.ePset_BuildingEnergyTarget;
            tvIfcBuilding.Nodes["tnIfcBuilding"].Nodes["tnBuilding"].Nodes["tnBaseQuantities"].Tag = manager.IfcBuilding.BaseQuantities;

            // Reads the checkbox states from OpConfiguration again at load time, using the same 0
            // = ticked, 1 = empty mapping as InitTreeNodes.
            tvIfcBuilding.Nodes["tnIfcBuilding"].Nodes["tnBuilding"].Nodes["tnPsetBuildingCommon"].StateImageIndex = OpConfiguration.BuildingPSetsToBeSet[resDNT.Pset_BuildingCommon] ? 0 : 1;
            tvIfcBuilding.Nodes["tnIfcBuilding"].Nodes["tnBuilding"].Nodes["tnPset_BuildingUse"].StateImageIndex = OpConfiguration.BuildingPSetsToBeSet[resDNT.Pset_BuildingUse] ? 0 : 1;
            tvIfcBuilding.Nodes["tnIfcBuilding"].Nodes["tnBuilding"].Nodes["tnPSetBuildingUseAdjacent"].StateImageIndex = OpConfiguration.BuildingPSetsToBeSet[resDNT.Pset_BuildingUseAdjacent] ? 0 : 1;
            tvIfcBuilding.Nodes["tnIfcBuilding"].Nodes["tnBuilding"].Nodes["tnPsetBuildingWaterStorage"].StateImageIndex = OpConfiguration.BuildingPSetsToBeSet[resDNT.Pset_BuildingWaterStorage] ? 0 : 1;
            tvIfcBuilding.Nodes["tnIfcBuilding"].Nodes["tnBuilding"].Nodes["tnPsetBuildingEnergyTarget"].StateImageIndex = OpConfiguration.BuildingPSetsToBeSet[resDNT.Pset_BuildingEnergyTarget] ? 0 : 1;
            tvIfcBuilding.Nodes["tnIfcBuilding"].Nodes["tnBuilding"].Nodes["tnBaseQuantities"].StateImageIndex = OpConfiguration.BuildingPSetsToBeSet[resDNT.BaseQuantities] ? 0 : 1;
            
            #endregion
        }

        /// <summary>
        /// Runs on every close path, whether OK, Cancel or the window's close box, after any save
        /// has happened.
        /// </summary>
        private void AecIfcDialogExportAssignment_FormClosed(object sender, FormClosedEventArgs e)
        {
            OpResourceManager.GetInstance().Cleanup();
        }

        /// <summary>
        /// Every assignment node's Tag is shown, including the manager objects on Address and Owner
        /// History. The help text appears only on the Project Actor node.
        /// </summary>
        private void tvAssignment_AfterSelect(object sender, TreeViewEventArgs e)
        {
            this.pgAssign.SelectedObject = this.tvAssignment.SelectedNode.Tag;
            if (this.tvAssignment.SelectedNode == this.tvAssignment.Nodes["tnProjectActor"]) {
                this.textBox2.Visible = true;
                this.textBox2.Text = string.Format(res.HELP_NEW_ASSIGNMENT, this.tvAssignment.SelectedNode.Text);
            }
            else 
            {
                this.textBox2.Visible = false;
            }
        }

        /// <summary>
        /// Follows the same checks as tvResource_AfterLabelEdit: empty, whitespace-only and
        /// duplicate sibling names are refused, and only an IfcRelAssignsToActor Tag receives the
        /// trimmed name.
        /// </summary>
        private void tvAssignment_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Label))
            {
                e.CancelEdit = true;
                return;
            }

            string newLabel = e.Label.Trim();
            if (string.IsNullOrEmpty(newLabel))
            {
                e.CancelEdit = true;
                return;
            }

            if (ExistsTreeNode(e.Node.Parent, newLabel))
            {
                Autodesk.Windows.TaskDialog taks = new Autodesk.Windows.TaskDialog();
                taks.WindowTitle = res.MSG_WARNING_RESOURCE_EXISTS_TITLE;
                taks.MainInstruction = string.Format(res.MSG_WARNING_RESOURCE_EXISTS_MAININSTRUCTION, newLabel);
                taks.ContentText = res.MSG_WARNING_RESOURCE_EXISTS_CONTENTTEXT;
                taks.CommonButtons = Autodesk.Windows.TaskDialogCommonButtons.Close;
                taks.MainIcon = Autodesk.Windows.TaskDialogIcon.None;
                taks.Show(this);

                e.CancelEdit = true;
                e.Node.BeginEdit();
                return;
            }

            if (e.Node.Tag is IfcRelAssignsToActor)
            {
                IfcRelAssignsToActor actAssignment = e.Node.Tag as IfcRelAssignsToActor;
                actAssignment.ResName = newLabel;
            }
        }

        /// <summary>
        /// Only actor assignments can be renamed. The three fixed nodes and any other Tag keep
        /// their text.
        /// </summary>
        private void tvAssignment_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e) {
            if (!( e.Node.Tag is IfcRelAssignsToActor)) {
                e.CancelEdit = true;    //禁止更改
            }
        }

        /// <summary>
        /// 创建一个新的Resource储存在数据储存中
        /// </summary>
        private void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Reached only from contextMenuStrip1 on category nodes. Each branch builds a uniquely
            // named child, creates an empty object, registers it with the manager, and then
            // selects it.
            if ( 0 == this.tbCtrlResAssgn.SelectedIndex )
            {
                #region 增加资源

                // Expands first so the new child is visible when it gets selected.
                tvResource.SelectedNode.Expand();
                if ( this.tvResource.SelectedNode.Name.Equals("tnIfcPostalAddress") )
                {
                    // CreateNewTreeNode adds a number when the name is taken. For example, with
                    // "New PostalAddress" and "New PostalAddress(2)" present, the node becomes
                    // "New PostalAddress(3)".
                    TreeNode node = this.CreateNewTreeNode(this.tvResource.SelectedNode, "New PostalAddress");
                    IfcPostalAddress address = new IfcPostalAddress();
                    // ResName is taken from the node text after deduplication, so the object and
                    // the tree start with the same name.
                    address.ResName = node.Text;

                    OpResourceManager.GetInstance().AddressRes.Addresses.Add(address as IfcAddressBase);

                    node.Tag = address;
                    node.ContextMenuStrip = this.contextMenuStrip2;
                    // Selecting the node fires tvResource_AfterSelect, which shows the object in
                    // the grid and hides the help text.
                    this.tvResource.SelectedNode = node;
                    this.pgResource.SelectedObject = node.Tag;
                }
                else if ( this.tvResource.SelectedNode.Name.Equals("tnIfcTelecomAddress") )
                {
                    TreeNode node = this.CreateNewTreeNode(this.tvResource.SelectedNode, "New TelecomAddress");
                    IfcTelecomAddress address = new IfcTelecomAddress();
                    address.ResName = node.Text;

                    OpResourceManager.GetInstance().AddressRes.Addresses.Add(address as IfcAddressBase);

                    node.Tag = address;
                    node.ContextMenuStrip = this.contextMenuStrip2;
                    this.tvResource.SelectedNode = node;
                    this.pgResource.SelectedObject = node.Tag;
                }
                else if ( this.tvResource.SelectedNode.Name.Equals("tnIfcPerson") )
                {
                    TreeNode node = this.CreateNewTreeNode(this.tvResource.SelectedNode, "New Person");
                    IfcPerson person = new IfcPerson();
                    person.ResName = node.Text;

                    OpResourceManager.GetInstance().PersonRes.Persons.Add(person);

                    node.Tag = person;
                    node.ContextMenuStrip = this.contextMenuStrip2;
                    this.tvResource.SelectedNode = node;
                    this.pgResource.SelectedObject = node.Tag;
                }
                else if ( this.tvResource.SelectedNode.Name.Equals("tnIfcOrganization") )
                {
                    TreeNode node = this.CreateNewTreeNode(this.tvResource.SelectedNode, "New Organization");
                    IfcOrganization org = new IfcOrganization();
                    org.ResName = node.Text;

                    OpResourceManager.GetInstance().OrganizationRes.Organizations.Add(org);

                    node.Tag = org;
                    node.ContextMenuStrip = this.contextMenuStrip2;
                    this.tvResource.SelectedNode = node;
                    this.pgResource.SelectedObject = node.Tag;
                }
                else if ( this.tvResource.SelectedNode.Name.Equals("tnIfcPersonAndOrganization") )
                {
                    TreeNode node = this.CreateNewTreeNode(this.tvResource.SelectedNode, "New PersonAndOrganization");
                    IfcPersonAndOrganization personAndOrg = new IfcPersonAndOrganization();
                    personAndOrg.ResName = node.Text;

                    OpResourceManager.GetInstance().PersonAndOrganizationRes.PersonAndOrganizations.Add(personAndOrg);

                    node.Tag = personAndOrg;
                    node.ContextMenuStrip = this.contextMenuStrip2;
                    this.tvResource.SelectedNode = node;
                    this.pgResource.SelectedObject = node.Tag;
                }

                #endregion

                // Moves focus into the grid. Leaving the grid later triggers pgResource_Validating
                // on the new object.
                this.pgResource.Focus();
            }
            else if (1 == this.tbCtrlResAssgn.SelectedIndex)
            {
                #region 增加指派

                tvAssignment.SelectedNode.Expand();
                if (this.tvAssignment.SelectedNode.Name.Equals("tnProjectActor"))
                {
                    // The new assignment is added to ProjectToActors and displayed in pgAssign.
                    // The resource grid is not involved.
                    TreeNode node = this.CreateNewTreeNode(this.tvAssignment.SelectedNode, "New Project Actor");
                    IfcRelAssignsToActor actAssignment = new IfcRelAssignsToActor();
                    actAssignment.ResName = node.Text;

                    OpResourceManager.GetInstance().ProjectToActors.Add(actAssignment);

                    node.Tag = actAssignment;
                    node.ContextMenuStrip = this.contextMenuStrip2;
                    this.tvAssignment.SelectedNode = node;
                    this.pgAssign.SelectedObject = node.Tag;
                }

                #endregion
            }
        }

        /// <summary>
        /// 创建一个已选资源的副本储存在数据存储中
        /// </summary>
        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Reached from contextMenuStrip2 on object nodes. Each branch builds the duplicate
            // with the type's constructor that takes the selected object, and places it under the
            // same category.
            if (0 == this.tbCtrlResAssgn.SelectedIndex)
            {
                #region 复制选择的资源

                if (this.tvResource.SelectedNode.Tag is IfcPostalAddress)
                {
                    // The source text is passed as the base name. Because the source is a sibling,
                    // copying "Home" yields "Home(2)", and copying "Home(2)" yields "Home(2)(2)".
                    TreeNode node = this.CreateNewTreeNode(this.tvResource.SelectedNode.Parent, this.tvResource.SelectedNode.Text);
                    IfcPostalAddress address = new IfcPostalAddress(this.tvResource.SelectedNode.Tag as IfcPostalAddress);
                    // The copied object receives the new node's name, not the source's ResName.
                    address.ResName = node.Text;

                    OpResourceManager.GetInstance().AddressRes.Addresses.Add(address as IfcAddressBase);

                    node.Tag = address;
                    node.ContextMenuStrip = this.contextMenuStrip2;
                    this.tvResource.SelectedNode = node;
                    this.pgResource.SelectedObject = node.Tag;
                }
                else if (this.tvResource.SelectedNode.Tag is IfcTelecomAddress)
                {
                    TreeNode node = this.CreateNewTreeNode(this.tvResource.SelectedNode.Parent, this.tvResource.SelectedNode.Text);
                    IfcTelecomAddress address = new IfcTelecomAddress(this.tvResource.SelectedNode.Tag as IfcTelecomAddress);
                    address.ResName = node.Text;

                    OpResourceManager.GetInstance().AddressRes.Addresses.Add(address as IfcAddressBase);

                    node.Tag = address;
                    node.ContextMenuStrip = this.contextMenuStrip2;
                    this.tvResource.SelectedNode = node;
                    this.pgResource.SelectedObject = node.Tag;
                }
                else if (this.tvResource.SelectedNode.Tag is IfcPerson)
                {
                    TreeNode node = this.CreateNewTreeNode(this.tvResource.SelectedNode.Parent, this.tvResource.SelectedNode.Text);
                    IfcPerson person = new IfcPerson(this.tvResource.SelectedNode.Tag as IfcPerson);
                    person.ResName = node.Text;

                    OpResourceManager.GetInstance().PersonRes.Persons.Add(person);

                    node.Tag = person;
                    node.ContextMenuStrip = this.contextMenuStrip2;
                    this.tvResource.SelectedNode = node;
                    this.pgResource.SelectedObject = node.Tag;
                }
                else if (this.tvResource.SelectedNode.Tag is IfcOrganization)
                {
                    TreeNode node = this.CreateNewTreeNode(this.tvResource.SelectedNode.Parent, this.tvResource.SelectedNode.Text);
                    IfcOrganization org = new IfcOrganization(this.tvResource.SelectedNode.Tag as IfcOrganization);
                    org.ResName = node.Text;

                    OpResourceManager.GetInstance().OrganizationRes.Organizations.Add(org);

                    node.Tag = org;
                    node.ContextMenuStrip = this.contextMenuStrip2;
                    this.tvResource.SelectedNode = node;
                    this.pgResource.SelectedObject = node.Tag;
                }
                else if (this.tvResource.SelectedNode.Tag is IfcPersonAndOrganization)
                {
                    TreeNode node = this.CreateNewTreeNode(this.tvResource.SelectedNode.Parent, this.tvResource.SelectedNode.Text);
                    IfcPersonAndOrganization personAndOrg = new IfcPersonAndOrganization(this.tvResource.SelectedNode.Tag as IfcPersonAndOrganization);
                    personAndOrg.ResName = node.Text;

                    OpResourceManager.GetInstance().PersonAndOrganizationRes.PersonAndOrganizations.Add(personAndOrg);

                    node.Tag = personAndOrg;
                    node.ContextMenuStrip = this.contextMenuStrip2;
                    this.tvResource.SelectedNode = node;
                    this.pgResource.SelectedObject = node.Tag;
                }

                #endregion
            }
            else if ( 1== this.tbCtrlResAssgn.SelectedIndex )
            {
                #region 复制选择的项目属性指派

                // Expands the selected actor node before the copy is added under its parent.
                tvAssignment.SelectedNode.Expand();
                if (this.tvAssignment.SelectedNode.Tag is IfcRelAssignsToActor)
                {
                    TreeNode node = this.CreateNewTreeNode(this.tvAssignment.SelectedNode.Parent, this.tvAssignment.SelectedNode.Text);
                    IfcRelAssignsToActor actAssignment = new IfcRelAssignsToActor(this.tvAssignment.SelectedNode.Tag as IfcRelAssignsToActor);
                    actAssignment.ResName = node.Text;

                    OpResourceManager.GetInstance().ProjectToActors.Add(actAssignment);

                    node.Tag = actAssignment;
                    node.ContextMenuStrip = this.contextMenuStrip2;
                    this.tvAssignment.SelectedNode = node;
                    this.pgAssign.SelectedObject = node.Tag;
                }

                #endregion
            }
        }

        #endregion

        /// <summary>
        /// Shows the Tag of the selected node. Root and grouping nodes have none, except
        /// tnBuilding, whose Tag is the IfcBuilding object.
        /// </summary>
        private void tvIfcBuilding_AfterSelect(object sender, TreeViewEventArgs e)
        {
            this.pgIfcBuilding.SelectedObject = this.tvIfcBuilding.SelectedNode.Tag;
        }

        /// <summary>
        /// Selects the clicked node first, so the enable check at the end applies to that node.
        /// </summary>
        private void tvIfcBuilding_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            this.tvIfcBuilding.SelectedNode = e.Node;
            TreeViewHitTestInfo hittest = this.tvIfcBuilding.HitTest(e.Location);
            // Only a click on the checkbox image toggles the state. Clicks on the text just select
            // the node.
            if ( TreeViewHitTestLocations.StateImage == hittest.Location  )
            {
                # region 切换选中状态 1 -> 0, 0 -> 1
                // Flips between the two images: 0 becomes 1 and 1 becomes 0.
                hittest.Node.StateImageIndex = 1 - hittest.Node.StateImageIndex;
                # endregion

                // Writes the new state into the configuration under the node's Text, which equals
                // the resDNT key used in InitTreeNodes: true when ticked (index 0).
                OpConfiguration.BuildingPSetsToBeSet[hittest.Node.Text] = ( 0 == hittest.Node.StateImageIndex );
                
            }
            // The grid is disabled only for an unticked set (index 1). Ticked sets and nodes
            // without a checkbox (-1) stay editable.
            this.pgIfcBuilding.Enabled = !( 1 == this.tvIfcBuilding.SelectedNode.StateImageIndex );
        }

        #region 属性窗口响应

        /// <summary>
        /// 响应数值改变
        /// </summary>
        private void pgProperties_PropertyValueChanged(Object s, PropertyValueChangedEventArgs e) {
            // Shared by pgResource and pgAssign. A changed IfcRole value re-applies the read-only
            // rules for its role-dependent fields.
            if ( e.ChangedItem.Value is IfcRole ) {
                //设置性质
                setIfcRoleItem(e.ChangedItem.Value as IfcRole);
            }

            // Revalidation runs only while pgResource already shows an error. The message is
            // refreshed from the current object, or cleared once it passes, so the icon follows
            // each edit.
            string strError = propErrorProvider.GetError(this.pgResource);
            if (!string.IsNullOrEmpty(strError))
            {
                IValid objValid = this.pgResource.SelectedObject as IValid;
                ResErrInfo resErrInfo = objValid.Validate();
                if (null != resErrInfo)
                {
                    propErrorProvider.SetError(this.pgResource, resErrInfo.MainInfo);
                } 
                else 
                {
                    propErrorProvider.SetError(this.pgResource, string.Empty);
                }
            }

        }

        /// <summary>
        /// 响应选择改变
        /// </summary>
        private void pgProperties_SelectedGridItemChanged(Object s, SelectedGridItemChangedEventArgs e) {
            // Also applies the read-only rules when an IfcRole item is merely selected, so the
            // fields match the role before anything is edited.
            if ( e.NewSelection.Value is IfcRole ) {
                //设置性质
                setIfcRoleItem(e.NewSelection.Value as IfcRole);
            }
        }

        /// <summary>
        /// 设置用户自定义名与其说明的可写性(enumIfcRole.Userdefined时为可写，反之不可写)
        /// </summary>
        private void setIfcRoleItem(IfcRole role) {

            //非用户定义的角色时为只读
            bool isUser = (enumIfcRole.Userdefined != role.Role);

            //ReadOnly特性类型
            Type readonlyAttr = typeof(ReadOnlyAttribute);

            //获取PropertyDescriptorCollection
            PropertyDescriptorCollection propDescs = TypeDescriptor.GetProperties(role);

            //存储ReadOnly(true)属性的AttributeCollection
            AttributeCollection tempAttrC = propDescs["UserDefinedRole"].Attributes;

            //获取只读字段
            FieldInfo reatonlyField = readonlyAttr.GetField("isReadOnly",
                BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance) ?? readonlyAttr.GetField("<IsReadOnly>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance);

            //修改默认只读属性
            reatonlyField.SetValue(tempAttrC[readonlyAttr], isUser);

            #region 修改描述信息
            // The property above is UserDefinedRole; the same flag is now written into
            // Description's ReadOnlyAttribute. The flag is true for any role other than
            // enumIfcRole.Userdefined, which makes both fields read-only, and false for
            // Userdefined, which makes them editable. The private field is looked up by
            // "isReadOnly" first, then by the auto-property backing field name.
            tempAttrC = propDescs["Description"].Attributes;

            //获取只读字段
            reatonlyField = readonlyAttr.GetField("isReadOnly",
                BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance) ?? readonlyAttr.GetField("<IsReadOnly>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance);

            //修改默认只读属性
            reatonlyField.SetValue(tempAttrC[readonlyAttr], isUser);
            #endregion

            // Refreshes the grid of the active tab so the changed read-only state is drawn. Tab 2
            // is not refreshed.
            if ( 0 == this.tbCtrlResAssgn.SelectedIndex ) {
                this.pgResource.Refresh();
            } else if ( 1 == this.tbCtrlResAssgn.SelectedIndex ) {
                this.pgAssign.Refresh();
            }
        }

        #endregion
        /// <summary>
        /// Runs each time the shared menu opens. Delete is disabled for an IfcResource whose
        /// IsReferred returns true, and enabled for every other Tag, including actor assignments.
        /// </summary>
        private void contextMenuStrip2_Opened(object sender, EventArgs e)
        {
            if (this.contextMenuStrip2.SourceControl is TreeView)
            {
                TreeView tv = this.contextMenuStrip2.SourceControl as TreeView;
                TreeNode temp = tv.SelectedNode;
                if ( temp.Tag is IfcResource ) {
                    IfcResource res = temp.Tag as IfcResource;
                    deleteToolStripMenuItem.Enabled = !res.IsReferred();
                } else {
                    deleteToolStripMenuItem.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Tries the plain name, then name(2), name(3) and so on until no direct child of tn
        /// matches, and adds a child with that text. Example: "New Person" taken, "New Person(2)"
        /// free, result "New Person(2)".
        /// </summary>
        private TreeNode CreateNewTreeNode(TreeNode tn, string name) {
            int tempC = 2;
            string tempName = name;
            while ( ExistsTreeNode(tn, tempName) ) {
                tempName = name + "(" + tempC.ToString() + ")";
                tempC ++;
            }

            return tn.Nodes.Add(tempName);
        }

        /// <summary>
        /// Checks only the direct children of tn, comparing Text exactly and case-sensitively.
        /// Grandchildren are not searched.
        /// </summary>
        private bool ExistsTreeNode(TreeNode tn, string name) {
            foreach ( TreeNode temp in tn.Nodes ) {
                if ( temp.Text.Equals(name) ) {
                    return true;
                }
            }

            return false;
        }

        #region 鼠标点击右键，选中响应的Node
        /// <summary>
        /// The menu handlers act on SelectedNode, so a right-click has to select the node under the
        /// cursor before the menu opens.
        /// </summary>
        private void tvResource_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e) {
            if ( e.Button == MouseButtons.Right ) {
                this.tvResource.SelectedNode = e.Node;
            }
        }

        private void tvAssignment_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e) {
            if ( e.Button == MouseButtons.Right ) {
                this.tvAssignment.SelectedNode = e.Node;
            }
        }
        #endregion

        /// <summary>
        /// Setting Cancel keeps focus in the grid while the selected object fails its own Validate.
        /// The message shown is the first problem's MainInfo. btCancel does not validate, so Cancel
        /// still works while the object is invalid.
        /// </summary>
        private void pgResource_Validating(object sender, CancelEventArgs e)
        {
            if ( this.pgResource.SelectedObject is IValid )
            {
                IValid objValid = this.pgResource.SelectedObject as IValid;
                ResErrInfo resErrInfo = objValid.Validate();
                if (null != resErrInfo)
                {
                    e.Cancel = true;
                    propErrorProvider.SetError(this.pgResource, resErrInfo.MainInfo);
                }
            }
        }

        /// <summary>
        /// Runs only after validation passed, and clears the error icon.
        /// </summary>
        private void pgResource_Validated(object sender, EventArgs e)
        {
            propErrorProvider.SetError(this.pgResource, string.Empty);
        }
    }
}
