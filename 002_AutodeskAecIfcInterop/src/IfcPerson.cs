/*
 * Maps a person record in both directions between an editable object, whose properties carry
 * display attributes and editors, and its framework counterpart FwPerson. Export builds an
 * FwPerson from the name fields, role and address, and keeps it in FwObj; it exports the address
 * first so that address's framework object can be attached. Import reads FwObj back into the
 * properties and reuses an address already registered with the resource manager under its "#line"
 * name, or creates and registers one. The Address property holds a reference on the address it
 * points to: the setter takes it, and replacement or disposal releases it. Both directions stop at
 * once when the controller is stopped, log caught exceptions instead of throwing, and log a
 * summary warning when new warnings appeared during the call.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.res;
using Autodesk.Aec.Ifc.Interop.Controllers;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// This is the mapping interface that manages the IfcPerson class
    /// </summary>
    public class IfcPerson : IfcResource
    {
        /// <summary>
        /// Name fields start as empty strings, so a new person reads as empty text rather than null
        /// in Validate and in the FwPerson that Export builds.
        /// </summary>
        private string id = "";
        private string familyName = "";
        private string givenName = "";
        private string middleNames = "";
        private string prefixTitles = "";
        private string suffixTitles = "";
        /// <summary>
        /// Null until set; Export adds a framework role only when this is non-null.
        /// </summary>
        private IfcRole role;
        /// <summary>
        /// Backing field for Address; each non-null value stored through the setter holds one
        /// reference taken with AddRef.
        /// </summary>
        private IfcAddressBase address;
        /// <summary>
        /// Null until Export succeeds or the wrapping constructor sets it; while it is non-null,
        /// Export does nothing, and Import reads from it.
        /// </summary>
        private FwPerson fwObj;
        /// <summary>
        /// Constructor for placing an empty new IfcPerson in the UI layer.
        /// </summary>
        public IfcPerson() : base()
        {

        }
        /// <summary>
        /// Copy constructor for placing a copy of an IfcPerson in the UI layer.
        /// </summary>
        /// <param name="srcPerson">The other IfcPerson to copy</param>
        public IfcPerson(IfcPerson srcPerson): base()
        {
            // Copies values but not FwObj, so the copy builds its own framework person on Export;
            // Role ends up as the same IfcRole object as the source's, and the Address setter
            // takes an extra reference on the shared address.
            Id = srcPerson.Id;
            FamilyName = srcPerson.FamilyName;
            GivenName = srcPerson.GivenName;
            MiddleNames = srcPerson.MiddleNames;
            PrefixTitles = srcPerson.PrefixTitles;
            SuffixTitles = srcPerson.SuffixTitles;
            Role = srcPerson.Role;
            Address = srcPerson.Address;
        }
        /// <summary>
        /// Create an external IfcPerson wrapping a FwPerson.
        /// </summary>
        /// <param name="fwPerson">The corresponding framework class of IfcPerson.</param>
        public IfcPerson(FwPerson fwPerson)
        {
            // Only the framework object is stored; the properties keep their empty defaults until
            // Import is called.
            FwObj = fwPerson;
        }
            
        /// <summary>
        /// ID of this person.
        /// </summary>
        [LocalizedDisplayName("ID")]
        public string Id
        {
            get { return id; }
            set { id = value; }
        }
        /// <summary>
        /// Family name of this person.
        /// </summary>
        [LocalizedDisplayName("FamilyName")]
        public string FamilyName
        {
            get { return familyName; }
            set { familyName = value; }
        }
        /// <summary>
        /// Given name of this person.
        /// </summary>
        [LocalizedDisplayName("GivenName")]
        public string GivenName
        {
            get { return givenName; }
            set { givenName = value; }
        }
        /// <summary>
        /// Middle name of this person
        /// </summary>
        [LocalizedDisplayName("MiddleNames")]
        [LocalizedDescription("HELPTIP_MIDDLENAMES")]
        public string MiddleNames
        {
            get { return middleNames; }
            set { middleNames = value; }
        }
        /// <summary>
        /// The titles that precede the name.
        /// </summary>
        [LocalizedDisplayName("PrefixTitles")]
        [LocalizedDescription("HELPTIP_NAMEPREFIXES")]
        public string PrefixTitles
        {
            get { return prefixTitles; }
            set { prefixTitles = value; }
        }
        /// <summary>
        /// The titles that succeed the name.
        /// </summary>
        [LocalizedDisplayName("SuffixTitles")]
        [LocalizedDescription("HELPTIP_NAMESUFFIXES")]
        public string SuffixTitles
        {
            get { return suffixTitles; }
            set { suffixTitles = value; }
        }
        /// <summary>
        /// Role this person takes.
        /// </summary>
        [LocalizedDisplayName("Role")]
        [System.ComponentModel.Editor(typeof(RoleEditor), typeof (UITypeEditor))]
        [TypeConverterAttribute(typeof (ExpandableObjectConverter))]
        public IfcRole Role
        {
            get { return role; }
            set { role = value; }
        }
        /// <summary>
        /// Contact address of this person. Could be an instance of IfcPostalAddress or IfcTelecomAddress.
        /// </summary>
        [LocalizedDisplayName("Address")]
        [System.ComponentModel.Editor(typeof(AddressEditor), typeof (UITypeEditor))]
        public IfcAddressBase Address
        {
            get { return address; }
            set
            {
                // Releases the reference on the previous address before taking one on the new
                // value; a null on either side is skipped, so assigning null just drops the
                // current reference.
                if (null != address)
                {
                    address.DelRef();
                }
                address = value;
                if (null != address)
                {
                    address.AddRef();
                }
            }
        }


         /// <summary>
        /// Hold the pointer that point to the corresponded framework object.
        /// </summary>
        [Browsable(false)]
        public FwPerson FwObj
        {
            get { return fwObj; }
            set { fwObj = value; }
        }
        /// <summary>
        /// Implement the Dispose method.
        /// </summary>
        /// <param name="disposing">flag if has been disposed or not</param>
        protected override void Dispose(Boolean disposing)
        {
            // m_disposed comes from the base class; returning early keeps the address reference
            // and the framework object from being released a second time.
            if (m_disposed) return;
            if (disposing)
            {
                // Gives back the reference taken by the Address setter.
                if (null != address)
                {
                    address.DelRef();
                }
                if (null != this.FwObj)
                {
                    // Clearing FwObj after disposal means a later Export would build a new
                    // framework person instead of returning early.
                    this.FwObj.Dispose();
                    this.FwObj = null;
                }
            }
            base.Dispose(disposing);
        }
         /// <summary>
        /// Check the validity of the IfcPerson.
        /// </summary>
        /// <returns>If family name and given name are null,return a warning</returns>
        public override ResErrInfo Validate()
        {
            // The names are joined before the test, so null and empty count alike: with both null
            // or empty the result is empty and a warning is returned, while FamilyName "" and
            // GivenName "Ann" give "Ann" and return null, meaning valid.
            if (string.IsNullOrEmpty(FamilyName +GivenName))
            {
                return new ResErrInfo(ResName, AecIfcInteropCommon.MSG_WARING_INPUT_IFCPERSON);
            }
            return null;
        }

        /// <summary>
        /// Do the field mapping from UI object to framework object.
        /// </summary>
        public void Export()
        {
            // When the controller is stopped, nothing is built and FwObj is left as it is.
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                Common.AppLogger.LogDebug("Import/Export cancelled");
                return;
            }
            // A person that already has a framework object, whether from an earlier export or from
            // the wrapping constructor, is not exported again.
            if (null != FwObj) return;
            // The warning count is taken before any work; finally compares it with the count
            // afterwards, so a warning logged here or by the address export, say 3 before and 4
            // after, produces one summary warning.
            int expwarnCount = Common.AppLogger.GetMessageStackWarningCount();
            try
            {
                FwPerson fwPerson = new FwPerson(Id, FamilyName, GivenName, MiddleNames, PrefixTitles, SuffixTitles);
                if (null != Role)
                {
                    // For a predefined role, the user-defined name and the description are passed
                    // as empty strings; only User_Defined carries the two text values.
                    if (Role.Role != enumIfcRole.User_Defined)
                    {
                        fwPerson.Role = new FwRole(Role.Role, string.Empty, string.Empty);
                    }
                    else
                    {
                        fwPerson.Role = new FwRole(Role.Role, Role.UserDefinedRole, Role.Description);
                    }
                }
                if (null != Address)
                {
                    // Exports the address first so its FwObj exists before it is attached; an
                    // address that is already exported returns early and its framework object is
                    // reused, so persons sharing an address share one framework address.
                    Address.Export();
                    fwPerson.Address = Address.FwObj;
                }
                // FwObj is assigned only after Generate completes, so if any earlier step throws
                // it stays null and a later Export starts again.
                fwPerson.Generate();

                FwObj = fwPerson;
            }
            catch (System.IO.IOException ex)
            {
                // Each handler only logs the exception; none rethrows, so callers get no failure
                // signal beyond the log.
                OpLogger.LogAppException(null, ex);
            }
            catch (System.OutOfMemoryException ex)
            {
                OpLogger.LogAppException(null, ex);
            }
            catch (System.Runtime.InteropServices.ExternalException ex)
            {
                OpLogger.LogAppException(null, ex);
            }
            catch (FwException ex)
            {
                OpLogger.LogAppException(null, ex);
            }
            catch (Exception ex)
            {
                OpLogger.LogAppException(null, ex);
            }
            finally
            {
                if (expwarnCount != Common.AppLogger.GetMessageStackWarningCount())
                {
                    string strWarn;
                    // The summary names the type, and names the person by the family name joined
                    // to the given name with no separator.
                    strWarn = string.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_WARNING, "IfcPerson", FamilyName+GivenName);
                    strWarn += Environment.NewLine;
                    OpLogger.LogAppWarning(null, strWarn);
                }
            }
            
        }

        /// <summary>
        /// Do the field mapping from framework object to UI object.
        /// </summary>
        public void Import()
        {
            // A stopped controller ends the import before FwObj is read.
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                Common.AppLogger.LogDebug("Import/Export cancelled");
                return;
            }
            int impwarnCount = Common.AppLogger.GetMessageStackWarningCount();
            try
            {
                FwPerson fwPerson = this.FwObj;
                fwPerson.Retrieve();
                this.ResName = "#" + fwPerson.GetOdIfcLineNumber().ToString();
                Id = fwPerson.Id;
                FamilyName = fwPerson.FamilyName;
                GivenName = fwPerson.GivenName;
                MiddleNames = fwPerson.MiddleNames;
                PrefixTitles = fwPerson.PrefixTitles;
                SuffixTitles = fwPerson.SuffixTitles;
                if (null != fwPerson.Role)
                {
                    // Role is rebuilt as a new IfcRole from the three framework values and keeps
                    // no link to the framework role.
                    Role = new IfcRole(fwPerson.Role.Role, fwPerson.Role.UserdefinedRole, fwPerson.Role.RoleDescription);
                }
                if (null != fwPerson.Address)
                {
                    // Addresses are registered under the same "#line" key, so a framework address
                    // already imported through another person maps back to the same
                    // IfcAddressBase; a null lookup result is treated as not yet registered.
                    IfcAddressBase addr = OpResourceManager.GetInstance().AddressRes["#"+fwPerson.Address.GetOdIfcLineNumber().ToString()];
                    if (null == addr)
                    {
                        // Any framework address that is not a postal address is wrapped as a
                        // telecom address.
                        if (fwPerson.Address is FwPostalAddress)
                        {
                            addr = new IfcPostalAddress(fwPerson.Address as FwPostalAddress);
                            addr.Import();
                        }
                        else
                        {
                            addr = new IfcTelecomAddress(fwPerson.Address as FwTelecomAddress);
                            addr.Import();
                        }
                        // Registering the new address lets later persons that point at the same
                        // framework address find and share it.
                        OpResourceManager.GetInstance().AddressRes.Addresses.Add(addr);
                    }
                    // Assigning through the setter takes a reference on the address, whether it
                    // was shared or just created.
                    Address = addr;
                }
            }
            catch (System.IO.IOException ex)
            {
                OpLogger.LogAppException(null, ex);
            }
            catch (System.OutOfMemoryException ex)
            {
                OpLogger.LogAppException(null, ex);
            }
            catch (System.Runtime.InteropServices.ExternalException ex)
            {
                OpLogger.LogAppException(null, ex);
            }
            catch (FwException ex)
            {
                OpLogger.LogAppException(null, ex);
            }
            catch (Exception ex)
            {
                OpLogger.LogAppException(null, ex);
            }
            finally
            {
                if (impwarnCount != Common.AppLogger.GetMessageStackWarningCount())
                {
                    string strWarn;
                    // Unlike Export, the import summary names the person by the IFC line number
                    // read from FwObj.
                    strWarn = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_WARNING, "IfcPerson", this.FwObj.GetOdIfcLineNumber());
                    strWarn += Environment.NewLine;
                    OpLogger.LogAppWarning(null, strWarn);
                }
            }
        }
    }
}
