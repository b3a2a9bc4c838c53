/*
 * Exercises the batch surface-profile view model against one drawing. The drawing holds two
 * alignments, two TIN surfaces and a volume surface, plus the styles and layer settings that the
 * view model lists. The tests tick alignments and surfaces, then call CreateSurfaceProfiles and
 * CreateMultipleProfileViews. They read back the profiles and views each alignment owns and
 * compare names, layers and sizes with values worked out from the surfaces' planes.
 */
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using CeeThreeDeeFree.BatchAddSurfaceProfiles;
using Xunit;

namespace CeeThreeDeeFree.Tests
{
    public class BatchAddSurfaceProfilesTests
    {
        // EG rises from 10 to 20 along Main (x 0 to 100), and by 0.05 a unit north; FG is flat at 5;
        // Side runs along y = 40.
        private const string Drawing = @"
            {'Type': 'ProfileStyle', 'Handle': '30', 'Name': 'Existing Ground'},
            {'Type': 'ProfileStyle', 'Handle': '31', 'Name': 'Design'},
            {'Type': 'ProfileViewStyle', 'Handle': '32', 'Name': 'Major Grids', 'GraphStyle': {'VerticalExaggeration': 10}},
            {'Type': 'ProfileViewBandSetStyle', 'Handle': '33', 'Name': 'Elevations'},
            {'Type': 'ProfileLabelSetStyle', 'Handle': '34', 'Name': 'Standard'},
            {'Type': 'SettingsDrawing', 'Handle': '35', 'ObjectLayerSettings': {'Layers': {
                'Profile': {'LayerName': 'C-PROF', 'Modifier': 'Suffix', 'ModifierValue': '-EX'},
                'ProfileView': {'LayerName': 'C-PVIEW', 'Modifier': 'Prefix', 'ModifierValue': '*-'}}}},
            {'Type': 'Alignment', 'Handle': '50', 'Name': 'Main', 'Entities': [{'EntityId': 1, 'StartPoint': [0,0], 'EndPoint': [100,0]}]},
            {'Type': 'Alignment', 'Handle': '51', 'Name': 'Side', 'Entities': [{'EntityId': 1, 'StartPoint': [0,40], 'EndPoint': [50,40]}]},
            {'Type': 'TinSurface', 'Handle': '40', 'Name': 'EG', 'Points': [[0,-10,9.5],[100,-10,19.5],[100,50,22.5],[0,50,12.5]], 'Triangles': [[0,1,2],[0,2,3]]},
            {'Type': 'TinSurface', 'Handle': '41', 'Name': 'FG', 'Points': [[0,-10,5],[100,-10,5],[100,50,5],[0,50,5]], 'Triangles': [[0,1,2],[0,2,3]]},
            {'Type': 'TinVolumeSurface', 'Handle': '42', 'Name': 'EG-FG'}";

        private readonly BatchAddSurfaceProfilesViewModel viewModel;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts from the unchanged
        /// drawing, and the view model is created only after that drawing is open.
        /// </summary>
        public BatchAddSurfaceProfilesTests()
        {
            Stand.Open(Drawing);
            viewModel = new BatchAddSurfaceProfilesViewModel();
        }

        private static Profile[] Profiles(string alignment)
        {
            return Stand.Get<Alignment>(alignment).GetProfileIds().Cast<ObjectId>().Select(id => (Profile)id.GetObject(OpenMode.ForRead)).ToArray();
        }

        private static ProfileView[] ProfileViews(string alignment)
        {
            return Stand.Get<Alignment>(alignment).GetProfileViewIds().Cast<ObjectId>().Select(id => (ProfileView)id.GetObject(OpenMode.ForRead)).ToArray();
        }

        [Fact]
        public void TickedAlignmentsGetAProfileOfEachTickedSurface()
        {
            Assert.Equal(new[] { "Design", "Existing Ground" }, viewModel.ProfileStyles.Select(s => s.Name));
            Assert.Equal(new[] { "Main", "Side" }, viewModel.AlignmentsToAdd.Select(a => a.AlignmentName));
            // Names come from the template <AlignmentName>-<surface>. Layers come from the Profile
            // setting: C-PROF with the suffix -EX, then the surface name. The volume surface EG-FG
            // is not offered.
            Assert.Equal(new[] { "EG <AlignmentName>-EG C-PROF-EX-EG Design True", "FG <AlignmentName>-FG C-PROF-EX-FG Design True" }, viewModel.ProfilesToAdd.Select(p =>
                p.SurfaceToProfileName + " " + p.NewProfileName + " " + p.NewProfileLayer + " " + p.ProfileStyle.Name + " " + p.CreateProfile));

            viewModel.AlignmentsToAdd[0].IsSelected = true;
            viewModel.ProfilesToAdd[1].CreateProfile = false;
            viewModel.ProfilesToAdd[0].ProfileOffset = 5;
            // After these changes only Main and only EG remain ticked, hence one profile on one
            // alignment.
            viewModel.CreateSurfaceProfiles(true);

            Assert.Equal("1 profiles created on 1 Alignments", viewModel.StatusMessage);
            Profile profile = Profiles("50").Single();
            Assert.Equal(new[] { "Main-EG", "C-PROF-EX-EG", "Design" }, new[] { profile.Name, profile.Layer, ((ProfileStyle)profile.StyleId.GetObject(OpenMode.ForRead)).Name });
            Assert.Equal(Stand.Get<DBObject>("40").ObjectId, profile.DataSourceId);
            // Sampled 5 to the right of Main, at y = -5.
            Assert.Equal(new[] { 9.75, 19.75 }, new[] { profile.elevations.First().Y, profile.elevations.Last().Y });
            Assert.Empty(Profiles("51"));
        }

