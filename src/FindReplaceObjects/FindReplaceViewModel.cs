/*
 * Renames Civil 3D objects in the active drawing by find-and-replace with an optional prefix and
 * suffix, and can relabel COGO points in sequence. RunFindReplace copies the settings a dialog
 * gathered into the fields. It then calls one rename method for each type name listed in
 * objectsToRename, adds each method's count of changed names to count_success and hands the total
 * back to the dialog. Each rename method opens its objects for write inside its own transaction,
 * builds the new text with GetNewName (unless points are being renumbered) and commits even after
 * a caught exception. Most of these methods take ids either from the whole drawing or from
 * userSelection, which GetUserSelection fills from an editor prompt. RefreshAutocad redraws the
 * display after each commit.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using Surface = Autodesk.Civil.DatabaseServices.Surface;


namespace CeeThreeDeeFree.FindReplaceObjects
{
    /// <summary>
    /// Holds every setting of one find-and-replace run as public fields and carries out the run.
    /// RunFindReplace overwrites the settings fields from form.findReplace before using them. Each
    /// rename method receives its settings as parameters that shadow those fields, and reads only
    /// ed, db, civildoc and doc from the instance. A method can therefore be called on its own with
    /// other values without touching the stored settings.
    /// </summary>
    public class FindReplaceViewModel
    {
        //replace all
        public string str_find;
        /// <summary>
        /// str_find and str_replace feed string.Replace in GetNewName. RunFindReplace runs no
        /// rename method at all when str_find is null. An empty str_find is let through to the
        /// methods, where only the prefix and suffix can change the text.
        /// </summary>
        public string str_replace;

        //advanced

        public bool changeDescriptions;  
        /// <summary>
        /// changeEntireDrawing chooses where ids come from. When it is true, a method takes the
        /// objects of its type that the Civil document lists. When it is false, most methods filter
        /// userSelection by type. changeDescriptions makes most methods run the same replacement on
        /// the Description property as well. The COGO point method has no such parameter and edits
        /// RawDescription instead.
        /// </summary>
        public bool changeEntireDrawing;

        //Renumber Points
        public bool renumberPoints;
        /// <summary>
        /// Settings for relabelling COGO points, read only by FindAndReplaceCogoPoints when
        /// renumberPoints is true. Each label joins renumberPrefix, the running double value in its
        /// default ToString form, and renumberSuffix. The value starts at renumberStart and grows
        /// by renumberIncrement for each point, in the order the ids were gathered.
        /// </summary>
        public double renumberStart;
        public double renumberIncrement;
        public string renumberPrefix;
        public string renumberSuffix;

        //add text
        public Boolean addprefix;
        /// <summary>
        /// Texts that GetNewName attaches only when the matching addprefix or addsuffix flag is
        /// true. A non-empty prefix or suffix makes every processed name differ from its old value.
        /// Every object reached is therefore rewritten and counted, even where str_find never
        /// occurs.
        /// </summary>
        public String addprefix_text;
        public Boolean addsuffix;
        public String addsuffix_text;


        /// <summary>
        /// Ids to work on when changeEntireDrawing is false. GetUserSelection produces them and
        /// returns null, not an empty collection, when nothing was picked. The ids may be of any
        /// type. Each rename method that reads them keeps only those of its own type, so one mixed
        /// selection can serve several types listed in objectsToRename.
        /// </summary>
        public ObjectIdCollection userSelection;

        /// <summary>
        /// Type names to process, each compared with the name of an ObjectTypes member.
        /// RunFindReplace handles them in list order and runs a type twice if its name appears
        /// twice. It ignores any string that matches no member exactly, including one that differs
        /// only in case.
        /// </summary>
        public List<string> objectsToRename = new List<string>();

        /// <summary>
        /// Object kinds the tool can rename. RunFindReplace compares their ToString names with the
        /// strings in objectsToRename, so renaming a member changes the text the list must hold.
        /// Every member has a branch in RunFindReplace. The order of the members here has no effect
        /// on the order in which types are processed.
        /// </summary>
        public enum ObjectTypes
        {
            Points,
            PointGroups,
            Surfaces,
            Alignments,
            Profiles,
            Sites,
            FeatureLines,
            PipeNetworks,
            Pipes,
            Structures,
            Corridors,
            Assemblies
        }


        /// <summary>
        /// Running total of names changed. RunFindReplace seeds it from the dialog's own value, so
        /// totals add up across repeated runs. For example, a dialog showing 3, followed by a run
        /// that changes 2 point descriptions and 4 surface names, gets 9 back. Each method adds one
        /// for each object whose name it changed.
        /// </summary>
        public int count_success = 0;

        /// <summary>
        /// ed, db, doc and civildoc are captured once, when the view model is constructed, from
        /// whatever document is active at that moment. Construction therefore needs an open active
        /// document. Later work keeps acting on that same document even if the user switches
        /// drawings. ed prints all progress, db starts every transaction, civildoc supplies the
        /// Civil 3D id lists and collections, and doc drives RefreshAutocad.
        /// </summary>
        public Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
        public Database db = Application.DocumentManager.MdiActiveDocument.Database;
        public Document doc = Application.DocumentManager.MdiActiveDocument;
        public CivilDocument civildoc = CivilApplication.ActiveDocument;
        /// <summary>
        /// Creates a fresh dialog and shows it with ShowDialog, returning once that call returns.
        /// Nothing from this view model is handed to the dialog here, and no renaming happens in
        /// this method.
        /// </summary>
        public void InitializeFindReplace()
        {
            FindReplaceUserControl form = new FindReplaceUserControl();
            form.ShowDialog();
            return;
        }

        /// <summary>
        /// Runs after the dialog. It acts only when the dialog's status is REPLACEALL. It then
        /// copies the dialog's settings into these fields, calls the rename method for each listed
        /// type and writes the summed count back. Each rename method commits its own transaction,
        /// so types handled earlier stay renamed even when a later type logs a failure.
        /// </summary>
        public void RunFindReplace(FindReplaceUserControl form)
        {
            // Any other status leaves every field untouched and does not show the form again.
            if (form.statuslive == FindReplaceUserControl.Status.REPLACEALL)
            {

                // The settings are copied field by field from the view model the dialog holds,
                // replacing whatever this instance had. objectsToRename and userSelection are
                // reference types, so these assignments share the dialog's collections rather than
                // copying them. Changes made to those collection objects are seen through both
                // references.
                str_find = form.findReplace.str_find;
                str_replace = form.findReplace.str_replace;
                objectsToRename = form.findReplace.objectsToRename;
                count_success = form.findReplace.count_success;
                changeDescriptions = form.findReplace.changeDescriptions;
                changeEntireDrawing = form.findReplace.changeEntireDrawing;
                renumberPoints = form.findReplace.renumberPoints;
                renumberStart = form.findReplace.renumberStart;
                renumberIncrement = form.findReplace.renumberIncrement;
                renumberPrefix = form.findReplace.renumberPrefix;
                renumberSuffix = form.findReplace.renumberSuffix;
                userSelection = form.findReplace.userSelection;

                //prefix and suffix
                addprefix = form.findReplace.addprefix;
                addprefix_text = form.findReplace.addprefix_text;

                addsuffix = form.findReplace.addsuffix;
                addsuffix_text = form.findReplace.addsuffix_text;

                // A null str_find skips every rename method, including point renumbering, which
                // never reads str_find. Renumbering points therefore also needs a non-null
                // str_find. In the null case the count is still written back and the form is still
                // shown.
                if (str_find != null)
                {
                    // The ObjectTypes names are distinct, so each listed name matches at most one
                    // branch below. Processing order follows objectsToRename, not the order of the
                    // branches. For example, a list holding Surfaces then Points renames surfaces
                    // first, in a transaction that is committed before the point transaction
                    // starts.
                    foreach (string s in objectsToRename)
                    {
                        // Only points receive the renumbering settings, and their parameter order
                        // differs from every other method. The renumber values come before
                        // userSelection, and the prefix and suffix flags follow the texts with no
                        // changeDescriptions. Many arguments share the types string, bool or
                        // double, so a misordered argument at this call would still compile.
                        if (s == ObjectTypes.Points.ToString())
                        {
                            //points
                            int numreplacedpoints = FindAndReplaceCogoPoints(str_find, str_replace,changeEntireDrawing,renumberPoints,renumberPrefix,renumberStart,renumberIncrement,renumberSuffix, userSelection,
                                addprefix_text,addsuffix_text,addprefix,addsuffix);
                            count_success += numreplacedpoints;
                        }

                        if (s == ObjectTypes.PointGroups.ToString())
                        {
                            //point groups
                            int numreplacedpointgroups = FindAndReplacePointGroups(str_find, str_replace, changeEntireDrawing, userSelection,
                                addprefix_text, addsuffix_text, changeDescriptions, addprefix, addsuffix);
                            count_success += numreplacedpointgroups;
                        }

                        if (s == ObjectTypes.Surfaces.ToString())
                        {
                            //surfaces
                            int numreplacedsurfaces = FindAndReplaceSurfaces(str_find, str_replace, changeEntireDrawing, userSelection,
                                addprefix_text, addsuffix_text, changeDescriptions, addprefix, addsuffix);
                            count_success += numreplacedsurfaces;
                        }

                        if (s == ObjectTypes.Alignments.ToString())
                        {
                            //alignments
                            int numreplacedalignments = FindAndReplaceAlignments(str_find, str_replace, changeEntireDrawing, userSelection,
                                addprefix_text, addsuffix_text, changeDescriptions, addprefix, addsuffix);
                            count_success += numreplacedalignments;
                        }

                        if (s == ObjectTypes.Sites.ToString())
                        {
                            //sites
                            int numreplacedsites = FindAndReplaceSites(str_find, str_replace, changeEntireDrawing, userSelection,
                                addprefix_text, addsuffix_text, changeDescriptions, addprefix, addsuffix);
                            count_success += numreplacedsites;
                        }
                        if (s == ObjectTypes.FeatureLines.ToString())
                        {
                            //featurelines
                            int numreplacedfeaturelines = FindAndReplaceFeatureLines(str_find, str_replace, changeEntireDrawing, userSelection,
                                addprefix_text, addsuffix_text, changeDescriptions, addprefix, addsuffix);
                            count_success += numreplacedfeaturelines;
                        }

                        if (s == ObjectTypes.PipeNetworks.ToString())
                        {
                            //pipe networks
                            int numreplacedpipenetworks = FindAndReplacePipeNetworks(str_find, str_replace, changeEntireDrawing, userSelection,
                                addprefix_text, addsuffix_text, changeDescriptions, addprefix, addsuffix);
                            count_success += numreplacedpipenetworks;
                        }

                        if (s == ObjectTypes.Pipes.ToString())
                        {
                            //pipes
                            int numreplacedpipes = FindAndReplacePipe(str_find, str_replace, changeEntireDrawing, userSelection,
                                addprefix_text, addsuffix_text, changeDescriptions, addprefix, addsuffix);
                            count_success += numreplacedpipes;
                        }

                        if (s == ObjectTypes.Structures.ToString())
                        {
                            //structures
                            int numreplacedstructures = FindAndReplaceStructures(str_find, str_replace, changeEntireDrawing, userSelection,
                                addprefix_text, addsuffix_text, changeDescriptions, addprefix, addsuffix);
                            count_success += numreplacedstructures;
                        }

                        if (s == ObjectTypes.Profiles.ToString())
                        {
                            //Profiles
                            int numreplacedprofiles = FindAndReplaceProfiles(str_find, str_replace, changeEntireDrawing, userSelection,
                                addprefix_text, addsuffix_text, changeDescriptions, addprefix, addsuffix);
                            count_success += numreplacedprofiles;
                        }

                        if (s == ObjectTypes.Corridors.ToString())
                        {
                            //corridors
                            int numreplacedcorridors = FindAndReplaceCorridors(str_find, str_replace, changeEntireDrawing, userSelection,
                                addprefix_text, addsuffix_text, changeDescriptions, addprefix, addsuffix);
                            count_success += numreplacedcorridors;
                        }

                        if (s == ObjectTypes.Assemblies.ToString())
                        {
                            //assemblies
                            int numreplacedassemblies = FindAndReplaceAssemblies(str_find, str_replace, changeEntireDrawing, userSelection,
                                addprefix_text, addsuffix_text, changeDescriptions, addprefix, addsuffix);
                            count_success += numreplacedassemblies;
                        }
                    }

                }

                // Writes the total back to the dialog's view model before the form is shown again.
                // The total was seeded from the dialog's value and increased by this run, so the
                // form can display it.
                form.findReplace.count_success = count_success;
                form.Show();

            }

        }

        /// <summary>
        /// Edits the RawDescription of COGO points in one of two modes. With renumberPoints, it
        /// overwrites each point's description with a generated label. Otherwise, it runs
        /// GetNewName on the description and writes only when the text changed. It returns the
        /// number of descriptions changed on the find-replace path.
        /// </summary>
        public int FindAndReplaceCogoPoints(string str_find, string str_replace, bool changeEntireDrawing, bool renumberPoints, string renumberPrefix,
            double renumberStart, double renumberIncrement, string renumberSuffix, ObjectIdCollection userSelection,
            string addPrefix_text, string addSuffix_text, bool addPrefix = false, bool addSuffix = false)
        {            
            string newname, oldname;
            string functionid = "FindAndReplaceCogoPoints";
            int numberreplacedPointsOutput = 0;

            ObjectIdCollection grabbedTargetObjects = new ObjectIdCollection();

            //Transaction
            using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    

                    // Running label value. It is declared before the point loop so that it
                    // advances once for each point. Example: start 100, increment 10, prefix "A-"
                    // and an empty suffix give A-100, A-110 and A-120 for three points.
                    // Whole-number values print without a decimal point, while fractional ones
                    // print as double text formatted for the current culture.
                    double renumber_value = renumberStart;


                    // In the whole-drawing case the ids come straight from the Civil document. In
                    // the selection case each picked id is opened for read only to test its type,
                    // which needs the transaction already started above.
                    if (changeEntireDrawing)
                    {
                        grabbedTargetObjects = civildoc.GetAllPointIds();
                    }
                    else
                    {
                        foreach (ObjectId oid in userSelection)
                        {
                            DBObject dbo = oid.GetObject(OpenMode.ForRead);
                            // Exact runtime-type test: an object is kept only if its type is
                            // CogoPoint itself. Any other picked object is skipped without a
                            // message. Each id that is kept is logged together with its type name.
                            if (dbo.GetType() == typeof(CogoPoint))
                            {
                                ed.WriteMessage("\n" + functionid + "::Added = " + oid.ToString() + "Type: = " + dbo.GetType()?.ToString());
                                grabbedTargetObjects.Add(oid);
                            }
                        }
                    }

                    //Doing the actual renaming/renumbering
                    foreach (ObjectId oid in grabbedTargetObjects)
                    {
                        // Each gathered point is opened for write, on both paths, before the code
                        // knows whether its text will change.
                        using (CogoPoint point = oid.GetObject(OpenMode.ForWrite) as CogoPoint)
                        {
                            // Renumbering ignores str_find, str_replace, the prefix and the
                            // suffix. It writes every point, even when the new label equals the
                            // old description.
                            if (renumberPoints)
                            {
                                //We assume that we want to renumber w/ given data.
                                newname = renumberPrefix + renumber_value.ToString() + renumberSuffix; //Creating new name


                                point.RawDescription = newname;


                                // The increment is added after the write, so the first point gets
                                // exactly renumberStart. A zero increment gives every point the
                                // same label, and a negative increment counts down, for example
                                // 10, 8, 6 with an increment of -2.
                                renumber_value += renumberIncrement;
                            }
                            else
                            {
                                //We assume that we aren't renumbering and just doing a find-replace.
                                oldname = point.RawDescription;
                                newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                // A point whose description comes out unchanged is not written,
                                // counted or logged.
                                if (oldname != newname)
                                {
                                    point.RawDescription = newname;
                                    ed.WriteMessage("\n" + functionid + "::Replaced" + oldname + " with " + newname);
                                    numberreplacedPointsOutput++;
                                }

                            }



                        }
                            
                    }
                }
                catch (System.Exception ex)
                {
                    // An exception from any point ends the loop. Points already changed keep their
                    // new text because the commit below still runs. WriteMessage treats its first
                    // argument as a format string, so ex.Message fills the {0} placeholder.
                    ed.WriteMessage(functionid + "::Failed {0}", ex.Message);
                }
                // Commit comes after the try/catch, so a partial run is committed rather than
                // rolled back. The redraw then runs before the transaction is disposed.
                acTrans.Commit();
                RefreshAutocad();
            }

            return numberreplacedPointsOutput;
            
        }

        /// <summary>
        /// Renames surfaces and, when changeDescriptions is set, their descriptions, inside one
        /// transaction. The returned count covers name changes only, so a changed description alone
        /// is written and logged but not counted. Example: names "EG-OLD" and "FG", find "OLD",
        /// replace "NEW" and no prefix or suffix give one rename and a return of 1.
        /// </summary>
        public int FindAndReplaceSurfaces(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection,
             string addPrefix_text, string addSuffix_text, bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {

            string functionid = "FindAndReplaceSurfaces";

            int numcountOut = 0;

            ObjectIdCollection grabbedTargetObjects = new ObjectIdCollection();

            string oldname;
            string newdesc;
            string olddesc;

            using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    if (changeEntireDrawing)
                    {
                        grabbedTargetObjects = civildoc.GetSurfaceIds();
                    }                
                    else
                    {
                        foreach (ObjectId oid in userSelection)
                        {
                            DBObject dbo = oid.GetObject(OpenMode.ForRead);
                            // Surface is abstract, so any kind of surface is taken.
                            if (dbo is Surface)
                            {
                                ed.WriteMessage("\n" + functionid + "::Added = " + oid.ToString() + "Type: = " + dbo.GetType()?.ToString());
                                grabbedTargetObjects.Add(oid);
                            }
                        }
                    }

                    // The name and the description are handled independently with the same
                    // settings. With changeDescriptions on, a prefix or suffix is therefore added
                    // to both.
                    foreach (ObjectId oid in grabbedTargetObjects)
                    {
                        using (Surface surface = oid.GetObject(OpenMode.ForWrite) as Surface)
                        {

                            oldname = surface.Name;
                            string newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                            if (oldname != newname)
                            {
                                surface.Name = newname;
                                ed.WriteMessage("\n" + functionid + "::Replaced" + oldname + " with " + newname);
                                numcountOut++;
                            }

                            if (changeDescriptions)
                            {
                                olddesc = surface.Description;
                                newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                if (olddesc != newdesc)
                                {
                                    surface.Description = newdesc;
                                    ed.WriteMessage("\n" + functionid + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                }
                            }



                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(functionid + "::Failed {0}", ex.Message);
                }
                acTrans.Commit();
                RefreshAutocad();
            }

            return numcountOut;

        }

        /// <summary>
        /// Renames alignments and, optionally, their descriptions with the same gather, compare,
        /// write and count steps as the surface method. Only the id source, GetAlignmentIds, and
        /// the selection filter differ.
        /// </summary>
        public int FindAndReplaceAlignments(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection,
            string addPrefix_text, string addSuffix_text, bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {

            string functionid = "FindAndReplaceAlignments";

            int numcountOut = 0;

            ObjectIdCollection grabbedTargetObjects = new ObjectIdCollection();

            string oldname;
            string newdesc;
            string olddesc;

            using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    if (changeEntireDrawing)
                    {
                        grabbedTargetObjects = civildoc.GetAlignmentIds();
                    }                
                    else
                    {
                        foreach (ObjectId oid in userSelection)
                        {
                            DBObject dbo = oid.GetObject(OpenMode.ForRead);
                            // Unlike the surface filter, this is an exact runtime-type test: only
                            // objects whose type is Alignment itself are kept.
                            if (dbo.GetType() == typeof(Alignment))
                            {
                                ed.WriteMessage("\n" + functionid + "::Added = " + oid.ToString() + "Type: = " + dbo.GetType()?.ToString());
                                grabbedTargetObjects.Add(oid);
                            }
                        }
                    }

                    foreach (ObjectId oid in grabbedTargetObjects)
                    {
                        using (Alignment alignment = oid.GetObject(OpenMode.ForWrite) as Alignment)
                        {

                            oldname = alignment.Name;
                            string newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                            if (oldname != newname)
                            {
                                alignment.Name = newname;
                                ed.WriteMessage("\n" + functionid + "::Replaced" + oldname + " with " + newname);
                                numcountOut++;
                            }

                            if (changeDescriptions)
                            {
                                olddesc = alignment.Description;
                                newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                if (olddesc != newdesc)
                                {
                                    alignment.Description = newdesc;
                                    ed.WriteMessage("\n" + functionid + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                }
                            }



                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(functionid + "::Failed {0}", ex.Message);
                }
                acTrans.Commit();
                RefreshAutocad();
            }

            return numcountOut;

        }

        /// <summary>
        /// Renames profiles, which are reached through alignments. In whole-drawing mode each
        /// alignment contributes its own profile ids in turn. In selection mode the picked profiles
        /// are processed once, during the first alignment's pass. A drawing with no alignments
        /// therefore renames no profiles in either mode, even when profiles were picked.
        /// </summary>
        public int FindAndReplaceProfiles(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection,
            string addPrefix_text, string addSuffix_text, bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {

            string functionid = "FindAndReplaceProfiles";

            int numcountOut = 0;

            ObjectIdCollection grabbedTargetObjects = new ObjectIdCollection();

            string oldname;
            string newdesc;
            string olddesc;

            using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    // The alignment ids are fetched in both modes because the loop over alignments
                    // drives the selection case as well.
                    ObjectIdCollection alignmentIds = civildoc.GetAlignmentIds();

                    foreach (ObjectId alignmentId in alignmentIds)
                    {
                        using (Alignment alignment = alignmentId.GetObject(OpenMode.ForWrite) as Alignment)
                        {
                            // When working from a selection, userSelection is scanned and its
                            // profiles renamed on the first alignment's pass only.
                            if (changeEntireDrawing)
                            {
                                // The assignment replaces the list for each alignment, so every
                                // profile is visited once, during the pass of the alignment that
                                // owns it.
                                grabbedTargetObjects = alignment.GetProfileIds();
                            
                            }
                            
                            else
                            {
                                foreach (ObjectId oid in userSelection)
                                {
                                    DBObject dbo = oid.GetObject(OpenMode.ForRead);
                                    if (dbo.GetType() == typeof(Profile))
                                    {
                                        ed.WriteMessage("\n" + functionid + "::Added = " + oid.ToString() + "Type: = " + dbo.GetType()?.ToString());
                                        grabbedTargetObjects.Add(oid);
                                    }
                                }
                            }
                            
                            foreach (ObjectId oid in grabbedTargetObjects)
                            {
                                using (Profile profile = oid.GetObject(OpenMode.ForWrite) as Profile)
                                {
                                    oldname = profile.Name;
                                    string newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                    if (oldname != newname)
                                    {
                                        profile.Name = newname;
                                        ed.WriteMessage("\n" + functionid + "::Replaced" + oldname + " with " + newname);
                                        numcountOut++;
                                    }

                                    if (changeDescriptions)
                                    {
                                        olddesc = profile.Description;
                                        newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                        if (olddesc != newdesc)
                                        {
                                            profile.Description = newdesc;
                                            ed.WriteMessage("\n" + functionid + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                        }
                                    }
                                }
                            }
                            // Ends the alignment loop after one pass in selection mode. Without
                            // this break, the picked profiles would be processed again for every
                            // further alignment. With a prefix "P_", for example, three alignments
                            // would turn a picked profile "A" into "P_P_P_A".
                            if (!changeEntireDrawing) break;
                        }
                    }


                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(functionid + "::Failed {0}", ex.Message);
                }
                acTrans.Commit();
                RefreshAutocad();
            }

            return numcountOut;

        }

        /// <summary>
        /// Renames the pipe networks themselves, not their parts; pipes and structures have their
        /// own methods. Ids come from GetPipeNetworkIds or from picked objects whose type is
        /// exactly Network.
        /// </summary>
        public int FindAndReplacePipeNetworks(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection,
            string addPrefix_text, string addSuffix_text, bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {

            string functionid = "FindAndReplacePipeNetworks";

            int numcountOut = 0;

            ObjectIdCollection grabbedTargetObjects = new ObjectIdCollection();

            string oldname;
            string newdesc;
            string olddesc;

            using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    if (changeEntireDrawing)
                    {
                        grabbedTargetObjects = civildoc.GetPipeNetworkIds();
                    }
                    else
                    {
                        foreach (ObjectId oid in userSelection)
                        {
                            
                            DBObject dbo = oid.GetObject(OpenMode.ForRead);
                            if (dbo.GetType() == typeof(Network))
                            {
                                ed.WriteMessage("\n" + functionid + "::Added = " + oid.ToString() + "Type: = " + dbo.GetType()?.ToString());
                                grabbedTargetObjects.Add(oid);
                            }
                        }
                    }

                    foreach (ObjectId oid in grabbedTargetObjects)
                    {
                        using (Network network = oid.GetObject(OpenMode.ForWrite) as Network)
                        {

                            oldname = network.Name;
                            string newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                            if (oldname != newname)
                            {
                                network.Name = newname;
                                ed.WriteMessage("\n" + functionid + "::Replaced" + oldname + " with " + newname);
                                numcountOut++;
                            }

                            if (changeDescriptions)
                            {
                                olddesc = network.Description;
                                newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                if (olddesc != newdesc)
                                {
                                    network.Description = newdesc;
                                    ed.WriteMessage("\n" + functionid + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                }
                            }



                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(functionid + "::Failed {0}", ex.Message);
                }
                acTrans.Commit();
                RefreshAutocad();
            }

            return numcountOut;

        }

        /// <summary>
        /// Renames pipes and, optionally, their descriptions. In whole-drawing mode it covers the
        /// pipes of each network the Civil document lists. Name changes from all networks add up to
        /// one returned total.
        /// </summary>
        public int FindAndReplacePipe(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection,
            string addPrefix_text, string addSuffix_text, bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {

            string functionid = "FindAndReplacePipe";

            int numcountOut = 0;

            ObjectIdCollection grabbedTargetObjects = new ObjectIdCollection();

            string oldname;
            string newdesc;
            string olddesc;

            using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    // Pipes are reached through their networks. The entire-drawing case takes each
                    // network's pipe ids in turn, while the selection case scans userSelection on
                    // the first network's pass only.
                    ObjectIdCollection pipenetworkIds = civildoc.GetPipeNetworkIds();
                    foreach (ObjectId networkId in pipenetworkIds)
                    {
                        using (Network network = networkId.GetObject(OpenMode.ForWrite) as Network)
                        {
                            if (changeEntireDrawing)
                            {
                                // The list is replaced for each network rather than appended to,
                                // so no pipe is processed twice.
                                grabbedTargetObjects = network.GetPipeIds();
                            }
                                
                            else
                            {
                                foreach (ObjectId oid in userSelection)
                                {

                                    DBObject dbo = oid.GetObject(OpenMode.ForRead);
                                    if (dbo.GetType() == typeof(Pipe))
                                    {
                                        ed.WriteMessage("\n" + functionid + "::Added = " + oid.ToString() + "Type: = " + dbo.GetType()?.ToString());
                                        grabbedTargetObjects.Add(oid);
                                    }
                                }
                            }

                            foreach (ObjectId oid in grabbedTargetObjects)
                            {
                                using (Pipe pipe = oid.GetObject(OpenMode.ForWrite) as Pipe)
                                {
                                    oldname = pipe.Name;
                                    string newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                    if (oldname != newname)
                                    {
                                        pipe.Name = newname;
                                        ed.WriteMessage("\n" + functionid + "::Replaced" + oldname + " with " + newname);
                                        numcountOut++;
                                    }

                                    if (changeDescriptions)
                                    {
                                        olddesc = pipe.Description;
                                        newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                        if (olddesc != newdesc)
                                        {
                                            pipe.Description = newdesc;
                                            ed.WriteMessage("\n" + functionid + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                        }
                                    }
                                }
                            }
                            // Without this break, each further network would apply the replacement
                            // and any prefix to the picked pipes again. If the drawing has no
                            // networks, the outer loop never runs and picked pipes are left
                            // untouched.
                            if (!changeEntireDrawing) break;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(functionid + "::Failed {0}", ex.Message);
                }
                acTrans.Commit();
                RefreshAutocad();
            }

            return numcountOut;

        }

        /// <summary>
        /// Renames the structures of pipe networks: the name first and then, when requested, the
        /// description. Returns the number of names changed across all networks.
        /// </summary>
        public int FindAndReplaceStructures(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection,
            string addPrefix_text, string addSuffix_text, bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {

            string functionid = "FindAndReplaceStructures";

            int numcountOut = 0;

            ObjectIdCollection grabbedTargetObjects = new ObjectIdCollection();

            string oldname;
            string newdesc;
            string olddesc;

            using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    // Structures are reached through their networks in the same way as pipes:
                    // per-network ids for the whole drawing, or one scan of userSelection on the
                    // first network's pass.
                    ObjectIdCollection pipenetworkIds = civildoc.GetPipeNetworkIds();
                    foreach (ObjectId networkId in pipenetworkIds)
                    {
                        using (Network network = networkId.GetObject(OpenMode.ForWrite) as Network)
                        {
                            if (changeEntireDrawing)
                            {
                                grabbedTargetObjects = network.GetStructureIds();
                            
                            }
                            
                            else
                            {
                                foreach (ObjectId oid in userSelection)
                                {
                                    DBObject dbo = oid.GetObject(OpenMode.ForRead);
                                    // The filter requires the exact Structure type. Pipes in the
                                    // same selection are skipped here and are left for
                                    // FindAndReplacePipe.
                                    if (dbo.GetType() == typeof(Structure))
                                    {
                                        ed.WriteMessage("\n" + functionid + "::Added = " + oid.ToString() + "Type: = " + dbo.GetType()?.ToString());
                                        grabbedTargetObjects.Add(oid);
                                    }
                                }
                            }

                            foreach (ObjectId oid in grabbedTargetObjects)
                            {
                                using (Structure structure = oid.GetObject(OpenMode.ForWrite) as Structure)
                                {
                                    oldname = structure.Name;
                                    string newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                    if (oldname != newname)
                                    {
                                        structure.Name = newname;
                                        ed.WriteMessage("\n" + functionid + "::Replaced" + oldname + " with " + newname);
                                        numcountOut++;
                                    }

                                    if (changeDescriptions)
                                    {
                                        olddesc = structure.Description;
                                        newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                        if (olddesc != newdesc)
                                        {
                                            structure.Description = newdesc;
                                            ed.WriteMessage("\n" + functionid + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                        }
                                    }
                                }
                            }
                            if (!changeEntireDrawing) break;
                        }
                    }


                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(functionid + "::Failed {0}", ex.Message);
                }
                acTrans.Commit();
                RefreshAutocad();
            }

            return numcountOut;

        }

        /// <summary>
        /// Renames sites and, optionally, their descriptions in one flat pass. Ids come from
        /// GetSiteIds or from picked objects of exact type Site, and each site is written only if
        /// its text changed.
        /// </summary>
        public int FindAndReplaceSites(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection,
            string addPrefix_text, string addSuffix_text, bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {

            string functionid = "FindAndReplaceSites";

            int numcountOut = 0;

            ObjectIdCollection grabbedTargetObjects = new ObjectIdCollection();

            string oldname;
            string newdesc;
            string olddesc;

            using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    if (changeEntireDrawing)
                    {                    
                        grabbedTargetObjects = civildoc.GetSiteIds();
                        
                    }
                    
                    else 
                    {
                        foreach (ObjectId oid in userSelection)
                        {
                            DBObject dbo = oid.GetObject(OpenMode.ForRead);
                            if (dbo.GetType() == typeof(Site))
                            {
                                ed.WriteMessage("\n" + functionid + "::Added = " + oid.ToString() + "Type: = " + dbo.GetType()?.ToString());
                                grabbedTargetObjects.Add(oid);
                            }
                        }
                    }

                    foreach (ObjectId oid in grabbedTargetObjects)
                    {
                        using (Site site = oid.GetObject(OpenMode.ForWrite) as Site)
                        {
                            oldname = site.Name;
                            string newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                            if (oldname != newname)
                            {
                                site.Name = newname;
                                ed.WriteMessage("\n" + functionid + "::Replaced" + oldname + " with " + newname);
                                numcountOut++;
                            }

                            if (changeDescriptions)
                            {
                                olddesc = site.Description;
                                newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                if (olddesc != newdesc)
                                {
                                    site.Description = newdesc;
                                    ed.WriteMessage("\n" + functionid + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                }
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(functionid + "::Failed {0}", ex.Message);
                }
                acTrans.Commit();
                RefreshAutocad();
            }

            return numcountOut;

        }

        /// <summary>
        /// Renames point groups and, when changeDescriptions is set, their descriptions. In
        /// whole-drawing mode the point groups come from civildoc.PointGroups, and enumerating that
        /// collection yields ObjectIds that are opened for write one at a time. The returned count
        /// covers changed names.
        /// </summary>
        public int FindAndReplacePointGroups(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection,
            string addPrefix_text, string addSuffix_text, bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {
            string functionid = "FindAndReplacePointGroups";


            int numcountOut = 0;

            string oldname;
            string newdesc;
            string olddesc;

            using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
                try
                {

                    
                    PointGroupCollection pointgroupcollection;
                    if (changeEntireDrawing)
                    {
                        pointgroupcollection = civildoc.PointGroups;
                    }

                    else
                    {
                        pointgroupcollection = null;
                    }

                    foreach (ObjectId oid in pointgroupcollection)
                    {
                        using (PointGroup pointgroup = oid.GetObject(OpenMode.ForWrite) as PointGroup)
                        {
                            oldname = pointgroup.Name;
                            string newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                            if (oldname != newname)
                            {
                                pointgroup.Name = newname;
                                ed.WriteMessage("\n" + functionid + "::Replaced" + oldname + " with " + newname);
                                numcountOut++;
                            }

                            if (changeDescriptions)
                            {
                                olddesc = pointgroup.Description;
                                newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                if (olddesc != newdesc)
                                {
                                    pointgroup.Description = newdesc;
                                    ed.WriteMessage("\n" + functionid + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                }
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(functionid + "::Failed {0}", ex.Message);
                }
                acTrans.Commit();
                RefreshAutocad();
            }

            return numcountOut;

        }

        /// <summary>
        /// Renames feature lines, gathered site by site plus one extra pass for feature lines that
        /// belong to no site. The result counts renamed feature lines over all passes.
        /// </summary>
        public int FindAndReplaceFeatureLines(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection,
            string addPrefix_text, string addSuffix_text, bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {

            string functionid = "FindAndReplaceFeatureLines";

            int numcountOut = 0;

            ObjectIdCollection grabbedTargetObjects = new ObjectIdCollection();

            string oldname;
            string newdesc;
            string olddesc;

            using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
                try
                {

                    // Feature lines are gathered site by site, then, on a last pass with no site,
                    // those that belong to no site. The selection case takes the first pass only,
                    // so it runs in a drawing with no sites too.
                    ObjectIdCollection siteids = civildoc.GetSiteIds();
                    // A null id is appended as the marker for the siteless pass. Example: a
                    // drawing with sites S1 and S2 yields three passes, S1, S2 and the null entry,
                    // and the last pass reads GetSitelessFeatureLineIds.
                    siteids.Add(ObjectId.Null);

                    foreach (ObjectId siteId in siteids)
                    {
                        // The null id is never opened. On that pass site is null, which a using
                        // statement accepts, and nothing is disposed for it.
                        using (Site site = siteId.IsNull ? null : siteId.GetObject(OpenMode.ForWrite) as Site)
                        {
                            if (changeEntireDrawing)
                            {
                                // Each pass replaces the list, so every feature line is processed
                                // once, either under its own site or in the siteless pass.
                                grabbedTargetObjects = site == null ? civildoc.GetSitelessFeatureLineIds() : site.GetFeatureLineIds();
                                
                            }
                            
                            else
                            {
                                foreach (ObjectId oid in userSelection)
                                {
                                    DBObject dbo = oid.GetObject(OpenMode.ForRead);
                                    if (dbo.GetType() == typeof(FeatureLine))
                                    {
                                        ed.WriteMessage("\n" + functionid + "::Added = " + oid.ToString() + "Type: = " + dbo.GetType()?.ToString());
                                        grabbedTargetObjects.Add(oid);
                                    }
                                }
                            }
                            
                            foreach (ObjectId oid in grabbedTargetObjects)
                            {
                                using (FeatureLine feature = oid.GetObject(OpenMode.ForWrite) as FeatureLine)
                                {
                                    oldname = feature.Name;
                                    string newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                    if (oldname != newname)
                                    {
                                        feature.Name = newname;
                                        ed.WriteMessage("\n" + functionid + "::Replaced" + oldname + " with " + newname);
                                        numcountOut++;
                                    }

                                    if (changeDescriptions)
                                    {
                                        olddesc = feature.Description;
                                        newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                        if (olddesc != newdesc)
                                        {
                                            feature.Description = newdesc;
                                            ed.WriteMessage("\n" + functionid + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                        }
                                    }
                                }
                            }
                            if (!changeEntireDrawing) break;
                        }
                    }


                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(functionid + "::Failed {0}", ex.Message);
                }
                acTrans.Commit();
                RefreshAutocad();
            }

            return numcountOut;

        }

        /// <summary>
        /// Renames assemblies, reading civildoc.AssemblyCollection in whole-drawing mode. Names and
        /// optional descriptions go through the same compare-then-write steps, and the method
        /// returns the number of names changed.
        /// </summary>
        public int FindAndReplaceAssemblies(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection,
            string addPrefix_text, string addSuffix_text, bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {
            string functionid = "FindAndReplaceAssemblies";


            int numcountOut = 0;

            string oldname;
            string newdesc;
            string olddesc;

            using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
                try
                {


                    AssemblyCollection assemblycollection;

                    if (changeEntireDrawing)
                    {
                        assemblycollection = civildoc.AssemblyCollection;
                    }
                    
                    else
                    {

                        assemblycollection = null;
                    }


                    foreach (ObjectId oid in assemblycollection)
                    {
                        using (Assembly assembly = oid.GetObject(OpenMode.ForWrite) as Assembly)
                        {

                            oldname = assembly.Name;
                            string newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                            if (oldname != newname)
                            {
                                assembly.Name = newname;
                                ed.WriteMessage("\n" + functionid + "::Replaced" + oldname + " with " + newname);
                                numcountOut++;
                            }

                            if (changeDescriptions)
                            {
                                olddesc = assembly.Description;
                                newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                if (olddesc != newdesc)
                                {
                                    assembly.Description = newdesc;
                                    ed.WriteMessage("\n" + functionid + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                }
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(functionid + "::Failed {0}", ex.Message);
                }
                acTrans.Commit();
                RefreshAutocad();
            }

            return numcountOut;

        }

        /// <summary>
        /// Renames corridors, reading civildoc.CorridorCollection in whole-drawing mode. It uses
        /// the same compare-then-write steps for names and optional descriptions and returns the
        /// number of names changed.
        /// </summary>
        public int FindAndReplaceCorridors(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection,
            string addPrefix_text, string addSuffix_text, bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {
            string functionid = "FindAndReplaceCorridors";


            int numcountOut = 0;

            string oldname;
            string newdesc;
            string olddesc;

            using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
                try
                {

                    CorridorCollection corridorcollection;

                    if (changeEntireDrawing)
                    {
                        corridorcollection = civildoc.CorridorCollection;
                    }

                    else
                    {
                        corridorcollection = null;
                    }                

                    foreach (ObjectId oid in corridorcollection)
                    {
                        using (Corridor corridor = oid.GetObject(OpenMode.ForWrite) as Corridor)
                        {
                            oldname = corridor.Name;
                            string newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                            if (oldname != newname)
                            {
                                corridor.Name = newname;
                                ed.WriteMessage("\n" + functionid + "::Replaced" + oldname + " with " + newname);
                                numcountOut++;
                            }

                            if (changeDescriptions)
                            {
                                olddesc = corridor.Description;
                                newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                if (olddesc != newdesc)
                                {
                                    corridor.Description = newdesc;
                                    ed.WriteMessage("\n" + functionid + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                }
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(functionid + "::Failed {0}", ex.Message);
                }
                acTrans.Commit();
                RefreshAutocad();
            }

            return numcountOut;

        }

        /// <summary>
        /// Walks civildoc.CorridorCollection and renames corridors with the same steps as
        /// FindAndReplaceCorridors. Returns the number of corridor names it changed.
        /// </summary>
        public int FindAndReplaceIntersections(string str_find, string str_replace, bool changeEntireDrawing, ObjectIdCollection userSelection,
            string addPrefix_text, string addSuffix_text, bool changeDescriptions = false, bool addPrefix = false, bool addSuffix = false)
        {
            string functionid = "FindAndReplaceSurfaces";


            int numcountOut = 0;

            string oldname;
            string newdesc;
            string olddesc;

            using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
                try
                {

                    CorridorCollection corridorcollection;
                    if (changeEntireDrawing)
                    {
                        corridorcollection = civildoc.CorridorCollection;
                    }

                    else
                    {
                        corridorcollection = null;
                    }


                    foreach (ObjectId oid in corridorcollection)
                    {
                        using (Corridor corridor = oid.GetObject(OpenMode.ForWrite) as Corridor)
                        {
                            oldname = corridor.Name;
                            string newname = GetNewName(oldname, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                            if (oldname != newname)
                            {
                                corridor.Name = newname;
                                ed.WriteMessage("\n" + functionid + "::Replaced" + oldname + " with " + newname);
                                numcountOut++;
                            }

                            if (changeDescriptions)
                            {
                                olddesc = corridor.Description;
                                newdesc = GetNewName(olddesc, str_find, str_replace, addPrefix_text, addSuffix_text, addPrefix, addSuffix);
                                if (olddesc != newdesc)
                                {
                                    corridor.Description = newdesc;
                                    ed.WriteMessage("\n" + functionid + "::ReplacedDesc" + olddesc + " with " + newdesc);
                                }
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(functionid + "::Failed {0}", ex.Message);
                }
                acTrans.Commit();
                RefreshAutocad();
            }

            return numcountOut;

        }

        /// <summary>
        /// Builds the replacement text for a name or description. Every occurrence of str_find is
        /// replaced, case-sensitively, then the prefix and suffix are applied. Example: "EG-OLD"
        /// with find "OLD", replace "NEW", prefix "P_" and suffix "_1" becomes "P_EG-NEW_1". The
        /// prefix and suffix are attached only when the addPrefix and addSuffix parameters are set.
        /// </summary>
        public String GetNewName(String oldname, String str_find, String str_replace,
            String addPrefix_text, String addSuffix_text, Boolean addPrefix, Boolean addSuffix)
        {
            // An empty str_find replaces nothing, so only the prefix and suffix are added.
            // string.Replace throws on a null str_find and on a null oldname. Inside the rename
            // methods that exception lands in their catch block and ends the loop for every object
            // after it.
            String newname = str_find == "" ? oldname : oldname.Replace(str_find, str_replace);
            // The prefix is attached after the replacement, so the prefix text is never searched.
            // With addPrefix set it is added on every call, so running the tool twice with prefix
            // "P_" turns "EG" into "P_P_EG".
            if (addPrefix) newname = addPrefix_text + newname;
            if (addSuffix) newname = newname + addSuffix_text;

            return newname;
        }

        /// <summary>
        /// Makes the committed changes visible on screen. It enables graphics flushing on the
        /// document's transaction manager, queues a flush, and then flushes graphics at once. Every
        /// rename method calls it after committing, and GetUserSelection calls it after the
        /// selection prompt.
        /// </summary>
        public void RefreshAutocad()
        {
            doc.TransactionManager.EnableGraphicsFlush(true);
            doc.TransactionManager.QueueForGraphicsFlush();
            Autodesk.AutoCAD.Internal.Utils.FlushGraphics();
        }

        /// <summary>
        /// Asks the user to pick objects while the form is hidden, then shows the form again and
        /// returns the picked ids. It returns null, not an empty collection, when the prompt is
        /// cancelled, fails or yields nothing. Callers must therefore test for null before storing
        /// the result in userSelection or iterating over it. The ids are not filtered here; each
        /// rename method applies its own type test.
        /// </summary>
        public ObjectIdCollection GetUserSelection(string requesttext, FindReplaceUserControl form)
        {

            // The form is hidden so the user can pick objects in the drawing. Both return paths
            // below show it again.
            form.Hide();
            ObjectIdCollection selectedIds = new ObjectIdCollection();

            PromptSelectionOptions selectionOptions = new PromptSelectionOptions();
            selectionOptions.MessageForAdding = requesttext;
            // requesttext becomes the prompt shown while objects are added. Sub-selections are
            // allowed, and the ids taken are whatever each SelectedObject reports.
            selectionOptions.AllowSubSelections = true;

            PromptSelectionResult selectionResult = ed.GetSelection(selectionOptions);
            // Any status other than OK, such as a cancel, leaves selectedIds empty, which leads to
            // the null return below.
            if (selectionResult.Status == PromptStatus.OK)
            {

                SelectionSet selectionSet = selectionResult.Value;

                foreach (SelectedObject selectedObject in selectionSet)
                {
                    selectedIds.Add(selectedObject.ObjectId);
                }
            }
            RefreshAutocad();
            
            if(selectedIds.Count > 0)
            {
                ed.WriteMessage("GetUserSelection::Selected " + selectedIds.Count.ToString() + " Objects");
                RefreshAutocad();
                
                form.Show();
                return selectedIds;
            }
            
            else
            {
                ed.WriteMessage("GetUserSelection::Selection Failed or Null");
                RefreshAutocad();
                form.Show();
                return null;
            }

        }
    }


}
