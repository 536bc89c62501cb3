/*
 * Maps a telecom address, meaning the phone, fax, pager, e-mail and web page text, between an
 * editable object and the framework's FwTelecomAddress. Export copies the five values into a new
 * framework address, generates it once and keeps it in FwObj; Import retrieves FwObj and copies
 * the values back. Both stop when the controller is stopped, log caught exceptions rather than
 * throwing, and log a summary warning when new warnings were logged during the call.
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
    /// This is the mapping interface that manages the IfcTelecomAddress class
    /// </summary>
    public class IfcTelecomAddress:IfcAddressBase
    {
        //address attributes
        private string telephoneNumbers;
        /// <summary>
        /// Unlike the postal address, these fields have no initializer and start as null; the
        /// string joining in Validate treats null as empty.
        /// </summary>
        private string facsimileNumbers;
        private string pagerNumber;
        private string electronicMailAddresses;
        private string wwwHomePageURL;
        /// <summary>
        /// Constructor for placing an empty new IfcTelecomAddress in the UI layer.
        /// </summary>
        public IfcTelecomAddress() : base()
        {

        }
        /// <summary>
        /// Copy constructor for placing a copy of an IfcTelecomAddress in the UI layer.
        /// </summary>
        /// <param name="srcAddr">The other IfcTelecomAddress to copy</param>
        public IfcTelecomAddress(IfcTelecomAddress srcAddr): base()
        {
            // Copies ResName and the five values but not FwObj, so the copy gets its own framework
            // address on Export.
            this.ResName = srcAddr.ResName;
            this.TelephoneNumbers = srcAddr.TelephoneNumbers;
            this.FacsimileNumbers = srcAddr.FacsimileNumbers;
            this.PagerNumber = srcAddr.PagerNumber;
            this.ElectronicMailAddresses = srcAddr.ElectronicMailAddresses;
            this.WwwHomePageURL = srcAddr.WwwHomePageURL;
        }
        /// <summary>
        /// Create an external IfcTelecomAddress wrapping a FwTelecomAddress.
        /// </summary>
        /// <param name="fwTelecomAddress">The corresponding framework class of IfcTelecomAddress.</param>
        public IfcTelecomAddress(FwTelecomAddress fwTelecomAddress)
        {
            // Only the framework object is stored; the properties stay null until Import is
            // called.
            FwObj = fwTelecomAddress;
        }
        /// <summary>
        /// Telephone number.
        /// </summary>
        [LocalizedDisplayName("TelephoneNumbers")]
        [LocalizedDescription("HELPTIP_TELEPHONENUMBERS")]
        public string TelephoneNumbers
        {
            get { return telephoneNumbers; }
            set { telephoneNumbers = value; }
        }
        /// <summary>
        /// Fax number.
        /// </summary>
        [LocalizedDisplayName("FacsimileNumbers")]
        [LocalizedDescription("HELPTIP_FAXNUMBERS")]
        public string FacsimileNumbers
        {
            get { return facsimileNumbers; }
            set { facsimileNumbers = value; }
        }
        /// <summary>
        /// Pager number.
        /// </summary>
        [LocalizedDisplayName("PagerNumber")]
        public string PagerNumber
        {
            get { return pagerNumber; }
            set { pagerNumber = value; }
        }
        /// <summary>
        /// Email account.
        /// </summary>
        [LocalizedDisplayName("ElectronicMailAddresses")]
        [LocalizedDescription("HELPTIP_EMAILADDRESSES")]
        public string ElectronicMailAddresses
        {
            get { return electronicMailAddresses; }
            set { electronicMailAddresses = value; }
        }
        /// <summary>
        /// Web page
        /// </summary>
        [LocalizedDisplayName("WwwHomePageURL")]
        public string WwwHomePageURL
        {
            get { return wwwHomePageURL; }
            set { wwwHomePageURL = value; }
        }

        /// <summary>
        /// Check the validity of the IfcTelecomAddress.
        /// </summary>
        /// <returns>If no content is filled in, return a warning</returns>
        public override ResErrInfo Validate()
        {
            // Any one non-empty value passes; when all five are null or empty, a warning built
            // from ResName is returned.
            if (string.IsNullOrEmpty(TelephoneNumbers + PagerNumber + FacsimileNumbers + ElectronicMailAddresses + WwwHomePageURL))
            {
                return new ResErrInfo(this.ResName, AecIfcInteropCommon.MSG_WARNING_INPUT_IFCPOSTALADDRESS);
            }
            return null;
        }
        /// <summary>
        /// Do the field mapping from UI object to framework object.
        /// </summary>
        public override void Export()
        {
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                Common.AppLogger.LogDebug("Import/Export cancelled");
                return;
            }
            // Export is skipped when a framework object already exists, so an address shared by
            // several persons yields one framework address.
            if (null != FwObj) return;
            int expwarnCount = Common.AppLogger.GetMessageStackWarningCount();
            try
            {
                FwTelecomAddress fwAddress = new FwTelecomAddress();
                fwAddress.TelephoneNumbers = TelephoneNumbers;
                fwAddress.FacsimileNumbers = FacsimileNumbers;
                fwAddress.PagerNumber = PagerNumber;
                fwAddress.ElectronicMailAddresses = ElectronicMailAddresses;
                fwAddress.WwwHomePageURL = WwwHomePageURL;

                // FwObj is assigned only after Generate succeeds; on failure it stays null and a
                // later Export tries again.
                fwAddress.Generate();
                FwObj = fwAddress;
            }
            catch (System.IO.IOException ex)
            {
                // Each handler only logs the exception; none rethrows.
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
                    // The summary names the address by the base class Description.
                    strWarn = string.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_WARNING, "IfcTelecomAddress", this.Description);
                    strWarn += Environment.NewLine;
                    OpLogger.LogAppWarning(null, strWarn);
                }
            }
        }

        /// <summary>
        /// Do the field mapping from framework object to UI object.
        /// </summary>
        public override void Import()
        {
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                Common.AppLogger.LogDebug("Import/Export cancelled");
                return;
            }
            int impwarnCount = Common.AppLogger.GetMessageStackWarningCount();
            try
            {
                FwTelecomAddress fwAddress = FwObj as FwTelecomAddress;
                fwAddress.Retrieve();
                this.ResName = "#" + fwAddress.GetOdIfcLineNumber().ToString();
                TelephoneNumbers = fwAddress.TelephoneNumbers;
                FacsimileNumbers = fwAddress.FacsimileNumbers;
                PagerNumber = fwAddress.PagerNumber;
                ElectronicMailAddresses = fwAddress.ElectronicMailAddresses;
                WwwHomePageURL = fwAddress.WwwHomePageURL;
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
                    // The import summary names the address by its IFC line number.
                    strWarn = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_WARNING, "IfcTelecomAddress", (FwObj as FwTelecomAddress).GetOdIfcLineNumber());
                    strWarn += Environment.NewLine;
                    OpLogger.LogAppWarning(null, strWarn);
                }
            }
        }
    }
}
