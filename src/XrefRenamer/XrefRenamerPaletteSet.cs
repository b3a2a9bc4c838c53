/*
 * Defines a dockable AutoCAD palette set titled Xref Renamer Palette, linked to the
 * CTD_DWGXREFREPATHER command and to a fixed GUID that lets AutoCAD keep its layout between
 * sessions.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.DatabaseServices;
using System.Drawing;
using System;

namespace CeeThreeDeeFree.XrefRenamer
{
    public class XrefRenamerPaletteSet : PaletteSet
    {
        public XrefRenamerPaletteSet()
              : base("Xref Renamer Palette",
                     "CTD_DWGXREFREPATHER",
                     new Guid("{1E20F389-33C1-421F-81CB-B3D413E5B05D}"))
        {
            this.Style = PaletteSetStyles.ShowPropertiesMenu | PaletteSetStyles.ShowAutoHideButton | PaletteSetStyles.ShowCloseButton;
            this.MinimumSize = new Size(250, 150);
            // Hosts a new XrefRenamerUserControl as its only tab, labelled Hello.
            this.AddVisual("Hello", new XrefRenamerUserControl());
        }

    }
}
