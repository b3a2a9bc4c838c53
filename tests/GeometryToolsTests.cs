using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace CeeThreeDeeFree.Tests
{
    public class GeometryToolsTests
    {
        /// <summary>
        /// Entries 20 to 24 are each line based and 25 is a face. A bulge of 0.41421356 is
        /// tan(22.5°), which makes a quarter arc of radius 10: from (30,30) to (40,40) about
        /// (30,40), and, bent the other way, from (40,50) to (50,60) about (50,50).
        /// </summary>
        private const string Linework = @"
            {'Type': 'Line', 'Handle': '20', 'StartPoint': [0, 0, 1], 'EndPoint': [10, 0, 2]},
            {'Type': 'Polyline', 'Handle': '21', 'Elevation': 3, 'Vertices': [[20, 0], [30, 0]]},
            {'Type': 'Polyline3d', 'Handle': '22', 'Vertices': [[30, 10, 4], [30, 20, 5]]},
            {'Type': 'FeatureLine', 'Handle': '23', 'Points': [[30, 30, 5], [40, 40, 6]], 'Bulges': [0.41421356237309503]},
            {'Type': 'Alignment', 'Handle': '24', 'Entities': [{'StartPoint': [40, 50], 'EndPoint': [50, 60], 'Bulge': -0.41421356237309503}]},
            {'Type': 'Face', 'Handle': '25', 'Vertices': [[0, 0, 0], [1, 0, 0], [0, 1, 0]]}";

        private static List<Polyline3d> Polylines3d()
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            // Reads every 3D polyline in the current space, so a test sees the joined result and
            // any polyline that was already drawn.
            return ((BlockTableRecord)db.CurrentSpaceId.GetObject(OpenMode.ForRead)).Select(id => id.GetObject(OpenMode.ForRead)).OfType<Polyline3d>().ToList();
        }

        private static List<Point3d> Points(Polyline3d polyline)
        {
            return polyline.Cast<ObjectId>().Select(id => ((PolylineVertex3d)id.GetObject(OpenMode.ForRead)).Position).ToList();
        }

        [Fact]
        public void ConnectorJoinsEveryKindOfLineworkIntoOneClosedPolyline()
        {
            Stand.Open(Linework);
            // The empty answer ends the picks. The closing "Y" is what gives "Polyline closed.";
            // the test below ends with "" instead and gets an open polyline.
            string printed = Stand.Run(new Commands().CTD_LINECONNECTOR, "20", "21", "22", "23", "24", "", "Y");

            Assert.Contains("Polyline closed.", printed);
            Polyline3d joined = Polylines3d().Single();
            Assert.True(joined.Closed);
            List<Point3d> points = Points(joined);
            Assert.Equal(new Point3d(0, 0, 1), points.First());
            // The alignment has no elevation, so the joined polyline ends at Z 0.
            Assert.Equal(new Point3d(50, 60, 0), points.Last());
            // The 2D polyline's vertices take on its elevation of 3.
            Assert.Contains(new Point3d(30, 0, 3), points);
            // Each arc is followed in steps of 1 along its length, on its radius of 10.
            List<Point3d> featureArc = points.Where(p => p.Z > 5 && p.Z < 6).ToList();
            // Only the feature arc's inner points lie strictly between Z 5 and 6. Its length is
            // π/2 × 10 ≈ 15.7, which in steps of 1 gives 15 of them.
            Assert.Equal(15, featureArc.Count);
            Assert.All(featureArc, p => Assert.Equal(10, new Point3d(30, 40, p.Z).DistanceTo(p), 9));
            Assert.All(points.Where(p => p.Y > 50 && p.Y < 60), p => Assert.Equal(10, new Point3d(50, 50, 0).DistanceTo(p), 9));
            Assert.Equal(1, featureArc[0].DistanceTo(featureArc[1]), 2);
            // The picked source line is still in the drawing after the join.
            Assert.NotNull(Stand.Get<Line>("20"));
        }

        /// <summary>
        /// Whichever way each line runs, the gap is bridged between X 10 and X 11. When both lines
        /// run toward smaller X, the result runs that way too.
        /// </summary>
        [Theory]
        [InlineData("[0, 0, 0], 'EndPoint': [10, 0, 0]", "[11, 0, 0], 'EndPoint': [20, 0, 0]", "0 10 11 20")]
        [InlineData("[10, 0, 0], 'EndPoint': [0, 0, 0]", "[11, 0, 0], 'EndPoint': [20, 0, 0]", "0 10 11 20")]
        [InlineData("[0, 0, 0], 'EndPoint': [10, 0, 0]", "[20, 0, 0], 'EndPoint': [11, 0, 0]", "0 10 11 20")]
        [InlineData("[10, 0, 0], 'EndPoint': [0, 0, 0]", "[20, 0, 0], 'EndPoint': [11, 0, 0]", "20 11 10 0")]
        public void ConnectorBridgesTheNearestEnds(string first, string second, string xs)
        {
            Stand.Open("{'Type': 'Line', 'Handle': '20', 'StartPoint': " + first + "}, {'Type': 'Line', 'Handle': '21', 'StartPoint': " + second + "}");
            // The empty last answer leaves the polyline open.
            Assert.Contains("Polyline not closed.", Stand.Run(new Commands().CTD_LINECONNECTOR, "20", "21", "", ""));

            Polyline3d joined = Polylines3d().Single();
            Assert.False(joined.Closed);
            Assert.Equal(xs, string.Join(" ", Points(joined).Select(p => p.X)));
        }

        [Fact]
        public void ConnectorCancelledAtTheLastPromptLeavesTheDrawing()
        {
            Stand.Open(Linework);
            // The face is rejected and the pick goes on. The cancel at the last prompt must leave
            // 22 as the only 3D polyline and 21 still in place.
            string printed = Stand.Run(new Commands().CTD_LINECONNECTOR, "25", "22", "24", "", "*Cancel*");

            Assert.Contains("The selected object is not a line based object.", printed);
            Assert.Equal(new Point3d(30, 10, 4), Points(Polylines3d().Single()).First());
            Assert.Equal(new[] { "21" }, ((BlockTableRecord)Application.DocumentManager.MdiActiveDocument.Database.CurrentSpaceId.GetObject(OpenMode.ForRead))
                .Select(id => id.GetObject(OpenMode.ForRead)).OfType<Polyline>().Select(p => p.Handle.ToString()));
        }

        [Fact]
        public void ShrinkwrapOutlinesTheFacesAndTheirHole()
        {
            // The outer square and its hole both rise to Z 1 on their upper sides, so each outline
            // must keep the heights of its vertices.
            Point3d[] outer = { new Point3d(0, 0, 0), new Point3d(3, 0, 0), new Point3d(3, 3, 1), new Point3d(0, 3, 1) };
            Point3d[] inner = { new Point3d(1, 1, 0), new Point3d(2, 1, 0), new Point3d(2, 2, 1), new Point3d(1, 2, 1) };
            Func<Point3d, string> json = p => "[" + p.X + "," + p.Y + "," + p.Z + "]";
            // Two faces between each side of the outer square and the same side of the hole.
            string faces = string.Join(",", Enumerable.Range(0, 4).SelectMany(i => new[]
            {
                "{'Type': 'Face', 'Handle': '" + (30 + 2 * i) + "', 'Vertices': [" + json(outer[i]) + "," + json(outer[(i + 1) % 4]) + "," + json(inner[(i + 1) % 4]) + "]}",
                "{'Type': 'Face', 'Handle': '" + (31 + 2 * i) + "', 'Vertices': [" + json(outer[i]) + "," + json(inner[(i + 1) % 4]) + "," + json(inner[i]) + "]}"
            }));
            Stand.Open(faces + ", {'Type': 'Line', 'Handle': '20', 'StartPoint': [0, 0, 0], 'EndPoint': [9, 9, 0]}");
            Stand.Run(new Commands().CTD_SURFSHRINKFACES, "20 30 31 32 33 34 35 36 37");

            // The outer outline reaches X 3, so it sorts first.
            List<List<Point3d>> outlines = Polylines3d().Select(Points).OrderByDescending(p => p.Max(q => q.X)).ToList();
            Assert.Equal(2, outlines.Count);
            // Four corners, with the first repeated at the end to close it.
            Assert.Equal(5, outlines[0].Count);
            Assert.Equal(outlines[0].First(), outlines[0].Last());
            // The repeated start is skipped and both sides are sorted, so the start corner and
            // direction do not matter.
            Assert.Equal(outer.OrderBy(p => p.X).ThenBy(p => p.Y), outlines[0].Skip(1).OrderBy(p => p.X).ThenBy(p => p.Y));
            Assert.Equal(inner.OrderBy(p => p.X).ThenBy(p => p.Y), outlines[1].Skip(1).OrderBy(p => p.X).ThenBy(p => p.Y));
        }

        [Fact]
        public void ShrinkwrapWithoutASelectionSaysSo()
        {
            Stand.Open("{'Type': 'Face', 'Handle': '30', 'Vertices': [[0, 0, 0], [1, 0, 0], [0, 1, 0]]}");

            Assert.Contains("There are no entities preselected", Stand.Run(new Commands().CTD_SURFSHRINKFACES, "*Cancel*"));
            Assert.Empty(Polylines3d());
        }
    }
}
