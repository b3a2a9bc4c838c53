using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;

namespace CeeThreeDeeFree.BatchCreateVolumeSurfaces
{
    /// <summary>
    /// The drawing's TIN surfaces and surface styles that the dialog offers, read when it is
    /// created, and the rows that the dialog hands back.
    /// </summary>
    public class BatchCreateVolumeSurfacesViewModel : Tools
    {
        /// <summary>
        /// One entry per new volume surface: "name,base surface,comparison surface,style,layer".
        /// </summary>
        public List<string> DgnewVSlist = new List<string>();
        public List<string> TinSurfaceNames;
        public List<string> SurfaceStyleNames = new List<string>();

        public BatchCreateVolumeSurfacesViewModel()
        {
            // The same surfaces that Findsurface can find again by name.
            TinSurfaceNames = GetAllTinSurfaces().Select(s => s.Name).ToList();

            foreach (ObjectId id in CivilApplication.ActiveDocument.Styles.SurfaceStyles)
            {
                using (SurfaceStyle style = id.GetObject(OpenMode.ForRead) as SurfaceStyle)
                {
                    SurfaceStyleNames.Add(style.Name);
                }
            }
        }
    }
}
