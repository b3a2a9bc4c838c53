/*
 * Drives the stage-storage palette's view model through the Basin drawing, from the basin polyline
 * pick through building ranges, generating surfaces and reading the host's legend table, to
 * placing a results table. The calls must follow the palette's order. A polyline pick sets the
 * basin elevation and the surface list. GetBasinMinMaxElevations takes a surface by its index in
 * TinSurfaces. CalculateRanges needs those bounds, and GenerateStageStorage needs the ranges.
 * GetElevationTableData reads the legend table that generation asked the host to make, and the
 * tests check status messages and the document lock count on failures as well as on success.
 */
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using CeeThreeDeeFree.CalcStageStorage;
using Xunit;

namespace CeeThreeDeeFree.Tests
{
    public class CalcStageStorageTests
    {
        // A bowl with its bottom at 4 inside a basin polyline at 9; a deeper bowl; the legend
        // table that the host's own command makes for the volume surface of GenerateStageStorage.
        private const string Basin = @"
            {'Type': 'SurfaceStyle', 'Handle': '30', 'Name': 'Standard'},
            {'Type': 'TinSurface', 'Handle': '40', 'Name': 'Ground', 'Points': [[0,0,10],[20,0,10],[20,20,10],[0,20,10],[10,10,4]], 'Triangles': [[0,1,4],[1,2,4],[2,3,4],[3,0,4]]},
            {'Type': 'TinSurface', 'Handle': '41', 'Name': 'Deep', 'Points': [[0,0,10],[20,0,10],[20,20,10],[0,20,10],[10,10,-41]], 'Triangles': [[0,1,4],[1,2,4],[2,3,4],[3,0,4]]},
            {'Type': 'TinVolumeSurface', 'Handle': '42', 'Name': 'Earlier volume'},
            {'Type': 'Polyline', 'Handle': '20', 'Closed': true, 'Elevation': 9, 'Vertices': [[2,2],[18,2],[18,18],[2,18]]},
            {'Type': 'Line', 'Handle': '21', 'StartPoint': [0, 0, 0], 'EndPoint': [10, 0, 0]},
            {'Type': 'LegendTable', 'Handle': '70', 'Caption': 'Stage Storage', 'Cells': [
                ['No.', 'Min. Depth', 'Max. Depth', 'Area', 'Volume'], ['1', '0.000', '1.500', '120', '90'], ['2', '1.500', '3.000', '50', '40'], ['3', '3.000', '4.000', '10', '5']]}";

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test starts from a
        /// freshly opened Basin drawing and a new view model.
        /// </summary>
        private readonly CalcStageStorageViewModel viewModel;

        public CalcStageStorageTests()
        {
            Stand.Open(Basin);
            viewModel = new CalcStageStorageViewModel();
        }

        private static Surface Surface(string name)
        {
            // Returns null when no surface has the name, which the tests use to show a surface was
            // never made or was removed; two surfaces with the same name would make
            // SingleOrDefault throw.
            return CivilApplication.ActiveDocument.GetSurfaceIds().Cast<ObjectId>().Select(id => (Surface)id.GetObject(OpenMode.ForRead)).SingleOrDefault(s => s.Name == name);
        }

        /// <summary>
        /// The palette's steps from the polyline pick to Generate Stage Storage, with the
        /// polyline elevation overridden to 8 and an interval of 1.5.
        /// </summary>
        private string Generate()
        {
            // The answer "20" is the handle of the closed polyline at elevation 9.
            Stand.Run(() => viewModel.GetBasinPolyline(), "20");
            viewModel.BasinPolylineElevationOverride = 8;
            // Index 1 of TinSurfaces is Ground, so the bounds are Ground's bottom at 4 and the
            // overridden level at 8.
            viewModel.GetBasinMinMaxElevations(1);
            viewModel.StorageInterval = 1.5;
            // Stepping 1.5 down from 8 gives 8, 6.5 and 5, and then the bottom 4 ends the list;
            // these are the three ranges read back later as 6.5-8, 5-6.5 and 4-5.
            viewModel.CalculateRanges(true);
            return Stand.Run(() => viewModel.GenerateStageStorage("Pond", true));
        }

        [Fact]
        public void BasinPickGivesTheElevationsInsideItAndARecommendedInterval()
        {
            string printed = Stand.Run(() => viewModel.GetBasinPolyline(), "21", "20");

            Assert.Contains("The selected object is not a Polyline.", printed);
            Assert.Equal("Basin Polyline Valid. Elevation = 9", viewModel.StatusMessage);
            Assert.Equal(9, viewModel.BasinPolylineElevationOverride);
            // The volume surface Earlier volume is not offered. Deep comes before Ground even
            // though Ground has the lower handle.
            Assert.Equal(new[] { "Deep", "Ground" }, viewModel.TinSurfaces.Select(s => s.Name));

            // Only the bottom vertex lies inside; the polyline is higher, so it is the maximum.
            viewModel.GetBasinMinMaxElevations(1);
            // Ground spans 4 to 9, a difference of 5, and the recommended interval for it is 0.1.
            viewModel.CalculateRecommendedInterval();
            Assert.Equal(new[] { 4.0, 9.0, 0.1 }, new[] { viewModel.BasinMinElevation, viewModel.BasinMaxElevation, viewModel.StorageInterval });
            Assert.Equal("Ground", viewModel.BasinSurface.Name);

            // Index 0 selects Deep, whose bottom vertex at -41 lies inside the polyline. The span
            // grows to 50, and the recommended interval to 0.5.
            viewModel.GetBasinMinMaxElevations(0);
            viewModel.CalculateRecommendedInterval();
            Assert.Equal(new[] { -41.0, 9.0, 0.5 }, new[] { viewModel.BasinMinElevation, viewModel.BasinMaxElevation, viewModel.StorageInterval });
        }

