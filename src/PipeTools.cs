using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CeeThreeDeeFree;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace CeeThreeDeeFree
{
	class PipeTools : Tools
	{

	
		/// <summary>
		/// Despite the name, no part is changed; this checks that the selection shares one parts
		/// list and then prints the pipe and structure families that list contains.
		/// </summary>
		internal void SwapMultiplePipeParts()
		{
			// Get the objects in the current drawing

			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			Database db = doc.Database;
			Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

			//Get a sellection od objects

			PromptSelectionOptions pso = new PromptSelectionOptions();
			pso.MessageForAdding = "\nSelect Pipes and/or Structures to Swap (Non pipe/structures will be filtered automatically)";
			PromptSelectionResult psr = ed.GetSelection(pso);

			if (psr.Status == PromptStatus.OK)
			{
				ObjectId[] ids = psr.Value.GetObjectIds();

				using (Transaction transaction = db.TransactionManager.StartTransaction())
				{
					// Create an empty list of object to swap
					var swapList = new List<ObjectId>();

					// Loop through selection and add swapable types to the swaplist
					foreach (ObjectId id in ids)
					{
						Entity ent = (Entity)transaction.GetObject(id, OpenMode.ForRead);

						// Only exact Pipe or Structure types are kept, so all other selected
						// objects are dropped without a message.
						if (ent.GetType() == typeof(Pipe) || ent.GetType() == typeof(Structure))
						{
							// Add the part to a list, we need to know where it is so we will need to know it's index (for checking it's the correct type and last for modifying it)
							swapList.Add(id);
						}
					}

					// Returning here disposes the transaction without a commit, which is harmless
					// because nothing has been opened for write.
					if (swapList.Count == 0)
					{
						ed.WriteMessage("\nNo pipes or structures were selected");
						return;
					}

					//Get information about the parts
					ObjectId networkId = ((Part)transaction.GetObject(swapList[0], OpenMode.ForRead)).NetworkId;
					ObjectId partsListId = ((Network)transaction.GetObject(networkId, OpenMode.ForRead)).PartsListId;
					int pipeCount = 0;
					int structureCount = 0;

					// Check that all the items to be swaped are from the same parts list and count them type pipe or structure.
					foreach (ObjectId swapId in swapList)
					{
						Part part = (Part)transaction.GetObject(swapId, OpenMode.ForRead);
						// Parts on the reference network share its parts list already, so the
						// network is only opened for parts that sit elsewhere.
						if (part.NetworkId != networkId)
						{
							// Check that the parts list is the same
							ObjectId localPartsId = ((Network)transaction.GetObject(part.NetworkId, OpenMode.ForRead)).PartsListId;
							if (localPartsId != partsListId)
							{
								ed.WriteMessage("You must select only pipes and structures that use the same parts list (they can be on different networks though");
								return;
							}
						}

						// Count the parts
						if (part.Domain == DomainType.Pipe) pipeCount++; else structureCount++;
					}
					PartsList partsList = (PartsList)transaction.GetObject(partsListId, OpenMode.ForRead);

					// Get the parts list. We can only swap from within the same parts list
					
					// List of part families by type
					ObjectIdCollection pipesType = partsList.GetPartFamilyIdsByDomain(DomainType.Pipe);
					ObjectIdCollection structuresType = partsList.GetPartFamilyIdsByDomain(DomainType.Structure);

					// Print out available parts from parts list.
					ed.WriteMessage("  Pipes\n  =====\n");

					foreach (ObjectId id in pipesType)
					{
						PartFamily pipe = (PartFamily)transaction.GetObject(id, OpenMode.ForRead);

						// The text is joined before formatting, so {0} takes the name and ID
						// argument; braces inside a description would break the format string.
						ed.WriteMessage("Description: " + pipe.Description + "  Name: {0}\n", pipe.Name + " ID=" + pipe.Id.ToString());
					}

					ed.WriteMessage("  Structures\n  =====\n");

					foreach (ObjectId id in structuresType)
					{
						PartFamily structure = (PartFamily)transaction.GetObject(id, OpenMode.ForRead);

						ed.WriteMessage("Description: " + structure.Description + "  Name: {0}\n", structure.Name + " ID=" + structure.Id.ToString());
					}

				}


			}
			else
			{
				// Reached on any non-OK status, including a cancelled prompt, not only when
				// nothing was preselected.
				ed.WriteMessage("There are no entities preselected");
			}

		}
	}
}
