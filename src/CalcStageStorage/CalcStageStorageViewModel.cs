/*
 * Drives a stage-storage calculation for a basin in Civil 3D. The user picks a closed polyline and
 * a TIN surface, and the code derives a descending list of elevations from the polyline level down
 * to the surface minimum. It then builds a flat water-level TIN from the polyline, plus a TIN
 * volume surface between the basin surface and that water surface with one elevation-analysis
 * range per pair of levels, and queues a command that makes a legend table of those ranges. Each
 * step uses data from earlier ones, so the calls go GetBasinPolyline, GetBasinMinMaxElevations,
 * CalculateRecommendedInterval, CalculateRanges, GenerateStageStorage, GetElevationTableData in a
 * later call, then PlaceResultsAsTable, with state passed through the private fields. The property
 * setters raise PropertyChanged, while the internal methods write the backing fields directly,
 * which raises none.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

using DocumentManager = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace CeeThreeDeeFree.CalcStageStorage
{
    public class CalcStageStorageViewModel:Tools
		{

		/// <summary>
		/// Lists the drawing's TIN surfaces up front and starts with empty level and result lists,
		/// so later methods can read Count on them without a null check.
		/// </summary>
		public CalcStageStorageViewModel()
		{
			// Constructor 
			statusMessage = "Pick a closed polyline that roughly represents the basin area.";

			tinSurfaces = GetAllTinSurfaces();

			if(tinSurfaces.Count == 0)
			{
				statusMessage = "No Surfaces found in this drawing";
			}

			//stage storage ranges defaults
			storageIntervals = new List<double>();
			storageCalcs = new List<StorageCalc>();
			
		}



		public event PropertyChangedEventHandler PropertyChanged;


		//Basin Selected Objects etc
		private Polyline basinPolyline;
		/// <summary>
		/// Water level used by every calculation. GetBasinPolyline sets it to the polyline
		/// elevation rounded to 3 decimals, and a different value raises the water surface and
		/// shifts all derived levels and depths.
		/// </summary>
		private double basinPolylineElevationOverride;
		private TinSurface basinSurface;
		/// <summary>
		/// Ids of the two surfaces GenerateStageStorage creates, kept so GetElevationTableData can
		/// erase them afterwards.
		/// </summary>
		private ObjectId basinVolumeSurface;
		private ObjectId basinWaterSurface;
		private double basinMinElevation;
		private double basinMaxElevation;
		/// <summary>
		/// Vertical step between levels. CalculateRecommendedInterval proposes it, and
		/// CalculateRanges may raise it to its floor or its step cap.
		/// </summary>
		private double storageInterval;

		//Stage Storage
		private string stageStorageName;
		/// <summary>
		/// Holds elevations, not step sizes: it starts at the elevation override and descends to
		/// the basin minimum.
		/// </summary>
		private List<double> storageIntervals;

		/// <summary>
		/// Result rows appended by GetElevationTableData and written out in list order by
		/// PlaceResultsAsTable.
		/// </summary>
		private List<StorageCalc> storageCalcs;

		//Plan
		private List<TinSurface> tinSurfaces;
		private Point3d storageTableInsertionPoint;


		//Status messages
		private string statusMessage;


		public Polyline BasinPolyline
		{
			get { return basinPolyline; }
			set
			{
				basinPolyline = value;
				OnPropertyChanged("BasinPolyline");
			}
		}


		public double BasinPolylineElevationOverride
		{
			get { return basinPolylineElevationOverride; }
			set
			{
				basinPolylineElevationOverride = value;
				OnPropertyChanged("BasinPolylineElevationOverride");
			}
		}


		public TinSurface BasinSurface
		{
			get { return basinSurface; }
			set
			{
				basinSurface = value;
				OnPropertyChanged("BasinSurface");
			}
		}


		public double BasinMinElevation
		{
			get { return basinMinElevation; }
			set
			{
				basinMinElevation = value;
				OnPropertyChanged("BasinMinElevation");
			}
		}


		public double BasinMaxElevation
		{
			get { return basinMaxElevation; }
			set
			{
				basinMaxElevation = value;
				OnPropertyChanged("BasinMaxElevation");
			}
		}

		public double StorageInterval
		{
			get { return storageInterval; }
			set
			{
				storageInterval = value;
				OnPropertyChanged("StorageInterval");
			}
		}

		public string StageStorageName
		{
			get { return stageStorageName; }
			set
			{
				stageStorageName = value;
				OnPropertyChanged("StageStorageName");
			}
		}

		public List<double> StorageIntervals
		{
			get { return storageIntervals; }
			set
			{
				storageIntervals = value;
				OnPropertyChanged("StorageIntervals");
			}
		}

		public List<StorageCalc> StorageCalcs
		{
			get { return storageCalcs; }
			set
			{
				storageCalcs = value;
				OnPropertyChanged("StorageCalcs");
			}
		}



		public List<TinSurface> TinSurfaces
		{
			get { return tinSurfaces; }
			set
			{
				tinSurfaces = value;
				OnPropertyChanged("TinSurfaces");
			}
		}

		public Point3d StorageTableInsertionPoint
		{
			get { return storageTableInsertionPoint; }
			set
			{
				storageTableInsertionPoint = value;
				OnPropertyChanged("StorageTableInsertionPoint");
			}
		}


		public string StatusMessage
		{
			get { return statusMessage; }
			set
			{
				statusMessage = value;
				OnPropertyChanged("StatusMessage");
			}
		}



		/// <summary>
		/// Raises PropertyChanged only when a handler is attached; each property setter passes its
		/// own name.
		/// </summary>
		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				var e = new PropertyChangedEventArgs(propertyName);
				PropertyChanged(this, e);
			}
		}



		/// <summary>
		/// Builds the water surface and the volume surface from the current polyline, surface and
		/// level list, then queues the legend-table command. Each failure sets a status message and
		/// returns early, and any surface made before that point stays in the drawing.
		/// </summary>
		internal void GenerateStageStorage(string stageStorageName_,bool useImperial = false)
		{


			Document cdoc = DocumentManager.DocumentManager.MdiActiveDocument;

			//check to ensure there are sufficient storage intervals to calc with
			if(storageIntervals.Count < 1 )
			{
				statusMessage = "Not enough Storage Intervals to Calcualte Stage Storage";
				return;
			}

			
				// Stored before any surface exists so PlaceResultsAsTable can use it in the title;
				// an early return further on keeps it.
				stageStorageName = stageStorageName_;
				

				//reports surface name off
				string validatedSurfaceName = CheckSurfaceName(stageStorageName_ + "_waterlevel");

				//in order to create a surface at the basin polyline elevation
				//this surface will be clipped against the lowest basin surface to generate the stage storage.
				basinWaterSurface = CreateWaterSurfaceTin(validatedSurfaceName, basinPolyline.ObjectId);

				// CreateWaterSurfaceTin returns ObjectId.Null when it catches an error, which is
				// what this tests.
				if(basinWaterSurface.IsNull)
				{
					statusMessage = "Failed to create water level surface";
					return;
				}

				// Id of the surface style named for the chosen unit system, imported from the
				// bundled template first if the drawing lacks it.
				ObjectId stageStorageStyle = GetSurfaceElevationTableStyle(useImperial);

				if(stageStorageStyle.IsNull)
				{
					statusMessage = "Failed to import the stage storage surface style";
					return;
				}

				string volumeSurfaceName = CheckSurfaceName(stageStorageName_);

				// The volume surface compares basinSurface against the water surface and gets one
				// elevation range per pair of adjacent levels, given as depths below the elevation
				// override.
				basinVolumeSurface = CreateVolumeSurface(volumeSurfaceName, basinSurface.ObjectId, basinWaterSurface, stageStorageStyle, storageIntervals, basinPolylineElevationOverride);

				if(basinVolumeSurface.IsNull)
				{
					statusMessage = "Failed to create volume surface";
					return;
				}
				// SendStringToExecute queues the command to run after the current one ends, so the
				// legend table does not exist yet when this method returns; reading it is left to
				// GetElevationTableData.
				cdoc.SendStringToExecute("_AECCADDSURFACELEGENDTABLE l e d -100000,-100000 ", true, false, false);



				statusMessage = "Stage Storage Generated. Press horrible 'Get Table Data' button to get results";
			
		}






		/// <summary>
		/// Asks for an insertion point and writes storageCalcs into a new table in the current
		/// space: a title row, a header row of five columns and one row per calculation. The unit
		/// choice only changes header text; values are written with ToString and are not converted
		/// or rounded.
		/// </summary>
		public void PlaceResultsAsTable(bool useImperial = false)
		{

			DocumentLock loc = DocumentManager.DocumentManager.MdiActiveDocument.LockDocument();

			//setup some intiial defaults
			Document doc = DocumentManager.DocumentManager.MdiActiveDocument;
			int initialRowHeight = 3;
			int initialColumnWidth = 15;
			double textSize = 1.4;
			if (doc == null) return;


			Database db = doc.Database;
			Editor ed = doc.Editor;

            // The point comes back in UCS coordinates, so the table position is transformed to
            // world coordinates with the current UCS matrix.
            PromptPointResult ppr = ed.GetPoint("\nEnter table insertion point");

			// On cancel the lock is released here because this return skips the Dispose at the
			// end.
			if (ppr.Status != PromptStatus.OK)
			{
				loc.Dispose();
				return;
			}


			using (Transaction tr = doc.TransactionManager.StartTransaction())
			{
				BlockTable blockTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);

                //series of cell values to set 

                Table stageStorageTable = new Table();
				stageStorageTable.TableStyle = db.Tablestyle;

                // Set the rows and columns of the table
                stageStorageTable.SetRowHeight(initialRowHeight);
                stageStorageTable.SetColumnWidth(initialColumnWidth);

                // Specify a location for the table
                stageStorageTable.Position = ppr.Value.TransformBy(ed.CurrentUserCoordinateSystem);


				// The title and headers use rows 0 and 1 and columns 0 to 4, so these inserts must
				// leave at least that many.
				stageStorageTable.InsertRows(1, initialRowHeight, 1);
                stageStorageTable.InsertColumns(0, initialColumnWidth, 4);

               

                Cell titleCell = stageStorageTable.Cells[0, 0];
                titleCell.Value = "STAGE STORAGE - " + stageStorageName;
                titleCell.Alignment = CellAlignment.MiddleCenter;
                titleCell.TextHeight = textSize;


				string areaUnits;
				string volumeUnits;
				if(useImperial == true)
				{
					areaUnits = "ft²";
					volumeUnits = "ft³";


				}else
				{
					areaUnits = "m²";
					volumeUnits = "m³";
				}


                Cell elevationCell = stageStorageTable.Cells[1, 0];
                elevationCell.Value = "ELEVATION";
                elevationCell.Alignment = CellAlignment.MiddleCenter;
                elevationCell.TextHeight = textSize;


                Cell depthCell = stageStorageTable.Cells[1, 1];
                depthCell.Value = "DEPTH RANGE";
                depthCell.Alignment = CellAlignment.MiddleCenter;
                depthCell.TextHeight = textSize;


                Cell areaCell = stageStorageTable.Cells[1, 2];
                areaCell.Value = "AREA " + areaUnits;
                areaCell.Alignment = CellAlignment.MiddleCenter;
                areaCell.TextHeight = textSize;


                Cell volumeCell = stageStorageTable.Cells[1, 3];
                volumeCell.Value = "INC. VOL " + volumeUnits;
                volumeCell.Alignment = CellAlignment.MiddleCenter;
                volumeCell.TextHeight = textSize;


                Cell volumeCumCell = stageStorageTable.Cells[1, 4];
                volumeCumCell.Value = "CUM. VOL " + volumeUnits;
                volumeCumCell.Alignment = CellAlignment.MiddleCenter;
                volumeCumCell.TextHeight = textSize;


                // Each row is appended after the last existing one, so table rows follow
                // storageCalcs, which GetElevationTableData sorts by DepthRangeTop.
                foreach (StorageCalc calculation in storageCalcs)
                {
                    stageStorageTable.InsertRows(stageStorageTable.Rows.Count, initialRowHeight, 1);

                    int thisRow = stageStorageTable.Rows.Count - 1;
                    Cell cell = stageStorageTable.Cells[thisRow, 0];

                    cell.Value = calculation.ElevationRangeTop.ToString();
                    cell.Alignment = CellAlignment.MiddleCenter;
                    cell.TextHeight = textSize;

                    cell = stageStorageTable.Cells[thisRow, 1];
                    cell.Value = calculation.DepthRangeTop.ToString() + " - " + calculation.DepthRangeBottom.ToString();
                    cell.Alignment = CellAlignment.MiddleCenter;
                    cell.TextHeight = textSize;

                    cell = stageStorageTable.Cells[thisRow, 2];
                    cell.Value = calculation.CalcAreaCumulative.ToString();
                    cell.Alignment = CellAlignment.MiddleCenter;
                    cell.TextHeight = textSize;

                    cell = stageStorageTable.Cells[thisRow, 3];
                    cell.Value = calculation.CalcVolume.ToString();
                    cell.Alignment = CellAlignment.MiddleCenter;
                    cell.TextHeight = textSize;

                    cell = stageStorageTable.Cells[thisRow, 4];
                    cell.Value = calculation.CalcVolumeCumulative.ToString();
                    cell.Alignment = CellAlignment.MiddleCenter;
                    cell.TextHeight = textSize;
                }



                // Save all changes!
                BlockTableRecord currentSpace = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
				// The table becomes part of the drawing only once appended to the space and
				// registered with the transaction before Commit.
				currentSpace.AppendEntity(stageStorageTable);
				tr.AddNewlyCreatedDBObject(stageStorageTable, true);

				tr.Commit();
			}

			loc.Dispose();
		}

		/// <summary>
		/// Reads the legend table made by the command from GenerateStageStorage and turns its text
		/// into StorageCalc rows with running area and volume totals. It then erases the table and,
		/// unless keepGeneratedSurfaces is set, the water and volume surfaces.
		/// </summary>
		public void GetElevationTableData(bool keepGeneratedSurfaces = false)
		{
			Document cdoc = DocumentManager.DocumentManager.MdiActiveDocument;
			DocumentLock loc = DocumentManager.DocumentManager.MdiActiveDocument.LockDocument();

			Database wdb = cdoc.Database;

			IList idscoll = CivilApplication.ActiveDocument.GetLegendTableIds();
			// The newest legend table is taken as the one made by the command sent from
			// GenerateStageStorage. If no legend table exists yet, nothing is read.
			if (idscoll.Count == 0)
			{
				statusMessage = "No Legend Table Found. Press 'Get Table Data' once the legend table command has run";
				loc.Dispose();
				return;
			}
			ObjectId legendTableId = (ObjectId)idscoll[idscoll.Count - 1];

			Transaction tr = wdb.TransactionManager.StartTransaction();


			// Both the lock and the transaction are disposed when this block ends; the transaction
			// commits only if every step before Commit succeeds.
			using (loc)
			using (tr)
			{
				BlockTableRecord currentSpace = (BlockTableRecord)tr.GetObject(wdb.CurrentSpaceId, OpenMode.ForWrite);
				DBObjectCollection entsetshapes = new DBObjectCollection();

				LegendTable table = tr.GetObject(legendTableId, OpenMode.ForWrite) as LegendTable;
				// The first exploded entity is cast to a block reference, and exploding that gives
				// the table's text as MText entities.
				table.Explode(entsetshapes);

				DBObjectCollection entsetrows = new DBObjectCollection();

				var blref = (BlockReference)entsetshapes[0];
				blref.Explode(entsetrows);


				//[ EXCLUDE 5 ROWS of HEADERS ] - FIRST COLUMN ALWAYS HIDDEN - SO TOTAL = 5 (Check this if table count doesnt work)
				List<MText> textlines = entsetrows.OfType<Entity>().Where(t => t is MText).Select(t => t as MText).ToList();
				// Example: 31 MText entities give (31 - 1 - 5) / 5 = 5 rows; integer division
				// drops any remainder.
				int subcnt = (textlines.Count - 1 - 5) / 5;

				for (int i = 0; i < subcnt; i++)
				{

					// Fields of one row lie subcnt + 1 texts apart and are read backwards by i.
					// With subcnt 5, row 0 reads texts 18 and 12 here, 24 for area and 30 for
					// volume; row 4 reads 14, 8, 20 and 26. Values are depths below the override,
					// so depth 0.6 with override 10 gives elevation 9.4.
					double bottomElevation = basinPolylineElevationOverride - Convert.ToDouble(textlines[subcnt * 2 + 3 + subcnt - i].Text);

					double topElevation = basinPolylineElevationOverride - Convert.ToDouble(textlines[subcnt + 2 + subcnt - i].Text);

					double depthBottom = Convert.ToDouble(textlines[subcnt + 2 + subcnt - i].Text);
					double depthTop = Convert.ToDouble(textlines[subcnt * 2 + 3 + subcnt - i].Text);


					double incrementCalculated = Convert.ToDouble(textlines[subcnt * 3 + 4 + subcnt - i].Text);
					double calcArea = incrementCalculated;
					// The running total adds the row read before, so only the first row keeps its
					// own increment as the cumulative value. storageCalcs is never cleared here,
					// so a second call adds onto the previous results.
					if (storageCalcs.Count > 0)
					{
						calcArea = incrementCalculated + storageCalcs[storageCalcs.Count - 1].CalcAreaCumulative;
					}

					double incrementVolumeCalculated = Convert.ToDouble(textlines[subcnt * 4 + 5 + subcnt - i].Text);
					double calcVolume = incrementVolumeCalculated;
					if (storageCalcs.Count > 0)
					{
						calcVolume = incrementVolumeCalculated + storageCalcs[storageCalcs.Count - 1].CalcVolumeCumulative;
					}


					StorageCalc calc = new StorageCalc(bottomElevation, topElevation, depthBottom, depthTop, incrementCalculated, calcArea, incrementVolumeCalculated, calcVolume);
					// Totals come from whichever row was added last, so they follow reading order;
					// the sort that follows moves whole rows and does not recompute them.
					storageCalcs.Add(calc);

				}


				//as collected - table values arent sorted as needed for Stage Storage
				storageCalcs.Sort((x, y) => x.DepthRangeTop.CompareTo(y.DepthRangeTop));


				// The table is erased once read, so a second call finds only older legend tables,
				// or none.
				table.Erase();

				// These ids come from the last GenerateStageStorage call.
				if (!keepGeneratedSurfaces)
				{
					//remove the water level surface and the volume level surfaces
					Entity waterlevelsurfacetodelete = (Entity)tr.GetObject(basinWaterSurface, OpenMode.ForWrite);
					waterlevelsurfacetodelete.Erase();


					Entity volsurfacetodelete = (Entity)tr.GetObject(basinVolumeSurface, OpenMode.ForWrite);
					volsurfacetodelete.Erase();
				}



				tr.Commit();


			}

			statusMessage = "All done.. press buttons etc.. yes the background is aqua.. i like it like that .. Pick another basin polyline to start again";
		}



		/// <summary>
		/// Prompts for the basin outline and takes its elevation, rounded to 3 decimals, as the
		/// default water level; a rejected pick leaves the previous override as it was.
		/// </summary>
		internal void GetBasinPolyline()
		{

			basinPolyline = PromptUserPolyline("Select a closed polyline that surrounds the basin");

			if (basinPolyline == null)
			{
				statusMessage = "Basin Polyline Selected as invalid";
			}
			else
			{
				statusMessage = "Basin Polyline Valid. Elevation = " + Math.Round(basinPolyline.Elevation, 3);
				basinPolylineElevationOverride = Math.Round(basinPolyline.Elevation, 3);
			}
		}

		/// <summary>
		/// Gets the lowest and highest elevations of the chosen surface inside the polyline,
		/// rounded to 3 decimals. Only on success does that surface become the basin surface; a
		/// null result leaves all three fields unchanged.
		/// </summary>
		internal void GetBasinMinMaxElevations(int selectedTinIndex)
		{
			Tuple<double, double> minmax = Tools.SurfaceMinMaxElevationsInPolyline(tinSurfaces[selectedTinIndex], basinPolyline, basinPolylineElevationOverride );


			if(minmax != null)
			{
				basinMinElevation = Math.Round(minmax.Item1, 3);
				basinMaxElevation = Math.Round(minmax.Item2, 3);

				basinSurface = tinSurfaces[selectedTinIndex];
			}

		}

		/// <summary>
		/// Sets basinSurface from a pick in the model, but leaves the min and max elevations as
		/// they were.
		/// </summary>
		internal void PickBasinSurfaceFromModel()
		{
			TinSurface basinSurfacePicked = Tools.PickTinSurface("Select a surface to calculate basin");
			if(basinSurfacePicked != null)
			{
				basinSurface = basinSurfacePicked;
				statusMessage = "Basin surface Valid: " + basinSurfacePicked.Name;
			}
			else
			{
				statusMessage = "No Basin Surface Selected";
			}
		}

		/// <summary>
		/// Aims at about 100 steps over the surface range, with a floor of 0.1. Example: range 5
		/// gives 0.05, below the floor, so 0.1 and about 50 steps; range 34 gives 0.34, rounded to
		/// 0.3, and about 113 steps. CalculateRanges works from the override down instead, so its
		/// count can differ.
		/// </summary>
		internal void CalculateRecommendedInterval()
		{
			//Method called to simply estimate a good stage storage interval of thr range chosen.

			// round that to a 0.1m or 0.1ft increment for neatness.

			double range = BasinMaxElevation - BasinMinElevation;
			double minimumInterval = 0.1;
		
			//Check intervals required for min max
			if ((range / 100) < minimumInterval)
			{
				storageInterval = minimumInterval;
				statusMessage = "Stage Storage will contain ~ " + Math.Round(range / storageInterval) + ". Press Generate Stage Storage to Calcualte";
			}
			else
			{
				storageInterval = Math.Round(range / 100, 1);
				statusMessage = "Stage Storage will contain ~ " + Math.Round(range / storageInterval) + ". Press Generate Stage Storage to Calcualte";
			}

			

		}

		/// <summary>
		/// Rebuilds storageIntervals as descending elevations from the elevation override to
		/// BasinMinElevation, one storageInterval apart, ending with the minimum. Example: override
		/// 10, minimum 9, interval 0.3 gives 10, 9.7, 9.4, 9.1, 9.
		/// </summary>
		internal void CalculateRanges(bool includePolylineElevation = true)
		{


			storageIntervals = new List<double>();

			//handle min/max  check
			double diffRange = basinPolylineElevationOverride - BasinMinElevation;

			double diffLevel = basinPolylineElevationOverride;

			// The floor also keeps a zero or negative interval from stalling the loop below.
			if(storageInterval <0.01)
			{
				//collect safety net

				storageInterval = 0.01;
			}

			// When the depth is no more than one interval the list stays empty, which
			// GenerateStageStorage then refuses.
			if (diffRange > storageInterval)
			{
				storageIntervals.Add(diffLevel);

			}
			else
			{
				statusMessage = "Not Enough Elevation Difference to Generate Ranges";
				return;
			}
			

			// Caps the count near 200 steps. Example: depth 30 with interval 0.1 would give 300,
			// so the interval becomes 30 / 199, about 0.151.
			if(diffRange / storageInterval > 200)
			{
				storageInterval = diffRange / 199;
			}

			//Calculate Ranges
			for (int i = 0; diffLevel - storageInterval >= BasinMinElevation; i++)
			{
				// The loop condition already keeps testLevel at or above BasinMinElevation.
				double testLevel = diffLevel - storageInterval;

				if (includePolylineElevation == true) //Set to false if not usign the basin polyline as lowest elevation
				{
					if (diffLevel > basinPolylineElevationOverride)
					{
						if (testLevel < basinPolylineElevationOverride)
						{
							testLevel = basinPolylineElevationOverride;
						}
					}
				}

				if (testLevel < BasinMinElevation)
				{
					testLevel = BasinMinElevation;
				}

				diffLevel = testLevel;
				storageIntervals.Add(testLevel);
			}

			// When the last step lands exactly on the minimum, the list ends with that value
			// twice.
			storageIntervals.Add(BasinMinElevation);


			statusMessage = storageIntervals.Count + " Total ranges will be calculated";


		}




		/// <summary>
		/// Builds a TIN from the polyline alone, as breaklines and outer boundary, so it lies flat
		/// at the polyline elevation, then raises it to the override. Example: polyline at 100 and
		/// override 100.5 raise it by 0.5.
		/// </summary>
		public ObjectId CreateWaterSurfaceTin(string surfacename, ObjectId basinpoly)
		{





			ObjectId newsurf;
			newsurf = new ObjectId();

			ObjectId[] polyIds = new[] { basinpoly };

			Editor ed = DocumentManager.DocumentManager.MdiActiveDocument.Editor;
			DocumentLock loc = DocumentManager.DocumentManager.MdiActiveDocument.LockDocument();


			using (Transaction tr = DocumentManager.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
			{

				CivilDocument civdoc = CivilApplication.ActiveDocument;
				try
				{
					Database wdb = DocumentManager.DocumentManager.MdiActiveDocument.Database;

					// Display style is simply the first surface style in the drawing.
					ObjectId surfstyleid = civdoc.Styles.SurfaceStyles[0];


					newsurf = TinSurface.Create(surfacename, surfstyleid);
					TinSurface newsurface = tr.GetObject(newsurf, OpenMode.ForWrite) as TinSurface;

					newsurface.BreaklinesDefinition.AddStandardBreaklines(new ObjectIdCollection(polyIds), 10, 5, 5, 0);
					newsurface.BoundariesDefinition.AddBoundaries(new ObjectIdCollection(polyIds), 10, SurfaceBoundaryType.Outer, true);

					// The elevation is read from the basinPolyline field, not from the object
					// behind basinpoly, so both must be the same polyline.
					if(basinPolyline.Elevation != basinPolylineElevationOverride)
					{
						double elevationChange = basinPolylineElevationOverride - basinPolyline.Elevation;
						newsurface.RaiseSurface(elevationChange);
					}


				}
				catch (System.Exception ex)
				{
					ed.WriteMessage("Import failed: {0}", ex.Message);
					loc.Dispose();
					return ObjectId.Null;
				}


				// A caught failure returns a null id before the commit, so a partly built surface
				// is undone with the transaction.
				tr.Commit();
				loc.Dispose();

				return newsurf;
			}
		}

		/// <summary>
		/// Returns the requested name, or that name with the first unused _N suffix counting from
		/// 1. Example: with Pond and Pond_1 present, Pond becomes Pond_2.
		/// </summary>
		private string CheckSurfaceName(string surfaceNameToCheck)
		{


			Document cdoc = DocumentManager.DocumentManager.MdiActiveDocument;
			CivilDocument civdoc = CivilApplication.ActiveDocument;


			Database db = cdoc.Database;

			string outputSurfaceName = surfaceNameToCheck;

			int decider = 1;


			// This transaction only reads and is disposed without Commit.
			Transaction tr = db.TransactionManager.StartTransaction();


			using (tr)
			{
				foreach (ObjectId dId in civdoc.GetSurfaceIds())
				{
					using (var surface = tr.GetObject(dId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Surface)
					{
						if (surface.Name == outputSurfaceName)
						{

							// The suffix goes up until no surface in the drawing uses the name, so a
							// suffixed name that another surface already has is skipped too.
							while (civdoc.GetSurfaceIds().Cast<ObjectId>().Any(id => ((Autodesk.Civil.DatabaseServices.Surface)tr.GetObject(id, OpenMode.ForRead)).Name == outputSurfaceName))
							{
								outputSurfaceName = surfaceNameToCheck + "_" + decider.ToString();

								decider++;
							}
						}
					}
				}
			}

			return outputSurfaceName;
		}


		/// <summary>
		/// Creates a TIN volume surface between the base and comparison surfaces and sets one
		/// elevation range per pair of adjacent levels, as depths below basinLevel. Example: levels
		/// 10, 9.7, 9.4 with basinLevel 10 give ranges 0 to 0.3 and 0.3 to 0.6.
		/// </summary>
		public ObjectId CreateVolumeSurface(string surfacename, ObjectId basesurfaceID, ObjectId compsurfaceID, ObjectId surfaceStyleId, List<double> rangeLevels, double basinLevel)
		{


			CivilDocument civdoc = CivilApplication.ActiveDocument;

			Editor ed = DocumentManager.DocumentManager.MdiActiveDocument.Editor;
			Database wdb = DocumentManager.DocumentManager.MdiActiveDocument.Database;
			ObjectId surfaceId;
			surfaceId = new ObjectId();

			DocumentLock loc = DocumentManager.DocumentManager.MdiActiveDocument.LockDocument();


			using (Transaction tr = wdb.TransactionManager.StartTransaction())
			{

				try
				{
					surfaceId = TinVolumeSurface.Create(surfacename, basesurfaceID, compsurfaceID, surfaceStyleId);


					Autodesk.Civil.DatabaseServices.TinVolumeSurface surface = tr.GetObject(surfaceId, OpenMode.ForWrite) as TinVolumeSurface;

					// With n levels there are n - 1 ranges. One level gives an empty array; an
					// empty list gives size -1, which throws and is caught below.
					SurfaceAnalysisElevationData[] elevationRanges = new SurfaceAnalysisElevationData[rangeLevels.Count - 1];


					for (int i = 0; i < rangeLevels.Count - 1; i++)
					{
						double basinRangeTop = basinLevel - rangeLevels[i];
						double basinRangeBottom = basinLevel - rangeLevels[i + 1];

						// Each range gets its own ACI colour from 10 up; the step cap in
						// CalculateRanges keeps 10 + i below 255.
						Autodesk.AutoCAD.Colors.Color rangeColor = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, (short)(10 + i));


						elevationRanges[i] = new SurfaceAnalysisElevationData(basinRangeTop, basinRangeBottom, rangeColor);
					}

					surface.Analysis.SetElevationData(elevationRanges);


				}
				catch (System.Exception ex)
				{
					ed.WriteMessage("Import failed: {0}", ex.Message);
					loc.Dispose();
					return ObjectId.Null;
				}


				tr.Commit();
				loc.Dispose();

				return surfaceId;
			}
		}

		/// <summary>
		/// Scans the drawing's surface styles for the unit-specific name and returns its id, or
		/// ObjectId.Null when absent; if several share the name, the last one found wins.
		/// </summary>
		public ObjectId CheckSurfaceStyleExists(bool useImperial = false)
		{

			Document doc = DocumentManager.DocumentManager.MdiActiveDocument;
			Database db = doc.Database;
			ObjectId templateStyleId = ObjectId.Null;

			List<ObjectId> existingStyles = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Styles.SurfaceStyles.ToList();


			Transaction tr = db.TransactionManager.StartTransaction();

			using (tr)
			{


				foreach (ObjectId oid in existingStyles)
				{

					SurfaceStyle surfStyle = tr.GetObject(oid, OpenMode.ForRead) as SurfaceStyle;

					if (useImperial)
					{
						if (surfStyle.Name == "CeeThreeDeeElevationImperial")
						{
							templateStyleId = surfStyle.ObjectId;
						}
					}
					else
					{

						if (surfStyle.Name == "CeeThreeDeeElevationMetric")
						{
							templateStyleId = surfStyle.ObjectId;
						}

					}

				}

				tr.Commit();
				return templateStyleId;

			}




		}

		/// <summary>
		/// When the unit-specific style is missing, every surface style and surface elevation table
		/// style in the template drawing under the roaming application data folder is copied into
		/// the working database, overriding same-named styles. The lookup then runs again, so a
		/// failed import still returns ObjectId.Null.
		/// </summary>
		public ObjectId GetSurfaceElevationTableStyle(bool useImperial = false)
		{


			string stylesTemplatePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Autodesk\ApplicationPlugins\CeeThreeDeeFree.bundle\Contents\Resources\StageStorageTableStyles.dwg";
			
			Document doc = DocumentManager.DocumentManager.MdiActiveDocument;
			Database db = doc.Database;
			Editor ed = doc.Editor;

			Database defaultDatabase = HostApplicationServices.WorkingDatabase;
			ObjectId templateStyleId = ObjectId.Null;
			IList templateTableStyles = new System.Collections.ArrayList();


			List<ObjectId> existingStyles = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Styles.TableStyles.SurfaceElevationTableStyles.ToList();

			templateStyleId = CheckSurfaceStyleExists(useImperial);


			if (templateStyleId == ObjectId.Null)
			{

				Transaction tr = defaultDatabase.TransactionManager.StartTransaction();




				using (tr)
				{


					//imporet the style
					using (Database tDb = new Database(false, true))
					{
						// The template opens as a side database without a document and is disposed
						// when the inner using ends.
						tDb.ReadDwgFile(stylesTemplatePath, FileOpenMode.OpenForReadAndAllShare, false, null);
						CivilDocument cdt = CivilDocument.GetCivilDocument(tDb);


						//to copy template style
						ObjectIdCollection surfaceStylesToCopy = new ObjectIdCollection();

						try
						{
							//import surface styles
							List<ObjectId> surfStyle = cdt.Styles.SurfaceStyles.ToList();

							foreach (ObjectId oid in surfStyle)
							{

								surfaceStylesToCopy.Add(oid);


							}

							//import table styles
							List<ObjectId> surfaceTableStyles = cdt.Styles.TableStyles.SurfaceElevationTableStyles.ToList();
							foreach (var surfTable in surfaceTableStyles)
							{
								surfaceStylesToCopy.Add(surfTable);
							}

							//always replace existing styles
							StyleBase.ExportTo(surfaceStylesToCopy, defaultDatabase, StyleConflictResolverType.Override);




							// Reached only after a successful export; after a caught runtime
							// exception the transaction is disposed uncommitted.
							tr.Commit();



						}
						catch (Autodesk.AutoCAD.Runtime.Exception ex)
						{
							ed.WriteMessage(Environment.NewLine + "ERROR reading styles" + ex);
						}


					}
				}

				// Looked up again so the returned id is the imported style's id in this drawing.
				templateStyleId = CheckSurfaceStyleExists(useImperial);

				return templateStyleId;

			}
			else
			{
				return templateStyleId;
			}






		}









	}




}
