namespace BaseFilterEngineFix
{
    /// <summary>
    /// A fix is valid only when it is the one this program makes.
    /// </summary>
    public static class FixValidator
    {
        public static bool IsFixValid(string shortName)
        {
            return FixFactory.CreateFix().ShortName == shortName;
        }
    }
}
