/*
 * Checks the polyline-to-alignment command end to end. Each test loads a one-polyline drawing from
 * JSON with Stand.Open and runs the command with Stand.Run, answering its prompt with the
 * polyline's handle 20. It then inspects the alignments of the active civil document. The vertices
 * are chosen so that the expected lines, lengths and station positions can be worked out by hand.
 */
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Xunit;

namespace CeeThreeDeeFree.Tests
{
    public class AlignmentToolsTests
    {
        /// <summary>
        /// Single throws unless the command left exactly one alignment, so every caller also checks
        /// that no extra alignment was made.
        /// </summary>
        private static Alignment OnlyAlignment()
        {
            return (Alignment)CivilApplication.ActiveDocument.GetAlignmentIds().Cast<ObjectId>().Single().GetObject(OpenMode.ForRead);
        }

        [Theory]
        [InlineData("{'Type': 'Polyline3d', 'Handle': '20', 'Vertices': [[0,0,5],[10,0,5],[20,0,6],[30,10,6],[40,20,7],[50,30,7]]}")]
        [InlineData("{'Type': 'Polyline', 'Handle': '20', 'Vertices': [[0,0],[10,0],[20,0],[30,10],[40,20],[50,30]]}")]
        [InlineData("{'Type': 'Polyline2d', 'Handle': '20', 'Vertices': [[0,0],[10,0],[20,0],[30,10],[40,20],[50,30]]}")]
        public void PolylineTangentsBecomeTheAlignmentsFixedLines(string polyline)
        {
            Stand.Open(polyline);
            Stand.Run(new Commands().CTD_CONVERTPOLYLINETOALIGNMENT, "20");

            Alignment alignment = OnlyAlignment();
            Assert.Equal("New Alignment", alignment.Name);
            Assert.Equal(2, alignment.Entities.Count);
            Assert.Equal(20 + 30 * System.Math.Sqrt(2), alignment.Length, 6);
            double x = 0, y = 0;
            alignment.PointLocation(20, 0, ref x, ref y);
            Assert.Equal(20, x, 6);
            Assert.Equal(0, y, 6);
        }

        [Fact]
        public void StraightPolylineIsOneFixedLine()
        {
            Stand.Open("{'Type': 'Polyline3d', 'Handle': '20', 'Vertices': [[0,0,0],[10,0,0],[20,0,1],[30,0,2]]}");
            Stand.Run(new Commands().CTD_CONVERTPOLYLINETOALIGNMENT, "20");

            Assert.Equal(1, OnlyAlignment().Entities.Count);
            // The last two legs each climb 1, so the 3D length is about 30.1; 30 shows that the
            // alignment takes the plan length.
            Assert.Equal(30, OnlyAlignment().Length, 6);
        }

        [Fact]
        public void ThreeVerticesAreTooFewAndLeaveNoAlignment()
        {
            Stand.Open("{'Type': 'Polyline3d', 'Handle': '20', 'Vertices': [[0,0,0],[10,0,0],[20,5,0]]}");
            string printed = Stand.Run(new Commands().CTD_CONVERTPOLYLINETOALIGNMENT, "20");

            Assert.Contains("Polyline must have more than 3 vertices", printed);
            Assert.Empty(CivilApplication.ActiveDocument.GetAlignmentIds());
        }
    }
}
