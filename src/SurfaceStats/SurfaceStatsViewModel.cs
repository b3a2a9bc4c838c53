/*
 * Collects statistics for the TIN and TIN volume surfaces of the active Civil 3D drawing into a
 * list of SurfaceResult rows for the statistics grid. The constructor reads the drawing at once,
 * and GetSurfaceData can be called again to rebuild the list from whatever drawing is active then.
 * All surfaces are read inside one transaction. A surface whose data can't be read is reported on
 * the command line and left out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.AutoCAD;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.ApplicationServices;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;

namespace CeeThreeDeeFree.SurfaceStats
{
    public class SurfaceStatsViewModel : INotifyPropertyChanged
    {
        private List<CeeThreeDeeFree.Model.SurfaceResult> surfaceList;
        private string appVersion;

        /// <summary>
        /// GetSurfaceData assigns the backing field rather than this setter, so rebuilding the list
        /// raises no PropertyChanged and callers rebind the grid to SurfaceList themselves.
        /// </summary>
        public List<CeeThreeDeeFree.Model.SurfaceResult> SurfaceList
        {
            get { return surfaceList; }
            set { surfaceList = value; NotifyPropertyChanged("SurfaceList"); }
        }

        public string AppVersion
        {
            get { return appVersion; }
            set { appVersion = value; }
        }

        public SurfaceStatsViewModel()
        {
            this.GetSurfaceData();
        }
        public void GetSurfaceData()
        {
            // get the current drawing, database and editor
            Document doc = Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = CivilApplication.ActiveDocument;
            Database db = doc.Database;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // get all the surface ids in the drawing
            ObjectIdCollection surfaceIds;

            //containers
            surfaceList = new List<CeeThreeDeeFree.Model.SurfaceResult>();

            //get surfaces
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // ObjectId.GetObject works through the top transaction, which is why the surfaces
                // are opened inside this using block; the transaction only reads and is never
                // committed.
                surfaceIds = civDoc.GetSurfaceIds();
                foreach (ObjectId surfaceId in surfaceIds)
                {
                    var dBObj = (Autodesk.Civil.DatabaseServices.Surface)surfaceId.GetObject(OpenMode.ForRead);

                    //start Tin Surface Logic
                    if (dBObj.GetType() == typeof(Autodesk.Civil.DatabaseServices.TinSurface))
                    {
                        try
                        {
                            TinSurface tinSurface = (TinSurface)surfaceId.GetObject(OpenMode.ForRead);
                            //has edits or operations 
                            if (tinSurface.Operations.Count > 0)
                            {

                                Model.SurfaceResult tinSurfaceResult = new Model.SurfaceResult(surfaceId, tinSurface.Name, typeof(TinSurface),
                                tinSurface.GetGeneralProperties(), tinSurface.GetTinProperties(), tinSurface.GetTerrainProperties());
                                surfaceList.Add(tinSurfaceResult);
                            }
                            else
                            {
                                Model.SurfaceResult tinSurfaceResult = new Model.SurfaceResult(surfaceId, tinSurface.Name, typeof(TinSurface),
                                tinSurface.GetGeneralProperties(), tinSurface.GetTinProperties(), tinSurface.GetTerrainProperties());
                                surfaceList.Add(tinSurfaceResult);
                            }
                        }
                        catch (Autodesk.AutoCAD.Runtime.Exception ex)
                        {
                            // Only AutoCAD runtime exceptions are caught; the surface is skipped
                            // and the loop goes on with the next id.
                            ed.WriteMessage("SurfaceStats::Failed to get tin surface data: " + ex);
                        }

                    }

                    //start volume surface logic
                    if (dBObj.GetType() == typeof(Autodesk.Civil.DatabaseServices.TinVolumeSurface))
                    {
                        try
                        {
                            TinVolumeSurface tinVolumeSurface = (TinVolumeSurface)surfaceId.GetObject(OpenMode.ForRead);
                            // An out-of-date volume surface still gets a row, with the suffix on
                            // its name and without general, TIN or volume properties, which are
                            // read only for an up-to-date surface.
                            if (tinVolumeSurface.IsOutOfDate)
                            {
                                Model.SurfaceResult volumeSurfaceResult = new Model.SurfaceResult(surfaceId, tinVolumeSurface.Name+"(NEEDS REBUILD)", typeof(TinVolumeSurface));
                                surfaceList.Add(volumeSurfaceResult);
                            } else
                            {
                                Model.SurfaceResult volumeSurfaceResult = new Model.SurfaceResult(surfaceId, tinVolumeSurface.Name , typeof(TinVolumeSurface),
                                tinVolumeSurface.GetGeneralProperties(), tinVolumeSurface.GetTinProperties(), tinVolumeSurface.GetVolumeProperties());
                                surfaceList.Add(volumeSurfaceResult);
                            }
                            
                        }
                        catch (Autodesk.AutoCAD.Runtime.Exception ex)
                        {
                            ed.WriteMessage("SurfaceStats::Failed to get Volume Surface data " + ex);
                        }
                    }
                }
              
                tr.Dispose();
            }
        }
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; the SurfaceList setter is its
        /// only caller.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }        
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
