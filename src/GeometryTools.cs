using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;

namespace CeeThreeDeeFree
{
    class GeometryTools : Tools
    {
        /// <summary>
        /// Joins user-picked line-like objects one by one into a single 3D polyline, then asks
        /// whether to close it.
        /// </summary>
        public void lineConnector()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            Polyline3d newPolyline = null;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                Polyline3d selected1 = Tools.PromptUserPolylineAll("Choose a line based object to start (Polyline,3D Polyline,Line,Feature Line,Alignment");
                // Returning inside the using disposes the transaction without committing.
                if (selected1 == null) { return; }
                while (true)
                {
                    Polyline3d selected2 = Tools.PromptUserPolylineAll("Choose a ANOTHER object to join to the first object (Polyline,3D Polyline,Line,Feature Line,Alignment");
                    if(selected2 == null) {break; }
                    // The first join combines the two picks. Later joins extend the result so far.
                    // Picking nothing ends the loop.
                    if(newPolyline == null){ newPolyline = Tools.JoinPolyline3dBridge(selected1, selected2);}
                    else
                    {
                        newPolyline = Tools.JoinPolyline3dBridge(newPolyline, selected2);
                    }
                    // Queued so each join is drawn before the next prompt.
                    trans.TransactionManager.QueueForGraphicsFlush();
                }
                if (newPolyline != null)
                {
                    // Ask the user if they would like to close the polyline
                    PromptKeywordOptions pko = new PromptKeywordOptions("\nDo you want to close the resultant polyline? ");
                    pko.Keywords.Add("Y");
                    pko.Keywords.Add("N");
                    pko.Keywords.Default = "N";
                    // AllowNone is false, so pressing Enter does not pick the default N.
                    pko.AllowNone = false;

                    PromptResult dr = ed.GetKeywords(pko);
                    // Cancelling here returns without commit, so the transaction is disposed
                    // uncommitted and whatever changes it holds are discarded.
                    if (dr.Status != PromptStatus.OK) return;
                    // Close or not, according to the user's response
                    if (dr.StringResult == "Y")
                    {
                        newPolyline.Closed = true;
                        ed.WriteMessage("\nPolyline closed.");
                    }
                    else
                    {
                        ed.WriteMessage("\nPolyline not closed.");
                    }
                }
                trans.Commit();
            }
        }
    }
}
