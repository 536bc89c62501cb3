/*
 * Builds AutoCAD blocks and AutoCAD Architecture multi-view blocks (MV blocks) from imported IFC
 * product data, and checks whether block contents hold anything worth exporting. A product's
 * placement is re-expressed against the current container placement, bodies become mass elements
 * inside a block table record, and MV block definitions are cloned from the standard definition.
 * Those definitions are then emptied or pointed at block table records and placed in model space
 * as references. Most methods open and commit their own transaction, so a later step can reopen an
 * earlier step's objects by id. The two HasExportableObject overloads call each other recursively
 * to walk nested references.
 */
using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.Aec.Modeler;
using Autodesk.Aec.DatabaseServices;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Interop.res;
using Autodesk.Aec.Ifc.Customized;

namespace Autodesk.Aec.Ifc.Interop
{
    internal class OpMVBlockHelper
    {
        /// <summary>
        /// Takes the placement from fwObject itself, which is expected to be an FwProductBase. If
        /// that is null, it uses the first aggregation child that has one, and it throws when none
        /// is found. The chosen placement is measured against the import controller's current
        /// container placement, and the method returns a new FwPlacement built from the resulting
        /// location and axes.
        /// </summary>
        public static FwPlacement DeterminePlacementOfFwObject(FwObjectBase fwObject)
        {
            FwProductBase fwProductBase = fwObject as FwProductBase;
            FwObjectPlacement placement = fwProductBase.Placement;
            FwCoordinate relPlacement;

            // Only FwProductBase children are checked, in AggregationChildren order. The first
            // child with a non-null placement wins, so a parent without placement borrows its
            // first placed part's frame.
            if (placement is null)
            {
                foreach (FwObjectBase child in fwObject.AggregationChildren)
                {
                    if (child is FwProductBase)
                    {
                        FwProductBase childFwProductBase = child as FwProductBase;
                        placement = childFwProductBase.Placement;
                        if (!(placement is null))
                            break;
                    }
                }
            }

            // Still null after the child search: the error message carries the object's IFC line
            // number so the failing entity can be located in the source file.
            if (placement is null)
            {
                var s = string.Format(AecIfcInteropCommon.MSG_ERR_OBJECT_WITHOUT_PLACEMENT, fwObject.GetOdIfcLineNumber());
                throw new FwException(s);
            }

            relPlacement = placement.RelativePlacement;

            // With no container set, a world frame (origin 0,0,0 and unit X, Y, Z axes) is used
            // instead, so the placement is measured against the world.
            FwObjectPlacement containerPlacement = OpImportController.CurrentContainerPlacement;
            if (containerPlacement is null)
            {
                var Location = new FwPoint(0, 0, 0);
                var XDir = new FwVector(1.0, 0.0, 0.0);
                var YDir = new FwVector(0.0, 1.0, 0.0);
                var ZDir = new FwVector(0.0, 0.0, 1.0);
                containerPlacement = new FwPlacement(ref Location, ref XDir, ref YDir, ref ZDir);
            }

            // This value replaces the RelativePlacement read above; only the coordinate returned
            // here feeds the result.
            relPlacement = OpUtils.GetRelativePlacement(placement, containerPlacement);

            //Create the resulting placement.
            var loc = new FwPoint(relPlacement.Location);
            // Each axis is rebuilt from its three components into a new FwVector rather than
            // passed along as the object read from relPlacement.
            var xdir = new FwVector(relPlacement.XDir.X, relPlacement.XDir.Y, relPlacement.XDir.Z);
            var ydir = new FwVector(relPlacement.YDir.X, relPlacement.YDir.Y, relPlacement.YDir.Z);
            var zdir = new FwVector(relPlacement.ZDir.X, relPlacement.ZDir.Y, relPlacement.ZDir.Z);
            return new FwPlacement(ref loc, ref xdir, ref ydir, ref zdir);
        }

