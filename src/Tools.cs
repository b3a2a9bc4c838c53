/*
 * Static helpers for AutoCAD Civil 3D commands that act on the active document. They create
 * layers, check drawing units, find surfaces and surface styles by name, prompt the user for
 * strings and entities, and build new 3D polylines in model space from 2D polylines, lines,
 * feature lines and alignments. Every method reaches the drawing through MdiActiveDocument or
 * CivilApplication.ActiveDocument, and the methods share no state. Methods that change the drawing
 * start their own transaction and commit it; inside a caller's transaction these are nested and
 * take effect only when the outer one commits. PromptUserPolylineAll hands the picked entity to
 * the matching Convert method, and JoinPolyline3dBridge merges two 3D polylines into one and
 * erases both inputs.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;

using AcApi = Autodesk.AutoCAD.ApplicationServices;
using AcDb = Autodesk.AutoCAD.DatabaseServices;
using AcGe = Autodesk.AutoCAD.Geometry;
using AcRt = Autodesk.AutoCAD.Runtime;

using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

using AeccApi = Autodesk.Civil.ApplicationServices;
using AeccDb = Autodesk.Civil.DatabaseServices;
namespace CeeThreeDeeFree
{
    /// <summary>
    /// Holds only static methods and no instance state, so each call works on whatever document is
    /// active at that moment.
    /// </summary>
    public class Tools
    {
        /// <summary>
        /// Makes sure a layer with the given name exists in the active drawing's layer table and
        /// returns that name, whether the layer was created now or was already there.
        /// </summary>
        public static string CreateLayer(string NewLayer)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database DwgDatabase = doc.Database;

            using (Transaction ActiveTransaction = DwgDatabase.TransactionManager.StartTransaction())
            {
                // Check to see if there is a layer with the specified name
                LayerTable layerTable = ActiveTransaction.GetObject(DwgDatabase.LayerTableId,
                                                                    AcDb.OpenMode.ForRead) as AcDb.LayerTable;
                string layerName = NewLayer;
                // The lookup is by name only, so an existing layer keeps its current properties
                // and nothing is written; committing a transaction that only read objects changes
                // nothing in the drawing.
                if (!layerTable.Has(layerName))
                {
                    // If not, create one.
                    LayerTableRecord newLayer = new LayerTableRecord();
                    newLayer.Name = layerName;
                    // The table is only upgraded to write when a record must be added, so an
                    // existing layer needs no write access. Inside a caller's transaction the table
                    // stays open for write after an earlier call, and is not upgraded again.
                    if (!layerTable.IsWriteEnabled) layerTable.UpgradeOpen();
                    layerTable.Add(newLayer);
                    // A new record must be registered with the transaction after it is added to
                    // the table, or it is not committed with it.
                    ActiveTransaction.AddNewlyCreatedDBObject(newLayer, true);
                }
                ActiveTransaction.Commit();
                // The name passed in is returned as it is, so callers can use the result directly
                // as an entity's layer name.
                return layerName;
            }
        }

        /// <summary>
        /// Reports whether the Civil 3D drawing settings give the drawing units as feet. Only the
        /// Civil document settings are read; the AutoCAD database is fetched but plays no part in
        /// the result.
        /// </summary>
        public static bool DrawingImperialCheck()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database DwgDatabase = doc.Database;
            CivilDocument civDoc = CivilApplication.ActiveDocument;
            Autodesk.Civil.Settings.DrawingUnitType drawingUnitType = civDoc.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits;
            // Only DrawingUnitType.Feet gives true; every other unit value gives false, so callers
            // treat anything but feet as non-imperial.
            if (drawingUnitType == Autodesk.Civil.Settings.DrawingUnitType.Feet)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Looks up a surface style by name among all styles in the Civil document and returns its
        /// ObjectId. No transaction is started here, so the style objects are opened through
        /// whatever transaction the caller already has open.
        /// </summary>
        public static AcDb.ObjectId Findsurfacestyle(string stylename)
        {
            AcDb.ObjectId SurfaceStyleId;
            SurfaceStyleId = new ObjectId();

            IList ids = new ArrayList();
            CivilDocument civDoc = CivilApplication.ActiveDocument;

            ids = civDoc.Styles.SurfaceStyles.ToList();

            foreach (ObjectId id in ids)
            {
                // ObjectId.GetObject opens through the database's top transaction, so this call
                // needs a transaction to be active when the method runs.
                SurfaceStyle Sstyle = id.GetObject(OpenMode.ForRead) as SurfaceStyle;
                string styleName = Sstyle.Name;
                // string.Equals here is an ordinal, case-sensitive comparison, and the loop never
                // breaks, so if two styles share the name the last one in the list is returned.
                if (styleName.Equals(stylename))
                {
                    SurfaceStyleId = Sstyle.ObjectId;
                }
                Sstyle.Dispose();
            }
            // When no style matches, the default ObjectId built above is returned, which is the
            // null id; callers should check IsNull before opening it.
            return SurfaceStyleId;
        }


        /// <summary>
        /// Finds a non-volume surface by exact name among all surfaces in the Civil document and
        /// returns its ObjectId, or the null id when none matches.
        /// </summary>
        public static ObjectId Findsurface(string surfname)
        {
            using (Transaction ts = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                ObjectId surfaceid;

                surfaceid = new ObjectId();

                CivilDocument civDoc = CivilApplication.ActiveDocument;

                ObjectIdCollection surfids = civDoc.GetSurfaceIds();

                foreach (ObjectId id in surfids)
                {
                    // id.GetObject opens through the top transaction, which is ts here unless the
                    // caller already has one open. The using block disposes each surface wrapper
                    // after its name is read.
                    using (AeccDb.Surface surf = id.GetObject(OpenMode.ForRead) as AeccDb.Surface)
                    {
                        bool isvol = surf.IsVolumeSurface;
                        // Volume surfaces are skipped, so a volume surface that happens to carry
                        // the requested name is never returned.
                        if (!isvol)
                        {
                            string surfacename = surf.Name;
                            // Ordinal, case-sensitive match with no break: with duplicate names
                            // among non-volume surfaces, the last one in the id collection wins.
                            if (surfacename.Equals(surfname))
                            {
                                surfaceid = surf.ObjectId;
                            }
                        }
                    }
                }

                // Only reads happen in this transaction; committing just closes the opened
                // surfaces.
                ts.Commit();

                return surfaceid;
            }
        }


        /// <summary>
        /// Asks the user for one line of text on the command line and returns it.
        /// </summary>
        public static string PromptUserString(string requestText)
        {
            // Prompt for the string
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // The prompt starts on a fresh command line and ends with a colon, for example
            // "\nSurface name: " for the request text "Surface name".
            PromptStringOptions pso = new PromptStringOptions("\n" + requestText + ": ");

            // Allow spaces in the input
            pso.AllowSpaces = true;

            PromptResult pr = doc.Editor.GetString(pso);
            
            // The prompt status is not looked at; the caller gets whatever StringResult the editor
            // returns, including when the user cancels.
            return pr.StringResult;
        }



        /// <summary>
        /// Lets the user pick an entity of the given Civil or AutoCAD type, or press Enter to take
        /// the list option. The type's .NET class name appears in both the prompt and the reject
        /// message.
        /// </summary>
        public static AcDb.ObjectId GetSurfaceFromList(System.Type surfaceType)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database DwgDatabase = doc.Database;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

            PromptEntityOptions opts = new PromptEntityOptions("\nSelect a " + surfaceType.Name + " or [Enter to pick from a list] : ");
            // With exactMatch set to true the editor accepts only objects of exactly this class,
            // not subclasses; any other pick shows the reject message and the prompt repeats.
            opts.AddAllowedClass(surfaceType, true);
            opts.SetRejectMessage("\nIncorrect Type selected object must be a " + surfaceType.Name);
            opts.Keywords.Add("Enter List");
            // Making "Enter" the default keyword means a bare Enter comes back as a keyword result
            // with StringResult "Enter" rather than as a cancel or empty status.
            opts.Keywords.Default = "Enter";
            // The prompt text already describes the Enter option, so the keyword list is not
            // appended to it a second time.
            opts.AppendKeywordsToMessage = false;
            PromptEntityResult res = ed.GetEntity(opts);

            if (res.Status == PromptStatus.OK)
            {
                return res.ObjectId;
            }
            else if (res.Status == PromptStatus.Keyword)
            {
                // The Enter branch returns the ObjectId carried by the keyword result rather than
                // a picked entity, so the list selection itself is left to the caller.
                if (res.StringResult == "Enter")
                {
                    return res.ObjectId;
                }
                else
                {
                    // Any other keyword, and every status other than OK or Keyword, such as
                    // Cancel, prints the same message and returns ObjectId.Null.
                    ed.WriteMessage("\nInvalid pick or cancelled");
                    return ObjectId.Null;
                }
            }
            else
            {
                ed.WriteMessage("\nInvalid pick or cancelled");
                return ObjectId.Null;
            }
        }

        /// <summary>
        /// Prompts for a TIN surface and returns it opened for read, or null when the user does not
        /// pick one. Picks of any other class are rejected by the editor and the prompt repeats.
        /// </summary>
        public static TinSurface PickTinSurface(string requesttext)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database DwgDatabase = doc.Database;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            PromptEntityOptions opts = new PromptEntityOptions("\n" + requesttext + ": ");
            opts.SetRejectMessage("\nThe selected object is not a tin Surface.");

            // Add allowed Classes (types)
            opts.AddAllowedClass(typeof(TinSurface), true);

            // Finally run the PromptEntityOptions method
            PromptEntityResult res = ed.GetEntity(opts);

            // Every status other than OK, such as Escape, Enter or any error, falls to the null
            // return, so callers must check for null before using the result.
            if (res.Status == PromptStatus.OK)
            {
                // Start a transaction and return the selected tin surface
                using (Transaction tr = DwgDatabase.TransactionManager.StartTransaction())
                {
                    // The id is already filtered to a TIN surface by the allowed-class list, so
                    // the as cast is expected to succeed here.
                    TinSurface tinsurface = tr.GetObject(res.ObjectId, OpenMode.ForRead) as TinSurface;
                    tr.Commit();
                    return tinsurface;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same prompt-and-open pattern as PickTinSurface, filtered to legend tables; it returns
        /// null when the prompt ends without an OK pick.
        /// </summary>
        public static LegendTable PickLegendTable(string requesttext)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database DwgDatabase = doc.Database;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            PromptEntityOptions opts = new PromptEntityOptions("\n" + requesttext + ": ");
            opts.SetRejectMessage("\nThe selected object is not a legend table.");

            // Add allowed Classes (types)
            opts.AddAllowedClass(typeof(LegendTable), true);

            // Finally run the PromptEntityOptions method
            PromptEntityResult res = ed.GetEntity(opts);

            if (res.Status == PromptStatus.OK)
            {
                // Start a transaction and return the selected legend table
                using (Transaction tr = DwgDatabase.TransactionManager.StartTransaction())
                {
                    LegendTable legendtable = tr.GetObject(res.ObjectId, OpenMode.ForRead) as LegendTable;
                    tr.Commit();
                    return legendtable;
                }
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Same prompt-and-open pattern, filtered by the Civil Surface class instead of one
        /// concrete surface type. It returns null on any non-OK prompt status.
        /// </summary>
        public static AeccDb.Surface PickAnySurface(string requesttext)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = CivilApplication.ActiveDocument;
            Database DwgDatabase = doc.Database;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            PromptEntityOptions opts = new PromptEntityOptions("\n" + requesttext + ": ");
            opts.SetRejectMessage("\nThe selected object is not a Surface.");

            // Add allowed Classes (types)
            opts.AddAllowedClass(typeof(AeccDb.Surface), true);

            // Finally run the PromptEntityOptions method
            PromptEntityResult res = ed.GetEntity(opts);

            if (res.Status == PromptStatus.OK)
            {
                // Start a transaction and return the selected surface
                using (Transaction tr = DwgDatabase.TransactionManager.StartTransaction())
                {
                    AeccDb.Surface surface = tr.GetObject(res.ObjectId, OpenMode.ForRead) as AeccDb.Surface;
                    tr.Commit();
                    return surface;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Collects every TIN surface in the Civil document, sorted by name. Other surface kinds
        /// returned by GetSurfaceIds are left out.
        /// </summary>
        public static List<AeccDb.TinSurface> GetAllTinSurfaces()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = CivilApplication.ActiveDocument;
            Database dwgDatabase = doc.Database;
            List<AeccDb.TinSurface> TinSurfaceList = new List<AeccDb.TinSurface>();
            IList surfaceids = new ArrayList();
            surfaceids = civDoc.GetSurfaceIds(); 

            Transaction ts = dwgDatabase.TransactionManager.StartTransaction();
            // The transaction is disposed without Commit, which aborts it; nothing is modified
            // inside it, so no drawing change is lost.
            using (ts)
            {
                foreach (ObjectId id in surfaceids)
                {
                    AeccDb.Surface surface = ts.GetObject(id, OpenMode.ForRead) as AeccDb.Surface;
                    
                    // An exact GetType comparison rather than an is test, so only objects whose
                    // runtime class is exactly TinSurface are kept and subclasses are not.
                    if (surface.GetType() == typeof(AeccDb.TinSurface))
                    {
                        AeccDb.TinSurface tinsurface = ts.GetObject(id, OpenMode.ForRead) as AeccDb.TinSurface;
                        TinSurfaceList.Add(tinsurface);
                    }
                }
            }

            // string.CompareTo is a culture-sensitive comparison, so for example "Existing" sorts
            // before "proposed" regardless of letter case.
            TinSurfaceList.Sort((x, y) => x.Name.CompareTo(y.Name));

            return TinSurfaceList;
        }

        /// <summary>
        /// Returns the lowest and highest Z of the TIN vertices that lie inside the polyline, with
        /// the boundary elevation able to raise the maximum. The polyline must be
        /// database-resident, because it is passed to the surface by its ObjectId.
        /// </summary>
        public static Tuple<double, double> SurfaceMinMaxElevationsInPolyline(AeccDb.TinSurface tinSurface, AcDb.Polyline polyline, double polylineElevationOverride = -99999)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = CivilApplication.ActiveDocument;
            Database dwgDatabase = doc.Database;

            // Create ObjectIdCollection to hold the surface template boundary
            ObjectIdCollection boundary = new ObjectIdCollection();
            // GetVerticesInsidePolylines takes boundaries as a collection of ids; only this one
            // polyline is used.
            boundary.Add(polyline.ObjectId);

            // Save the bottom values of the min max values
            double min = 9999999.0;
            // These start values are outside normal elevations so the first vertex replaces both.
            // If no vertex falls inside the boundary, min comes back as 9999999.0 and max as the
            // larger of -9999999.0 and the boundary elevation.
            double max = -9999999.0;

            // use the override elevation for the boundary if one is given
            double elevation = polyline.Elevation;
            // The default -99999 marks "no override": any value above it replaces the polyline's
            // own Elevation, while -99999 or anything lower keeps polyline.Elevation.
            if (polylineElevationOverride > -99999.0)
            {
                elevation = polylineElevationOverride;
            }

            // Get the vertices
            Transaction ts = dwgDatabase.TransactionManager.StartTransaction();
            using (ts)
            {
                // The surface is reopened by id inside this transaction, so the vertex query runs
                // on an object opened here rather than on the caller's copy. The transaction is
                // aborted on dispose, which is harmless because only reads happen.
                AeccDb.TinSurface surf = ts.GetObject(tinSurface.ObjectId, OpenMode.ForRead) as AeccDb.TinSurface;

                TinSurfaceVertex[] vertices = surf.GetVerticesInsidePolylines(boundary);
                foreach (var vrt in vertices)
                {
                    if (vrt.Location.Z < min)
                    {
                        min = vrt.Location.Z;
                    }
                    if (vrt.Location.Z > max)
                    {
                        max = vrt.Location.Z;
                    }
                }

                // compare the elevations and use the boundary elevation if it's higher.
                if (elevation > max)
                    max = elevation;
            }
            // Example: vertices inside at Z 100.2, 103.5 and 104.7 with a polyline elevation of
            // 106.0 give (100.2, 106.0); the boundary elevation can raise max but never lowers
            // min.
            return new Tuple<double, double>(min, max);
        }

        /// <summary>
        /// Treats a lightweight polyline as closed when its first and last vertices lie within 1.0
        /// drawing unit of each other in plan. The Closed property is not consulted, so a polyline
        /// flagged closed whose ends are far apart returns false.
        /// </summary>
        public static bool CheckPolylineClosed(Polyline checkpoly)
        {
            // check if the selected polyline is closed
            int lastpoint = checkpoly.NumberOfVertices - 1;
            // Get the first vertex
            Point2d firstpoint = checkpoly.GetPoint2dAt(0);
            // Get the last vertex
            Point2d endpoint = checkpoly.GetPoint2dAt(lastpoint);
            double distance = firstpoint.GetDistanceTo(endpoint);

            // Example: a first vertex at (0,0) and a last at (0.5,0.5) are 0.707 apart, so the
            // result is true. A single-vertex polyline compares the vertex with itself, giving 0
            // and so true. The 1.0 limit is in drawing units, whether feet or meters.
            if (distance < 1.0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Prompts for a lightweight (2D) polyline and returns it opened for read, or null when the
        /// prompt ends without an OK pick.
        /// </summary>
        public static AcDb.Polyline PromptUserPolyline(string requesttext)
        {
            // Prompt for the entity selection
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database dwgDatabase = doc.Database;
            PromptEntityOptions opts = new PromptEntityOptions("\n" + requesttext + ": ");
            opts.SetRejectMessage("\nThe selected object is not a Polyline.");

            // Add allowed Classes (types)
            opts.AddAllowedClass(typeof(AcDb.Polyline), true);

            // Finally run the PromptEntityOptions method
            PromptEntityResult res = ed.GetEntity(opts);

            if (res.Status == PromptStatus.OK)
            {
                // Start a transaction and return the selected polyline
                using (Transaction tr = dwgDatabase.TransactionManager.StartTransaction())
                {
                    AcDb.Polyline poly = tr.GetObject(res.ObjectId, OpenMode.ForRead) as AcDb.Polyline;
                    tr.Commit();
                    return poly;
                }
            }
            else
            {
                return null;
            }
        }



        /// <summary>
        /// Lets the user pick any of five linear object kinds and returns the result as a 3D
        /// polyline. For a 3D polyline pick the original entity comes back; for every other kind a
        /// new 3D polyline is created in model space and the original is left in place.
        /// </summary>
        public static AcDb.Polyline3d PromptUserPolylineAll(string requesttext)
        {
            // Prompt for the entity selection
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database dwgDatabase = doc.Database;
            PromptEntityOptions opts = new PromptEntityOptions("\n" + requesttext + ": ");
            opts.SetRejectMessage("\nThe selected object is not a line based object.");

            // Add allowed Classes (types)
            opts.AddAllowedClass(typeof(AcDb.Polyline), true);
            opts.AddAllowedClass(typeof(AcDb.Polyline3d), true);
            opts.AddAllowedClass(typeof(AcDb.Line), true);
            opts.AddAllowedClass(typeof(AeccDb.FeatureLine), true);
            opts.AddAllowedClass(typeof(AeccDb.Alignment), true);

            // Finally run the PromptEntityOptions method
            PromptEntityResult res = ed.GetEntity(opts);

            if (res.Status == PromptStatus.OK)
            {
                // Start a transaction and return the selected object as a 3d polyline
                using (Transaction tr = dwgDatabase.TransactionManager.StartTransaction())
                {
                    // Dispatch uses the runtime class names of the picked object. These strings
                    // must match exactly; an allowed object whose class name matches none of them
                    // falls to the final branch and returns null.
                    if (res.ObjectId.ObjectClass.Name == "AcDbPolyline")
                    {
                        AcDb.Polyline poly = tr.GetObject(res.ObjectId, OpenMode.ForRead) as AcDb.Polyline;
                        // Each converter starts its own transaction nested inside tr, so the new
                        // entity is kept only because tr is committed afterwards; aborting tr
                        // would roll it back.
                        AcDb.Polyline3d poly3d = ConvertPolylineToPolyline3d(poly);
                        tr.Commit();
                        return poly3d;
                    }
                    else if (res.ObjectId.ObjectClass.Name == "AcDb3dPolyline")
                    {
                        // A 3D polyline pick needs no conversion; the caller gets the picked
                        // entity itself, so changing it changes the drawing.
                        AcDb.Polyline3d poly = tr.GetObject(res.ObjectId, OpenMode.ForRead) as AcDb.Polyline3d;
                        tr.Commit();
                        return poly;
                    }
                    else if (res.ObjectId.ObjectClass.Name == "AcDbLine")
                    {
                        AcDb.Line line = tr.GetObject(res.ObjectId, OpenMode.ForRead) as AcDb.Line;
                        AcDb.Polyline3d poly3d = ConvertLineToPolyline3d(line);
                        tr.Commit();
                        return poly3d;
                    }
                    else if (res.ObjectId.ObjectClass.Name == "AeccDbFeatureLine")
                    {
                        AeccDb.FeatureLine fl = tr.GetObject(res.ObjectId, OpenMode.ForRead) as AeccDb.FeatureLine;
                        AcDb.Polyline3d poly3d = ConvertFeatureLineToPolyline3d(fl);
                        tr.Commit();
                        return poly3d;
                    }
                    else if (res.ObjectId.ObjectClass.Name == "AeccDbAlignment")
                    {
                        AeccDb.Alignment aln = tr.GetObject(res.ObjectId, OpenMode.ForRead) as AeccDb.Alignment;
                        // The alignment converter also creates and erases a temporary 2D polyline
                        // inside its nested transaction before returning the new 3D polyline.
                        AcDb.Polyline3d poly3d = ConvertAlignmentToPolyline3d(aln);
                        tr.Commit();
                        return poly3d;
                    }
                    else
                    {
                        // Reached for a picked object whose class name matches none of the names
                        // checked above; the transaction is committed with no changes and the
                        // caller gets null.
                        tr.Commit();
                        return null;
                    }
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Creates a new 3D polyline in model space through every vertex of a 2D polyline, at the
        /// polyline's constant elevation, and optionally erases the source.
        /// </summary>
        public static AcDb.Polyline3d ConvertPolylineToPolyline3d(AcDb.Polyline polyline, bool eraseOriginal = false)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = CivilApplication.ActiveDocument;
            Database dwgDatabase = doc.Database;
            BlockTable tbl;
            BlockTableRecord btr;
            Polyline3d poly = null;
            

            using (Transaction ts = dwgDatabase.TransactionManager.StartTransaction())
            {
                tbl = (BlockTable)ts.GetObject(dwgDatabase.BlockTableId, OpenMode.ForRead);
                btr = (BlockTableRecord)ts.GetObject(tbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

                // convert to 3d polyline object
                Point3dCollection points = new Point3dCollection();
                for (int i = 0; i < polyline.NumberOfVertices; i++)
                {
                    Point2d pt = polyline.GetPoint2dAt(i);
                    // Every vertex gets the same Z, the polyline's Elevation. Bulges are not read,
                    // so arc segments become straight chords between their end vertices.
                    Point3d pt3d = new Point3d(pt.X, pt.Y, polyline.Elevation);
                    points.Add(pt3d);
                }

                if (points != null)
                {
                    // The closed argument is false, so the result is open whatever the source's
                    // Closed flag says.
                    poly = new Polyline3d(Poly3dType.SimplePoly, points, false);
                    btr.AppendEntity(poly);
                    ts.AddNewlyCreatedDBObject(poly, true);
                }

                // Erasing needs the source open for write; a polyline obtained read-only from the
                // pick methods must be upgraded by the caller before passing true.
                if (eraseOriginal)
                {
                    polyline.Erase();
                }
                ts.Commit();
                return poly;
            }
        }


        /// <summary>
        /// Creates a new two-vertex 3D polyline in model space from a line's start and end points,
        /// keeping both Z values, and optionally erases the line.
        /// </summary>
        public static AcDb.Polyline3d ConvertLineToPolyline3d(AcDb.Line line, bool eraseOriginal = false)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = CivilApplication.ActiveDocument;
            Database dwgDatabase = doc.Database;
            BlockTable tbl;
            BlockTableRecord btr;
            Polyline3d poly = null;

            // Start the transaction
            using (Transaction tr = dwgDatabase.TransactionManager.StartTransaction())
            {
                tbl = (BlockTable)tr.GetObject(dwgDatabase.BlockTableId, OpenMode.ForRead);
                btr = (BlockTableRecord)tr.GetObject(tbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

                // convert to 3d polyline object
                Point3dCollection points = new Point3dCollection();
                points.Add(line.StartPoint);
                points.Add(line.EndPoint);

                if (points != null)
                {
                    poly = new Polyline3d(Poly3dType.SimplePoly, points, false);
                    btr.AppendEntity(poly);
                    tr.AddNewlyCreatedDBObject(poly, true);
                    
                }

                if(eraseOriginal)
                {
                    line.Erase();
                }
                tr.Commit();
                return poly;
            }
        }

        /// <summary>
        /// Creates a new 3D polyline in model space following a feature line, densifying arc
        /// segments into short straight pieces so the curve is kept approximately, and copies the
        /// feature line's Closed flag.
        /// </summary>
        public static AcDb.Polyline3d ConvertFeatureLineToPolyline3d(AeccDb.FeatureLine featureLine, bool eraseOriginal = false)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = CivilApplication.ActiveDocument;
            Database dwgDatabase = doc.Database;
            BlockTable tbl;
            BlockTableRecord btr;
            Polyline3d poly = null;
            Point3dCollection pts = new Point3dCollection();
            // Sampling step along arc segments in drawing units. It is shared by all segments of
            // this call and can only shrink, never grow back.
            double segmentlength = 1.0;
            // Start the transaction
            using (Transaction ts = dwgDatabase.TransactionManager.StartTransaction())
            {
                tbl = (BlockTable)ts.GetObject(dwgDatabase.BlockTableId, OpenMode.ForRead);
                btr = (BlockTableRecord)ts.GetObject(tbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                Point3dCollection ptscol = featureLine.GetPoints(Autodesk.Civil.FeatureLinePointType.AllPoints);
                bool isClosed = featureLine.Closed;
                for(int i = 0;i < featureLine.PointsCount; i++)
                {
                    // calculate the bulges for the points
                    double bulge;
                    
                    // The last point has no segment after it, so its bulge is taken as 0 and it is
                    // added as a plain vertex. On a closed feature line the closing segment back
                    // to the first point is therefore drawn straight.
                    if (i >= featureLine.PointsCount - 1)
                    {
                        bulge = 0.0;
                    }
                    else
                    {
                        bulge = featureLine.GetBulge(i);
                    }

                    // if the point is less than point count - 1 and the bulge is not 0.0
                    if (bulge != 0.0)
                    {
                        // calculate smaller segements
                        Point3d pt1 = ptscol[i];
                        Point3d pt2 = ptscol[i + 1];
                        double dist1 = featureLine.GetDistAtPoint(pt1);
                        double dist2 = featureLine.GetDistAtPoint(pt2);

                        // A segment shorter than the current step would get only its start point,
                        // so the step drops to a quarter of that segment's length. Example: a 0.6
                        // long arc gives a step of 0.15 and samples at about 0, 0.15, 0.30 and
                        // 0.45 along it; later arcs keep the 0.15 step.
                        if((dist2-dist1)<segmentlength)
                        {
                            segmentlength = (dist2 - dist1) / 4.0;
                        }

                        // Samples run from the segment start up to, but not including, its end
                        // distance; the end point is added by the next iteration as that segment's
                        // start vertex.
                        for (double l = dist1; l < dist2; l = l + segmentlength)
                        {
                            // GetPointAtDist returns a point on the feature line's 3D path, so
                            // sampled points carry interpolated elevations rather than one
                            // constant Z.
                            Point3d pt3 = featureLine.GetPointAtDist(l);
                            
                            pts.Add(pt3);
                        }
                        
                    }
                    else
                    {
                        // Straight segments add only their start vertex; the next vertex adds the
                        // far end.
                        Point3d pt4 = ptscol[i];
                        pts.Add(pt4);
                    }
                }

                
                if(pts != null)
                {
                    // The collection is never null at this point, so the entity is always created;
                    // it is closed only when the feature line was closed.
                    poly = new Polyline3d(Poly3dType.SimplePoly, pts, isClosed);
                    btr.AppendEntity(poly);
                    ts.AddNewlyCreatedDBObject(poly, true);
                }

                if (eraseOriginal)
                {
                    featureLine.Erase();
                }
                ts.Commit();
                return poly;
            }
        }

        /// <summary>
        /// Samples an alignment's geometry into a new 3D polyline, densifying arcs the same way as
        /// the feature line conversion. When createEntities is false the polyline is built but not
        /// added to the drawing, so the caller owns it and must either append it or dispose of it.
        /// </summary>
        public static AcDb.Polyline3d ConvertAlignmentToPolyline3d(AeccDb.Alignment alignment, bool eraseOriginal = false, bool createEntities = true)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = CivilApplication.ActiveDocument;
            Database dwgDatabase = doc.Database;
            BlockTable tbl;
            BlockTableRecord btr;
            Polyline poly = null;
            Polyline3d poly3d = null;
            double segmentlength = 1.0;
            // Create a polyline from the alignment
            ObjectId polyid = alignment.GetPolyline();

            // Start the transaction
            using (Transaction ts = dwgDatabase.TransactionManager.StartTransaction())
            {
                // GetPolyline puts a temporary 2D polyline into the drawing and returns its id. It
                // is opened for write here because it is erased once its points have been sampled.
                poly = ts.GetObject(polyid, OpenMode.ForWrite) as Polyline;

                tbl = (BlockTable)ts.GetObject(dwgDatabase.BlockTableId, OpenMode.ForRead);
                btr = (BlockTableRecord)ts.GetObject(tbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

                // convert to 3d polyline object
                Point3dCollection points = new Point3dCollection();

                for (int i = 0; i < poly.NumberOfVertices; i++)
                {
                    // Nonzero bulge marks an arc segment from vertex i to vertex i+1, which is
                    // densified; zero marks a straight segment whose start vertex alone is added.
                    double bulge = poly.GetBulgeAt(i);

                    // if the bulge is not 0.0
                    if (bulge != 0.0)
                    {
                        // calculate smaller segements
                        Point3d pt1 = poly.GetPoint3dAt(i);
                        // GetPoint3dAt returns points at the temporary polyline's elevation, so
                        // every point of the result shares one Z; the alignment carries no
                        // vertical data.
                        Point3d pt2 = poly.GetPoint3dAt(i + 1);
                        
                        double dist1 = poly.GetDistAtPoint(pt1);
                        double dist2 = poly.GetDistAtPoint(pt2);

                        // The step shrinks to a quarter of any arc shorter than it and stays that
                        // small for every later arc. Example: a first arc 2.0 long keeps a step of
                        // 1.0; a later 0.4 arc sets it to 0.1.
                        if((dist2-dist1)<segmentlength)
                        {
                            segmentlength = (dist2 - dist1) / 4.0;
                        }

                        for (double l = dist1; l < dist2; l = l + segmentlength)
                        {
                            Point3d pt3 = poly.GetPointAtDist(l);

                            points.Add(pt3);
                        }

                    }
                    else
                    {
                        Point3d pt4 = poly.GetPoint3dAt(i);
                        points.Add(pt4);
                    }
                }

                // erase the polyline
                poly.Erase();

                if (points != null)
                {
                    // Built as an open polyline in every case; the alignment's start and end are
                    // not joined.
                    poly3d = new Polyline3d(Poly3dType.SimplePoly, points, false);
                    // most of the time create, but keep this option open
                    if (createEntities)
                    {
                        btr.AppendEntity(poly3d);
                        ts.AddNewlyCreatedDBObject(poly3d, true);
                    }
                    
                }


                // Erasing the alignment needs it open for write; one obtained read-only must be
                // upgraded by the caller before passing true.
                if (eraseOriginal)
                {
                    alignment.Erase();
                }
                ts.Commit();

            }

            // returns the 3d polyline, also when no entity was added

            return poly3d;
        }

        /// <summary>
        /// Merges two 3D polylines into one new polyline in model space, joined at their closest
        /// pair of endpoints, then erases both inputs. Both inputs must be database-resident,
        /// because they are reopened by ObjectId to be erased.
        /// </summary>
        public static AcDb.Polyline3d JoinPolyline3dBridge(AcDb.Polyline3d pl1, AcDb.Polyline3d pl2)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database dwgDatabase = doc.Database;

            Polyline3d bridge = null;
            Point3dCollection bridgepoints = new Point3dCollection();
            BlockTable tbl;
            BlockTableRecord btr;
            // Starting at MaxValue lets the first comparison always set the pair; pl1end and
            // pl2end then hold 0 for a start point and 1 for an end point.
            double distance = double.MaxValue;
            int pl1end = -1;
            int pl2end = -1;


            using (Transaction ts = doc.TransactionManager.StartTransaction())
            {
                // Get the modelspace
                tbl = (BlockTable)ts.GetObject(dwgDatabase.BlockTableId, OpenMode.ForRead);
                btr = (BlockTableRecord)ts.GetObject(tbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

                // get the four endpoints of the polyline 3ds which can be bridged together
                Point3d pl1a = pl1.StartPoint;
                Point3d pl1b = pl1.EndPoint;
                Point3d pl2a = pl2.StartPoint;
                Point3d pl2b = pl2.EndPoint;

                // Enumerating a Polyline3d yields the ObjectIds of its vertex subentities in order
                // from start to end; these are opened one by one below to read their positions.
                ObjectId[] pl1arr = pl1.Cast<ObjectId>().ToArray();
                ObjectId[] pl2arr = pl2.Cast<ObjectId>().ToArray();

                // find the closest pair of endpoints
                double dist;
                dist = pl1a.DistanceTo(pl2a);
                // The four pairings are tested in a fixed order with a strict less-than, so on a
                // tie the pairing tested first wins.
                if (dist < distance)
                {
                    distance = dist;
                    pl1end = 0;
                    pl2end = 0;
                }

                dist = pl1b.DistanceTo(pl2a);
                if (dist < distance )
                {
                    distance = dist;
                    pl1end = 1;
                    pl2end = 0;
                }

                dist = pl1a.DistanceTo(pl2b);
                if (dist < distance)
                {
                    distance = dist;
                    pl1end = 0;
                    pl2end = 1;
                }

                dist = pl1b.DistanceTo(pl2b);
                if (dist < distance)
                {
                    distance = dist;
                    pl1end = 1;
                    pl2end = 1;
                }

                // Each case orders the vertices so the merged path runs continuously through the
                // two closest ends. Example: pl1 from (0,0) to (10,0) and pl2 from (12,0) to
                // (20,0) give distances 12, 2, 20 and 10, so end-to-start wins and the points are
                // (0,0), (10,0), (12,0), (20,0).
                if (pl1end == 0 && pl2end == 0)
                {
                    // go backwards on pl1
                    for (int i = pl1arr.Length - 1; i >= 0; i--)
                    {
                        // Any id that does not open as a PolylineVertex3d is skipped by the null
                        // check, so only true vertices add points.
                        PolylineVertex3d vertextemp = ts.GetObject(pl1arr[i], OpenMode.ForRead) as PolylineVertex3d;
                        if (vertextemp != null)
                        {
                            Point3d p3d = new Point3d(vertextemp.Position.X, vertextemp.Position.Y, vertextemp.Position.Z);
                            bridgepoints.Add(p3d);
                        }
                    }
                    // pl2 stays forwards
                    for (int i = 0; i < pl2arr.Length; i++)
                    {
                        PolylineVertex3d vertextemp = ts.GetObject(pl2arr[i], OpenMode.ForRead) as PolylineVertex3d;
                        if (vertextemp != null)
                        {
                            Point3d p3d = new Point3d(vertextemp.Position.X, vertextemp.Position.Y, vertextemp.Position.Z);
                            bridgepoints.Add(p3d);
                        }
                    }
                }
                else if (pl1end == 1 && pl2end == 0)
                {
                    // pl1 stays forwards
                    for (int i = 0; i < pl1arr.Length; i++)
                    {
                        PolylineVertex3d vertextemp = ts.GetObject(pl1arr[i], OpenMode.ForRead) as PolylineVertex3d;
                        if (vertextemp != null)
                        {
                            Point3d p3d = new Point3d(vertextemp.Position.X, vertextemp.Position.Y, vertextemp.Position.Z);
                            bridgepoints.Add(p3d);
                        }
                    }
                    // pl2 stays forwards
                    for (int i = 0; i < pl2arr.Length; i++)
                    {
                        PolylineVertex3d vertextemp = ts.GetObject(pl2arr[i], OpenMode.ForRead) as PolylineVertex3d;
                        if (vertextemp != null)
                        {   
                            Point3d p3d = new Point3d(vertextemp.Position.X, vertextemp.Position.Y, vertextemp.Position.Z);
                            bridgepoints.Add(p3d);
                        }
                    }
                }
                else if (pl1end == 0 && pl2end == 1)
                {
                    // pl2 stays forwards
                    for (int i = 0; i < pl2arr.Length; i++)
                    {
                        // For start-of-pl1 to end-of-pl2, pl2 goes first in its own direction and
                        // pl1 follows, so the result starts at pl2's start rather than pl1's.
                        PolylineVertex3d vertextemp = ts.GetObject(pl2arr[i], OpenMode.ForRead) as PolylineVertex3d;
                        if (vertextemp != null)
                        {
                            Point3d p3d = new Point3d(vertextemp.Position.X, vertextemp.Position.Y, vertextemp.Position.Z);
                            bridgepoints.Add(p3d);
                        }
                    }
                    // pl1 stays forwards
                    for (int i = 0; i < pl1arr.Length; i++)
                    {
                        PolylineVertex3d vertextemp = ts.GetObject(pl1arr[i], OpenMode.ForRead) as PolylineVertex3d;
                        if (vertextemp != null)
                        {
                            Point3d p3d = new Point3d(vertextemp.Position.X, vertextemp.Position.Y, vertextemp.Position.Z);
                            bridgepoints.Add(p3d);
                        }
                    }
                }
                else
                {

                    // pl1 stays forwards
                    for (int i = 0; i < pl1arr.Length; i++)
                    {
                        PolylineVertex3d vertextemp = ts.GetObject(pl1arr[i], OpenMode.ForRead) as PolylineVertex3d;
                        if (vertextemp != null)
                        {
                            Point3d p3d = new Point3d(vertextemp.Position.X, vertextemp.Position.Y, vertextemp.Position.Z);
                            bridgepoints.Add(p3d);
                        }
                    }

                    // go backwards on pl2
                    for (int i = pl2arr.Length - 1; i >= 0; i--)
                    {
                        // For end-to-end, pl2 is reversed so its end vertex directly follows pl1's
                        // end vertex.
                        PolylineVertex3d vertextemp = ts.GetObject(pl2arr[i], OpenMode.ForRead) as PolylineVertex3d;
                        if (vertextemp != null)
                        {
                            Point3d p3d = new Point3d(vertextemp.Position.X, vertextemp.Position.Y, vertextemp.Position.Z);
                            bridgepoints.Add(p3d);
                        }
                    }
                }

            

                // Both joining vertices are kept, so the gap between them becomes an ordinary
                // straight segment; if they coincide the point appears twice. The result is always
                // open.
                bridge = new Polyline3d(Poly3dType.SimplePoly, bridgepoints, false);
                btr.AppendEntity(bridge);
                ts.AddNewlyCreatedDBObject(bridge, true);

                // Open the original polylines and erase them
                Polyline3d oldpl3d1 = ts.GetObject(pl1.ObjectId, OpenMode.ForWrite) as Polyline3d;

                // The inputs are reopened for write through this transaction to erase them, so
                // they are removed only when this transaction, and any outer one, commits.
                oldpl3d1.Erase();
                Polyline3d oldpl3d2 = ts.GetObject(pl2.ObjectId, OpenMode.ForWrite) as Polyline3d;

                oldpl3d2.Erase();
                ts.Commit();
            }
            return bridge;

        }
    }
}
