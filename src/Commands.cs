/*
 * Registers the plugin's commands in the CTD group and maps each one to a single tool method.
 * Every command method creates a new tool object and makes one call on it, so no state passes
 * between commands or between runs of the same command. Commands flagged UsePickSet receive any
 * objects the user selected before starting them as the pickfirst set. Commands flagged Modal
 * cannot start while another command is active.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace CeeThreeDeeFree
{
    /// <summary>
    /// Has no fields, so the instance these methods run on carries nothing from one command to the
    /// next; adding a command means one more attributed method here that builds its tool and calls
    /// it.
    /// </summary>
    public class Commands
    {
        //General Tools

        [CommandMethod("CTD", "CTD_LAYSUF", CommandFlags.UsePickSet)]
        public void CTD_LAYSUF()
        {
            // doPrefix is left false, so LayerAppender asks for a suffix and builds pre + layer +
            // suf with pre kept at its initial value: an object on C-ROAD with the text -EX moves
            // to layer C-ROAD-EX.
            LayerTools lt = new LayerTools();
            lt.LayerAppender();
        }

        [CommandMethod("CTD", "CTD_LAYPRE", CommandFlags.UsePickSet)]
        public void CTD_LAYPRE()
        {
            LayerTools lt = new LayerTools();
            // Passing true makes LayerAppender ask for a prefix instead, so the same object with
            // EX- moves to EX-C-ROAD; one run applies either a prefix or a suffix, never both.
            lt.LayerAppender(true);
        }

        [CommandMethod("CTD", "CTD_SUMLENGTHS", CommandFlags.UsePickSet)]
        public void CTD_SUMLENGTHS()
        {
            // A fresh MeasureTools is made for each run; CTD_SUMAREAS below does the same, so the
            // two sums never share an instance.
            MeasureTools mt = new MeasureTools();
            mt.SumLengths();
        }

        [CommandMethod("CTD", "CTD_SUMAREAS", CommandFlags.UsePickSet)]
        public void CTD_SUMAREAS()
        {
            MeasureTools mt = new MeasureTools();
            mt.SumAreas();
        }

        //Pipe Commands

        [CommandMethod("CTD", "CTD_PIPESWAPPARTMULTIPLE", CommandFlags.UsePickSet)]
        public void CTD_PIPESWAPPARTMULTIPLE()
        {
            PipeTools pt = new PipeTools();
            pt.SwapMultiplePipeParts();
        }
        
        //Corridor Commands

        [CommandMethod("CTD", "CTD_ADDASSEMBLYTITLES", CommandFlags.UsePickSet)]
        public void CTD_ADDASSEMBLYTITLES()
        {
            CorridorTools ct = new CorridorTools();
            ct.AddAssemblyTitles();
        }

        //Alignment Commands

        [CommandMethod("CTD", "CTD_CONVERTPOLYLINETOALIGNMENT", CommandFlags.UsePickSet)]
        public void CTD_CONVERTPOLYLINETOALIGNMENT()
        {
            // CTD_CONVERTPOLYLINETOALIGNMENT runs Convert3DPolylineToAlignment on a fresh
            // AlignmentTools, as do the two alignment commands after it with their own instances.
            AlignmentTools at = new AlignmentTools();
            at.Convert3DPolylineToAlignment();
        }

        [CommandMethod("CTD", "CTD_ALIGNMENTRELATIONSHIP", CommandFlags.UsePickSet)]
        public void CTD_ALIGNMENTRELATIONSHIP()
        {
            AlignmentTools at = new AlignmentTools();
            at.AlignmentHorizontalRelationship();
        }

        [CommandMethod("CTD", "CTD_BATCHADDSURFACEPROFILES", CommandFlags.UsePickSet)]
        public void CTD_BATCHADDSURFACEPROFILES()
        {
            AlignmentTools at = new AlignmentTools();
            at.BatchAddSurfaceProfiles();
        }

        [CommandMethod("CTD", "CTD_BATCHEXPORTSURFACES", CommandFlags.UsePickSet)]
        public void CTD_BATCHEXPORTSURFACES()
        {
            SurfaceTools st = new SurfaceTools();
            st.BatchExportSurfaces();
        }

        /// <summary>
        /// Modal instead of UsePickSet: the command cannot start while another command is running
        /// and takes no pickfirst set, like CTD_BATCHCREATEVOLUMESURFACES, CTD_SURFSTATS and the
        /// first three drawing management commands.
        /// </summary>
        [CommandMethod("CTD", "CTD_CALCULATESTAGESTORAGE", CommandFlags.Modal)]
        public void CTD_CALCULATESTAGESTORAGE()
        {
            SurfaceTools st = new SurfaceTools();
            st.CalculateStageStorage();
        }

        /// <summary>
        /// Users type the registered name exactly as spelled here, CTD_SWTICHVOLUMESURFACES, and it
        /// runs SwitchVolumeSurfaces.
        /// </summary>
        [CommandMethod("CTD", "CTD_SWTICHVOLUMESURFACES",CommandFlags.UsePickSet)]
        public void CTD_SWTICHVOLUMESURFACES()
        {
            SurfaceTools st = new SurfaceTools();
            st.SwitchVolumeSurfaces();
        }

        [CommandMethod("CTD", "CTD_DETECTBASIN", CommandFlags.UsePickSet)]
        public void CTD_DETECTBASIN()
        {
            SurfaceTools st = new SurfaceTools();
            st.DetectBasin();
        }

        [CommandMethod("CTD", "CTD_SURFSHRINKFACES", CommandFlags.UsePickSet)]
        public void CTD_SURFSHRINKFACES()
        {
            SurfaceTools st = new SurfaceTools();
            st.ShrinkwrapFaces();
        }

        //Surface Commands

        [CommandMethod("CTD", "CTD_SURFTOGGLE_TRIS", CommandFlags.UsePickSet)]
        public void CTD_SURFTOGGLE_TRIS()
        {
            // The nine CTD_SURFTOGGLE commands all call SurfaceStyleToggler and differ only in the
            // SurfaceDisplayStyleType they pass, here Triangles; a new toggle needs one more
            // method of this shape with its own command name and enum value.
            SurfaceTools st = new SurfaceTools();
            st.SurfaceStyleToggler(Autodesk.Civil.DatabaseServices.Styles.SurfaceDisplayStyleType.Triangles);
        }

        [CommandMethod("CTD", "CTD_SURFTOGGLE_CONTSMAJ", CommandFlags.UsePickSet)]
        public void CTD_SURFTOGGLE_CONTSMAJ()
        {
            SurfaceTools st = new SurfaceTools();
            st.SurfaceStyleToggler(Autodesk.Civil.DatabaseServices.Styles.SurfaceDisplayStyleType.MajorContour);
        }

        [CommandMethod("CTD", "CTD_SURFTOGGLE_CONTSMIN", CommandFlags.UsePickSet)]
        public void CTD_SURFTOGGLE_CONTSMIN()
        {
            SurfaceTools st = new SurfaceTools();
            st.SurfaceStyleToggler(Autodesk.Civil.DatabaseServices.Styles.SurfaceDisplayStyleType.MinorContour);
        }

        [CommandMethod("CTD", "CTD_SURFTOGGLE_BORDER", CommandFlags.UsePickSet)]
        public void CTD_SURFTOGGLE_BORDER()
        {
            SurfaceTools st = new SurfaceTools();
            // Boundary is the enum value behind the BORDER command name.
            st.SurfaceStyleToggler(Autodesk.Civil.DatabaseServices.Styles.SurfaceDisplayStyleType.Boundary);
        }

        [CommandMethod("CTD", "CTD_SURFTOGGLE_SLOPES", CommandFlags.UsePickSet)]
        public void CTD_SURFTOGGLE_SLOPES()
        {
            SurfaceTools st = new SurfaceTools();
            st.SurfaceStyleToggler(Autodesk.Civil.DatabaseServices.Styles.SurfaceDisplayStyleType.Slopes);
        }

        [CommandMethod("CTD", "CTD_SURFTOGGLE_ELEVATIONS", CommandFlags.UsePickSet)]
        public void CTD_SURFTOGGLE_ELEVATIONS()
        {
            SurfaceTools st = new SurfaceTools();
            st.SurfaceStyleToggler(Autodesk.Civil.DatabaseServices.Styles.SurfaceDisplayStyleType.Elevations);
        }

        [CommandMethod("CTD", "CTD_SURFTOGGLE_CONTSUSER", CommandFlags.UsePickSet)]
        public void CTD_SURFTOGGLE_CONTSUSER()
        {
            SurfaceTools st = new SurfaceTools();
            st.SurfaceStyleToggler(Autodesk.Civil.DatabaseServices.Styles.SurfaceDisplayStyleType.UserContours);
        }

        [CommandMethod("CTD", "CTD_SURFTOGGLE_POINTS", CommandFlags.UsePickSet)]
        public void CTD_SURFTOGGLE_POINTS()
        {
            SurfaceTools st = new SurfaceTools();
            st.SurfaceStyleToggler(Autodesk.Civil.DatabaseServices.Styles.SurfaceDisplayStyleType.Points);
        }

        [CommandMethod("CTD", "CTD_SURFTOGGLE_SLOPEARROWS", CommandFlags.UsePickSet)]
        public void CTD_SURFTOGGLE_SLOPEARROWS()
        {
            SurfaceTools st = new SurfaceTools();
            st.SurfaceStyleToggler(Autodesk.Civil.DatabaseServices.Styles.SurfaceDisplayStyleType.SlopeArrows);
        }

        [CommandMethod("CTD", "CTD_SURFMATCHANALYSIS", CommandFlags.UsePickSet)]
        public void CTD_SURFMATCHANALYSIS()
        {
            SurfaceTools st = new SurfaceTools();
            // SurfaceAnalysisMatcher takes no argument, unlike the toggles above it.
            st.SurfaceAnalysisMatcher();
        }

        [CommandMethod("CTD", "CTD_BATCHCREATEVOLUMESURFACES", CommandFlags.Modal)]
        public void CTD_BATCHCREATEVOLUMESURFACES()
        {
            SurfaceTools st = new SurfaceTools();
            st.BatchCreateVolumeSurfaces();
        }

        [CommandMethod("CTD", "CTD_SURFSTATS", CommandFlags.Modal)]
        public void CTD_SURFSTATS()
        {
            SurfaceTools st = new SurfaceTools();
            st.SurfaceStats();
        }

        //Drawing Management Commands

        [CommandMethod("CTD", "CTD_RESETSCALES", CommandFlags.Modal)]
        public void CTD_RESETSCALES()
        {
            // In this group only CTD_CONVERTCIVILTABLE, CTD_SWAPOBJECTIDS and
            // CTD_FIXDRAWINGSETTINGS use UsePickSet; this command and the next two are Modal.
            DrawingManagementTools drt = new DrawingManagementTools();
            drt.ResetScales();
        }

        [CommandMethod("CTD", "CTD_DWGXREFREPATHER", CommandFlags.Modal)]
        public void CTD_DWGXREFREPATHER()
        {
            // The same command string is passed to the PaletteSet base constructor in
            // XrefRenamerPaletteSet, which links that palette set to this command.
            DrawingManagementTools drt = new DrawingManagementTools();
            drt.XrefRepather();
        }

        [CommandMethod("CTD", "CTD_FINDREPLACEOBJECTS", CommandFlags.Modal)]
        public void CTD_FINDREPLACEOBJECTS()
        {
            DrawingManagementTools drt = new DrawingManagementTools();
            drt.FindReplaceObjects();
        }

        [CommandMethod("CTD", "CTD_CONVERTCIVILTABLE", CommandFlags.UsePickSet)]
        public void CTD_CONVERTCIVILTABLE()
        {
            DrawingManagementTools drt = new DrawingManagementTools();
            drt.ConvertCivilTable();
        }

        [CommandMethod("CTD", "CTD_SWAPOBJECTIDS", CommandFlags.UsePickSet)]
        public void CTD_SWAPOBJECTIDS()
        {
            DrawingManagementTools drt = new DrawingManagementTools();
            drt.SwapObjectIds();
        }

        [CommandMethod("CTD", "CTD_FIXDRAWINGSETTINGS", CommandFlags.UsePickSet)]
        public void CTD_FIXDRAWINGSETTINGS()
        {
            DrawingManagementTools drt = new DrawingManagementTools();
            drt.FixDrawingSettings();
        }

        //Text Commands

        [CommandMethod("CTD", "CTD_COPYTEXTCONTENTS", CommandFlags.UsePickSet)]
        public void CTD_COPYTEXTCONTENTS()
        {
            TextTools tt = new TextTools();
            // Each text command builds its own TextTools, so CopyTextToAnotherText and
            // RemoveMTextFormatting never run on a shared instance.
            tt.CopyTextToAnotherText();
        }

        [CommandMethod("CTD", "CTD_STRIPTEXTFORMATTING", CommandFlags.UsePickSet)]
        public void CTD_STRIPTEXTFORMATTING()
        {
            TextTools tt = new TextTools();
            tt.RemoveMTextFormatting();
        }

        //Geometry Commands

        [CommandMethod("CTD", "CTD_LINECONNECTOR", CommandFlags.UsePickSet)]
        public void CTD_LINECONNECTOR()
        {
            GeometryTools gt = new GeometryTools();
            // lineConnector keeps its lower-case name on GeometryTools, while users type the
            // command name CTD_LINECONNECTOR.
            gt.lineConnector();
        }
    }
}
