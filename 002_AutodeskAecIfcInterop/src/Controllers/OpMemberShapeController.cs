/*
 * Finds or creates structural member node shape records in the working AutoCAD database, looking
 * them up by name in the member node shape dictionary. It also caches the framework profiles it
 * has turned into shapes, so that an equal profile maps back to the same record. Creation clones
 * the standard definition inside its own transaction. It then settles on a record name and sets
 * the shape's precise profile. The cache belongs to the single static instance, and both
 * Initialize and Cleanup empty it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Structural.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.Aec.Ifc.Interop.Controllers
{
    /// <summary>
    /// Represent the member node shape entities in the internal representation
    /// </summary>
    public class OpMemberShapeController : ICleanable, IInitializable, IRegistable
    {
        #region Singleton
        /// <summary>
        /// Created eagerly on first use of the class; the private constructor calls Initialize, so
        /// the cache starts empty.
        /// </summary>
        private static OpMemberShapeController m_instance = new OpMemberShapeController();
        public static OpMemberShapeController GetInstance()
        {
            return m_instance;
        }
        private OpMemberShapeController()
        {
            this.Initialize();
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Maps the name of each shape record created through the FwProfile overload to a clone of
        /// its source profile; shapes created through the Profile overload are never added here.
        /// </summary>
        private IDictionary<string, FwProfile> m_shapes = new Dictionary<string, FwProfile>();

        #endregion


        #region Public Methods
        /// <summary>
        /// Get the member node shape, aec profile needs to specified if create is needed
        /// if sRecordName is not null, equal profile is not checked
        /// </summary>
        /// <param name="aecProf">The profile to create when needed</param>
        /// <param name="sMemberShapeName">The shape name</param>
        /// <returns></returns>
        public ObjectId GetAcadMemberShape(Profile aecProf, string sMemberShapeName)
        {
            ObjectId memberShapeID = ObjectId.Null;
            Database acCurDb = HostApplicationServices.WorkingDatabase;
            TransactionManager acTraMag = acCurDb.TransactionManager;

            //We try to find the shape first
            if (!string.IsNullOrEmpty(sMemberShapeName))
            {
                // A missing name makes GetAt throw with KeyNotFound, which is an expected miss and
                // not logged; any other error is logged, and the ID stays null so creation
                // follows.
                try
                {
                    DictionaryMemberNodeShape memberShapeDict = new DictionaryMemberNodeShape(acCurDb);
                    memberShapeID = memberShapeDict.GetAt(sMemberShapeName);
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    if (ex.ErrorStatus != Autodesk.AutoCAD.Runtime.ErrorStatus.KeyNotFound)
                    {
                        AppLogger.LogException(ex);
                    }
                }
                #region Private Exception Handler
                catch (System.Exception e)
                {
                    AppLogger.LogException(e);
                }
                #endregion

                // A found record is returned as is; its profile is not compared with aecProf.
                if (!memberShapeID.IsNull)
                {
                    return memberShapeID;
                }
            }
            // Reached with an empty name or after a failed lookup; an empty name makes creation
            // generate one from the counter.
            memberShapeID = CreateAcadMemberShape(aecProf, sMemberShapeName);
            
            return memberShapeID;
        }

        /// <summary>
        /// Get the member node shape corresponding to the specified profile
        /// </summary>
        /// <param name="fwProfile">The profile</param>
        /// <returns>Object ID of the found entity</returns>
        public ObjectId GetAcadMemberShape(FwProfile fwProfile)
        {
            ObjectId memberShapeID = ObjectId.Null;
            Database acCurDb = HostApplicationServices.WorkingDatabase;
            TransactionManager acTraMag = acCurDb.TransactionManager;
            string sShapeName = string.Empty;
            // Linear scan using FwProfile.Equals with no break, so when several cached profiles
            // are equal the last one enumerated decides the name.
            foreach (KeyValuePair<string, FwProfile> it in m_shapes)
            {
                FwProfile shape = it.Value;
                if (shape.Equals(fwProfile))
                {
                    sShapeName = it.Key;
                }
            }

            // No cached match leaves the name empty, which skips the lookup and goes straight to
            // creation.
            if (!string.IsNullOrEmpty(sShapeName))
            {
                try
                {
                    DictionaryMemberNodeShape memberShapeDict = new DictionaryMemberNodeShape(acCurDb);
                    memberShapeID = memberShapeDict.GetAt(sShapeName);
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    if (ex.ErrorStatus != Autodesk.AutoCAD.Runtime.ErrorStatus.KeyNotFound)
                    {
                        AppLogger.LogException(ex);
                    }
                }
                catch (System.Exception e)
                {
                    AppLogger.LogException(e);
                }

                // A cached name whose record is no longer in the dictionary falls through to
                // creating a new shape.
                if (!memberShapeID.IsNull)
                {
                    return memberShapeID;
                }
            }

            // Creation may generate, convert or replace the profile's own name, so the cache key
            // is read back from the created record below.
            memberShapeID = CreateAcadMemberShape(fwProfile);

            if(!memberShapeID.IsNull)
            {
                MemberNodeShape memberShape = memberShapeID.GetObject(OpenMode.ForRead) as MemberNodeShape;
                if(null != memberShape && !string.IsNullOrEmpty(memberShape.Name))
                {
                    string sKey = memberShape.Name;
                    // Guards Add, which would throw if the name were already a key.
                    if(!m_shapes.ContainsKey(sKey))
                    {
                        // Stores a clone rather than the caller's instance as the value later
                        // compared with Equals.
                        m_shapes.Add(sKey, fwProfile.Clone());
                    }
                }
            }

            return memberShapeID;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Built the s3d MemberNodeShape entity from IFC profile
        /// </summary>
        /// <param name="prof">The original IFC profile entity</param>
        /// <returns>Object ID</returns>
        private ObjectId CreateAcadMemberShape(FwProfile prof)
        {
            // A null result here makes the next overload return ObjectId.Null.
            Profile aecProfile = OpGeometryFactory.GetInstance().CreateProfile(prof);

            return CreateAcadMemberShape(aecProfile, prof.Name);
        }
        /// <summary>
        /// Create a member node shape
        /// </summary>
        /// <param name="aecProf">The profile to use</param>
        /// <param name="recName">The record name</param>
        /// <returns>Object ID</returns>
        private ObjectId CreateAcadMemberShape(Profile aecProf, string recName)
        {
            Database acCurDb = HostApplicationServices.WorkingDatabase;
            TransactionManager acTraMag = acCurDb.TransactionManager;
            ObjectId memberShapeID = ObjectId.Null;
            // Every early exit commits the transaction before anything is cloned, and an AutoCAD
            // runtime exception aborts it and returns Null; other exception types are not caught
            // here.
            using (Transaction acTrans = acTraMag.StartTransaction())
            {
                try
                {
                    DictionaryMemberNodeShape memberShapeDict = new DictionaryMemberNodeShape(acCurDb);
                    // The standard definition is the template that each new shape is cloned from.
                    ObjectId memberShapeDef = DictionaryMemberNodeShape.GetStandardDefinition(acCurDb);

                    MemberNodeShape memberShapeStandard =
                        memberShapeDef.GetObject(OpenMode.ForRead) as MemberNodeShape;
                    if (aecProf == null)
                    {
                        memberShapeDict.Dispose();
                        acTrans.Commit();
                        return ObjectId.Null;
                    }
                    // An invalid profile is logged as a warning and produces no record.
                    if(!aecProf.IsValidProfile(true))
                    {
                        memberShapeDict.Dispose();
                        acTrans.Commit();
                        AppLogger.LogWarning("Profile created is not valid!");
                        return ObjectId.Null;
                    }
                    // The counter is incremented before the generated name is read, so each
                    // generated name follows a fresh increment.
                    if (string.IsNullOrEmpty(recName))
                    {
                        OpStaticCounters.Increment(kCounterType.OpMemberNodeShape);
                        recName = OpStaticCounters.GetIncrementedName(kCounterType.OpMemberNodeShape);
                    }

                    // Runs on every name, supplied or generated, before the existence check.
                    recName = OpACANameHelper.GetInstance().convertToACAvalidString(GetType(), recName);

                    string newName;
                    // When the validator hands back a non-empty newName, that name replaces
                    // recName for the clone.
                    OpValidator.GetInstance().ExistInDatabase(OpValidator.kType.kStruturalMemberNodeShape, recName, out newName, aecProf);
                    if (!string.IsNullOrEmpty(newName))
                    {
                        recName = newName;
                    }

                    // Adds a copy of the standard shape to the dictionary under recName.
                    memberShapeID =
                      memberShapeDict.CloneEntry
                        (memberShapeStandard, recName
                        );
                    MemberNodeShape memberShape =
                         acTraMag.GetObject(memberShapeID, OpenMode.ForWrite) as MemberNodeShape;
                    if (memberShape == null)
                    {
                        acTrans.Commit();
                        return ObjectId.Null;
                    }
                    // Standard and database defaults are applied first, and the profile last at
                    // Precise detail, so the defaults cannot replace it.
                    memberShape.SetToStandard(acCurDb);
                    memberShape.SubSetDatabaseDefaults(acCurDb);
                    memberShape.SetProfile(DetailLevel.Precise, aecProf);

                    memberShapeID = memberShape.ObjectId;
                    acTrans.Commit();
                }
                catch (Autodesk.AutoCAD.Runtime.Exception e)
                {
                    acTrans.Abort();
                    AppLogger.LogException(e);
                    memberShapeID = ObjectId.Null;
                }
            }

            return memberShapeID;
        }



        #endregion
        #region ICleanable
        /// <summary>
        /// Drops every cached profile; records already in the database are kept.
        /// </summary>
        public void Cleanup()
        {
            m_shapes.Clear();
        }
        #endregion
        #region IInitializable
        public void Initialize()
        {
            m_shapes.Clear();
        }
        #endregion
        #region IRegistable Members
        /// <summary>
        /// Registers this instance with the cleanup controller for both its initialize and storey
        /// registrations.
        /// </summary>
        public void RegisterMe()
        {
            OpCleanupController.GetInstance().RegisterIntialize(this);
            OpCleanupController.GetInstance().RegisterStorey(this);
        }
        #endregion
    }
}
