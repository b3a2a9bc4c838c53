/*
 * Moves selected objects onto a layer named after their current layer, with typed text added
 * before or after it. When that layer does not exist, it is created with the colour, lineweight,
 * linetype, plot flag and description of the current layer. The user selects first, then answers
 * the text prompt, and a single transaction moves every object and commits at the end. A cancelled
 * selection or a null text reply ends the command with no changes.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace CeeThreeDeeFree
{
    class LayerTools : Tools
    {
        public void LayerAppender(bool doPrefix = false)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // Objects on locked layers are rejected at pick time.
            PromptSelectionOptions pso = new PromptSelectionOptions() { AllowSubSelections = true, RejectObjectsOnLockedLayers = true, MessageForAdding = "Select Objects to Layer Append" };
            // Every path breaks out except an OK selection with no object ids, which goes round
            // and asks for a selection again.
            while (true)
            {
                PromptSelectionResult psr = ed.GetSelection(pso);
                if (psr.Status == PromptStatus.OK)
                {
                    string pre = "";
                    string suf = "";
                    if (!doPrefix)
                    {
                        suf = PromptUserString("Text to suffix to object layer");
                        if (suf == null)
                        {
                            ed.WriteMessage("\nText to suffix cant be null");
                            break;
                        }
                    }
                    else
                    {
                        pre = PromptUserString("Text to prefix to object layer");
                        if (pre == null)
                        {
                            ed.WriteMessage("\nText to prefix cant be null");
                            break;
                        }
                    }
                    ObjectId[] ids = psr.Value.GetObjectIds();
                    if (ids.Length != 0)
                    {
                        using (Transaction tr = db.TransactionManager.StartTransaction())
                        {
                            // The name comes from each entity's own layer, so a mixed selection
                            // fans out to several new layers; when two objects share a layer, the
                            // first creates the new layer and lt.Has finds it for the second.
                            for (int i = 0; i < ids.Length; i++)
                            {   
                                // Opened for write because its Layer is reassigned at the end of
                                // the pass.
                                Entity entity = (Entity)tr.GetObject(ids[i], OpenMode.ForWrite);
                                string layer_ = pre + entity.Layer + suf;
                                LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                                try
                                {
                                    if (!lt.Has(layer_))
                                    {
                                        LayerTableRecord ltr = (LayerTableRecord)tr.GetObject(entity.LayerId, OpenMode.ForRead);
                                        LayerTableRecord newLayer = new LayerTableRecord()
                                        {
                                            Name = layer_,
                                            Color = ltr.Color,
                                            LineWeight = ltr.LineWeight,
                                            LinetypeObjectId = ltr.LinetypeObjectId,
                                            IsPlottable = ltr.IsPlottable,
                                            Description = ltr.Description
                                        };
                                        // The table is opened ForRead above and upgraded only when
                                        // a new layer is really needed. The transaction keeps it open
                                        // for write after that, so it is upgraded only once.
                                        if (!lt.IsWriteEnabled) lt.UpgradeOpen();
                                        lt.Add(newLayer);
                                        // Must follow lt.Add so the new record joins the
                                        // transaction and is saved on Commit.
                                        tr.AddNewlyCreatedDBObject(newLayer, true);
                                    }
                                }
                                catch (Exception e)
                                {
                                    ed.WriteMessage("Layer Creation Failed: {0}", e.Message + " possible invalid characters used in layer name <>/\\\":;?*|,='");
                                    // This break leaves only the for loop: objects moved on
                                    // earlier passes are still committed below, and the outer loop
                                    // then ends.
                                    break;
                                }
                                // Sits after the try, so it runs whether the target layer was just
                                // created or already existed.
                                entity.Layer = layer_;
                            }
                            tr.Commit();
                        }
                        break;
                    }
                }
                else
                {
                    // Any non-OK status, such as a cancel, ends the command before anything is
                    // opened.
                    ed.WriteMessage("\nInvalid pick or cancelled");
                    break;
                }
            }
        }
    }
}
