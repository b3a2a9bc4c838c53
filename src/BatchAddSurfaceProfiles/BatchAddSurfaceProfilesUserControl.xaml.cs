/*
 * Connects a WPF panel to a view model it creates itself: the two grids, the profile style column
 * and the view style list are filled from the view model's collections. Each button runs one view
 * model method and then refreshes the status bar. The check box and the chosen view style's index
 * are read when the button is clicked and passed in. The offset text box writes to the view model
 * only when it loses focus. After an insertion point is picked, the status bar shows that point
 * instead of the view model's message.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CeeThreeDeeFree.BatchAddSurfaceProfiles
{
    /// <summary>
    /// Interaction logic for BatchAddSurfaceProfilesUserControl.xaml
    /// </summary>
    public partial class BatchAddSurfaceProfilesUserControl : UserControl
    {
        /// <summary>
        /// The view model writes its status without notifying, so the status bar is copied
        /// from it after each action.
        /// </summary>
        private BatchAddSurfaceProfilesViewModel viewModel;

        public BatchAddSurfaceProfilesUserControl()
        {
            viewModel = new BatchAddSurfaceProfilesViewModel();
            InitializeComponent();
            datagridAlignments.ItemsSource = viewModel.AlignmentsToAdd;
            datagridProfiles.ItemsSource = viewModel.ProfilesToAdd;
            columnProfileStyle.ItemsSource = viewModel.ProfileStyles;
            comboProfileViewStyle.ItemsSource = viewModel.ProfileViewStyles;
            // Selects the first view style so that the create button passes a style index even if
            // the user never opens the list.
            comboProfileViewStyle.SelectedIndex = 0;
            textboxProfileViewOffset.Text = viewModel.ProfileViewOffset.ToString();
            textStatusBar.Text = viewModel.StatusMessage;
        }

        private void buttonCreateSurfaceProfiles_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing it with true makes an indeterminate
            // (null) box count as unchecked.
            viewModel.CreateSurfaceProfiles(checkboxPreventDuplicates.IsChecked == true);
            textStatusBar.Text = viewModel.StatusMessage;
        }

        private void buttonPickInsertionPoint_Click(object sender, RoutedEventArgs e)
        {
            viewModel.GetProfilesViewInsertionPoint();
            textStatusBar.Text = "Profile views insert at " + viewModel.ProfileViewInsertionPoint.ToString();
        }

        private void buttonCreateProfileViews_Click(object sender, RoutedEventArgs e)
        {
            viewModel.CreateMultipleProfileViews(comboProfileViewStyle.SelectedIndex);
            textStatusBar.Text = viewModel.StatusMessage;
        }

        private void textboxProfileViewOffset_LostFocus(object sender, RoutedEventArgs e)
        {
            double newOffset;
            // Text that is not a number is put back to the offset in use.
            if (Double.TryParse(textboxProfileViewOffset.Text, out newOffset))
            {
                viewModel.ProfileViewOffset = newOffset;
            }
            else
            {
                textboxProfileViewOffset.Text = viewModel.ProfileViewOffset.ToString();
            }
        }
    }
}
