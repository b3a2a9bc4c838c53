/*
 * Code-behind for a WPF panel that leads the user through a stage-storage calculation in a fixed
 * order. The steps are: pick a basin polyline, choose a surface (from the combo or by picking it
 * in the model), set the interval, generate under a name, read the table data, and then copy or
 * insert the results. All data lives in one view model, which the handlers call and then mirror
 * into the status texts. Each step enables the stack panel for the next one, so later steps stay
 * disabled until earlier ones succeed. A new polyline pick replaces the view model and resets the
 * panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.GraphicsSystem;
using AutodesAutoCAD = Autodesk.AutoCAD;
using AutoCAD2022 = Autodesk.AutoCAD.ApplicationServices.Application;
using Civil = Autodesk.Civil.ApplicationServices;

namespace CeeThreeDeeFree.CalcStageStorage
{
    /// <summary>
    /// Interaction logic for CalcStageStorageUserControl.xaml
    /// </summary>
    public partial class CalcStageStorageUserControl : UserControl
    {
        /// <summary>
        /// Shared by every handler. It holds the polyline, surface, intervals and results between
        /// clicks.
        /// </summary>
        private CalcStageStorageViewModel viewModel;
        public CalcStageStorageUserControl()
        {
            viewModel = new CalcStageStorageViewModel();
            InitializeComponent();
            // The status bar exists only after InitializeComponent has built the XAML tree, so the
            // initial message is copied afterwards.
            textStatusBar.Text = viewModel.StatusMessage;
        }

        #region "COMBOBOX/BUTTON CLICK & TEXTCHANGED EVENTS"
        private void buttonPickBasinPolyline_Click(object sender, RoutedEventArgs e)
        {
            // A fresh view model drops the previous polyline, surface, intervals and results, so
            // nothing from an earlier run leaks into this one.
            viewModel = new CalcStageStorageViewModel();            
            resetAllButtons();
            viewModel.GetBasinPolyline();
            textPolylineStatus.Text = viewModel.StatusMessage;
            textStatusBar.Text = viewModel.StatusMessage;
            textboxPolylineElevationOverride.Text = viewModel.BasinPolylineElevationOverride.ToString();

            // When no polyline was picked, the override and surface steps stay disabled from the
            // reset above.
            if(viewModel.BasinPolyline != null)
            {
                stackOverrideElevation.IsEnabled = true;
                stackPickBasinSurface.IsEnabled = true;                
                // Combo indexes line up with TinSurfaces, which is why the selected index is
                // passed back to the view model.
                comboSurfaceList.ItemsSource = viewModel.TinSurfaces;
            }
        }

        /// <summary>
        /// Run after a surface selection or an elevation override change. It recomputes the basin
        /// min/max on the chosen surface, proposes an interval and builds the ranges. It does
        /// nothing while no surface is selected.
        /// </summary>
        private void ValidateSelectedSurface()
        {
            if (comboSurfaceList.SelectedItem != null)
            {
                viewModel.GetBasinMinMaxElevations(comboSurfaceList.SelectedIndex);
                textPickBasinSurfaceStatus.Text = "Min EL = " + viewModel.BasinMinElevation.ToString() + ", Max EL = " + viewModel.BasinMaxElevation.ToString();
                stackIntervalSelection.IsEnabled = true;
                viewModel.CalculateRecommendedInterval();
                textboxStageStorageInterval.Text = viewModel.StorageInterval.ToString();
                viewModel.CalculateRanges(true);
                // Generation needs at least two levels. With only one level there is no band
                // between elevations to compute.
                stackGenerateStageStorage.IsEnabled = viewModel.StorageIntervals.Count > 1;
                textStatusBar.Text = viewModel.StatusMessage;
                textIntervalStatus.Text = viewModel.StatusMessage;
            }
        }

        private void comboSurfaceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ValidateSelectedSurface();
        }

        private void buttonPickBasinSurface_Click(object sender, RoutedEventArgs e)
        {
            // After the model pick, the surface is matched by ObjectId to its combo index. Setting
            // SelectedIndex raises SelectionChanged, which runs ValidateSelectedSurface. If the
            // surface is not in the list, or that index is already selected, no recompute happens.
            viewModel.PickBasinSurfaceFromModel();
            textStatusBar.Text = viewModel.StatusMessage;
            textPickBasinSurfaceStatus.Text = viewModel.StatusMessage;
            if (viewModel.BasinSurface != null)
            {
                for (int surfaceCount = 0; surfaceCount < viewModel.TinSurfaces.Count; surfaceCount++)
                {
                    if (viewModel.TinSurfaces[surfaceCount].ObjectId == viewModel.BasinSurface.ObjectId)
                    {
                        comboSurfaceList.SelectedIndex = surfaceCount;
                        break;
                    }
                }
            }
        }

        private void buttonGenerateStageStorage_Click(object sender, RoutedEventArgs e)
        {
            Boolean isImperialMode = (Boolean)checkboxImperialMode.IsChecked;
            // With a blank name nothing is generated and no panel changes state. Only the status
            // bar turns red.
            if (textboxStageStorageName.Text != "")
            {
                viewModel.GenerateStageStorage(textboxStageStorageName.Text, isImperialMode);
                textStatusBar.Text = viewModel.StatusMessage;
                textStatusBar.Background = Brushes.Green;
                stackGetTableData.IsEnabled = true;
                // Earlier steps are locked after generation so their inputs cannot drift from what
                // was generated. Only the table-data step is opened.
                stackOverrideElevation.IsEnabled = false;
                stackPickBasinSurface.IsEnabled = false;
                stackIntervalSelection.IsEnabled = false;
                stackGenerateStageStorage.IsEnabled = false;
            } else
            {
                textStatusBar.Text = "Stage Storage Name Can Not be Blank";
                textStatusBar.Background = Brushes.Red;
            }        
        }

        private void buttonGetTableData_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox decides whether the surfaces built during generation are kept. The rows
            // read back are bound to the grid.
            viewModel.GetElevationTableData(checkboxKeepGeneratedSurfaces.IsChecked == true);
            datagridStageStorage.ItemsSource = viewModel.StorageCalcs;
            // Table data is fetched once per run; this button stays enabled only while no rows
            // were read (no legend table yet), else a new polyline pick enables it again.
            buttonGetTableData.IsEnabled = viewModel.StorageCalcs.Count == 0;
            // Copy and insert are enabled even when no rows came back. Copy then does nothing
            // because of its count check.
            buttonCopyResultsToClipboard.IsEnabled = true;
            buttonInsertResultsAsTable.IsEnabled = true;
            textStatusBar.Text = viewModel.StatusMessage;
            textStatusBar.Background = Brushes.Aqua;
        }

        private void buttonCopyResultsToClipboard_Click(object sender, RoutedEventArgs e)
        {            
            if (datagridStageStorage.Items.Count > 0)
            {
                // Selecting every row lets the WPF Copy command put the whole grid on the
                // clipboard. The selection is cleared afterwards so the grid looks unchanged.
                datagridStageStorage.SelectAll();
                ApplicationCommands.Copy.Execute(null, datagridStageStorage);
                datagridStageStorage.UnselectAll();
            }
        }

        private void buttonInsertResultsAsTable_Click(object sender, RoutedEventArgs e)
        {
            // The imperial flag is passed so the inserted table uses the same unit mode as the
            // generation step.
            viewModel.PlaceResultsAsTable(checkboxImperialMode.IsChecked == true);
        }
        #endregion

        /// <summary>
        /// Puts the panel back to its pre-pick state and clears the grid. The Get Table Data button
        /// itself is enabled, but it sits inside the disabled stackGetTableData, so it stays
        /// unusable until generation enables that stack.
        /// </summary>
        private void resetAllButtons()
        {
            buttonGetTableData.IsEnabled = true;
            buttonCopyResultsToClipboard.IsEnabled = false;
            buttonInsertResultsAsTable.IsEnabled = false;
            stackOverrideElevation.IsEnabled = false;
            stackPickBasinSurface.IsEnabled = false;
            stackIntervalSelection.IsEnabled = false;
            stackGenerateStageStorage.IsEnabled = false;
            stackOverrideElevation.IsEnabled = false;
            stackPickBasinSurface.IsEnabled = false;
            stackGetTableData.IsEnabled = false;
            textStatusBar.Background = Brushes.Gray;
            datagridStageStorage.ItemsSource = "";
        }
        
        private void comboSurfaceList_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }

        private void textboxStageStorageInterval_LostFocus(object sender, RoutedEventArgs e)
        {
            double newInterval;
            // Text that does not parse is ignored and left as typed, and the previous interval
            // stays in use.
            if (Double.TryParse(textboxStageStorageInterval.Text, out newInterval))
            {
                viewModel.StorageInterval = newInterval;
                viewModel.CalculateRanges(true);
                // If the new interval gives fewer than two levels, generation is turned off and the
                // status says why.
                stackGenerateStageStorage.IsEnabled = viewModel.StorageIntervals.Count > 1;
                textStatusBar.Text = viewModel.StatusMessage;
                textIntervalStatus.Text = viewModel.StatusMessage;
            }
        }

        private void textboxPolylineElevationOverride_LostFocus(object sender, RoutedEventArgs e)
        {
            double newElevation;
            if(Double.TryParse(textboxPolylineElevationOverride.Text, out newElevation))
            {
                // An unchanged value skips the recompute. A changed value re-runs the surface
                // validation, which only does work when a surface is selected.
                if (viewModel.BasinPolylineElevationOverride != newElevation)
                {
                    viewModel.BasinPolylineElevationOverride = newElevation;
                    ValidateSelectedSurface();
                }
            } else
            {
                // Unparsable input is replaced with the current override, so the box never shows a
                // value the view model is not using.
                textboxPolylineElevationOverride.Text = viewModel.BasinPolylineElevationOverride.ToString();
            }
        }
    }
}
