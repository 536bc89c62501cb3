/*
 * Maps a postal address between an editable object and the framework's FwPostalAddress, and can
 * also build one from a dictionary of read attributes. The two address lines are separate
 * properties here but travel to and from the framework as a single building-address string, joined
 * and split on ';'. Export creates and generates the framework address once and keeps it in FwObj;
 * Import retrieves FwObj and copies its values back. Both stop when the controller is stopped, log
 * caught exceptions instead of throwing, and log a summary warning when new warnings appeared
 * during the call.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.res;
using Autodesk.Aec.Ifc.Interop.Controllers;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// This is the mapping interface that manages the IfcPostalAddress class
    /// </summary>
    public class IfcPostalAddress : IfcAddressBase
    {
        /// <summary>
        /// All eight fields start as empty strings, so Validate and Export see empty text rather
        /// than null on a new address.
        /// </summary>
        private string sAddress1 = "";
        private string sAddress2 = "";
        private string sPostalBox = "";
        private string sCity = "";
        private string sStateRegion = "";
        private string sZipCode = "";
        private string sCountry = "";
        private string sInternalLocation = "";
        /// <summary>
        /// Constructor for placing an empty new IfcPostalAddress in the UI layer.
        /// </summary>
        public IfcPostalAddress() : base()
        {

        }
        /// <summary>
        /// Copy constructor for placing a copy of an IfcPostalAddress in the UI layer.
        /// </summary>
        /// <param name="srcAddr">The other IfcPostalAddress to copy</param>
        public IfcPostalAddress(IfcPostalAddress srcAddr) : base()
        {
            // Copies ResName and the eight text fields but not FwObj, so the copy produces its own
            // framework address when exported.
            this.ResName = srcAddr.ResName;
            this.Address1 = srcAddr.Address1;
            this.Address2 = srcAddr.Address2;
            this.PostalBox = srcAddr.PostalBox;
            this.City = srcAddr.City;
            this.StateRegion = srcAddr.StateRegion;
            this.ZipCode = srcAddr.ZipCode;
            this.Country = srcAddr.Country;
            this.InternalLocation = srcAddr.InternalLocation;
        }

        /// <summary>
        /// Create an external IfcPostalAddress wrapping a FwPostalAddress.
        /// </summary>
        /// <param name="fwPostalAddress">The corresponding framework class of IfcPostalAddress.</param>
        public IfcPostalAddress(FwPostalAddress fwPostalAddress)
        {
            // Only the framework object is stored; the properties stay empty until Import is
            // called.
            FwObj = fwPostalAddress;
        }

        /// <summary>
        /// Create an IfcPostalAddress from a dictionary of read attributes.
        /// </summary>
        /// <param name="attrDict">The attributes of the postal address.</param>
        public IfcPostalAddress(AecIfcSpecialAttrDictionary attrDict)
        {
            // The step id becomes ResName; FwObj stays unset, so a later Export builds a framework
            // address from these values.
            this.ResName = attrDict.GetStepId();

            // Each attribute missing from the dictionary leaves an empty string; the dictionary
            // keys town, region and postalcode fill City, StateRegion and ZipCode.
            this.InternalLocation = attrDict.GetAttributeValueOrDefault("internallocation", string.Empty);
            this.PostalBox = attrDict.GetAttributeValueOrDefault("postalbox", string.Empty);
            this.City = attrDict.GetAttributeValueOrDefault("town", string.Empty);
            this.StateRegion = attrDict.GetAttributeValueOrDefault("region", string.Empty);
            this.ZipCode = attrDict.GetAttributeValueOrDefault("postalcode", string.Empty);
            this.Country = attrDict.GetAttributeValueOrDefault("country", string.Empty);

            // optional attributes
            var addrLines = attrDict.GetAttribute("addresslines");
            // A missing addresslines attribute leaves both lines empty.
            if (addrLines != null)
            {
                if (addrLines.Value is IList list)
                {
                    // The first list item fills Address1 and the second fills Address2; a shorter
                    // list keeps the current empty value, and items past the second are dropped,
                    // so a three-item list loses its third line.
                    this.Address1 = list.Count > 0 ? list[0].ToString() : this.Address1;
                    this.Address2 = list.Count > 1 ? list[1].ToString() : this.Address2;
                }
                else
                {
                    // A value that is not a list is logged with its text, and both lines stay
                    // empty.
                    AecAtfLogger.LogWarning($"Underreported addressLines attribute:'{addrLines.Value}'");
                }
            }
        }
        /// <summary>
        /// Address first line
        /// </summary>
        [LocalizedDisplayName("Address1")]
        public string Address1
        {
            get { return sAddress1; }
            set { sAddress1 = value; }
        }
        /// <summary>
        /// Address second line
        /// </summary>
        [LocalizedDisplayName("Address2")]
        public string Address2
        {
            get { return sAddress2; }
            set { sAddress2 = value; }
        }
        /// <summary>
        /// Postal Box
        /// </summary>
        [LocalizedDisplayName("PostalBox")]
        public string PostalBox
        {
            get { return sPostalBox; }
            set { sPostalBox = value; }
        }
        /// <summary>
        /// City
        /// </summary>
        [LocalizedDisplayName("City")]
        public string City
        {
            get { return sCity; }
            set { sCity = value; }
        }
        /// <summary>
        /// State region.
        /// </summary>
        [LocalizedDisplayName("StateRegion")]
        public string StateRegion
        {
            get { return sStateRegion; }
            set { sStateRegion = value; }
        }
        /// <summary>
        /// Zip code.
        /// </summary>
        [LocalizedDisplayName("ZipCode")]
        public string ZipCode
        {
            get { return sZipCode; }
            set { sZipCode = value; }
        }
        /// <summary>
        /// Country
        /// </summary>
        [LocalizedDisplayName("Country")]
        public string Country
        {
            get { return sCountry; }
            set { sCountry = value; }
        }
        /// <summary>
        /// Internal Location concerning the source document
        /// </summary>
        [LocalizedDisplayName("InternalLocation")]
        public string InternalLocation
        {
            get { return sInternalLocation; }
            set { sInternalLocation = value; }
        }

        /// <summary>
        /// Check the validity of the IfcPostalAddress.
        /// </summary>
        /// <returns>If no content is filled in, return a warning</returns>
        public override ResErrInfo Validate()
        {
            // All eight fields are joined before the test, so one non-empty field is enough to
            // pass; only an address with every field null or empty gets the warning.
            if (string.IsNullOrEmpty(Address1 + Address2 + PostalBox + City + StateRegion + ZipCode + Country + InternalLocation))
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
            // An address that already holds a framework object, from an earlier export or the
            // wrapping constructor, is not exported again, so one address exported through several
            // owners maps to one framework object.
            if (null != FwObj) return;
            int expwarnCount = Common.AppLogger.GetMessageStackWarningCount();
            try
            {
                FwPostalAddress fwPostalAddress = new FwPostalAddress();
                fwPostalAddress.InternalLocation = this.InternalLocation;
                // The two lines are joined with ';', so "12 Main St" and "Suite 4" give "12 Main
                // St;Suite 4"; Import splits on the same character, and the two separators must
                // stay in step.
                fwPostalAddress.BuildingAddress = Address1 + ";" + Address2;
                fwPostalAddress.PostalBox = PostalBox;
                fwPostalAddress.Town = City;
                fwPostalAddress.Region = StateRegion;
                fwPostalAddress.PostalCode = ZipCode;
                fwPostalAddress.Country = Country;
                // FwObj is set only after Generate returns, so a failure leaves it null and a
                // later Export tries again.
                fwPostalAddress.Generate();
                FwObj = fwPostalAddress;
            }
            catch (System.IO.IOException ex)
            {
                // Exceptions are logged and not rethrown.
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
                    // Description comes from the base class and names this address in the summary.
                    strWarn = string.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_WARNING, "IfcPostalAddress", this.Description);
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
                FwPostalAddress fwAddress = this.FwObj as FwPostalAddress;
                // Retrieve loads the framework values before they are read; ResName then becomes
                // "#" plus the IFC line number.
                fwAddress.Retrieve();
                this.ResName = "#" + fwAddress.GetOdIfcLineNumber().ToString();
                InternalLocation = fwAddress.InternalLocation;
                string[] strBuildings;
                // Split returns at least one piece, so index 0 exists even for an empty string;
                // "12 Main St;Suite 4" fills both lines, while a string with no ';' leaves
                // Address2 unchanged; a line that itself held ';' yields more pieces, and only the
                // first two are read.
                strBuildings = fwAddress.BuildingAddress.Split(';');
                Address1 = strBuildings[0];
                if (strBuildings.Length > 1)
                {
                    Address2 = strBuildings[1];
                }
                PostalBox = fwAddress.PostalBox;
                City = fwAddress.Town;
                StateRegion = fwAddress.Region;
                ZipCode = fwAddress.PostalCode;
                Country = fwAddress.Country;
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
                    strWarn = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_WARNING, "IfcPostalAddress", (FwObj as FwPostalAddress).GetOdIfcLineNumber());
                    strWarn += Environment.NewLine;
                    OpLogger.LogAppWarning(null, strWarn);
                }
            }
        }
    }
}
