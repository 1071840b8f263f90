/*
 * A repair that runs once and then reports a name and message.
 */
namespace BaseFilterEngineFix
{
    public interface IFix
    {
        string ShortName { get; }
        string ErrorMessage { get; }
        bool ApplyFix();
    }
}
