using System;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

using Autodesk.Aec.Ifc.Common;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// OpPSetFingerPrint
    /// This class is used to hold non-transient data about property sets found on an Autodesk.AutoCAD.DatabaseServices.Entity or Autodesk.Aec.PropertyData.DatabaseServices.PropertySetDefinition class.
    /// </summary>
    public class OpPSetFingerPrint
    {
        #region Constructors & Destructor

        /// <summary>
        /// OpPSetFingerPrint
        /// The main constructor for the class. The values are stored as the get properties for this class.
        /// </summary>
        /// <param name="psetName"></param>
        /// <param name="propertyList"></param>
        public OpPSetFingerPrint(string psetName, System.Collections.Generic.IList<Autodesk.Aec.Ifc.FrameWork.FwProperty> propertyList)
        {
            //Get a pset name constrained to AutoCAD name range
            m_nameInDb = OpACANameHelper.GetInstance().convertToACAvalidString(this.GetType(), psetName); 
        }

        /// <summary>
        /// OpPSetFingerPrint
        /// Overloaded constructor. The values read from the object id passed are stored as the get properties for this class.
        /// </summary>
        /// <param name="psetDefId"></param>
        public OpPSetFingerPrint(Autodesk.AutoCAD.DatabaseServices.ObjectId psetDefId)
        {
            Autodesk.AutoCAD.DatabaseServices.Database db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
            Autodesk.AutoCAD.DatabaseServices.TransactionManager tm = db.TransactionManager;
            using (Autodesk.AutoCAD.DatabaseServices.Transaction t = tm.StartTransaction())
            {
                try
                {
                    Autodesk.Aec.PropertyData.DatabaseServices.PropertySetDefinition psetDef = tm.GetObject(psetDefId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.Aec.PropertyData.DatabaseServices.PropertySetDefinition;
                    m_nameInDb = psetDef.Name;
                }
                catch (Autodesk.AutoCAD.Runtime.Exception e)
                {
                    Autodesk.Aec.Ifc.Common.AppLogger.LogException(e);
                }
                t.Commit();
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Equals
        /// Is used to determine if a PSet is equal to another PSet.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(Object obj)
        {
            if (obj == null)
                return false;
            if (!(obj is OpPSetFingerPrint))
                return false;
            OpPSetFingerPrint objAsOpPSetFingerPrint = obj as OpPSetFingerPrint;
            if (objAsOpPSetFingerPrint == null)
                return false;
            if (this.m_nameInDb != objAsOpPSetFingerPrint.m_nameInDb)
                return false;
            return true;
        }

        /// <summary>
        /// GetHashCode
        /// Returns a hash code for this instance. (Overrides System::Object::GetHashCode().)
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return m_nameInDb.GetHashCode();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get { return m_nameInDb; }
        }
        #endregion

        #region Private Variables
        private string m_nameInDb;
        #endregion
    }
}
