/*
 * Shows statistics for the active drawing's surfaces in a grid. The grid is filled when the
 * control is built, when the refresh button is pressed and whenever another drawing becomes
 * active. Each refresh reads the surfaces through a view model and points the grid's ItemsSource
 * at that view model's list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Autodesk.AutoCAD.ApplicationServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
namespace CeeThreeDeeFree.SurfaceStats
{
    /// <summary>
    /// Interaction logic for SurfaceStatsUserControl.xaml
    /// </summary>
    public partial class SurfaceStatsUserControl : UserControl
    {
        private SurfaceStatsViewModel SurfaceDataViewModel;

        public SurfaceStatsUserControl()
        {

            // The view model's constructor already reads the active drawing's surfaces, so the
            // grid has rows as soon as it is bound below.
            SurfaceDataViewModel = new SurfaceStatsViewModel();
            

            InitializeComponent();
            AddDocColEvent();
            DataGridView.ItemsSource = SurfaceDataViewModel.SurfaceList;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SurfaceDataViewModel.GetSurfaceData();
            DataGridView.ItemsSource = SurfaceDataViewModel.SurfaceList;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            DataGridView.SelectAll();

        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        // event handling methods    
        public void AddDocColEvent()
        {
            Application.DocumentManager.DocumentActivated += docColDocAct;
        }

        /// <summary>
        /// The document manager holds the handler, and with it this control, until this method
        /// detaches it.
        /// </summary>
        public void RemoveDocColEvent()
        {
            Application.DocumentManager.DocumentActivated -= docColDocAct;
        }


        public void docColDocAct(Object senderObj, DocumentCollectionEventArgs docColDocActEvtArgs)
        {
            // A fresh view model is bound here while the SurfaceDataViewModel field keeps the
            // earlier one, so Button_Click refreshes that earlier instance.
            SurfaceStatsViewModel refreshedViewModel = new SurfaceStatsViewModel();
            refreshedViewModel.GetSurfaceData();
            DataGridView.ItemsSource = refreshedViewModel.SurfaceList;
        }
    }
}
