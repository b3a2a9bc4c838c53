/*
 * Civil 3D commands that act on surfaces in the active drawing. They export slope-analysis bands
 * to XML, scan outward from a picked point for a basin rim and keep that rim's contour, toggle two
 * palettes, and batch-create volume surfaces or rebuild them with base and comparison swapped.
 * They also toggle surface style components, copy analysis settings and style from one surface to
 * others, and trace the outer edges of a set of 3D faces into 3D polylines. The drawing-editing
 * commands take the active document, prompt through its editor, and do their reads and writes in
 * one transaction committed at the end. BatchExportSurfaces calls WriteSlopeAnalysisBandsToXml
 * once per surface, and DetectBasin uses PolylineEncloses to choose its contour. The only state
 * kept between calls is the two static palette fields.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using CeeThreeDeeFree.BatchCreateVolumeSurfaces;
using CeeThreeDeeFree.CalcStageStorage;
using CeeThreeDeeFree.Model;
using CeeThreeDeeFree.SurfaceStats;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using App = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using CivSurf = Autodesk.Civil.DatabaseServices.Surface;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace CeeThreeDeeFree
{
	/// <summary>
	/// Calls with no body here, such as PromptUserString, PickAnySurface, Findsurface,
	/// Findsurfacestyle and CreateLayer, resolve to the Tools base class.
	/// </summary>
	class SurfaceTools : Tools
	{
		/// <summary>
		/// Static, so one stage-storage palette lives on between command calls and every
		/// SurfaceTools instance sees the same one; null means none has been built or the last one
		/// was closed by the toggle.
		/// </summary>
		private static PaletteSet CalculateStageStoragePallete;
		/// <summary>
		/// Static holder for the surface-stats palette, toggled the same way as the stage-storage
		/// one.
		/// </summary>
		private static PaletteSet SurfaceStatsPalette;


		// FUNCTIONS

		// 
		// SURFACE GRADER
		// 
		//
		public void SurfaceGrader()
		{

		}

		// 
		// ANALYSIS SAVER
		// 
		//
		public void AnalysisSaver()
		{

		}


		// 
		// SLOPE ANALYSIS BANDS TO XML EXPORTER
		// 
		//
		public void WriteSlopeAnalysisBandsToXml(ObjectId surfaceID, string xmlFileName)
		{
			// Get the active Civil document and the current database
			Document doc = App.DocumentManager.MdiActiveDocument;
			CivilDocument civDoc = CivilApplication.ActiveDocument;
			Database db = doc.Database;

			// Start a transaction
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				// Get the surface object
				CivSurf surface = tr.GetObject(surfaceID, OpenMode.ForRead) as CivSurf;
				// The as-cast yields null both for an id that opens nothing and for an object that
				// is not a Civil surface, so either case throws before any XML is built.
				if (surface == null)
				{
					throw new System.Exception($"Surface '{surfaceID}' not found.");
				}

				// Get the slope analysis bands
				SurfaceAnalysisSlopeData[] bands = surface.Analysis.GetSlopeData();

				// Create an XML document
				XmlDocument xmlDoc = new XmlDocument();
				// The result is one root holding one child per band, e.g.
				// <SlopeAnalysisBands><SlopeAnalysisBand MinimumSlope=".." MaximumSlope=".."
				// Color=".."/></SlopeAnalysisBands>; with no bands the file holds only the empty
				// root.
				XmlElement root = xmlDoc.CreateElement("SlopeAnalysisBands");
				xmlDoc.AppendChild(root);

				// Add the slope analysis bands to the XML document
				foreach (SurfaceAnalysisSlopeData band in bands)
				{
					XmlElement bandElement = xmlDoc.CreateElement("SlopeAnalysisBand");
					// ToString without a format provider uses the current culture, so the decimal
					// separator written follows the machine's regional settings.
					bandElement.SetAttribute("MinimumSlope", band.MinimumSlope.ToString());
					bandElement.SetAttribute("MaximumSlope", band.MaximumSlope.ToString());
					bandElement.SetAttribute("Color", band.Scheme.ColorName);
					root.AppendChild(bandElement);
				}

				// Save the XML document to disk
				xmlDoc.Save(xmlFileName);

				// Commit the transaction
				tr.Commit();
			}
		}

		// 
		// BATCH EXPORT SURFACES
		// 
		//
		public void BatchExportSurfaces()
		{
			Document doc = App.DocumentManager.MdiActiveDocument;
			CivilDocument civDoc = CivilApplication.ActiveDocument;
			Editor ed = doc.Editor;

			// Every surface's slope bands go to <folder>\<surface name>.xml; nothing is written
			// unless the folder already exists.
			string folder = PromptUserString("Folder to export the surfaces' slope analysis bands to");
			if (folder == null || !System.IO.Directory.Exists(folder))
			{
				ed.WriteMessage("\nFolder not found: " + folder);
				return;
			}

			int fileCount = 0;
			// An exception from the writer leaves this loop, so later surfaces are skipped and the
			// summary is not written, while files saved before it stay on disk.
			foreach (ObjectId surfaceId in civDoc.GetSurfaceIds())
			{
				// The surface name is used as the file name unchanged, e.g. surface EG in folder F
				// is written to F\EG.xml.
				string surfaceName = ((CivSurf)surfaceId.GetObject(OpenMode.ForRead)).Name;
				WriteSlopeAnalysisBandsToXml(surfaceId, System.IO.Path.Combine(folder, surfaceName + ".xml"));
				fileCount++;
			}
			ed.WriteMessage("\n" + fileCount.ToString() + " surfaces exported to " + folder);
		}

		// 
		// FINDS PROSPECTIVE DETENTION BASIN
		//
		//
		public void DetectBasin()
		{
			// Get the active document and database
			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			// Returns without a message when no drawing is active.
			if (doc == null) return;
			Database db = doc.Database;

			// Get the editor and prompt for a point object
			Editor ed = doc.Editor;
			PromptPointResult pr = ed.GetPoint("\nPick a point inside a possible basin to analyze");
			if (pr.Status != PromptStatus.OK) return;
			// The pick comes in the current UCS, and the surface is read in world coordinates.
			Point3d point = pr.Value.TransformBy(ed.CurrentUserCoordinateSystem);

			// The default of 500 drawing units holds whenever the distance prompt returns anything
			// other than OK, such as after Esc.
			double distance = 500;
			PromptDoubleResult dr = ed.GetDistance("\nSpecify max search distance for basin elevation scanning");
			if (dr.Status == PromptStatus.OK)
			{
				distance = dr.Value;
			}

			// PickAnySurface returning null, for example on cancel, ends the command.
			CivSurf surface = PickAnySurface("Select a Surface to analyze");
			if (surface == null) return;

			List<double> rimElevations = new List<double>();
			// With the default distance of 500 and steps of 10, each ray takes at most 50 steps.
			double stepSize = 10;

			// Angles 0, 30 and so on up to 360 give thirteen rays. Sin drives X and Cos drives Y,
			// so the angle is a bearing measured clockwise from +Y. For example, angle 90 steps
			// +10 in X and 0 in Y.
			for (double angle = 0; angle < 361; angle += 30)
			{
				double length = 0;
				Point3d currentPoint = point;
				while (length < distance)
				{
					Point3d newPoint = new Point3d(
						currentPoint.X + stepSize * Math.Sin(angle * (Math.PI / 180.0)),
						currentPoint.Y + stepSize * Math.Cos(angle * (Math.PI / 180.0)),
						0
					);

					// Elevations are looked up in plan only, so the Z of the points plays no part.
					double currentElevation = surface.FindElevationAtXY(currentPoint.X, currentPoint.Y);
					double newElevation;
					try
					{
						newElevation = surface.FindElevationAtXY(newPoint.X, newPoint.Y);
					}
					catch (Autodesk.Civil.PointNotOnEntityException)
					{
						// A ray that reaches the surface's edge ends there and records nothing.
						break;
					}

					// The first drop marks the crest, and the higher point just before it is the
					// rim sample. For example, readings of 100, 101, 102.5 and then 102 record
					// 102.5. A ray that never drops before length reaches distance records
					// nothing.
					if (newElevation < currentElevation)
					{
						rimElevations.Add(currentElevation);
						break;
					}
					currentPoint = newPoint;
					length += stepSize;
				}
			}

			// When no ray found a drop there is no rim elevation to take contours at.
			if (rimElevations.Count == 0)
			{
				ed.WriteMessage("\nNo basin found around the picked point");
				return;
			}
			// The rim samples are averaged to one contour elevation, e.g. samples of 102.5, 103
			// and 104 give about 103.17.
			double averageValue = rimElevations.Average();

			// Start a transaction to read the Civil 3D objects
			Transaction tr = db.TransactionManager.StartTransaction();
			using (tr)
			{
				// Get the TinSurface object
				if (surface.GetType() == typeof(TinSurface))
				{
					TinSurface tinSurface = tr.GetObject(surface.ObjectId, OpenMode.ForRead) as TinSurface;

					// Get the contours of the TinSurface at the specified elevation
					ObjectIdCollection contourIds = tinSurface.ExtractContoursAt(averageValue);

					bool looping = false;
					// The loop body runs once, because looping is set to true at its end.
					while (!looping)
					{
						List<Polyline> polylines = new List<Polyline>();
						foreach (ObjectId contourId in contourIds)
						{
							polylines.Add((Polyline)tr.GetObject(contourId, OpenMode.ForWrite));
						}

						// The innermost closed contour around the picked point is the basin's
						// outline (the rim's outer slope closes around it too); the other contours
						// at the rim elevation are erased.
						Polyline basin = polylines.Where(p => p.Closed && PolylineEncloses(p, point)).OrderBy(p => p.Area).FirstOrDefault();
						// When basin is null no contour equals it, so every extracted contour is
						// erased.
						foreach (Polyline contour in polylines)
						{
							if (contour != basin)
							{
								contour.Erase();
							}
						}
						// The commit keeps the chosen outline and the erasures; the using block
						// then disposes the transaction.
						tr.Commit();

						if (basin != null)
						{
							// Area is in square drawing units of the kept outline.
							ed.WriteMessage("\nBasin found: rim elevation = " + averageValue.ToString() + ", area = " + basin.Area.ToString());
						}
						else
						{
							ed.WriteMessage("\nNo basin found around the picked point");
						}
						looping = true;
					}
				}
			}
		}

		/// <summary>
		/// Tests the point against the polyline's vertices in plan; each edge that a ray from the
		/// point in the +X direction crosses flips the answer.
		/// </summary>
		private static bool PolylineEncloses(Polyline polyline, Point3d point)
		{
			bool inside = false;
			// j trails i, so the first edge pairs the last vertex with vertex 0 and closes the
			// ring.
			for (int i = 0, j = polyline.NumberOfVertices - 1; i < polyline.NumberOfVertices; j = i++)
			{
				// Only vertex positions are read, so arc bulges are treated as straight chords.
				Point2d a = polyline.GetPoint2dAt(i);
				Point2d b = polyline.GetPoint2dAt(j);
				// Only edges that straddle the point's Y are tested, which also keeps b.Y - a.Y
				// nonzero in the division. The crossing's X is interpolated and counts when it
				// lies to the right of the point. For the square (0,0),(10,0),(10,10),(0,10) and
				// the point (5,5), only the edge at x=10 counts, giving one flip, so the point is
				// inside.
				if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
				{
					inside = !inside;
				}
			}
			return inside;
		}


		// 
		// CREATE STAGE STORAGE
		//
		//
		public void CalculateStageStorage()
		{
			// The palette field is static, so repeated calls toggle one shared palette. When it is
			// visible it is hidden, disposed and dropped, so the next call builds a new one. When it
			// is hidden, the old palette is disposed and a new one replaces it.
			if (CalculateStageStoragePallete == null)
			{
				var palette = new CalcStageStoragePalleteSet
				{
					Size = new System.Drawing.Size(1200, 800), Name = "Calculate Stage Storage Basin"
				};
				// Shown as soon as it is built, then stored so the next call finds it and toggles
				// it.
				palette.Visible = true;

				CalculateStageStoragePallete = palette;
			}
			else
			{
				if(CalculateStageStoragePallete.Visible) 
				{
					CalculateStageStoragePallete.Visible = false;
					// Hidden before disposal; clearing the field sends the next call down the
					// creation branch.
					CalculateStageStoragePallete.Dispose();
					CalculateStageStoragePallete = null;
				}
				else
				{
					// A palette the user closed is not reused: it is disposed and a new one is
					// built and shown.
					CalculateStageStoragePallete.Dispose();
					var palette = new CalcStageStoragePalleteSet
					{
						Size = new System.Drawing.Size(1200, 800), Name = "Calculate Stage Storage Basin"
					};
					palette.Visible = true;

					CalculateStageStoragePallete = palette;
					CalculateStageStoragePallete.Visible = true;
				}

			}
		}

		// 
		//BATCH CREATE VOLUME SURFACES
		//
		//
		public void BatchCreateVolumeSurfaces()
		{
			// Get current document and database
			CivilDocument civDoc = CivilApplication.ActiveDocument;
			Editor editor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
			Transaction tr = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction();
			// The form fills this view model; after OK, DgnewVSlist holds one comma-separated row
			// for each surface to create.
			BatchCreateVolumeSurfacesViewModel vm = new BatchCreateVolumeSurfacesViewModel();
			using (tr)
			{
				BatchCreateVolumeSurfacesUserControl winform = new BatchCreateVolumeSurfacesUserControl(vm);
				// Surfaces are created only when the form closes with OK, but the transaction is
				// committed either way.
				if (winform.Display() == BatchCreateVolumeSurfacesUserControl.Status.OK)
				{
					if (vm.DgnewVSlist.Count > 0)
					{
						foreach (string s in vm.DgnewVSlist)
						{
							char[] delimiterChars = { ',' };
							string wildcard = "*";

							// At most five fields are split off: the name, two surface lookups,
							// the style and the layer pattern, and the fifth keeps any further
							// commas. Empty fields are removed, so "A,,B" yields two items and
							// later fields shift left.
							string[] dgsItem = s.Split(delimiterChars, 5, StringSplitOptions.RemoveEmptyEntries);
							// The form's prefix and suffix wrap the row's name, e.g. prefix VOL-,
							// name Pond1 and an empty suffix give VOL-Pond1.
							string sfNewName = winform.DGprefix + dgsItem.FirstOrDefault() + winform.DGsuffix;

							editor.WriteMessage("CREATING SURFACE = {0}", sfNewName);

							// Fields 1 and 2 are passed to Create in this order;
							// ElementAtOrDefault gives null for a field the row lacks.
							var boundsf = Findsurface(dgsItem.ElementAtOrDefault(1));
							var baseSf = Findsurface(dgsItem.ElementAtOrDefault(2));
							var sfstyle = Findsurfacestyle(dgsItem.ElementAtOrDefault(3));

							string myLayer = dgsItem.ElementAtOrDefault(4);
							// Each * in the layer field becomes the new surface name, e.g.
							// C-TOPO-* with VOL-Pond1 gives C-TOPO-VOL-Pond1; the name CreateLayer
							// returns is the one assigned.
							string layerName = myLayer.Replace(wildcard, sfNewName);
							string newlayer = CreateLayer(layerName);
							// A failure to create one surface is reported, and the remaining rows
							// are still processed.
							try
							{
								// Create returns the new surface's id, which is reopened for write
								// only to set its layer.
								var newsurface = TinVolumeSurface.Create(sfNewName, boundsf, baseSf, sfstyle);
								using (var surface = newsurface.GetObject(OpenMode.ForWrite) as TinVolumeSurface)
								{
									surface.Layer = newlayer;
								}
							}
							catch (System.Exception e)
							{
								editor.WriteMessage("\nSurface {0} not created: {1}", sfNewName, e.Message);
							}
						}
					}
				}
				tr.Commit();
			}
		}

		// 
		//SWITCH VOLUME SURFACES
		//
		//
		public void SwitchVolumeSurfaces()
		{
			Document doc = App.DocumentManager.MdiActiveDocument;
			Database db = doc.Database;
			Editor editor = App.DocumentManager.MdiActiveDocument.Editor;
			PromptSelectionOptions opts = new PromptSelectionOptions();
			opts.MessageForAdding = "\nSelect volume surfaces to switch, other objects will be filtered";
			PromptSelectionResult selResult = editor.GetSelection(opts);
			// Any selection status other than OK, including Esc, prints the no-preselection
			// message.
			if (selResult.Status == PromptStatus.OK)
			{
				int switchedCount = 0;
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					foreach (ObjectId id in selResult.Value.GetObjectIds())
					{
						Entity ent = (Entity)tr.GetObject(id, OpenMode.ForRead);
						// Exact type match, so other selected objects are skipped and not counted.
						if (ent.GetType() == typeof(TinVolumeSurface))
						{
							// A volume surface's base and comparison surfaces are fixed when it is
							// created, so the switched surface is a new one that takes over the old
							// one's name, style and layer.
							TinVolumeSurface volumeSurface = (TinVolumeSurface)tr.GetObject(id, OpenMode.ForWrite);
							// Name, style, layer and the two source surfaces are all read before
							// Erase, because an erased object can no longer be read.
							VolumeSurfaceProperties volumeProperties = volumeSurface.GetVolumeProperties();
							string surfaceName = volumeSurface.Name;
							ObjectId styleId = volumeSurface.StyleId;
							string layer = volumeSurface.Layer;
							volumeSurface.Erase();

							// The old comparison surface goes into the first surface argument and
							// the old base into the second, so the two trade roles; the new
							// surface then gets the saved layer.
							ObjectId switchedId = TinVolumeSurface.Create(surfaceName, volumeProperties.ComparisonSurface, volumeProperties.BaseSurface, styleId);
							TinVolumeSurface switchedSurface = (TinVolumeSurface)tr.GetObject(switchedId, OpenMode.ForWrite);
							switchedSurface.Layer = layer;
							switchedCount++;
						}
					}
					// Erasures and new surfaces commit together, so an exception before this point
					// aborts the transaction and keeps none of them.
					tr.Commit();
				}
				editor.WriteMessage("\n" + switchedCount.ToString() + " volume surfaces switched");
			}
			else
			{
				editor.WriteMessage("There are no entities preselected");
			}
		}

		// 
		//TOGGLE DISPLAY TURN ON / OFF
		//
		//
		public void SurfaceStyleToggler(SurfaceDisplayStyleType displayType)
		{
			Document doc = App.DocumentManager.MdiActiveDocument;
			Database db = doc.Database;
			Editor editor = App.DocumentManager.MdiActiveDocument.Editor;
			PromptSelectionOptions opts = new PromptSelectionOptions();
			opts.MessageForAdding = "\nSelect objects, non-surface objects will be filtered";
			PromptSelectionResult selResult = editor.GetSelection(opts);
			if (selResult.Status == PromptStatus.OK)
			{
				ObjectId[] Surfaceids = selResult.Value.GetObjectIds();
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					// Style ids already flipped in this run. Surfaces that share a style must flip
					// it only once, or a second flip would undo the first. For example, surfaces
					// on styles A, A and B flip A once and B once.
					List<ObjectId> surfaceStylesList = new List<ObjectId>();
					foreach (ObjectId id in Surfaceids)
					{
						Entity ent = (Entity)tr.GetObject(id, OpenMode.ForRead);
						// Only exact TinSurface and TinVolumeSurface entities are handled;
						// everything else in the selection is skipped.
						if (ent.GetType() == typeof(TinSurface) || ent.GetType() == typeof(TinVolumeSurface))
						{
							var mysurface = (Autodesk.Civil.DatabaseServices.Entity)tr.GetObject(id, OpenMode.ForRead);
							ObjectId sfstyleid = mysurface.StyleId;
							SurfaceStyle sfstyle = (SurfaceStyle)tr.GetObject(sfstyleid, OpenMode.ForWrite);

							bool canstyle = true;
							foreach (var style in surfaceStylesList)
							{
								if (style == sfstyleid)
								{
									canstyle = false;
								}
							}
							if (canstyle)
							{
								// Plan visibility alone decides the new state, and both model and
								// plan are set to its opposite, e.g. plan on with model off leaves
								// both off.
								bool sfstate = sfstyle.GetDisplayStylePlan(displayType).Visible;
								if (sfstate)
								{
									sfstyle.GetDisplayStyleModel(displayType).Visible = false;
									sfstyle.GetDisplayStylePlan(displayType).Visible = false;
								}
								else
								{
									sfstyle.GetDisplayStyleModel(displayType).Visible = true;
									sfstyle.GetDisplayStylePlan(displayType).Visible = true;
								}

								surfaceStylesList.Add(sfstyleid);
							}
						}
					}
					tr.Commit();
				}
			}
			else
			{
				editor.WriteMessage("There are no entities preselected");
			}
		}

		//
		// 
		//SURFACE ANALYSIS TRANSFERER
		//
		//
		public void SurfaceAnalysisMatcher()
		{
			// Get the current document:
			Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			// Get the current datanase
			Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

			// Get the current Editor
			Editor edt = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
			ObjectId SourceSurfaceId = ObjectId.Null;

			// A pickfirst selection of exactly one TIN or volume surface becomes the source
			// without a prompt; any other preselection falls through to the prompt below.
			PromptSelectionResult selection = edt.SelectImplied();
			if (selection.Status == PromptStatus.OK)
			{
				if (selection.Value.Count == 1)
				{
					using (Transaction tr = db.TransactionManager.StartTransaction())
					{
						Entity ent = (Entity)tr.GetObject(selection.Value[0].ObjectId, OpenMode.ForRead);
						if (ent.GetType() == typeof(TinSurface) || ent.GetType() == typeof(TinVolumeSurface))
						{
							SourceSurfaceId = selection.Value[0].ObjectId;
						}
						tr.Commit();
					}
				}
			}
			if (SourceSurfaceId == ObjectId.Null)
			{
				PromptEntityOptions peo = new PromptEntityOptions("\n Select Tin Surface containing desired anaylsis settings");
				peo.SetRejectMessage("\nObject is not a TinSurface or TinVolumeSurface");
				// With exact match set to true, classes derived from these two are rejected, so
				// the later branches can treat anything that is not a TinSurface as a
				// TinVolumeSurface.
				peo.AddAllowedClass(typeof(TinSurface), true);
				peo.AddAllowedClass(typeof(TinVolumeSurface), true);
				PromptEntityResult per = edt.GetEntity(peo);

				if (per.Status == PromptStatus.OK)
				{
					SourceSurfaceId = per.ObjectId;
				}
				else
				{
					edt.WriteMessage("There are no source surface selected");
				}
			}
			if (SourceSurfaceId != ObjectId.Null)
			{
				//Get the current transaction
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					SurfaceAnalysisContourData[] surfaceAnalysisContourData;
					SurfaceAnalysisDirectionData[] surfaceAnalysisDirectionData;
					SurfaceAnalysisElevationData[] surfaceAnalysisElevationData;
					SurfaceAnalysisSlopeArrowData[] surfaceAnalysisSlopeArrowData;
					SurfaceAnalysisSlopeData[] surfaceAnalysisSlopeData;
					SurfaceAnalysisUserDefinedContourData[] surfaceAnalysisUserDefinedContourData;
					var MySurface = (Autodesk.Civil.DatabaseServices.Entity)tr.GetObject(SourceSurfaceId, OpenMode.ForRead);
					ObjectId surfaceStyleId = MySurface.StyleId;
					// The same six getters run for both types, each reached through a cast to the
					// exact class.
					if (MySurface.GetType() == typeof(TinSurface))
					{
						TinSurface MySourceSurface = (TinSurface)tr.GetObject(SourceSurfaceId, OpenMode.ForRead);
						surfaceAnalysisContourData = MySourceSurface.Analysis.GetContourData();
						surfaceAnalysisDirectionData = MySourceSurface.Analysis.GetDirectionData();
						surfaceAnalysisElevationData = MySourceSurface.Analysis.GetElevationData();
						surfaceAnalysisSlopeArrowData = MySourceSurface.Analysis.GetSlopeArrowData();
						surfaceAnalysisSlopeData = MySourceSurface.Analysis.GetSlopeData();
						surfaceAnalysisUserDefinedContourData = MySourceSurface.Analysis.GetUserDefinedContourData();
					}
					else
					{
						TinVolumeSurface MySourceSurface = (TinVolumeSurface)tr.GetObject(SourceSurfaceId, OpenMode.ForRead);
						surfaceAnalysisContourData = MySourceSurface.Analysis.GetContourData();
						surfaceAnalysisDirectionData = MySourceSurface.Analysis.GetDirectionData();
						surfaceAnalysisElevationData = MySourceSurface.Analysis.GetElevationData();
						surfaceAnalysisSlopeArrowData = MySourceSurface.Analysis.GetSlopeArrowData();
						surfaceAnalysisSlopeData = MySourceSurface.Analysis.GetSlopeData();
						surfaceAnalysisUserDefinedContourData = MySourceSurface.Analysis.GetUserDefinedContourData();
					}
					// The transfer runs only when at least one kind of analysis data has an entry.
					// When every array is empty, the surface counts as having no analyses.
					if (surfaceAnalysisContourData.Length > 0 || surfaceAnalysisDirectionData.Length > 0 || surfaceAnalysisElevationData.Length > 0 ||
						surfaceAnalysisSlopeArrowData.Length > 0 || surfaceAnalysisSlopeData.Length > 0 || surfaceAnalysisUserDefinedContourData.Length > 0)
					{
						// Repeats until the prompt returns something other than a picked entity or
						// a keyword, so Enter or Esc ends it; each target receives all six arrays,
						// including empty ones.
						while (true)
						{
							PromptEntityOptions peo = new PromptEntityOptions("\n Select a surface to transfer anaylses data to or choose from a list");
							peo.SetRejectMessage("\nObject is not a TinSurface or TinVolumeSurface");
							peo.AddAllowedClass(typeof(TinSurface), true);
							peo.AddAllowedClass(typeof(TinVolumeSurface), true);
							peo.Keywords.Add("Surface", "Surface", "Surface List");
							peo.AppendKeywordsToMessage = true;
							PromptEntityResult per = edt.GetEntity(peo);

							if (per.Status == PromptStatus.OK)
							{
								Entity targetEntity = (Entity)tr.GetObject(per.ObjectId, OpenMode.ForRead);
								if (targetEntity.GetType() == typeof(TinSurface))
								{
									TinSurface MysurfaceTarget = (TinSurface)tr.GetObject(per.ObjectId, OpenMode.ForWrite);
									MysurfaceTarget.Analysis.SetContourData(surfaceAnalysisContourData);
									MysurfaceTarget.Analysis.SetDirectionData(surfaceAnalysisDirectionData);
									MysurfaceTarget.Analysis.SetElevationData(surfaceAnalysisElevationData);
									MysurfaceTarget.Analysis.SetSlopeArrowData(surfaceAnalysisSlopeArrowData);
									MysurfaceTarget.Analysis.SetSlopeData(surfaceAnalysisSlopeData);
									MysurfaceTarget.Analysis.SetUserDefinedContourData(surfaceAnalysisUserDefinedContourData);
									// The style id is copied along with the analyses, so the
									// target also takes on the source's display style.
									MysurfaceTarget.StyleId = surfaceStyleId;
								}
								else
								{
									TinVolumeSurface MysurfaceTarget = (TinVolumeSurface)tr.GetObject(per.ObjectId, OpenMode.ForWrite);
									MysurfaceTarget.Analysis.SetContourData(surfaceAnalysisContourData);
									MysurfaceTarget.Analysis.SetDirectionData(surfaceAnalysisDirectionData);
									MysurfaceTarget.Analysis.SetElevationData(surfaceAnalysisElevationData);
									MysurfaceTarget.Analysis.SetSlopeArrowData(surfaceAnalysisSlopeArrowData);
									MysurfaceTarget.Analysis.SetSlopeData(surfaceAnalysisSlopeData);
									MysurfaceTarget.Analysis.SetUserDefinedContourData(surfaceAnalysisUserDefinedContourData);
									MysurfaceTarget.StyleId = surfaceStyleId;
								}
								// Regen runs after each target while the transaction is still
								// open.
								edt.Regen();
							}
							else if (per.Status == PromptStatus.Keyword)
							{
								// The Surface keyword only prints a message, and the prompt
								// repeats.
								if (per.StringResult == "Surface")
								{
									edt.WriteMessage("One Day i will show a dialog box of surface you can pick from");
								}
							}
							else { break; }
						}
					}
					else
					{
						edt.WriteMessage("\nSurface Selected has no analyses set, Choose a surface that contains analyses");
					}

					// Changes to all targets commit together here, after the prompt loop ends.
					tr.Commit();
				}

			}
			else
			{
				edt.WriteMessage("There are no source surface selected");
			}
		}

		//
		// 
		//SURFACE STATS
		//
		//
		public void SurfaceStats()
		{
			//Get the current document:
			Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			// The same toggle as the stage-storage palette applies here. A visible palette is
			// disposed and dropped, and a hidden one is disposed and replaced by a new instance.
			if (SurfaceStatsPalette == null)
			{
				var palette = new SurfaceStatsPaletteSet
				{
					Size = new System.Drawing.Size(1200, 800), Name = "Surface Stats"
				};
				palette.Visible = true;

				// Stored so the next call finds it and toggles it, in the same way as the
				// stage-storage palette.
				SurfaceStatsPalette = palette;
			}
			else
			{
				if(SurfaceStatsPalette.Visible) 
				{
					SurfaceStatsPalette.Visible = false;
					SurfaceStatsPalette.Dispose();
					SurfaceStatsPalette = null;
				}
				else
				{
					SurfaceStatsPalette.Dispose();
					var palette = new SurfaceStatsPaletteSet
					{
						Size = new System.Drawing.Size(1200, 800), Name = "Surface Stats"
					};
					palette.Visible = true;

					SurfaceStatsPalette = palette;
					SurfaceStatsPalette.Visible = true;
				}
			}
		}

		//
		// 
		// 
		//SHRINKWRAP TO GET BOUNDARIES
		//
		//
		public void ShrinkwrapFaces()
		{
			// The meter runs in two phases: one tick per selected object, then one tick per edge
			// chained into a polyline.
			ProgressMeter meter = new ProgressMeter();

			// Get current document and database
			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			Database db = doc.Database;
			Editor editor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
			BlockTable acBlkTbl;
			BlockTableRecord acBlkTblRec;
			PromptSelectionOptions pso = new PromptSelectionOptions();
			pso.MessageForAdding = "\nSelect 3d faces to shrinkwrap, non-3dfaces objects will automatically be filtered";
			PromptSelectionResult selection = editor.GetSelection(pso);
			// Holds edges seen only once so far. An edge is removed when a second face with the
			// same edge arrives, leaving the outer boundary edges and the edges around any holes.
			List<TriangleNet> linelist = new List<TriangleNet>();
			Stopwatch sw = new Stopwatch();
			// Timing starts after the selection prompt, so the user's picking time is not counted.
			sw.Start();
			if (selection.Status == PromptStatus.OK)
			{
				ObjectId[] ids = selection.Value.GetObjectIds();
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					meter.SetLimit(ids.Length);
					meter.Start("Building Network Analysis");
					foreach (ObjectId id in ids)
					{
						meter.MeterProgress();
						var ent = (Entity)tr.GetObject(id, OpenMode.ForRead);
						// Exact type match on Face, the 3D face class; only vertices 0 to 2 are
						// read, so each face is handled as a triangle.
						if (ent.GetType() == typeof(Face))
						{
							Face face0 = (Face)tr.GetObject(id, OpenMode.ForRead);
							Point3d pointface0 = face0.GetVertexAt(0);
							Point3d pointface1 = face0.GetVertexAt(1);
							Point3d pointface2 = face0.GetVertexAt(2);

							Line line01 = new Line(pointface0, pointface1);
							Line line12 = new Line(pointface1, pointface2);
							Line line20 = new Line(pointface2, pointface0);

							// Edges are matched by midpoint, which is the same whichever direction
							// two faces run a shared edge; Point3d equality uses the global
							// tolerance.
							Point3d linemid01 = line01.GetPointAtDist(line01.Length / 2);
							Point3d linemid12 = line12.GetPointAtDist(line12.Length / 2);
							Point3d linemid20 = line20.GetPointAtDist(line20.Length / 2);

							bool addline01 = true;
							bool addline12 = true;
							bool addline20 = true;

							// Each list entry can cancel at most one of the new face's edges
							// because of the else-if chain, and i-- rechecks the index that a
							// removal shifted into. For example, two faces sharing one edge first
							// leave 3 entries; the shared edge then cancels and 2 are added,
							// leaving 4.
							for (int i = 0; i < linelist.Count; i++)
							{
								if (addline01 && linelist[i].LineMid == linemid01)
								{
									addline01 = false;
									linelist.RemoveAt(i);
									i--;
								}
								else if (addline12 && linelist[i].LineMid == linemid12)
								{
									addline12 = false;
									linelist.RemoveAt(i);
									i--;
								}
								else if (addline20 && linelist[i].LineMid == linemid20)
								{
									addline20 = false;
									linelist.RemoveAt(i);
									i--;
								}

								// Once all three edges have found partners, the rest of the list
								// need not be scanned.
								if (addline01 == false && addline12 == false && addline20 == false)
								{
									break;
								}
							}
							// Edges with no partner join the list and wait for a later face.
							if (addline01 == true)
							{
								TriangleNet triangle01 = new TriangleNet(line01, linemid01);
								linelist.Add(triangle01);
							}
							if (addline12 == true)
							{
								TriangleNet triangle12 = new TriangleNet(line12, linemid12);
								linelist.Add(triangle12);
							}
							if (addline20 == true)
							{
								TriangleNet triangle20 = new TriangleNet(line20, linemid20);
								linelist.Add(triangle20);
							}
						}
					}
					meter.Stop();


					meter.SetLimit(linelist.Count);
					meter.Start("Constructing Boundaries");
					acBlkTbl = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
					acBlkTblRec = (BlockTableRecord)tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
													OpenMode.ForWrite);

					// Each pass builds one 3D polyline by chaining edges end to end until no
					// remaining edge touches the running end point; the next pass starts from
					// whichever edge is first in the list.
					while (linelist.Count > 0)
					{
						Polyline3d pline = new Polyline3d();
						pline.SetDatabaseDefaults();
						acBlkTblRec.AppendEntity(pline);
						tr.AddNewlyCreatedDBObject(pline, true);

						PolylineVertex3d startpoint = new PolylineVertex3d(linelist[0].LineSegment.StartPoint);
						PolylineVertex3d endpoint = new PolylineVertex3d(linelist[0].LineSegment.EndPoint);
						pline.AppendVertex(startpoint);
						pline.AppendVertex(endpoint);
						meter.MeterProgress();

						Point3d vertexpoint = linelist[0].LineSegment.EndPoint;
						linelist.RemoveAt(0);

						for (int i = 0; i < linelist.Count; i++)
						{
							if (linelist[i].LineSegment.StartPoint == vertexpoint)
							{
								vertexpoint = linelist[i].LineSegment.EndPoint;
								PolylineVertex3d vertexpoly = new PolylineVertex3d(vertexpoint);
								pline.AppendVertex(vertexpoly);
								meter.MeterProgress();
								linelist.RemoveAt(i);
								// Setting i to -1 lets the loop increment restart the scan at
								// index 0, since an edge passed over earlier may now connect.
								i = -1;
							}
							else if (linelist[i].LineSegment.EndPoint == vertexpoint)
							{
								// Edges can point either way, so a match on the end point
								// continues from the start point. A closed ring of four edges
								// gives five vertices, with the last equal to the first.
								vertexpoint = linelist[i].LineSegment.StartPoint;
								PolylineVertex3d vertexpoly = new PolylineVertex3d(vertexpoint);
								pline.AppendVertex(vertexpoly);
								meter.MeterProgress();
								linelist.RemoveAt(i);
								i = -1;
							}
						}
					}

					meter.Stop();
					// The new polylines are added to model space only when this commit runs.
					tr.Commit();
				}
			}
			else
			{
				editor.WriteMessage("There are no entities preselected");
			}
			sw.Stop();
			// The elapsed time is written even when the selection was not OK.
			editor.WriteMessage("Shrinkwrap Complete : Time taken=" + sw.Elapsed);
		}
	}
}
