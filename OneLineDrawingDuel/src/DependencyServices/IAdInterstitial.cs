/*
 * Contract with a single Show call that returns a boolean result.
 */
namespace OneLineDrawingDuel.DependencyServices
{
    public interface IAdInterstitial
    {
        bool Show();
    }
}
