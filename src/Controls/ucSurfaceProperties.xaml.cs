/*
 * Code-behind for a WPF user control; its layout lives in the XAML, which InitializeComponent
 * loads when the control is constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace CeeThreeDeeFree.Controls
{
    /// <summary>
    /// Interaction logic for ucSurfaceProperties.xaml
    /// </summary>
    public partial class ucSurfaceProperties : UserControl
    {
        public ucSurfaceProperties()
        {
            InitializeComponent();
        }
    }
}
