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
                grid.Rows.Add("EG-FG", "EG", "FG", "Cut Fill", "V-*");
                grid.Rows.Add("EG-Pad", "EG", "Pad", "Border", "V-*");
                Stand.Control<TextBox>(form, "textBox_prefix").Text = "P-";
                Stand.Control<Button>(form, "button_ok").PerformClick();
            });

            TinVolumeSurface first = VolumeSurface("P-EG-FG");
            Assert.Equal("V-P-EG-FG", first.Layer);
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

            Assert.Equal(3, CivilApplication.ActiveDocument.GetSurfaceIds().Count);
        }
    }
}
