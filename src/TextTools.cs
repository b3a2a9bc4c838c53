/*
 * Strips formatting from selected text objects and copies text from one text object into another,
 * working on the active document. RemoveMTextFormatting limits the selection to MTEXT, MULTILEADER
 * and TEXT entities and opens each one for write in a single transaction. It runs a text editor
 * over the whole MText content, or over a leader's MText, then commits and regenerates the view.
 * CopyTextToAnotherText prompts for a source entity and a destination entity. It reads the source
 * string by trying DBText, then MText, then a leader's MText, and writes the string into the
 * destination in the same order within one transaction.
 */
using System.Linq;
using CeeThreeDeeFree;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
namespace CeeThreeDeeFree
{
	class TextTools: Tools
	{

		/// <summary>
		/// Removes formatting of available text, MTEXT, DBText and MultiLEaders
		/// </summary>
		public void RemoveMTextFormatting()
		{
			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			Database db = doc.Database;
			Editor ed = doc.Editor;

			// The "<OR" and "OR>" operator pair makes the filter accept an entity whose DXF type
			// name matches any one of the three names, not all of them.
			TypedValue[] filterList = new TypedValue[]
			{
				new TypedValue((int)DxfCode.Operator, "<OR"),
				new TypedValue((int)DxfCode.Start, "MTEXT"),
				new TypedValue((int)DxfCode.Start, "MULTILEADER"),
				new TypedValue((int)DxfCode.Start, "TEXT"),
				new TypedValue((int)DxfCode.Operator, "OR>")
			};

			SelectionFilter filter = new SelectionFilter(filterList);
			PromptSelectionResult psr = ed.GetSelection(filter);

			if (psr.Status != PromptStatus.OK) return;

			SelectionSet selection = psr.Value;
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				foreach (SelectedObject so in selection)
				{
					// Each entity is opened for write because its formatting is changed in place
					// rather than copied to a new entity.
					Entity e = tr.GetObject(so.ObjectId, OpenMode.ForWrite) as Entity;

					if (e != null)
						if (e.GetType() == typeof(MText))
						{
							MText m  = e as MText;

							if (m == null) return;
							TextEditor te = TextEditor.CreateTextEditor(m);
							if (te == null) return;
							// SelectAll comes before RemoveAllFormatting so that the removal
							// covers the whole content and not just the editor's default
							// selection.
							te.SelectAll();
							te.Selection.RemoveAllFormatting();
							// ExitSave writes the edited content back to the MText before the
							// editor closes.
							te.Close(TextEditor.ExitStatus.ExitSave);
						}
						else if (e.GetType() == typeof(MLeader))
						{
							MLeader l = e as MLeader;
							// The leader's text is held in its own MText object, which is edited
							// here and then assigned back to the leader below.
							MText m = l.MText;
							
							
							TextEditor te = TextEditor.CreateTextEditor(m);
							if (te == null) return;
							te.SelectAll();
							te.Selection.RemoveAllFormatting();
							te.Close(TextEditor.ExitStatus.ExitSave);
							l.MText = m;
						}
						else if (e.GetType() == typeof(DBText))
						{
							DBText d = e as DBText;
						    

						}
				}

				tr.Commit();
			}
			// Regen redraws the drawing so that the stripped text shows once the transaction has
			// committed.
			ed.Regen();
		}


		public void CopyTextToAnotherText()
		{
			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			Editor ed = doc.Editor;

			
			PromptEntityOptions pOptions = new PromptEntityOptions("\nSelect source text: ");
			pOptions.SetRejectMessage("\nInvalid selection. Please select a Text object.");
			// Passing true means only exact DBText, MText and MLeader types are accepted, and
			// derived classes are rejected with the message above.
			pOptions.AddAllowedClass(typeof(DBText), true);
			pOptions.AddAllowedClass(typeof(MText), true);
			pOptions.AddAllowedClass(typeof(MLeader), true);

			// Get the source text
			PromptEntityResult pResult = ed.GetEntity(pOptions);
			if (pResult.Status != PromptStatus.OK) return;


			// Get the destination text
			PromptEntityOptions pOptions2 = new PromptEntityOptions("\nSelect destination text: ");
			pOptions2.SetRejectMessage("\nInvalid selection. Please select a Text object.");
			pOptions2.AddAllowedClass(typeof(DBText), true);
			pOptions2.AddAllowedClass(typeof(MText), true);
			pOptions2.AddAllowedClass(typeof(MLeader), true);

			// Get the destination text
			PromptEntityResult pResult2 = ed.GetEntity(pOptions2);
			if (pResult2.Status != PromptStatus.OK) return;

			// Start a transactionm and get the text from the original
			using (Transaction tr = doc.TransactionManager.StartTransaction())
			{
				Entity e = tr.GetObject(pResult.ObjectId, OpenMode.ForRead) as Entity;

				if (e == null) return;


				// Text starts empty, so a leader whose MText is null leaves the destination with
				// an empty string.
				string Text = "";
				DBText dbText = e as DBText;
				if (dbText != null)
				{
					Text =  dbText.TextString;
				}
				else
				{
					MText mText = e as MText;
					if (mText != null)
					{
						Text = mText.Contents;
					}
					else
					{
						MLeader mLeader = e as MLeader;
						if (mLeader != null)
						{
							MText mText2 = mLeader.MText;
							if (mText2 != null)
							{
								Text = mText2.Contents;
							}
						}
					}
				}

				// The destination is opened for write only after the source string has been read;
				// both objects are opened in the same transaction.
				Entity e2 = tr.GetObject(pResult2.ObjectId, OpenMode.ForWrite) as Entity;
				if (e2 == null) return;
				DBText dbText2 = e2 as DBText;
				if (dbText2 != null)
				{
					dbText2.TextString = Text;
				}
				else
				{
					MText mText2 = e2 as MText;
					if (mText2 != null)
					{
						mText2.Contents = Text;
					}
					else
					{
						MLeader mLeader2 = e2 as MLeader;
						if (mLeader2 != null)
						{
							MText mLeaderText = mLeader2.MText;
							if (mLeaderText != null)
							{
								mLeaderText.Contents = Text;
								mLeader2.MText = mLeaderText;
							}
						}
					}
				}
				tr.Commit();
			}

			// This line is reached only when neither entity lookup returned early.
			ed.WriteMessage("\nText copied successfully.");
		}



	}
}
