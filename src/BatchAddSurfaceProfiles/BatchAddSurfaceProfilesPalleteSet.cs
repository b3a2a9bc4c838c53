/*
 * Defines the dockable AutoCAD palette set for batch adding surface profiles, and adds the WPF
 * user control to it as its one visual.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Media;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.AutoCAD.Windows;


namespace CeeThreeDeeFree.BatchAddSurfaceProfiles
{
    public class BatchAddSurfaceProfilesPalleteSet : PaletteSet
    {
        /// <summary>
        /// The fixed GUID identifies this palette, so AutoCAD can restore its saved size, docking
        /// and visibility; changing it loses those settings.
        /// </summary>
        public BatchAddSurfaceProfilesPalleteSet() : base("Batch Add Surface Profiles", "CTD_BATCHADDSURFACEPROFILES", new Guid("{88E80C97-BA50-4347-8D40-063EECF904C1}"))
        {
            this.Style = PaletteSetStyles.ShowPropertiesMenu | PaletteSetStyles.ShowAutoHideButton | PaletteSetStyles.ShowCloseButton;

            // Sizes are in pixels, 800 wide by 300 high.
            this.MinimumSize = new System.Drawing.Size(800, 300);
            this.AddVisual("Batch Add Surface Profiles", new BatchAddSurfaceProfilesUserControl());
        }
    }
}
