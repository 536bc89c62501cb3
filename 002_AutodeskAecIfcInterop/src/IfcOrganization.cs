/*
 * Models an IFC organization resource (id, name, description, role, address) and moves it to and
 * from a framework FwOrganization kept in FwObj. Export builds and generates the framework object
 * from the properties, exporting the address first so it can be linked. Import does the reverse
 * from an existing FwObj, reusing addresses already cached in the resource manager under a
 * "#"-plus-line-number key. Both return early when the default state controller is Stopped, log
 * exceptions instead of rethrowing, and add one summary warning if the logger's warning count grew
 * during the call. The address is reference counted through its setter, and Dispose releases it
 * and disposes FwObj.
 */
using System;

using Autodesk.Aec.Ifc.Interop.CacheManagement;
using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using eg = Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.GraphicsInterface;
using pe = Autodesk.AutoCAD.PlottingServices;
using page = Autodesk.AutoCAD.PlottingServices;

using System.IO;
using System.ComponentModel;
using System.Windows.Forms;

using Autodesk.Aec.Ifc.FrameWork;

using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Interop.CacheManagement;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Interop.res;




namespace Autodesk.Aec.Ifc.Interop
{
    public class IfcOrganization : IfcResource
    {
        private string id = "";
        [LocalizedDisplayNameAttribute("ID")]
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        private string name = "";
        [LocalizedDisplayNameAttribute("Name")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string description = "";
        [LocalizedDisplayNameAttribute("Description")]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        private IfcRole role;
        [LocalizedDisplayNameAttribute("Role")]
        [Editor(typeof(RoleEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public IfcRole Role
        {
            get { return role; }
            set { role = value; }
        }

        /// <summary>
        /// Reference counted: the setter below adds and releases references, and Dispose releases
        /// the last one held.
        /// </summary>
        private IfcAddressBase address;
        [LocalizedDisplayNameAttribute("Address")]
        [Editor(typeof(AddressEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public IfcAddressBase Address
        {
            get { return address; }
            set
            {
                if (address != null)
                    address.DelRef();
                address = value;
                if (address != null)
                    address.AddRef();
            }
        }

        /// <summary>
        /// Also acts as an "already exported" marker: once set, Export returns without building a
        /// second framework object.
        /// </summary>
        private FwOrganization fwObj = null;
        [Browsable(false)]
        public FwOrganization FwObj
        {
            get { return fwObj; }
            set { fwObj = value; }
        }

        protected override void Dispose(bool disposing)
        {
            // m_disposed comes from the base class and makes repeated Dispose calls do nothing
            // here.
            if (m_disposed == true)
                return;
            // The address reference and the framework object are released only on an explicit
            // dispose; the base class handles the rest.
            if (disposing == true)
            {
                if (address != null)
                    address.DelRef();
                if (FwObj != null)
                {
                    FwObj.Dispose();
                    FwObj = null;
                }
            }
            base.Dispose(disposing);
        }

        public IfcOrganization()
        {
        }

        /// <summary>
        /// Strings are copied and Role is shared by reference. Address goes through its setter, so
        /// the shared address gains one more reference. FwObj is not copied, so the copy exports a
        /// new framework object.
        /// </summary>
        public IfcOrganization(IfcOrganization srcOrg)
        {
            Id = srcOrg.Id;
            Name = srcOrg.Name;
            Description = srcOrg.Description;
            Role = srcOrg.Role;
            Address = srcOrg.Address;
        }

        /// <summary>
        /// Wraps an existing framework object so Import can read from it. The other properties keep
        /// their defaults until Import runs.
        /// </summary>
        public IfcOrganization(FwOrganization fwOrganization)
        {
            FwObj = fwOrganization;
        }

        /// <returns>A not-null ResErrInfo object if errors exist </returns>
        public override ResErrInfo Validate()
        {
            //Check mandatory attribute
            if (string.IsNullOrEmpty(Name))
            {
                // Name is the only attribute checked. A null or empty name returns error info
                // tagged with this resource's ResName; otherwise the result is null.
                return new ResErrInfo(ResName, AecIfcInteropCommon.MSG_WARNING_INPUT_IFCORGANIZATION);
            }
            return null;
        }

        public void Export()
        {
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }

            // Already exported; FwObj is also set when the object was built from a framework
            // object for import.
            if (FwObj != null)
                return;
            // Snapshot of the warning count, compared in finally to detect warnings raised
            // anywhere during this export.
            int initWarnings = AppLogger.GetMessageStackWarningCount();
            try
            {
                FwOrganization fwOrg = new FwOrganization(Id, Name, Description);
                if (this.Role != null)
                {
                    // Only a user-defined role carries its custom role text and description; every
                    // other role is written with empty strings for both.
                    if (Role.Role != enumIfcRole.IFCROLEENUM_USERDEFINED)
                        fwOrg.Role = new FwRole(Role.Role, string.Empty, string.Empty);
                    else
                        fwOrg.Role = new FwRole(Role.Role, Role.UserDefinedRole, Role.Description);
                }
                if (Address != null)
                {
                    // The address must be exported first so that its FwObj exists before it is
                    // linked to the organization.
                    Address.Export();
                    fwOrg.Address = Address.FwObj;
                }
                // FwObj is assigned only after Generate succeeds. If any step throws, FwObj stays
                // null and a later Export call starts over.
                fwOrg.Generate();
                this.FwObj = fwOrg;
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
                // Warnings logged by nested calls are summarised once, naming this organization by
                // its Name.
                if (initWarnings != AppLogger.GetMessageStackWarningCount())
                {
                    string expWarn = String.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_WARNING, "IfcOrganization", Name);
                    expWarn += Environment.NewLine;
                    OpLogger.LogAppWarning(null,expWarn);
                }

            }
        }

        public void Import()
        {
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }

            // Import reads everything from FwObj, so FwObj must already be set, for example by the
            // FwOrganization constructor.
            int initWarnings = AppLogger.GetMessageStackWarningCount();
            try
            {
                FwOrganization fwOrg = this.FwObj;
                fwOrg.Retrieve();
                this.ResName = "#" + fwOrg.GetOdIfcLineNumber().ToString();
                this.Id = fwOrg.Id;
                this.Name = fwOrg.Name;
                this.Description = fwOrg.Description;
                if (fwOrg.Role != null)
                    this.Role = new IfcRole(fwOrg.Role.Role, fwOrg.Role.UserdefinedRole, fwOrg.Role.RoleDescription);
                if (fwOrg.Address != null)
                {
                    // A null result means no address with this line number has been imported yet.
                    IfcAddressBase add = OpResourceManager.GetInstance().AddressRes["#" + fwOrg.Address.GetOdIfcLineNumber().ToString()];
                    if (add == null)
                    {
                        // The concrete type is chosen from the framework object's runtime type.
                        // Anything that is not a postal address is treated as a telecom address.
                        if (fwOrg.Address is FwPostalAddress)
                            add = new IfcPostalAddress(fwOrg.Address as FwPostalAddress);
                        else
                            add = new IfcTelecomAddress(fwOrg.Address as FwTelecomAddress);
                        add.Import();
                        // The new address goes into the shared cache so other resources pointing
                        // at the same IFC line reuse this instance.
                        OpResourceManager.GetInstance().AddressRes.Addresses.Add(add);
                    }
                    // The setter adds a reference to the address, whether it came from the cache
                    // or was just created.
                    this.Address = add;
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
                if (initWarnings != AppLogger.GetMessageStackWarningCount())
                {
                    // On import, the summary warning identifies the entity by its IFC line number
                    // rather than by its name.
                    string impWarn = String.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_WARNING, "IfcOrganization", FwObj.GetOdIfcLineNumber());
                    impWarn += Environment.NewLine;
                    OpLogger.LogAppWarning(null, impWarn);
                }
            }
        }

        //end of methods
    }
}
