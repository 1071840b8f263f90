using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;

namespace BaseFilterEngineFix
{
    /// <summary>
    /// Rights added to the BFE key, by well-known SID type or SID string.
    /// </summary>
    static class BfeSecurityPermissions
    {
        public static readonly Dictionary<object, RegistryRights> Permissions = new Dictionary<object, RegistryRights>
        {
            // NT SERVICE\BFE, the service's own SID, derived from the service's name.
            { "S-1-5-80-1383147646-27650227-2710666058-1662982300-1023958487", RegistryRights.FullControl },
            // LocalService, the account the service runs as.
            { WellKnownSidType.LocalServiceSid, RegistryRights.ReadKey }
        };
    }
}
