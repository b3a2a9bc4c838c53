/*
 * Adds Civil 3D commands that work on alignments in the active drawing. One toggles a dockable
 * palette that is kept in a static field, so it outlives any single instance of the class. Another
 * copies a picked 2D, lightweight or 3D polyline into a new lightweight polyline in model space.
 * It then scans that copy's segment directions for straight runs and adds each run as a fixed line
 * to a newly created alignment. The last samples one alignment at a fixed station interval,
 * measures each sample's station and offset against a second alignment, and writes the nonzero
 * results into a table in model space. Each command reads the active document, editor and database
 * itself and makes its drawing changes inside a transaction of its own.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using Table = Autodesk.AutoCAD.DatabaseServices.Table;


namespace CeeThreeDeeFree
{
    /// <summary>
    /// Declares no instance fields of its own; each command reads the active document when it runs,
    /// so an instance carries no drawing state between calls.
    /// </summary>
    internal class AlignmentTools : Tools
    {
        /// <summary>
        /// Static, so one palette is shared by every AlignmentTools instance; null means none
        /// exists, otherwise it references the last one built, whether shown or closed by the user.
        /// </summary>
        private static PaletteSet batchAddSurfaceProfilePalette;

        /// <summary>
        /// Acts as a toggle with three outcomes. With no palette, it builds and shows one of 800 by
        /// 400. With a shown palette, it hides and disposes it. With a palette the user has closed,
        /// it disposes the old one and shows a fresh one. The field is updated on every branch, so
        /// it matches the palette on screen.
        /// </summary>
        public void BatchAddSurfaceProfiles()
        {
            if (batchAddSurfaceProfilePalette == null)
            {
                BatchAddSurfaceProfiles.BatchAddSurfaceProfilesPalleteSet batchAddSurfaceProfilesPalleteSet = new BatchAddSurfaceProfiles.BatchAddSurfaceProfilesPalleteSet
                {
                    Size = new System.Drawing.Size(800, 400),
                    Name = "Batch Profiles to Alignments"
                };
                batchAddSurfaceProfilesPalleteSet.Visible = true;
                // Stored only after being shown, so the next call finds it visible and takes the
                // hide branch.
                batchAddSurfaceProfilePalette = batchAddSurfaceProfilesPalleteSet;
                
            }
            else
            {
                // A visible palette is hidden, disposed and dropped, so the next call builds a new
                // one.
                if (batchAddSurfaceProfilePalette.Visible)
                {
                    batchAddSurfaceProfilePalette.Visible = false;
                    batchAddSurfaceProfilePalette.Dispose();
                    batchAddSurfaceProfilePalette = null;
                    return; 
                }
                else
                {
                    // A hidden palette, closed by the user, is disposed before a new one replaces it.
                    batchAddSurfaceProfilePalette.Dispose();
                    // Built with the same settings as the first-call branch; a change to size or
                    // name has to be made in both places.
                    BatchAddSurfaceProfiles.BatchAddSurfaceProfilesPalleteSet batchAddSurfaceProfilesPalleteSet = new BatchAddSurfaceProfiles.BatchAddSurfaceProfilesPalleteSet
                    {
                        Size = new System.Drawing.Size(800, 400),
                        Name = "Batch Profiles to Alignments"
                    };
                    batchAddSurfaceProfilesPalleteSet.Visible = true;
                    batchAddSurfaceProfilePalette = batchAddSurfaceProfilesPalleteSet;
                }
                batchAddSurfaceProfilePalette.Visible = true;
            }
                
        }

        /// <summary>
        /// Creates the alignment and copies the picked polyline's vertices into a new lightweight
        /// polyline in model space. It then walks the copy's segments: neighbouring segments whose
        /// directions match after rounding extend a straight run, and the next change in direction
        /// closes that run as a fixed line on the alignment.
        /// </summary>
        internal void Convert3DPolylineToAlignment()
        {
            
            Document doc = Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = CivilApplication.ActiveDocument;
            Database db = doc.Database;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            BlockTable bt;
            BlockTableRecord btr;
            // Angles in radians are rounded to this many decimal places before comparing, so
            // 0.78541 and 0.78536 both become 0.7854 and count as the same direction.
            int rdigits = 4;
            PromptEntityOptions entityOptions = new PromptEntityOptions("\n Select a 2D/3D polyline to covnert to an Alignment");
            entityOptions.SetRejectMessage("\nObject is not a 2D/3D polyline");
            entityOptions.AddAllowedClass(typeof(Polyline2d), true);
            entityOptions.AddAllowedClass(typeof(Polyline3d), true);
            entityOptions.AddAllowedClass(typeof(Polyline), true);
            // Only the three allowed polyline classes pass; any other pick shows the reject
            // message and prompts again, and cancelling leaves the status not OK, so nothing is
            // created.
            PromptEntityResult eResult = ed.GetEntity(entityOptions);
            if (eResult.Status == PromptStatus.OK)
            {
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {

                    // The alignment is created on layer "0" with "Standard" styles, before the
                    // vertex count is checked.
                    ObjectId alignId = Alignment.Create(civDoc, "New Alignment", null, "0", "Standard", "Standard");
                    Alignment newAlign = trans.GetObject(alignId, OpenMode.ForWrite) as Alignment;
                    bool is3DPoly = false;
                    bool is2DPoly = false;
                    // Opened by its base type; the exact runtime type is then tested with GetType
                    // equality, one branch per allowed class.
                    Entity pickedpoly = (Entity)trans.GetObject(eResult.ObjectId, OpenMode.ForRead);
                    bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                    btr = (BlockTableRecord)trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                    // Every input is copied into this one lightweight polyline with bulges and
                    // widths of zero, keeping only XY positions; the tangent search reads only
                    // this copy.
                    Polyline poly = new Polyline();
                    poly.SetDatabaseDefaults();
                    // Placeholder points, overwritten before any fixed line uses them.
                    Point3d start = new Point3d(0, 0, 0);
                    Point3d end = new Point3d(1, 1, 0);
                    // isTan marks an open straight run that begins at start; tanstart receives the
                    // alignment's last entity after a run is added.
                    bool isTan = false;
                    int tanstart = 0;
                    bool isCurve = false;
                    int curvestart = 0;
                    int curveend = 0;
                    bool deltacurve = false;
                    bool deltastart = false;
                    int deltastartpoint = 0;
                    int deltaendpoint = 0;
                    bool deltaend = false;
                    bool isDeltaTan = false;
                    // These flags and indices hold the state of the curve and compound detection
                    // further down; most are set once, when their pattern is first seen.
                    int stageCounter = 0;
                    int stageDeltaStart = 0;
                    bool deltaIsEntered = false;
                    if (pickedpoly.GetType() == typeof(Polyline2d))
                    {
                        is2DPoly = true;
                        int vertCount = 0;
                        Polyline2d poly2d = (Polyline2d)pickedpoly;
                        // Iterating a Polyline2d yields the ObjectIds of its vertices, each opened
                        // to read its position.
                        foreach (ObjectId id in poly2d)
                        {
                            Vertex2d vert2d = (Vertex2d)trans.GetObject(id, OpenMode.ForRead);
                            poly.AddVertexAt(vertCount, new Point2d(vert2d.Position.X, vert2d.Position.Y), 0, 0, 0);
                            vertCount++;
                        }
                        btr.AppendEntity(poly);
                        trans.AddNewlyCreatedDBObject(poly, true);
                    }
                    if (pickedpoly.GetType() == typeof(Polyline))
                    {
                        is2DPoly = true;
                        Polyline polyLw = (Polyline)pickedpoly;
                        for (int vertCount = 0; vertCount < polyLw.NumberOfVertices; vertCount++)
                        {
                            poly.AddVertexAt(vertCount, polyLw.GetPoint2dAt(vertCount), 0, 0, 0);
                        }
                        btr.AppendEntity(poly);
                        trans.AddNewlyCreatedDBObject(poly, true);
                    }
                    if (pickedpoly.GetType() == typeof(Polyline3d))
                    {
                        is3DPoly = true;
                        is2DPoly = true;
                        int vertCount = 0;
                        // Reopens the selected entity as Polyline3d through the transaction; it is
                        // the same object as pickedpoly.
                        Polyline3d poly3d = (Polyline3d)trans.GetObject(eResult.ObjectId, OpenMode.ForRead);
                        foreach (ObjectId id in poly3d)
                        {
                            PolylineVertex3d vert3d = (PolylineVertex3d)trans.GetObject(id, OpenMode.ForRead);
                            // Echoes each 3D vertex position to the command line without a
                            // separator; the copied point keeps only X and Y.
                            ed.WriteMessage(vert3d.Position.ToString());
                            poly.AddVertexAt(vertCount, new Point2d(vert3d.Position.X, vert3d.Position.Y), 0, 0, 0);
                            vertCount++;
                        }
                        btr.AppendEntity(poly);
                        trans.AddNewlyCreatedDBObject(poly, true);
                    }


                    // Every polyline input sets is2DPoly, so the 2D inputs take the same tangent
                    // detection as the 3D one.
                    if (is2DPoly)
                    {
                        // With three or fewer vertices the method returns before Commit, so
                        // disposing the transaction aborts what was done through it, including the
                        // copied polyline appended above.
                        if (poly.NumberOfVertices <=3)
                        {
                            ed.WriteMessage("Polyline must have more than 3 vertices");
                            return;
                        }

                        // Only indices below NumberOfVertices - 2 do work, so segment i+1 always
                        // exists. For vertices (0,0),(1,0),(2,0),(3,1),(4,2), both segments at i=0
                        // point east, so a run opens at (0,0). At i=1, segment 2 turns to 45
                        // degrees, which adds the fixed line (0,0)-(2,0). At i=2, segments 2 and 3
                        // match, opening a run at (2,0) that the code after the loop closes at
                        // (4,2).
                        for (int i = 0; i < poly.NumberOfVertices; i++)
                        {

                            if (i < poly.NumberOfVertices-2)
                            {

                                // Segment i runs from vertex i to vertex i+1, so matching angles
                                // mean vertex i+1 lies in line with its two neighbours.
                                if(Math.Round(poly.GetLineSegment2dAt(i).Direction.Angle, rdigits) == Math.Round(poly.GetLineSegment2dAt(i + 1).Direction.Angle, rdigits))
                                { 
                                    if(!isTan)
                                    { 
                                        // Set only on the first matching pair, so a run keeps its
                                        // earliest vertex however many collinear segments follow.
                                        start = poly.GetPoint3dAt(i); 
                                        isTan = true;
                                    }
                                   

                                }
                                   
                                else
                                {
                                    // isDeltaTan turns true only when the curve detector below
                                    // fires; until then, every direction change takes this branch.
                                    if(!isDeltaTan)            //need to be first! as this is the first pass
                                    {
                                        
                                        if (isTan)
                                        {
                                            // Vertex i+1 is where segment i ends and the direction
                                            // changes, so the fixed line spans from the run's
                                            // start to that turning vertex.
                                            end = poly.GetPoint3dAt(i + 1);
                                            newAlign.Entities.AddFixedLine(start, end);
                                            isTan = false;
                                            tanstart = newAlign.Entities.LastEntity;
                                        }
                                            
                                    }

                                    else
                                    {
                                        
                                        if (isTan)              //this is the 3rd or more pass
                                        {
                                            end = poly.GetPoint3dAt(i + 1);
                                            newAlign.Entities.AddFixedLine(start, end);
                                            isTan = false;
                                        }
                                        // Unlike the first branch, tanstart is refreshed on every
                                        // direction change here, even when no run was open.
                                        tanstart = newAlign.Entities.LastEntity;
                                        
                                        
                                    }

                                    // The window needs segments i to i+3, and segment i+3 ends at
                                    // vertex i+4, so it is evaluated only while that vertex
                                    // exists.
                                    if (i+4 < poly.NumberOfVertices)
                                    {
                                        // Each value is the change in rounded direction between
                                        // two neighbouring segments, for the three consecutive
                                        // pairs starting at segment i.
                                        var initialD = Math.Round(poly.GetLineSegment2dAt(i).Direction.Angle, rdigits) - Math.Round(poly.GetLineSegment2dAt(i + 1).Direction.Angle, rdigits);
                                        var secondD = Math.Round(poly.GetLineSegment2dAt(i + 1).Direction.Angle, rdigits) - Math.Round(poly.GetLineSegment2dAt(i + 2).Direction.Angle, rdigits);
                                        var thirdD = Math.Round(poly.GetLineSegment2dAt(i + 2).Direction.Angle, rdigits) - Math.Round(poly.GetLineSegment2dAt(i + 3).Direction.Angle, rdigits);
                                        //Curve detector, when the middle 2 deltas are the same
                                        if (!isCurve)
                                        {
                                            
                                                // Equal second and third changes mean segments i+1
                                                // to i+3 turn by the same angle at each vertex,
                                                // which marks a curve starting at vertex i+1;
                                                // isDeltaTan then routes later direction changes
                                                // through the second branch above.
                                                if(secondD == thirdD)
                                                {
                                                    isCurve = true;
                                                    curvestart = i + 1;
                                                    isDeltaTan = true;
                                            }
                                                else
                                                {
                                                    // After a curve has been seen, an uneven turn
                                                    // records i once in stageDeltaStart; before any
                                                    // curve, it records i+1 once in deltastartpoint.
                                                    if(isDeltaTan)
                                                    {
                                                        if (!deltastart)
                                                        {
                                                            
                                                            deltaend = true;
                                                            deltastart = true;
                                                            stageDeltaStart = i;

                                                        }
                                                    }
                                                    else
                                                    {

                                                        if (!deltaIsEntered)
                                                        {
                                                            deltacurve = true;
                                                            deltaIsEntered = true;
                                                            deltastartpoint = i + 1;
                                                        }
                                                        
           
                                                    }
                                                        
                                                }
                                            

                                        }

                                        if(isCurve)
                                            {
                                                // Checked in the same pass that may have just opened
                                                // the curve; opening needs equal turns, so the curve
                                                // cannot close in that pass.
                                                if(secondD!= thirdD)
                                            {
                                                
                                                curveend = i + 3;
                                                isCurve = false; 

                                            }
                                                 
                                            }



                                        //Compound dection, when the initial and second d, are the same
                                        if(deltacurve)
                                        {
                                            // An open compound closes at vertex i once the first
                                            // two turns in the window match.
                                            if(initialD == secondD)
                                            {
                                              deltaendpoint = i;
                                              deltacurve = false;  
                                            }
                                        }

                                        
                                    }


                                }
                             }

                        }

                        // A tangent run still open when the loop ends runs to the last vertex; for a
                        // straight polyline it is the whole polyline.
                        if (isTan)
                        {
                            newAlign.Entities.AddFixedLine(start, poly.GetPoint3dAt(poly.NumberOfVertices - 1));
                        }
                    }

                    // Commit is reached whether or not any fixed line was added, so the copied
                    // polyline stays in model space beside the alignment.
                    trans.Commit();
                }
            }
        }


        /// <summary>
        /// Steps along the primary alignment from its starting station by the typed interval, takes
        /// the point at zero offset at each station and projects it onto the secondary alignment.
        /// Each nonzero result becomes a row of a three-column table placed at a picked point.
        /// </summary>
        internal void AlignmentHorizontalRelationship()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = CivilApplication.ActiveDocument;
            Database db = doc.Database;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            List<string> values = new List<string>();
            string main = "main";
            string compare = "compare";
            // Checks only that the drawing has some alignment; both prompts may still pick the
            // same one.
            if (civDoc.GetAlignmentIds().Count <1 )
            {
                ed.WriteMessage("No Alignments Found in drawing");
                return;


            }
            else

            { 
            //Gather Alignment info:
            PromptEntityOptions entityOptions = new PromptEntityOptions("\n Select an primary alignment");
            entityOptions.SetRejectMessage("\nObject is not an Alignment");
            entityOptions.AddAllowedClass(typeof(Alignment), true);
            PromptEntityOptions entityOptions2 = new PromptEntityOptions("\n Select a secondary alignment to compare");
            entityOptions2.SetRejectMessage("\nSecond Object is not an Alignment");
            entityOptions2.AddAllowedClass(typeof(Alignment), true);
            PromptEntityResult eResult = ed.GetEntity(entityOptions);
            // Both prompts run before either status is checked, so cancelling the first still asks
            // for the second.
            PromptEntityResult eResult2 = ed.GetEntity(entityOptions2);

            if (eResult.Status == PromptStatus.OK && eResult2.Status == PromptStatus.OK)
            {
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    PromptDoubleOptions po = new PromptDoubleOptions("\n Type a station interval for reporting");
                    po.AllowNegative = false;
                    // The interval must be positive and nonzero, which keeps the station loop
                    // moving forward.
                    po.AllowZero = false;
                    po.AllowArbitraryInput = false;
                    PromptDoubleResult interval = ed.GetDouble(po);
                    if (interval.Status == PromptStatus.OK)
                    {
                        Alignment mainAlign = (Alignment)trans.GetObject(eResult.ObjectId, OpenMode.ForRead);
                        Alignment compareAlign = (Alignment)trans.GetObject(eResult2.ObjectId, OpenMode.ForRead);
                        main = mainAlign.Name;
                        compare = compareAlign.Name;

                        

                        // Runs while below the ending station, so the end itself is never sampled:
                        // from 0 to 100 with an interval of 25 the stations are 0, 25, 50 and 75.
                        for (var start = mainAlign.StartingStation; start < mainAlign.EndingStation; start += interval.Value)
                        {
                            double x = 0;
                            double y = 0;
                            double station = 0;
                            double off = 0;
                            // Offset 0 puts the sample on the primary alignment itself; x and y
                            // receive its world coordinates.
                            mainAlign.PointLocation(start, 0, ref x, ref y);
                            try
                            {
                                compareAlign.StationOffset(x, y, ref station, ref off);
                            }
                            catch
                            {
                                // Reached when StationOffset throws; station and off then keep
                                // their value of 0.
                                ed.WriteMessage("\nNo Alignment to Compare at CH"+start.ToString());
                            }
                            
                                

                                // A zero offset, including one left by a failed projection, drops
                                // the sample, so rows appear only where the two alignments are
                                // apart.
                                if (off != 0)
                            {
                                // Each row is stored as main station, compare station and offset
                                // joined by bars, and is split back apart when the table is
                                // filled; a bar, unlike a comma, is no decimal separator anywhere.
                                values.Add(start.ToString() + "|" + station.ToString() + "|" + off.ToString());
                            }
                                
                        }
                            
                            

                        // Returning here skips Commit, but nothing has been added to the drawing
                        // yet.
                        if(values.Count <1)
                        {
                            ed.WriteMessage("Alignments have no relatioship");
                            return;
                        }
                        else
                        {
                            //create the table:
                            PromptPointResult pkr = ed.GetPoint("\nSelect table insertion point: ");

                            // Cancelling the point prompt skips the table, yet the transaction is
                            // still committed below.
                            if (pkr.Status == PromptStatus.OK)
                            {
                                Table tb = new Table();
                                //fomat the table:
                                tb.TableStyle = db.Tablestyle;
                                // The two extra rows hold the title in row 0 and the column
                                // headers in row 1, so data rows start at index 2.
                                tb.SetSize(values.Count + 2, 3);
                                tb.SetRowHeight(3);
                                tb.SetColumnWidth(15);
                                // GetPoint returns a point in the current UCS, so it is
                                // transformed into world coordinates before placing the table.
                                tb.Position = pkr.Value.TransformBy(ed.CurrentUserCoordinateSystem);
                                tb.Cells[0, 0].TextHeight = 2.1;
                                tb.Cells[0, 0].Value = "Alignment Relationship - " + main + " to " + compare;
                                tb.Cells[0, 0].Alignment = CellAlignment.MiddleCenter;
                                tb.Cells[1, 0].TextHeight = 2.1;
                                tb.Cells[1, 0].Value = main;
                                tb.Cells[1, 0].Alignment = CellAlignment.MiddleCenter;
                                tb.Cells[1, 1].TextHeight = 2.1;
                                tb.Cells[1, 1].Value = compare;
                                tb.Cells[1, 1].Alignment = CellAlignment.MiddleCenter;
                                tb.Cells[1, 2].TextHeight = 2.1;
                                tb.Cells[1, 2].Value = "Offset to " + compare;
                                tb.Cells[1, 2].Alignment = CellAlignment.MiddleCenter;
                                for (var i = 2; i < values.Count + 2; i++)
                                {
                                    // Each stored row splits back into three strings in the order
                                    // main station, compare station and offset, matching columns 0
                                    // to 2.
                                    var nums = values[i - 2].Split('|');
                                    for (var j = 0; j < 3; j++)
                                    {
                                        
                                            tb.Cells[i, j].TextHeight = 1.4;
                                            tb.Cells[i, j].Value = nums[j];
                                            tb.Cells[i, j].Alignment = CellAlignment.MiddleCenter;
                                        }
                                }

                                //set the layout:
                                tb.GenerateLayout();
                                //add the entity to the drawing
                                BlockTable bt = (BlockTable)trans.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                                // Opened for write because the table is appended to it;
                                // AddNewlyCreatedDBObject then lets the transaction manage the new
                                // table.
                                BlockTableRecord btr = (BlockTableRecord)trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                                btr.AppendEntity(tb);
                                trans.AddNewlyCreatedDBObject(tb, true);
                            }
                            trans.Commit();
                        }
                    }

                }


            }
            }
        }

    }
}
