using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

namespace CeeThreeDeeFree.Tests
{
    public class LayerToolsTests
    {
        private const string Drawing = @"
            {'Type': 'LinetypeTableRecord', 'Handle': '5', 'Name': 'DASHED'},
            {'Type': 'LayerTableRecord', 'Handle': '10', 'Name': 'C-ROAD', 'Color': 1, 'LineWeight': 'LineWeight035', 'Linetype': '5', 'IsPlottable': false, 'Description': 'Road'},
            {'Type': 'LayerTableRecord', 'Handle': '11', 'Name': 'C-TOPO', 'Color': 3},
            {'Type': 'Line', 'Handle': '20', 'Layer': 'C-ROAD', 'StartPoint': [0, 0, 0], 'EndPoint': [10, 0, 0]},
            {'Type': 'Line', 'Handle': '21', 'Layer': 'C-TOPO', 'StartPoint': [0, 5, 0], 'EndPoint': [10, 5, 0]},
            {'Type': 'Line', 'Handle': '22', 'Layer': 'C-TOPO', 'StartPoint': [0, 9, 0], 'EndPoint': [10, 9, 0]}";

        [Fact]
        public void SuffixPutsPickedObjectsOnCopiesOfTheirLayers()
        {
            Stand.Open(Drawing);
            // One answer holds the whole selection; the second is the suffix.
            Stand.Run(new Commands().CTD_LAYSUF, "20 21", "-EX");

            Assert.Equal("C-ROAD-EX", Stand.Get<Line>("20").Layer);
            Assert.Equal("C-TOPO-EX", Stand.Get<Line>("21").Layer);
            // Objects that were not picked stay on the original layer.
            Assert.Equal("C-TOPO", Stand.Get<Line>("22").Layer);
            var copy = (LayerTableRecord)Stand.Get<Line>("20").LayerId.GetObject(OpenMode.ForRead);
            Assert.Equal(1, copy.Color.ColorIndex);
            Assert.Equal(LineWeight.LineWeight035, copy.LineWeight);
            Assert.Equal("DASHED", ((LinetypeTableRecord)copy.LinetypeObjectId.GetObject(OpenMode.ForRead)).Name);
            Assert.False(copy.IsPlottable);
            Assert.Equal("Road", copy.Description);
        }

        [Fact]
        public void PrefixGoesBeforeTheLayerName()
        {
            Stand.Open(Drawing);
            Stand.Run(new Commands().CTD_LAYPRE, "22", "EX-");

            Assert.Equal("EX-C-TOPO", Stand.Get<Line>("22").Layer);
        }

        [Fact]
        public void EmptySuffixLeavesEveryObjectOnItsLayer()
        {
            Stand.Open(Drawing);
            // An empty suffix would name each layer the same as itself.
            Stand.Run(new Commands().CTD_LAYSUF, "20 21", "");

            Assert.Equal("C-ROAD", Stand.Get<Line>("20").Layer);
            Assert.Equal("C-TOPO", Stand.Get<Line>("21").Layer);
        }

        [Fact]
        public void CancelledSelectionOrAnswerChangesNothing()
        {
            Stand.Open(Drawing);
            Assert.Contains("Invalid pick or cancelled", Stand.Run(new Commands().CTD_LAYSUF, "*Cancel*"));
            // Here the cancel comes at the text prompt, after a valid pick.
            Assert.Contains("Text to prefix cant be null", Stand.Run(new Commands().CTD_LAYPRE, "20", "*Cancel*"));
            Assert.Equal("C-ROAD", Stand.Get<Line>("20").Layer);
        }

        [Fact]
        public void InvalidLayerNameIsReportedAndStopsAtThatObject()
        {
            Stand.Open(Drawing);
            // "|" is not allowed in layer names, so creating the first layer fails and object 20
            // keeps its layer.
            string printed = Stand.Run(new Commands().CTD_LAYSUF, "20 21", "|bad");

            Assert.Contains("Layer Creation Failed", printed);
            Assert.Equal("C-ROAD", Stand.Get<Line>("20").Layer);
        }
    }
}
