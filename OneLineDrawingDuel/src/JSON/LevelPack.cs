/*
 * A group of level drawings deserialized together, with a numeric Index.
 */
using System.Collections.Generic;

namespace OneLineDrawingDuel.JSON
{
    public class LevelPack
    {
        public int Index { get; set; }

        public List<Drawing> levels { get; set; } = new List<Drawing>(4);
    }
}
