/*
 * Builds the 22-character base-64 IFC GUID strings used during export and keeps a per-session
 * record of every GUID already handed out so that none is issued twice. For an AutoCAD object it
 * first tries the GUID stored in the object's IFC property, then a GUID derived from the export
 * controller's master GUID, the active drawing index, a per-object occurrence count and the object
 * handle, and finally a freshly generated one. Project, site and building GUIDs come from byte
 * rotations of the master GUID. A single static instance holds the occurrence cache, the used-GUID
 * set and the controller; SetController must be called before the master-GUID paths can work, and
 * Cleanup empties all shared state.
 */
namespace Autodesk.Aec.Ifc.Interop
{
	using Autodesk.Aec.Ifc.Common;
    using Autodesk.Aec.Ifc.Common.Interface;
    using Autodesk.Aec.Ifc.FrameWork;
    using Autodesk.Aec.Ifc.Interop.Controllers;
    using Autodesk.AutoCAD.DatabaseServices;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    public class OpGuidGenerator : IRegistable,ICleanable, IInitializable
    {
        /// <summary>
        /// Upper bound on how many distinct ObjectIds GetOccurrence tracks at once; beyond this the
        /// oldest entry is dropped.
        /// </summary>
        static readonly int m_cacheSize = 256;
        /// <summary>
        /// Parallel to m_cachedIdOccurrence: the count for m_cachedId[i] is
        /// m_cachedIdOccurrence[i], so both lists must always be inserted into and removed from
        /// together.
        /// </summary>
        IList<ObjectId> m_cachedId = new List<ObjectId>();
        IList<ulong> m_cachedIdOccurrence = new List<ulong>();
        OpExportController m_exportController;
        /// <summary>
        /// Set of GUIDs already issued, keyed by decoded bit value rather than by string; the bool
        /// value is never read.
        /// </summary>
        IDictionary<GuidAsKey, bool> m_usedGUID = new Dictionary<GuidAsKey, bool>();
        // Valid characters are 0-9, A-Z, a-z, _ (underscore), $ (dollarsign).  This table is same as that in IFC docs.  Should use this as-is if possible
        public static string IFC_64BASE_CHARACTER_CONVERSION_TABLE = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";
	
        public enum ProjectLevelType { Project = 0, Site = 1, Building = 2 };

        /// <summary>
        /// private constructor for instance initialize.
        /// </summary>
        OpGuidGenerator()
        {
            Initialize();
        }

        #region Private Implementation
        /// <summary>
        /// Returns how many times this id has been seen before: 0 on first sight, then 1, 2 and so
        /// on, so repeated exports of one object yield different derived GUIDs.
        /// </summary>
        ulong GetOccurrence(ObjectId id)
        {
            ulong occurrence = 0;
            if (m_cachedId.Contains(id))
            {
                int index = m_cachedId.IndexOf(id);
                IList<ulong> odd = m_cachedIdOccurrence;
                occurrence = odd[index] + 1;
                odd[index] = occurrence;
            }
            else
            {
                // First-in, first-out eviction; an id that falls out of the cache and comes back
                // starts again at 0.
                if (m_cachedId.Count == m_cacheSize)
                {
                    m_cachedId.RemoveAt(0);
                    m_cachedIdOccurrence.RemoveAt(0);
                }
                m_cachedId.Insert(m_cachedId.Count, id);
                m_cachedIdOccurrence.Insert(m_cachedIdOccurrence.Count, occurrence);
            }
            return occurrence;
        }

        /// <summary>
        /// Returns an empty string for an invalid id, which makes GenerateGUID fall through to a
        /// fresh GUID.
        /// </summary>
        static string FormatGuid(string masterGuid, int index, ObjectId id)
        {
            if (OpUtils.IsValidObjectId(id))
            {
                return FormatGuidBase(masterGuid, index, m_instance.GetOccurrence(id), (ulong)id.Handle.Value);
            }
            return string.Empty;
        }

        /// <summary>
        /// Packs a 128-bit value into 22 base-64 characters: the high 64 bits hold the drawing
        /// index, occurrence count and handle, and the low 64 bits come from the last 16 hex digits
        /// of the master GUID; empty masterGuid or a negative index yields an empty string.
        /// </summary>
        static string FormatGuidBase(string masterGuid, int index, ulong count, ulong handleValue)
        {
            if (!string.IsNullOrEmpty(masterGuid) && (index >= 0))
            {
                // Strips every dash so a "xxxxxxxx-xxxx-..." GUID becomes plain hex digits.
                while (masterGuid.IndexOf('-') >= 0 && masterGuid.IndexOf('-') < masterGuid.Length)
                {
                    masterGuid = masterGuid.Remove(masterGuid.IndexOf('-'), 1);
                }
                masterGuid = masterGuid.Trim(new char[] { '{', '}' });
                // Normalizes to exactly 32 hex digits: shorter input is zero-padded on the left,
                // longer input keeps only its last 32 characters.
                if (masterGuid.Length < 32)
                {
                    masterGuid = masterGuid.PadLeft(32, '0');
                }
                if (masterGuid.Length > 32)
                {
                    masterGuid = masterGuid.Substring((masterGuid.Length - 32), 32);
                }
                ulong lsbase = ulong.Parse(masterGuid.Substring(16, 16), NumberStyles.HexNumber);
                // Each field is masked to its width, so the index and count wrap at 65536 and only
                // the low 32 bits of the handle survive; e.g. index 1, count 0, handle 0x2A gives
                // 0x000100000000002A.
                ulong msbase = ((((((unchecked((ulong)index) & 0xffff)) << 48)) + (((unchecked(count) & 0xffff)) << 32)) + ((unchecked(handleValue) & 0xffffffff)));

                // Bytes 0-7 hold msbase and bytes 8-15 lsbase, in BitConverter's machine byte
                // order; BitArray then numbers bits least-significant first within each byte.
                byte[] data = new byte[16];
                BitConverter.GetBytes(msbase).CopyTo(data, 0);
                BitConverter.GetBytes(lsbase).CopyTo(data, 8);
                BitArray bitArray = new BitArray(data);
                char[] retValue = new char[22];
                // 22 groups of 6 bits cover 132 positions; the last group only has bits 126 and
                // 127, so the leading character is always 0-3, which is what IsValidIFCGUID
                // requires.
                for (int i = 0; i < 22; ++i)
                {
                    BitArray ziArray = new BitArray(6, false);
                    for (int j = 0; j < 6; ++j)
                    {
                        int index1 = (i * 6) + j;
                        if (index1 < 128)
                        {
                            ziArray[j] = bitArray[index1];
                        }
                    }
                    int[] arrayFormat = new int[1];
                    ziArray.CopyTo(arrayFormat, 0);
                    // Group 0 holds the lowest bits and goes to the last character; in the example
                    // above its value is 0x2A & 0x3F = 42, which is 'g' in the table.
                    retValue[21 - i] = IFC_64BASE_CHARACTER_CONVERSION_TABLE[arrayFormat[0]];
                }
                return new string(retValue);
            }
            return string.Empty;
        }
        /// <summary>
        /// Reads the IFC GUID property stored on the object if the property definition exists in
        /// its database; any exception is logged and an empty string is returned.
        /// </summary>
        static string GetGUID(DBObject aecObject)
        {
            string sData = string.Empty;
            try
            {
                OpIfcBasePropertyDef IGuidDef = new OpIfcBasePropertyDef(aecObject.Database);
                if (IGuidDef.Exist())
                {
                    ObjectId propertyId = IGuidDef.Id;
                    OpIfcPropertyGUID oPropValue = new OpIfcPropertyGUID(propertyId, aecObject);
                    sData = oPropValue.GetData();
                }
            }
            catch (System.Exception ex)
            {
                AppLogger.LogException(ex);
            }
            return sData;
        }
        #endregion

        #region Implementation
        /// <summary>
        /// Publics the call for passing the export controller to the
        /// GUID generator so that GetGUID can reference it to get active
        /// dwg information.
        /// </summary>
        /// <param name="controller">Export Controller Instance</param>
        public static void SetController(OpExportController controller)
        {
            m_instance.m_exportController = controller;
        }

        /// <summary>
        /// Publics the call for unsetting the controller
        /// </summary>
        public static void UnsetController()
        {
            m_instance.m_exportController = null;
        }
        /// <summary>
        /// Unsets the controller
        /// </summary>
        public static void Reset()
        {
            m_instance.m_exportController = null;
        }

        /// <summary>
        /// GetGUID gets called by the export engine during export/publishing.
        /// This will query the object's IFC GUID property to create the string
        /// and validate it in the dictionary.
        /// </summary>
        public static string GenerateGUID(ObjectId id)
        {
            // Invalid ids get a fresh GUID that is not recorded in m_usedGUID.
            if (!OpUtils.IsValidObjectId(id))
            {
                return GenerateGUID();
            }

            DBObject aecObject = id.GetObject(OpenMode.ForRead);
            var sData = GetGUID(aecObject);

            // A stored GUID is kept only if it has not already been issued; otherwise a derived
            // GUID is tried, which needs a controller and an active drawing index.
            if (string.IsNullOrEmpty(sData) || m_instance.m_usedGUID.ContainsKey(new GuidAsKey(sData)))
            {
                if (m_instance.m_exportController != null)
                {
                    string sMasterGuid = m_instance.m_exportController.MasterGuid();
                    int index;
                    
                    if (m_instance.m_exportController.ActiveDwgIndex(out index))
                    {
                        sData = FormatGuid(sMasterGuid, index, id);
                    }
               }
            }
            // Last resort when neither the stored nor the derived GUID is usable.
            if (string.IsNullOrEmpty(sData) || m_instance.m_usedGUID.ContainsKey(new GuidAsKey(sData)))
            {
                sData = GenerateGUID();
            }
            
            // Records the result so later objects carrying the same stored GUID get a different
            // one.
            if (!string.IsNullOrEmpty(sData))
            {
                m_instance.m_usedGUID.Add(new GuidAsKey(sData), true);
            }

            return sData;
        }
		
        /// <summary>
        /// Derives a repeatable storey GUID from the master GUID; only when the result is malformed
        /// (for example empty because masterGuid was empty) does it fall back to an unused fresh
        /// GUID, and only that fallback is recorded as used.
        /// </summary>
        public static string FormatBuildingStoreyGuid(string masterGuid, int index, int count, long handle)
        {
            string guidStr = FormatGuidBase(masterGuid, index, (ulong)count, (ulong)handle);
            if (!IsValidIFCGUID(guidStr))
                guidStr = GenerateGUIDUnused();
            return guidStr;
        }

        /// <summary>
        /// Encodes a System.Guid as 22 base-64 characters, the first piece taking 2 characters and
        /// each of the other five taking 4.
        /// </summary>
        static string ConvertToIFCGuid(System.Guid guid)
        {
            byte[] bytes = guid.ToByteArray();
            ulong[] pieces = new ulong[6];
            // ToByteArray stores the first three GUID fields little-endian, so the indices are
            // reordered to follow the order of the GUID's text form: byte 3 alone, then 2,1,0 /
            // 5,4,7 / 6,8,9 / 10-12 / 13-15, each 24-bit piece filling exactly 4 characters.
            pieces[0] = bytes[3];
            pieces[1] = bytes[2] * 65536ul + bytes[1] * 256ul + bytes[0];
            pieces[2] = bytes[5] * 65536ul + bytes[4] * 256ul + bytes[7];
            pieces[3] = bytes[6] * 65536ul + bytes[8] * 256ul + bytes[9];
            pieces[4] = bytes[10] * 65536ul + bytes[11] * 256ul + bytes[12];
            pieces[5] = bytes[13] * 65536ul + bytes[14] * 256ul + bytes[15];

            char[] ifcGuid = new char[22];
            int pos = 0;
            for (int part = 0; part < 6; part++)
            {
                // The first piece is one byte (up to 255), so 2 characters suffice and the first
                // character is at most '3'.
                int len = part == 0 ? 2 : 4;
                for (int i = 0; i < len; i++)
                {
                    ifcGuid[pos + len - i - 1] = IFC_64BASE_CHARACTER_CONVERSION_TABLE[(int)(pieces[part] % 64)];
                    pieces[part] /= 64;
                }
                pos += len;
            }
            return new string(ifcGuid);
        }

        static bool IsValidIFCGUID(string guid)
        {
            if (string.IsNullOrEmpty(guid))
                return false;
            if (guid.Length != 22)
                return false;
            // A leading character above '3' would need more than 128 bits.
            if (guid[0] < '0' || guid[0] > '3')
                return false;
            foreach (char c in guid)
            {
                if (c >= '0' && c <= '9')
                    continue;
                if (c >= 'A' && c <= 'Z')
                    continue;
                if (c >= 'a' && c <= 'z')
                    continue;
                if (c == '_' || c == '$')
                    continue;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Keeps generating until the GUID is non-empty and not yet issued, then records it.
        /// </summary>
        static string GenerateGUIDUnused()
        {
            string newGuid = GenerateGUID();
            while ((string.IsNullOrEmpty(newGuid)) || m_instance.m_usedGUID.ContainsKey(new GuidAsKey(newGuid)))
            {
                newGuid = GenerateGUID();
            }
            if (!string.IsNullOrEmpty(newGuid))
            {
                m_instance.m_usedGUID.Add(new GuidAsKey(newGuid), true);
            }
            return newGuid;
        }

        /// <summary>
        /// Empty input yields an empty string; a converted value that fails the format check is
        /// replaced with an unused fresh GUID.
        /// </summary>
        static string ConvertAndValidateIFCGUID(string strGuid)
        {
            string resultGuid = string.Empty;
            if (!string.IsNullOrEmpty(strGuid))
            {
                resultGuid = ConvertToIFCGuid(new System.Guid(strGuid));
                if (!IsValidIFCGUID(resultGuid))
                    resultGuid = GenerateGUIDUnused();
            }
            return resultGuid;
        }

        /// <summary>
        /// Gets the project-level GUID, Site-level GUID or Building-level GUID based on the input parameter.
        /// </summary>
        /// <param name="projLevelType">Type of GUID</param>
        public static string GenerateGUID(ProjectLevelType projLevelType)
        {
            string result = string.Empty;
            // Requires a controller set through SetController.
            string masterGuid = m_instance.m_exportController.MasterGuid();
            if (string.IsNullOrEmpty(masterGuid))
                result = GenerateGUIDUnused();
            else
            {
                // Rotating the master GUID's bytes left by 1, 2 or 3 gives project, site and
                // building distinct GUIDs that are the same on every export of the same master;
                // e.g. for Project, bytes b0..b15 become b1..b15,b0.
                byte[] bytes = new System.Guid(masterGuid).ToByteArray();
                switch (projLevelType)
                {
                    case ProjectLevelType.Project:
                        result = ConvertAndValidateIFCGUID(new System.Guid(bytes.Skip(1).Concat(bytes.Take(1)).ToArray()).ToString());
                        break;
                    case ProjectLevelType.Site:
                        result = ConvertAndValidateIFCGUID(new System.Guid(bytes.Skip(2).Concat(bytes.Take(2)).ToArray()).ToString());
                        break;
                    case ProjectLevelType.Building:
                        result = ConvertAndValidateIFCGUID(new System.Guid(bytes.Skip(3).Concat(bytes.Take(3)).ToArray()).ToString());
                        break;
                    default:
                        return string.Empty;
                }
            }
            return result;
        }
        /// <summary>
        /// Provides a hard GUID.
        /// </summary>
        public static string GenerateGUID()
        {
            return FwUtils.GenerateGUID();
        }

        /// <summary>
        /// Provides an instance of the OpGuidGenerator
        /// </summary>
        /// <returns>Instance</returns>
        public static OpGuidGenerator GetInstance()
        {
            return m_instance;
        }

        public void RegisterMe()
        {
            // Registers for both the cleanup and the initialize passes of the cleanup controller.
            OpCleanupController.GetInstance().RegisterOverall(this);
            OpCleanupController.GetInstance().RegisterIntialize(this);
        }

        /// <summary>
        /// Implement of ICleanable
        /// </summary>
        public void Cleanup()
        {
            // Empties the occurrence cache and the used-GUID set, so GUIDs issued before this call
            // may be issued again.
            m_instance.m_cachedId.Clear();
            m_instance.m_cachedIdOccurrence.Clear();
            m_instance.m_usedGUID.Clear();
            m_exportController = null;
        }

        public void Initialize()
        {
            m_exportController = null;
        }
        #endregion

        /// <summary>
        /// Declared last so that the static fields above are already initialized when the
        /// constructor runs.
        /// </summary>
        static OpGuidGenerator m_instance = new OpGuidGenerator();
    }

    /// <summary>
    /// Dictionary key that decodes a 22-character base-64 GUID back into its 128 bits, so equality
    /// and hashing work on the value; the string must have at least 22 characters.
    /// </summary>
    class GuidAsKey
    {
        int[] m_guid = new int[4];

        // Takes a string in 64 base encoding.
        public GuidAsKey(string guid)
        {
            BitArray bitArray = new BitArray(128, false);

            // Reverses FormatGuidBase: character 21-i supplies bits i*6 to i*6+5, and for the
            // first character only its low two bits fit within the 128 bits.
            for (int i = 0; i < 22; ++i)
            {
                BitArray ziArray = new BitArray(new byte[] { Char2Byte(guid[21 - i]) });
                for (int j = 0; j < 6; ++j)
                {
                    int index1 = (i * 6) + j;
                    if (index1 < 128)
                    {
                        bitArray[index1] = ziArray[j];
                    }
                }
            }
            // The 128 bits become four 32-bit ints, compared in Equals and combined in
            // GetHashCode.
            bitArray.CopyTo(m_guid, 0);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            GuidAsKey key = obj as GuidAsKey;
            if (key == null)
                return false;

            return m_guid[0] == key.m_guid[0] && m_guid[1] == key.m_guid[1] && m_guid[2] == key.m_guid[2] && m_guid[3] == key.m_guid[3];
        }

        static IDictionary<char, byte> IFC_64BASE_CHAR2BYTE_MAP;
        private byte Char2Byte(char c)
        {
            // The lookup map is built on first use from OpGuidGenerator's table.
            if (IFC_64BASE_CHAR2BYTE_MAP == null)
            {
                IFC_64BASE_CHAR2BYTE_MAP = new Dictionary<char, byte>();
                for (int i = 0; i < 64; ++i)
                {
                    IFC_64BASE_CHAR2BYTE_MAP.Add(OpGuidGenerator.IFC_64BASE_CHARACTER_CONVERSION_TABLE[i], (byte)i);
                }
            }

            if (IFC_64BASE_CHAR2BYTE_MAP.ContainsKey(c))
            {
                return IFC_64BASE_CHAR2BYTE_MAP[c];
            }
            // Characters outside the table decode as 0, the same as '0'.
            return 0;
        }

        public override int GetHashCode()
        {
            return m_guid[0] ^ m_guid[1] ^ m_guid[2] ^ m_guid[3];
        }
    }
}
