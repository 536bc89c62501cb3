/*
 * Makes sure a drawing database holds a property set definition named Pset_DoorCommon that applies
 * to doors, and exposes its object id. The constructor stores the database and runs Initialize
 * right away. Initialize creates and commits the definition only when the dictionary lacks that
 * name, then looks up the id in a second transaction. CreateDefinitions supplies the five
 * properties for a new set. Exceptions are logged instead of thrown, so a failed setup leaves Id
 * at its default value.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.PropertyData.DatabaseServices;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Interop.res;
using DictionaryPropertySetDefinitions = Autodesk.Aec.PropertyData.DatabaseServices.DictionaryPropertySetDefinitions;
using System.Collections.Specialized;
using UnitConverter = Autodesk.Aec.Ifc.Common.UnitConverter;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Static definitions for Common Propertysets of IFC 
    /// </summary>
    internal class OpIfcDoorCommonDef
    {
        /// <summary>
        /// Key used both to check whether the definition exists and to look up its id in the
        /// property set definition dictionary.
        /// </summary>
        public static readonly string s_propSetDefName = "Pset_DoorCommon";
        /// <summary>
        /// Class names passed to SetAppliesToFilter, so the set attaches only to objects of the
        /// listed class; filled once by the static constructor before any instance runs Initialize.
        /// </summary>
        private static readonly StringCollection s_filters;
        /// <summary>
        /// The constructor replaces this working-database value with its argument before Initialize
        /// runs, and both Initialize and CreateDefinitions read it.
        /// </summary>
        Database m_db = HostApplicationServices.WorkingDatabase;
        /// <summary>
        /// Keeps its default value if setup or the lookup throws, since those exceptions are only
        /// logged.
        /// </summary>
        private ObjectId m_propSetDefId;

        static OpIfcDoorCommonDef()
        {
            s_filters = new StringCollection();
            s_filters.Add("AecDbDoor");
        }

        public OpIfcDoorCommonDef(Database db)
        {
            m_db = db;
            this.Initialize();
        }

        public ObjectId Id
        {
            get { return m_propSetDefId; }
        }

        private void Initialize()
        {
            try
            {
                TransactionManager tm = m_db.TransactionManager;

                DictionaryPropertySetDefinitions propSetDefDict = new DictionaryPropertySetDefinitions(m_db);
                using (Transaction tr = tm.StartTransaction())
                {
                    //create it, if not existing
                    if (!propSetDefDict.Has(s_propSetDefName, tr))
                    {
                        // Built only when the name is missing, so a drawing that already has
                        // Pset_DoorCommon keeps its existing definition; in that case this
                        // transaction ends without a commit.
                        PropertySetDefinition propSetDefRec = new PropertySetDefinition();
                        propSetDefRec.SetToStandard(m_db);
                        propSetDefRec.SubSetDatabaseDefaults(m_db);
                        // Limits the set to the door class listed in s_filters.
                        propSetDefRec.SetAppliesToFilter(s_filters, false);

                        // Adds the properties in the order CreateDefinitions lists them.
                        IList<PropertyDefinition> propDefs = CreateDefinitions();
                        foreach (PropertyDefinition propDef in propDefs)
                        {
                            propSetDefRec.Definitions.Add(propDef);
                        }
                        // Registers the record under the shared name, and AddNewlyCreatedDBObject
                        // hands the new object to the transaction so the commit writes it.
                        propSetDefDict.AddNewRecord(s_propSetDefName, propSetDefRec);

                        tm.AddNewlyCreatedDBObject(propSetDefRec, true);

                        tr.Commit();
                    }
                }

                // A separate transaction reads the id whether the definition was just committed or
                // already existed; it only reads and is never committed.
                using (Transaction tr = tm.StartTransaction())
                {
                    try
                    {
                        // If this lookup fails, the exception is logged and m_propSetDefId is left
                        // unchanged.
                        m_propSetDefId = propSetDefDict.GetAt(s_propSetDefName);
                    }
                    catch (System.Exception ex)
                    {
                        AppLogger.LogException(ex);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Catches failures from building the dictionary wrapper or committing the
                // definition, so they do not escape the constructor.
                AppLogger.LogException(ex);
            }
        }

        private IList<PropertyDefinition> CreateDefinitions()
        {
            // A new list is built on each call; each entry first gets SetToStandard and
            // SubSetDatabaseDefaults on m_db, then its name, description, data type and flags.
            IList<PropertyDefinition> defintions = new List<PropertyDefinition>();

            // 1 AcousticRating
            PropertyDefinition propDefAcousticRating = new PropertyDefinition();
            propDefAcousticRating.SetToStandard(m_db);
            propDefAcousticRating.SubSetDatabaseDefaults(m_db);
            propDefAcousticRating.Name = "AcousticRating";
            propDefAcousticRating.Description = "Acoustic rating for this object. It is given according to the national building code. It indicates the sound transmission resistance of this object by an index ration (instead of providing full sound absorbtion values).";
            // Text, with no DefaultData assigned, unlike the true/false and real entries below.
            propDefAcousticRating.DataType = PropertyData.DataType.Text;
            propDefAcousticRating.IsVisible = true;
            propDefAcousticRating.IsReadOnly = false;

            defintions.Add(propDefAcousticRating);

            // 2 FireExit
            PropertyDefinition propDefFireExit = new PropertyDefinition();
            propDefFireExit.SetToStandard(m_db);
            propDefFireExit.SubSetDatabaseDefaults(m_db);
            propDefFireExit.Name = "FireExit";
            propDefFireExit.Description = "Indication whether this object is designed to serve as an exit in the case of fire (TRUE) or not (FALSE). Here it defines an exit door in accordance to the national building code.";
            propDefFireExit.DataType = PropertyData.DataType.TrueFalse;
            propDefFireExit.IsVisible = true;
            propDefFireExit.IsReadOnly = false;
            // Editable true/false value that starts as false.
            propDefFireExit.DefaultData = false;

            defintions.Add(propDefFireExit);

            // 3 FireRating
            PropertyDefinition propDefFireRating = new PropertyDefinition();
            propDefFireRating.SetToStandard(m_db);
            propDefFireRating.SubSetDatabaseDefaults(m_db);
            propDefFireRating.Name = "FireRating";
            propDefFireRating.Description = "Fire rating for this object. It is given according to the national fire safety classification.";
            propDefFireRating.DataType = PropertyData.DataType.Text;
            propDefFireRating.IsVisible = true;
            propDefFireRating.IsReadOnly = false;

            defintions.Add(propDefFireRating);

            // 4 GlazingAreaFraction
            PropertyDefinition propDefGlazingAreaFraction = new PropertyDefinition();
            propDefGlazingAreaFraction.SetToStandard(m_db);
            propDefGlazingAreaFraction.SubSetDatabaseDefaults(m_db);
            propDefGlazingAreaFraction.Name = "GlazingAreaFraction";
            propDefGlazingAreaFraction.Description = "Fraction of the glazing area relative to the total area of the filling element. It shall be used, if the glazing area is not given separately for all panels within the filling element.";
            propDefGlazingAreaFraction.DataType = PropertyData.DataType.Real;
            propDefGlazingAreaFraction.IsVisible = true;
            propDefGlazingAreaFraction.IsReadOnly = false;
            // Real value read as a fraction, for example 0.25 when a quarter of the area is
            // glazed; it starts at 0.0.
            propDefGlazingAreaFraction.DefaultData = 0.0;

            defintions.Add(propDefGlazingAreaFraction);

            // 5 HandicapAccessible
            PropertyDefinition propDefHandicapAccessible = new PropertyDefinition();
            propDefHandicapAccessible.SetToStandard(m_db);
            propDefHandicapAccessible.SubSetDatabaseDefaults(m_db);
            propDefHandicapAccessible.Name = "HandicapAccessible";
            propDefHandicapAccessible.Description = "Indication that this object is designed to be accessible by the handicapped. It is giving according to the requirements of the national building code.";
            propDefHandicapAccessible.DataType = PropertyData.DataType.TrueFalse;
            propDefHandicapAccessible.IsVisible = true;
            propDefHandicapAccessible.IsReadOnly = false;
            propDefHandicapAccessible.DefaultData = false;

            defintions.Add(propDefHandicapAccessible);

            // Returns all five entries in the order they are added to the new set.
            return defintions;
        }
    }
}