        /// <summary>
        /// Adds a new block table record with the given origin and returns its id after commit. The
        /// name comes from OpValidator: if it reports a name through exist_name, that name is used;
        /// otherwise the requested name is used as is.
        /// </summary>
        public static ObjectId CreateNewBlock(Database db, string name, Point3d blockOrigin)
        {
            ObjectId blkDefId;
            TransactionManager tm = db.TransactionManager;
            using (Transaction myT = tm.StartTransaction())
            {
                // Open the Block table for write
                BlockTable acBlkTbl;
                acBlkTbl = tm.GetObject(db.BlockTableId,
                    OpenMode.ForWrite, false) as BlockTable;
                // Create our new block table record...
                using (BlockTableRecord acBlkTblRec = new BlockTableRecord())
                {
                    {
                        // Starts empty so that an empty or null answer from ExistInDatabase
                        // selects the requested name in the branch below.
                        string exist_name = string.Empty;
                        OpValidator.GetInstance()
                            .ExistInDatabase(OpValidator.kType.kBlockDef,
                            name, out exist_name);
                        if (!string.IsNullOrEmpty(exist_name))
                        {
                            acBlkTblRec.Name = exist_name;
                        }
                        else
                        {
                            acBlkTblRec.Name = name;
                        }
                        // Set the insertion point for the block
                        acBlkTblRec.Origin = blockOrigin;
                        // Add the new block to the block table
                        blkDefId = acBlkTbl.Add(acBlkTblRec);
                        // Need to add the new block table record to the transaction manager
                        tm.AddNewlyCreatedDBObject(acBlkTblRec, true);
                        // Commit must come before the return; an AutoCAD transaction disposed
                        // without Commit is aborted, which would discard the new record.
                        myT.Commit();
                        return blkDefId;
                    }
                }
            }
        }

        /// <summary>
        /// Turns each body in bodylist into a mass element appended to the block table record
        /// blockId, all in one transaction. An empty list commits with no change, and an exception
        /// before Commit leaves none of the elements added.
        /// </summary>
        public static void SetBodyToBlockReference(Database db,
            ObjectId blockId, IList<Body> bodylist)
        {
            TransactionManager tm = db.TransactionManager;
            using (Transaction myT = tm.StartTransaction())
            {
                // Opened for write because entities are appended; blockId must name a
                // BlockTableRecord or the cast yields null.
                BlockTableRecord blkDef = tm.GetObject(blockId, OpenMode.ForWrite, false) as BlockTableRecord;

                foreach (Body body in bodylist)
                {
                    MassElement me;

                    me = new MassElement(); //Create an empty Mass Element.

                    me.SetToStandard(db);
                    me.SetDatabaseDefaults(db);
                    // The element is switched to an extruded-solid shape before SetBody, so the
                    // body is applied to an element already of that type.
                    me.ChangeTo(ShapeType.ExtrudedSolid);

                    me.SetBody(body, false);

                    // Each element goes through InteropUtils.SetColorToByBlock before it is
                    // appended to the block.
                    InteropUtils.SetColorToByBlock(me);

                    blkDef.AppendEntity(me);

                    // Registers the new element with the transaction right after AppendEntity;
                    // without this, the transaction would not take ownership of the new object on
                    // commit.
                    tm.AddNewlyCreatedDBObject(me, true);
                }

                myT.Commit();
            }
        }

        /// <summary>
        /// Single-body form of the method above, with the same steps in the same order, so changes
        /// to one should be mirrored in the other.
        /// </summary>
        public static void SetBodyToBlockReference(Database db, ObjectId blockId, Body body)
        {
            TransactionManager tm = db.TransactionManager;

            using (Transaction myT = tm.StartTransaction())
            {
                BlockTableRecord blkDef = tm.GetObject(blockId, OpenMode.ForWrite, false) as BlockTableRecord;

                MassElement me;

                me = new MassElement(); //Create an empty Mass Element.

                me.SetToStandard(db);
                me.SetDatabaseDefaults(db);

                me.ChangeTo(ShapeType.ExtrudedSolid);
                me.SetBody(body, false);

                InteropUtils.SetColorToByBlock(me);

                blkDef.AppendEntity(me);

                tm.AddNewlyCreatedDBObject(me, true);

                myT.Commit();
            }
        }

