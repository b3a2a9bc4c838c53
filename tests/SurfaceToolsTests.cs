using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using CeeThreeDeeFree.Model;
using CeeThreeDeeFree.SurfaceStats;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace CeeThreeDeeFree.Tests
{
    public class SurfaceToolsTests
    {
        private const string Surfaces = @"
            {'Type': 'SurfaceStyle', 'Handle': '30', 'Name': 'Contours'},
            {'Type': 'SurfaceStyle', 'Handle': '31', 'Name': 'Slopes'},
            {'Type': 'TinSurface', 'Handle': '40', 'Name': 'EG', 'StyleId': '31', 'Analysis': {
                'Slope': [{'MinimumSlope': 0, 'MaximumSlope': 5, 'Scheme': 3}, {'MinimumSlope': 5, 'MaximumSlope': 25, 'Scheme': 1}],
                'Elevation': [{'MinimumElevation': 0, 'MaximumElevation': 5, 'Scheme': 5}]}},
            {'Type': 'TinSurface', 'Handle': '41', 'Name': 'FG', 'StyleId': '30'},
            {'Type': 'TinVolumeSurface', 'Handle': '50', 'Name': 'EG-FG', 'StyleId': '30'},
            {'Type': 'Line', 'Handle': '60', 'StartPoint': [0, 0, 0], 'EndPoint': [5, 5, 0]}";

        // A bowl around (30,30) whose rim (10) falls away outside, a hill (15) at (80,30) and a
        // high corner (12) at (90,0): its rows of elevations from y = 0 up, 10 units apart.
        private const string Bowl = "6 6 6 6 6 6 6 6 6 12/6 10 10 10 10 10 6 6 6 6/6 10 5 5 5 10 6 6 6 6/6 10 5 0 5 10 6 6 15 6/"
            + "6 10 5 5 5 10 6 6 6 6/6 10 10 10 10 10 6 6 6 6/6 6 6 6 6 6 6 6 6 6";

        /// <summary>
        /// A TIN surface on a grid of 10-unit squares, each split into two triangles.
        /// </summary>
        private static string Grid(string rows)
        {
            // Every row must hold the same number of elevations as the first.
            string[][] z = rows.Split('/').Select(r => r.Split(' ')).ToArray();
            int nx = z[0].Length;
            // Point j·nx + i sits at (10i, 10j).
            var points = z.SelectMany((row, j) => row.Select((e, i) => "[" + i * 10 + "," + j * 10 + "," + e + "]"));
            // The last point of each row has no right neighbour and so starts no cell. Bowl's 7
            // rows of 10 give 60 indices and 54 cells.
            var cells = Enumerable.Range(0, (z.Length - 1) * nx).Where(a => a % nx < nx - 1);
            // Each cell is split along its diagonal from a to a+nx+1, with both triangles
            // counter-clockwise.
            var triangles = cells.SelectMany(a => new[] { $"[{a},{a + 1},{a + nx + 1}]", $"[{a},{a + nx + 1},{a + nx}]" });
            return "{'Type': 'TinSurface', 'Handle': '42', 'Name': 'Bowl', 'Points': [" + string.Join(",", points)
                + "], 'Triangles': [" + string.Join(",", triangles) + "]}";
        }

        private static Polyline[] Polylines()
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            var space = (BlockTableRecord)db.CurrentSpaceId.GetObject(OpenMode.ForRead);
            return space.Select(id => id.GetObject(OpenMode.ForRead)).OfType<Polyline>().ToArray();
        }

        [Theory]
        [InlineData("CTD_SURFTOGGLE_TRIS", SurfaceDisplayStyleType.Triangles)]
        [InlineData("CTD_SURFTOGGLE_CONTSMAJ", SurfaceDisplayStyleType.MajorContour)]
        [InlineData("CTD_SURFTOGGLE_CONTSMIN", SurfaceDisplayStyleType.MinorContour)]
        [InlineData("CTD_SURFTOGGLE_BORDER", SurfaceDisplayStyleType.Boundary)]
        [InlineData("CTD_SURFTOGGLE_SLOPES", SurfaceDisplayStyleType.Slopes)]
        [InlineData("CTD_SURFTOGGLE_ELEVATIONS", SurfaceDisplayStyleType.Elevations)]
        [InlineData("CTD_SURFTOGGLE_CONTSUSER", SurfaceDisplayStyleType.UserContours)]
        [InlineData("CTD_SURFTOGGLE_POINTS", SurfaceDisplayStyleType.Points)]
        [InlineData("CTD_SURFTOGGLE_SLOPEARROWS", SurfaceDisplayStyleType.SlopeArrows)]
        public void ToggleFlipsTheComponentOnceOnEachSelectedStyle(string command, SurfaceDisplayStyleType component)
        {
            Stand.Open(Surfaces);
            var shared = Stand.Get<SurfaceStyle>("30");
            // Shown first, so one flip hides it.
            shared.GetDisplayStylePlan(component).Visible = true;
            shared.GetDisplayStyleModel(component).Visible = true;

            // FG and EG-FG share the shown style; EG's style has the component hidden.
            Stand.Run((Action)Delegate.CreateDelegate(typeof(Action), new Commands(), command), "41 50 40 60");

            // Hidden after a single flip; one flip per picked surface would have shown it again.
            Assert.False(shared.GetDisplayStylePlan(component).Visible);
            Assert.False(shared.GetDisplayStyleModel(component).Visible);
            // EG's style started hidden, so its one flip shows it.
            Assert.True(Stand.Get<SurfaceStyle>("31").GetDisplayStylePlan(component).Visible);
            Assert.True(Stand.Get<SurfaceStyle>("31").GetDisplayStyleModel(component).Visible);
        }

        [Fact]
        public void MatchAnalysisGivesTheSourcesAnalysesAndStyleToEveryPickedTarget()
        {
            Stand.Open(Surfaces);
            // 40 is the source, 41 and 50 are the targets, and the empty answer ends the picks.
            Stand.Run(new Commands().CTD_SURFMATCHANALYSIS, "40", "41", "50", "");

            foreach (string target in new[] { "41", "50" })
            {
                var surface = Stand.Get<Surface>(target);
                Assert.Equal(new[] { 0.0, 5.0 }, surface.Analysis.GetSlopeData().Select(b => b.MinimumSlope));
                // Each band keeps its colour and its place in the order.
                Assert.Equal(new[] { 3, 1 }, surface.Analysis.GetSlopeData().Select(b => (int)b.Scheme.ColorIndex));
                Assert.Equal(5.0, surface.Analysis.GetElevationData().Single().MaximumElevation);
                Assert.Equal(Stand.Get<DBObject>("31").ObjectId, surface.StyleId);
            }
        }

        [Fact]
        public void MatchAnalysisFromASourceWithoutAnalysesAsksForNoTarget()
        {
            Stand.Open(Surfaces);
            // FG has no analyses, so the "50" answer is never read.
            string printed = Stand.Run(new Commands().CTD_SURFMATCHANALYSIS, "41", "50");

            Assert.Contains("Surface Selected has no analyses set", printed);
            Assert.DoesNotContain("transfer", printed);
        }

        [Fact]
        public void DetectBasinKeepsTheInnermostClosedContourAroundThePoint()
        {
            Stand.Open(Grid(Bowl));
            string printed = Stand.Run(new Commands().CTD_DETECTBASIN, "30,30", "", "42");

            // The rays find the rim at 10 on the axes and at 8.66 on the others.
            Polyline basin = Polylines().Single();
            Assert.True(basin.Closed);
            // (10·5 + 8·8.660254)/13 ≈ 9.175.
            Assert.Equal((10 * 5 + 8 * 8.660254037844386) / 13, basin.Elevation, 9);
            // Between the bowl's floor (5, 10 units out) and its rim (10, 20 out), not on the rim's outer slope.
            Assert.All(Enumerable.Range(0, basin.NumberOfVertices).Select(basin.GetPoint2dAt),
                p => Assert.InRange(Math.Max(Math.Abs(p.X - 30), Math.Abs(p.Y - 30)), 10, 20));
            // The printed figures use the default double formatting of the polyline's own values.
            Assert.Contains("Basin found: rim elevation = " + basin.Elevation + ", area = " + basin.Area, printed);
        }

        // The rim breached to the west edge, the ground rising to the west edge and past it, and a
        // search too short to reach the rim.
        [Theory]
        [InlineData("/4 5 5 0", "")]
        [InlineData("/7 6 5 0", "")]
        [InlineData("/6 10 5 0", "5")]
        public void DetectBasinWithoutAClosedRimAroundThePointLeavesNoContour(string row, string distance)
        {
            // The replacement changes only the first four values of row y = 30, which runs through
            // the picked point.
            Stand.Open(Grid(Bowl.Replace("/6 10 5 0", row)));
            // A distance of 5 falls short of the rim, which is 20 out.
            string printed = Stand.Run(new Commands().CTD_DETECTBASIN, "30,30", distance, "42");

            Assert.Contains("No basin found around the picked point", printed);
            Assert.Empty(Polylines());
        }

        [Fact]
        public void DetectBasinCancelledAtTheSurfaceStops()
        {
            Stand.Open(Grid(Bowl));
            Stand.Run(new Commands().CTD_DETECTBASIN, "30,30", "", "*Cancel*");

            Assert.Empty(Polylines());
        }

        [Fact]
        public void BatchExportWritesEachSurfacesSlopeBandsToAFileInTheFolder()
        {
            Stand.Open(Surfaces);
            // A new empty folder, so only this export's files are in it.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string printed = Stand.Run(new Commands().CTD_BATCHEXPORTSURFACES, folder);

            Assert.Contains("3 surfaces exported to " + folder, printed);
            // Ordinal order puts "EG-FG.xml" before "EG.xml" because '-' sorts before '.'.
            Assert.Equal(new[] { "EG-FG.xml", "EG.xml", "FG.xml" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
            var bands = XDocument.Load(Path.Combine(folder, "EG.xml")).Root.Elements("SlopeAnalysisBand").ToList();
            Assert.Equal(new[] { "5", "25" }, bands.Select(b => (string)b.Attribute("MaximumSlope")));
            // Colour indexes 3 and 1 are written as their names.
            Assert.Equal(new[] { "green", "red" }, bands.Select(b => (string)b.Attribute("Color")));
            // FG has no bands, so its root is empty.
            Assert.Empty(XDocument.Load(Path.Combine(folder, "FG.xml")).Root.Elements());
        }

        [Fact]
        public void BatchExportToAMissingFolderWritesNothing()
        {
            Stand.Open(Surfaces);
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string printed = Stand.Run(new Commands().CTD_BATCHEXPORTSURFACES, folder);

            Assert.Contains("Folder not found: " + folder, printed);
            // A missing folder is reported and is not created.
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void SurfaceStatsPaletteShowsEachSurfacesFiguresInItsColumns()
        {
            Stand.Open(@"
                {'Type': 'TinSurface', 'Handle': '40', 'Name': 'EG', 'Points': [[0, 0, 1], [10, 0, 2], [0, 10, 3], [10, 10, 4]], 'Triangles': [[0, 1, 3], [0, 3, 2]]},
                {'Type': 'TinVolumeSurface', 'Handle': '50', 'Name': 'EG-FG', 'VolumeProperties': {'UnadjustedCutVolume': 120.5, 'UnadjustedFillVolume': 300.25, 'UnadjustedNetVolume': 179.75}},
                {'Type': 'TinVolumeSurface', 'Handle': '51', 'Name': 'FG-EG', 'IsOutOfDate': true}");
            var list = new SurfaceStatsViewModel().SurfaceList;

            // Each row as the palette's columns bind it: a path of members, empty past a null.
            XNamespace wpf = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
            // The paths are read from the palette's XAML in the working directory, so the expected
            // rows follow its columns.
            string[] paths = XDocument.Load("SurfaceStatsUserControl.xaml").Descendants(wpf + "DataGridTextColumn")
                .Select(c => c.Attribute("Binding").Value.Replace("{Binding ", "").TrimEnd('}')).ToArray();
            // After a null member the walk stays null, which string.Join prints as empty.
            Func<SurfaceResult, string> row = r => string.Join("|", paths.Select(p => p.Split('.').Aggregate((object)r, (o, m) => o?.GetType().GetProperty(m).GetValue(o))));
            // EG is the plane z = 1 + 0.1x + 0.2y over 100 square units, so its surface area is
            // 100·√1.05 ≈ 102.4695. The out-of-date surface gets a marked name and no figures.
            Assert.Equal(new[]
            {
                "EG|TinSurface|4|1|2.5|4|2|100|102.469507659596|||",
                "EG-FG|TinVolumeSurface|0|0|0|0|0|||120.5|300.25|179.75",
                "FG-EG(NEEDS REBUILD)|TinVolumeSurface||||||||||"
            }, list.Select(row));
        }
    }
}
