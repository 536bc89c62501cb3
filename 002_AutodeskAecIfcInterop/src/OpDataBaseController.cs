using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.Ifc.Interop
{
    public class OpDataBaseController
    {
        private static OpDataBaseController m_Instance = new OpDataBaseController();

        private OpDataBaseController()
        {
        }

        /// <summary>
        /// an instance of data base controller. singleton object
        /// </summary>
        /// <returns>an instance of the database controller</returns>
        public static OpDataBaseController GetInstance()
        {
            return m_Instance;
        }

        /// <summary>
        /// Retrieves the Database object corresponding to the file specified in the input argument
        /// Setting autoDelete to true will result in the database getting unloaded when the return value is destroyed.
        /// Setting buildDefault to true will result in the database being cleared and all kinds of symbol table records
        /// being created, similar to CreateNewDatabaseObject() function call. But this is not the appropriate way,
        /// the file will open again in the same application.
        /// </summary>
        /// <param name="Path">file path</param>
        /// <returns> the instance of the database object</returns>
        public Database GetDatabaseObject(string Path)
        {
            Database db = new Database(false, true);
            try
            {
                db.ReadDwgFile(Path, System.IO.FileShare.None, false, null);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                AcadUi.PrintToCmdLine(String.Format("{0}\n", ex.Message));
                db = null;
            }
            return db;
        }

        /// <summary>
        /// to save the changes to the database as a dwg file.
        /// </summary>
        /// <param name="db">database object that needs to be saved.</param>
        /// <param name="Path">full path to where you want to save the file</param>
        /// <returns>true on sucsess else return false.</returns>
        public bool SaveDatabaseObject(Database db, string Path)
        {
            try
            {
                db.SaveAs(Path, DwgVersion.Current);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                AcadUi.PrintToCmdLine(String.Format("{0}\n", ex.Message));
                return false;
            }
            return true;
        }

        /// <summary>
        /// another way of creating the database object.
        /// </summary>
        /// <returns>the database object that is created.</returns>
        public Database CreateNewDatabaseObject()
        {
            Database db = new Database(true, true);
            return db;
        }

        /// <summary>
        /// Method that creates a new Database object initialized with the standard resources and returns it to the caller
        /// Setting the autoDelete option to true will result in the database getting destroyed upon the destruction 
        /// of the return value.
        /// Setting the buildDefaults option to true will result in the database being written out to the specified file,
        /// and then the file being opened into the caller. 
        /// </summary>
        /// <param name="Path">full path of the file to create</param>
        /// <returns>the database object read back from the saved file, or null on failure</returns>
        public Database CreateNewDatabaseObject(string Path)
        {
            Database db = new Database(true, true);
            SaveDatabaseObject(db, Path);
            Database dbNew = GetDatabaseObject(Path);
            return dbNew;
        }

    }
}
