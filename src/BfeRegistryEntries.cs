/*
 * Lists the values the BFE service key and its Parameters subkey should hold, each as a name, a
 * registry value kind and its data, grouped by subkey path relative to Services.
 */
using Microsoft.Win32;
using System.Collections.Generic;

namespace BaseFilterEngineFix
{
    /// <summary>
    /// The Base Filtering Engine service's entries as Windows keeps them, by subkey path under Services.
    /// </summary>
    class BfeRegistryEntries
    {
        public Dictionary<string, List<RegEntry>> BFERegistryEntries
        {
            // Builds a new dictionary and new lists on each read, so a caller can change what it
            // receives without affecting later reads.
            get
            {
                // ImagePath and ServiceDll are ExpandString, so %SystemRoot% stays literal in the
                // stored value and is expanded only when read; DisplayName and Description are
                // plain strings that begin with @.
                return new Dictionary<string, List<RegEntry>>
                {
                    {
                        "BFE", new List<RegEntry>
                        {
                            new RegEntry("Type", RegistryValueKind.DWord, 0x20),
                            new RegEntry("Start", RegistryValueKind.DWord, 2),
                            new RegEntry("ErrorControl", RegistryValueKind.DWord, 1),
                            new RegEntry("ImagePath", RegistryValueKind.ExpandString, @"%SystemRoot%\system32\svchost.exe -k LocalServiceNoNetwork"),
                            new RegEntry("ObjectName", RegistryValueKind.String, @"NT AUTHORITY\LocalService"),
                            new RegEntry("DisplayName", RegistryValueKind.String, @"@%SystemRoot%\system32\bfe.dll,-1001"),
                            new RegEntry("Description", RegistryValueKind.String, @"@%SystemRoot%\system32\bfe.dll,-1002"),
                            new RegEntry("ServiceSidType", RegistryValueKind.DWord, 1),
                            new RegEntry("RequiredPrivileges", RegistryValueKind.MultiString, new[] { "SeAuditPrivilege", "SeChangeNotifyPrivilege", "SeImpersonatePrivilege" })
                        }
                    },
                    {
                        @"BFE\Parameters", new List<RegEntry>
                        {
                            new RegEntry("ServiceDll", RegistryValueKind.ExpandString, @"%SystemRoot%\system32\bfe.dll")
                        }
                    }
                };
            }
        }
    }
}