        [Fact]
        public void ExistingSurfaceProfilesAreSkippedOrGivenANumberedName()
        {
            viewModel.AlignmentsToAdd[0].IsSelected = true;
            viewModel.CreateSurfaceProfiles(true);
            // With true, the second run finds Main-EG and Main-FG already there and creates none,
            // so the status counts zero alignments as well.
            viewModel.CreateSurfaceProfiles(true);
            Assert.Equal("0 profiles created on 0 Alignments", viewModel.StatusMessage);

            // With false, each run adds the pair again under the next free numeric suffix, _1 and
            // then _2.
            viewModel.CreateSurfaceProfiles(false);
            viewModel.CreateSurfaceProfiles(false);
            Assert.Equal(new[] { "Main-EG", "Main-FG", "Main-EG_1", "Main-FG_1", "Main-EG_2", "Main-FG_2" }, Profiles("50").Select(p => p.Name));
        }

        [Fact]
        public void ProfileViewsStackUpwardFromThePickedPoint()
        {
            viewModel.AlignmentsToAdd.ForEach(a => a.IsSelected = true);
            viewModel.CreateSurfaceProfiles(true);
            // Stand.Run returns what was printed. The cancelled pick sets no insertion point; the
            // next run supplies one whose z of 7 does not reach the views.
            Assert.Contains("Invalid pick or cancelled", Stand.Run(viewModel.GetProfilesViewInsertionPoint, "*Cancel*"));
            Stand.Run(viewModel.GetProfilesViewInsertionPoint, "10,1000,7");
            viewModel.ProfileViewOffset = 50;
            viewModel.CreateMultipleProfileViews(0);

            Assert.Equal("2 profile views created for 2 Alignments", viewModel.StatusMessage);
            // Main's profiles span 5 to 20 and Side's 5 to 17, ten times exaggerated.
            ProfileView main = ProfileViews("50").Single(), side = ProfileViews("51").Single();
            Assert.Equal(new[] { "Main_PV_1", "Side_PV_1" }, new[] { main.Name, side.Name });
            // Main's view is 100 wide for its 100-unit length and (20 - 5) × 10 = 150 high. Side's
            // view starts 50 above Main's top of 1150, so at 1200. It is 50 wide and (17 - 5) × 10
            // = 120 high, ending at 1320.
            Assert.Equal(new Point3d(10, 1000, 0), main.Bounds.Value.MinPoint);
            Assert.Equal(new Point3d(110, 1150, 0), main.Bounds.Value.MaxPoint);
            Assert.Equal(new Point3d(10, 1200, 0), side.Bounds.Value.MinPoint);
            Assert.Equal(new Point3d(60, 1320, 0), side.Bounds.Value.MaxPoint);
            // The ProfileView setting puts the prefix '*-' before C-PVIEW; the result shows that
            // the star became the view's name.
            Assert.True(((LayerTable)Stand.Get<Alignment>("50").Database.LayerTableId.GetObject(OpenMode.ForRead)).Has("Main_PV_1-C-PVIEW"));

            // A second run adds a view numbered 2 for Main instead of replacing the first.
            viewModel.CreateMultipleProfileViews(0);
            Assert.Equal(new[] { "Main_PV_1", "Main_PV_2" }, ProfileViews("50").Select(v => v.Name));
        }

        [Fact]
        public void ProfileViewsThatCantBeCreatedAreReported()
        {
            // Stand.Open replaces the drawing the constructor opened, so a new view model is built
            // on a drawing that has no profile view style.
            Stand.Open(Drawing.Replace("{'Type': 'ProfileViewStyle', 'Handle': '32', 'Name': 'Major Grids', 'GraphStyle': {'VerticalExaggeration': 10}},", ""));
            var noViewStyles = new BatchAddSurfaceProfilesViewModel();
            noViewStyles.AlignmentsToAdd.ForEach(a => a.IsSelected = true);
            // The palette's style list is empty, so none is selected in it.
            Assert.Contains("Exception message", Stand.Run(() => noViewStyles.CreateMultipleProfileViews(-1)));

            // Neither alignment gets a view, so the status counts zero alignments as well.
            Assert.Equal("0 profile views created for 0 Alignments", noViewStyles.StatusMessage);
            Assert.Empty(ProfileViews("50"));
        }
    }
}
