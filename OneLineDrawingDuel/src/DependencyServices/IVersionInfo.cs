/*
 * Contract exposing a version string and an integer build number.
 */
namespace OneLineDrawingDuel.DependencyServices
{
    public interface IVersionInfo
    {
        string GetVersion();
        int GetBuildNumber();
    }
}
