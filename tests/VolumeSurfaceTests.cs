using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using CeeThreeDeeFree.BatchCreateVolumeSurfaces;
using Xunit;

namespace CeeThreeDeeFree.Tests
{
    public class VolumeSurfaceTests
    {
        private const string Surfaces = @"
            {'Type': 'SurfaceStyle', 'Handle': '30', 'Name': 'Border'},
            {'Type': 'SurfaceStyle', 'Handle': '31', 'Name': 'Cut Fill'},
            {'Type': 'TinSurface', 'Handle': '40', 'Name': 'EG', 'StyleId': '30'},
            {'Type': 'TinSurface', 'Handle': '41', 'Name': 'FG', 'StyleId': '30'},
            {'Type': 'TinSurface', 'Handle': '42', 'Name': 'Pad', 'StyleId': '30'}";

        private static TinVolumeSurface VolumeSurface(string name)
        {
            // Single needs surface names to be unique in the drawing.
            return CivilApplication.ActiveDocument.GetSurfaceIds().Cast<ObjectId>().Select(id => id.GetObject(OpenMode.ForRead))
                .OfType<TinVolumeSurface>().Single(s => s.Name == name);
        }

        [Fact]
        public void BatchCreateMakesOneVolumeSurfacePerFilledRow()
        {
            Stand.Open(Surfaces);
            Stand.RunWithDialog<BatchCreateVolumeSurfacesUserControl>(new Commands().CTD_BATCHCREATEVOLUMESURFACES, form =>
            {
                DataGridView grid = Stand.Control<DataGridView>(form, "dataGridView_volumeSurfaces");
                // Columns are name, base, comparison, style and layer. The "*" in the layer takes
                // the prefixed surface name.
                grid.Rows.Add("EG-FG", "EG", "FG", "Cut Fill", "V-*");
                grid.Rows.Add("EG-Pad", "EG", "Pad", "Border", "V-*");
                Stand.Control<TextBox>(form, "textBox_prefix").Text = "P-";
                Stand.Control<Button>(form, "button_ok").PerformClick();
            });

            TinVolumeSurface first = VolumeSurface("P-EG-FG");
            Assert.Equal("V-P-EG-FG", first.Layer);
            // The grid rows name surfaces; the created surface must point at those surfaces.
            Assert.Equal("EG", ((Surface)first.GetVolumeProperties().BaseSurface.GetObject(OpenMode.ForRead)).Name);
            Assert.Equal("FG", ((Surface)first.GetVolumeProperties().ComparisonSurface.GetObject(OpenMode.ForRead)).Name);
            Assert.Equal(Stand.Get<DBObject>("31").ObjectId, first.StyleId);
            Assert.Equal("V-P-EG-Pad", VolumeSurface("P-EG-Pad").Layer);
        }

        [Fact]
        public void BatchCreateCancelledCreatesNothing()
        {
            Stand.Open(Surfaces);
            Stand.RunWithDialog<BatchCreateVolumeSurfacesUserControl>(new Commands().CTD_BATCHCREATEVOLUMESURFACES, form =>
            {
                Stand.Control<DataGridView>(form, "dataGridView_volumeSurfaces").Rows.Add("EG-FG", "EG", "FG", "Cut Fill", "V-*");
                Stand.Control<Button>(form, "button_cancel").PerformClick();
            });

            // Only the three TIN surfaces remain.
            Assert.Equal(3, CivilApplication.ActiveDocument.GetSurfaceIds().Count);
        }

        /// <summary>
        /// 50 has its own layer and style, which the switch must keep.
        /// </summary>
        private const string VolumeSurfaces = Surfaces + @",
            {'Type': 'TinVolumeSurface', 'Handle': '50', 'Name': 'EG-FG', 'Layer': 'V-EG-FG', 'StyleId': '31', 'VolumeProperties': {'BaseSurface': '40', 'ComparisonSurface': '41'}},
            {'Type': 'TinVolumeSurface', 'Handle': '51', 'Name': 'EG-Pad', 'StyleId': '30', 'VolumeProperties': {'BaseSurface': '40', 'ComparisonSurface': '42'}}";

        private static string[] Compared(string name)
        {
            VolumeSurfaceProperties properties = VolumeSurface(name).GetVolumeProperties();
            return new[] { properties.BaseSurface, properties.ComparisonSurface }.Select(id => ((Surface)id.GetObject(OpenMode.ForRead)).Name).ToArray();
        }

        [Fact]
        public void SwitchSwapsBaseAndComparisonOfTheSelectedVolumeSurfaces()
        {
            Stand.Open(VolumeSurfaces);
            // 40 is a TIN surface, so it is skipped and only two are counted.
            string printed = Stand.Run(new Commands().CTD_SWTICHVOLUMESURFACES, "50 40 51");

            Assert.Contains("2 volume surfaces switched", printed);
            Assert.Equal(new[] { "FG", "EG" }, Compared("EG-FG"));
            Assert.Equal(new[] { "Pad", "EG" }, Compared("EG-Pad"));
            Assert.Equal("V-EG-FG", VolumeSurface("EG-FG").Layer);
            Assert.Equal(Stand.Get<DBObject>("31").ObjectId, VolumeSurface("EG-FG").StyleId);
            // Swapped in place: the count stays at the five surfaces of VolumeSurfaces.
            Assert.Equal(5, CivilApplication.ActiveDocument.GetSurfaceIds().Count);
        }

        [Fact]
        public void SwitchWithoutASelectionSaysSo()
        {
            Stand.Open(VolumeSurfaces);
            Assert.Contains("There are no entities preselected", Stand.Run(new Commands().CTD_SWTICHVOLUMESURFACES, "*Cancel*"));
            // A cancelled selection leaves base and comparison in their original order.
            Assert.Equal(new[] { "EG", "FG" }, Compared("EG-FG"));
        }
    }
}