        /// <summary>
        /// Uses two transactions. The first adds an MV block reference to model space whose
        /// definition is a clone of the standard definition named sMVBlockName, placed by
        /// mvblockEcs. The commit lets the second transaction reopen the reference and its cloned
        /// definition by id. There, every view definition of every display representation is
        /// pointed at blockTableRecordId. Unlike CreateEmptyMVBlockDef, the name is not checked
        /// with OpValidator here.
        /// </summary>
        public static ObjectId CreateMVBlock(Database db,
            string sMVBlockName,
            Matrix3d mvblockEcs,
            ObjectId blockTableRecordId)
        {
            TransactionManager tm = db.TransactionManager;
            ObjectId mvblockRefId = new ObjectId();

            using (Transaction myT = tm.StartTransaction())
            {
                BlockTable bt = tm.GetObject(db.BlockTableId, OpenMode.ForRead, false) as BlockTable;

                BlockTableRecord space = tm.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite, false) as BlockTableRecord;

                MultiViewBlockReference mvbr = new MultiViewBlockReference();

                mvbr.SetToStandard(db);
                mvbr.SetDatabaseDefaults(db);

                // The standard MV block definition is read only as the template that CloneEntry
                // copies under the new name.
                ObjectId dictObjId = DictionaryMultiViewBlockDefinition.GetStandardDefinition(db);
                DictionaryRecord dictMVBlockDef = tm.GetObject(dictObjId, OpenMode.ForRead) as DictionaryRecord;

                DictionaryMultiViewBlockDefinition mvblockDef = new DictionaryMultiViewBlockDefinition(db);
                ObjectId cloneMvBlockDefId = mvblockDef.CloneEntry(dictMVBlockDef, sMVBlockName);

                mvbr.BlockDefId = cloneMvBlockDefId;

                // GeoEcs places and orients the reference; for example, Matrix3d.Identity puts it
                // at the world origin with world axes.
                mvbr.GeoEcs = mvblockEcs;

                space.AppendEntity(mvbr);
                tm.AddNewlyCreatedDBObject(mvbr, true);

                mvblockRefId = mvbr.ObjectId;
                myT.Commit();
            }

            // Works on the cloned definition and not the standard one, so redirecting the view
            // blocks here leaves the template untouched.
            using (Transaction myT = tm.StartTransaction())
            {
                MultiViewBlockReference cloneMVBlockRef = tm.GetObject(mvblockRefId, OpenMode.ForWrite) as MultiViewBlockReference;

                ObjectId cloneMVBlockDefId = cloneMVBlockRef.BlockDefId;

                MultiViewBlockDefinition cloneMVBlockDef = tm.GetObject(cloneMVBlockDefId, OpenMode.ForWrite) as MultiViewBlockDefinition;

                MultiViewBlockDisplayRepresentationDefinitionCollection col = cloneMVBlockDef.DisplayRepresentationDefinitions;

                foreach (MultiViewBlockDisplayRepresentationDefinition item in col)
                {
                    ObjectId displayRepresentationId = item.DisplayRepresentationId;
                    MultiViewBlockViewDefinitionCollection viewDefinitions = item.ViewDefinitions;

                    foreach (MultiViewBlockViewDefinition def in viewDefinitions)
                    {
                        def.BlockId = blockTableRecordId;
                    }
                }
                myT.Commit();
            }
            return mvblockRefId;
        }

