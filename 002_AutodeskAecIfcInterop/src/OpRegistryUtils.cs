using System;
using System.Runtime.Versioning;
using Microsoft.Win32;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.Ifc.Interop
{
    class OpRegistryUtils
    {
        /// <summary>
        /// Gets the Windows Registry key "Product Root Key + sRegKeyName" of the current system.
        /// </summary>
        /// <param name="sRegKeyName"></param>
        /// <returns>The value of the registry key "Product Root Key + sRegKeyName" if it exists;
        /// otherwise, empty string [string.Empty]</returns>
        public static string ReadPropertyFromProductRootKey(string sRegKeyName)
        {
            return ReadPropertyFromProductRootKey(null, sRegKeyName);
        }

        /// <summary>
        /// Gets the Windows Registry key "Product Root Key + sSubKeyName" of the current system.
        /// </summary>
        /// <param name="sSubKeyName"></param>
        /// <param name="sRegKeyName"></param>
        /// <returns>The value of the registry key "Product Root Key + sRegKeyName" if it exists;
        /// otherwise, empty string [string.Empty]</returns>
        public static string ReadPropertyFromProductRootKey(string sSubKeyName, String sRegKeyName)
        {
            if (string.IsNullOrEmpty(sRegKeyName))
                return string.Empty;

            // Get the current machine product root key.
            String productRootKey = HostApplicationServices.Current.MachineRegistryProductRootKey;
            if (string.IsNullOrEmpty(productRootKey))
                return string.Empty;

            // Open the root key in local machine
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(productRootKey);

            if (regKey != null)
            {
                if (!string.IsNullOrEmpty(sSubKeyName))
                    regKey = regKey.OpenSubKey(sSubKeyName);

                if (regKey != null)
                    return OpUtils.ObjectAsString(regKey.GetValue(sRegKeyName));
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the AutoCAD current profile.
        /// Warning: You will need to close the profile when finished; thus using a using statement.  
        /// </summary>
        /// <returns></returns>
        public static IConfigurationSection GetAcadCurrentProfile()
        {
            return Autodesk.AutoCAD.ApplicationServices.Core.Application.UserConfigurationManager.OpenCurrentProfile();
        }       

        /// <summary>
        /// Gets the AutoCAD current profile general section.
        /// </summary>
        /// <returns></returns>
        public static IConfigurationSection GetAcadCurrentProfileGeneral()
        {
            using (IConfigurationSection sProfile = GetAcadCurrentProfile())
            {
                return (sProfile.OpenSubsection("General"));
            }
        }

        /// <summary>
        /// Gets the AutoCAD current profile preferences section.
        /// </summary>
        /// <returns></returns>
        public static IConfigurationSection GetAcadCurrentProfilePreferences()
        {
            using (IConfigurationSection sProfile = GetAcadCurrentProfile())
            {
                return (sProfile.OpenSubsection("Preferences"));
            }
        }
    }
}