        [Fact]
        public void SurfacePickAndCancelledPicksAreReported()
        {
            // A cancelled pick clears the polyline and marks the selection as invalid.
            Stand.Run(() => viewModel.GetBasinPolyline(), "*Cancel*");
            Assert.Equal("Basin Polyline Selected as invalid", viewModel.StatusMessage);
            Assert.Null(viewModel.BasinPolyline);

            // Handle 41 is Deep, and the status names the picked surface.
            Stand.Run(() => viewModel.PickBasinSurfaceFromModel(), "41");
            Assert.Equal("Basin surface Valid: Deep", viewModel.StatusMessage);
            Stand.Run(() => viewModel.PickBasinSurfaceFromModel(), "*Cancel*");
            Assert.Equal("No Basin Surface Selected", viewModel.StatusMessage);
        }

        [Fact]
        public void RangesStepDownFromTheBasinLevelToTheBottom()
        {
            Stand.Run(() => viewModel.GetBasinPolyline(), "20");
            viewModel.GetBasinMinMaxElevations(1);
            viewModel.StorageInterval = 2;
            viewModel.CalculateRanges(true);
            // Steps of 2 from 9 give 7 and 5; the next step, 3, would pass the bottom, so 4 ends
            // the list. The message counts all four levels.
            Assert.Equal(new[] { 9.0, 7, 5, 4 }, viewModel.StorageIntervals);
            Assert.Equal("4 Total ranges will be calculated", viewModel.StatusMessage);

            // Too small an interval is raised to 0.01, then widened to keep to about 200 ranges.
            viewModel.StorageInterval = 0;
            viewModel.CalculateRanges(true);
            // An interval of 0.01 would need 5 / 0.01 = 500 steps, so it becomes 5 / 199 ≈ 0.0251.
            // Either 200 or 201 levels is accepted, still running from 9 down to 4.
            Assert.Equal(5.0 / 199, viewModel.StorageInterval, 9);
            Assert.InRange(viewModel.StorageIntervals.Count, 200, 201);
            Assert.Equal(new[] { 9.0, 4 }, new[] { viewModel.StorageIntervals.First(), viewModel.StorageIntervals.Last() });

            viewModel.StorageInterval = 5;
            // A step of 5 from 9 lands exactly on the bottom at 4, which leaves no levels at all.
            viewModel.CalculateRanges(true);
            Assert.Empty(viewModel.StorageIntervals);
            Assert.Equal("Not Enough Elevation Difference to Generate Ranges", viewModel.StatusMessage);
            // Generating with no ranges stops at a status message and creates no water-level
            // surface.
            viewModel.GenerateStageStorage("Pond", false);
            Assert.Equal("Not enough Storage Intervals to Calcualte Stage Storage", viewModel.StatusMessage);
            Assert.Null(Surface("Pond_waterlevel"));
        }

        [Fact]
        public void GenerateMakesTheWaterAndVolumeSurfacesAndAsksForTheLegendTable()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Generate();

            Assert.Equal("Stage Storage Generated. Press horrible 'Get Table Data' button to get results", viewModel.StatusMessage);
            // The water surface is named with _waterlevel after the name passed to
            // GenerateStageStorage.
            var water = (TinSurface)Surface("Pond_waterlevel");
            // The polyline is its breakline and outer boundary, raised from 9 to the override.
            Assert.Equal(new[] { 4, 2, 3 }, new[] { water.GetGeneralProperties().NumberOfPoints, water.GetTinProperties().NumberOfTriangles, water.Operations.Count });
            Assert.Equal(new[] { 8.0, 8 }, new[] { water.GetGeneralProperties().MinimumElevation, water.GetGeneralProperties().MaximumElevation });

