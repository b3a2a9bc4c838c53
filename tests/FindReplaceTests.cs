/*
 * Drives the find-and-replace dialog by setting its controls and pressing its buttons, then reads
 * names and point descriptions back from the drawing. Replace opens the command's dialog and fills
 * Find with EX and Replace with PR. It then applies each test's options, clicks Replace All,
 * records the status label and always clicks Done. Answers passed to Replace are used when a test
 * clicks the pick button. Drawing holds two points, twelve named objects whose names start with
 * EX, and three named objects without EX.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Civil.DatabaseServices;
using CeeThreeDeeFree.FindReplaceObjects;
using Xunit;
using Entity = Autodesk.Civil.DatabaseServices.Entity;

namespace CeeThreeDeeFree.Tests
{
    public class FindReplaceTests
    {
        private const string Drawing = @"
            {'Type': 'CogoPoint', 'Handle': '20', 'PointNumber': 1, 'RawDescription': 'EX-TREE'},
            {'Type': 'CogoPoint', 'Handle': '21', 'PointNumber': 2, 'RawDescription': 'EX-POST'},
            {'Type': 'PointGroup', 'Handle': '22', 'Name': 'EX-Trees'},
            {'Type': 'TinSurface', 'Handle': '23', 'Name': 'EX-Ground', 'Description': 'EX survey'},
            {'Type': 'TinVolumeSurface', 'Handle': '24', 'Name': 'EX-Volume'},
            {'Type': 'Alignment', 'Handle': '25', 'Name': 'EX-Road'},
            {'Type': 'Profile', 'Handle': '26', 'Name': 'EX-Road EG', 'AlignmentId': '25'},
            {'Type': 'Site', 'Handle': '27', 'Name': 'EX-Site'},
            {'Type': 'FeatureLine', 'Handle': '28', 'Name': 'EX-Kerb', 'SiteId': '27'},
            {'Type': 'Network', 'Handle': '29', 'Name': 'EX-Storm'},
            {'Type': 'Pipe', 'Handle': '2A', 'Name': 'EX-P1', 'NetworkId': '29'},
            {'Type': 'Structure', 'Handle': '2B', 'Name': 'EX-S1', 'NetworkId': '29'},
            {'Type': 'Corridor', 'Handle': '2C', 'Name': 'EX-Corridor'},
            {'Type': 'Assembly', 'Handle': '2D', 'Name': 'EX-Assembly'},
            {'Type': 'Alignment', 'Handle': '2E', 'Name': 'Lane'},
            {'Type': 'Site', 'Handle': '2F', 'Name': 'Lot'},
            {'Type': 'Network', 'Handle': '30', 'Name': 'Sewer'}";

        /// <summary>
        /// The twelve objects read by name; the two points are read by description instead.
        /// </summary>
        private static readonly string[] Named = { "22", "23", "24", "25", "26", "27", "28", "29", "2A", "2B", "2C", "2D" };

        private static string Name(string handle)
        {
            // Reads through the Civil Entity base type, which every named object in Drawing is
            // loaded as.
            return Stand.Get<Entity>(handle).Name;
        }

        private static string Description(string handle)
        {
            return Stand.Get<CogoPoint>(handle).RawDescription;
        }

        /// <summary>
        /// Opens the dialog, finds EX to replace with PR, sets the options, presses Replace All
        /// and Done, and gives the status label as Replace All left it.
        /// </summary>
        private static string Replace(Action<FindReplaceUserControl> options, params string[] answers)
        {
            string label = null;
            // The options run inside the dialog callback so that they act on the open form.
            Stand.RunWithDialog<FindReplaceUserControl>(new Commands().CTD_FINDREPLACEOBJECTS, form =>
            {
                try
                {
                    Stand.Control<TextBox>(form, "textBox_find").Text = "EX";
                    Stand.Control<TextBox>(form, "textBox_replace").Text = "PR";
                    options(form);
                    Stand.Control<Button>(form, "button_replaceAll").PerformClick();
                    label = Stand.Control<Label>(form, "label_result").Text;
                }
                finally
                {
                    // Done is clicked in finally, so the dialog closes and the command can return
                    // even when an option step throws.
                    Stand.Control<Button>(form, "button_done").PerformClick();
                }
            }, answers);
            return label;
        }

        private static void OnlyType(FindReplaceUserControl form, string type)
        {
            // Unticking the select-all box clears every type before one is ticked back on; the
            // type is found by its display text.
            Stand.Control<CheckBox>(form, "checkBox_selectDeselect").Checked = false;
            CheckedListBox types = Stand.Control<CheckedListBox>(form, "checkedListBox_objectTypes");
            types.SetItemChecked(types.Items.IndexOf(type), true);
        }

        [Fact]
        public void ReplaceAllRenamesEveryCivilObjectInTheDrawing()
        {
            Stand.Open(Drawing);
            string label = Replace(form => { });

            // 14 is the twelve named objects plus the two point descriptions. Lane, Lot and Sewer
            // contain no EX and are not counted.
            Assert.Equal("Find Replace Complete...14 Objects Renamed", label);
            Assert.Equal(new[] { "PR-Trees", "PR-Ground", "PR-Volume", "PR-Road", "PR-Road EG", "PR-Site", "PR-Kerb", "PR-Storm", "PR-P1", "PR-S1", "PR-Corridor", "PR-Assembly" }, Array.ConvertAll(Named, Name));
            Assert.Equal("PR-TREE", Description("20"));
            Assert.Equal("PR-POST", Description("21"));
            // The surface description is left alone because the change-descriptions option is off.
            Assert.Equal("EX survey", Stand.Get<Entity>("23").Description);
        }

        [Fact]
        public void PickedObjectsAloneAreRenamedOnceWhileTheDialogHides()
        {
            Stand.Open(Drawing);
            var shown = new List<bool>();
            string label = Replace(form =>
            {
                // Visibility changes are recorded: hidden for the pick, shown after it, and hidden
                // again by Done.
                form.VisibleChanged += (sender, e) => shown.Add(form.Visible);
                Stand.Control<Button>(form, "button_pickobjects").PerformClick();
                Stand.Control<CheckBox>(form, "checkBox_addPrefix").Checked = true;
                Stand.Control<TextBox>(form, "textBox_addPrefix").Text = "N-";
            }, "20 24 26 28 2A 2B");

            Assert.Equal(new[] { false, true, false }, shown);
            // Only the six picked objects change. The prefix goes on after the replacement, giving
            // N-PR-TREE, while point 21 and the unpicked objects keep EX.
            Assert.Equal("Find Replace Complete...6 Objects Renamed", label);
            Assert.Equal("N-PR-TREE", Description("20"));
            Assert.Equal("EX-POST", Description("21"));
            Assert.Equal(new[] { "EX-Trees", "EX-Ground", "N-PR-Volume", "EX-Road", "N-PR-Road EG", "EX-Site", "N-PR-Kerb", "EX-Storm", "N-PR-P1", "N-PR-S1", "EX-Corridor", "EX-Assembly" }, Array.ConvertAll(Named, Name));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FeatureLinesOfNoSiteAreRenamedWholeDrawingOrPicked(bool pick)
        {
            // A feature line with no site is found both by the whole-drawing search and by
            // picking.
            Stand.Open("{'Type': 'FeatureLine', 'Handle': '28', 'Name': 'EX-Kerb'}");
            string label = Replace(form =>
            {
                if (pick) Stand.Control<Button>(form, "button_pickobjects").PerformClick();
            }, "28");

            Assert.Equal("Find Replace Complete...1 Objects Renamed", label);
            Assert.Equal("PR-Kerb", Name("28"));
        }

        [Fact]
        public void PrefixAndSuffixGoOnNamesAndSearchedDescriptions()
        {
            Stand.Open(Drawing);
            Replace(form =>
            {
                OnlyType(form, "Surfaces");
                Stand.Control<CheckBox>(form, "checkBox_addPrefix").Checked = true;
                Stand.Control<TextBox>(form, "textBox_addPrefix").Text = "N-";
                Stand.Control<CheckBox>(form, "checkBox_addSuffix").Checked = true;
                Stand.Control<TextBox>(form, "textBox_addSuffix").Text = "-1";
                Stand.Control<CheckBox>(form, "checkBox_changeDescriptions").Checked = true;
            });

            // With only Surfaces ticked, Ground gets the prefix and suffix on its name and also on
            // its searched description, EX survey. The alignment keeps its name.
            Assert.Equal("N-PR-Ground-1", Name("23"));
            Assert.Equal("N-PR survey-1", Stand.Get<Entity>("23").Description);
            Assert.Equal("EX-Road", Name("25"));
        }

        [Fact]
        public void WithNothingToFindOnlyThePrefixIsAdded()
        {
            Stand.Open(Drawing);
            string label = Replace(form =>
            {
                OnlyType(form, "Alignments");
                Stand.Control<TextBox>(form, "textBox_find").Text = "";
                Stand.Control<CheckBox>(form, "checkBox_addPrefix").Checked = true;
                Stand.Control<TextBox>(form, "textBox_addPrefix").Text = "N-";
            });

            // An empty find string still lets the prefix through, so both alignments count,
            // including Lane, which has no EX.
            Assert.Equal("Find Replace Complete...2 Objects Renamed", label);
            Assert.Equal(new[] { "N-EX-Road", "N-Lane" }, new[] { Name("25"), Name("2E") });
        }

        /// <summary>
        /// Points are renumbered as prefix, number and suffix, stepping by the increment, so 100
        /// gives T100X and then 105 gives T105X. A start number that does not parse is rejected
        /// before anything changes, so the surface also keeps EX-Ground.
        /// </summary>
        [Theory]
        [InlineData("100", "Find Replace Complete...12 Objects Renamed", "T100X", "T105X", "PR-Ground")]
        [InlineData("one", "Start Number must be a number", "EX-TREE", "EX-POST", "EX-Ground")]
        public void RenumberingNumbersPointDescriptionsFromAStartNumber(string start, string label, string first, string second, string surface)
        {
            Stand.Open(Drawing);
            Assert.Equal(label, Replace(form =>
            {
                Stand.Control<CheckBox>(form, "checkBox_pointRenumbering").Checked = true;
                Stand.Control<TextBox>(form, "textBox_newPointPrefix").Text = "T";
                Stand.Control<TextBox>(form, "textBox_startNumber").Text = start;
                Stand.Control<TextBox>(form, "textBox_increment").Text = "5";
                Stand.Control<TextBox>(form, "textBox_newPointSuffix").Text = "X";
            }));

            Assert.Equal(first, Description("20"));
            Assert.Equal(second, Description("21"));
            Assert.Equal(surface, Name("23"));
        }

        [Fact]
        public void ReplaceAllAfterARejectedStartNumberRenamesEachObjectOnce()
        {
            Stand.Open(Drawing);
            Replace(form =>
            {
                Stand.Control<CheckBox>(form, "checkBox_addPrefix").Checked = true;
                Stand.Control<TextBox>(form, "textBox_addPrefix").Text = "N-";
                Stand.Control<CheckBox>(form, "checkBox_pointRenumbering").Checked = true;
                Stand.Control<TextBox>(form, "textBox_startNumber").Text = "one";
                // This first Replace All is rejected because of the start number. Replace then
                // presses Replace All again after the start number is set to 1.
                Stand.Control<Button>(form, "button_replaceAll").PerformClick();
                Stand.Control<TextBox>(form, "textBox_startNumber").Text = "1";
            });

            // Ground carries the prefix only once, so the rejected attempt renamed nothing.
            Assert.Equal("N-PR-Ground", Name("23"));
        }
    }
}
