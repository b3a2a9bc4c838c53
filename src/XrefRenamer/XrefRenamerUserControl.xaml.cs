/*
 * Drives the two-tab xref renamer: the first tab lists chosen drawings and reads their xrefs, and
 * the second lists those references for editing and applies the changes. Each button calls one
 * view model method and then copies the view model's StatusMessage into the status bar, since the
 * view model sets its status field without raising PropertyChanged. The grids are bound to ToList
 * copies whose items are the view model's own DrawingReference objects, so edits made here reach
 * the view model.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.ComponentModel;
using Autodesk.AutoCAD.Windows;

namespace CeeThreeDeeFree.XrefRenamer
{
    /// <summary>
    /// Interaction logic for XrefRenamerUserControl.xaml
    /// </summary>
    public partial class XrefRenamerUserControl : UserControl
    {
        private XrefRenamerViewModel viewModel;

        public XrefRenamerUserControl()
        {
            InitializeComponent();
            viewModel = new XrefRenamerViewModel();
            // The references tab stays disabled until GetReferences_Click has filled it and
            // switched to it.
            tabReferences.IsEnabled = false;
            statusBar.Text = viewModel.StatusMessage;
            statusBar.DataContext = viewModel;
        }

        #region TAB 1 LOGIC
        //Tab 1 Logic

        //Button Clicks

        private void GetFilesInFolder_Click(object sender, RoutedEventArgs e)
        {
            if (GetSubDirectories.IsChecked == true)
            {
                viewModel.GetDwgsToEdit(System.IO.SearchOption.AllDirectories);
                drawingList.ItemsSource = viewModel.DwgsToEdit.ToList();
                statusBar.Text = viewModel.StatusMessage;
            } else
            {
                viewModel.GetDwgsToEdit(System.IO.SearchOption.TopDirectoryOnly);
                drawingList.ItemsSource = viewModel.DwgsToEdit.ToList();
                statusBar.Text = viewModel.StatusMessage;
            }
        }

        private void GetReferences_Click(object sender, RoutedEventArgs e)
        {
            if (GetNestedXrefs.IsChecked == true)
            {
                viewModel.GetRefsToEdit(true);
            } else
            {
                viewModel.GetRefsToEdit(false);
            }
            referenceList.ItemsSource = viewModel.RefsToEdit.ToList();
            tabReferences.IsEnabled = true;
            tabControl.SelectedIndex = 1;
            statusBar.Text = viewModel.StatusMessage;
        }
        #endregion

        #region TAB 2 LOGIC
        //Tab 2 Logic

        //Button Clicks

        private void buttonApplyChanges_Click(object sender, RoutedEventArgs e)
        {
            viewModel.ApplyReferenceChanges();
            statusBar.Text = viewModel.StatusMessage;
        }

        private void buttonFindReplace_Click(object sender, RoutedEventArgs e)
        {
            viewModel.FindReplaceReferences();
            statusBar.Text = viewModel.StatusMessage;
        }

        //Right Click Methods

        private void rightclickEditSelectedPaths_Click(object sender, RoutedEventArgs e)
        {
            // The chosen folder becomes the path of every selected reference;
            // ApplyReferenceChanges later appends each xref's own file name when that folder
            // exists relative to the host drawing.
            var dlg = new System.Windows.Forms.FolderBrowserDialog { Description = "Choose a Valid Folder Path" };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string folderPath = dlg.SelectedPath;
                var cellInfos = referenceList.SelectedCells;
                // Several selected cells can belong to one row, which only sets the same reference
                // more than once.
                foreach (var cellInfo in cellInfos)
                {
                    var reference = (DrawingReference)cellInfo.Item;
                    reference.DrawingPath = folderPath;
                }
            }
            dlg.Dispose();

        }

        private void rightclickEditSelectedReferenceNames_Click(object sender, RoutedEventArgs e)
        {
            string referenceName = Tools.PromptUserString("New name for the selected references");
            // An empty or null answer leaves every selected name unchanged.
            if (!string.IsNullOrEmpty(referenceName))
            {
                foreach (var cellInfo in referenceList.SelectedCells)
                {
                    ((DrawingReference)cellInfo.Item).ReferenceName = referenceName;
                }
            }
            statusBar.Text = viewModel.StatusMessage;
        }
        #endregion

    }

}
