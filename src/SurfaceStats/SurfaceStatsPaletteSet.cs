/*
 * Builds the dockable palette set that shows the surface statistics control as its single tab.
 */
using System;
using Autodesk.AutoCAD.Windows;
using System.Drawing;

namespace CeeThreeDeeFree.SurfaceStats
{
    public class SurfaceStatsPaletteSet : PaletteSet
    {
        /// <summary>
        /// The Guid identifies this palette set to AutoCAD, which uses it to restore the set's
        /// saved size and docking.
        /// </summary>
        public SurfaceStatsPaletteSet():base("Surface Stats", "CTD_SURFSTATS", new Guid("{1CFE18B1-67B9-421B-AB3A-256961ED4A10}"))
        {
            this.Style = PaletteSetStyles.ShowPropertiesMenu | PaletteSetStyles.ShowAutoHideButton | PaletteSetStyles.ShowCloseButton;
            this.MinimumSize = new Size(1000, 200);
            this.AddVisual("Surface Stats", new SurfaceStatsUserControl());
        }
    }
}