        /// <summary>
        /// Clears the view-definition collection of every display representation definition. The MV
        /// block definition keeps its display representations but references no blocks until
        /// AddBlockDefToMVBlockDef fills them.
        /// </summary>
        public static void EmptyMvBlockDef(Database db, ObjectId mvBlockDefId)
        {
            TransactionManager tm = db.TransactionManager;

            using (Transaction myT = tm.StartTransaction())
            {
                MultiViewBlockDefinition cloneMVBlockDef =
                    tm.GetObject(mvBlockDefId, OpenMode.ForWrite) as MultiViewBlockDefinition;

                MultiViewBlockDisplayRepresentationDefinitionCollection col =
                    cloneMVBlockDef.DisplayRepresentationDefinitions;

                foreach (MultiViewBlockDisplayRepresentationDefinition item in col)
                {
                    ObjectId displayRepresentationId = item.DisplayRepresentationId;
                    MultiViewBlockViewDefinitionCollection viewDefinitions = item.ViewDefinitions;

                    viewDefinitions.Clear();
                }

                myT.Commit();
            }
        }

        /// <summary>
        /// Clones the standard MV block definition, under the name OpValidator reports if it
        /// reports one and under sMVBlockName otherwise, and commits. It then empties the clone in
        /// a separate transaction, which reopens the definition by the id committed here.
        /// </summary>
        public static ObjectId CreateEmptyMVBlockDef(Database db, string sMVBlockName)
        {
            TransactionManager tm = db.TransactionManager;
            ObjectId cloneMvBlockDefId;

            using (Transaction myT = tm.StartTransaction())
            {
                ObjectId dictObjId = DictionaryMultiViewBlockDefinition.GetStandardDefinition(db);
                DictionaryRecord dictMVBlockDef = tm.GetObject(dictObjId, OpenMode.ForRead) as DictionaryRecord;

                DictionaryMultiViewBlockDefinition mvblockDef = new DictionaryMultiViewBlockDefinition(db);

                string exist_name = string.Empty;
                OpValidator.GetInstance()
                    .ExistInDatabase(OpValidator.kType.kMVBlockDef,
                    sMVBlockName, out exist_name);
                if (!string.IsNullOrEmpty(exist_name))
                {
                    sMVBlockName = exist_name;
                }
                cloneMvBlockDefId = mvblockDef.CloneEntry(dictMVBlockDef, sMVBlockName);

                myT.Commit();
            }

            EmptyMvBlockDef(db, cloneMvBlockDefId);
            return cloneMvBlockDefId;
        }

        /// <summary>
        /// Creates the empty definition inside the open outer transaction. CreateEmptyMVBlockDef
        /// then runs nested transactions, whose commits become final only when the outer
        /// transaction commits. The new reference is placed in model space with mvblockEcs.
        /// </summary>
        public static ObjectId CreateEmptyMVBlockRef(Database db,
            string sMVBlockName,
            Matrix3d mvblockEcs)
        {
            TransactionManager tm = db.TransactionManager;
            ObjectId mvblockRefId;

            using (Transaction myT = tm.StartTransaction())
            {
                BlockTable bt = tm.GetObject(db.BlockTableId, OpenMode.ForRead, false) as BlockTable;

                BlockTableRecord space = tm.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite, false) as BlockTableRecord;

                MultiViewBlockReference mvbr = new MultiViewBlockReference();

                mvbr.SetToStandard(db);
                mvbr.SetDatabaseDefaults(db);

                ObjectId mvBlockDefId = CreateEmptyMVBlockDef(db, sMVBlockName);

                mvbr.BlockDefId = mvBlockDefId;

                mvbr.GeoEcs = mvblockEcs;

                space.AppendEntity(mvbr);

                tm.AddNewlyCreatedDBObject(mvbr, true);

                mvblockRefId = mvbr.ObjectId;

                myT.Commit();
            }

