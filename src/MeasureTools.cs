using CeeThreeDeeFree;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;


namespace CeeThreeDeeFree
{
	/// <summary>
	/// Tools that total the lengths or areas of the selected shapes and put the 2D total on the
	/// clipboard.
	/// </summary>
	class MeasureTools
	{
		
		/// <summary>
		/// 
		/// 
		/// Sum the lengths of selected objects and copies the result to the clipboard
		/// Applies to AutoCAD 2D and 3D Polys civil 3D featurelines and alignments
		/// 
		/// 
		/// </summary>
		public void SumLengths() 
		{
			double length2D = 0.0;
			double length3D = 0.0;

			int totalSelected = 0;
			// Counts the objects that were measured; it gives the "n of m" shown to the user.
			int totalValid = 0;

			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			Database db = doc.Database;
			Editor ed = doc.Editor;

			// Setup selection options for summing lengths
			PromptSelectionOptions pso = new PromptSelectionOptions();
			pso.AllowSubSelections = true;
			pso.MessageForAdding = "\nSelect objects to Sum Lengths .. Lines/Polys/3Dpolys/Featurelines/Alignments (invalid objects will be filtered)";
			PromptSelectionResult psr = ed.GetSelection(pso);
			
			if(psr.Status == PromptStatus.OK)
			{
				ObjectId[] ids = psr.Value.GetObjectIds();
				// The count includes objects that were filtered out, so the report reads, for
				// example, "3 of 5" when two objects were skipped.
				totalSelected = psr.Value.Count;

				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					foreach(ObjectId id in ids)
					{
						Entity ent = (Entity)tr.GetObject(id, OpenMode.ForRead);
						// The checks are separate ifs on exact types, so each object matches at
						// most one branch and subclasses are not measured.
						if (ent.GetType() == typeof(Line))
						{
							Line l = (Line)tr.GetObject(id, OpenMode.ForRead);
							length2D += l.Length;
							// A line, 2D polyline or alignment adds the same value to both totals;
							// only 3D polylines and feature lines have a 2D length that differs from
							// the 3D one.
							length3D += l.Length;
							totalValid++;
						}

						if (ent.GetType() == typeof(Polyline))
						{
							Polyline pl = (Polyline)tr.GetObject(id, OpenMode.ForRead);
							length2D += pl.Length;
							length3D += pl.Length;
							totalValid++;
						}
						if (ent.GetType() == typeof(Polyline3d))
						{
							Polyline3d pl3 = (Polyline3d)tr.GetObject(id, OpenMode.ForRead);
							// The 2D length runs from vertex to vertex in plan, and back to the first
							// vertex when the polyline is closed.
							Point3d from = pl3.StartPoint;
							foreach (ObjectId vertexId in pl3)
							{
								Point3d to = ((PolylineVertex3d)tr.GetObject(vertexId, OpenMode.ForRead)).Position;
								length2D += new Point2d(from.X, from.Y).GetDistanceTo(new Point2d(to.X, to.Y));
								from = to;
							}
							if (pl3.Closed) length2D += new Point2d(from.X, from.Y).GetDistanceTo(new Point2d(pl3.StartPoint.X, pl3.StartPoint.Y));
							length3D += pl3.Length;
							totalValid++;
						}
						if (ent.GetType() == typeof(FeatureLine))
						{
							FeatureLine fl = (FeatureLine)tr.GetObject(id, OpenMode.ForRead);
							length2D += fl.Length2D;
							length3D += fl.Length3D;
							totalValid++;
						}
						if (ent.GetType() == typeof(Alignment))
						{
							Alignment al = (Alignment)tr.GetObject(id, OpenMode.ForRead);
							length2D += al.Length;
							length3D += al.Length;
							totalValid++;
						}
					}
					ed.WriteMessage("\n" + totalValid.ToString() + " of " + totalSelected.ToString() + " where valid objects");
					ed.WriteMessage("\nTotal 3D Length = " + length3D.ToString());
					ed.WriteMessage("\nTotal 2D Length = " + length2D.ToString() + " copied to clipboard...");
					// The 2D total, not the 3D one, goes to the clipboard. WPF's clipboard needs
					// an STA thread, which the command thread normally is.
					System.Windows.Clipboard.SetText(length2D.ToString());
					// Commit ends the read-only transaction normally; nothing was changed.
					tr.Commit();
				}
			}



		}

		/// <summary>
		/// 
		/// 
		///Summs the areas of objects selected . Applies to 2D polylines, civil featurelines, and hatches returns result to clipboard
		///
		/// </summary>
		public void SumAreas()
		{
			double totalArea = 0.0;
			int totalSelected = 0;
			int totalValid = 0;

			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			Database db = doc.Database;
			Editor ed = doc.Editor;


			// Setup selection options for summing areas
			PromptSelectionOptions pso = new PromptSelectionOptions();
			pso.AllowSubSelections = true;
			pso.MessageForAdding = "Select Objects to sum areas .. Polylines/Hatches/FeaturesLines (Unclosed or invalid objects will be filtered)";
			PromptSelectionResult psr = ed.GetSelection(pso);

			if (psr.Status == PromptStatus.OK)
			{
				ObjectId[] ids = psr.Value.GetObjectIds();
				totalSelected = psr.Value.Count;
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					foreach (ObjectId id in ids)
					{
						Entity ent = (Entity)tr.GetObject(id, OpenMode.ForRead);

						if (ent.GetType() == typeof(Polyline))
						{
							Polyline pl = (Polyline)tr.GetObject(id, OpenMode.ForRead);
							// Open outlines are skipped so they add nothing to the area; hatches
							// below are always counted because they are bounded.
							if (pl.Closed)
							{
								totalArea += pl.Area;
								totalValid++;
							}
						}
						if (ent.GetType() == typeof(Polyline3d))
						{
							Polyline3d pl = (Polyline3d)tr.GetObject(id, OpenMode.ForRead);
							if (pl.Closed)
							{
								totalArea += pl.Area;
								totalValid++;
							}

						}
						if (ent.GetType() == typeof(FeatureLine))
						{
							FeatureLine fl = (FeatureLine)tr.GetObject(id, OpenMode.ForRead);
							if (fl.Closed)
							{
								totalArea += fl.Area;
								totalValid++;
							}
						}
						if (ent.GetType() == typeof(Hatch))
						{
							Hatch hatch = (Hatch)tr.GetObject(id, OpenMode.ForRead);
							totalArea += hatch.Area;
							totalValid++;
						}


					}
					ed.WriteMessage("\n" + totalValid.ToString() + " of " + totalSelected.ToString() + " where valid objects");
					ed.WriteMessage("\nTotal 2D area = " + totalArea.ToString() + " copied to clipboard...");
					// ToString uses the current culture, so the copied number can have a comma as
					// the decimal separator.
					System.Windows.Clipboard.SetText(totalArea.ToString());
					tr.Commit();
				}
			}
		}
	}
}
