using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using TableStyle = Autodesk.Civil.DatabaseServices.Styles.TableStyle;


namespace CeeThreeDeeFree
{
    /// <summary>
    /// Drawing management commands. Each method works on the active document at the time it is
    /// called.
    /// </summary>
    class DrawingManagementTools : Tools
    {
        /// <summary>
        /// Held in a static field so the palette persists across calls and XrefRepather can toggle
        /// its visibility.
        /// </summary>
        static PaletteSet xrefRenamerPalette;

        public void BatchExportCivilObjectsToAutocad()
        {
        }
    
        /// <summary>
        /// Erases the drawing's annotation scales that can be purged and then adds the imperial or
        /// metric scale list from the settings file. Scales still in use survive and are kept as
        /// they are.
        /// </summary>
        public void ResetScales()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // The settings file is read from the per-user roaming ApplicationData folder, so the
            // bundle must be installed there. A missing file throws before any scale is touched.
            string xmlSettings = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Autodesk\\ApplicationPlugins\\CeeThreeDeeFree.bundle\\Contents\\Resources\\CTD_Settings.xml";

            //use xpath to get the node names
            System.Xml.XPath.XPathDocument xpathDocument = new System.Xml.XPath.XPathDocument(xmlSettings);
            System.Xml.XPath.XPathNavigator xpathNavigator = xpathDocument.CreateNavigator();
            // The unit system is decided once, so both passes read the same scale list.
            bool isImperial = DrawingImperialCheck();
            // The whole purge-and-add sequence runs twice.
            for (int i = 0; i <2; i++)
            {
                List<AnnotationScale> ctdScales = new List<AnnotationScale>();
                System.Xml.XPath.XPathExpression xpathExpression;
                System.Xml.XPath.XPathNodeIterator iterator;
                if (isImperial)
                {
                    xpathExpression = xpathNavigator.Compile("Scales/Imperial/Scale");
                    iterator = xpathNavigator.Select(xpathExpression);

                }
                else
                {
                    xpathExpression = xpathNavigator.Compile("Scales/Metric/Scale");
                    iterator = xpathNavigator.Select(xpathExpression);
                }
                List<string> ctdNames = new List<string>();
                List<double> ctdDrawingScales = new List<double>();
                List<double> ctdPaperScales = new List<double>();
                while (iterator.MoveNext())
                {
                    string name = iterator.Current.GetAttribute("Name", "");
                    double drawingUnit = Convert.ToDouble(iterator.Current.GetAttribute("DrawingUnits", ""), System.Globalization.CultureInfo.InvariantCulture);
                    double paperUnits = Convert.ToDouble(iterator.Current.GetAttribute("PaperUnits", ""), System.Globalization.CultureInfo.InvariantCulture);
                    AnnotationScale scale = new AnnotationScale
                    {
                        Name = name,
                        DrawingUnits = drawingUnit,
                        PaperUnits = paperUnits
                    };
                    ctdScales.Add(scale);
                    ctdNames.Add(name);
                    ctdDrawingScales.Add(drawingUnit);
                    ctdPaperScales.Add(paperUnits);
                }
                ObjectIdCollection scaleIds = new ObjectIdCollection();
                try
                {
                    // Skip if there are no annotation scales...
                    ObjectContextManager ocm = db.ObjectContextManager;
                    if (ocm != null)
                    {
                        // Cycle through the annotation scales
                        ObjectContextCollection contextCollection = ocm.GetContextCollection("ACDB_ANNOTATIONSCALES");
                        foreach (ObjectContext objContext in contextCollection)
                        {
                            if (objContext is AnnotationScale)
                            {
                                // The context's UniqueIdentifier is used as the raw handle of the
                                // scale's database object.
                                scaleIds.Add(new ObjectId(objContext.UniqueIdentifier));
                            }
                        }
                        // Purge removes from scaleIds every id still referenced in the drawing, so
                        // only unused scales are erased below.
                        db.Purge(scaleIds);
                        Transaction eraseTrans = db.TransactionManager.StartTransaction();
                        using (eraseTrans)
                        {
                            int totalScales = scaleIds.Count;
                            foreach (ObjectId id in scaleIds)
                            {
                                try
                                {
                                    DBObject obj = eraseTrans.GetObject(id, OpenMode.ForWrite);
                                    obj.Erase();
                                }
                                catch
                                {
                                    // A scale that cannot be opened or erased is skipped and the
                                    // count goes down. The count is not used after the loop.
                                    totalScales--;
                                }
                            }
                            eraseTrans.Commit();

                        }
                        // The collection is read again so the duplicate check sees the scales left
                        // after the erase.
                        contextCollection = ocm.GetContextCollection("ACDB_ANNOTATIONSCALES");
                        foreach (AnnotationScale scale in ctdScales)
                        {
                            bool alreadyCreated = false;
                            foreach (ObjectContext obj in contextCollection)
                            {
                                // Names are compared exactly. A configured scale whose name
                                // matches a surviving scale is not added, even if its units
                                // differ.
                                if (obj.Name == scale.Name) alreadyCreated = true;
                            }
                            if (!alreadyCreated)
                            {
                                contextCollection.AddContext(scale);
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage(ex.ToString());
                }
            }
            if (isImperial)
            {
                ed.WriteMessage("Scales have been reset to imperial, Currently used scales can not be deleted");
            }
            else
            {
                ed.WriteMessage("Scales have been reset to metric, Currently used scales can not be deleted");
            }
        }

        /// <summary>
        /// Explodes a Civil legend table into its text, rebuilds the rows as a plain table to the
        /// right of the original, and puts the row strings on the clipboard.
        /// </summary>
        public void ConvertCivilTable()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            List<string> tableInfo = new List<string>();
            List<double> columnDividers = new List<double>();
            Point3d copiedInsertionPoint;

            LegendTable legendTable = PickLegendTable("Pick a Civil Legend Table to convert");
            if (legendTable == null)
            {
                ed.WriteMessage("Nothing Selected..");
            }
            else
            {

                using (Transaction transaction = db.TransactionManager.StartTransaction())
                {


                    BlockTableRecord bltRec = (BlockTableRecord)transaction.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                    DBObjectCollection objectCollection = new DBObjectCollection();

                    LegendTable legend = transaction.GetObject(legendTable.ObjectId, OpenMode.ForWrite) as LegendTable;
                    double tableWidth = legend.Bounds.Value.MaxPoint.X - legend.Bounds.Value.MinPoint.X;
                    // The new table is placed one table width beyond the right edge of the
                    // original, aligned with its top, at Z 0.
                    copiedInsertionPoint = new Point3d(legend.Bounds.Value.MaxPoint.X + tableWidth, legend.Bounds.Value.MaxPoint.Y, 0);

                    legend.Explode(objectCollection);
                    DBObjectCollection objects = new DBObjectCollection();

                    //For some reason legend Tables explode into a block then into the data entities.
                    BlockReference newBlock = (BlockReference)objectCollection[0];
                    newBlock.Explode(objects);

                    var objectsNeeded = objects.OfType<Entity>().Where(t => t is MText).Select(t => t as MText).ToList();

                    // Next we will eliminate the (1.1000 = 1') scale information at the top of the drawing.
                    // If we don't eliminate this, then the rest of the data will not be accurate. Because the
                    // scale is not 1:1
                    // Temp fix by reading the highest text element and eliminating it.
                    ObjectId styleId = legend.StyleId;
                    TableStyle style = transaction.GetObject(styleId, OpenMode.ForWrite) as TableStyle;
                    int columnCount = style.ColumnStyles.Count;

                    tableInfo.Add(style.Title);
                    // This relies on the first MText in explode order being the scale caption. If
                    // the order changes, a real cell is dropped instead.
                    objectsNeeded.RemoveAt(0);

                    //Getting Headers 
                    string headers = "";
                    foreach (ColumnStyle columnStyle in style.ColumnStyles)
                    {
                        if (headers == "")
                        {
                            headers = columnStyle.HeaderString;
                        }
                        else
                        {
                            headers = headers + "|" + columnStyle.HeaderString;
                        }
                    }

                    tableInfo.Add(headers);

                    // This value is not used after it is set.
                    double tableTop = objectsNeeded[0].Location.Y;

                    // Sorted top to bottom, then left to right, so the rows come out in reading
                    // order.
                    List<MText> sortedNeeded = objectsNeeded.OrderByDescending(item => item.Location.Y).ThenBy(item => item.Location.X).ToList();

                    //Need to sort column positions. This method is using the top row's x position to determine column start and end positions. This is because some civil tables exclude footer and texts. Occasionally the foter and blank cells will mess with the placement of multi-cell elements.
                    for(int i = 0; i < columnCount; i++)
                    {
                        // The first columnCount texts of the top row give the X of each column.
                        // This needs at least that many texts.
                        columnDividers.Add(sortedNeeded[i].Location.X);
                    }

                    // Half the gap between the first two columns is the tolerance for matching a
                    // text to a column. For example, with dividers at 10 and 40 a text must lie
                    // within 15 of the expected X. A single column has no second text to match.
                    double columnWidth = columnCount > 1 ? ((columnDividers[1] - columnDividers[0])/2) : 0;

                    //We need to now get rid of the first row because we now know that the title and columns index from this.
                    sortedNeeded.RemoveRange(0, columnCount);

                    double yDiv = sortedNeeded[0].Location.Y;
                    int column = 1;
                    string infoFull = sortedNeeded[0].Text;
                    for (int i = 1; i < sortedNeeded.Count; i++)
                    {
                        // Texts are grouped into rows by exact Y equality. Texts in one row with
                        // slightly different Y values split into separate rows.
                        if (sortedNeeded[i].Location.Y != yDiv)
                        {
                            yDiv = sortedNeeded[i].Location.Y;
                            if (infoFull != "")
                            {
                                tableInfo.Add(infoFull);
                                infoFull = sortedNeeded[i].Text;
                                column = 1;
                            }
                        }
                        else
                        {
                            //This is needed to give blank cells if they exist.
                            if ((sortedNeeded[i].Location.X - columnDividers[column]) < columnWidth && (sortedNeeded[i].Location.X - columnDividers[column]) > -1*columnWidth)
                            {
                                infoFull = infoFull + "|" +  sortedNeeded[i].Text;
                                column++;
                            }
                            else
                            {
                                // A text far from the expected column is taken to follow one
                                // skipped cell, so a non-breaking space fills it. Only one gap is
                                // assumed, even if several cells are empty.
                                infoFull = infoFull + "|\u00A0|" + sortedNeeded[i].Text;
                                column = column + 2;
                            }
                        }
                    }
                    if (infoFull != "")
                    {
                        tableInfo.Add(infoFull);
                    }
                    // The exploded block and texts belong to no drawing, so they are disposed once
                    // their texts are read.
                    foreach (DBObject exploded in objects) exploded.Dispose();
                    foreach (DBObject exploded in objectCollection) exploded.Dispose();
                    double rowHeight = 3;
                    double columnWidthTable = 15;
                    double textSize = 1.4;

                    BlockTable blockTable = (BlockTable)transaction.GetObject(db.BlockTableId, OpenMode.ForRead);

                    Table table = new Table();

                    // The new table uses the drawing's current AutoCAD table style, not the
                    // legend's style.
                    table.TableStyle = db.Tablestyle;

                    //This sets the size of the rows and columns
                    table.SetRowHeight(rowHeight);
                    table.SetColumnWidth(columnWidthTable);
                    table.Position = copiedInsertionPoint;


                    // After this insert, row 0 holds the title and row 1 holds the headers.
                    table.InsertRows(1, rowHeight, 1);
                    table.InsertColumns(0, columnWidthTable, columnCount-1);

                    Cell titleCell = table.Cells[0, 0];
                    // Set the value of a cell to a text string
                    titleCell.Value = tableInfo[0];
                    titleCell.Alignment = CellAlignment.MiddleCenter;
                    titleCell.TextHeight = textSize;


                    string[] columns = tableInfo[1].Split('|');
                    for (int i = 0; i < columnCount; i++)
                    {
                        Cell headerCell = table.Cells[1, i];
                        // This relies on the header string having columnCount parts, one per
                        // column style.
                        headerCell.Value = columns[i];
                        headerCell.Alignment = CellAlignment.MiddleCenter;
                        headerCell.TextHeight = textSize;
                    }

                    for (int i = 2; i < tableInfo.Count; i++)
                    {
                        string[] rows = tableInfo[i].Split('|');
                        table.InsertRows(table.Rows.Count, rowHeight, 1);
                        // Each data row goes into the row just appended. A row string with more
                        // parts than the table has columns indexes past the last column.
                        for (int r = table.Rows.Count - 1, c = 0; c < rows.Length; c++)
                        {
                            Cell cell = table.Cells[r, c];
                            cell.Value = rows[c];
                            cell.Alignment = CellAlignment.MiddleCenter;
                            cell.TextHeight = textSize;
                        }
                    }


                    BlockTableRecord space = (BlockTableRecord)transaction.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                    space.AppendEntity(table);
                    transaction.AddNewlyCreatedDBObject(table, true);

                    var format = System.Windows.Forms.DataFormats.GetFormat(typeof(List<string>).FullName);
                    var dataObject = new System.Windows.Forms.DataObject();
                    // The list is stored under a custom format named after the type, so only code
                    // that asks for that format can read it back. Plain text paste is not offered.
                    dataObject.SetData(format.Name, false, tableInfo);
                    // The second argument is false, so the clipboard data is released when the
                    // process exits.
                    System.Windows.Forms.Clipboard.SetDataObject(dataObject, false);

                    ed.WriteMessage("Table Data Copied to clipboard");

                    transaction.Commit();
                }
            }
        }
    
        /// <summary>
        /// Swaps the object identities of two picked entities.
        /// </summary>
        public void SwapObjectIds()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            List<ObjectId> columnOptions = CivilApplication.ActiveDocument.Styles.TableStyles.SurfaceElevationTableStyles.ToList();
            Editor ed = doc.Editor;

            // Both picks are taken before either result is checked, so the user is prompted twice
            // even after cancelling the first.
            PromptEntityResult firstResult = ed.GetEntity("Pick First Object to swap Ids with");
            PromptEntityResult secondResult = ed.GetEntity("Pick Second Object to swapIds with");

            if (firstResult == null || firstResult.Status != PromptStatus.OK)
            {
                ed.WriteMessage("First Object is Null");
                return;
            }
            if (secondResult == null || secondResult.Status != PromptStatus.OK)
            {
                ed.WriteMessage("Second Object is Null");
                return;
            }

            Transaction trans = db.TransactionManager.StartTransaction();
            using (trans)
            {

                Entity firstEntity = trans.GetObject(firstResult.ObjectId, OpenMode.ForRead) as Entity;
                Entity secondEntity = trans.GetObject(secondResult.ObjectId, OpenMode.ForRead) as Entity;
                try
                {

                    firstEntity.UpgradeOpen();
                    // Only the first entity is opened for write. A swap failure is reported, and
                    // the transaction ends without a commit or the success message.
                    firstEntity.SwapIdWith(secondResult.ObjectId, true, true);
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    ed.WriteMessage("\nCould not swap identities: " + ex.Message);
                    return;
                }
                trans.Commit();
                ed.WriteMessage("Entity 1 ID=" + firstResult.ObjectId.ToString() + " swapped with Entity 2 ID=" + secondResult.ObjectId.ToString());
            }
        }

