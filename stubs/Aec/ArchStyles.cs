// Stand-in for AutoCAD Architecture's style dictionaries (Autodesk.Aec.Arch.DatabaseServices): the
// named styles of walls, doors, windows, slabs, roof slabs, curtain walls and window assemblies.
using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.Arch.DatabaseServices
{
    public class DictionaryWallStyle : Dictionary
    {
        public DictionaryWallStyle(Database database) : base(database, "AEC_WALL_STYLES") { }

        public static ObjectId GetStandardStyle(Database database) { return GetStandard<WallStyle>(new DictionaryWallStyle(database)); }
    }

    public class DictionaryDoorStyle : Dictionary
    {
        public DictionaryDoorStyle(Database database) : base(database, "AEC_DOOR_STYLES") { }

        public static ObjectId GetStandardStyle(Database database) { return GetStandard<DoorStyle>(new DictionaryDoorStyle(database)); }
    }

    public class DictionaryWindowStyle : Dictionary
    {
        public DictionaryWindowStyle(Database database) : base(database, "AEC_WINDOW_STYLES") { }

        public static ObjectId GetStandardStyle(Database database) { return GetStandard<WindowStyle>(new DictionaryWindowStyle(database)); }
    }

    public class DictionarySlabStyle : Dictionary
    {
        public DictionarySlabStyle(Database database) : base(database, "AEC_SLAB_STYLES") { }

        public static ObjectId GetStandardStyle(Database database) { return GetStandard<SlabStyle>(new DictionarySlabStyle(database)); }
    }

    public class DictionaryRoofSlabStyle : Dictionary
    {
        public DictionaryRoofSlabStyle(Database database) : base(database, "AEC_ROOFSLAB_STYLES") { }

        public static ObjectId GetStandardStyle(Database database) { return GetStandard<RoofSlabStyle>(new DictionaryRoofSlabStyle(database)); }
    }


    public class DictionaryCurtainWallLayoutStyle : Dictionary
    {
        public DictionaryCurtainWallLayoutStyle(Database database) : base(database, "AEC_CURTAIN_WALL_STYLES") { }

        public static ObjectId GetStandardStyle(Database database) { return GetStandard<CurtainWallLayoutStyle>(new DictionaryCurtainWallLayoutStyle(database)); }
    }

    public class DictionaryWindowAssemblyStyle : Dictionary
    {
        public DictionaryWindowAssemblyStyle(Database database) : base(database, "AEC_WINDOW_ASSEMBLY_STYLES") { }

        public static ObjectId GetStandardStyle(Database database) { return GetStandard<WindowAssemblyStyle>(new DictionaryWindowAssemblyStyle(database)); }
    }

}
