/*
 * Lets a user pick folders of drawings, reads the external references of each drawing into an
 * editable list, and writes edited paths and names back into the drawings. The expected order is
 * GetDwgsToEdit to fill the drawing list, then GetRefsToEdit, which reads each drawing through
 * GetXrefs. After that come FindReplaceReferences or edits made in the grid, and finally
 * ApplyReferenceChanges to save. Drawings are read into side databases, not opened as documents.
 * Each method reports its outcome in the status message field, which the control reads after every
 * call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;

namespace CeeThreeDeeFree.XrefRenamer
{
    public class XrefRenamerViewModel
    {
        //Constructors

        public XrefRenamerViewModel()
        {

            // All lists start empty rather than null, and the Count checks in the methods below
            // rely on that.
            dwgsToEdit = new List<DrawingFile>();
            dwgsToEditXrefs = new List<DrawingFile>();
            refsToEdit = new List<DrawingReference>();
            refsToEditOriginal = new List<DrawingReference>();
            statusMessage = "Select Drawings to Get References From";
        }


        //Instantiate Backing Fields

        private List<DrawingFile> dwgsToEdit;
        /// <summary>
        /// Holds the DrawingFile objects that GetXrefs creates as parents of nested references;
        /// nothing clears it, so it grows with every read.
        /// </summary>
        private List<DrawingFile> dwgsToEditXrefs;
        private List<DrawingReference> refsToEdit;
        private List<DrawingReference> refsToEditOriginal;
        /// <summary>
        /// Set only when the folder dialog returns OK, so it keeps the last folder the user chose.
        /// </summary>
        private string folderContainingDwgs;
        private FolderBrowserDialog folderBrowserDialog;
        private string statusMessage;


        //Instantiate Public Properties

        public List<DrawingFile> DwgsToEdit
        {
            get { return dwgsToEdit; }
            set { dwgsToEdit = value; OnPropertyChanged("DwgsToEdit"); }
        }

        public List<DrawingReference> RefsToEdit
        {
            get { return refsToEdit; }
            set { refsToEdit = value; OnPropertyChanged("RefsToEdit"); }
        }

        public List<DrawingReference> RefsToEditOriginal
        {
            get { return refsToEditOriginal; }
            set { refsToEditOriginal = value; OnPropertyChanged("RefsToEditOriginal"); }
        }

        public List<DrawingFile> DwgsToEditXrefs
        {
            get { return dwgsToEditXrefs; }
            set { dwgsToEditXrefs = value; OnPropertyChanged("DwgsToEditXrefs"); }
        }
                public string StatusMessage
        {
            get { return statusMessage; }
            set { statusMessage = value; OnPropertyChanged("StatusMessage"); }
        }

        //PropertyChanged event + trigger methods

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; the property setters call it,
        /// but the methods of this class assign the fields directly.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }

        //Methods

        public void GetDwgsToEdit(System.IO.SearchOption getSubFolders = System.IO.SearchOption.TopDirectoryOnly)
        {
            // Add all .dwg files in a folder to a list.
            DialogResult dr;

            // With drawings already listed the user chooses: Yes starts new drawing and reference
            // lists, No keeps both and appends, so choosing the same folder again lists its
            // drawings twice.
            if (dwgsToEdit.Count > 0)
            {
                string message = "Do you want to clear the current drawing list. 'No' will append drawings to list";
                string title = "Drawing list clear?";
                MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                DialogResult result = MessageBox.Show(message, title, buttons);
                if (result == DialogResult.Yes)
                {
                    dwgsToEdit = new List<DrawingFile>();
                    refsToEdit = new List<DrawingReference>();
                }
                else if (result == DialogResult.No)
                {
                    //Do nothing and append to list
                }
            }

            folderBrowserDialog = new FolderBrowserDialog();

            folderBrowserDialog.Description = "Select a directory containing dwgs to extract references from";
            folderBrowserDialog.ShowNewFolderButton = false;
            dr = folderBrowserDialog.ShowDialog();
            if (dr == DialogResult.OK)
            {
                folderContainingDwgs = folderBrowserDialog.SelectedPath;
            }
            // Cancelling the dialog searches no folder, not even the one chosen before.
            if (dr != DialogResult.OK || string.IsNullOrEmpty(folderContainingDwgs))
            {
                statusMessage = "No Drawings Found in selected path";
                return;
            }
            // The search option comes from the control's subfolder check box; AllDirectories also
            // finds drawings in every subfolder.
            string[] pathArray = System.IO.Directory.GetFiles(folderContainingDwgs, "*.dwg", getSubFolders);
            if (pathArray.Length > 0)
            {
                foreach (string p in pathArray)
                {
                    dwgsToEdit.Add(new DrawingFile(Path.GetFileName(p), p,true,false));
                }
                // The count covers the whole list, so after appending it includes drawings found
                // before: 3 listed plus 4 found gives "7 drawings found".
                statusMessage = dwgsToEdit.Count.ToString() + " drawings found. Select desired drawings then press Get References";
            }
            else
            {
                statusMessage = "No Drawings Found in selected path";
            }
        }


        /// <summary>
        /// Reads the references of every listed drawing into refsToEdit, replacing any list read
        /// before; a drawing that GetXrefs can't read adds nothing, and the summary names the last
        /// such drawing.
        /// </summary>
        public void GetRefsToEdit(bool getNestedXrefs = true)
        {
            if (dwgsToEdit.Count < 1)
            {
                statusMessage = "No drawings are in the list. Please choose some drawings";
                return;
            }
            // get xrefs for each drawing
            // if list is not null, override it
            if (refsToEdit.Count > 0)
            {
                refsToEdit = new List<DrawingReference>();
            }

            int progressCount = 0;
            // The last drawing that couldn't be read, so that the summary tells of it.
            string readFailure = "";

            foreach (DrawingFile df in dwgsToEdit)
            {
                // The progress text counts drawings finished before this one, starting at 0; when
                // GetXrefs fails it overwrites statusMessage with its error, which readFailure
                // then copies.
                statusMessage = progressCount.ToString()+@"\"+ dwgsToEdit.Count.ToString()+" host drawings checked for references";
                progressCount++;
                List<DrawingReference> drDrawings = GetXrefs(df, getNestedXrefs);
                if (drDrawings != null)
                {
                    foreach (DrawingReference d in drDrawings)
                    {
                        refsToEdit.Add(d);
                    }
                }
                else
                {
                    // For a drawing named site.dwg this gives ". site.dwg: Failed to read xrefs -
                    // " and the exception message, appended to the summary below; an earlier
                    // failure is overwritten.
                    readFailure = ". " + df.DrawingName + ": " + statusMessage;
                }
            }
            if (refsToEdit != null)
            {
                refsToEditOriginal = refsToEdit;
                statusMessage = refsToEdit.Count.ToString() + " xrefs found in "+ dwgsToEdit.Count.ToString() + " drawings. Now make reference changes and press Apply Changes" + readFailure;
            }
            else
            {
                statusMessage = 0.ToString() + " xrefs found in " + dwgsToEdit.Count.ToString() + " drawings. Chose some drawings that have references";

            }

        }

        /// <summary>
        /// Asks at the command line for the text to find and its replacement, and replaces it in
        /// every listed reference's path; the drawings change only when Apply Changes is pressed.
        /// </summary>
        public void FindReplaceReferences()
        {
            string findText = Tools.PromptUserString("Text to find in the reference paths");
            if (string.IsNullOrEmpty(findText))
            {
                statusMessage = "No text to find was given";
                return;
            }
            // A null answer becomes an empty string, so the found text is deleted from the paths.
            string replaceText = Tools.PromptUserString("Text to replace it with") ?? "";
            int changed = 0;
            // Contains and Replace are case-sensitive and Replace changes every occurrence:
            // finding Old and replacing with New turns ..\Old\Old.dwg into ..\New\New.dwg.
            foreach (DrawingReference dr in refsToEdit.Where(r => r.DrawingPath.Contains(findText)))
            {
                dr.DrawingPath = dr.DrawingPath.Replace(findText, replaceText);
                changed++;
            }
            // The count is of references changed, not of occurrences replaced.
            statusMessage = changed.ToString() + " reference paths changed. Press Apply Changes to save them to the drawings";
        }

        /// <summary>
        /// Writes each listed reference's path and name into the xref it was read from and saves
        /// its host drawing. The references of a host are matched to its xrefs in the order that
        /// GetXrefs read them from the host's xref graph, since their names may have changed. A
        /// path that names a folder keeps the xref's file name inside that folder.
        /// </summary>
        public void ApplyReferenceChanges()
        {
            int savedDrawings = 0;
            // Grouping by the host drawing each reference was read from means each host is read
            // and saved once.
            foreach (var hostRefs in refsToEdit.GroupBy(r => r.HostDrawing))
            {
                string hostPath = hostRefs.Key.DrawingPath;
                List<DrawingReference> refList = hostRefs.ToList();
                using (Database db = new Database(false, true))
                {
                    try
                    {
                        // Reading with OpenForReadAndAllShare and then CloseInput(true) loads the
                        // whole drawing and releases the file, which lets SaveAs write back over
                        // hostPath.
                        db.ReadDwgFile(hostPath, FileOpenMode.OpenForReadAndAllShare, false, null);
                        db.CloseInput(true);
                        XrefGraph xg = db.GetHostDwgXrefGraph(true);
                        using (Transaction tr = db.TransactionManager.StartTransaction())
                        {
                            int refIndex = 0;
                            // Nested nodes and nodes with a loaded Database are skipped, the nodes
                            // GetXrefs lists when nested xrefs are not requested, and the next
                            // entry of refList is paired with each node that remains. The pairing
                            // holds only while refList has one entry per such node, in graph
                            // order.
                            for (int i = 0; i < xg.NumNodes && refIndex < refList.Count; i++)
                            {
                                XrefGraphNode xgn = xg.GetXrefNode(i);
                                if (xgn.IsNested || xgn.Database != null) continue;
                                DrawingReference dr = refList[refIndex++];
                                BlockTableRecord reference = (BlockTableRecord)tr.GetObject(xgn.BlockTableRecordId, OpenMode.ForWrite);
                                string newPath = dr.DrawingPath;
                                // A relative path is tested against the host's folder: with the
                                // host in Proj\Site and a new path ..\Base naming the existing
                                // folder Proj\Base, the path becomes ..\Base\ plus the xref's
                                // current file name. A rooted path is tested as it stands, since
                                // Path.Combine returns it unchanged.
                                if (Directory.Exists(Path.Combine(Path.GetDirectoryName(hostPath), newPath)))
                                {
                                    newPath = Path.Combine(newPath, Path.GetFileName(reference.PathName));
                                }
                                reference.PathName = newPath;
                                reference.Name = dr.ReferenceName;
                            }
                            // The edits are committed before SaveAs so that they are in the
                            // database being written.
                            tr.Commit();
                        }
                        // DwgVersion.Current writes the drawing in the running application's
                        // current format, whatever format the host had.
                        db.SaveAs(hostPath, DwgVersion.Current);
                        savedDrawings++;
                    }
                    catch (System.Exception ex)
                    {
                        // The first failure ends the run: hosts saved before it keep their
                        // changes, later hosts are not touched, and the saved count is not
                        // reported.
                        statusMessage = "Failed to apply changes to " + hostPath + " - " + ex.Message;
                        return;
                    }
                }
            }
            statusMessage = "Reference changes saved to " + savedDrawings.ToString() + " drawings";
        }

        

        /// <summary>
        /// A relative path such as ..\Base\site.dwg is resolved against the folder of currentFile,
        /// the drawing that holds the reference; Path.Combine returns pathToCheck unchanged when it
        /// is already absolute.
        /// </summary>
        public bool FileExists(string currentFile, string pathToCheck)
        {
            //Resolves the path against the referencing drawing's folder and checks that the file exists
            string currentPath = Path.GetDirectoryName(currentFile);
            string testConcatenation = Path.Combine(currentPath, pathToCheck);
            // GetFullPath collapses the .. segments before File.Exists checks the file.
            string testStringFullPath = Path.GetFullPath(testConcatenation);
            
            if (!(File.Exists(testStringFullPath)))
            {
                return false;
            } 
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Reads a drawing's xref graph and returns one DrawingReference per external reference
        /// node, marked Resolved or File Not Found. Nested xrefs are included only when
        /// getNestedXrefs is true, each with a parent DrawingFile built from the xref above it.
        /// Returns null when the drawing can't be read.
        /// </summary>
        public List<DrawingReference> GetXrefs(DrawingFile file, bool getNestedXrefs = false)
        {
            {
                //Make a reference list
                List<DrawingReference> refList = new List<DrawingReference>();

                // Read the file into a side database without opening it as a document
                using (Database db = new Database(true, true))
                {
                    XrefGraph xg = null;
                    try
                    {
                        db.ResolveXrefs(true, false);
                        // If reading fails, null is returned, with the error in the status
                        // message.
                        db.ReadDwgFile(file.DrawingPath, FileShare.Read, false, null);
                        xg = db.GetHostDwgXrefGraph(true);
                    }
                    catch (System.Exception ex)
                    {
                        statusMessage = "Failed to read xrefs - " + ex.Message;
                        return null;
                    }

                    // Get the XRef Graph 
                    if (xg != null)
                    {
                        using (Transaction tr = db.TransactionManager.StartTransaction())
                        {
                            for (int i = 0; i < xg.NumNodes; i++)
                            {
                                //Xref Path Checks
                                DrawingFile parentFile = null;
                                string refName, refPath = null, resolved = null;
                                bool isOverlay = true;
                                bool isNested = false;

                                XrefGraphNode xgn = xg.GetXrefNode(i);
                                refName = xgn.Name;

                                // Only do parent/nesting check if it is a nested xref
                                if (xgn.IsNested && getNestedXrefs && xgn.Database == null)
                                {
                                    isNested = true;
                                    // Walks back from node i to the non-nested nodes above it; a
                                    // new parent file is created only when such a node is directly
                                    // above (j == 1), and every one found further up just
                                    // re-selects the last parent created. For A, then B nested in
                                    // A, then C nested in A: B creates A's file and C reuses it.
                                    for (int j = 1; j <= i; j++)
                                    {
                                        if (!(xg.GetXrefNode(i - j).IsNested))
                                        {
                                            // refList[i - j - 1] is taken as the entry of node i -
                                            // j, which assumes the graph's first node adds no
                                            // entry and every later node adds one; the parent's
                                            // path is resolved against the host drawing's folder.
                                            if (j < 2)
                                            {
                                                //Only create a file object as needed (for nested xrefs)
                                                dwgsToEditXrefs.Add(new DrawingFile(refList[i - j - 1].ReferenceName, Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file.DrawingPath), refList[i - j - 1].DrawingPath)), true, true));
                                            }
                                            parentFile = dwgsToEditXrefs.Last();
                                        }

                                    }
                                }
                                else
                                {
                                    // Direct xrefs, and nested ones when nested xrefs are not
                                    // requested, take the host drawing as their parent.
                                    parentFile = file;
                                }


                                // Get the block table recrord
                                if (xgn.Database == null)
                                {
                                    // Only nodes without a loaded Database are read; their record
                                    // is opened through the transaction started above.
                                    BlockTableRecord reference = (BlockTableRecord)xgn.BlockTableRecordId.GetObject(OpenMode.ForRead);
                                    //Check if Xref
                                    if (reference.IsFromExternalReference)
                                    {
                                        // PathName is the path as stored, possibly relative;
                                        // FileExists below resolves it against the parent
                                        // drawing's folder, so a nested xref is checked from the
                                        // xref that holds it.
                                        refPath = reference.PathName;
                                        if (reference.IsFromOverlayReference)
                                        {
                                            //Set as overlay
                                            isOverlay = true;
                                        }
                                        else
                                        {
                                            //not overlay
                                            isOverlay = false;
                                        }
                                    }

                                    // With the path we can look up the file that is being references
                                    if (FileExists(parentFile.DrawingPath, refPath))
                                    {
                                        resolved = "Resolved";
                                    }
                                    else
                                    {
                                        resolved = "File Not Found";
                                    }

                                    //Drawing Reference Class initializer
                                    if (!(xgn.IsNested) | getNestedXrefs)
                                    {
                                        // A nested node reaches this point even when
                                        // getNestedXrefs is false, with the host as parent, and is
                                        // left out here.
                                        refList.Add(new DrawingReference(parentFile, refPath, refName, isOverlay, isNested, resolved));
                                    }
                                }
                            }
                        }
                    }
                }
                // A drawing without xrefs gives an empty list, which callers tell apart from the
                // null returned on a read failure.
                return refList;
            }
        }
    }
}
