/*
 * Wraps an IFC person-and-organization record so it can be edited as a resource and moved to and
 * from the framework object `FwPersonAndOrganization`. The person and organization it refers to
 * are shared resources, and it holds a reference count on each through `AddRef` and `DelRef` in
 * the property setters and in `Dispose`. `Export` builds and generates a framework object only
 * when none is held yet, exporting the person and organization first so that their framework
 * objects can be attached. `Import` works the other way from the framework object, reusing person
 * and organization resources already cached by line key in the resource manager. Both methods log
 * failures and any new warnings instead of throwing.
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
    public class IfcPersonAndOrganization : IfcResource
    {
        /// <summary>
        /// Replacing the person releases the reference held on the old one before taking a
        /// reference on the new one, so assigning the same instance again leaves its count
        /// unchanged.
        /// </summary>
        private IfcPerson person;
        [LocalizedDisplayNameAttribute("Person")]
        [Editor(typeof(PersonEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public IfcPerson Person
        {
            get { return person; }
            set 
            {
                if (person != null)
                    person.DelRef();
                person = value; 
                if (person != null)
                    person.AddRef();
            }
        }

        private IfcOrganization organization;
        [LocalizedDisplayNameAttribute("Organization")]
        [Editor(typeof(OrganizationEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public IfcOrganization Organization
        {
            get { return organization; }
            set 
            {
                if (organization != null)
                    organization.DelRef();
                organization = value;
                if (organization != null)
                    organization.AddRef();
            }
        }

        /// <summary>
        /// The role is not reference-counted, unlike person and organization, and `Dispose` does
        /// not touch it.
        /// </summary>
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
        /// Holds the framework counterpart once it is exported or when it is supplied for import. A
        /// non-null value makes `Export` return early.
        /// </summary>
        private FwPersonAndOrganization fwObj = null;
        [Browsable(false)]
        public FwPersonAndOrganization FwObj
        {
            get { return fwObj; }
            set { fwObj = value; }
        }

        /// <summary>
        /// Releases the references taken through the `Person` and `Organization` setters and
        /// disposes the owned framework object. The `m_disposed` check keeps a second call from
        /// releasing the references twice.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_disposed == true)
                return;
            if (disposing == true)
            {
                if (person != null)
                    person.DelRef();
                if (organization != null)
                    organization.DelRef();
                if (FwObj != null)
                {
                    FwObj.Dispose();
                    FwObj = null;
                }
            }
            base.Dispose(disposing);
        }

        public IfcPersonAndOrganization()
        {
        }

        /// <summary>
        /// Shares the source's person and organization, and the setters add a reference to each.
        /// The role is copied into a new `IfcRole` so that edits to one copy do not change the
        /// other. The framework object is not copied, so the copy can export on its own.
        /// </summary>
        public IfcPersonAndOrganization(IfcPersonAndOrganization srcPersonAndOrg)
        {
            Person = srcPersonAndOrg.Person;
            Organization = srcPersonAndOrg.Organization;
            if (srcPersonAndOrg.Role != null)
                Role = new IfcRole(srcPersonAndOrg.Role.Role, srcPersonAndOrg.Role.UserDefinedRole, srcPersonAndOrg.Role.Description);
        }

        /// <summary>
        /// Used for import: the caller supplies the framework object and then calls `Import` to
        /// fill the properties.
        /// </summary>
        public IfcPersonAndOrganization(FwPersonAndOrganization fwPersonAndOrganization)
        {
            FwObj = fwPersonAndOrganization;
        }

        /// <returns>A not-null ResErrInfo object if errors exist </returns>
        public override ResErrInfo Validate()
        {
            // Always returns null, so this resource never reports a validation error.
            return null;

        }

        public void Export()
        {
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }

            // Already exported, or built from a framework object, so nothing more is generated.
            if (FwObj != null)
                return;
            // The warning count taken here is compared in `finally` to detect warnings logged
            // during this export, including nested person and organization exports.
            int initWarnings = AppLogger.GetMessageStackWarningCount();
            try
            {
                FwPersonAndOrganization fwPersonAndOrg = new FwPersonAndOrganization();
                if (this.Role != null)
                {
                    // A predefined role keeps only its enum value, and the user-defined text and
                    // description are sent as empty strings. They are kept only for the
                    // user-defined role.
                    if (Role.Role != enumIfcRole.IFCROLEENUM_USERDEFINED)
                        fwPersonAndOrg.Role = new FwRole(Role.Role, string.Empty, string.Empty);
                    else
                        fwPersonAndOrg.Role = new FwRole(Role.Role, Role.UserDefinedRole, Role.Description);
                }
                if (Person != null)
                {
                    // Exporting first ensures that `Person.FwObj` exists before it is attached. If
                    // the person was already exported, its existing framework object is reused.
                    Person.Export();
                    fwPersonAndOrg.Person = Person.FwObj;
                }
                if (Organization != null)
                {
                    Organization.Export();
                    fwPersonAndOrg.Organization = Organization.FwObj;
                }
                // `FwObj` is assigned only after `Generate` succeeds. If any step throws, `FwObj`
                // stays null and a later call tries again.
                fwPersonAndOrg.Generate();
                this.FwObj = fwPersonAndOrg;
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
                // For example, if the count was 3 before and 5 after, a single summary warning
                // naming this resource by `ResName` is logged.
                if (initWarnings != AppLogger.GetMessageStackWarningCount())
                {
                    string expWarn = String.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_WARNING, "IfcPersonAndOrganization", ResName);
                    expWarn += Environment.NewLine;
                    OpLogger.LogAppWarning(null, expWarn);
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

            int initWarnings = AppLogger.GetMessageStackWarningCount();
            try
            {
                // Depends on `FwObj` having been set, normally through the framework-object
                // constructor.
                FwPersonAndOrganization fwPersonAndOrg = this.FwObj;
                fwPersonAndOrg.Retrieve();
                this.ResName = "#" + fwPersonAndOrg.GetOdIfcLineNumber().ToString();
                if (fwPersonAndOrg.Person != null)
                {
                    // Looking up the cache first means that several records pointing at the same
                    // IFC person line share one `IfcPerson` instance. A new one is imported and
                    // added only on a cache miss.
                    IfcPerson per = OpResourceManager.GetInstance().PersonRes["#" + fwPersonAndOrg.Person.GetOdIfcLineNumber().ToString()];
                    if (per == null)
                    {
                        per = new IfcPerson(fwPersonAndOrg.Person);
                        per.Import();
                        OpResourceManager.GetInstance().PersonRes.Persons.Add(per);
                    }
                    this.Person = per;
                }
                if (fwPersonAndOrg.Organization != null)
                {
                    // Same cache-or-create pattern as for the person, keyed by the organization's
                    // line number.
                    IfcOrganization org = OpResourceManager.GetInstance().OrganizationRes["#" + fwPersonAndOrg.Organization.GetOdIfcLineNumber().ToString()];
                    if (org == null)
                    {
                        org = new IfcOrganization(fwPersonAndOrg.Organization);
                        org.Import();
                        OpResourceManager.GetInstance().OrganizationRes.Organizations.Add(org);
                    }
                    this.Organization = org;
                }
                if (fwPersonAndOrg.Role != null)
                    this.Role = new IfcRole(fwPersonAndOrg.Role.Role, fwPersonAndOrg.Role.UserdefinedRole, fwPersonAndOrg.Role.RoleDescription);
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
                    string impWarn = String.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_WARNING, "IfcPersonAndOrganization", FwObj.GetOdIfcLineNumber());
                    impWarn += Environment.NewLine;
                    OpLogger.LogAppWarning(null, impWarn);
                }
            }
        }

        //end of methods
    }


}