            var volume = (TinVolumeSurface)Surface("Pond");
            // Ground (handle 40) is the base and the flat water surface at 8 is the comparison.
            // The elevation bands are therefore depths below 8: 0-1.5, 1.5-3 and 3-4, with the
            // last cut off at the basin bottom of 4.
            Assert.Equal(Stand.Get<DBObject>("40").ObjectId, volume.GetVolumeProperties().BaseSurface);
            Assert.Equal(water.ObjectId, volume.GetVolumeProperties().ComparisonSurface);
            Assert.Equal(new[] { "0-1.5", "1.5-3", "3-4" }, volume.Analysis.GetElevationData().Select(d => d.MinimumElevation + "-" + d.MaximumElevation));
            // Generation leaves a named surface style with elevations shown in plan, and a single
            // surface elevation table style with five columns, matching the five columns of the
            // legend table in Basin.
            var style = (SurfaceStyle)volume.StyleId.GetObject(OpenMode.ForRead);
            Assert.Equal("CeeThreeDeeElevationImperial", style.Name);
            Assert.True(style.GetDisplayStylePlan(SurfaceDisplayStyleType.Elevations).Visible);
            var tableStyle = (TableStyle)CivilApplication.ActiveDocument.Styles.TableStyles.SurfaceElevationTableStyles.Single().GetObject(OpenMode.ForRead);
            Assert.Equal(5, tableStyle.ColumnStyles.Count);

            var sent = doc.SentInput;
            // The legend table command and its answers are queued as input to the host rather than
            // run here, so reading the table is a separate later step.
            Assert.Equal(new[] { "_AECCADDSURFACELEGENDTABLE", "l", "e", "d", "-100000,-100000" }, sent);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TableDataIsReadFromTheLegendTableWithRunningTotalsFromTheBottom(bool keepGeneratedSurfaces)
        {
            Generate();
            // keepGeneratedSurfaces decides whether Pond and Pond_waterlevel remain after the
            // read; the legend table is erased either way.
            viewModel.GetElevationTableData(keepGeneratedSurfaces);

            // Running totals add up from the bottom row. Area goes 10, then 50 + 10 = 60, then 120
            // + 60 = 180, and volume goes 5, 45, 135. Depths are measured down from 8, so depth
            // 0-1.5 is elevation 6.5-8.
            Assert.Equal(new[] { "6.5-8 0-1.5 120 180 90 135", "5-6.5 1.5-3 50 60 40 45", "4-5 3-4 10 10 5 5" }, viewModel.StorageCalcs.Select(c =>
                c.ElevationRangeBottom + "-" + c.ElevationRangeTop + " " + c.DepthRangeBottom + "-" + c.DepthRangeTop + " " + c.CalcArea + " " + c.CalcAreaCumulative + " " + c.CalcVolume + " " + c.CalcVolumeCumulative));
            Assert.Empty(CivilApplication.ActiveDocument.GetLegendTableIds());
            Assert.Equal(keepGeneratedSurfaces, Surface("Pond") != null);
            Assert.Equal(keepGeneratedSurfaces, Surface("Pond_waterlevel") != null);
        }

        [Fact]
        public void TableDataBeforeTheLegendTableExistsReadsNothingAndUnlocks()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Generate();
            // With table 70 erased, the drawing holds no legend table when the data is read.
            Stand.Get<DBObject>("70").Erase();
            viewModel.GetElevationTableData();

            Assert.Equal("No Legend Table Found. Press 'Get Table Data' once the legend table command has run", viewModel.StatusMessage);
            Assert.Empty(viewModel.StorageCalcs);
            // A lock count of 0 shows no document lock is left held after this early return, and
            // the generated volume surface is kept.
            Assert.Equal(0, doc.LockCount);
            Assert.NotNull(Surface("Pond"));
        }

        [Fact]
        public void ResultsArePlacedAsATableAtThePickedPoint()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Generate();
            viewModel.GetElevationTableData();
            // Cancelling the insertion point leaves the lock count at 0 and places no table. The
            // second call answers with the point 50,60.
            Stand.Run(() => viewModel.PlaceResultsAsTable(true), "*Cancel*");
            Assert.Equal(0, doc.LockCount);
            Stand.Run(() => viewModel.PlaceResultsAsTable(true), "50,60");

            var space = (BlockTableRecord)Application.DocumentManager.MdiActiveDocument.Database.CurrentSpaceId.GetObject(OpenMode.ForRead);
            Table table = space.Select(id => id.GetObject(OpenMode.ForRead)).OfType<Table>().Single();
            Assert.Equal(new[] { 50.0, 60 }, new[] { table.Position.X, table.Position.Y });
            // Five rows: the title, the column headers, and one row for each range from the top of
            // the basin down.
            Assert.Equal(new[] { 5, 5 }, new[] { table.Rows.Count, table.Columns.Count });
            Assert.Equal("STAGE STORAGE - Pond", table.Cells[0, 0].Value);
            Assert.Equal("AREA ft²", table.Cells[1, 2].Value);
            // The first data row holds the top elevation 8, the depth range written top first, the
            // cumulative area 180, the volume 90 and the cumulative volume 135.
            Assert.Equal(new object[] { "8", "1.5 - 0", "180", "90", "135" }, Enumerable.Range(0, 5).Select(c => table.Cells[2, c].Value));
            Assert.Equal(new object[] { "8", "6.5", "5" }, Enumerable.Range(2, 3).Select(r => table.Cells[r, 0].Value));
        }
    }
}
