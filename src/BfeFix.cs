/*
 * Rebuilds the BFE service key under the local machine's Services key. Any existing key is first
 * backed up through RegistryBackup and deleted. The key is then recreated from the
 * BfeRegistryEntries table, and access rules from BfeSecurityPermissions are applied to it. If
 * recreation throws, the partial key is removed and any backup is restored. ErrorMessage carries
 * the outcome text back to the caller.
 */
using Microsoft.Win32;
using System;

namespace BaseFilterEngineFix
{
    public class BfeFix : IFix
    {
        public string ShortName { get { return "bfe"; } }
        public string ErrorMessage { get; private set; }

        public bool ApplyFix()
        {
            // Opened writable because the BFE subtree is deleted and recreated through this
            // handle.
            using var servicesKey = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Services", true);
            var savedKeyFileName = string.Empty;

            var keyExists = BfeKeyExists(servicesKey);
            if (keyExists)
            {
                try
                {
                    savedKeyFileName = RegistryBackup.BackupBfeKey();
                    // On success ErrorMessage holds the backup file name, so the caller still has
                    // it even if the later steps succeed.
                    ErrorMessage = string.IsNullOrEmpty(savedKeyFileName) ? ResourceManager.GetResourceStringById("BfeKeyAlreadyExistsMessage", true) : savedKeyFileName;
                    if (string.IsNullOrEmpty(savedKeyFileName))
                    {
                        // Don't create the key as this computer is in an unknown state
                        return false;
                    }

                    // Removing the whole tree matters because CreateSubKey reopens existing keys,
                    // so stale values or subkeys would otherwise survive next to the rebuilt ones.
                    servicesKey.DeleteSubKeyTree("BFE");
                }
                catch (InvalidOperationException invalidOperationException)
                {
                    ErrorMessage = invalidOperationException.Message;
                    // Only InvalidOperationException is caught here; any other exception from the
                    // backup or delete leaves this method.
                    return false;
                }
            }

            try
            {
                // Any exception during creation is handled below; a normal return is always true.
                return CreateBfeKey(servicesKey);
            }
            catch (Exception exception)
            {
                // If key creation fails, attempt to clean up
                if (BfeKeyExists(servicesKey))
                {
                    servicesKey.DeleteSubKeyTree("BFE");
                }

                // A restore is attempted only when a key existed, because only then was a backup
                // file taken.
                if (keyExists)
                {
                    ErrorMessage = RegistryBackup.RestoreBfeKey(savedKeyFileName) ? ResourceManager.GetResourceStringById("BfeKeyFailedBackupSuccessful", true) : string.Format(ResourceManager.GetResourceStringById("BfeKeyFailedBackupFailed", true), savedKeyFileName);
                }
                else
                {
                    ErrorMessage = string.Format(ResourceManager.GetResourceStringById("BfeKeyFailedNoBackup", true), exception.Message);
                }

                return false;
            }
        }

        private static bool BfeKeyExists(RegistryKey servicesKey)
        {
            // Opened read-only just to test for presence; the handle is disposed straight away.
            using var bfeKey = servicesKey.OpenSubKey("BFE");
            return bfeKey != null;
        }

        private bool CreateBfeKey(RegistryKey servicesKey)
        {
            var bfeRegistryEntries = new BfeRegistryEntries();
            foreach (var registryEntry in bfeRegistryEntries.BFERegistryEntries)
            {
                // Each entry key is a path relative to Services, and its values are written with
                // their declared registry kinds.
                using var registryKey = servicesKey.CreateSubKey(registryEntry.Key);
                foreach (var registryValue in registryEntry.Value)
                {
                    registryKey.SetValue(registryValue.Name, registryValue.Value, registryValue.RegType);
                }
            }

            SetKeySecurity(servicesKey);
            return true;
        }

        private void SetKeySecurity(RegistryKey servicesKey)
        {
            // The rules start from the Services key's current security, so BFE ends up with those
            // rules plus the listed ones.
            var accessControl = servicesKey.GetAccessControl();
            foreach (var item in BfeSecurityPermissions.Permissions)
            {
                System.Security.Principal.SecurityIdentifier securityIdentifier;
                // Permission keys are either a WellKnownSidType or a SID string; any other key
                // type fails the string cast.
                if (item.Key.GetType() == typeof(System.Security.Principal.WellKnownSidType))
                {
                    securityIdentifier = new System.Security.Principal.SecurityIdentifier((System.Security.Principal.WellKnownSidType)item.Key, null);
                }
                else
                {
                    securityIdentifier = new System.Security.Principal.SecurityIdentifier((string)item.Key);
                }

                // ContainerInherit makes each grant flow down to BFE's subkeys.
                System.Security.AccessControl.RegistryAccessRule accessRule = new System.Security.AccessControl.RegistryAccessRule(securityIdentifier, item.Value, System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit, System.Security.AccessControl.PropagationFlags.None, System.Security.AccessControl.AccessControlType.Allow);
                accessControl.AddAccessRule(accessRule);
            }

            using var bfeKey = servicesKey.OpenSubKey("BFE", true);
            bfeKey.SetAccessControl(accessControl);
        }
    }

    /// <summary>
    /// Holds one registry value: its name, its kind, and the data passed to SetValue.
    /// </summary>
    class RegEntry
    {
        public RegEntry(string name, RegistryValueKind type, object value)
        {
            Name = name;
            RegType = type;
            Value = value;
        }

        public string Name { get; set; }
        public RegistryValueKind RegType { get; set; }
        public object Value { get; set; }
    }
}
