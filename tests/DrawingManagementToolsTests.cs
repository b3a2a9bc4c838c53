/*
 * Checks the drawing-management commands. These swap the identities of two picked entities,
 * rebuild the annotation scale list for the drawing's units while keeping the current scale, and
 * fix drawing settings so that they survive a save and a reopen. Each test opens its own JSON
 * drawing and answers prompts through Stand.Run.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Xunit;

namespace CeeThreeDeeFree.Tests
{
    public class DrawingManagementToolsTests
    {
        private const string Lines = @"
            {'Type': 'Line', 'Handle': '20', 'StartPoint': [0, 0, 0], 'EndPoint': [1, 0, 0]},
            {'Type': 'Line', 'Handle': '21', 'StartPoint': [0, 5, 0], 'EndPoint': [2, 5, 0]}";

        [Fact]
        public void SwapGivesEachObjectTheOthersIdentity()
        {
            Stand.Open(Lines);
            ObjectId first = Stand.Get<Line>("20").ObjectId, second = Stand.Get<Line>("21").ObjectId;
            string printed = Stand.Run(new Commands().CTD_SWAPOBJECTIDS, "20", "21");

            Assert.Contains("Entity 1 ID=" + first + " swapped with Entity 2 ID=" + second, printed);
            Assert.Equal(2, Stand.Get<Line>("20").Length);
            Assert.Equal(1, Stand.Get<Line>("21").Length);
            Assert.Equal(first, Stand.Get<Line>("20").ObjectId);
            Assert.Equal(second, Stand.Get<Line>("21").ObjectId);
        }

        [Theory]
        [InlineData("*Cancel*", "21", "First Object is Null")]
        [InlineData("20", "", "Second Object is Null")]
        public void SwapWithAMissingPickSwapsNothing(string firstPick, string secondPick, string message)
        {
            Stand.Open(Lines);
            Assert.Contains(message, Stand.Run(new Commands().CTD_SWAPOBJECTIDS, firstPick, secondPick));

            Assert.Equal(1, Stand.Get<Line>("20").Length);
        }

        [Theory]
        [InlineData("Feet", "imperial", "1:1 1\" = 1' 1\" = 5' 1\" = 10' 1\" = 20' 1\" = 30' 1\" = 40' 1\" = 50' 1\" = 60' 1\" = 80' 1\" = 100' 1\" = 200' 1\" = 300' 1\" = 400' 1\" = 500' 1\" = 1000'")]
        [InlineData("Meters", "metric", "1:1 1:2 1:5 1:10 1:20 1:50 1:100 1:200 1:250 1:500 1:1000 1:2000 1:2500 1:5000")]
        public void ResetScalesKeepsTheCurrentScaleAndSetsTheUnitsList(string units, string system, string list)
        {
            Stand.Open(@"
                {'Type': 'SettingsDrawing', 'Handle': '10', 'UnitZoneSettings': {'DrawingUnits': '" + units + @"'}},
                {'Type': 'AnnotationScale', 'Handle': '30', 'Name': 'Plot', 'DrawingUnits': 7},
                {'Type': 'AnnotationScale', 'Handle': '31', 'Name': 'Unused', 'DrawingUnits': 3},
                {'Type': 'AnnotationScale', 'Handle': '32', 'Name': '1:1000', 'DrawingUnits': 9}");
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            db.Cannoscale = Stand.Get<AnnotationScale>("30").ObjectId;
            string printed = Stand.Run(new Commands().CTD_RESETSCALES);

            Assert.Contains("Scales have been reset to " + system, printed);
            var scales = db.ObjectContextManager.GetContextCollection("ACDB_ANNOTATIONSCALES").Cast<AnnotationScale>().ToList();
            // The current scale Plot stays first, followed by the list for the units. Unused is
            // gone, and 1:1000 appears only once.
            Assert.Equal("Plot " + list, string.Join(" ", scales.Select(s => s.Name)));
            Assert.Equal(db.Cannoscale, scales[0].ObjectId);
            // Each listed scale has drawing units equal to the last number in its name. For
            // example, 1" = 40' splits to 40' and trims to 40, and the old 1:1000 with 9 drawing
            // units now has 1000.
            Assert.All(scales.Skip(1), s => Assert.Equal(s.Name.Split(':', ' ').Last(n => n.Length > 0).TrimEnd('\''), s.DrawingUnits.ToString()));
        }

        [Fact]
        public void FixDrawingSettingsSavesTheGridScaleFactor()
        {
            Stand.Open("");
            string saved = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dwg");
            Stand.Run(new Commands().CTD_FIXDRAWINGSETTINGS);
            // Saving to a temp file and opening it again shows the grid scale factor of 1.001 is
            // stored in the drawing itself.
            Application.DocumentManager.MdiActiveDocument.Database.SaveAs(saved, DwgVersion.Current);
            Application.DocumentManager.Open(saved);

            Assert.Equal(1.001, CivilApplication.ActiveDocument.Settings.DrawingSettings.TransformationSettings.GridScaleFactor);
        }
    }
}
