/*
 * Plain unit tests of the level-progress store, the drawing model and a resource string, run
 * without the app UI.
 */
using OneLineDrawingDuel.JSON;
using Xunit;

namespace OneLineDrawingDuel.Tests
{
    public class LevelPackProgressTests
    {
        [Fact]
        public void KeepsTheBestTimeOfALevel()
        {
            var progress = new LevelPackProgress();
            progress.Add(0, 1, 5000);
            progress.Add(0, 1, 4200);
            progress.Add(0, 1, 6000);

            // Of the three times added for one level, the lowest, 4200, is kept, and the level
            // still counts once.
            Assert.Equal(4200, progress.Get(0, 1));
            Assert.Equal(1, progress.GetCompletedLevelCount(0));
        }

        [Fact]
        public void CountsTheCompletedLevelsOfEachPack()
        {
            var progress = new LevelPackProgress();
            progress.Add(0, 0, 1000);
            progress.Add(0, 2, 1000);
            progress.Add(1, 0, 1000);

            Assert.Equal(2, progress.GetCompletedLevelCount(0));
            Assert.Equal(1, progress.GetCompletedLevelCount(1));
            // A pack with no added levels counts 0.
            Assert.Equal(0, progress.GetCompletedLevelCount(2));
        }

        [Fact]
        public void AnyTimeIsARecordUntilOneIsKeptThenOnlyAQuickerOne()
        {
            var progress = new LevelPackProgress();
            Assert.True(progress.IsRecord(0, 0, 9000));

            progress.Add(0, 0, 5000);
            Assert.True(progress.IsRecord(0, 0, 4999));
            // A record must be strictly quicker: a time equal to the kept 5000 is not one.
            Assert.False(progress.IsRecord(0, 0, 5000));
            Assert.False(progress.IsRecord(0, 0, 7000));
        }

        [Fact]
        public void ZipAndUnzipGiveBackTheProgress()
        {
            var progress = new LevelPackProgress();
            progress.Add(2, 1, 3456);

            // A Zip then Unzip round trip keeps both the time and the per-pack count.
            var copy = LevelPackProgress.Unzip(progress.Zip());

            Assert.Equal(3456, copy.Get(2, 1));
            Assert.Equal(1, copy.GetCompletedLevelCount(2));
        }
    }

    public class DrawingTests
    {
        /// <summary>
        /// A 5x5 grid with three points and three edges that close a loop 0-1-2-0; edges name their
        /// points by index.
        /// </summary>
        const string Triangle = "{\"matrix\":5,\"points\":[{\"x\":0,\"y\":0},{\"x\":2,\"y\":0},{\"x\":1,\"y\":3}],\"edges\":[{\"a\":0,\"b\":1},{\"a\":1,\"b\":2},{\"a\":2,\"b\":0}]}";

        [Fact]
        public void FromJSONJoinsTheEdgesToThePointsByIndex()
        {
            var drawing = Model.Drawing.FromJSON(Triangle);

            Assert.Equal(5, drawing.MatrixSize);
            Assert.Equal(3, drawing.Points.List.Count);
            // Edge 1 runs from point 1 to point 2 and holds the same point objects, not copies.
            Assert.Same(drawing.Points[1], drawing.Edges.List[1].A);
            Assert.Same(drawing.Points[2], drawing.Edges.List[1].B);
            Assert.Equal(3, drawing.Points[2].YOrig);
        }

        [Fact]
        public void CoordsToPixelPlacesTheGridInTheMiddleEightyPercent()
        {
            var drawing = Model.Drawing.FromJSON(Triangle);

            // With width 500 and height 1000, one cell is 80% of the side over 5 cells: 80 across
            // and 160 down. A point sits at cell times index, plus half a cell, plus the 10%
            // margin, e.g. point 2's y is 3*160 + 80 + 100 = 660. An identical second call returns
            // false.
            Assert.True(drawing.CoordsToPixel(500, 1000));
            Assert.Equal(0 * 80 + 40 + 50, drawing.Points[0].X);
            Assert.Equal(2 * 80 + 40 + 50, drawing.Points[1].X);
            Assert.Equal(3 * 160 + 80 + 100, drawing.Points[2].Y);
            Assert.Equal(32, Point.Radius);
            Assert.False(drawing.CoordsToPixel(500, 1000));
        }

        [Fact]
        public void UndoResetAndWinFollowTheSolvedEdges()
        {
            var drawing = Model.Drawing.FromJSON(Triangle);
            drawing.PointsSolved.Add(drawing.Points[0]);
            // Walking the loop adds each edge and its end point, so the points are 0, 1, 2 and
            // then 0 again: four entries against three edges.
            foreach (var edge in drawing.Edges.List)
            {
                drawing.EdgesSolved.Add(edge);
                drawing.PointsSolved.Add(edge.B);
            }
            Assert.True(drawing.IsWin);

            // Undo drops the last edge and the last point.
            drawing.Undo();
            Assert.False(drawing.IsWin);
            Assert.Equal(2, drawing.EdgesSolved.Count);
            Assert.Equal(3, drawing.PointsSolved.Count);

            drawing.Reset();
            Assert.Empty(drawing.EdgesSolved);
            Assert.Empty(drawing.PointsSolved);
        }
    }
}

namespace OneLineDrawingDuel.Tests
{
    public class AppResourceTests
    {
        [Fact]
        public void StringsComeFromTheEmbeddedResources()
        {
            // The expected text is the app name held in the embedded resources.
            Assert.Equal("One Line Duel", Resources.AppResource.IDS_APPNAME);
        }
    }
}
