/*
 * Builds a dockable AutoCAD palette set with a fixed GUID. The palette has close, auto-hide and
 * properties-menu buttons and a minimum size, and it hosts one stage-storage user control as its
 * only tab.
 */
namespace CeeThreeDeeFree.CalcStageStorage
{
    using Autodesk.AutoCAD.Windows;
    using System.Drawing;
    public class CalcStageStoragePalleteSet : PaletteSet
    {
        public CalcStageStoragePalleteSet()
            : base("Calculate Stage Storage", "CTD_CALCULATESTAGESTORAGE", new System.Guid("{1CFE18B1-67B9-421B-AB3A-256961ED4A31}"))
        {
            Style = PaletteSetStyles.ShowCloseButton |
                    PaletteSetStyles.ShowAutoHideButton |
                    PaletteSetStyles.ShowPropertiesMenu;
            MinimumSize = new Size(1200, 800);   //width x height            
            // The tab title and the palette title share the same text.
            AddVisual("Calculate Stage Storage", new CalcStageStorageUserControl());
        }
    }
}
