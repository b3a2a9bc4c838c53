/*
 * These tests drive the xref renaming view model end to end against drawings written to a fresh
 * temporary folder. xUnit builds a new instance for each test, so each test has its own folder and
 * view model. Any dialog is answered by the callbacks given to Stand.RunWithDialogs, in the order
 * the dialogs appear. Drawings are listed with GetDwgsToEdit and then references with
 * GetRefsToEdit. Edits reach disk only through ApplyReferenceChanges, and a second GetRefsToEdit
 * reads them back.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CeeThreeDeeFree.XrefRenamer;
using Xunit;

namespace CeeThreeDeeFree.Tests
{
    public class XrefRenamerTests
    {
        /// <summary>
        /// A GUID-named folder keeps this test's drawings apart from those of any other test.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly XrefRenamerViewModel viewModel = new XrefRenamerViewModel();

        /// <summary>
        /// A host drawing with three xrefs (one overlay, one not found) in a folder whose xrefs
        /// subfolder holds the referenced drawings; the base drawing has a nested xref.
        /// </summary>
        public XrefRenamerTests()
        {
            // The palette works on drawings on disk; the active one only holds the command line.
            Stand.Open("");
            // Only the nested reference inside base.dwg uses this absolute path; the host's
            // references are relative to the folder.
            string xrefs = Path.Combine(folder, "xrefs");
            // Survey points at survey\survey.dwg, which is never written, so it is reported File
            // Not Found. A survey.dwg does exist under xrefs, so pointing Survey at that folder
            // resolves it.
            Write("host.dwg", @"
                {'Type': 'BlockTableRecord', 'Handle': '20', 'Name': 'Base', 'IsFromExternalReference': true, 'PathName': 'xrefs\\base.dwg'},
                {'Type': 'BlockTableRecord', 'Handle': '21', 'Name': 'Roads', 'IsFromExternalReference': true, 'IsFromOverlayReference': true, 'PathName': 'xrefs\\roads.dwg'},
                {'Type': 'BlockTableRecord', 'Handle': '22', 'Name': 'Survey', 'IsFromExternalReference': true, 'PathName': 'survey\\survey.dwg'}");
            Write("xrefs/base.dwg", "{'Type': 'BlockTableRecord', 'Handle': '20', 'Name': 'Grid', 'IsFromExternalReference': true, 'PathName': '" + Path.Combine(xrefs, "grid.dwg") + "'}");
            // These drawings hold no objects; they exist only so that the references to them
            // resolve.
            Write("xrefs/grid.dwg", "");
            Write("xrefs/roads.dwg", "");
            Write("xrefs/survey.dwg", "");
        }

        /// <summary>
        /// The name is relative to the test folder. The directory is created first because names
        /// such as xrefs/base.dwg need a subfolder.
        /// </summary>
        private void Write(string name, string objects)
        {
            string path = Path.Combine(folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            Stand.Write(path, objects);
        }

        /// <summary>
        /// Chooses the folder in the folder browser and presses OK.
        /// </summary>
        private static Action<Form> ChooseFolder(string path)
        {
            // The dialog's form keeps its FolderBrowserDialog in a private instance field named
            // owner, read here by reflection. If that field is renamed, this helper fails.
            return form =>
            {
                ((FolderBrowserDialog)form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).SelectedPath = path;
                Press("OK")(form);
            };
        }

        private static Action<Form> Press(string button)
        {
            // Single throws unless exactly one button has this text, so a missing or ambiguous
            // button fails the test.
            return form => form.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
        }

        private void GetReferences(bool nested)
        {
            // Only the top directory is searched, so the drawings in the xrefs subfolder are not
            // listed as drawings to edit.
            Stand.RunWithDialogs(() => viewModel.GetDwgsToEdit(SearchOption.TopDirectoryOnly), ChooseFolder(folder));
            viewModel.GetRefsToEdit(nested);
        }

        private string Describe(DrawingReference r)
        {
            // The folder is replaced with "~" so absolute paths compare the same on each run; for
            // example, folder + "/xrefs/grid.dwg" gives "~/xrefs/grid.dwg". Relative paths pass
            // through unchanged.
            return r.HostDrawing + ": " + r.ReferenceName + " " + r.DrawingPath.Replace(folder, "~") + (r.IsOverlay ? " overlay" : "") + (r.IsNested ? " nested" : "") + " " + r.Status;
        }

        [Fact]
        public void FolderDrawingsAndTheirXrefsAreListedWithTheirStatus()
        {
            Stand.RunWithDialogs(() => viewModel.GetDwgsToEdit(SearchOption.TopDirectoryOnly), ChooseFolder(folder));

            Assert.Equal(new[] { "host.dwg" }, viewModel.DwgsToEdit.Select(d => d.ToString()));
            Assert.StartsWith("1 drawings found", viewModel.StatusMessage);

            viewModel.GetRefsToEdit(false);
            Assert.Equal(new[]
            {
                "host.dwg: Base xrefs\\base.dwg Resolved",
                "host.dwg: Roads xrefs\\roads.dwg overlay Resolved",
                "host.dwg: Survey survey\\survey.dwg File Not Found"
            }, viewModel.RefsToEdit.Select(Describe));
            Assert.StartsWith("3 xrefs found in 1 drawings", viewModel.StatusMessage);

            viewModel.GetRefsToEdit(true);
            // With nested set, Grid appears at index 1, right after Base. Its host is the Base
            // xref rather than host.dwg.
            Assert.Equal("Base: Grid ~/xrefs/grid.dwg nested Resolved", Describe(viewModel.RefsToEdit[1]));
            Assert.True(viewModel.RefsToEdit[1].HostDrawing.IsXref);
        }

        [Fact]
        public void ApplyChangesSavesPathsAndNamesIntoTheHostDrawing()
        {
            GetReferences(false);
            // As Edit Selected Reference Names and Edit Selected Paths (a folder) set them.
            viewModel.RefsToEdit[1].ReferenceName = "Roads-2025";
            // Only a folder is given here; the check below shows that survey.dwg is kept as the
            // file name, giving ~/xrefs/survey.dwg.
            viewModel.RefsToEdit[2].DrawingPath = Path.Combine(folder, "xrefs");
            viewModel.ApplyReferenceChanges();

            Assert.Equal("Reference changes saved to 1 drawings", viewModel.StatusMessage);
            viewModel.GetRefsToEdit(false);
            Assert.Equal(new[]
            {
                "host.dwg: Base xrefs\\base.dwg Resolved",
                "host.dwg: Roads-2025 xrefs\\roads.dwg overlay Resolved",
                "host.dwg: Survey ~/xrefs/survey.dwg Resolved"
            }, viewModel.RefsToEdit.Select(Describe));
        }

        [Fact]
        public void NestedXrefChangesAreSavedIntoTheXrefThatHoldsThem()
        {
            GetReferences(true);
            viewModel.RefsToEdit[1].ReferenceName = "Grid-A";
            viewModel.ApplyReferenceChanges();

            // The rename of Grid lives in base.dwg, and the view model reports two drawings saved.
            Assert.Equal("Reference changes saved to 2 drawings", viewModel.StatusMessage);
            viewModel.GetRefsToEdit(true);
            // The nested reference keeps its place after Base, now under its new name.
            Assert.Equal(new[] { "Base", "Grid-A", "Roads", "Survey" }, viewModel.RefsToEdit.Select(r => r.ReferenceName));
        }

        [Fact]
        public void FindAndReplaceChangesEveryListedPathAndApplySavesThem()
        {
            GetReferences(false);
            // The prompts are answered with "xrefs" and then "refs". Only the Base and Roads paths
            // contain "xrefs", which gives the count of 2 below.
            Assert.Contains("Text to find in the reference paths", Stand.Run(viewModel.FindReplaceReferences, "xrefs", "refs"));

            Assert.Equal("2 reference paths changed. Press Apply Changes to save them to the drawings", viewModel.StatusMessage);
            viewModel.ApplyReferenceChanges();
            viewModel.GetRefsToEdit(false);
            Assert.Equal(new[]
            {
                "host.dwg: Base refs\\base.dwg File Not Found",
                "host.dwg: Roads refs\\roads.dwg overlay File Not Found",
                "host.dwg: Survey survey\\survey.dwg File Not Found"
            }, viewModel.RefsToEdit.Select(Describe));

            // Cancelling the first prompt changes nothing and reports that no text was given.
            Stand.Run(viewModel.FindReplaceReferences, "*Cancel*");
            Assert.Equal("No text to find was given", viewModel.StatusMessage);
        }

        [Fact]
        public void AnotherFolderSearchAsksWhetherToClearTheList()
        {
            GetReferences(false);
            // The first dialog asks whether to clear the lists. Answering No keeps host.dwg and
            // its 3 references, and the same drawing is added again, giving 2 entries.
            Stand.RunWithDialogs(() => viewModel.GetDwgsToEdit(), Press("No"), ChooseFolder(folder));
            Assert.Equal(2, viewModel.DwgsToEdit.Count);
            Assert.Equal(3, viewModel.RefsToEdit.Count);

            // Answering Yes empties both lists before the search, so references stay empty until
            // GetRefsToEdit runs again.
            Stand.RunWithDialogs(() => viewModel.GetDwgsToEdit(), Press("Yes"), ChooseFolder(folder));
            Assert.Single(viewModel.DwgsToEdit);
            Assert.Empty(viewModel.RefsToEdit);
        }

        [Fact]
        public void NoDrawingsFoundOrChosenIsReported()
        {
            // Cancelling the folder browser gives the same message as choosing a folder with no
            // drawings.
            Stand.RunWithDialogs(() => viewModel.GetDwgsToEdit(), Press("Cancel"));
            Assert.Equal("No Drawings Found in selected path", viewModel.StatusMessage);

            Directory.CreateDirectory(Path.Combine(folder, "empty"));
            Stand.RunWithDialogs(() => viewModel.GetDwgsToEdit(), ChooseFolder(Path.Combine(folder, "empty")));
            Assert.Equal("No Drawings Found in selected path", viewModel.StatusMessage);

            // Asking for references with an empty drawing list reports that drawings must be
            // chosen first.
            viewModel.GetRefsToEdit(false);
            Assert.Equal("No drawings are in the list. Please choose some drawings", viewModel.StatusMessage);
        }
    }
}
