/*
 * Grid coordinates of one drawing point; -1 means unset.
 */
namespace OneLineDrawingDuel.JSON
{
    public class Point
    {
        public int x { get; set; } = -1;

        public int y { get; set; } = -1;
    }
}