        internal void FixDrawingSettings()
        {
            Document acadDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument doc = CivilApplication.ActiveDocument;
            // Changing Civil settings requires a document lock. It is released after the
            // transaction.
            DocumentLock docLock = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument();
            Database db = acadDoc.Database;
            Editor ed = acadDoc.Editor;
            using (Transaction transaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // Sets the transformation grid scale factor to 1.001.
                doc.Settings.DrawingSettings.TransformationSettings.GridScaleFactor = 1.001;
                transaction.Commit();
            }
            docLock.Dispose();
        }

        public void FindReplaceObjects()
        {
            var window = new CeeThreeDeeFree.FindReplaceObjects.FindReplaceUserControl();
            window.ShowDialog();
        }
    
        public void XrefRepather()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            Database db = doc.Database;
            // The first call creates and shows the palette. Later calls hide a visible palette, or
            // dispose a hidden one and build a new visible one.
            if (xrefRenamerPalette == null)
            {
                // Display the palette, if not visible
                XrefRenamer.XrefRenamerPaletteSet xrefRenamerPaletteSet = new XrefRenamer.XrefRenamerPaletteSet
                {
                    Size = new System.Drawing.Size(800, 400),
                    Name = "Xref Renamer",
                    Visible = true
                };
                xrefRenamerPalette = xrefRenamerPaletteSet;
            }
            else
            {
                if (xrefRenamerPalette.Visible)
                {
                    xrefRenamerPalette.Visible = false;
                }
                else
                {
                    xrefRenamerPalette.Dispose();
                    XrefRenamer.XrefRenamerPaletteSet xrefRenamerPaletteSet = new XrefRenamer.XrefRenamerPaletteSet
                    {
                        Size = new System.Drawing.Size(800, 400),
                        Name = "Xref Renamer",
                        Visible = true
                    };
                    xrefRenamerPalette = xrefRenamerPaletteSet;
                    xrefRenamerPalette.Visible = true;
                }
                
            }
        }
    }
}
