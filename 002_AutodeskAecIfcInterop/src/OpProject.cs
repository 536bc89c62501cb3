/*
 * Bridges the IFC project level between the host drawing and the IFC framework in both directions.
 * Export reads the drawing's unit setup into the shared static unit list and the framework
 * configurator, fills or reuses a framework project with identity fields, a display property set
 * and actor relations, then generates it. Import loads a framework project through the
 * configurator and takes its units, owner, actors, sites, buildings and identity fields into this
 * object and the resource manager. Both paths honour the stop state of the default controller, log
 * through AppLogger, and turn IO, memory and external errors into an aborted operation. Units is
 * static, so every OpProject reads and rewrites the same list.
 */
using System;
using System.Collections.Generic;
using Autodesk.Aec.Ifc.Interop.res;
using Autodesk.Aec.Ifc.Common;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.Ifc.Interop.Controllers;
using r = Autodesk.Aec.Ifc.Interop.res.AecIfcInteropCommon;
using Autodesk.Aec.ApplicationServices;
using ifcFw = Autodesk.Aec.Ifc.FrameWork;
using System.Windows.Forms;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.Utils;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// OpProject class
    /// Abstraction of IfcProject
    /// </summary>
    public class OpProject : OpSpatialContainerBase
    {
        /// <summary>
        /// One list shared by every OpProject, seeded with a single MILLIMETER unit by
        /// GetDefaultUnits. SetUnitFromAcad clears and refills it on export, and Import replaces it
        /// with the loaded project's units.
        /// </summary>
        static private IList<Autodesk.Aec.Ifc.FrameWork.FwUnit> m_unitList  = GetDefaultUnits();
        /// <summary>
        /// Singleton configurator whose SourceUnits and DesiredUnits are rewritten by the
        /// Configure* helpers, so each change here is seen by all other code that uses GetInstance.
        /// </summary>
        private ifcFw.FwConfigurator m_fwConfigurator = ifcFw.FwConfigurator.GetInstance();
        // Manage a list of positioning elements so they can be built in an imported file.
        private IList<OpPositioningElementBase> m_positioningElements = new List<OpPositioningElementBase>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="number">Number</param>
        /// <param name="name">Name</param>
        public OpProject(String number, String name)
            : base(number, Matrix3d.Identity)
        {
            // The number goes to the base container with an identity placement, while the name is
            // kept as LongName; DwgName starts empty and the absolute coordinate is an identity
            // frame.
            LongName = name;
            DwgName = String.Empty;
            m_absCoordinate = GetDefaultWCS();
        } 
        /// <summary>
        /// Constructor
        /// </summary>
        public OpProject(Autodesk.Aec.Ifc.FrameWork.FwProject project)
        {
            // Wraps an existing framework project so that Export reuses it instead of creating a
            // new one; only LongName is copied here.
            FwObject = project;
            LongName = project.Longname;
            m_absCoordinate = GetDefaultWCS();
        }

        /// <summary>
        /// Exporting End to End .ifc file
        /// </summary>
        public override void Export()
        {
            // A stopped controller ends export before any unit, transaction or framework object is
            // touched.
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }

            // The warning count is taken now so the finally block can tell whether this export
            // added any warnings.
            int warnCounter = AppLogger.GetMessageStackWarningCount();
            try
            {
                /// STEP 1: Generating Project
                string guid = OpGuidGenerator.GenerateGUID();
                // This guid and name are used only if a new framework project is built below;
                // GlobalId and Name are set again later from this object's own GUID and Name.
                string name = this.GetNameFromAECObject(r.Project);
                string longName = LongName;

                // Units must be read from the drawing before the framework project is built or
                // updated, because both branches below hand over m_unitList as it stands after
                // this call.
                SetUnitFromAcad();

                ifcFw.FwProject projectFw = null;
                // A project set by the wrapping constructor or an earlier export is reused and
                // only its unit list is replaced.
                if (FwObject == null)
                {
                    projectFw = new ifcFw.FwProject(ref guid, ref name, ref m_unitList);
                    FwObject = projectFw;
                }
                else
                {
                    projectFw = FwObject as ifcFw.FwProject;
                    projectFw.Units = m_unitList;
                }
                projectFw.Longname = longName;
                projectFw.Description = this.GetDescriptionFromAECObject();

                Autodesk.AutoCAD.DatabaseServices.Database acDb = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
                Autodesk.AutoCAD.DatabaseServices.TransactionManager transMgr = acDb.TransactionManager;

                // The display configuration and display set are read inside this transaction; the
                // commit only ends it, as nothing is opened for write.
                using (Transaction tr = transMgr.StartTransaction())
                {
                    // Ensures a container exists so AddList below and the merge further down
                    // always have a target.
                    if (projectFw.PropertySets == null)
                    {
                        projectFw.PropertySets = new ifcFw.FwPropertySet();
                    }

                    // Write display config name
                    string psetName = Globals.GetDefaultCustomPsetName("DISPLAY_SET");
                    IList<ifcFw.FwProperty> propList = new List<ifcFw.FwProperty>();

                    //Display Config Name
                    String value1 = OpObjectConfigManager.GetInstance().DisplayConfigName;
                    string propName1 = "ACA_DISPLAY_CONFIG_ON_EXPORT";
                    ifcFw.FwPropertySingleValue prop1 = new ifcFw.FwPropertySingleValue(ref propName1);
                    // Both display values are stored as text properties in the custom display
                    // property set.
                    prop1.Value = new ifcFw.FwValue(ifcFw.FwValue.enumSimpleValue.TYPE_TEXT, ref value1);
                    propList.Add(prop1);

                    //Display Set
                    string propName2 = "ACA_DISPLAY_SET_ON_EXPORT";
                    ifcFw.FwPropertySingleValue prop2 = new ifcFw.FwPropertySingleValue(ref propName2);
                    ObjectId dispSetId = OpObjectConfigManager.GetInstance().DispRepSetId;
                    // The display set is resolved from the config manager's id, and its Name
                    // becomes the second property value.
                    Autodesk.Aec.DatabaseServices.DisplaySet dispSet = transMgr.GetObject(dispSetId, OpenMode.ForRead) as Autodesk.Aec.DatabaseServices.DisplaySet;
                    String value2 = dispSet.Name;
                    prop2.Value = new ifcFw.FwValue(ifcFw.FwValue.enumSimpleValue.TYPE_TEXT, ref value2);
                    propList.Add(prop2);

                    // The two properties are added as one list under the property set name from
                    // Globals.
                    projectFw.PropertySets.AddList(ref psetName, propList);
                    tr.Commit();

                }

                // Missing identity values are filled only when empty, so a GUID, Name or
                // Description already present, for example from an import, is kept.
                if (String.IsNullOrEmpty(GUID))
                {
                    GUID = OpGuidGenerator.GenerateGUID(OpGuidGenerator.ProjectLevelType.Project);
                }
                if (String.IsNullOrEmpty(Name))
                {
                    Name = this.GetNameFromAECObject(r.Project);
                }
                if (String.IsNullOrEmpty(Description))
                {
                    Description = GetDescriptionFromAECObject();
                }

                // These assignments override the provisional values used when the framework
                // project was built, including the Description written before the transaction.
                projectFw.GlobalId = GUID;
                projectFw.Name = Name;
                projectFw.Description = Description;
                projectFw.Longname = LongName;
                if (PropertySets != null)
                {
                    if (projectFw.PropertySets == null)
                    {
                        projectFw.PropertySets = PropertySets;
                    }
                    else
                    {
                        // Only property sets whose key is not yet on the framework project are
                        // copied, so an entry already there, such as the display set written
                        // above, wins over this object's copy of the same key.
                        foreach (KeyValuePair<String, IList<ifcFw.FwProperty>> pset in PropertySets.PropertyDictionary)
                        {
                            if (!projectFw.PropertySets.PropertyDictionary.ContainsKey(pset.Key))
                            {
                                projectFw.PropertySets.PropertyDictionary.Add(pset.Key, pset.Value);
                            }
                        }
                    }
                }

                // Generate runs once all identity fields and property sets are in place; actor
                // relations are built only after it.
                projectFw.Generate();

                // Each project-to-actor relation held by the resource manager becomes one
                // framework relation attached to the generated project.
                foreach (IfcRelAssignsToActor actorAssign in OpResourceManager.GetInstance().ProjectToActors)
                {
                    ifcFw.FwRelAssignsToActor assignToActorFw = new ifcFw.FwRelAssignsToActor();
                    assignToActorFw.name = actorAssign.Name;
                    assignToActorFw.description = actorAssign.Description;
                    // A standard role carries empty user-defined text and description; only
                    // USERDEFINED passes its own role name and description through.
                    if (actorAssign.Role != null)
                    {
                        if (actorAssign.Role.Role != ifcFw.enumIfcRole.USERDEFINED)
                        {
                            assignToActorFw.actingRole = new FwRole(actorAssign.Role.Role, String.Empty, String.Empty);
                        }
                        else
                        {
                            assignToActorFw.actingRole = new FwRole(actorAssign.Role.Role, actorAssign.Role.UserDefinedRole, actorAssign.Role.Description);
                        }
                    }
                    // The relating actor is exported first, and its framework object is then set
                    // on the matching field. An actor of none of the three types leaves all three
                    // fields unset.
                    if (actorAssign.RelatingActor is IfcPerson)
                    {
                        IfcPerson tempPerson = actorAssign.RelatingActor as IfcPerson;
                        tempPerson.Export();
                        assignToActorFw.person = tempPerson.FwObj;
                    }
                    else if (actorAssign.RelatingActor is IfcOrganization)
                    {
                        IfcOrganization tempOrg = actorAssign.RelatingActor as IfcOrganization;
                        tempOrg.Export();
                        assignToActorFw.organization = tempOrg.FwObj;
                    }
                    else if (actorAssign.RelatingActor is IfcPersonAndOrganization)
                    {
                        IfcPersonAndOrganization tempPandOrg = actorAssign.RelatingActor as IfcPersonAndOrganization;
                        tempPandOrg.Export();
                        assignToActorFw.personAndOrganization = tempPandOrg.FwObj;
                    }
                    FwProjectActorHelper.GetInstance().CreateProjectActor(projectFw, assignToActorFw);
                }

            }
            catch (System.IO.IOException ex)
            {
                AppLogger.LogException(ex);
                // IO, out-of-memory and external errors abort the whole operation with a matching
                // sub-state, while the two catches below only log and let the caller carry on.
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
            }
            catch (OutOfMemoryException ex)
            {
                AppLogger.LogException(ex);
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
            }
            catch (System.Runtime.InteropServices.ExternalException ex)
            {
                AppLogger.LogException(ex);
                AbortOperation(ControllerState.Error, ControllerSubState.Undefined);
            }
            catch (ifcFw.FwException ex)
            {
                AppLogger.LogException(ex);
                // Export messages always pass 0 as the object number, unlike the import messages
                // further down.
                string errorMessage = String.Format(r.MSG_ERR_EXPORT_WITH_EXCEPTION, "OpProject", 0);
                errorMessage += Environment.NewLine;
                AppLogger.LogError(errorMessage);
            }
            catch (Exception ex)
            {
                AppLogger.LogException(ex);
                string errorMessage = String.Format(r.MSG_ERR_EXPORT_WITH_SYSTEM_EXCEPTION, "OpProject", 0);
                errorMessage += Environment.NewLine;
                AppLogger.LogError(errorMessage);
            }
            finally
            {
                // Runs on success and failure alike: if the logger's warning count moved during
                // this export, one summary warning is added.
                if (warnCounter != AppLogger.GetMessageStackWarningCount())
                {
                    string warningMessage = String.Format(r.MSG_ERR_EXPORT_WITH_WARNING, "OpProject", 0);
                    warningMessage += Environment.NewLine;
                    AppLogger.LogWarning(warningMessage);
                }
            }
        }

        /// <summary>
        /// Identity 3D frame used as the default absolute coordinate by the constructors.
        /// </summary>
        private ifcFw.FwCoordinate GetDefaultWCS()
        {
            return ifcFw.FwCoordinate.Create3DIdentityCoordinate();
        }

        /// <summary>
        /// Builds a fresh list holding one MILLIMETER drawing unit; it seeds the static list and
        /// replaces a loaded project's empty unit list on import.
        /// </summary>
        private static IList<Autodesk.Aec.Ifc.FrameWork.FwUnit> GetDefaultUnits()
        {
            IList<Autodesk.Aec.Ifc.FrameWork.FwUnit> unitList = new List<Autodesk.Aec.Ifc.FrameWork.FwUnit>();
            ifcFw.FwUnit units = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER);
            unitList.Add(units);
            return unitList;
        }

        /// <summary>
        /// Maps the drawing setup's linear, area and volume units onto framework units and
        /// configurator measures, then rebuilds the static list. The length switch first sets all
        /// three to the linear unit, and the area and volume switches then override their part.
        /// Example: linear Feet, area SquareMeters, volume CubicFeet gives length FOOT, area METER,
        /// volume FOOT, mass POUND, and the configurator's source and desired units follow the same
        /// values.
        /// </summary>
        private void SetUnitFromAcad()
        {
            Autodesk.AutoCAD.DatabaseServices.Database acDb = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
            Autodesk.AutoCAD.DatabaseServices.TransactionManager transMgr = acDb.TransactionManager;
            ifcFw.FwUnit unitPrecision = null;
            ifcFw.FwUnit unitGeneral = null;
            ifcFw.FwUnit unitDim = null;
            ifcFw.FwUnit unitPlaneAngle = null;
            ifcFw.FwUnit unitTime = null;
            ifcFw.FwUnit unitMass = null;
  
            // Gets the id of the drawing setup variables object of the working database; the
            // object itself is opened for read in the transaction below.
            ObjectId odIdSetup = DrawingSetupVariables.GetInstance(acDb, false);

            using (Transaction tr = transMgr.StartTransaction())
            {
                Object obj = tr.GetObject(odIdSetup, OpenMode.ForRead);
                Autodesk.Aec.ApplicationServices.DrawingSetupVariables drawingSetup = obj as Autodesk.Aec.ApplicationServices.DrawingSetupVariables;
                
                //Length Unit
                BuiltInUnit lenUnit = drawingSetup.LinearUnit;
                // Each case sets the length unit plus provisional area and volume units in the
                // same unit, and points both source and desired configurator units at it.
                switch (lenUnit)
                {
                    case BuiltInUnit.Inches:
                        unitPrecision = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.INCH);
                        unitGeneral = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.INCH, ifcFw.FwUnit.enumDimensionUnits.AREA);
                        unitDim = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.INCH, ifcFw.FwUnit.enumDimensionUnits.VOLUME);
                        ConfigureSourceLengthAreaVolumeUnits(ifcFw.FwUnit.enumDrawingUnits.INCH);
                        ConfigureDesiredLengthAreaVolumeUnits(ifcFw.FwUnit.enumDrawingUnits.INCH);
                        break;
                    case BuiltInUnit.Feet:
                        unitPrecision = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.FOOT);
                        unitGeneral = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.FOOT, ifcFw.FwUnit.enumDimensionUnits.AREA);
                        unitDim = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.FOOT, ifcFw.FwUnit.enumDimensionUnits.VOLUME);
                        ConfigureSourceLengthAreaVolumeUnits(ifcFw.FwUnit.enumDrawingUnits.FOOT);
                        ConfigureDesiredLengthAreaVolumeUnits(ifcFw.FwUnit.enumDrawingUnits.FOOT);
                            break;
                    case BuiltInUnit.Millimeter:
                        unitPrecision = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER);
                        unitGeneral = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER, ifcFw.FwUnit.enumDimensionUnits.AREA);
                        unitDim = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER, ifcFw.FwUnit.enumDimensionUnits.VOLUME);
                        ConfigureSourceLengthAreaVolumeUnits(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER);
                        ConfigureDesiredLengthAreaVolumeUnits(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER);
                        break;
                    case BuiltInUnit.Centimeter:
                        unitPrecision = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.CENTIMETER);
                        unitGeneral = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.CENTIMETER, ifcFw.FwUnit.enumDimensionUnits.AREA);
                        unitDim = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.CENTIMETER, ifcFw.FwUnit.enumDimensionUnits.VOLUME);
                        ConfigureSourceLengthAreaVolumeUnits(ifcFw.FwUnit.enumDrawingUnits.CENTIMETER);
                        ConfigureDesiredLengthAreaVolumeUnits(ifcFw.FwUnit.enumDrawingUnits.CENTIMETER);
                        break;
                    case BuiltInUnit.Meter:
                        unitPrecision = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.METER);
                        unitGeneral = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.METER, ifcFw.FwUnit.enumDimensionUnits.AREA);
                        unitDim = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.METER, ifcFw.FwUnit.enumDimensionUnits.VOLUME);
                        ConfigureSourceLengthAreaVolumeUnits(ifcFw.FwUnit.enumDrawingUnits.METER);
                        ConfigureDesiredLengthAreaVolumeUnits(ifcFw.FwUnit.enumDrawingUnits.METER);
                        break;
                    case BuiltInUnit.Decimeter:
                        unitPrecision = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.DECIMETER);
                        unitGeneral = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.DECIMETER, ifcFw.FwUnit.enumDimensionUnits.AREA);
                        unitDim = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.DECIMETER, ifcFw.FwUnit.enumDimensionUnits.VOLUME);
                        ConfigureSourceLengthAreaVolumeUnits(ifcFw.FwUnit.enumDrawingUnits.DECIMETER);
                        ConfigureDesiredLengthAreaVolumeUnits(ifcFw.FwUnit.enumDrawingUnits.DECIMETER);
                        break;
                    // Any linear unit outside these six cases falls back to millimetres, and the
                    // fallback is logged as info.
                    default:
                        AppLogger.LogInfo("Defaulting IFC drawing unit to Millimeter");
                        unitPrecision = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER);
                        unitGeneral = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER, ifcFw.FwUnit.enumDimensionUnits.AREA);
                        unitDim = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER, ifcFw.FwUnit.enumDimensionUnits.VOLUME);
                        ConfigureSourceLengthAreaVolumeUnits(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER);
                        ConfigureDesiredLengthAreaVolumeUnits(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER);
                        break;
                }

                //Area Display Unit
                BuiltInUnit areaUnit = drawingSetup.AreaDisplayUnit;
                // The area display unit replaces the area unit chosen from the linear unit, for
                // both the framework unit and the configurator; any other value falls back to
                // millimetres.
                switch (areaUnit)
                {
                    case BuiltInUnit.SquareFeet:
                        unitGeneral = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.FOOT, ifcFw.FwUnit.enumDimensionUnits.AREA);
                        ConfigureSourceAreaUnit(ifcFw.FwUnit.enumDrawingUnits.FOOT);
                        ConfigureDesiredAreaUnit(ifcFw.FwUnit.enumDrawingUnits.FOOT);
                        break;
                    case BuiltInUnit.SquareInches:
                        unitGeneral = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.INCH, ifcFw.FwUnit.enumDimensionUnits.AREA);
                        ConfigureSourceAreaUnit(ifcFw.FwUnit.enumDrawingUnits.INCH);
                        ConfigureDesiredAreaUnit(ifcFw.FwUnit.enumDrawingUnits.INCH);
                        break;
                    case BuiltInUnit.SquareMeters:
                        unitGeneral = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.METER, ifcFw.FwUnit.enumDimensionUnits.AREA);
                        ConfigureSourceAreaUnit(ifcFw.FwUnit.enumDrawingUnits.METER);
                        ConfigureDesiredAreaUnit(ifcFw.FwUnit.enumDrawingUnits.METER);
                        break;
                    case BuiltInUnit.SquareCentimeters:
                        unitGeneral = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.CENTIMETER, ifcFw.FwUnit.enumDimensionUnits.AREA);
                        ConfigureSourceAreaUnit(ifcFw.FwUnit.enumDrawingUnits.CENTIMETER);
                        ConfigureDesiredAreaUnit(ifcFw.FwUnit.enumDrawingUnits.CENTIMETER);
                        break;
                    case BuiltInUnit.SquareDecimeters:
                        unitGeneral = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.DECIMETER, ifcFw.FwUnit.enumDimensionUnits.AREA);
                        ConfigureSourceAreaUnit(ifcFw.FwUnit.enumDrawingUnits.DECIMETER);
                        ConfigureDesiredAreaUnit(ifcFw.FwUnit.enumDrawingUnits.DECIMETER);
                        break;
                    case BuiltInUnit.SquareMillimeters:
                        unitGeneral = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER, ifcFw.FwUnit.enumDimensionUnits.AREA);
                        ConfigureSourceAreaUnit(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER);
                        ConfigureDesiredAreaUnit(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER);
                        break;
                    default:
                        AppLogger.LogInfo("Defaulting IFC drawing unit to Millimeter");
                        unitGeneral = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER, ifcFw.FwUnit.enumDimensionUnits.AREA);
                        ConfigureSourceAreaUnit(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER);
                        ConfigureDesiredAreaUnit(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER);
                        break;
                }

                //Volume Display Unit
                BuiltInUnit volUnit = drawingSetup.VolumeDisplayUnit;
                // Same override for volume: the volume display unit wins over the linear unit,
                // with millimetres as the fallback.
                switch (volUnit)
                {
                    case BuiltInUnit.CubicFeet:
                        unitDim = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.FOOT, ifcFw.FwUnit.enumDimensionUnits.VOLUME);
                        ConfigureSourceVolumeUnit(ifcFw.FwUnit.enumDrawingUnits.FOOT);
                        ConfigureDesiredVolumeUnit(ifcFw.FwUnit.enumDrawingUnits.FOOT);
                        break;
                    case BuiltInUnit.CubicInches:
                        unitDim = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.INCH, ifcFw.FwUnit.enumDimensionUnits.VOLUME);
                        ConfigureSourceVolumeUnit(ifcFw.FwUnit.enumDrawingUnits.INCH);
                        ConfigureDesiredVolumeUnit(ifcFw.FwUnit.enumDrawingUnits.INCH);
                        break;
                    case BuiltInUnit.CubicMeters:
                        unitDim = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.METER, ifcFw.FwUnit.enumDimensionUnits.VOLUME);
                        ConfigureSourceVolumeUnit(ifcFw.FwUnit.enumDrawingUnits.METER);
                        ConfigureDesiredVolumeUnit(ifcFw.FwUnit.enumDrawingUnits.METER);
                        break;
                    case BuiltInUnit.CubicCentimeters:
                        unitDim = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.CENTIMETER, ifcFw.FwUnit.enumDimensionUnits.VOLUME);
                        ConfigureSourceVolumeUnit(ifcFw.FwUnit.enumDrawingUnits.CENTIMETER);
                        ConfigureDesiredVolumeUnit(ifcFw.FwUnit.enumDrawingUnits.CENTIMETER);
                        break;
                    case BuiltInUnit.CubicMillimeters:
                        unitDim = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER, ifcFw.FwUnit.enumDimensionUnits.VOLUME);
                        ConfigureSourceVolumeUnit(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER);
                        ConfigureDesiredVolumeUnit(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER);
                        break;
                    case BuiltInUnit.CubicDecimeters:
                        unitDim = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.DECIMETER, ifcFw.FwUnit.enumDimensionUnits.VOLUME);
                        ConfigureSourceVolumeUnit(ifcFw.FwUnit.enumDrawingUnits.DECIMETER);
                        ConfigureDesiredVolumeUnit(ifcFw.FwUnit.enumDrawingUnits.DECIMETER);
                        break;
                    default:
                        AppLogger.LogInfo("Defaulting IFC drawing unit to Millimeter");
                        unitDim = new ifcFw.FwUnit(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER, ifcFw.FwUnit.enumDimensionUnits.VOLUME);
                        ConfigureSourceVolumeUnit(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER);
                        ConfigureDesiredVolumeUnit(ifcFw.FwUnit.enumDrawingUnits.MILLIMETER);
                        break;
                }

                //Angle display unit
                unitPlaneAngle = new ifcFw.FwUnit(ifcFw.FwUnit.enumAngleMeasure.DEGREE);
                // The angle unit is fixed to DEGREE for the framework unit and for both source and
                // desired configurator angle, whatever the drawing uses.
                ConfigureSourceAngleUnit(ifcFw.FwUnit.enumAngleMeasure.DEGREE);
                ConfigureDesiredAngleUnit(ifcFw.FwUnit.enumAngleMeasure.DEGREE);
                

                //Time
                unitTime = new ifcFw.FwUnit(ifcFw.FwUnit.enumTimeUnits.SECOND);

                //Mass
                if ((lenUnit != BuiltInUnit.Feet) && (lenUnit != BuiltInUnit.Inches)) //Metric
                {
                    //kilogram
                    unitMass = new ifcFw.FwUnit(ifcFw.FwUnit.enumMassUnits.KILOGRAM);
                }
                else
                {
                    //Pound
                    unitMass = new ifcFw.FwUnit(ifcFw.FwUnit.enumMassUnits.POUND);
                }
                // Every branch above assigns all six locals. Mass is POUND only when the linear
                // unit is Feet or Inches, and KILOGRAM for every other value, the default branch
                // included.
                tr.Commit();
            }

            // The shared list is emptied and refilled in a fixed order: length, area, volume,
            // angle, time, mass. IsMetricUnit relies on the length unit coming first.
            Units.Clear();
            if (unitPrecision != null)
            {
                Units.Add(unitPrecision);
            }
            if (unitGeneral != null)
            {
                Units.Add(unitGeneral);
            }
            if (unitDim != null)
            {
                Units.Add(unitDim);
            }
            if (unitPlaneAngle != null)
            {
                Units.Add(unitPlaneAngle);
            }
            if (unitTime != null)
            {
                Units.Add(unitTime);
            }
            if (unitMass != null)
            {
                Units.Add(unitMass);
            }
        }

        /// <summary>
        /// Opens the object for read in the caller's transaction and returns its symbol table name,
        /// or null when the object is not a SymbolTableRecord.
        /// </summary>
        private string SymbolIdToName(ObjectId symId, Transaction tx)
        {
            String retVal = null;
            DBObject tmpObj = tx.GetObject(symId, OpenMode.ForRead);
            SymbolTableRecord str = tmpObj as SymbolTableRecord;

            if (str != null)
            {
                retVal = str.Name;
            }

            return retVal;
        }

        /// <summary>
        /// Converting AutoCAD coordinate to OD coordinate
        /// </summary>
        private ifcFw.FwCoordinate AcadCoord3dToFwCoord(Autodesk.AutoCAD.Geometry.CoordinateSystem3d acCoord)
        {
            // Copies the origin and the three axis vectors component by component into a framework
            // coordinate, without normalising or reordering them.
            Autodesk.AutoCAD.Geometry.Point3d origin = acCoord.Origin;
            ifcFw.FwPoint odOrigin = new ifcFw.FwPoint(origin.X, origin.Y, origin.Z);
            Autodesk.AutoCAD.Geometry.Vector3d vec = acCoord.Xaxis;
            ifcFw.FwVector odVecXAxis = new ifcFw.FwVector(vec.X, vec.Y, vec.Z);
            vec = acCoord.Yaxis;
            ifcFw.FwVector odVecYAxis = new ifcFw.FwVector(vec.X, vec.Y, vec.Z);
            vec = acCoord.Zaxis;
            ifcFw.FwVector odVecZAxis = new ifcFw.FwVector(vec.X, vec.Y, vec.Z);

            ifcFw.FwCoordinate odCoord = new ifcFw.FwCoordinate(odOrigin, odVecXAxis, odVecYAxis, odVecZAxis);
            return odCoord;
        }

        /// <summary>
        /// Points length, area and volume source measures at the same unit. Export and Import call
        /// this before any per-quantity override.
        /// </summary>
        private void ConfigureSourceLengthAreaVolumeUnits(ifcFw.FwUnit.enumDrawingUnits lengthUnit)
        {
            m_fwConfigurator.SourceUnits.LengthUnit = new ifcFw.FwLengthMeasure(lengthUnit);
            m_fwConfigurator.SourceUnits.AreaUnit = new ifcFw.FwAreaMeasure(lengthUnit);
            m_fwConfigurator.SourceUnits.VolumeUnit = new ifcFw.FwVolumeMeasure(lengthUnit);
        }

        /// <summary>
        /// Sets only the source length measure, leaving area and volume as they were.
        /// </summary>
        private void ConfigureSourceLengthUnit(ifcFw.FwUnit.enumDrawingUnits lengthUnit)
        {
            m_fwConfigurator.SourceUnits.LengthUnit = new ifcFw.FwLengthMeasure(lengthUnit);
        }

        private void ConfigureSourceAreaUnit(ifcFw.FwUnit.enumDrawingUnits areaUnit)
        {
            m_fwConfigurator.SourceUnits.AreaUnit = new ifcFw.FwAreaMeasure(areaUnit);
        }

        private void ConfigureSourceVolumeUnit(ifcFw.FwUnit.enumDrawingUnits volumeUnit)
        {
            m_fwConfigurator.SourceUnits.VolumeUnit = new ifcFw.FwVolumeMeasure(volumeUnit);
        }

        /// <summary>
        /// Desired-side twin of ConfigureSourceLengthAreaVolumeUnits; the two are always called
        /// with the same unit in this class.
        /// </summary>
        private void ConfigureDesiredLengthAreaVolumeUnits(ifcFw.FwUnit.enumDrawingUnits lengthUnit)
        {
            m_fwConfigurator.DesiredUnits.LengthUnit = new ifcFw.FwLengthMeasure(lengthUnit);
            m_fwConfigurator.DesiredUnits.AreaUnit = new ifcFw.FwAreaMeasure(lengthUnit);
            m_fwConfigurator.DesiredUnits.VolumeUnit = new ifcFw.FwVolumeMeasure(lengthUnit);
        }

        private void ConfigureDesiredLengthUnit(ifcFw.FwUnit.enumDrawingUnits lengthUnit)
        {
            m_fwConfigurator.DesiredUnits.LengthUnit = new ifcFw.FwLengthMeasure(lengthUnit);
        }

        private void ConfigureDesiredAreaUnit(ifcFw.FwUnit.enumDrawingUnits areaUnit)
        {
            m_fwConfigurator.DesiredUnits.AreaUnit = new ifcFw.FwAreaMeasure(areaUnit);
        }

        private void ConfigureDesiredVolumeUnit(ifcFw.FwUnit.enumDrawingUnits volumeUnit)
        {
            m_fwConfigurator.DesiredUnits.VolumeUnit = new ifcFw.FwVolumeMeasure(volumeUnit);
        }

        private void ConfigureSourceAngleUnit(ifcFw.FwUnit.enumAngleMeasure angleUnit)
        {
            m_fwConfigurator.SourceUnits.AngleUnit = new ifcFw.FwAngleMeasure(angleUnit);
        }

        /// <summary>
        /// Used for radians read from a file. When the value yields a double, a conversion-based
        /// measure is built from the unit and that factor; otherwise the source angle falls back to
        /// plain DEGREE and angleUnit is ignored.
        /// </summary>
        private void ConfigureSourceAngleUnit(ifcFw.FwUnit.enumAngleMeasure angleUnit, ifcFw.FwValue value)
        {
            double valueDouble = 0.0;
            if (value.GetValue(ref valueDouble))
            {
                m_fwConfigurator.SourceUnits.AngleUnit = new ifcFw.FwAngleMeasureConversionBased(angleUnit, valueDouble);
            }
            else
            {
                m_fwConfigurator.SourceUnits.AngleUnit = new ifcFw.FwAngleMeasure(ifcFw.FwUnit.enumAngleMeasure.DEGREE);
            }

        }

        /// <summary>
        /// Sets the desired angle measure; every call in this class passes DEGREE.
        /// </summary>
        private void ConfigureDesiredAngleUnit(ifcFw.FwUnit.enumAngleMeasure angleUnit)
        {
            m_fwConfigurator.DesiredUnits.AngleUnit = new ifcFw.FwAngleMeasure(angleUnit);
        }

        /// <summary>
        /// Returns the live list, so callers can add to it or clear it directly, and Dispose
        /// disposes whatever it holds.
        /// </summary>
        public IList<OpPositioningElementBase> PositioningElements
        {
            get { return m_positioningElements; }
        }

        /// <summary>
        /// Appends without checking for duplicates; an element added twice is disposed twice by
        /// Dispose.
        /// </summary>
        public void AddPositioningElement(OpPositioningElementBase element)
        {
            m_positioningElements.Add(element);
        }

        /// <summary>
        /// Used by CreateSlimObject. Only DwgName is set here, and the absolute coordinate is not
        /// initialised as in the other constructors.
        /// </summary>
        public OpProject(string dwgName)
        {
            DwgName = dwgName;
        }

        /// <summary>
        /// Only the first unit in the shared list decides: it is retrieved and tested for INCH or
        /// FOOT, and the loop then stops. An empty list yields true. After SetUnitFromAcad the
        /// first unit is the length unit, so a Feet drawing gives false.
        /// </summary>
        public static bool IsMetricUnit()
        {
            foreach (ifcFw.FwUnit unit in Units)
            {
                unit.Retrieve();
                ifcFw.FwUnit.enumDrawingUnits drawingUnit = unit.GetDrawingUnitType();
                if ((drawingUnit == ifcFw.FwUnit.enumDrawingUnits.INCH) ||
                    (drawingUnit == ifcFw.FwUnit.enumDrawingUnits.FOOT))
                {
                    return false;
                }
                break;
            }
            return true;
        }

        /// <summary>
        /// Static access to the unit list shared by all projects; the setter replaces the reference
        /// rather than copying entries.
        /// </summary>
        static public IList<ifcFw.FwUnit> Units
        {
            get { return OpProject.m_unitList; }
            set { OpProject.m_unitList = value; }
        }

        /// <summary>
        /// Import from Cache
        /// </summary>
        public override void Import()
        {
            // Same stop check as Export; a stopped controller returns before loading.
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }

            int warnCounter = AppLogger.GetMessageStackWarningCount();
            try
            {
                // The configurator parses the file and returns the project, or null, which is
                // handled below.
                ifcFw.FwProject project = m_fwConfigurator.Load();
                // Checked again after Load, so a stop requested during loading returns before this
                // object or the resource manager changes.
                if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
                {
                    AppLogger.LogDebug("Import cancelled");
                    return;
                }

                // This exception is caught by the general catch below, which logs it as an import
                // error without aborting the operation.
                if (project == null)
                {
                    throw new System.ApplicationException("Project is not loaded, probably caused by import cancellation.");
                }

                FwObject = project;
                // An empty project name is replaced with DefaultLocalizedName; Name is set again
                // from GetImportName after the sites are read.
                Name = String.IsNullOrEmpty(project.Name) ? DefaultLocalizedName : project.Name;
                this.PopulateATFData();

                // The current shared list is emptied before its reference is replaced. A file with
                // no units gets the single-millimetre default, and the configuration loop below is
                // skipped, so the configurator keeps its previous measures.
                Units.Clear();
                Units = project.Units.Count > 0 ? project.Units : GetDefaultUnits();

                ifcFw.FwUnit.enumDrawingUnits drawingUnit = ifcFw.FwUnit.enumDrawingUnits.UNDEFINED;
                ifcFw.FwUnit.enumAngleMeasure anglUnit = ifcFw.FwUnit.enumAngleMeasure.UNDEFINED;
                // Walks the file's units in order. The first unit with a drawing type sets length,
                // area and volume, and the first later unit without a drawing type but with a
                // known angle type sets the source angle.
                if (project.Units.Count > 0)
                {
                    foreach (ifcFw.FwUnit unit in Units)
                    {
                        // Both kinds found, so the remaining units are not examined.
                        if (drawingUnit != ifcFw.FwUnit.enumDrawingUnits.UNDEFINED &&
                           anglUnit != ifcFw.FwUnit.enumAngleMeasure.UNDEFINED)
                        {
                            break;
                        }

                        // Checking it's the drawing unit or the the angular unit
                        unit.Retrieve();
                        ifcFw.FwUnit.enumDrawingUnits unitDrawingType = unit.GetDrawingUnitType();
                        // Only the first defined drawing unit counts; later length, area or volume
                        // units do not change the configurator.
                        if (unitDrawingType != ifcFw.FwUnit.enumDrawingUnits.UNDEFINED &&
                            drawingUnit == ifcFw.FwUnit.enumDrawingUnits.UNDEFINED)
                        {
                            drawingUnit = unitDrawingType;
                            ConfigureSourceLengthAreaVolumeUnits(drawingUnit);
                            ConfigureDesiredLengthAreaVolumeUnits(drawingUnit);
                        }
                        else if (unitDrawingType == ifcFw.FwUnit.enumDrawingUnits.UNDEFINED &&
                            anglUnit == ifcFw.FwUnit.enumAngleMeasure.UNDEFINED)
                        {

                            // When this unit has no angle type either, anglUnit stays UNDEFINED
                            // and a later unit can still supply the angle.
                            anglUnit = unit.GetAngleUnitType();
                            if (anglUnit != ifcFw.FwUnit.enumAngleMeasure.UNDEFINED)
                            {
                                // NONE and DEGREE are used as read, RADIAN goes through the
                                // conversion-based overload with the unit's conversion value, and
                                // any other angle type becomes DEGREE.
                                switch (anglUnit)
                                {
                                    case ifcFw.FwUnit.enumAngleMeasure.NONE:
                                    case ifcFw.FwUnit.enumAngleMeasure.DEGREE:
                                        ConfigureSourceAngleUnit(anglUnit);
                                        break;
                                    case ifcFw.FwUnit.enumAngleMeasure.RADIAN:
                                        // Check if radian is conversion based and convert it
                                        ConfigureSourceAngleUnit(anglUnit, unit.ConversionBasedUnit.ConversionValue);
                                        break;
                                    default:
                                        ConfigureSourceAngleUnit(ifcFw.FwUnit.enumAngleMeasure.DEGREE);
                                        break;
                                }
                                // Whatever the file's angle unit, the desired angle is DEGREE, so
                                // the configurator's source and desired angles may differ.
                                ConfigureDesiredAngleUnit(ifcFw.FwUnit.enumAngleMeasure.DEGREE);
                            }
                        }
                    }
                }

                // The owning user from the loaded file is matched to an existing resource or
                // created and registered, then set as the owner history's owning user.
                if (ifcFw.FwConfigurator.GetInstance().OwningUser != null)
                {
                    FwPersonAndOrganization personAndOrg = ifcFw.FwConfigurator.GetInstance().OwningUser;
                    // Resources are keyed by "#" followed by the framework object's line number,
                    // for example "#42", so one file record maps to one resource object.
                    IfcPersonAndOrganization personAndOrgObj = OpResourceManager.GetInstance().PersonAndOrganizationRes["#" + personAndOrg.GetOdIfcLineNumber()];
                    if (personAndOrgObj == null)
                    {
                        personAndOrgObj = new IfcPersonAndOrganization(personAndOrg);
                        personAndOrgObj.Import();
                        OpResourceManager.GetInstance().PersonAndOrganizationRes.PersonAndOrganizations.Add(personAndOrgObj);
                    }
                    OpResourceManager.GetInstance().IfcOwnerHistory.OwningUser = personAndOrgObj;
                }

                // Each framework actor relation becomes a resource-manager relation, which Export
                // later turns back into framework relations.
                IList<FwRelAssignsToActor> projectToActors = FwProjectActorHelper.GetInstance().GetProjectActors(project);
                foreach (ifcFw.FwRelAssignsToActor assignActor in projectToActors)
                {
                    IfcRelAssignsToActor assignActorObj = new IfcRelAssignsToActor();
                    // The resource name uses the same "#" plus id form as the lookups below.
                    assignActorObj.ResName = "#" + assignActor.odInstance_Id;
                    assignActorObj.Name = assignActor.name;
                    assignActorObj.Description = assignActor.description;
                    if (assignActor.actingRole != null)
                    {
                        assignActorObj.Role = new IfcRole(assignActor.actingRole);
                    }
                    // Only the first non-null actor kind is used, checked as person, then
                    // organization, then person-and-organization. Each is looked up by key and
                    // created, imported and registered only when missing.
                    if (assignActor.person != null)
                    {
                        IfcPerson personObj = OpResourceManager.GetInstance().PersonRes["#" + assignActor.person.GetOdIfcLineNumber()];
                        if (personObj == null)
                        {
                            personObj = new IfcPerson(assignActor.person);
                            personObj.Import();
                            OpResourceManager.GetInstance().PersonRes.Persons.Add(personObj);
                        }
                        assignActorObj.RelatingActor = personObj;
                    }
                    else if (assignActor.organization != null)
                    {
                        IfcOrganization orgObj = OpResourceManager.GetInstance().OrganizationRes["#" + assignActor.organization.GetOdIfcLineNumber()];
                        if (orgObj == null)
                        {
                            orgObj = new IfcOrganization(assignActor.organization);
                            orgObj.Import();
                            OpResourceManager.GetInstance().OrganizationRes.Organizations.Add(orgObj);
                        }
                        assignActorObj.RelatingActor = orgObj;
                    }
                    else if (assignActor.personAndOrganization != null)
                    {
                        IfcPersonAndOrganization personAndOrgObj = OpResourceManager.GetInstance().PersonAndOrganizationRes["#" + assignActor.personAndOrganization.GetOdIfcLineNumber()];
                        if (personAndOrgObj == null)
                        {
                            personAndOrgObj = new IfcPersonAndOrganization(assignActor.personAndOrganization);
                            personAndOrgObj.Import();
                            OpResourceManager.GetInstance().PersonAndOrganizationRes.PersonAndOrganizations.Add(personAndOrgObj);
                        }
                        assignActorObj.RelatingActor = personAndOrgObj;
                    }
                    OpResourceManager.GetInstance().ProjectToActors.Add(assignActorObj);
                }

                // The drawing name is derived from this project and its previous DwgName, which
                // may be empty or the name passed to the constructor.
                string oldDwgName = DwgName;
                DwgName = OpUtils.CreateDwgName(this, oldDwgName);

                // 
                // Create site for this project
                //
                IList<ifcFw.FwSpatialElementBase> Sites = project.SpatialElements;

                // Spatial elements directly under the project are checked one by one; a stop
                // request ends the loop, but the fields after it are still set.
                foreach (ifcFw.FwSpatialElementBase siteElem in Sites)
                {
                    if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
                    {
                        AppLogger.LogDebug("Import cancelled");
                        break;
                    }

                    // Pumps pending Windows Forms messages between elements so the UI keeps
                    // updating during a long import.
                    Application.DoEvents();
                    // Sites and buildings are wrapped with this project as their container; other
                    // spatial element types are skipped.
                    if (siteElem is FwSite)
                    {
                        OpSite oOpSite = new OpSite(siteElem);
                        oOpSite.Container = this;
                        this.AddSpatialElement(oOpSite);
                    }

                    if (siteElem is FwBuilding)
                    {
                        OpBuilding oBuilding = new OpBuilding(siteElem);
                        oBuilding.Container = this;
                        this.AddSpatialElement(oBuilding);
                    }
                }

                // These values replace the name set earlier and any GUID, description or long name
                // already on this object.
                Name = GetImportName();
                Description = GetImportDescription();
                GUID = GetImportGuid();
                LongName = GetImportLongName();
                // The loaded project's property sets are taken over by reference rather than
                // copied.
                this.PropertySets = project.PropertySets;

                // Only a debug message is logged here, since nothing in the try block follows this
                // check.
                if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
                {
                    AppLogger.LogDebug("Import cancelled. Not creating DWG");
                    return;
                }

            }
            catch (System.IO.IOException ex)
            {
                AppLogger.LogException(ex);
                // As in Export, IO, memory and external failures abort the operation, while
                // framework and other exceptions are only logged.
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
            }
            catch (OutOfMemoryException ex)
            {
                AppLogger.LogException(ex);
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
            }
            catch (System.Runtime.InteropServices.ExternalException ex)
            {
                AppLogger.LogException(ex);
                AbortOperation(ControllerState.Error, ControllerSubState.Undefined);
            }
            catch (ifcFw.FwException ex)
            {
                AppLogger.LogException(ex);
                // Import messages report the framework object's line number when one is set, else
                // 0.
                string errorMessage = String.Format(r.MSG_ERR_IMPORT_WITH_EXCEPTION, "OpProject", FwObject == null ? 0 : FwObject.GetOdIfcLineNumber());
                errorMessage += Environment.NewLine;
                AppLogger.LogError(errorMessage);
            }
            catch (Exception ex)
            {
                AppLogger.LogException(ex);
                string errorMessage = String.Format(r.MSG_ERR_IMPORT_WITH_SYSTEM_EXCEPTION, "OpProject", FwObject == null ? 0 : FwObject.GetOdIfcLineNumber());
                errorMessage += Environment.NewLine;
                AppLogger.LogError(errorMessage);
            }
            finally
            {
                // Adds one summary warning if any warning was logged during this import, whether
                // it succeeded or failed.
                if (warnCounter != AppLogger.GetMessageStackWarningCount())
                {
                    string warningMessage = String.Format(r.MSG_ERR_IMPORT_WITH_WARNING, "OpProject", FwObject == null ? 0 : FwObject.GetOdIfcLineNumber());
                    warningMessage += Environment.NewLine;
                    AppLogger.LogWarning(warningMessage);
                }
            }

        }
        /// <summary>
        /// Public entry that sets desired length, area and volume measures together to one unit.
        /// </summary>
        public void ConfigureDesiredLengthUnits(ifcFw.FwUnit.enumDrawingUnits unitType)
        {
            ConfigureDesiredLengthAreaVolumeUnits(unitType);
        }
        /// <summary>
        /// Returns a lighter copy built with the DwgName constructor, carrying only description,
        /// GUID, names and converted property sets. Spatial children, positioning elements and
        /// FwObject are not copied.
        /// </summary>
        public override OpSpatialContainerBase CreateSlimObject()
        {
            OpProject project = new OpProject(this.DwgName);
            project.Description = this.Description;
            project.GUID = this.GUID;
            project.LongName = this.LongName;
            project.Name = this.Name;
            project.ConvertedPropertySets = OpPropertySetUtils.ConvertPSet(this.PropertySets, false);
            return project;
        }
        /// <summary>
        /// Property set name for this object's attributes, taken from the resources.
        /// </summary>
        protected override string ObjectAttributesPSetName()
        {
            return r.IFC_PROJECT_PSET_NAME;
        }

        /// <summary>
        /// The flag makes repeat calls return at once. It is set only after base.Dispose returns,
        /// so an exception there leaves it false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_alreadyDisposedOpProject)
                return;

            if (disposing)
            {
                // The shared static units are disposed only on an explicit dispose, not when
                // disposing is false.
                if (OpProject.Units != null)
                {
                    foreach (FwUnit u in OpProject.Units)
                    {
                        u.Dispose();
                    }
                }
            }

            // Positioning elements are disposed and the list cleared whether or not disposing is
            // true.
            foreach (OpPositioningElementBase element in PositioningElements)
            {
                element.Dispose();
            }
            m_positioningElements.Clear();

            // The base container is disposed after this class has released its own members.
            base.Dispose(disposing);

            m_alreadyDisposedOpProject = true;
        }

        /// <summary>
        /// Set at the end of Dispose to guard against a second pass.
        /// </summary>
        bool m_alreadyDisposedOpProject = false;
    }
}