            return mvblockRefId;
        }

        /// <summary>
        /// Starts no transaction of its own, so a transaction must already be active when
        /// TransactionManager.GetObject is called. It resolves the reference's definition id and
        /// delegates to AddBlockDefToMVBlockDef.
        /// </summary>
        public static void AddBlockDefToMVBlockRef(Database db,
            ObjectId mvBlockRefId,
            ObjectId blockDefId)
        {
            TransactionManager tm = db.TransactionManager;
            MultiViewBlockReference mvBlockRef = tm.GetObject(mvBlockRefId, OpenMode.ForWrite) as MultiViewBlockReference;
            ObjectId mvBlockDefId = mvBlockRef.BlockDefId;
            AddBlockDefToMVBlockDef(db, mvBlockDefId, blockDefId);
        }

        /// <summary>
        /// Appends one new view definition per display representation definition, each pointing at
        /// blockDefId. Calls accumulate: two calls on an emptied definition leave every display
        /// representation with two view definitions, one per block.
        /// </summary>
        public static void AddBlockDefToMVBlockDef(Database db,
            ObjectId mvBlockDefId,
            ObjectId blockDefId)
        {
            TransactionManager tm = db.TransactionManager;
            using (Transaction myT = tm.StartTransaction())
            {
                MultiViewBlockDefinition mvBlockDef = tm.GetObject(mvBlockDefId,
                    OpenMode.ForWrite) as MultiViewBlockDefinition;

                MultiViewBlockDisplayRepresentationDefinitionCollection col =
                    mvBlockDef.DisplayRepresentationDefinitions;

                foreach (MultiViewBlockDisplayRepresentationDefinition item in col)
                {
                    ObjectId displayRepresentationId = item.DisplayRepresentationId;
                    MultiViewBlockViewDefinitionCollection viewDefinitions = item.ViewDefinitions;
                    MultiViewBlockViewDefinition viewDef = new MultiViewBlockViewDefinition();

                    viewDef.SetToStandard(db);
                    viewDef.SubSetDatabaseDefaults(db);

                    // SetAllViews(true) is applied before the block id is set and before the view
                    // definition is added to the collection.
                    viewDef.SetAllViews(true);

                    viewDef.BlockId = blockDefId;

                    viewDefinitions.Add(viewDef);
                }

                myT.Commit();
            }
        }

        /// <summary>
        /// Places a new reference to an existing definition in model space without cloning it, so
        /// several references can share one definition. The reference is positioned by mvblockEcs.
        /// </summary>
        public static ObjectId CreateMVBlockRefFromMVBlockDef(Database db, ObjectId mvBlockDefId, Matrix3d mvblockEcs)
        {
            TransactionManager tm = db.TransactionManager;
            ObjectId mvblockRefId = ObjectId.Null;

            using (Transaction myT = tm.StartTransaction())
            {
                BlockTable bt = tm.GetObject(db.BlockTableId, OpenMode.ForRead, false) as BlockTable;

                BlockTableRecord space = tm.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite, false) as BlockTableRecord;

                MultiViewBlockReference mvbr = new MultiViewBlockReference();

                mvbr.SetToStandard(db);
                mvbr.SetDatabaseDefaults(db);

                mvbr.BlockDefId = mvBlockDefId;

                mvbr.GeoEcs = mvblockEcs;

                space.AppendEntity(mvbr);

                tm.AddNewlyCreatedDBObject(mvbr, true);

                mvblockRefId = mvbr.ObjectId;

                myT.Commit();
            }

            return mvblockRefId;
        }

        /// <summary>
        /// Identity matrix, so the reference sits at the world origin with world axes.
        /// </summary>
        public static ObjectId CreateMVBlockRefFromMVBlockDef(Database db, ObjectId mvBlockDefId)
        {
            return CreateMVBlockRefFromMVBlockDef(db, mvBlockDefId, Matrix3d.Identity);
        }

        /// <summary>
        /// The first transaction reads the current name. It returns false with a warning if the id
        /// is not a MultiViewBlockDefinition, or returns false without one if the name is empty.
        /// The second transaction renames the entry through the definition dictionary, using the
        /// name OpValidator reports if it reports one. Any exception is logged and turned into
        /// false.
        /// </summary>
        public static bool RenameMvBlockDef(Database db,
            ObjectId mvBlockDefId,
            string sNewName)
        {
            TransactionManager tm = db.TransactionManager;

            try
            {
                string sOldName = string.Empty;
                using (Transaction myT = tm.StartTransaction())
                {
                    MultiViewBlockDefinition mvBlockDef = tm.GetObject(mvBlockDefId,
                        OpenMode.ForRead) as MultiViewBlockDefinition;

                    if (mvBlockDef != null)
                    {
                        sOldName = mvBlockDef.Name;
                    }
                    else
                    {
                        AppLogger.LogWarning(string.Format("Object id is not an MvBlock Def"));
                        // Returning here disposes the uncommitted transaction, which only read
                        // data, so nothing is lost.
                        return false;
                    }

                    myT.Commit();
                }

                if (string.IsNullOrEmpty(sOldName))
                {
                    return false;
                }

                using (Transaction myT = tm.StartTransaction())
                {
                    DictionaryMultiViewBlockDefinition mvblockDef = new DictionaryMultiViewBlockDefinition(db);

                    string exist_name = string.Empty;
                    OpValidator.GetInstance()
                        .ExistInDatabase(OpValidator.kType.kMVBlockDef,
                        sNewName, out exist_name);
                    if (!string.IsNullOrEmpty(exist_name))
                    {
                        sNewName = exist_name;
                    }
                    // Rename receives the open transaction so the dictionary change is committed
                    // with it.
                    mvblockDef.Rename(sOldName, sNewName, myT);

                    myT.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                AppLogger.LogWarning(string.Format("Fail to rename the MvBlock definition [{0}]", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Returns true at the first entity that is not skipped by OpObjectFilter's class-name test
        /// and is not a nested reference. A nested block or MV block reference counts only if its
        /// own contents do. An empty block, or one holding only filtered entities, gives false. For
        /// example, a block with one filtered entity and a nested reference whose block holds an
        /// unfiltered line gives true through the recursive call. ObjectId.GetObject needs an
        /// active top transaction.
        /// </summary>
        public static bool HasExportableObject(BlockReference blockRef)
        {
            BlockTableRecord block = blockRef.BlockTableRecord.GetObject(
                OpenMode.ForRead) as BlockTableRecord;

            foreach (ObjectId entId in block)
            {
                var ent = entId.GetObject(OpenMode.ForRead);

                string className = ent.GetRXClass().Name;
                // The filter is checked before the type tests, so a filtered reference is skipped
                // without recursing into it.
                if (OpObjectFilter.GetInstance().IsFiltered(className))
                    continue;

                if (ent is BlockReference)
                {
                    BlockReference subblockRef = ent as BlockReference;
                    if (subblockRef != null && HasExportableObject(subblockRef))
                    {
                        return true;
                    }
                }
                else if (ent is MultiViewBlockReference)
                {
                    MultiViewBlockReference subblockRef = ent as MultiViewBlockReference;
                    if (subblockRef != null && HasExportableObject(subblockRef))
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies the same per-entity rules to every block table record the MV block definition
        /// references. It returns true at the first hit in any of them and false if none has one.
        /// </summary>
        public static bool HasExportableObject(MultiViewBlockReference blockRef)
        {
            MultiViewBlockDefinition mvblockDef =
                blockRef.BlockDefId.GetObject(OpenMode.ForRead) as MultiViewBlockDefinition;

            foreach (ObjectId allRefObj in mvblockDef.GetAllBlocksReferenced())
            {
                BlockTableRecord block = allRefObj.GetObject(
                    OpenMode.ForRead) as BlockTableRecord;

                foreach (ObjectId entId in block)
                {
                    var ent = entId.GetObject(OpenMode.ForRead);

                    string className = ent.GetRXClass().Name;
                    if (OpObjectFilter.GetInstance().IsFiltered(className))
                        continue;

                    if (ent is BlockReference)
                    {
                        BlockReference subblockRef = ent as BlockReference;
                        if (subblockRef != null && HasExportableObject(subblockRef))
                        {
                            return true;
                        }
                    }
                    else if (ent is MultiViewBlockReference)
                    {
                        MultiViewBlockReference subblockRef = ent as MultiViewBlockReference;
                        if (subblockRef != null && HasExportableObject(subblockRef))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
