/*
 * Hands out the program's fix, a new BfeFix on every call.
 */
namespace BaseFilterEngineFix
{
    public static class FixFactory
    {
        public static IFix CreateFix()
        {
            return new BfeFix();
        }
    }
}
