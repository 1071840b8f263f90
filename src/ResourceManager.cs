using System.Globalization;

namespace BaseFilterEngineFix
{
    /// <summary>
    /// Reads the program's strings: localized ones in the current UI culture, else the neutral
    /// ones (for telemetry).
    /// </summary>
    public static class ResourceManager
    {
        private static readonly System.Resources.ResourceManager strings =
            new System.Resources.ResourceManager("BaseFilterEngineFix.Strings", typeof(ResourceManager).Assembly);

        public static string GetResourceStringById(string id, bool localized)
        {
            return strings.GetString(id, localized ? CultureInfo.CurrentUICulture : CultureInfo.InvariantCulture);
        }
    }
}
