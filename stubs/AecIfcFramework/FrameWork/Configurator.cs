// Stand-in for the IFC framework's configurator (Autodesk.Aec.Ifc.FrameWork): FwConfigurator
// initialises and releases the framework and keeps the model of one file (its entities by line
// number, header, owner history, schema, units, true north, map conversion) that Flush writes and Load reads;
// with it the units, the product factory that finds products by line number, the cleanup
// controller, the framework's exceptions and utilities.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Aec.Ifc.FrameWork
{
    #region Configurator
    public class FwConfigurator
    {
        #region Fields
        private static readonly FwConfigurator m_instance = new FwConfigurator();
        private readonly List<FwEntity> m_entities = new List<FwEntity>();
        private readonly Dictionary<ulong, FwEntity> m_byLineNumber = new Dictionary<ulong, FwEntity>();
        private ulong m_lastLineNumber;
        private string m_loadedFile;
        private bool m_initialized;
        private enumOdIfcSchema m_schema = enumOdIfcSchema.enumOdBim2x3Ifc2x3;
        #endregion

        public static FwConfigurator GetInstance() { return m_instance; }

        #region Framework
        public bool IsInitialized { get { return m_initialized; } }

        /// Initialises the framework; true once it is ready.
        public bool InitQualenix()
        {
            if (!m_initialized)
            {
                ResetModel();
                m_initialized = true;
            }
            return m_initialized;
        }

        /// Releases the framework and the model it holds.
        public void DeInitQualenix()
        {
            ResetModel();
            m_initialized = false;
        }

        /// The export and import of the technology preview, asked for by the variables AECIFC_TECHPREVIEW_EXPORT and _IMPORT.
        public bool IsAecIfcTechPreviewExportOn() { return Environment.GetEnvironmentVariable("AECIFC_TECHPREVIEW_EXPORT") == "1"; }
        public bool IsAecIfcTechPreviewImportOn() { return Environment.GetEnvironmentVariable("AECIFC_TECHPREVIEW_IMPORT") == "1"; }
        #endregion

        #region Settings of the file
        public string FileNameFullPath { get; private set; }
        public FwFileHeader FileHeader { get; private set; }
        public FwOwnerHistoryAttr OwnerHistory { get; private set; }
        public FwPersonAndOrganization OwningUser { get { return OwnerHistory == null ? null : OwnerHistory.OwningUser; } }
        public FwVector TrueNorth { get; private set; }
        public double Precision { get; set; } = 1e-6;
        public FwMapConversion MapConversion { get; set; }
        public FwUnitAssignment SourceUnits { get; } = new FwUnitAssignment();
        public FwUnitAssignment DesiredUnits { get; } = new FwUnitAssignment();

        public void SetSchema(enumOdIfcSchema schema) { m_schema = schema; }
        public enumOdIfcSchema Schema { get { return m_schema; } }
        public bool IsSchema2x3() { return m_schema == enumOdIfcSchema.enumOdBim2x3Ifc2x3; }
        public void SetFileHeader(ref FwFileHeader header) { FileHeader = header; }
        public void SetFileNameFullPath(ref string path) { FileNameFullPath = path; }
        public void SetOwnerHistory(ref FwOwnerHistoryAttr ownerHistory) { OwnerHistory = ownerHistory; }
        public void SetTrueNorth(FwVector trueNorth) { TrueNorth = trueNorth; }
        #endregion

        #region Model
        public IList<FwEntity> Entities { get { return m_entities; } }

        /// The project of the model, if one was generated.
        public FwProject Project { get { return m_entities.OfType<FwProject>().FirstOrDefault(); } }

        /// Starts the model of a new file; false when the framework is not initialised.
        public bool PreExport()
        {
            if (!m_initialized)
                return false;
            ResetModel();
            return true;
        }

        /// Puts the entity into the model under the next line number (once).
        public void AddToModel(FwEntity entity)
        {
            if (entity != null && entity.GetOdIfcLineNumber() == 0)
                AddToModel(entity, m_lastLineNumber + 1);
        }

        /// Puts the entity into the model under the line number (the #n of the file it was read from).
        internal void AddToModel(FwEntity entity, ulong lineNumber)
        {
            entity.SetOdIfcLineNumber(lineNumber);
            m_entities.Add(entity);
            m_byLineNumber[lineNumber] = entity;
            m_lastLineNumber = Math.Max(m_lastLineNumber, lineNumber);
        }

        public FwEntity GetEntity(ulong lineNumber)
        {
            FwEntity entity;
            return m_byLineNumber.TryGetValue(lineNumber, out entity) ? entity : null;
        }

        /// Completes the model: every object reachable from the project that is not in the model yet
        /// is generated into it; then writes the file (when it has a name).
        public void Flush()
        {
            FwProject project = Project;
            if (project == null)
                return;
            var pending = new Stack<FwObjectBase>();
            pending.Push(project);
            while (pending.Count > 0)
            {
                FwObjectBase obj = pending.Pop();
                AddToModel(obj);
                foreach (FwObjectBase child in obj.AggregationChildren)
                    pending.Push(child);
                var spatial = obj as FwSpatialElementBase;
                if (spatial != null)
                    foreach (FwElementBase element in spatial.ContainedElements)
                        pending.Push(element);
            }
            if (!string.IsNullOrEmpty(FileNameFullPath))
                new FwStepWriter(this).Write(FileNameFullPath);
        }

        /// The project of the file named: read into a fresh model the first time (an .ifczip unzipped first), then kept
        /// until the name changes or the model is reset. IOException when the file can't be opened, FwException when it
        /// is not IFC, is cut short or holds no project.
        public FwProject Load()
        {
            if (!string.IsNullOrEmpty(FileNameFullPath) && FileNameFullPath != m_loadedFile)
            {
                ResetModel();
                try
                {
                    new FwStepReader(this).Read(FileNameFullPath);
                }
                catch
                {
                    ResetModel();
                    throw;
                }
                m_entities.Sort((a, b) => a.GetOdIfcLineNumber().CompareTo(b.GetOdIfcLineNumber()));
                m_loadedFile = FileNameFullPath;
            }
            return Project;
        }

        /// The project of the model that the technology-preview translator made.
        public FwProject LoadQUALENIX() { return Project; }

        /// Ends the file: forgets its name and model.
        public void CloseFile()
        {
            FileNameFullPath = null;
            ResetModel();
        }

        internal void ResetModel()
        {
            m_entities.Clear();
            m_byLineNumber.Clear();
            m_lastLineNumber = 0;
            m_loadedFile = null;
            FwRelationships.Clear();
        }
        #endregion
    }

    /// The header of the file: its description lines, author, company, location and authorization.
    public class FwFileHeader
    {
        public FwFileHeader(List<string> description, string author, string organization, string location, string authorization)
        {
            Description = description; Author = author; Organization = organization; Location = location; Authorization = authorization;
        }

        public List<string> Description { get; private set; }
        public string Author { get; private set; }
        public string Organization { get; private set; }
        public string Location { get; private set; }
        public string Authorization { get; private set; }
    }

    /// A coordinate reference system (IfcCoordinateReferenceSystem).
    public abstract class FwCoordinateReferenceSystemSelect : FwEntity
    {
        protected FwCoordinateReferenceSystemSelect(string name) { Name = name; }

        public string Name { get; private set; }
        public string Description { get; set; }
        public string GeodeticDatum { get; set; }
    }

    /// A projected coordinate reference system (IfcProjectedCRS).
    public class FwProjectedCRS : FwCoordinateReferenceSystemSelect
    {
        public FwProjectedCRS(string name) : base(name) { }
    }

    /// A change from one coordinate reference system to another.
    public abstract class FwCoordinateOperation : FwEntity
    {
        public FwCoordinateReferenceSystemSelect SourceCRS { get; set; }
        public FwCoordinateReferenceSystemSelect TargetCRS { get; set; }
    }

    /// Where the local coordinates of the project lie in a map (IfcMapConversion).
    public class FwMapConversion : FwCoordinateOperation
    {
        public double Eastings { get; set; }
        public double Northings { get; set; }
        public double OrthogonalHeight { get; set; }
    }
    #endregion

    #region Units
    public class FwUnit : IDisposable
    {
        public enum enumDrawingUnits { UNDEFINED, kUnknown = UNDEFINED, MILLIMETER, kMm = MILLIMETER, CENTIMETER, kCm = CENTIMETER, DECIMETER, kDm = DECIMETER, METER, kM = METER, INCH, kInch = INCH, FOOT, kFoot = FOOT }
        public enum enumDimensionUnits { LENGTH, AREA, VOLUME }
        public enum enumAngleMeasure { UNDEFINED, NONE, RADIAN, DEGREE }
        public enum enumMassUnits { KILOGRAM, POUND }
        public enum enumTimeUnits { SECOND }

        /// A unit defined by a factor of its SI unit (degrees in radians).
        public class FwConversionBasedUnit
        {
            public FwConversionBasedUnit(string name, double conversionValue) { Name = name; ConversionValue = new FwValue(FwValue.enumSimpleValue.REAL, conversionValue); }

            public string Name { get; private set; }
            /// The size of the unit in the SI unit.
            public FwValue ConversionValue { get; private set; }
        }

        private readonly enumDrawingUnits m_drawingUnit;
        private readonly enumAngleMeasure m_angleUnit;

        public FwUnit(enumDrawingUnits unit) : this(unit, enumDimensionUnits.LENGTH) { }

        public FwUnit(enumDrawingUnits unit, enumDimensionUnits dimension) { m_drawingUnit = unit; Dimension = dimension; }

        public FwUnit(enumAngleMeasure unit)
        {
            m_angleUnit = unit;
            if (unit == enumAngleMeasure.DEGREE)
                ConversionBasedUnit = new FwConversionBasedUnit("DEGREE", Math.PI / 180.0);
        }

        public FwUnit(enumMassUnits unit) { MassUnit = unit; }
        public FwUnit(enumTimeUnits unit) { TimeUnit = unit; }

        public enumDimensionUnits Dimension { get; private set; }
        public enumMassUnits? MassUnit { get; private set; }
        public enumTimeUnits? TimeUnit { get; private set; }
        public FwConversionBasedUnit ConversionBasedUnit { get; internal set; }

        public enumDrawingUnits GetDrawingUnitType() { return m_drawingUnit; }
        public enumAngleMeasure GetAngleUnitType() { return m_angleUnit; }

        /// Reads the unit back from the model; a unit holds its values itself.
        public void Retrieve() { }
        public void Dispose() { ConversionBasedUnit = null; }
    }

    public class FwLengthMeasure
    {
        public FwLengthMeasure(FwUnit.enumDrawingUnits unit) { Unit = unit; }
        public FwUnit.enumDrawingUnits Unit { get; private set; }
    }

    /// Areas in the square of the given length unit.
    public class FwAreaMeasure
    {
        public FwAreaMeasure(FwUnit.enumDrawingUnits unit) { Unit = unit; }
        public FwUnit.enumDrawingUnits Unit { get; private set; }
    }

    /// Volumes in the cube of the given length unit.
    public class FwVolumeMeasure
    {
        public FwVolumeMeasure(FwUnit.enumDrawingUnits unit) { Unit = unit; }
        public FwUnit.enumDrawingUnits Unit { get; private set; }
    }

    public class FwAngleMeasure
    {
        public FwAngleMeasure(FwUnit.enumAngleMeasure unit) { Unit = unit; }
        public FwUnit.enumAngleMeasure Unit { get; private set; }
    }

    /// An angle unit given by its value in radians.
    public class FwAngleMeasureConversionBased : FwAngleMeasure
    {
        public FwAngleMeasureConversionBased(FwUnit.enumAngleMeasure unit, double conversionValue) : base(unit) { ConversionValue = conversionValue; }
        public double ConversionValue { get; private set; }
    }

    /// The units of lengths, areas, volumes and angles.
    public class FwUnitAssignment
    {
        public FwLengthMeasure LengthUnit { get; set; }
        public FwAreaMeasure AreaUnit { get; set; }
        public FwVolumeMeasure VolumeUnit { get; set; }
        public FwAngleMeasure AngleUnit { get; set; }
    }
    #endregion

    #region Products and cleanup
    public static class FwProductFactory
    {
        /// The product of the model at the line number.
        public static FwProductBase CreateProduct(ulong lineNumber) { return FwConfigurator.GetInstance().GetEntity(lineNumber) as FwProductBase; }

        /// The product of the model at the line number.
        public static FwProductBase CreateOdProduct(ulong lineNumber) { return FwConfigurator.GetInstance().GetEntity(lineNumber) as FwProductBase; }

        public static FwProductBase GetOdProduct(ulong lineNumber) { return CreateOdProduct(lineNumber); }
    }

    /// Resets the framework's state between exports, storeys and runs.
    public class FwCleanupController
    {
        private static readonly FwCleanupController m_instance = new FwCleanupController();

        public static FwCleanupController GetInstance() { return m_instance; }

        /// Starts an export: a new model.
        public void Initialize() { FwConfigurator.GetInstance().ResetModel(); }

        /// Starts a run: a new model and an empty import cache.
        public void InitializeAll()
        {
            Initialize();
            AecIfcCache.GetInstance().Clear();
        }

        /// After a storey: the temporary containments of its spaces are dropped.
        public void StoreyCleanUp() { FwRelationships.RemoveAll(r => r.Kind == FwRelationship.TemporaryContainment); }

        /// After the run: everything is released.
        public void OverallCleanUp() { InitializeAll(); }
    }
    #endregion

    #region Utilities and exceptions
    public static class FwUtils
    {
        private const string Base64Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

        /// A new GUID in the 22-character form of IFC.
        public static string GenerateGUID()
        {
            byte[] bytes = Guid.NewGuid().ToByteArray();
            int bit = 0;
            Func<int, int> take = count =>
            {
                int value = 0;
                for (int i = 0; i < count; i++, bit++)
                    value = (value << 1) | ((bytes[bit / 8] >> (7 - bit % 8)) & 1);
                return value;
            };
            var chars = new char[22];
            chars[0] = Base64Chars[take(2)];
            for (int i = 1; i < 22; i++)
                chars[i] = Base64Chars[take(6)];
            return new string(chars);
        }

        /// The fallbacks switched on by the variable AECIFC_FALLBACKS (names separated by commas).
        public static bool IsFallbackFlagOn(FallbackFlags flag)
        {
            string flags = Environment.GetEnvironmentVariable("AECIFC_FALLBACKS") ?? string.Empty;
            return flags.Split(',').Any(f => string.Equals(f.Trim(), flag.ToString(), StringComparison.OrdinalIgnoreCase));
        }
    }

    public class FwException : Exception
    {
        public FwException(string message) : base(message) { }
    }

    public class FwGeometryException : FwException
    {
        public FwGeometryException(string message) : base(message) { }
    }

    /// A failure of a system the framework depends on.
    public class FwExternalSystemException : FwException
    {
        public FwExternalSystemException(string message) : base(message) { }
    }

    /// The kinds of objects the framework imports, in the order they are imported.
    public class FwObjectCategorizer : IDisposable
    {
        public IDictionary<int, Type> SequenceIndex { get; } = new SortedDictionary<int, Type>();

        public FwObjectCategorizer()
        {
            Type[] order = { typeof(FwSite), typeof(FwBuilding), typeof(FwBuildingStorey), typeof(FwSpace), typeof(FwGrid), typeof(FwWall), typeof(FwCurtainWall),
                typeof(FwSlab), typeof(FwRoof), typeof(FwRoofSlab), typeof(FwBeam), typeof(FwColumn), typeof(FwMember), typeof(FwPlate), typeof(FwFooting),
                typeof(FwPile), typeof(FwStair), typeof(FwRamp), typeof(FwRailing), typeof(FwCovering), typeof(FwOpening), typeof(FwDoor), typeof(FwWindow),
                typeof(FwBuildingElementProxy), typeof(FwBuildingElementPart), typeof(FwElementAssembly), typeof(FwFurnishingElement), typeof(FwTransportElement),
                typeof(FwDistributionElementBase), typeof(FwGenericElement), typeof(FwZone), typeof(FwOccupant) };
            for (int i = 0; i < order.Length; i++)
                SequenceIndex[i] = order[i];
        }

        public void Dispose() { SequenceIndex.Clear(); }
    }
    #endregion
}
