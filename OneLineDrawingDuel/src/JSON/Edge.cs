/*
 * One edge as two indexes into a drawing's points list; -1 means unset.
 */
namespace OneLineDrawingDuel.JSON
{
    public class Edge
    {
        public int a { get; set; } = -1;

        public int b { get; set; } = -1;
    }
}
