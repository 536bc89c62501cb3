/*
 * Translates slab entities between the drawing database and IFC framework objects, in both
 * directions. On export, the slab is read inside transactions and turned into an FwSlab with
 * placement, an extruded-area or shrink-wrap body, a style whose material layers are combined with
 * this instance's layer usage, properties and layer; void rings then become openings and fascia or
 * soffit bodies become separate proxies. On import, the ATF cache path is tried first and any
 * failure falls back to the QUALENIX framework path. Either path creates a style and a bare slab,
 * then applies profile or body geometry, openings as custom geometries, base thickness, placement,
 * attributes and presentation. The style-factory, validation and fingerprint members are callbacks
 * that let the style controllers create, match and reuse slab styles, sharing the last created
 * style name through a static field.
 */
using System;
using System.Collections.Generic;

using Autodesk.Aec.Geometry;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.Modeler;
using Autodesk.Aec.PropertyData.DatabaseServices;
using AecArch = Autodesk.Aec.Arch.DatabaseServices;
using AecDb = Autodesk.Aec.DatabaseServices;

using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Interop.res;
using Autodesk.Aec.Ifc.Customized;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Operator for a single slab. On export it wraps the drawing object and its transformation; on
    /// import it wraps a framework product or ATF cache node. It also implements the style factory,
    /// style validation and fingerprint interfaces so the controllers can call back into it for
    /// slab-specific style handling.
    /// </summary>
    internal class OpSlab : OpProductBase, IStyleFactoryAdapter, IValidateStyle, IStdStyleFactoryAdapter, IStyleFingerprintAdapter
    {
        #region ----- Private Variables -----
        /// <summary>
        /// Material layer usage built from the slab's sorted components while the representation is
        /// generated. Export later copies its axis, direction sense and offset onto the usage it
        /// attaches to the slab, so GenerateRepresentation must run before the style is read.
        /// CreateSlabComponents returns null for overlapping components, so this can be null.
        /// </summary>
        private FwMaterialSelect m_fwSlabComponents;
        /// <summary>
        /// Named-objects dictionary key under which slab styles are stored. It is used for style
        /// lookup by name, for storing unique names on ATF cache nodes, and for fingerprint naming.
        /// </summary>
        private readonly string SLABDICTIONARYKEY = "AEC_SLAB_STYLES";
        /// <summary>
        /// Static, so every slab operator in the run shares the name of the most recently created
        /// style. SimilarStyle refreshes that style's fingerprint before matching and writes back
        /// the name it picks for the next style to be created.
        /// </summary>
        private static string m_sLastCreatedStyle;
        /// <summary>
        /// Attribute property set name for slab instances. It is returned by
        /// IfcAttributePPSetString and passed to the attribute export and import calls.
        /// </summary>
        public static readonly string s_propIfcSlab = "IfcSlab";
        /// <summary>
        /// Property looked up in the attribute property set to carry the slab's predefined type;
        /// setAttributes reads it and getAttributes writes it.
        /// </summary>
        public static readonly string s_propDefPredefinedType = "PredefinedType";
        /// <summary>
        /// Attribute property set name for slab types, used when type attributes are exported from
        /// or imported into a slab style.
        /// </summary>
        public static readonly string s_propIfcSlabType = "IfcSlabType";

        /// <summary>
        /// Set during import before any geometry is read: true when the main body is extruded along
        /// plus or minus Z. It chooses between profile-based slab import and body-modifier import,
        /// enables ATF opening import, and lets non-standard slabs fall back to the material
        /// presentation.
        /// </summary>
        private bool IsStandard
        {
            get;
            set;
        }
#endregion
        #region ----- Constructor -----
        /// <summary>
        /// Export-side constructor. The transformation is later multiplied with the slab's geometry
        /// ECS to get the placement of the slab and of its fascia and soffit proxies.
        /// </summary>
        public OpSlab(ObjectId id, Matrix3d transformation)
            : base(id, transformation)
        {
        }

        /// <summary>
        /// Import-side constructor wrapping a framework product that was read from the IFC data.
        /// </summary>
        public OpSlab(FwProductBase obj)
            : base(obj)
        {
        }

        /// <summary>
        /// Property set name used by the base class for instance attributes.
        /// </summary>
        protected override string IfcAttributePPSetString()
        {
            return OpSlab.s_propIfcSlab;
        }
        /// <summary>
        /// Property set name used by the base class for type attributes.
        /// </summary>
        protected override string IfcTypeAttributePPSetString()
        {
            return OpSlab.s_propIfcSlabType;
        }
        #endregion

        #region ----- Override Methods -----
        /// <summary>
        /// Builds the framework slab for this drawing slab and, when generateFwObject is true,
        /// writes it along with its openings and fascia or soffit proxies. The work is split into
        /// two transactions: the first gathers geometry, style, properties and layer; the second,
        /// after Generate, emits the dependent objects.
        /// </summary>
        public override void Export(bool generateFwObject)
        {
            // A stopped controller means the run was cancelled, so return before FwObject is
            // created.
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }
            // Snapshot of the warning count, so the finally block can tell whether this object's
            // export added warnings and log a summary line for it.
            int previousWarningCount = AppLogger.GetMessageStackWarningCount();
            try
            {
                var elementName = GetNameFromAECObject(AecIfcInteropCommon.SLAB);
                var elementGUID = GetGUIDFromAECObject();
                FwSlab fwSlab = new FwSlab(ref elementGUID, ref elementName);
                fwSlab.Description = GetDescriptionFromAECObject();
                fwSlab.ObjectType = GetIfcObjectTypeFromAECObject();
                // Starts as NOTDEFINED; the attribute export below goes through setAttributes,
                // which may replace it with the predefined type read from the property set.
                fwSlab.SlabInstanceType = enumSlabInstanceType.NOTDEFINED;
                // The slab is contained by the spatial element already built for this operator's
                // container.
                fwSlab.Container = Container.FwObject as FwSpatialElementBase;
                // FwObject must be assigned before placement and representation are generated,
                // because those methods write into it.
                FwObject = fwSlab;

                Database thisDrawingDatabase = AcadObjectId.Database;
                TransactionManager transactionManager = thisDrawingDatabase.TransactionManager;
                using (Transaction transaction = transactionManager.StartTransaction())
                {
                    // The cast result is not checked; a non-slab object would fail on the next
                    // line and be caught below as a general exception.
                    Slab aecSlab = transactionManager.GetObject(AcadObjectId, OpenMode.ForRead) as Slab;
                    // Copies the base thickness onto the framework slab.
                    fwSlab.BaseThickness = aecSlab.BaseThickness;
                    fwSlab.BaseThickness = aecSlab.BaseThickness;
                    // Placement comes before the representation because CalculateInterference
                    // converts FwObject.Placement into a matrix to place the interfering bodies.
                    GeneratePlacement(aecSlab);
                    // Chooses an extruded or BREP body and, as a side effect, fills
                    // m_fwSlabComponents, which the style block below reads.
                    GenerateRepresentation(aecSlab);

                    // The key combines the style id with the slab itself. The style controller
                    // resolves the framework style for that key, and this operator is passed along
                    // as the factory adapter.
                    OpKeySlabStyleExport slabStyleKey = new OpKeySlabStyleExport(aecSlab.StyleId, aecSlab);
                    FwStyleBase style = OpStyleController.GetInstance().GetFwStyle(slabStyleKey, this);
                    FwObject.Style = style;
                    if (style is FwSlabStyle)
                    {
                        FwSlabStyle slabStyle = style as FwSlabStyle;
                        // A style with a layer list gets an instance-level usage. The usage shares
                        // the style's layer set but takes axis, direction sense and offset from
                        // this slab's own components.
                        if (slabStyle.LayerList != null)
                        {
                            FwMaterialLayerSet matLayerSet = slabStyle.LayerList.MaterialLayerSet;
                            enumMaterialLayerSetAxis axis = m_fwSlabComponents.Axis;
                            enumDirectionSense ds = m_fwSlabComponents.DirectionSense;
                            FwMaterialSelect matLayerSetUsage = new FwMaterialSelect(ref matLayerSet, ref axis, ref ds, m_fwSlabComponents.Offset);
                            if (FwObject is FwSlab)
                            {
                                FwSlab fwSlabCast = FwObject as FwSlab;
                                fwSlabCast.MaterialComponents = matLayerSetUsage;
                            }
                        }
                    }
                    // Exports the instance attribute property set; the overridden setAttributes
                    // maps the predefined type onto fwSlab.SlabInstanceType.
                    this.ExportAttributes(s_propIfcSlab, aecSlab, FwObject);
                    OpPropertySetsExporter psetExporter = new OpPropertySetsExporter(aecSlab, FwObject);
                    psetExporter.Export();
                    // The drawing layer is mapped through the layer controller so each layer
                    // becomes a single shared framework layer.
                    FwObject.Layer = OpLayerController.GetInstance().GetFwLayer(aecSlab.LayerId, this);


                    // Commit here so that presentation lookup and Generate run outside the reading
                    // transaction.
                    transaction.Commit();
                }

                bool isNoneUnit;
                // GetPresentation also reports through isNoneUnit whether the presentation's unit
                // is none.
                FwGeneralPresentation pres = GetPresentation(out isNoneUnit);
                bool hasMaterial = FwObject.HasMaterial();
                bool hasRepr = true;
                // A missing body or a clipping body counts as no representation.
                if (null == FwObject.BodyRepresentation || enumRepresentationType.Clipping == FwObject.BodyRepresentation.RepresentationType)
                    hasRepr = false;
                // This condition equals "not (has body, has material and unit is none)". Only a
                // real body with a material and a none-unit presentation skips the object
                // presentation; in every other case it is attached.
                if (!hasRepr || (hasRepr && !hasMaterial) || (hasRepr && hasMaterial && !isNoneUnit))
                    FwObject.ObjectPresentation = pres;


                // The slab is generated before its openings and fascia or soffit proxies, which
                // the second transaction creates and generates.
                if (generateFwObject)
                {
                    FwObject.Generate();
                }

                // Second transaction: the slab is reopened because the first transaction has
                // already been disposed.
                using (Transaction transaction = transactionManager.StartTransaction())
                {
                    Slab aecSlab = transactionManager.GetObject(AcadObjectId, OpenMode.ForRead) as Slab;
                    FwRepresentation repr = FwObject.BodyRepresentation;
                    // Openings are emitted only for a real, non-clipping body.
                    // GenerateOpeningObjects itself also returns early when the slab has custom
                    // geometries.
                    if (null != repr && enumRepresentationType.Clipping != repr.RepresentationType)
                    {
                        GenerateOpeningObjects(aecSlab, generateFwObject);
                    }
                    // Fascia and soffit proxies are attempted for every slab; each type with no
                    // bodies produces nothing.
                    GenerateFasciaAndSoffit(aecSlab, generateFwObject);
                    transaction.Commit();
                }
            }
            catch (System.IO.IOException e)
            {
                // IO, out-of-memory and external errors abort the whole operation through
                // AbortOperation. The framework and general handlers below only log, so the run
                // moves on to the next object.
                OpLogger.LogAppException(this, e);
                // There is nothing we can do here we need to bring the exporter down. As there is no connection to the input file any longer.
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
            }
            catch (OutOfMemoryException e)
            {
                OpLogger.LogAppException(this, e);
                // There is nothing we can do here we need to bring the exporter down. As running with small amount of memory we cannot guaranty data consistency.
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
            }
            catch (System.Runtime.InteropServices.ExternalException e)
            {
                OpLogger.LogAppException(this, e);
                // There is nothing we can do here we need to bring the exporter down. As writing to file may got corrupt we cannot guaranty data consistensy.
                AbortOperation(ControllerState.Error, ControllerSubState.Undefined);
            }
            catch (FwException e)
            {
                OpLogger.LogAppException(this, e);
                // The message names the operator type and the drawing object id so the failing
                // slab can be found.
                string errorString = string.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_EXCEPTION, "OpSlab", AcadObjectId);
                errorString += Environment.NewLine;
                OpLogger.LogAppError(this, errorString);
            }
            catch (Exception e)
            {
                OpLogger.LogAppException(this, e);
                string errorString = string.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_SYSTEM_EXCEPTION, "OpSlab", AcadObjectId);
                errorString += Environment.NewLine;
                OpLogger.LogAppError(this, errorString);
            }
            finally
            {
                // Runs on every exit path, including the cancelled-by-error ones, and adds one
                // summary warning if any warning was logged while this slab was exported.
                if (previousWarningCount != AppLogger.GetMessageStackWarningCount())
                {
                    string errorString = string.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_WARNING, "OpSlab", AcadObjectId);
                    errorString += Environment.NewLine;
                    OpLogger.LogAppWarning(this, errorString);
                }
            }
        }
        #endregion

        #region ----- Private and Protected Methods -----
        // To get the material of the given slab component
        private static ObjectId GetComponentMaterialId(Slab slab, SlabStyleComponent component)
        {
            // A per-instance material override for this component takes precedence. The first
            // OverrideMaterialAssignment whose ComponentId equals the component's id wins; if none
            // matches, the style component's own material is used. For example, an override with
            // ComponentId 2 replaces the material only for the component whose Id is 2.
            ObjectId componentMaterial = ObjectId.Null;
            foreach (AecDb.Override o in slab.Overrides)
            {
                if (o is AecDb.OverrideMaterialAssignment)
                {
                    AecDb.OverrideMaterialAssignment oma = o as AecDb.OverrideMaterialAssignment;
                    if (null != oma && oma.ComponentId == component.Id)
                    {
                        componentMaterial = oma.MaterialId;
                        break;
                    }
                }
            }
            if (componentMaterial == ObjectId.Null)
                componentMaterial = component.MaterialId;
            return componentMaterial;
        }

        /// <summary>
        /// Selects whether the edge helpers work on fascia or soffit data.
        /// </summary>
        protected enum enumFasciaOrSoffit
        {
            kFascia,
            kSoffit
        }

        /// <summary>
        /// Display component name for fascia, compared against names passed to
        /// GetMaterialInformation and used as the proxy type.
        /// </summary>
        protected string DisplayComponentFasciaName
        {
            get
            {
                return CmSlabHelper.FasciaDispCompName();
            }
        }

        /// <summary>
        /// Display component name for soffit, used the same way as the fascia name.
        /// </summary>
        protected string DisplayComponentSoffitName
        {
            get
            {
                return CmSlabHelper.SoffitDispCompName();
            }
        }

        /// <summary>
        /// Boundary display component name at index 0 of the slab's style. An invalid object id, a
        /// non-slab object or an empty result all fall back to the name resolved with a null style
        /// id.
        /// </summary>
        protected override string DominantComponentName
        {
            get
            {
                int componentIndex = 0;
                if (!OpUtils.IsValidObjectId(AcadObjectId))
                {
                    return CmSlabHelper.BoundaryDispCompNameAt(ObjectId.Null, componentIndex);
                }
                string componentName = string.Empty;
                Database db = AcadObjectId.Database;
                TransactionManager tm = db.TransactionManager;
                using (Transaction trx = tm.StartTransaction())
                {
                    Slab aecSlab = tm.GetObject(AcadObjectId, OpenMode.ForRead) as Slab;
                    if (null != aecSlab)
                    {
                        componentName = CmSlabHelper.BoundaryDispCompNameAt(aecSlab.StyleId, componentIndex);
                    }
                    trx.Commit();
                }

                if (string.IsNullOrEmpty(componentName))
                {
                    componentName = CmSlabHelper.BoundaryDispCompNameAt(ObjectId.Null, componentIndex);
                }

                return componentName;
            }
        }
        // Get the style Id of the given object
        public override ObjectId GetStyleId()
        {
            ObjectId styleId = ObjectId.Null;
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            using (Transaction trx = tm.StartTransaction())
            {
                Slab aecSlab = tm.GetObject(AcadObjectId, OpenMode.ForRead) as Slab;
                if (null != aecSlab)
                {
                    styleId = aecSlab.StyleId;
                }
                trx.Commit();
            }
            return styleId;
        }

        // Get material information
        protected override MaterialInformation GetMaterialInformation(string displayComponentName)
        {
            MaterialInformation materialInfo = null;
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            using (Transaction trx = tm.StartTransaction())
            {
                Slab aecSlab = tm.GetObject(AcadObjectId, OpenMode.ForRead) as Slab;
                if (null != aecSlab)
                {
                    SlabStyle aecStyle = tm.GetObject(aecSlab.StyleId, OpenMode.ForRead) as SlabStyle;
                    // The fascia and soffit branch uses only the first edge material found; the
                    // other edges are ignored here.
                    if (displayComponentName.Equals(DisplayComponentFasciaName) || displayComponentName.Equals(DisplayComponentSoffitName))
                    {
                        ObjectId materialId = ObjectId.Null;
                        if (displayComponentName.Equals(DisplayComponentFasciaName))
                        {
                            var fascias = GetFasciaOrSoffitMaterials(aecSlab, enumFasciaOrSoffit.kFascia);
                            if (fascias.Count != 0)
                            {
                                // We only handle one instance at a time
                                materialId = fascias[0];
                            }
                        }
                        else if (displayComponentName.Equals(DisplayComponentSoffitName))
                        {
                            var soffits = GetFasciaOrSoffitMaterials(aecSlab, enumFasciaOrSoffit.kSoffit);
                            if (soffits.Count != 0)
                            {
                                // We only handle one instance at a time
                                materialId = soffits[0];
                            }
                        }

                        // An empty material list leaves materialId as Null, so no information is
                        // returned.
                        if (OpUtils.IsValidObjectId(materialId))
                        {
                            // only one
                            AecDb.MaterialDefinition aecMaterial = tm.GetObject(materialId, OpenMode.ForRead) as AecDb.MaterialDefinition;
                            if (null != aecMaterial)
                            {
                                materialInfo = InteropUtils.GetMaterialInformation(aecMaterial);
                            }
                        }
                    }
                    else
                    {
                        // Fascia and soffit materials are kept in the native way on the slab edge styles.
                        for (int i = 0; i < aecStyle.Components.Count; ++i)
                        {
                            SlabStyleComponent aecComponent = aecStyle.Components[i];
                            string componentName = GetComponentDisplayName(i);
                            // Prefix match with ordinal comparison: the first component whose
                            // generated name starts with the requested name wins. For example,
                            // "Boundary 1" matches component 0 before "Boundary 10" at index 9 is
                            // reached.
                            if (componentName.StartsWith(displayComponentName, StringComparison.Ordinal))
                            {
                                // We cannot find the exact string within the key word.
                                // ex. there is Perimeter Fascia, Layer1
                                //	   and     Soffits, Layer1
                                // if it shows "Soffit, Layer", you cannot find the string.
                                ObjectId componentMaterialId = GetComponentMaterialId(aecSlab, aecStyle.Components[i]);
                                AecDb.MaterialDefinition aecMaterial = tm.GetObject(componentMaterialId, OpenMode.ForRead) as AecDb.MaterialDefinition;
                                materialInfo = InteropUtils.GetMaterialInformation(aecMaterial);
                                break;
                            }
                        }
                    }
                }
                trx.Commit();
            }
            return materialInfo;
        }

        /// <summary>
        /// One-based display name: an index of 2 gives "Boundary 3".
        /// </summary>
        private string GetComponentDisplayName(int componentIdx)
        {
            return string.Format("Boundary {0}", (componentIdx + 1));
        }

        /// <summary>
        /// Returns one material id per edge whose edge style has the requested feature, in edge
        /// order, so list positions skip edges without that feature. Overrides on the slab take
        /// precedence over the edge style's material. A null slab or face gives an empty list.
        /// </summary>
        protected IList<ObjectId> GetFasciaOrSoffitMaterials(SlabBase aecSlab, enumFasciaOrSoffit type)
        {
            IList<ObjectId> matIds = new List<ObjectId>();
            if (null == aecSlab)
            {
                return matIds;
            }

            // Override materials keyed by an edge-group index derived from the override's location
            // id.
            IDictionary<int, ObjectId> customizedFasciaOverrides = new Dictionary<int, ObjectId>();
            // Overrides with a location id at or above this base are treated as edge overrides and
            // keyed by location id minus the base; for example, location 23 gives key 2. Component
            // 1 selects fascia and component 2 selects soffit. A later override with the same key
            // replaces an earlier one.
            int overrideLocationIdOfFasciS = 21;   // A unknown representation --overrideType: 523 componentId: 1 locationId: 21 --> FASCIA
            foreach (AecDb.Override o in aecSlab.Overrides)
            {
                if (o is AecDb.OverrideMaterialAssignment)
                {
                    AecDb.OverrideMaterialAssignment oma = o as AecDb.OverrideMaterialAssignment;
                    if (null != oma && oma.LocationId >= overrideLocationIdOfFasciS)
                    {
                        if (type == enumFasciaOrSoffit.kFascia && oma.ComponentId == 1)
                        {
                            customizedFasciaOverrides[oma.LocationId - overrideLocationIdOfFasciS] = oma.MaterialId;
                        }
                        else if (type == enumFasciaOrSoffit.kSoffit && oma.ComponentId == 2)
                        {
                            customizedFasciaOverrides[oma.LocationId - overrideLocationIdOfFasciS] = oma.MaterialId;
                        }
                    }
                }
            }

            // Without a face there are no edges to read materials from.
            SlabFace face = aecSlab.Face;
            if (null == face)
            {
                return matIds;
            }

            // Maps each edge style to the index of the first edge that uses it. Edges sharing a
            // style therefore look up overrides under that first index; for example, if edges 0
            // and 3 share style S, both use key 0.
            IDictionary<ObjectId, int> fasciaOrSoffitWithoutCustomizedMaterials = new Dictionary<ObjectId, int>();
            int count = face.EdgeCount;
            for (int i = 0; i < count; ++i)
            {
                SlabEdge edge = face.EdgeAt(i);
                ObjectId edgeStyleId = edge.StyleId;
                // Edges without a valid style or with a non-slab-edge style contribute nothing.
                if (!OpUtils.IsValidObjectId(edgeStyleId))
                {
                    continue;
                }
                // Opens the edge style through the caller's active transaction.
                DBObject edgeObject = edgeStyleId.GetObject(OpenMode.ForRead);
                if (!(edgeObject is SlabEdgeStyle))
                {
                    continue;
                }

                SlabEdgeStyle edgeStyle = edgeObject as SlabEdgeStyle;
                if (null == edgeStyle)
                {
                    continue;
                }

                int index;
                if (!fasciaOrSoffitWithoutCustomizedMaterials.TryGetValue(edgeStyleId, out index))
                {
                    fasciaOrSoffitWithoutCustomizedMaterials[edgeStyleId] = i;
                    index = i;
                }

                ObjectId materialId;
                // Export Fascia Material
                if (type == enumFasciaOrSoffit.kFascia)
                {
                    // Only edges whose style actually has a fascia add an entry, using the
                    // override material when one is keyed under the edge's group index.
                    if (edgeStyle.HasFascia)
                    {
                        if (customizedFasciaOverrides.TryGetValue(index, out materialId))
                        {
                            matIds.Add(materialId);
                        }
                        else
                        {
                            matIds.Add(edgeStyle.FasciaMaterialId);
                        }
                    }
                }
                // Export Soffit Material
                if (type == enumFasciaOrSoffit.kSoffit)
                {
                    // Same rule for soffits, using the soffit overrides collected above.
                    if (edgeStyle.HasSoffit)
                    {
                        if (customizedFasciaOverrides.TryGetValue(index, out materialId))
                        {
                            matIds.Add(materialId);
                        }
                        else
                        {
                            matIds.Add(edgeStyle.SoffitMaterialId);
                        }
                    }
                }
            }

            return matIds;
        }
        // Generate Representation for standard slab, slab with correctly aligned Custom geometry (interference)
        private void GenerateRepresentation(Slab aecSlab)
        {
            bool bHasOverlappedComponents = false;
            m_fwSlabComponents = CreateSlabComponents(aecSlab, out bHasOverlappedComponents, false);
            SlabInterferenceCollection aecSlabInterferencesAdded = aecSlab.Interferences;
            // Interference subtraction is not attempted on the extrusion when exporting to the
            // standard; the BREP already reflects it.
            if (0 != aecSlabInterferencesAdded.Count && OpConfiguration.ExportToStandard)
            {
                GenerateBREPRepresentation(aecSlab);
                return;
            }
            // Extrusion requires no custom geometries, zero edge angles, no edge overhang, no
            // sloped plumb-cut edges, and no overlapping components.
            if (aecSlab.CustomGeometries.Count == 0 && IsNormalExtrudeAreaSlab(aecSlab) && !bHasOverlappedComponents)
            {
                GenerateExtrudeSolidRepresentation(aecSlab);
                return;
            }

            GenerateBREPRepresentation(aecSlab);
        }

        /// <summary>
        /// Extrudes the slab outline along local Z. Void rings are skipped here because
        /// GenerateOpeningObjects exports them as separate openings.
        /// </summary>
        private void GenerateExtrudeSolidRepresentation(Slab aecSlab)
        {
            Profile aecProf = aecSlab.Face.GetProfile();
            double depth, offset;
            // Depth spans all components and the offset is the lowest component edge offset, so
            // the solid runs from z = offset to z = offset + depth in the slab's placement frame.
            GetThicknessAndOffset(aecSlab, out depth, out offset);
            int ringcount = aecProf.RingCount;

            IList<FwProfile> slabProfiles = null;
            Profile slabprof = new Profile();
            foreach (Ring ring in aecProf.Rings)
            {
                if (ring.IsVoid)
                {
                    continue;
                }

                // All solid rings are accumulated into one profile; CreateProfile is called again
                // after each ring, and slabProfiles keeps the result built from every solid ring
                // added so far.
                slabprof.AddRing(ring.Clone() as Ring);

                slabProfiles = OpGeometryFactory.GetInstance().CreateProfile(slabprof);
            }
            IList<FwGeometry> frameworkBodyElements = new List<FwGeometry>();
            foreach (FwProfile profile in slabProfiles)
            {
                if (null == profile)
                {
                    // A null profile is skipped with a warning instead of failing the whole body.
                    OpLogger.LogAppWarning(this, "Profile not returned");
                    continue;
                }
                FwVector extrudeDir = new FwVector(0, 0, depth);
                // Local Z placement at the component offset; for example, an offset of -0.1 and a
                // depth of 0.3 give a solid from -0.1 to 0.2.
                FwCoordinate pos = new FwCoordinate(new FwPoint(0, 0, offset), new FwVector(1, 0, 0), new FwVector(0, 1, 0), new FwVector(0, 0, 1));
                FwExtrudedAreaSolid fwslabEx = new FwExtrudedAreaSolid(extrudeDir, pos, profile);
                frameworkBodyElements.Add(fwslabEx as FwGeometry);
            }

            // Interfering entities are subtracted from each extrusion before the list becomes the
            // body.
            frameworkBodyElements = CalculateInterference(aecSlab, frameworkBodyElements);
            FwRepresentation repr = new FwRepresentation("Body");
            repr.GeometryList = frameworkBodyElements;
            // GeoRep is replaced by a new list that holds only this Body representation.
            FwObject.GeoRep = new List<FwRepresentation>();
            FwObject.GeoRep.Add(repr);
            SlabFace testSlabFace1 = aecSlab.OffsetTrueCurveFace;
            SlabFace testSlabFace2 = aecSlab.OffsetFace;
            SlabFace mySlabFace = aecSlab.Face;
        }

        /// <summary>
        /// Subtracts every interference body from every solid in the list. Non-solid items are
        /// dropped from the result, while the input list comes back unchanged when there are no
        /// interferences or none produced a body. With two interferences I1 and I2, solid A becomes
        /// (A - I1) - I2 as nested CSG solids.
        /// </summary>
        protected IList<FwGeometry> CalculateInterference(SlabBase aecSlabBase, IList<FwGeometry> extrusionList)
        {
            SlabInterferenceCollection aecSlabInterferences = aecSlabBase.Interferences;
            if (aecSlabInterferences.Count == 0)
            {
                return extrusionList;
            }
            // Interference bodies are built relative to this slab's placement so that they line up
            // with the extrusion.
            Matrix3d coord3dTransform = OpUtils.FwCoordToAcadMatrix3d(FwObject.Placement.RelativePlacement);
            IList<FwGeometry> interferenceBodyList = new List<FwGeometry>();
            foreach (SlabInterference slabInterference in aecSlabInterferences)
            {
                // Each interference entity contributes the geometry of its own body
                // representation; entities with no body are skipped.
                var repr = GetBodyRepresentation(slabInterference.EntityId, coord3dTransform, HostApplicationServices.WorkingDatabase, Container);
                if (null != repr)
                {
                    foreach (FwGeometry geometry in repr.GeometryList)
                    {
                        interferenceBodyList.Add(geometry);
                    }
                }
            }
            if (interferenceBodyList.Count == 0)
            {
                return extrusionList;
            }
            IList<FwGeometry> csgList = new List<FwGeometry>();
            foreach (FwGeometry fwGeo in extrusionList)
            {
                FwSolid fwSolid = fwGeo as FwSolid;
                if (fwSolid != null)
                {
                    foreach (FwSolid interferencecombination in interferenceBodyList)
                    {
                        // Each subtraction wraps the previous result, so the order follows the
                        // interference collection.
                        fwSolid = new FwCSGSolid(fwSolid, interferencecombination, enumCSGOperator.Subtract);
                    }
                    csgList.Add(fwSolid);
                }
            }

            return csgList;
        }
        /// <summary>
        /// Uses the shrink-wrap body as a faceted BREP. If that conversion returns null, the body
        /// is read from the display stream at the slab's placement instead. When neither yields
        /// geometry an FwException is thrown, which Export logs without aborting the run. The Body
        /// representation is appended to the existing GeoRep.
        /// </summary>
        private void GenerateBREPRepresentation(Slab aecSlab)
        {
            FwRepresentation repr = new FwRepresentation("Body");

            Body testBody = aecSlab.GetShrinkWrapBody(true, false, false, true, true);
            FwGeometry shrinkWrapBody = CmStream.CreateFwGeometryFromAModelerBody(testBody);
            if (null != shrinkWrapBody)
            {
                repr.GeometryList.Add(shrinkWrapBody);
            }
            else
            {
                // The same product of transformation and geometry ECS that GeneratePlacement uses,
                // so the stream geometry shares the slab's frame.
                Matrix3d geoTransform = m_transformation.PostMultiplyBy(aecSlab.GeoEcs);
                FwCoordinate placement = OpUtils.AcadCoord3dToFwCoord(geoTransform.CoordinateSystem3d);
                IList<FwGeometry> repBody = CmStream.GetBody(this.AcadObjectId, OpObjectConfigManager.GetInstance().DispRepSetId, placement);
                if (repBody.Count == 0)
                {
                    string errorString = string.Format(AecIfcInteropCommon.MSG_ERR_NO_GEOMETRY_FROM_STREAM, AcadObjectId);
                    throw new FwException(errorString);
                }
                repr.GeometryList = repBody;
            }
            FwObject.GeoRep.Add(repr);
        }

        /// <summary>
        /// Places the slab at transformation times geometry ECS, relative to the container's
        /// framework product. Must run before GenerateRepresentation, because interference
        /// subtraction reads this placement.
        /// </summary>
        private void GeneratePlacement(Slab aecSlab)
        {
            Matrix3d geoTransform = m_transformation * aecSlab.GeoEcs;
            FwCoordinate relPlacement = OpUtils.AcadCoord3dToFwCoord(geoTransform.CoordinateSystem3d);
            FwProductBase parent = Container.FwObject as FwProductBase;
            FwObject.Placement = new FwPlacement(ref relPlacement, ref parent);
        }

        /// <summary>
        /// Turns each void ring of the slab face into its own opening element attached to the
        /// framework slab. Slabs with custom geometries are skipped, because their body is already
        /// clipped.
        /// </summary>
        private void GenerateOpeningObjects(Slab aecSlab, bool generateFwObject)
        {
            if (null == aecSlab)
            {
                return;
            }
            ;
            if (0 != aecSlab.CustomGeometries.Count)  // With clipping
            {
                return;
            }
            IList<FwProfile> profiles = null;
            // The face profile holds both the outline and the hole rings; only void rings are used
            // here.
            Profile aecProf = aecSlab.Face.GetProfile();
            Point2d cog2d1 = aecProf.CenterOfGravity;
            foreach (Ring ring in aecProf.Rings)
            {
                if (ring.IsVoid)
                {
                    // The hole ring is cloned and marked solid so it can serve as the profile of
                    // the opening's extrusion.
                    Profile curRingProf = new Profile();
                    Ring tmpring = ring.Clone() as Ring;
                    tmpring.IsVoid = false;
                    curRingProf.AddRing(tmpring);

                    Point2d cog2d;
                    // The ring is moved so its centre of gravity sits at the origin; the centre is
                    // then used as the opening's placement. For example, a ring centred at (4, 2)
                    // is shifted by (-4, -2) and the opening is placed at (4, 2, 0).
                    cog2d = curRingProf.CenterOfGravity;
                    Vector2d trans = new Vector2d(-cog2d.X, -cog2d.Y);
                    curRingProf.TranslateBy(trans);

                    profiles = OpGeometryFactory.GetInstance().CreateProfile(curRingProf);


                    FwRepresentation repr = new FwRepresentation("Body");
                    repr.GeometryList = new List<FwGeometry>();

                    foreach (FwProfile profile in profiles)
                    {
                        if (null == profile)
                        {
                            OpLogger.LogAppWarning(this, "Profile not returned");
                            continue;
                        }
                        // The opening extrudes three times the base thickness, starting one
                        // thickness below the slab's local origin. With a thickness of 0.2 it
                        // spans z from -0.2 to 0.4.
                        FwVector extrudeDir = new FwVector(0, 0, aecSlab.BaseThickness * 3.0);
                        FwCoordinate pos = new FwCoordinate(new FwPoint(0, 0, -aecSlab.BaseThickness), new FwVector(1, 0, 0), new FwVector(0, 1, 0), new FwVector(0, 0, 1));
                        FwExtrudedAreaSolid extEx = new FwExtrudedAreaSolid(extrudeDir, pos, profile);
                        repr.GeometryList.Add(extEx as FwGeometry);
                    }

                    string objType = AecIfcInteropCommon.OPENING;
                    // The GUID is generated from the slab's object id.
                    string guid = OpGuidGenerator.GenerateGUID(AcadObjectId);
                    FwOpening fop = new FwOpening(ref guid, ref objType);
                    fop.GeoRep = new List<FwRepresentation>();
                    fop.GeoRep.Add(repr);
                    // The opening is placed relative to the framework slab, not to the container.
                    FwProductBase parent = FwObject;
                    FwCoordinate relPlacement = new FwCoordinate(new FwPoint(cog2d.X, cog2d.Y, 0.0), new FwVector(1.0, 0.0, 0.0), new FwVector(0.0, 1.0, 0.0), new FwVector(0.0, 0.0, 1.0));
                    fop.Placement = new FwPlacement(ref relPlacement, ref parent);
                    // Generating here writes the opening right away, after the slab itself has
                    // been generated in Export.
                    if (generateFwObject)
                    {
                        fop.Generate();
                    }

                    FwSlab fwSlab = FwObject as FwSlab;
                    // Registers the opening on the slab so the slab-opening relation is part of
                    // the export.
                    fwSlab.AddOpening(fop);

                    // For generate different opening object, we clear the list to get new profile list.
                    profiles.Clear();
                }
            }
        }

        /// <summary>
        /// Converts every fascia body and then every soffit body of the slab into framework
        /// geometry in one flat list. Null bodies and failed conversions are skipped. The object is
        /// opened through the working database.
        /// </summary>
        public IList<FwGeometry> GetFasciaAndSoffitGeometry()
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            IList<FwGeometry> faS = new List<FwGeometry>();
            using (Transaction trx = tm.StartTransaction())
            {
                SlabBase aecBase = tm.GetObject(AcadObjectId, OpenMode.ForRead) as SlabBase;
                BodyCollection aecBodyCollectionFascia = aecBase.FasciaBodies;
                foreach (Body aecBody in aecBodyCollectionFascia)
                {
                    if (null == aecBody)
                    {
                        continue;
                    }
                    FwGeometry geo = CmStream.CreateFwGeometryFromAModelerBody(aecBody);
                    if (null != geo)
                    {
                        faS.Add(geo);
                    }
                }
                // Soffit
                aecBodyCollectionFascia = aecBase.SoffitBodies;
                foreach (Body aecBody in aecBodyCollectionFascia)
                {
                    if (null == aecBody)
                    {
                        continue;
                    }
                    FwGeometry geo = CmStream.CreateFwGeometryFromAModelerBody(aecBody);
                    if (null != geo)
                    {
                        faS.Add(geo);
                    }
                }
                trx.Commit();
            }

            return faS;
        }

        /// <summary>
        /// Fascia first, then soffit; each call may create one building element proxy.
        /// </summary>
        protected void GenerateFasciaAndSoffit(SlabBase aecSlab, bool generateFwObject)
        {
            GenerateFasciaAndSoffitWorker(aecSlab, enumFasciaOrSoffit.kFascia, generateFwObject);
            GenerateFasciaAndSoffitWorker(aecSlab, enumFasciaOrSoffit.kSoffit, generateFwObject);
        }

        /// <summary>
        /// Collects all bodies of one type into a single Body representation and emits it as a
        /// building element proxy, named FASCIA or SOFFIT, placed like the slab. Bodies get a
        /// surface colour when a material exists at the same position in the material list.
        /// </summary>
        private void GenerateFasciaAndSoffitWorker(SlabBase aecSlab, enumFasciaOrSoffit type, bool generateFwObject)
        {
            if (null == aecSlab)
            {
                return;
            }
            BodyCollection bodyCollection = null;
            string proxyName = string.Empty;
            string proxyType = string.Empty;
            if (type == enumFasciaOrSoffit.kFascia)
            {
                bodyCollection = aecSlab.FasciaBodies;
                proxyName = "FASCIA";
                proxyType = DisplayComponentFasciaName;

            }
            else if (type == enumFasciaOrSoffit.kSoffit)
            {
                bodyCollection = aecSlab.SoffitBodies;
                proxyName = "SOFFIT";
                proxyType = DisplayComponentSoffitName;
            }
            else { return; }

            // Materials are paired with bodies by position, so body i takes material i; bodies
            // beyond the end of the material list get no colour.
            IList<ObjectId> fasciaOrSoffitMaterialIds = GetFasciaOrSoffitMaterials(aecSlab, type);
            int totalFasciaOrSoffitCount = bodyCollection.Count;
            if (totalFasciaOrSoffitCount > 0)
            {
                FwRepresentation repr = new FwRepresentation("Body");
                repr.GeometryList = new List<FwGeometry>();
                for (int i = 0; i < totalFasciaOrSoffitCount; ++i)
                {
                    // Null bodies and failed conversions are skipped, but the body index still
                    // advances, which keeps the positional pairing with materials.
                    Body curBody = bodyCollection[i];  // One fascia body(one outermost ring) or one soffit body.
                    if (null == curBody)
                    {
                        continue;
                    }
                    FwGeometry bodyCur = CmStream.CreateFwGeometryFromAModelerBody(curBody);
                    if (null != bodyCur)
                    {
                        if (i < fasciaOrSoffitMaterialIds.Count)
                        {
                            FwColourRgb colour = GetMaterialColorOnThisSlab(aecSlab, fasciaOrSoffitMaterialIds[i], type);
                            if (null != colour)
                            {
                                FwPresentationStyle presStyle = new FwPresentationStyle(colour, enumPresentationStyleType.PSET_SURFACE);
                                bodyCur.AddPresentationStyle(presStyle);
                            }
                        }
                        repr.GeometryList.Add(bodyCur);
                    }
                }
                // If no body converted, an error is logged and no proxy is created for this type.
                if (repr.GeometryList.Count < 1)
                {
                    string errorMsg = string.Format("No IFC Geometry is created from {0} {1} body(s) of Slab({2}).",
                                                    totalFasciaOrSoffitCount.ToString(), proxyName, aecSlab.Id.ToString());
                    OpLogger.LogAppError(this, errorMsg);
                    return;
                }
                string guid = OpGuidGenerator.GenerateGUID(AcadObjectId);

                FwBuildingElementProxy bep = new FwBuildingElementProxy(ref guid, ref proxyName);
                bep.GeoRep = new List<FwRepresentation>();
                bep.GeoRep.Add(repr);
                // Same frame as the slab's own placement, relative to the container rather than to
                // the slab.
                Matrix3d geoTransform = m_transformation * aecSlab.GeoEcs;
                FwCoordinate relPlacement = OpUtils.AcadCoord3dToFwCoord(geoTransform.CoordinateSystem3d);
                FwProductBase parent = Container.FwObject as FwProductBase;
                bep.Placement = new FwPlacement(ref relPlacement, ref parent);
                FwSlab fwSlabCast = FwObject as FwSlab;
                // The proxy shares the slab's spatial container and its drawing layer mapping.
                bep.Container = fwSlabCast.Container;
                bep.Layer = OpLayerController.GetInstance().GetFwLayer(aecSlab.LayerId, this);
                if (generateFwObject)
                {
                    bep.Generate();
                }
            }
        }

        /// <summary>
        /// Works out the display colour of a fascia or soffit body. It finds that feature's display
        /// component, uses the material's colour and layer when the component draws by material,
        /// and lets GetDisplayColor apply precedence over the override, the component and the slab
        /// entity. Returns null for a null slab, an invalid material or a missing component.
        /// </summary>
        private FwColourRgb GetMaterialColorOnThisSlab(SlabBase aecSlab, ObjectId materialId, enumFasciaOrSoffit type)
        {
            FwColourRgb retVal = null;
            if (null == aecSlab || !OpUtils.IsValidObjectId(materialId))
            {
                return retVal;
            }

            string displayComponentName = string.Empty;
            if (type == enumFasciaOrSoffit.kFascia)
            {
                displayComponentName = DisplayComponentFasciaName;
            }
            else if (type == enumFasciaOrSoffit.kSoffit)
            {
                displayComponentName = DisplayComponentSoffitName;
            }
            else { return retVal; }

            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            using (Transaction trx = tm.StartTransaction())
            {
                AecDb.DisplayProperties fasciaOrSoffitStyle = GetDisplayProperty(displayComponentName);
                AecDb.DisplayComponentEntity fasciaOrSoffitDisplayComponent = null;
                if (null != fasciaOrSoffitStyle)
                {
                    // Keywords and display components are returned as parallel arrays, so the
                    // keyword's index selects the component.
                    System.Collections.Specialized.StringCollection layerKeyWordCollection = new System.Collections.Specialized.StringCollection();
                    AecDb.DisplayComponent[] dcs = fasciaOrSoffitStyle.GetDisplayComponents(ref layerKeyWordCollection);
                    int fasciaOrSoffitLayerIndex = -1;
                    foreach (string keyword in layerKeyWordCollection)
                    {
                        // The first keyword that starts with the feature's display component name
                        // selects the component.
                        if (keyword.StartsWith(displayComponentName, StringComparison.Ordinal))
                        {
                            fasciaOrSoffitLayerIndex = layerKeyWordCollection.IndexOf(keyword);
                            break;
                        }
                    }

                    // An exact type check: only plain entity display components are accepted, not
                    // subclasses.
                    if (fasciaOrSoffitLayerIndex >= 0 && fasciaOrSoffitLayerIndex < layerKeyWordCollection.Count
                        && dcs[fasciaOrSoffitLayerIndex].GetType() == typeof(AecDb.DisplayComponentEntity))
                    {
                        fasciaOrSoffitDisplayComponent = dcs[fasciaOrSoffitLayerIndex] as AecDb.DisplayComponentEntity;
                    }
                }

                if (null == fasciaOrSoffitDisplayComponent)
                {
                    // Commits before the early return so the transaction ends normally.
                    trx.Commit();
                    return retVal;
                }
                Color overrideColor = null;
                Color displayReptypeColor = null;
                Color displayComponentColor = null;
                LayerTableRecord overrideLayer = null;
                LayerTableRecord displayReptypeLayer = null;
                LayerTableRecord displayComponentLayer = null;
                // The material only contributes when the component both allows and uses
                // by-material display; otherwise the override values stay null.
                if (fasciaOrSoffitDisplayComponent.AllowByMaterial && fasciaOrSoffitDisplayComponent.ByMaterial)
                {
                    AecDb.MaterialDefinition aecMaterial = tm.GetObject(materialId, OpenMode.ForRead) as AecDb.MaterialDefinition;
                    if (null != aecMaterial)
                    {
                        MaterialInformation aecMaterialInfo = InteropUtils.GetMaterialInformation(aecMaterial);
                        if (null != aecMaterialInfo)
                        {
                            overrideColor = aecMaterialInfo.Color;
                            overrideLayer = tm.GetObject(aecMaterialInfo.LayerId, OpenMode.ForRead) as LayerTableRecord;
                        }
                    }
                }
                displayComponentColor = fasciaOrSoffitDisplayComponent.Color;
                displayComponentLayer = tm.GetObject(fasciaOrSoffitDisplayComponent.LayerId, OpenMode.ForRead) as LayerTableRecord;
                displayReptypeColor = aecSlab.Color;
                displayReptypeLayer = tm.GetObject(aecSlab.LayerId, OpenMode.ForRead) as LayerTableRecord;
                bool trans;
                // The transparency output is not used here.
                retVal = GetDisplayColor(overrideColor, overrideLayer, displayComponentColor, displayComponentLayer, displayReptypeColor, displayReptypeLayer, out trans);
                trx.Commit();
            }

            return retVal;
        }

        /// <summary>
        /// True only when every edge angle is exactly zero; a face with no edges also gives true.
        /// </summary>
        private bool IsSlabEdgeAngleZero(Slab aecSlab)
        {
            bool retVal = true;
            SlabFace slabFace = aecSlab.Face;
            int count = slabFace.EdgeCount;
            for (int i = 0; i < count; ++i)
            {
                SlabEdge e = slabFace.EdgeAt(i);
                if (0.0 != e.Angle)
                {
                    retVal = false;
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// True only for a sloped slab that has at least one plumb-cut edge; a flat slab gives
        /// false without looking at its edges.
        /// </summary>
        private bool IsSlabSlopingAndHasNonVerticalEdge(Slab aecSlab)
        {
            if (0.0 != aecSlab.Slope)
            {
                SlabFace slabFace = aecSlab.Face;
                int count = slabFace.EdgeCount;
                for (int i = 0; i < count; ++i)
                {
                    SlabEdge e = slabFace.EdgeAt(i);
                    if (true == e.IsPlumbCut)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Any non-zero edge offset counts as an overhang.
        /// </summary>
        private bool HasOverHang(Slab aecSlab)
        {
            SlabFace slabFace = aecSlab.Face;
            int count = slabFace.EdgeCount;
            for (int i = 0; i < count; ++i)
            {
                SlabEdge e = slabFace.EdgeAt(i);
                if (0.0 != e.Offset)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A slab qualifies for extrusion export only with zero edge angles, no overhang, and no
        /// plumb-cut edge on a slope.
        /// </summary>
        private bool IsNormalExtrudeAreaSlab(Slab aecSlab)
        {
            return (IsSlabEdgeAngleZero(aecSlab) && !HasOverHang(aecSlab) && !IsSlabSlopingAndHasNonVerticalEdge(aecSlab));
        }

        /// <summary>
        /// Thickness runs from the lowest component edge offset to the end of the component with
        /// the highest edge offset. For components (offset 0, width 0.1) and (offset 0.1, width
        /// 0.15), thickness is 0.1 + 0.15 - 0 = 0.25 and offset is 0.
        /// </summary>
        private void GetThicknessAndOffset(Slab aecSlab, out double thickness, out double offset)
        {
            List<SlabCompEdgeOffset> compList = GetSortedAecSlabComponent(aecSlab);
            double minEdgeOffset = compList[0].EdgeOffset;
            double maxEdgeOffset = compList[compList.Count - 1].EdgeOffset;
            double lastWidth = compList[compList.Count - 1].Width;
            thickness = maxEdgeOffset + lastWidth - minEdgeOffset;
            offset = minEdgeOffset;
        }

        /// <summary>
        /// Builds the material layer list from the components sorted by edge offset. A gap between
        /// neighbours becomes an air-gap layer, and each component becomes a layer with its
        /// resolved material. bIsStyle chooses a bare layer set for a style or a usage with axis Z
        /// and positive sense for an instance. When components overlap, null is returned.
        /// </summary>
        private FwMaterialSelect CreateSlabComponents(Slab aecSlab, out bool bHasOverlappedComponents, bool bIsStyle)
        {
            ObjectId idAecStyle = aecSlab.StyleId;
            SlabStyle aecStyle = idAecStyle.GetObject(OpenMode.ForRead) as SlabStyle;
            bool isSequential = true;
            bHasOverlappedComponents = false;
            IList<FwMaterialLayer> matLayerList = new List<FwMaterialLayer>();
            // Sort ascending by edge offsets
            List<SlabCompEdgeOffset> compList = GetSortedAecSlabComponent(aecSlab);

            double runingEndOffset = 0.0;
            double runingWidth = 0.0;
            double firstCompOffset = 0.0;
            for (int i = 0; i < compList.Count; ++i)
            {
                // The index is the component's position in the style collection before sorting; it
                // is used to fetch the component below.
                double curEdgeOffset = compList[i].EdgeOffset;
                int curCompIndex = compList[i].Index;
                double curWidth = compList[i].Width;
                if (i == 0)
                {
                    firstCompOffset = curEdgeOffset;
                }
                if (i != 0)
                {
                    // not sequential check
                    if (OpUtils.IsLesserThan((runingEndOffset + runingWidth), curEdgeOffset))
                    {
                        isSequential = false;
                    }
                    else
                    {
                        isSequential = true;
                    }

                    // if any of the components are overlapping, we are defaulting to Revit.
                    // 14225, 14226, 14227
                    if (false == bHasOverlappedComponents && OpUtils.IsLesserThanOrEqual(runingEndOffset, curEdgeOffset) && OpUtils.IsLesserThan(curEdgeOffset, (runingEndOffset + runingWidth)))
                    {
                        bHasOverlappedComponents = true;
                    }
                }
                if (false == bHasOverlappedComponents)
                {
                    if (!isSequential)
                    {
                        double matLayerOffset = runingEndOffset + runingWidth;
                        double airGapThickness = curEdgeOffset - runingEndOffset - runingWidth;
                        // The gap thickness is forced positive.
                        airGapThickness = OpUtils.IsLesserThan(airGapThickness, 0.0) ? airGapThickness * -1.0 : airGapThickness;
                        // Air gaps use a material looked up by the air-gap name with a null object
                        // id.
                        FwMaterial fwAirGapMat = OpMaterialDefinitionController.GetInstance().GetMaterial(ObjectId.Null, AecIfcDialogExport.AirGap);
                        FwMaterialLayer fwAirGapMatLayer = new FwMaterialLayer(fwAirGapMat);
                        fwAirGapMatLayer.Thickness = airGapThickness;
                        matLayerList.Add(fwAirGapMatLayer);
                    }

                    // The component is fetched by its original style index, so sorting does not
                    // change which material is read.
                    SlabStyleComponent aecComponent = aecStyle.Components[curCompIndex];
                    AecDb.MaterialDefinition aecMaterial = aecComponent.MaterialId.GetObject(OpenMode.ForRead) as AecDb.MaterialDefinition;
                    string materialName = string.Empty;
                    if (!String.IsNullOrEmpty(aecComponent.Name))
                    {
                        materialName = aecComponent.Name;
                    }
                    // The material respects instance overrides; the layer's material name comes
                    // from the component name when it has one.
                    ObjectId materialID = GetComponentMaterialId(aecSlab, aecStyle.Components[curCompIndex]);
                    FwMaterial fwMat = OpMaterialDefinitionController.GetInstance().GetMaterial(materialID, materialName);
                    FwMaterialLayer fwMatLayer = new FwMaterialLayer(fwMat);
                    fwMatLayer.Thickness = curWidth;
                    matLayerList.Add(fwMatLayer);
                }

                // The running values describe only the previous component in sorted order, not the
                // furthest extent seen so far.
                runingEndOffset = curEdgeOffset;
                runingWidth = curWidth;
            }

            // The style name, or its alternate name when the name is empty, names the layer set.
            string matLayerName = !String.IsNullOrEmpty(aecStyle.Name) ? aecStyle.Name : aecStyle.AlternateName;
            enumMaterialLayerSetAxis materialLayerSetAxis = enumMaterialLayerSetAxis.AXIS_Z;
            enumDirectionSense materialLayerSetDirection = enumDirectionSense.POSITIVE;
            FwMaterialSelect fwMatLayerSetUsage = null;

            if (bIsStyle)
            {
                FwMaterialLayerSet fwMatLayerSet = new FwMaterialLayerSet(matLayerName, matLayerList);
                fwMatLayerSetUsage = new FwMaterialSelect(fwMatLayerSet);
            }
            else
            {
                // Instance usage starts at offset 0 along Z in the positive sense; Export later
                // replaces axis, sense and offset from this object.
                fwMatLayerSetUsage = new FwMaterialSelect(ref matLayerName, ref matLayerList, ref materialLayerSetAxis, ref materialLayerSetDirection, 0.0);
            }

            if (bHasOverlappedComponents)
            {
                // we are going to use the revit defaults.
                return null;
            }

            return fwMatLayerSetUsage;
        }

        /// <summary>
        /// Resolves each style component's edge offset and thickness against the slab's base
        /// thickness, then sorts ascending by edge offset. A negative thickness is flipped: offset
        /// 0.2 with thickness -0.2 becomes offset 0.0 with thickness 0.2. Each entry keeps its
        /// original component index.
        /// </summary>
        private static List<SlabCompEdgeOffset> GetSortedAecSlabComponent(Slab aecSlab)
        {
            List<SlabCompEdgeOffset> aecCompOffsetList = new List<SlabCompEdgeOffset>();
            ObjectId idAecStyle = aecSlab.StyleId;
            SlabStyle aecStyle = idAecStyle.GetObject(OpenMode.ForRead) as SlabStyle;
            int compIndex = 0;
            foreach (SlabStyleComponent component in aecStyle.Components)
            {
                SlabStyleComponentPosition compPos = component.Position;
                double edgeOffset = compPos.GetOffset(aecSlab.BaseThickness);
                double thickness = compPos.GetThickness(aecSlab.BaseThickness);
                if (thickness < 0)
                {
                    edgeOffset += thickness;
                    thickness = -thickness;
                }
                SlabCompEdgeOffset compEdgeOffset = new SlabCompEdgeOffset(compIndex++, edgeOffset, thickness);
                aecCompOffsetList.Add(compEdgeOffset);
            }

            // Sorting uses a comparer driven by the property name, so the EdgeOffset property must
            // exist on the entry type.
            aecCompOffsetList.Sort(new PropertyComparer<SlabCompEdgeOffset>("EdgeOffset"));

            return aecCompOffsetList;
        }
        #endregion  // ----- Private and Protected Methods -----

        #region ----- Import Methods -----
        /// <summary>
        /// Creates a drawing slab from the IFC data. The ATF path runs first when enabled; any
        /// failure turns UseATF off and drops the partly built object so the QUALENIX path can
        /// start again. Placement, display properties, attributes, properties, layer and
        /// presentation are then applied for whichever path succeeded.
        /// </summary>
        public override void Import()
        {
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }
            // Only the framework and general exception handlers clear this flag, and clearing it
            // makes the finally block drop the created object.
            bool importSuccessful = true;
            int previousWarningCount = AppLogger.GetMessageStackWarningCount();

            if (UseATF)
            {
                try
                {
                    // ATF import needs a body on the node itself; otherwise the fallback runs.
                    if (!ATFCacheNode.HasOwnBody())
                        throw new System.ApplicationException("Pre-validation failed, ATF node does not have BODY representation");

                    // Must be known before style creation and representation import, which both
                    // branch on it.
                    IsStandard = IsStandardGeometryATF();

                    // Style creation comes before the slab so the new slab can be given its style
                    // id.
                    ObjectId slabStyleId = CreateSlabStyleATF();
                    //-> Create SlabStyle with DisplayProps, Layer and SlabComponents
                    CreateSlab(ref slabStyleId);
                    //-> CreateSlab
                    ImportRepresentationATF();
                }
                catch (Exception e)
                {
                    AecAtfLogger.LogException(e);
                    OpAtfUtils.LogQUALENIXFallback("Slab processing ERROR", ATFCacheNode);
                    // Turning UseATF off both triggers the drop below and routes control into the
                    // QUALENIX branch.
                    UseATF = false;
                }
                finally
                {
                    // Also covers the case where ImportRepresentationATF returns normally but has
                    // set UseATF to false.
                    if (!UseATF)
                    {
                        // if ATF cache node is null then something did not work, lets drop this
                        if (AcadObjectId != ObjectId.Null)
                            DropExistingDbObject();
                    }
                }
            }

            try
            {
                if (!UseATF)
                {
                    // The framework object must be retrieved before any of its geometry, style or
                    // materials are read.
                    FwObject.Retrieve();
                    PreImportValidation();//The pre-validated item checks only effective for Slab categry. It can be moved to the OpProductsBase.Import()
                    // IsStandard is recomputed from the framework geometry, because ATF may have
                    // failed before or after setting it.
                    IsStandard = IsStandardGeometryQUALENIX();
                    ObjectId slabStyleId = CreateSlabStyleQUALENIX();
                    //-> Create SlabStyle with DisplayProps, Layer and SlabComponents
                    CreateSlab(ref slabStyleId);
                    //-> CreateSlab
                    ImportRepresentationQUALENIX();
                }   

                // Placement is applied after the geometry and custom geometries exist, so all of
                // them are transformed together.
                SetPlacement(GetImportPlacement());

                Database db = HostApplicationServices.WorkingDatabase;
                TransactionManager tm = db.TransactionManager;
                using (Transaction trx = tm.StartTransaction())
                {
                    SlabBase aecSlab = AcadObjectId.GetObject(OpenMode.ForRead) as SlabBase;
                    // Display properties are reset to standard unless the drawing is the template
                    // being filled.
                    if (!OpValidator.GetInstance().IsAecTemplate)
                        CmOverride.setDispPropsToStandard(this.AcadObjectId);
                    trx.Commit();
                }
                using (Transaction trx = tm.StartTransaction())
                {
                    // Attribute import needs the entity open for write, so it uses its own
                    // transaction.
                    Entity aecSlab = AcadObjectId.GetObject(OpenMode.ForWrite) as Entity;
                    this.ImportAttributes(s_propIfcSlab, aecSlab, FwObject);
                    trx.Commit();
                }
                // Properties, layer and presentation need the committed slab and run outside any
                // transaction here.
                this.ImportProperties(FwObject, AcadObjectId);
                ImportLayer();
                SetPresentation();
            }
            catch (System.IO.IOException e)
            {
                OpLogger.LogAppException(this, e);
                // There is nothing we can do here we need to bring the exporter down. As there is no connection to the input file any longer.
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
            }
            catch (OutOfMemoryException e)
            {
                OpLogger.LogAppException(this, e);
                // There is nothing we can do here we need to bring the exporter down. As running with small amount of memory we cannot guaranty data consistency.
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
            }
            catch (System.Runtime.InteropServices.ExternalException e)
            {
                OpLogger.LogAppException(this, e);
                // There is nothing we can do here we need to bring the exporter down. As writing to file may got corrupt we cannot guaranty data consistensy.
                AbortOperation(ControllerState.Error, ControllerSubState.Undefined);
            }
            catch (FwException e)
            {
                OpLogger.LogAppException(this, e);
                // The message carries the line number of the IFC entity so the failing record can
                // be found.
                string errorString = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_EXCEPTION, "OpSlab", FwObject.GetOdIfcLineNumber());
                errorString += Environment.NewLine;
                OpLogger.LogAppError(this, errorString);
                importSuccessful = false;
            }
            catch (Exception e)
            {
                OpLogger.LogAppException(this, e);
                string errorString = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_SYSTEM_EXCEPTION, "OpSlab", FwObject.GetOdIfcLineNumber());
                errorString += Environment.NewLine;
                OpLogger.LogAppError(this, errorString);
                importSuccessful = false;
            }
            finally
            {
                // Logs one summary warning if any warnings appeared during this import.
                if (previousWarningCount != AppLogger.GetMessageStackWarningCount())
                {
                    string errorString = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_WARNING, "OpSlab", FwObject.GetOdIfcLineNumber());
                    errorString += Environment.NewLine;
                    OpLogger.LogAppWarning(this, errorString);
                }
                // If anything unexpected happens we need to drop this object ...
                if (!importSuccessful)
                {
                    if (AcadObjectId.IsValid)
                        DropExistingDbObject();
                }
            }
        }

        /// <summary>
        /// Imports geometry from the ATF main body node. Standard slabs become a profile slab plus
        /// half-space clippings; others become a merged custom body. Openings, modifiers and base
        /// thickness follow only when that succeeds, and the custom geometries are disposed on
        /// every exit.
        /// </summary>
        private void ImportRepresentationATF()
        {
            IList<OpCustomGeometry> customGeometries = new List<OpCustomGeometry>();

            AecIfcCacheNode mainBodyNode = AecIfcCacheUtils.GetMainBodyNode(ATFCacheNode);
            // A missing body node or brep yields null here; profile-slab import then fails inside
            // its own catch and reports false.
            AecIfcBrepData brepData = mainBodyNode?.GetCustomData(CustomCacheNodeType.Brep) as AecIfcBrepData;

            try
            {
                // if a slab is standard import it as a slab, else as body modifier
                if (IsStandard)
                    UseATF = ImportAsSlabATF(brepData, ref customGeometries);
                else
                    UseATF = ImportAsBodyModifierATF(ref customGeometries);

                // On failure UseATF is now false, and Import drops the object and reruns through
                // QUALENIX.
                if (!UseATF) return;

                ImportOpening(ref customGeometries);

                // Modifiers are attached after openings have been added, so every custom geometry
                // gathered so far is applied in one pass.
                ApplyModifiers(ref customGeometries);
                // Thickness is set after geometry so it can override whatever the face or
                // modifiers left.
                SetBaseThickness();
            }
            finally
            {
                OpModifierHelper.DisposeCustomGeometry(ref customGeometries);
            }
        }

        /// <summary>
        /// QUALENIX counterpart: profile slab or replacement body, then openings, modifiers and
        /// base thickness, then disposal of the custom geometries.
        /// </summary>
        private void ImportRepresentationQUALENIX()
        {
            IList<OpCustomGeometry> customGeometries = new List<OpCustomGeometry>();

            if (IsStandard)
                ImportAsSlabQUALENIX(ref customGeometries);
            else
                ImportAsBodyModifierQUALENIX(ref customGeometries);  // If the slab has a non-standard custom geometry, then replacement BP. Import this!
            ImportOpening(ref customGeometries);

            ApplyModifiers(ref customGeometries);
            SetBaseThickness();

            OpModifierHelper.DisposeCustomGeometry(ref customGeometries);
        }

        /// <summary>
        /// Applies object presentation. A non-standard slab without an object presentation uses the
        /// material presentation instead; the material presentation is also passed on separately.
        /// </summary>
        protected override void SetPresentation()
        {
            if (UseATF)
            {
                // In Archifz when we generate an ATF file the new need the object presentation and not material presentation, hence it returns back as NULL and 
                // breaks functionality.
                AecIfcRenderStyleData presentation = ATFCacheNode.GetObjectPresentation(false);
                AecIfcRenderStyleData materialPresentation = ATFCacheNode.GetMaterialPresentation();

                if (presentation == null && !IsStandard)
                    presentation = materialPresentation;
                SetPresentationATF(presentation, materialPresentation);
            }
            else
            {
                // In Archifz when we generate an ATF file the new need the object presentation and not material presentation, hence it returns back as NULL and 
                // breaks functionality.
                FwGeneralPresentation presentation = FwObject.ObjectPresentation;
                if (presentation == null && !IsStandard)
                    presentation = FwObject.MaterialPresentation;
                SetPresentationQUALENIX(presentation, FwObject.MaterialPresentation);

            }
        }

        /// <summary>
        /// Builds the style key for an ATF slab from the type's step id (0 when there is no type),
        /// the material set node id, and the layer usage direction sense and offset. The style
        /// controller then returns an existing or new drawing style for that key.
        /// </summary>
        private ObjectId CreateSlabStyleATF()
        {
            bool styleIsNull = ATFCacheNode.Style == null;

            ulong styleStepId = styleIsNull ? 0 : ATFCacheNode.Style.StepId;

            string materialSetId = "";
            bool directionSense = true;
            double offset = 0.0;

            AecIfcMaterialLayerSetData materialLayerData = ATFMatLayerSetData;

            // When no layer set was attached to the instance, the type's layer set is used.
            if (materialLayerData == null && !styleIsNull)
            {
                AecIfcMaterialLayerSetData matLayerData = AecIfcCacheUtils.GetMaterialLayerData(ATFCacheNode.Style);
                if (matLayerData != null)
                {
                    materialLayerData = matLayerData;
                }
            }
            if (materialLayerData != null)
            {
                materialSetId = materialLayerData.MaterialSetNode != null ? materialLayerData.MaterialSetNode.Id : "";

                AecIfcInstanceData instData = (AecIfcInstanceData)ATFCacheNode.GetCustomData(CustomCacheNodeType.ObjectInstanceData);
                // Direction sense and offset are taken from the instance only when it carries a
                // layer set usage; otherwise the defaults true and 0.0 remain.
                if (instData.HasLayerSetUsage)
                {
                    directionSense = instData.DirectionSense;
                    offset = instData.Offset;
                }
            }
            OpKeySlabStyleBase styleKey = CreateSlabStyleKey(styleIsNull, styleStepId, materialSetId, directionSense, offset);
            return OpStyleController.GetInstance().GetAcadStyle(styleKey, this);
        }

        /// <summary>
        /// Builds the style key for a QUALENIX slab from its material usage and type. A missing
        /// type is logged as a warning and Null is returned, which leaves the new slab on the
        /// standard style.
        /// </summary>
        private ObjectId CreateSlabStyleQUALENIX()
        {
            ObjectId slabStyleId = ObjectId.Null;

            FwStyleBase slabType = FwObject.Style;
            if (slabType == null)
            {
                string lineNr = string.Format("No SlabType is attached to the slab: #{0}", FwObject.GetOdIfcLineNumber());
                string errorString = string.Format(AecIfcInteropCommon.MSG_ERR_STYLE_CREATION, "OpSlab", AcadObjectId);
                errorString += Environment.NewLine + lineNr;
                OpLogger.LogAppWarning(this, errorString);
                return slabStyleId;
            }
            FwSlab slab = FwObject as FwSlab;
            OpKeySlabStyleBase styleKey = CreateSlabStyleKey(slab.MaterialComponents, slabType);
            // True when no usable material layers exist on the instance or on the type. In that
            // case direction has to come from the body's extrusion instead.
            bool createNormal = false;
            if (slabType is FwSlabStyle)
            {
                FwSlabStyle slabStyle = slabType as FwSlabStyle;
                if (null == slab.MaterialComponents)
                {
                    if (null == slabStyle.LayerList)
                    {
                        createNormal = true;
                    }
                    else if (slabStyle.LayerList.MaterialType == FwMaterialSelect.enumHoldingHandle.MATERIAL_NONE)
                    {
                        createNormal = true;
                    }
                }
                else
                {
                    if (slab.MaterialComponents.MaterialType == FwMaterialSelect.enumHoldingHandle.MATERIAL_NONE)
                    {
                        createNormal = true;
                    }
                }
            }
            else
            {
                if (null == slab.MaterialComponents)
                {
                    createNormal = true;
                }
                else
                {
                    if (slab.MaterialComponents.MaterialType == FwMaterialSelect.enumHoldingHandle.MATERIAL_NONE)
                    {
                        createNormal = true;
                    }
                }

            }

            if (createNormal)
            {
                Vector3d normal = GetExtrusionVector();
                // A zero vector means no extruded body was found, so the key keeps its default
                // direction sense.
                if (0.0 != normal.Length)
                {
                    // A downward extrusion flips the key's direction sense; for example, an
                    // extrusion of (0, 0, -0.3) normalizes to -Z and sets DirectionSense to false.
                    if (normal.GetNormal().IsEqualTo(new Vector3d(0, 0, -1)))
                    {
                        styleKey.DirectionSense = false;
                    }
                }
            }
            slabStyleId = OpStyleController.GetInstance().GetAcadStyle(styleKey, this);

            return slabStyleId;
        }

        /// <summary>
        /// Removes the created slab and resets AcadObjectId to Null so later steps know no object
        /// exists.
        /// </summary>
        private void DropExistingDbObject()
        {
            if (AcadObjectId == ObjectId.Null)
                return;

            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            using (Transaction trx = tm.StartTransaction())
            {
                ObjectIdCollection oIds = new ObjectIdCollection();
                oIds.Add(AcadObjectId);
                db.Purge(oIds);
                DBObject dbo = AcadObjectId.GetObject(OpenMode.ForWrite);
                dbo.Erase();
                dbo.Dispose();
                trx.Commit();
            }
            AcadObjectId = ObjectId.Null;
        }

        /// <summary>
        /// Virtual so derived operators can supply their own style key type for framework-based
        /// import.
        /// </summary>
        protected virtual OpKeySlabStyleBase CreateSlabStyleKey(FwMaterialSelect layer, FwStyleBase style)
        {
            return new OpKeySlabStyleImport(layer, style);
        }

        /// <summary>
        /// Virtual ATF counterpart, keyed on step id, material set id, direction sense and offset.
        /// </summary>
        protected virtual OpKeySlabStyleBase CreateSlabStyleKey(bool isStyleNull, ulong styleStepId, string materialSetId, bool directionSense, double offset)
        {
            return new OpKeySlabStyleImport(isStyleNull, styleStepId, materialSetId, directionSense, offset);
        }

        /// <summary>
        /// Appends a bare slab to model space with database defaults, standard settings, the import
        /// description and a unit base curve along X at the origin, and stores its id in
        /// AcadObjectId. Its face, thickness and placement are set later. A Null style id leaves
        /// the default style in place.
        /// </summary>
        protected virtual void CreateSlab(ref ObjectId slabStyleId)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            using (Transaction trx = tm.StartTransaction())
            {
                BlockTable acBlkTbl = (BlockTable)tm.GetObject(db.BlockTableId, OpenMode.ForRead, false);
                BlockTableRecord acBlkTblRec = (BlockTableRecord)tm.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite, false);

                Slab slab = new Slab();
                slab.SetDatabaseDefaults(db);
                slab.SetToStandard(db);
                slab.Description = GetImportDescription();
                slab.SetBaseCurve(new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Vector3d(0, 0, 1));
                if (ObjectId.Null != slabStyleId)
                {
                    slab.StyleId = slabStyleId;
                }
                AcadObjectId = acBlkTblRec.AppendEntity(slab);
                tm.AddNewlyCreatedDBObject(slab, true);
                trx.Commit();
            }
        }

        /// <summary>
        /// Replaces the slab's face with the given profile and sets its thickness. Solid rings form
        /// one exterior loop, and each void ring becomes its own hole loop. The face is set in the
        /// slab's ECS and then moved by transform. A null profile or zero depth logs an error and
        /// returns without committing.
        /// </summary>
        protected void ImportAsStandardSlab(Profile slabprofile, double depth, Matrix3d transform)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            using (Transaction trx = tm.StartTransaction())
            {
                SlabBase slab = tm.GetObject(AcadObjectId, OpenMode.ForWrite) as SlabBase;
                if (slabprofile == null)
                {
                    OpLogger.LogAppError(this, "Profile import error");
                    return;
                }
                if (depth == 0)
                {
                    OpLogger.LogAppError(this, "Slab thickness cannot be zero");
                    return;
                }

                Point2dCollection cornersPoints = new Point2dCollection();
                Curve2dCollection exteriorBounds = new Curve2dCollection();
                // One slot per void ring, with at least one slot; for example, a profile with one
                // outline and two holes gets two slots.
                Curve2dCollection[] interiorHoles = new Curve2dCollection[slabprofile.RingCount - 1 <= 0 ? 1 : slabprofile.RingCount - 1];
                int holeCounter = 0;
                foreach (Ring ring in slabprofile.Rings)
                {
                    if (!ring.IsVoid)
                    {
                        foreach (Segment2d segment in ring.Segments)
                        {
                            // Segments of every solid ring are appended to the same exterior curve
                            // collection.
                            exteriorBounds.Add(segment.Curve.Clone() as Curve2d);
                        }
                    }
                    else
                    {
                        interiorHoles[holeCounter] = new Curve2dCollection();
                        foreach (Segment2d segment in ring.Segments)
                        {
                            interiorHoles[holeCounter].Add(segment.Curve.Clone() as Curve2d);
                        }
                        ++holeCounter;
                    }
                }
                SlabFace newFace = new SlabFace();
                SlabLoop extLoop = new SlabLoop(exteriorBounds);
                // Each loop takes a new id from the face before being added.
                extLoop.Id = newFace.NewLoopId;
                newFace.AddLoop(extLoop);
                // An empty first slot means the profile had no holes, so no interior loops are
                // added.
                if (null != interiorHoles[0])
                {
                    foreach (Curve2dCollection holeLoop in interiorHoles)
                    {
                        SlabLoop intLoop = new SlabLoop(holeLoop);
                        intLoop.Id = newFace.NewLoopId;
                        newFace.AddLoop(intLoop);
                    }
                }

                slab.SetBaseFaceEcs(newFace);
                // Thickness is stored as a positive value, since downward extrusions can report a
                // negative depth.
                slab.BaseThickness = Math.Abs(depth);
                slab.TransformBy(transform);
                trx.Commit();
            }
        }

        // Check if the geometry has valid profile
        static private bool DoesGeometryHaveProfile(FwGeometry geometry)
        {
            if (!(geometry is FwExtrudedAreaSolid))
            {
                return false;
            }

            FwExtrudedAreaSolid exAreaSolid = geometry as FwExtrudedAreaSolid;
            return exAreaSolid.Profile != null;
        }

        /// <summary>
        /// Builds a standard slab from the ATF brep profile, using the length of ZDir as the
        /// thickness and the brep transformation as the placement. Each half-space node then
        /// becomes a subtractive clipping custom geometry for all components, with index -1. Any
        /// exception is logged and false is returned so the caller falls back.
        /// </summary>
        private bool ImportAsSlabATF(AecIfcBrepData brepData, ref IList<OpCustomGeometry> customGeometries)
        {
            try
            {
                Profile profile = OpGeometryFactory.GetInstance().CreateProfile(brepData.Profile);
                ImportAsStandardSlab(profile, brepData.ZDir.Length, brepData.Transformation);

                IList<AecIfcCacheNode> halfspaceNodes = AecIfcCacheUtils.GetHalfSpaceNodes(ATFCacheNode);
                if (halfspaceNodes != null)
                    foreach (AecIfcCacheNode halfspaceNode in halfspaceNodes)
                    {
                        AecDb.MassElement mElem = OpGeometryFactory.GetInstance().CreateMassElement(halfspaceNode, Matrix3d.Identity);
                        OpCustomGeometry cGeo = OpModifierHelper.CreateCustomGeometry(mElem, OpCustomGeometryType.Clipping, OpCustomGeometryOperationType.Subtractive, -1);
                        if (cGeo != null)
                            customGeometries.Add(cGeo);
                    }

                OpAtfUtils.LogSuccessAtfTranslation(FwObject);

            }
            catch (Exception e)
            {
                AecAtfLogger.LogException(e, "Slab processing ERROR. Fall back to QUALENIX. {0}", OpAtfUtils.ObjectAsString(ATFCacheNode));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a standard slab from the framework body. Each extruded area solid, either bare or
        /// as the first operand inside a CSG chain, supplies the placement, thickness and profile,
        /// and the last one found wins. Half spaces in the CSG chains become subtractive clippings
        /// for all components. The profile is disposed on every exit.
        /// </summary>
        private void ImportAsSlabQUALENIX(ref IList<OpCustomGeometry> customGeometries)
        {
            Common.AppLogger.LogDebug(" # " + FwObject.GetOdIfcLineNumber() + "slab in import as normal slab");
            Profile slabProfile = null;
            FwCoordinate cooPlacement = null;
            Vector3d extrudeDir;   //extrude direction
            double extrudeL = 0.0;
            try
            {
                IList<FwGeometry> geoList = OpGeometryFactory.GetBodyGeometry(FwObject);
                foreach (FwGeometry geo in geoList)
                {
                    if (geo.GeometryType == enumGeoType.FWEXTRUDEDAREASOLID)
                    {
                        FwExtrudedAreaSolid extrudeAnEllipse = geo as FwExtrudedAreaSolid;
                        // Position is the extrusion's own coordinate system; it becomes the
                        // placement matrix passed to the slab import.
                        cooPlacement = ((FwSweptSolid)(extrudeAnEllipse)).Position;
                        extrudeDir = new Vector3d(extrudeAnEllipse.Extrusion.X, extrudeAnEllipse.Extrusion.Y, extrudeAnEllipse.Extrusion.Z);//extrude along +z direction
                        extrudeDir = extrudeDir.GetNormal();
                        // The extrusion depth becomes the slab thickness; ImportAsStandardSlab
                        // takes its absolute value.
                        extrudeL = extrudeAnEllipse.GetExtrusionDepth();  //slab's thickness
                        slabProfile = OpGeometryFactory.GetInstance().CreateProfile(((FwSweptSolid)(extrudeAnEllipse)).Profile);
                    }
                    else if (geo.GeometryType == enumGeoType.FWCSGSOLID)
                    {
                        FwCSGSolid clipping = geo as FwCSGSolid;
                        // Descends the first-operand chain of the clipping to reach the base
                        // extrusion.
                        FwGeometry extrudeAnellipse = IdentifyExtrudedSolidInClipping(clipping);
                        if (extrudeAnellipse is FwExtrudedAreaSolid)
                        {
                            FwExtrudedAreaSolid extrudeAnEllipse = extrudeAnellipse as FwExtrudedAreaSolid;
                            cooPlacement = ((FwSweptSolid)(extrudeAnEllipse)).Position;
                            extrudeDir = new Vector3d(extrudeAnEllipse.Extrusion.X, extrudeAnEllipse.Extrusion.Y, extrudeAnEllipse.Extrusion.Z);//extrude along +z direction
                            extrudeDir = extrudeDir.GetNormal();
                            extrudeL = extrudeAnEllipse.GetExtrusionDepth();  //slab's thickness
                            slabProfile = OpGeometryFactory.GetInstance().CreateProfile(((FwSweptSolid)(extrudeAnEllipse)).Profile);
                        }

                    }
                    else
                    {
                        // Other geometry types are logged and skipped, leaving earlier results in
                        // place.
                        OpLogger.LogAppError(this, "Slab does not support this geometry in import of simple slab");
                    }
                }

                Matrix3d placement = OpUtils.FwCoordToAcadMatrix3d(cooPlacement);
                ImportAsStandardSlab(slabProfile, extrudeL, placement);

                // After interference types added, all the slabs with interference are Body Modifiers of class OpBodyModifier
                IList<FwGeometry> modifierBodyList = IdentifyBodyModifierGeometry();
                foreach (FwGeometry def in modifierBodyList)
                {
                    OpCustomGeometry custGeo = OpModifierHelper.CreateCustomGeometry(def, Matrix3d.Identity, -1, OpCustomGeometryType.Clipping, OpCustomGeometryOperationType.Subtractive);
                    if (custGeo != null)
                        customGeometries.Add(custGeo);
                }
            }
            finally
            {
                if (slabProfile != null)
                {
                    slabProfile.Dispose(); slabProfile = null;
                }
            }
        }

        /// <summary>
        /// Imports a non-standard ATF slab as one merged custom body. If creating it fails, an
        /// error is logged and false is returned so the caller falls back.
        /// </summary>
        private bool ImportAsBodyModifierATF(ref IList<OpCustomGeometry> customGeometries)
        {
            OpCustomGeometry custGeo;
            bool createSolid = CreateCustomGeometryFromMergedBodyATF(out custGeo);

            if (createSolid == false)
            {
                AecAtfLogger.LogError("Slab processing ERROR. Fall back to QUALENIX. {0}", OpAtfUtils.ObjectAsString(ATFCacheNode));
                //we need to fallback to QUALENIX Stream
                return false;
            }

            customGeometries.Add(custGeo);
            OpAtfUtils.LogSuccessAtfTranslation(FwObject);
            return true;
        }

        /// <summary>
        /// A non-standard framework slab has its whole body added as an actual-body custom geometry
        /// with the Replace operation on all components, so that body stands in for the profile
        /// geometry.
        /// </summary>
        private void ImportAsBodyModifierQUALENIX(ref IList<OpCustomGeometry> customGeometries)
        {
            IList<FwGeometry> geoList = OpGeometryFactory.GetBodyGeometry(FwObject);
            OpCustomGeometryOperationType operationType = OpCustomGeometryOperationType.Replace;
            OpCustomGeometry custGeo = OpModifierHelper.CreateCustomGeometry(geoList, Matrix3d.Identity, -1, OpCustomGeometryType.ActualBody, operationType);

            if (null != custGeo)
            {
                customGeometries.Add(custGeo);
            }
        }

        /// <summary>
        /// ATF openings are imported only for standard slabs; QUALENIX openings are always imported
        /// as custom geometries.
        /// </summary>
        private void ImportOpening(ref IList<OpCustomGeometry> customGeometries)
        {
            //QUALENIX openings are imported as customgeometry
            if (UseATF)
            {
                if (IsStandard == true)
                    ImportOpeningsATF(ref customGeometries);
            }
            else
                ImportOpeningsQUALENIX(ref customGeometries);
        }

        /// <summary>
        /// Converts each ATF opening into a subtractive opening or recess custom geometry in the
        /// slab's ECS. A failing opening is logged and skipped, and the rest continue.
        /// </summary>
        private void ImportOpeningsATF(ref IList<OpCustomGeometry> customGeometries)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            using (Transaction trx = tm.StartTransaction())
            {
                foreach (AecIfcCacheNode opening in ATFCacheNode.Openings)
                {
                    bool success = false;
                    try
                    {
                        // A missing matrix means the opening sits at the identity.
                        Matrix3d localTransform = opening.TransformationMatrix == null ? Matrix3d.Identity : new Matrix3d(opening.TransformationMatrix);
                        //transform constructed from wall as a single row matrix in panametric object space, we need to modify the matrix
                        SlabBase slab = tm.GetObject(AcadObjectId, OpenMode.ForWrite) as SlabBase;
                        Matrix3d eCS = slab.GeoEcs;
                        eCS = eCS.Inverse();
                        // The inverse of the slab's geometry ECS maps the opening's transform into
                        // the slab's own frame, where custom geometries are defined.
                        localTransform = eCS.PostMultiplyBy(localTransform);

                        OpCustomGeometryType type = AecIfcCacheUtils.IsOpeningRecess(opening) ? OpCustomGeometryType.Recess : OpCustomGeometryType.Opening;

                        OpCustomGeometry custGeo;
                        OpGeometryFactory.GetInstance().CreateCustomGeometryFromMergedBodyATF(out custGeo, opening, localTransform, type, OpCustomGeometryOperationType.Subtractive);
                        if (custGeo != null)
                        {
                            customGeometries.Add(custGeo);
                            success = true;
                        }
                    }
                    catch (Exception e)
                    {
                        AecAtfLogger.LogException(e, "Cannot create opening custom geometry {0}", opening);
                        continue;
                    }
                    finally
                    {
                        if (success == false)
                            AecAtfLogger.LogError("Fail to create opening custom geometry {0}", opening);
                    }
                }
            }
        }

        /// <summary>
        /// Converts each framework opening void into a subtractive opening or recess custom
        /// geometry. The placement is taken relative to the slab and then moved into the slab's
        /// ECS. Failures are logged per opening and the loop continues.
        /// </summary>
        private void ImportOpeningsQUALENIX(ref IList<OpCustomGeometry> customGeometries)
        {
            FwSlab fwSlab = ((FwSlab)FwObject);
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            using (Transaction trx = tm.StartTransaction())
            {
                SlabBase slab = tm.GetObject(AcadObjectId, OpenMode.ForWrite) as SlabBase;
                foreach (FwOpening opening in fwSlab.OpeningVoids)
                {
                    bool success = false;
                    try
                    {
                        IList<FwGeometry> geoList = OpGeometryFactory.GetBodyGeometry(opening);
                        if (geoList != null && geoList.Count > 0)
                        {
                            // The opening's placement is expressed relative to the slab's
                            // framework placement before being converted to a matrix.
                            Matrix3d openingPlacement = OpUtils.FwCoordToAcadMatrix3d(OpUtils.GetRelativePlacement(opening.Placement, FwObject.Placement));
                            //transform constructed from wall as a single row matrix in panametric object space, we need to modify the matrix
                            Matrix3d eCS = slab.GeoEcs;
                            eCS = eCS.Inverse();
                            openingPlacement = eCS.PostMultiplyBy(openingPlacement);

                            OpCustomGeometryType type = opening.IsRecess() ? OpCustomGeometryType.Recess : OpCustomGeometryType.Opening;
                            OpCustomGeometry custGeo = OpModifierHelper.CreateCustomGeometry(geoList, openingPlacement, -1, type, OpCustomGeometryOperationType.Subtractive);
                            if (custGeo != null)
                            {
                                customGeometries.Add(custGeo);
                                success = true;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        OpLogger.LogAppWarning(this, e.Message);
                        continue;
                    }
                    finally
                    {
                        if (success == false)
                        {
                            string warn = string.Format("Fail to create opening custom geometry [#{0}]", opening.GetOdIfcLineNumber().ToString());
                            OpLogger.LogAppError(this, warn);
                        }
                    }
                }
                trx.Commit();
            }
        }

        /// <summary>
        /// Transforms the whole slab, including its attached custom geometries, by the import
        /// placement.
        /// </summary>
        private void SetPlacement(Matrix3d slabplacement)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            using (Transaction trx = tm.StartTransaction())
            {
                SlabBase aecSlab = tm.GetObject(AcadObjectId, OpenMode.ForWrite) as SlabBase;
                aecSlab.TransformBy(slabplacement);
                trx.Commit();
            }
        }

        #region ----Update for Styler----

        /// <summary>
        /// Standard when the ATF brep's Z direction, once normalized, points exactly along plus or
        /// minus Z; a missing body or brep gives false.
        /// </summary>
        private bool IsStandardGeometryATF()
        {
            AecIfcCacheNode bodyNode = AecIfcCacheUtils.GetMainBodyNode(ATFCacheNode);
            if (bodyNode == null) return false;

            AecIfcBrepData brepData = (AecIfcBrepData)bodyNode.GetCustomData(CustomCacheNodeType.Brep);
            if (brepData == null) return false;

            Vector3d zdir = brepData.ZDir.GetNormal();
            if (zdir.IsEqualTo(new Vector3d(0, 0, 1)) || zdir.IsEqualTo(new Vector3d(0, 0, -1)))
                return true;

            return false;
        }

        /// <summary>
        /// Standard when any body item is an extrusion, bare or at the base of a CSG chain, whose
        /// normalized direction is exactly plus or minus Z. Tilted extrusions are skipped, and
        /// false is returned when none qualifies.
        /// </summary>
        private bool IsStandardGeometryQUALENIX()
        {
            IList<FwGeometry> geoList = OpGeometryFactory.GetBodyGeometry(FwObject);
            foreach (FwGeometry geo in geoList)
            {
                if (geo.GeometryType == enumGeoType.FWEXTRUDEDAREASOLID)
                {
                    FwExtrudedAreaSolid extrudeAnEllipse = geo as FwExtrudedAreaSolid;
                    FwVector extrudeDir = new FwVector(extrudeAnEllipse.Extrusion.X, extrudeAnEllipse.Extrusion.Y, extrudeAnEllipse.Extrusion.Z);//extrude along +z direction
                    extrudeDir.Normalize();
                    if (extrudeDir.Equals(new FwVector(0, 0, 1)))
                    {
                        return true;
                    }
                    else if (extrudeDir.Equals(new FwVector(0, 0, -1)))
                    {
                        return true;
                    }
                    continue;
                }
                else if (geo.GeometryType == enumGeoType.FWCSGSOLID)
                {
                    FwCSGSolid clipping = geo as FwCSGSolid;
                    FwGeometry extrudeAnellipse = IdentifyExtrudedSolidInClipping(clipping);
                    if (null != extrudeAnellipse && extrudeAnellipse.GeometryType == enumGeoType.FWEXTRUDEDAREASOLID)
                    {
                        FwExtrudedAreaSolid extrudeAnEllipse = extrudeAnellipse as FwExtrudedAreaSolid;
                        FwVector extrudeDir = new FwVector(extrudeAnEllipse.Extrusion.X, extrudeAnEllipse.Extrusion.Y, extrudeAnEllipse.Extrusion.Z);//extrude along +z direction
                        extrudeDir.Normalize();
                        if (extrudeDir.Equals(new FwVector(0, 0, 1)))
                        {
                            return true;
                        }
                        else if (extrudeDir.Equals(new FwVector(0, 0, -1)))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Follows first operands down nested CSG solids until an extruded area solid appears.
        /// Returns null when the chain ends on anything else.
        /// </summary>
        private FwGeometry IdentifyExtrudedSolidInClipping(FwCSGSolid clipping)
        {
            if (clipping == null)
            {
                return null;
            }
            if (clipping.FirstOperand is FwExtrudedAreaSolid)
            {
                return clipping.FirstOperand;
            }
            else
            {
                return IdentifyExtrudedSolidInClipping(clipping.FirstOperand as FwCSGSolid);
            }
        }

        /// <summary>
        /// Collects half-space solids from every CSG body item; items that are not CSG solids add
        /// nothing.
        /// </summary>
        private IList<FwGeometry> IdentifyBodyModifierGeometry()
        {
            IList<FwGeometry> geoList = new List<FwGeometry>();
            IList<FwGeometry> bdGeoList = OpGeometryFactory.GetBodyGeometry(FwObject);
            foreach (FwGeometry bdgeo in bdGeoList)
            {
                IdentifyHalfSpaceSolidInClipping(ref geoList, bdgeo as FwCSGSolid);
            }
            return geoList;
        }

        /// <summary>
        /// Walks the first-operand chain and collects each second operand that is a half space,
        /// outermost first. For ((E - H1) - H2) the list becomes [H2, H1].
        /// </summary>
        private void IdentifyHalfSpaceSolidInClipping(ref IList<FwGeometry> geoList, FwCSGSolid clipping)
        {
            if (clipping == null)
            {
                return;
            }
            if (clipping.SecondOperand is FwHalfSpaceSolid)
            {
                geoList.Add(clipping.SecondOperand);
            }
            IdentifyHalfSpaceSolidInClipping(ref geoList, clipping.FirstOperand as FwCSGSolid);
        }

        /// <summary>
        /// Reports the depth of the first extrusion found and whether it points along +Z. A bare
        /// extrusion always ends the search; inside a CSG chain, +Z and -Z end it, while other
        /// directions move on. Callers use the depth even when false is returned. Depth is 0 when
        /// no extrusion is found.
        /// </summary>
        private bool CheckExtrusionDirection(out double depth)
        {
            IList<FwGeometry> geoList = OpGeometryFactory.GetBodyGeometry(FwObject);
            foreach (FwGeometry geo in geoList)
            {
                if (geo.GeometryType == enumGeoType.FWEXTRUDEDAREASOLID)
                {
                    FwExtrudedAreaSolid extrudeAnEllipse = geo as FwExtrudedAreaSolid;
                    Vector3d extrudeDir = new Vector3d(extrudeAnEllipse.Extrusion.X, extrudeAnEllipse.Extrusion.Y, extrudeAnEllipse.Extrusion.Z);//extrude along +z direction
                    extrudeDir = extrudeDir.GetNormal();
                    depth = extrudeAnEllipse.GetExtrusionDepth();
                    if (extrudeDir.IsEqualTo(new Vector3d(0, 0, 1)))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (geo.GeometryType == enumGeoType.FWCSGSOLID)
                {
                    FwCSGSolid clipping = geo as FwCSGSolid;
                    FwGeometry extrudeAnellipse = IdentifyExtrudedSolidInClipping(clipping);
                    if (null != extrudeAnellipse && extrudeAnellipse.GeometryType == enumGeoType.FWEXTRUDEDAREASOLID)
                    {
                        FwExtrudedAreaSolid extrudeAnEllipse = extrudeAnellipse as FwExtrudedAreaSolid;
                        Vector3d extrudeDir = new Vector3d(extrudeAnEllipse.Extrusion.X, extrudeAnEllipse.Extrusion.Y, extrudeAnEllipse.Extrusion.Z);//extrude along +z direction
                        extrudeDir = extrudeDir.GetNormal();
                        depth = extrudeAnEllipse.GetExtrusionDepth();
                        if (extrudeDir.Equals(new Vector3d(0, 0, 1)))
                        {
                            return true;
                        }
                        else if (extrudeDir.Equals(new Vector3d(0, 0, -1)))
                        {
                            return false;
                        }
                    }
                }
            }
            depth = 0;
            return false;
        }

        /// <summary>
        /// Returns the extrusion vector of the first bare extrusion unnormalized, or of an
        /// extrusion inside a CSG chain normalized. Returns the zero vector when there is none,
        /// which callers detect by its length.
        /// </summary>
        private Vector3d GetExtrusionVector()
        {
            IList<FwGeometry> geoList = OpGeometryFactory.GetBodyGeometry(FwObject);
            foreach (FwGeometry geo in geoList)
            {
                if (geo.GeometryType == enumGeoType.FWEXTRUDEDAREASOLID)
                {
                    FwExtrudedAreaSolid extrudeAnEllipse = geo as FwExtrudedAreaSolid;
                    Vector3d extrudeDir = new Vector3d(extrudeAnEllipse.Extrusion.X, extrudeAnEllipse.Extrusion.Y, extrudeAnEllipse.Extrusion.Z);//extrude along +z direction
                    return extrudeDir;
                }
                else if (geo.GeometryType == enumGeoType.FWCSGSOLID)
                {
                    FwCSGSolid clipping = geo as FwCSGSolid;
                    FwGeometry extrudeAnellipse = IdentifyExtrudedSolidInClipping(clipping);
                    if (null != extrudeAnellipse && extrudeAnellipse.GeometryType == enumGeoType.FWEXTRUDEDAREASOLID)
                    {
                        FwExtrudedAreaSolid extrudeAnEllipse = extrudeAnellipse as FwExtrudedAreaSolid;
                        Vector3d extrudeDir = new Vector3d(extrudeAnEllipse.Extrusion.X, extrudeAnEllipse.Extrusion.Y, extrudeAnEllipse.Extrusion.Z);//extrude along +z direction
                        extrudeDir = extrudeDir.GetNormal();
                        return extrudeDir;
                    }
                }
            }
            return new Vector3d(0, 0, 0);
        }

        /// <summary>
        /// True when the opening is a single extrusion whose direction, moved into the
        /// slab-relative frame, is parallel or anti-parallel to the slab's extrusion. The slab's
        /// direction defaults to Z when it cannot be read.
        /// </summary>
        private bool IsStandardOpening(FwOpening opening)
        {
            bool opIsStandardOpening = false;
            IList<FwGeometry> geoList = OpGeometryFactory.GetBodyGeometry(opening);
            if (geoList.Count == 1 && geoList[0].GeometryType == enumGeoType.FWEXTRUDEDAREASOLID)
            {
                FwExtrudedAreaSolid extrudeAnEllipse = geoList[0] as FwExtrudedAreaSolid;
                Vector3d extrudeDir = new Vector3d(extrudeAnEllipse.Extrusion.X, extrudeAnEllipse.Extrusion.Y, extrudeAnEllipse.Extrusion.Z);
                Matrix3d openingPlacement = OpUtils.FwCoordToAcadMatrix3d(OpUtils.GetRelativePlacement(opening.Placement, FwObject.Placement));
                extrudeDir = extrudeDir.TransformBy(openingPlacement);
                Vector3d normal = Vector3d.ZAxis;
                geoList = OpGeometryFactory.GetBodyGeometry(FwObject);
                if (geoList.Count > 0)
                {
                    if (geoList[0].GeometryType == enumGeoType.FWEXTRUDEDAREASOLID)
                    {
                        FwExtrudedAreaSolid eAS = geoList[0] as FwExtrudedAreaSolid;
                        normal = new Vector3d(eAS.Extrusion.X, eAS.Extrusion.Y, eAS.Extrusion.Z);
                    }
                    else
                    {
                        FwCSGSolid clipping = geoList[0] as FwCSGSolid;
                        FwGeometry cs = IdentifyExtrudedSolidInClipping(clipping);
                        if (null != cs && cs.GeometryType == enumGeoType.FWEXTRUDEDAREASOLID)
                        {
                            FwExtrudedAreaSolid eAS = cs as FwExtrudedAreaSolid;
                            normal = new Vector3d(eAS.Extrusion.X, eAS.Extrusion.Y, eAS.Extrusion.Z);
                        }
                    }
                    if (normal.IsCodirectionalTo(extrudeDir))
                    {
                        return true;
                    }
                    else
                    {
                        if (normal.IsCodirectionalTo(extrudeDir.Negate()))
                        {
                            return true;
                        }
                    }
                }
            }
            return opIsStandardOpening;
        }

        /// <summary>
        /// Turns the framework material usage into style components. Layers become stacked
        /// components with fixed thickness and offset and their materials, a single material names
        /// the existing components, and a null usage only zeroes offsets for upward extrusions.
        /// Unsupported kinds are logged.
        /// </summary>
        private void CreateAcadSlabComponentsQUALENIX(ref SlabStyle slabStyle, FwMaterialSelect matComps)
        {
            Database db = HostApplicationServices.WorkingDatabase;

            // Without a usage, each existing component gets offset 0 when the body extrudes along
            // +Z; other directions keep the standard offsets.
            if (null == matComps)
            {
                foreach (SlabStyleComponent comp in slabStyle.Components)
                {
                    // Only Thickness is the case it is better to use offset though
                    Vector3d normal = GetExtrusionVector();
                    if (0.0 != normal.Length)
                    {
                        normal = GetExtrusionVector();
                        normal = normal.GetNormal();
                        if (normal.IsEqualTo(new Vector3d(0, 0, 1)))
                        {
                            comp.Position.SetFixedOffset(0);
                        }
                    }
                }
                return;
            }
            switch (matComps.MaterialType)
            {
                case FwMaterialSelect.enumHoldingHandle.MATERIAL_LAYER_SET:
                case FwMaterialSelect.enumHoldingHandle.MATERIAL_LAYER:
                    {
                        // Layers along a non-Z axis cannot be mapped to slab components; the style
                        // keeps its single standard component.
                        if (matComps.MaterialType == FwMaterialSelect.enumHoldingHandle.MATERIAL_LAYER_SET &&
                            matComps.Axis != enumMaterialLayerSetAxis.AXIS_Z)
                        {
                            string warnString = string.Format("Material layer set axis is Not Z, Slab #{0}", FwObject.GetOdIfcLineNumber().ToString());
                            OpLogger.LogAppWarning(this, warnString);
                            return;
                        }

                        double currentTh = 0.0;
                        bool isFirstComponent = true;
                        double revitOffset = 0.0;
                        bool layerSetUsageDirectionSense = matComps.DirectionSense == enumDirectionSense.POSITIVE;
                        Vector3d normal = GetExtrusionVector();
                        normal = normal.GetNormal();
                        bool usageDirSense = normal.IsEqualTo(new Vector3d(0, 0, 1));
                        if (usageDirSense != layerSetUsageDirectionSense)
                        {
                            // When the layer direction sense and the extrusion direction disagree,
                            // stacking starts one total thickness away: plus the thickness for +Z
                            // extrusions, minus it otherwise.
                            revitOffset = usageDirSense ? matComps.Thickness() : -matComps.Thickness();
                        }

                        for (int i = 0; i < matComps.ComponentList.Count; ++i)
                        {
                            FwMaterialSelect.Material curLayer = matComps.ComponentList[i];
                            // Positive sense places each layer after the previous ones, at start
                            // plus the earlier thicknesses; negative sense places it below, at
                            // start minus the thicknesses up to and including its own. Layers 0.1
                            // and 0.2 with positive sense give offsets 0 and 0.1; with negative
                            // sense they give -0.1 and -0.3.
                            revitOffset = layerSetUsageDirectionSense ? (revitOffset + currentTh) : (revitOffset - curLayer.m_thickness);

                            SlabStyleComponent comp;
                            // The first layer reuses the style's existing component, and later
                            // layers get new components initialized to standard.
                            if (isFirstComponent)
                            {
                                comp = slabStyle.Components[0];
                                isFirstComponent = false;
                            }
                            else
                            {
                                comp = new SlabStyleComponent();
                                comp.SetToStandard(db);
                                comp.SubSetDatabaseDefaults(db);
                                slabStyle.Components.Add(comp);
                            }
                            if (!string.IsNullOrEmpty(curLayer.m_materialName))
                            {
                                //may cause {"Code":"0x80004005","Description":"eInvalidInput","File":"msghandler.cpp@33276635@AecfwHandlerMessage-331"}
                                comp.Name = curLayer.m_materialName;// while Material layer index is missing.
                            }
                            comp.Position.SetFixedThickness(curLayer.m_thickness);
                            comp.Position.SetFixedOffset(revitOffset);

                            // Materials are matched to layers by index; a missing or unresolved
                            // material leaves the component's default material.
                            if (null != matComps.MaterialList[i])
                            {
                                FwMaterial fwMat = matComps.MaterialList[i];
                                ObjectId compMatId = OpMaterialDefinitionController.GetInstance().GetMaterialDefinition(fwMat);
                                if (!compMatId.IsNull)
                                {
                                    comp.MaterialId = compMatId;
                                }
                            }
                            // Stores this layer's thickness so the next layer with positive sense
                            // can be offset by it.
                            currentTh = curLayer.m_thickness;
                        }
                        break;
                    }
                // A single material without layers: every component gets that material name and
                // offset 0 for upward extrusions, and the resolved material is assigned to the
                // first component.
                case FwMaterialSelect.enumHoldingHandle.MATERIAL_NONE:
                    {
                        if (null != matComps.MaterialList[0] && null != matComps.ComponentList[0] && !string.IsNullOrEmpty(matComps.ComponentList[0].m_materialName))
                        {
                            FwMaterial fm = matComps.MaterialList[0] as FwMaterial;
                            ObjectId idAecMat = OpMaterialDefinitionController.GetInstance().GetMaterialDefinition(fm);
                            foreach (SlabStyleComponent comp in slabStyle.Components)
                            {
                                Vector3d normal = GetExtrusionVector();
                                normal = normal.GetNormal();
                                if (normal.IsEqualTo(new Vector3d(0, 0, 1)))
                                {
                                    comp.Position.SetFixedOffset(0);
                                }

                                comp.Name = matComps.ComponentList[0].m_materialName;

                                if (!idAecMat.IsNull)
                                {
                                    slabStyle.Components[0].MaterialId = idAecMat;
                                }
                            }
                        }
                        break;
                    }
                default:
                    {
                        // Other material kinds are not mapped; the style keeps its standard
                        // component.
                        string warnString = string.Format("Unsupported material type [{0}] , Slab #{1}", matComps.MaterialType.ToString(), FwObject.GetOdIfcLineNumber().ToString());
                        OpLogger.LogAppWarning(this, warnString);
                    }
                    break;
            }
        }

        /// <summary>
        /// ATF counterpart of the component builder. It uses the brep Z direction for orientation
        /// (zero when unavailable), the instance data for direction sense and axis, and the layer
        /// set's total thickness for the starting offset.
        /// </summary>
        public void CreateAcadSlabComponentsATF(ref SlabStyle slabStyle, AecIfcMaterialLayerSetData matLayerData)
        {
            Database db = HostApplicationServices.WorkingDatabase;


            AecIfcCacheNode bodyNode = AecIfcCacheUtils.GetMainBodyNode(ATFCacheNode);
            AecIfcBrepData brepData = (AecIfcBrepData)bodyNode?.GetCustomData(CustomCacheNodeType.Brep);

            Vector3d normal = brepData?.ZDir ?? new Vector3d(0, 0, 0);

            bool normalUp = normal.GetNormal().IsEqualTo(new Vector3d(0, 0, 1));
            if (matLayerData == null)
            {
                // Without layer data, offsets are zeroed only for a non-zero upward normal.
                if (normalUp && normal.Length != 0)
                {
                    foreach (SlabStyleComponent comp in slabStyle.Components)
                    {
                        comp.Position.SetFixedOffset(0);
                    }
                }

                return;
            }

            AecIfcInstanceData instanceData = (AecIfcInstanceData)ATFCacheNode.GetCustomData(CustomCacheNodeType.ObjectInstanceData);

            // The axis check applies only when the instance has a layer set usage.
            if (instanceData.HasLayerSetUsage && instanceData.LayerSetDirection != enumMaterialLayerSetAxis.AXIS_Z)
            {
                string warnString = string.Format("Material layer set axis is Not Z, Slab #{0}", FwObject.GetOdIfcLineNumber().ToString());
                OpLogger.LogAppWarning(this, warnString);
                return;
            }

            double currentTh = 0.0;
            double revitOffset = 0.0;
            bool compFirst = true;
            bool layerSetDirectionSense = instanceData.DirectionSense;
            if (normalUp != layerSetDirectionSense)
            {
                // Same starting rule as the framework version: a disagreement between the normal
                // and the direction sense starts stacking one total thickness up or down.
                revitOffset = normalUp ? matLayerData.TotalThickness : -matLayerData.TotalThickness;
            }

            for (int i = 0; i < matLayerData.MaterialLayers.Count; ++i)
            {
                AecIfcMaterialLayerData curLayer = matLayerData.MaterialLayers[i];
                // Offsets accumulate as in the framework version, using the previous layer's
                // thickness for positive sense and the current layer's for negative sense.
                revitOffset = layerSetDirectionSense ? (revitOffset + currentTh) : (revitOffset - curLayer.Thickness);

                SlabStyleComponent comp;

                if (compFirst)
                {
                    comp = slabStyle.Components[0];
                    compFirst = false;
                }
                else
                {
                    comp = new SlabStyleComponent();
                    comp.SetToStandard(db);
                    comp.SubSetDatabaseDefaults(db);
                    slabStyle.Components.Add(comp);
                }

                string matName = AecIfcCacheUtils.GetMaterialName(curLayer);
                if (!string.IsNullOrEmpty(matName))
                {
                    //may cause {"Code":"0x80004005","Description":"eInvalidInput","File":"msghandler.cpp@33276635@AecfwHandlerMessage-331"}
                    comp.Name = matName;// while Material layer index is missing.
                }
                comp.Position.SetFixedThickness(curLayer.Thickness);
                comp.Position.SetFixedOffset(revitOffset);

                // Materials are resolved per layer; a null result keeps the component's default
                // material.
                ObjectId compMatId = OpMaterialDefinitionController.GetInstance().GetMaterialDefinition(curLayer);
                if (!compMatId.IsNull)
                {
                    comp.MaterialId = compMatId;
                }
                currentTh = curLayer.Thickness;
            }
        }

        /// <summary>
        /// Sets the slab's base thickness from the best available source, and writes it only when
        /// the value is positive. ATF tries the property set value, then the extrusion height, then
        /// the framework extrusion depth. QUALENIX uses the slab's own thickness, replaced by the
        /// extrusion depth when there are no material layers.
        /// </summary>
        protected void SetBaseThickness()
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            using (Transaction trx = tm.StartTransaction())
            {
                SlabBase slabBase = tm.GetObject(AcadObjectId, OpenMode.ForWrite) as SlabBase;
                double baseThickness = 0;
                if (UseATF)
                {
                    //this value is sometimes zero, if it is zero use curve height
                    baseThickness = AecIfcCacheUtils.GetBaseThickness(ATFCacheNode, AEC_IFC_STR.CUSTOM_PSET_SLAB);
                    if (baseThickness <= 0)
                        baseThickness = AecIfcCacheUtils.GetExtrusionHeight(ATFCacheNode);
                    // The out value is written even when the call returns false, so the depth of a
                    // downward extrusion is still used; the fallback message is logged only for a
                    // positive +Z depth.
                    if (baseThickness <= 0 && CheckExtrusionDirection(out baseThickness))//the height of extrusion,e.g. direction z length = 848mm
                    {
                        if (baseThickness > 0)
                            OpAtfUtils.LogQUALENIXFallback("Failed to get the base height from ATF, use QUALENIX to get the extrusion height.", FwObject);
                    }
                }
                else
                {
                    FwSlab slab = FwObject as FwSlab;
                    if (slab.BaseThickness > 0)
                        baseThickness = slab.BaseThickness;
                    // With no material layers the extrusion depth replaces the slab value
                    // regardless of direction; when no extrusion is found it becomes 0 and nothing
                    // is written.
                    if (null == slab.MaterialComponents || FwMaterialSelect.enumHoldingHandle.MATERIAL_NONE == slab.MaterialComponents.MaterialType)
                        CheckExtrusionDirection(out baseThickness);
                }

                if (baseThickness > 0)
                {
                    slabBase.BaseThickness = baseThickness;
                }
                trx.Commit();
            }
        }

        /// <summary>
        /// Attaches each custom geometry to the slab's style components: a negative component index
        /// applies it to every component, an in-range index to that one component, and an
        /// out-of-range index is skipped.
        /// </summary>
        private void ApplyModifiers(ref IList<OpCustomGeometry> customGeometries)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            using (Transaction trx = tm.StartTransaction())
            {
                SlabBase aecSlab = tm.GetObject(AcadObjectId, OpenMode.ForWrite) as SlabBase;
                SlabStyle aecStyle = (SlabStyle)aecSlab.StyleId.GetObject(OpenMode.ForRead);

                foreach (OpCustomGeometry modifier in customGeometries)
                {
                    if (modifier.ComponenIndex < 0)
                    {
                        foreach (SlabStyleComponent comp in aecStyle.Components)
                        {
                            AttachCustomGeometry(aecSlab, comp.Id, modifier);
                        }
                    }
                    else
                    {
                        if (modifier.ComponenIndex < aecStyle.Components.Count)
                        {
                            AttachCustomGeometry(aecSlab, aecStyle.Components[modifier.ComponenIndex].Id, modifier);
                        }
                    }
                }
                trx.Commit();
            }
        }

        /// <summary>
        /// Adds one custom geometry body for a component, with the matching operation type; unknown
        /// types become Subtractive. The modeler tolerance is first set from the framework
        /// precision. For full slabs the modifier body is offset and written back into the mass
        /// element before being copied.
        /// </summary>
        private void AttachCustomGeometry(SlabBase aecSlab, short compId, OpCustomGeometry modifier)
        {
            double toler = FwConfigurator.GetInstance().Precision;
            CmStream.SetAModelerTolerance(toler);

            SlabCustomGeometryBody csg = new SlabCustomGeometryBody();
            csg.SetToStandard(HostApplicationServices.WorkingDatabase);
            csg.SubSetDatabaseDefaults(HostApplicationServices.WorkingDatabase);
            csg.ComponentId = compId;
            switch (modifier.OperationType)
            {
                case OpCustomGeometryOperationType.AdditiveCutOpening:
                    csg.OperationType = SlabCustomGeometryOperationType.AdditiveCutOpening;
                    break;
                case OpCustomGeometryOperationType.Replace:
                    csg.OperationType = SlabCustomGeometryOperationType.Replace;
                    break;
                case OpCustomGeometryOperationType.Subtractive:
                    csg.OperationType = SlabCustomGeometryOperationType.Subtractive;
                    break;
                default:
                    csg.OperationType = SlabCustomGeometryOperationType.Subtractive;
                    break;
            }
            // The description is copied from the modifier onto the custom geometry body.
            csg.Description = modifier.Description;
            if (aecSlab is Slab)
            {
                Body offsetedModifier = OpGeometryFactory.GetInstance().OffsetBody(modifier.MassElement.Body);
                modifier.MassElement.SetBody(offsetedModifier, false);
            }
            csg.SetBodyFromMassElement(modifier.MassElement, Matrix3d.Identity);
            aecSlab.CustomGeometries.Add(csg);
        }
        #endregion

        #endregion // ----- Import Methods -----

        #region ----- Style Factory -----
        /// <summary>
        /// Style factory entry point, dispatching on the import path currently in use.
        /// </summary>
        public ObjectId CreateAcadStyle()
        {
            if (UseATF)
            {
                return CreateAcadStyleATF();
            }
            return CreateAcadStyleQUALENIX();
        }
        /// <summary>
        /// Clones the standard slab style under the framework type's name and trims its components.
        /// Components are rebuilt from the instance's material usage, else from the type's layer
        /// list, else with no usage. Type attributes are imported last and the new style id is
        /// returned.
        /// </summary>
        public ObjectId CreateAcadStyleQUALENIX()
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            using (Transaction trx = tm.StartTransaction())
            {
                BlockTable acBlkTbl = (BlockTable)tm.GetObject(db.BlockTableId, OpenMode.ForRead, false);
                BlockTableRecord acBlkTblRec = (BlockTableRecord)tm.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite, false);
                // The database's standard slab style is the template for every created style.
                ObjectId styleId = DictionarySlabStyle.GetStandardStyle(db);
                SlabStyle styleBase = styleId.GetObject(OpenMode.ForRead) as SlabStyle;
                this.RemovePropSetInStyleCreation(styleId);
                DictionarySlabStyle dictSlabStyle = new DictionarySlabStyle(db);
                FwSlab fwSlab = FwObject as FwSlab;
                FwSlabStyle slabStyle = fwSlab.Style as FwSlabStyle;
                string name = slabStyle.Name;
                // The clone is added to the slab style dictionary under the type name, which
                // validation has already made valid and unique.
                ObjectId slabStyleId = dictSlabStyle.CloneEntry(styleBase, name);
                SlabStyle slabTypeStyle = slabStyleId.GetObject(OpenMode.ForWrite) as SlabStyle;
                if (slabTypeStyle.Components.Count > 1)
                {
                    for (int i = 0; i < slabTypeStyle.Components.Count - 1; ++i)
                        slabTypeStyle.Components.RemoveAt(i + 1);
                }

                // Copies general type information such as name and description onto the new style.
                SetGeneralStyleInfo<SlabStyle>(slabTypeStyle, slabStyle);
                // The instance's material usage is tried first, then the type's layer list.
                if (null != fwSlab.MaterialComponents)
                {
                    CreateAcadSlabComponentsQUALENIX(ref slabTypeStyle, fwSlab.MaterialComponents);
                }
                else if (null != slabStyle.LayerList)
                {
                    CreateAcadSlabComponentsQUALENIX(ref slabTypeStyle, slabStyle.LayerList);
                }
                else
                {
                    CreateAcadSlabComponentsQUALENIX(ref slabTypeStyle, null);
                }

                ImportStyleAttributes(s_propIfcSlabType, slabTypeStyle, slabStyle);
                trx.Commit();
                return slabStyleId;
            }
        }

        /// <summary>
        /// ATF counterpart: the style is named from the unique name stored on the cache node during
        /// validation, converted to a valid name, or from the slab style counter when none was
        /// stored. Components come from the instance layer set, then the type's, then none.
        /// </summary>
        public ObjectId CreateAcadStyleATF()
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;

            using (Transaction trx = tm.StartTransaction())
            {
                BlockTable acBlkTbl = (BlockTable)tm.GetObject(db.BlockTableId, OpenMode.ForRead, false);
                BlockTableRecord acBlkTblRec = (BlockTableRecord)tm.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite, false);
                ObjectId styleId = DictionarySlabStyle.GetStandardStyle(db);
                SlabStyle styleBase = styleId.GetObject(OpenMode.ForRead) as SlabStyle;
                DictionarySlabStyle dictSlabStyle = new DictionarySlabStyle(db);
                // The name was stored by validateStyleATF under this dictionary key.
                string name = OpStyleUtils.GetLastUniqueStyleName(ATFCacheNode, SLABDICTIONARYKEY);
                if (!string.IsNullOrEmpty(name))
                {
                    name = OpACANameHelper.GetInstance().convertToACAvalidString(GetType(), name);
                }
                else
                {
                    name = OpStaticCounters.GetIncrementedName(kCounterType.OpSlabStyle);
                }
                ObjectId slabStyleId = dictSlabStyle.CloneEntry(styleBase, name);

                SlabStyle slabTypeStyle = slabStyleId.GetObject(OpenMode.ForWrite) as SlabStyle;
                if (slabTypeStyle.Components.Count > 1)
                {
                    for (int i = 0; i < slabTypeStyle.Components.Count - 1; ++i)
                        slabTypeStyle.Components.RemoveAt(i + 1);
                }

                this.RemovePropSetInStyleCreation(styleId);
                SetGeneralStyleInfoATF<SlabStyle>(slabTypeStyle);
                ImportStyleAttributes(s_propIfcSlabType, slabTypeStyle, null);
                if (null != ATFMatLayerSetData)
                {
                    CreateAcadSlabComponentsATF(ref slabTypeStyle, ATFMatLayerSetData);
                }
                else
                {
                    AecIfcMaterialLayerSetData mlsData = AecIfcCacheUtils.GetMaterialLayerData(ATFCacheNode.Style);
                    if (mlsData != null)
                    {
                        CreateAcadSlabComponentsATF(ref slabTypeStyle, mlsData);
                    }
                    else
                    {
                        CreateAcadSlabComponentsATF(ref slabTypeStyle, null);
                    }
                }

                trx.Commit();
                return slabStyleId;
            }
        }

        /// <summary>
        /// Standard-style entry point, dispatching on the import path.
        /// </summary>
        public ObjectId CreateAcadStdStyle()
        {
            if (UseATF)
            {
                return CreateAcadStdStyleATF();
            }
            return CreateAcadStdStyleQUALENIX();
        }
        /// <summary>
        /// Creates a counter-named clone of the standard style with components from the instance
        /// material usage. The counter is incremented until the generated name is free, so existing
        /// styles are never overwritten.
        /// </summary>
        public ObjectId CreateAcadStdStyleQUALENIX()
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            ObjectId slabStyleId;
            FwSlab fwSlab = FwObject as FwSlab;
            using (Transaction trx = tm.StartTransaction())
            {
                BlockTable acBlkTbl = (BlockTable)tm.GetObject(db.BlockTableId, OpenMode.ForRead, false);

                ObjectId styleId = DictionarySlabStyle.GetStandardStyle(db);
                slabStyleId = styleId;
                SlabStyle styleBase = tm.GetObject(slabStyleId, OpenMode.ForRead) as SlabStyle;
                DictionarySlabStyle dictSlabStyle = new DictionarySlabStyle(db);
                string name = string.Empty;
                do
                {
                    // For example, if the first two generated names already exist, the loop runs
                    // three times and uses the third name.
                    OpStaticCounters.Increment(kCounterType.OpSlabStyle);
                    name = OpStaticCounters.GetIncrementedName(kCounterType.OpSlabStyle);
                } while (dictSlabStyle.Has(name, trx));
                slabStyleId = dictSlabStyle.CloneEntry(styleBase, name);
                SlabStyle slabTypeStyle = tm.GetObject(slabStyleId, OpenMode.ForWrite) as SlabStyle;
                if (null != fwSlab.MaterialComponents)
                {
                    CreateAcadSlabComponentsQUALENIX(ref slabTypeStyle, fwSlab.MaterialComponents);
                }
                else
                {
                    CreateAcadSlabComponentsQUALENIX(ref slabTypeStyle, null);
                }
                trx.Commit();
            }
            return slabStyleId;

        }

        /// <summary>
        /// ATF counterpart of the counter-named standard style, with components from the instance
        /// layer set data.
        /// </summary>
        public ObjectId CreateAcadStdStyleATF()
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            ObjectId slabStyleId;
            using (Transaction trx = tm.StartTransaction())
            {
                BlockTable acBlkTbl = (BlockTable)tm.GetObject(db.BlockTableId, OpenMode.ForRead, false);
                ObjectId styleId = DictionarySlabStyle.GetStandardStyle(db);
                slabStyleId = styleId;
                SlabStyle styleBase = tm.GetObject(slabStyleId, OpenMode.ForRead) as SlabStyle;
                DictionarySlabStyle dictSlabStyle = new DictionarySlabStyle(db);
                string name = string.Empty;
                do
                {
                    OpStaticCounters.Increment(kCounterType.OpSlabStyle);
                    name = OpStaticCounters.GetIncrementedName(kCounterType.OpSlabStyle);
                } while (dictSlabStyle.Has(name, trx));
                slabStyleId = dictSlabStyle.CloneEntry(styleBase, name);
                SlabStyle slabTypeStyle = tm.GetObject(slabStyleId, OpenMode.ForWrite) as SlabStyle;
                CreateAcadSlabComponentsATF(ref slabTypeStyle, ATFMatLayerSetData);
                trx.Commit();
            }
            return slabStyleId;
        }

        /// <summary>
        /// Export-side style factory: builds a framework slab style from the drawing style's
        /// general info, its component layers, type attributes and type property sets. The slab
        /// type is left NOTDEFINED. The layer list is null when components overlap.
        /// </summary>
        public FwStyleBase CreateFwStyle()
        {
            Slab aecSlab = AcadObjectId.GetObject(OpenMode.ForRead) as Slab;
            ObjectId styleId = aecSlab.StyleId;
            SlabStyle slabTy = styleId.GetObject(OpenMode.ForRead) as SlabStyle;

            enumSlabType slabType = enumSlabType.NOTDEFINED;

            OpGeneralStyleInfo info = GetGeneralStyleInfo<SlabStyle>(slabTy);
            string typeName = info.Name;
            FwSlabStyle slabByType = new FwSlabStyle(ref typeName, ref slabType);
            slabByType.SlabType = slabType;
            slabByType.Description = info.Description;
            slabByType.KeyNote = info.Keynote;
            slabByType.IsBoundaryForAutomaticSpaces = info.IsBoundaryForAutomaticSpaces;

            bool hasOverlappedComponents = false;
            // Called with bIsStyle true, so only the layer set is built; axis and offset are added
            // per instance in Export.
            slabByType.LayerList = CreateSlabComponents(aecSlab, out hasOverlappedComponents, true);

            ExportStyleAttributes(s_propIfcSlabType, slabTy, slabByType);
            OpStylePropertySetsExporter psetExporter = new OpStylePropertySetsExporter(aecSlab, slabByType);
            psetExporter.Export();
            return slabByType;
        }

        /// <summary>
        /// No standard framework style is produced for slabs; callers receive null.
        /// </summary>
        public FwStyleBase CreateStandardFwStyle()
        {
            return null;
        }

        #endregion

        #region IValidateStyle Members

        /// <summary>
        /// Finds a similar existing style for the ATF type, or a unique name for a new one, keyed
        /// by the type's step id (0 without a type). The chosen name is stored on the cache node
        /// for CreateAcadStyleATF to read.
        /// </summary>
        public override ObjectId validateStyleATF()
        {
            ulong styleStepId = (ulong)(ATFCacheNode.Style != null ? ATFCacheNode.Style.StepId : 0);

            string name = OpStyleUtils.GetLastUniqueStyleName(ATFCacheNode, SLABDICTIONARYKEY);
            (ObjectId styleId, string name1, string name2) = OpStyleUtils.GetSimilarStyleOrUniqueStyleName(name, styleStepId, SLABDICTIONARYKEY, kCounterType.OpSlabStyle, this);
            ObjectId similarStyleId = styleId;
            string returnName = name1;
            OpStyleUtils.StoreNewUniqueStyleName(ATFCacheNode, SLABDICTIONARYKEY, returnName);
            return (similarStyleId);
        }
        /// <summary>
        /// Uses the shared static last-created name so consecutive slabs can update and reuse it.
        /// </summary>
        public override ObjectId validateStyle(FwStyleBase style)
        {
            return validateStyle(style, SLABDICTIONARYKEY, ref m_sLastCreatedStyle);
        }

        /// <summary>
        /// Makes the framework style's name valid or generates one, then resolves an existing
        /// style: by name when the first-style option is set, otherwise by fingerprint. isLayerNull
        /// is true when the style already has a layer list. Only when it does not is the instance's
        /// material usage lent to the style for matching, and it is cleared again afterward.
        /// </summary>
        protected ObjectId validateStyle(FwStyleBase style, string dictionaryKey, ref string lastCreatedStyle)
        {
            if (!(style is FwSlabStyle))
            {
                OpLogger.LogAppError(this, "Wrong style passed into Validator");
                return ObjectId.Null;
            }
            FwSlabStyle slabStyle = style as FwSlabStyle;
            FwSlab fwSlab = FwObject as FwSlab;

            bool isLayerNull = false;
            if (null != slabStyle.LayerList)
            {
                isLayerNull = true;
            }
            // The name is converted into a valid style name; an empty name gets a
            // counter-generated one.
            if (!String.IsNullOrEmpty(style.Name))
            {
                string encodedStyleName = OpACANameHelper.GetInstance().convertToACAvalidString(GetType(), style.Name);
                style.Name = encodedStyleName;
            }
            else
            {
                style.Name = OpStaticCounters.GetIncrementedName(kCounterType.OpSlabStyle);
            }
            if (!isLayerNull && null != fwSlab.MaterialComponents)
            {
                slabStyle.LayerList = fwSlab.MaterialComponents;
            }
            ObjectId returnId = ObjectId.Null;
            // By-name lookup returns whatever style already has that name, without comparing
            // content.
            if (OpValidator.GetInstance().UseFirstStyle)
            {
                returnId = OpStyleUtils.GetStyleFromDictionaryIfExists(slabStyle.Name, dictionaryKey);
            }
            else
            {
                returnId = SimilarStyle(slabStyle, dictionaryKey, ref lastCreatedStyle);
            }

            if (!isLayerNull)
            {
                slabStyle.LayerList = null;
            }

            return returnId;
        }


        /// <summary>
        /// Matches by fingerprint within the dictionary. If a style of the same name exists and an
        /// equivalent fingerprint is found, that style's id is returned. If not, the framework name
        /// is incremented until it is free and recorded as the style to create. A name that does
        /// not exist yet is recorded and Null is returned so a new style is created. A missing
        /// dictionary also gives Null.
        /// </summary>
        private ObjectId SimilarStyle(FwSlabStyle fwStyle, string dictionaryKey, ref string lastCreatedStyle)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            ObjectId returnId = ObjectId.Null;
            using (Transaction trx = tm.StartTransaction())
            {
                DBDictionary nod = (DBDictionary)tm.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead, false);
                if (nod.Contains(dictionaryKey))
                {
                    DBDictionary wkarNod = (DBDictionary)tm.GetObject(nod.GetAt(dictionaryKey), OpenMode.ForRead, false);
                    if (wkarNod.Count == 0)
                    {
                        ObjectId defStyleId = DictionarySlabStyle.GetStandardStyle(db);
                    }
                    // The previously created style's fingerprint is refreshed so later slabs can
                    // match against it.
                    if (!string.IsNullOrEmpty(lastCreatedStyle) && wkarNod.Contains(lastCreatedStyle))
                    {
                        //update
                        OpFingerprintStyleController.GetInstance().UpdateFingerPrintFromADTStyle(wkarNod.GetAt(lastCreatedStyle), this);
                    }
                    if (wkarNod.Contains(fwStyle.Name))
                    {
                        DBObject styleObject = tm.GetObject(wkarNod.GetAt(fwStyle.Name), OpenMode.ForRead);
                        // The existing same-name style's fingerprint is refreshed before the new
                        // fingerprint is compared.
                        OpFingerprintStyleController.GetInstance().UpdateFingerPrintFromADTStyle(wkarNod.GetAt(fwStyle.Name), this);
                        OpStyleFingerprintBase fingerPrint = OpFingerprintStyleController.GetInstance().GenerateStyleFingerPrint(fwStyle, this);
                        if (null != fingerPrint)
                        {
                            // Matching is limited to styles of the same runtime class as the
                            // existing same-name style.
                            returnId = OpFingerprintStyleController.GetInstance().MatchingFingerPrintStyle(fingerPrint, styleObject.GetRXClass().Name);
                            if (!OpUtils.IsValidObjectId(returnId))
                            {
                                do
                                {
                                    // The name is incremented until it is unused; for example, if
                                    // "Slab" and the next generated name both exist, the name
                                    // after that is used.
                                    fwStyle.Name = OpUtils.GetIncrementedName(fwStyle.Name);
                                }
                                while (wkarNod.Contains(fwStyle.Name));
                                fwStyle.Name = fwStyle.Name;
                                lastCreatedStyle = fwStyle.Name;
                            }
                            else
                            {
                                // A successful match means no new style will be created, so
                                // nothing is pending a fingerprint update.
                                lastCreatedStyle = string.Empty;
                            }
                        }
                    }
                    else
                    {
                        lastCreatedStyle = fwStyle.Name;
                    }
                }
                trx.Commit();
            }
            return returnId;
        }

        #endregion

        #region IStyleFingerprintAdapter Members
        /// <summary>
        /// Placeholder layer name used when a style has no layer data.
        /// </summary>
        const string DEFAULTMATERIALNAME = "Unnamed";
        const double DEFAULTTHICKNESS = 0.0;
        /// <summary>
        /// Offset line value used when the layer data has no set usage, so such styles do not
        /// compare equal to ones whose offset is 0.
        /// </summary>
        const double DEFAULTFORINVALIDOFFSET = -9999.99;
        const double DEFAULTOFFSET = 0.0;

        /// <summary>
        /// Fingerprint for the ATF type: defaults to one unnamed zero-thickness layer and offset 0,
        /// then fills in layer names and thicknesses from the type's layer set, or from the
        /// instance's. The usage offset is used when present, otherwise the invalid-offset marker.
        /// The type's property set fingerprints are appended. Returns null without a type.
        /// </summary>
        public OpStyleFingerprintBase GenerateFingerPrintATF()
        {
            if (ATFCacheNode.Style == null)
                return null;

            OpSlabStyleFingerprint fingerprint = new OpSlabStyleFingerprint(OpStyleUtils.GetLastUniqueStyleName(ATFCacheNode, SLABDICTIONARYKEY));
            fingerprint.MaterialLayer = new string[] { DEFAULTMATERIALNAME };
            fingerprint.OffsetMaterialLayer = new double[] { DEFAULTTHICKNESS };
            fingerprint.OffsetLine = DEFAULTOFFSET;
            fingerprint.DependsOnInstance = false;

            AecIfcMaterialLayerSetData matLayerset = AecIfcCacheUtils.GetMaterialLayerData(ATFCacheNode.Style);
            if (matLayerset == null && ATFMatLayerSetData != null)
            {
                matLayerset = ATFMatLayerSetData;
            }

            if (matLayerset != null)
            {
                // Arrays are sized to the layer count and filled in layer order.
                int MaxValue = matLayerset.MaterialLayers.Count;
                string[] materialLayers = new string[MaxValue];
                double[] materialLayerThickness = new double[MaxValue];
                for (int i = 0; i < MaxValue; i++)
                {
                    string matName = AecIfcCacheUtils.GetMaterialName(matLayerset.MaterialLayers[i]);
                    materialLayers.SetValue(matName, i);
                    materialLayerThickness.SetValue((matLayerset.MaterialLayers[i]).Thickness, i);
                }
                fingerprint.MaterialLayer = materialLayers;
                fingerprint.OffsetMaterialLayer = materialLayerThickness;

                // The offset line comes from the instance's layer set usage when it has one.
                AecIfcInstanceData preferred = (AecIfcInstanceData)ATFCacheNode.GetCustomData(CustomCacheNodeType.ObjectInstanceData);
                if (preferred.HasLayerSetUsage)
                {
                    fingerprint.OffsetLine = preferred.Offset;
                }
                else
                {
                    fingerprint.OffsetLine = DEFAULTFORINVALIDOFFSET;
                }
            }

            // Each property set of the type contributes its own fingerprint so that types with
            // different property data do not match.
            IList<OpPropertySet> PropertySets = OpPropertySetUtils.ConvertPSet(ATFCacheNode.Style, true);
            foreach (OpPropertySet propertySet in PropertySets)
            {
                OpPSetFingerPrint propertySetFingerprint = propertySet.FingerPrint;
                fingerprint.PropertSetFingerprint.Add(propertySetFingerprint);
            }
            return fingerprint;
        }

        /// <summary>
        /// Fingerprint for a framework slab style. Without a layer list it holds one default
        /// unnamed zero-thickness layer and offset 0. Otherwise it holds the layer names and
        /// thicknesses in list order, with the usage offset for layer-set or layer kinds and the
        /// invalid-offset marker otherwise. Property set definitions are appended. Non-slab styles
        /// give null.
        /// </summary>
        public OpStyleFingerprintBase GenerateFingerPrint(FwStyleBase fwstyle)
        {
            if (!(fwstyle is FwSlabStyle))
            {
                return null;
            }
            FwSlabStyle basestyle = (FwSlabStyle)fwstyle;
            OpSlabStyleFingerprint ssfingerprint = new OpSlabStyleFingerprint(fwstyle.Name);
            if (basestyle.LayerList == null)
            {
                ssfingerprint.DependsOnInstance = true;
                // material layer
                string[] materiallayer_value = new string[1];
                double[] materiallayerthickness_values = new double[1];
                materiallayer_value.SetValue(DEFAULTMATERIALNAME, 0);
                materiallayerthickness_values.SetValue(DEFAULTTHICKNESS, 0);
                ssfingerprint.MaterialLayer = materiallayer_value;
                ssfingerprint.OffsetMaterialLayer = materiallayerthickness_values;
                ssfingerprint.OffsetLine = DEFAULTOFFSET;
                ssfingerprint.DependsOnInstance = false;
            }
            else
            {
                // material layer
                string[] materiallayer_value = new string[basestyle.LayerList.ComponentList.Count];
                double[] materiallayerthickness_values = new double[basestyle.LayerList.ComponentList.Count];
                for (int i = 0; i < basestyle.LayerList.ComponentList.Count; i++)
                {
                    materiallayer_value.SetValue(basestyle.LayerList.ComponentList[i].m_materialName, i);
                    materiallayerthickness_values.SetValue(basestyle.LayerList.ComponentList[i].m_thickness, i);
                }
                ssfingerprint.MaterialLayer = materiallayer_value;
                ssfingerprint.OffsetMaterialLayer = materiallayerthickness_values;

                // Only layer-set and single-layer usages carry a meaningful offset line.
                if (basestyle.LayerList.MaterialType == Autodesk.Aec.Ifc.FrameWork.FwMaterialSelect.enumHoldingHandle.MATERIAL_LAYER_SET ||
                        basestyle.LayerList.MaterialType == Autodesk.Aec.Ifc.FrameWork.FwMaterialSelect.enumHoldingHandle.MATERIAL_LAYER)
                {
                    ssfingerprint.OffsetLine = basestyle.LayerList.Offset;
                }
                else
                {
                    ssfingerprint.OffsetLine = DEFAULTFORINVALIDOFFSET;
                }
                ssfingerprint.DependsOnInstance = false;
            }
            // PSetFingerprint
            if (basestyle.PropertySets != null)
            {
                // One fingerprint per property set definition, built from its name and property
                // list.
                foreach (KeyValuePair<string, IList<Autodesk.Aec.Ifc.FrameWork.FwProperty>> psetdefinition in basestyle.PropertySets.PropertyDictionary)
                {
                    OpPSetFingerPrint prop_val = new OpPSetFingerPrint(psetdefinition.Key, psetdefinition.Value);
                    ssfingerprint.PropertSetFingerprint.Add(prop_val);
                }
            }
            return ssfingerprint;
        }
        /// <summary>
        /// Fingerprint for an existing drawing slab style. It depends on the instance when any
        /// component's thickness follows the slab instance. A single instance-dependent component
        /// with an instance offset becomes one named layer with default thickness and offset 0.
        /// Fixed components are sorted into names, thicknesses and the minimum offset. Property set
        /// fingerprints are appended.
        /// </summary>
        public OpStyleFingerprintBase GenerateFingerPrint(ObjectId objid)
        {
            if (!OpUtils.IsValidObjectId(objid))
            {
                return null;
            }
            OpSlabStyleFingerprint fingerprint;
            Database db = objid.Database;
            TransactionManager tm = db.TransactionManager;
            using (Transaction trx = tm.StartTransaction())
            {
                SlabStyle style = (SlabStyle)tm.GetObject(objid, OpenMode.ForRead);
                if (null == style)
                {
                    return null;
                }
                fingerprint = new OpSlabStyleFingerprint(style.Name);

                bool hasMat = false;
                // Stops at the first component whose position depends on the instance thickness or
                // uses an instance thickness value.
                for (int i = 0; i < style.Components.Count; i++)
                {
                    if (!hasMat)
                    {
                        if (style.Components[i].Position.DependsOnSlabInstanceThickness || style.Components[i].Position.Thickness.UseInstanceValue)
                        {
                            hasMat = true;
                            break;
                        }
                    }
                }
                fingerprint.DependsOnInstance = hasMat;
                if (fingerprint.DependsOnInstance && 1 == style.Components.Count && style.Components[0].Position.Offset.UseInstanceValue)
                {
                    // material layer
                    string[] materiallayer_value = new string[1];
                    materiallayer_value[0] = style.Components[0].Name;
                    fingerprint.MaterialLayer = materiallayer_value;
                    double[] materiallayerthickness_values = new double[1];
                    materiallayerthickness_values[0] = DEFAULTTHICKNESS;
                    fingerprint.OffsetMaterialLayer = materiallayerthickness_values;
                    if (style.Components[0].Position.Offset.UseInstanceValue)
                    {
                        fingerprint.OffsetLine = DEFAULTOFFSET;
                    }
                    else
                    {
                        fingerprint.OffsetLine = style.Components[0].Position.Offset.CalculateActualValue(0);
                    }
                }
                if (!hasMat)
                {
                    // material layer
                    string[] materiallayer_value;
                    double[] materiallayerthickness_values;
                    double offset;
                    // With only fixed components the layers are compared in offset order, so
                    // styles with the same stack in a different component order still match.
                    SortSlabStyleComponents(style.Components, out materiallayer_value, out materiallayerthickness_values, out offset);
                    fingerprint.MaterialLayer = materiallayer_value;
                    fingerprint.OffsetMaterialLayer = materiallayerthickness_values;
                    fingerprint.OffsetLine = offset;
                }
                // PSetFingerprint
                ObjectIdCollection PsetIds = PropertyDataServices.GetPropertySets(style);
                foreach (ObjectId psetId in PsetIds)
                {
                    PropertySet pSets = (PropertySet)tm.GetObject(psetId, OpenMode.ForRead);
                    OpPSetFingerPrint prop_val = new OpPSetFingerPrint(pSets.PropertySetDefinition);
                    fingerprint.PropertSetFingerprint.Add(prop_val);
                }
                trx.Commit();
            }
            return fingerprint;
        }


        /// <summary>
        /// Sorts a slab style component collection, returns a string- and a value-array and the offset line
        /// </summary>
        /// <param name="ssCollection"></param>
        /// <param name="materialNames"></param>
        /// <param name="thickness"></param>
        /// <param name="offset"></param>
        private void SortSlabStyleComponents(SlabStyleComponentCollection ssCollection, out string[] materialNames, out double[] thickness, out double offset)
        {
            // Orders components by the base value of their offset. The comparers never report
            // equality, so two components with the same base offset are both accepted. The
            // returned offset is the smallest actual offset evaluated at thickness 0. For base
            // offsets 0.2 (B) and 0.0 (A), the names come out as [A, B].
            SortedList<double, string> namesSLI = new SortedList<double, string>(Comparer<double>.Create((a, b) => a < b ? -1 : 1));
            SortedList<double, double> thicknessSLI = new SortedList<double, double>(Comparer<double>.Create((a, b) => a < b ? -1 : 1));
            materialNames = new string[ssCollection.Count];
            thickness = new double[ssCollection.Count];
            offset = Double.MaxValue;
            for (int i = 0; i < ssCollection.Count; i++)
            {
                // Actual values are computed for a zero slab thickness, so thickness-relative
                // offsets reduce to their fixed part.
                double curOffset = ssCollection[i].Position.Offset.CalculateActualValue(0);
                if (curOffset < offset)
                {
                    offset = curOffset;
                }
                namesSLI.Add(ssCollection[i].Position.Offset.BaseValue, ssCollection[i].Name);
                thicknessSLI.Add(ssCollection[i].Position.Offset.BaseValue, ssCollection[i].Position.Thickness.CalculateActualValue(0));
            }
            for (int j = 0; j < namesSLI.Count; j++)
            {
                materialNames.SetValue(namesSLI.Values[j], j);
                thickness.SetValue(thicknessSLI.Values[j], j);
            }
        }
        #endregion

        #region ----- Attributes -----
        /// <summary>
        /// Export side: reads the predefined type text from the attribute property set and maps it
        /// onto the framework slab's instance type, ignoring case. For example, "roof" gives ROOF;
        /// any unmatched non-empty text gives USERDEFINED, and empty text keeps the current value.
        /// The base class then handles the remaining attributes. Null arguments or an invalid
        /// definition id return without doing anything.
        /// </summary>
        protected override void setAttributes(ObjectId idPPsetDef, DBObject aecObject, FwObjectBase fwObject)
        {
            if (null == aecObject)
            {
                return;
            }
            if (!OpUtils.IsValidObjectId(idPPsetDef))
            {
                return;
            }
            if (null == fwObject)
            {
                return;
            }
            Database db = aecObject.Database;
            if (null == db)
            {
                return;
            }
            FwSlab fwSlab = fwObject as FwSlab;
            if (null != fwSlab)
            {
                object propertyValue = OpPropertySetUtils.GetPropertyData(db, aecObject, idPPsetDef, s_propDefPredefinedType);
                string predefinedType = string.Empty;
                if (propertyValue != null)
                {
                    predefinedType = propertyValue as string;
                }
                if (!string.IsNullOrEmpty(predefinedType))
                {
                    // Each candidate is the enum member name after TrimStart('k'), compared
                    // without regard to case.
                    if (string.Compare(predefinedType, enumSlabInstanceType.LANDING.ToString().TrimStart('k'), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        fwSlab.SlabInstanceType = enumSlabInstanceType.LANDING;
                    }
                    else if (string.Compare(predefinedType, enumSlabInstanceType.NOTDEFINED.ToString().TrimStart('k'), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        fwSlab.SlabInstanceType = enumSlabInstanceType.NOTDEFINED;
                    }
                    else if (string.Compare(predefinedType, enumSlabInstanceType.ROOF.ToString().TrimStart('k'), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        fwSlab.SlabInstanceType = enumSlabInstanceType.ROOF;
                    }
                    else if (string.Compare(predefinedType, enumSlabInstanceType.FLOOR.ToString().TrimStart('k'), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        fwSlab.SlabInstanceType = enumSlabInstanceType.FLOOR;
                    }
                    else if (string.Compare(predefinedType, enumSlabInstanceType.BASESLAB.ToString().TrimStart('k'), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        fwSlab.SlabInstanceType = enumSlabInstanceType.BASESLAB;
                    }
                    else
                    {
                        fwSlab.SlabInstanceType = enumSlabInstanceType.USERDEFINED;
                    }
                }
            }
            base.setAttributes(idPPsetDef, aecObject, fwObject);
        }

        /// <summary>
        /// Import side: writes the framework slab's instance type into the predefined type property
        /// as the upper-cased enum name after TrimStart('k'); for example, FLOOR is written as
        /// "FLOOR". The base class then handles the remaining attributes.
        /// </summary>
        protected override void getAttributes(ObjectId idPPsetDef, DBObject aecObject, FwObjectBase fwObject)
        {
            if (null == aecObject)
            {
                return;
            }
            if (!OpUtils.IsValidObjectId(idPPsetDef))
            {
                return;
            }
            if (null == fwObject)
            {
                return;
            }
            Database db = aecObject.Database;
            if (null == db)
            {
                return;
            }
            FwSlab fwSlab = fwObject as FwSlab;
            if (null != fwSlab)
            {
                string predefinedType = fwSlab.SlabInstanceType.ToString().TrimStart('k');
                predefinedType = predefinedType.ToUpper();
                OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefPredefinedType, predefinedType);
            }
            base.getAttributes(idPPsetDef, aecObject, fwObject);
        }
        #endregion
    }
}
