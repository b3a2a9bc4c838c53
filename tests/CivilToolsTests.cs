/*
 * Runs the Civil tool commands against small JSON drawings and checks what they print and what
 * they add to the current space. Prompt answers go to Stand.Run in the order the command asks for
 * them. For the alignment relationship command that order is the first alignment, the second
 * alignment, the station interval, then the insertion point of the table. The helpers collect the
 * entities of one type from the current space and flatten a table into one pipe-joined string per
 * row, so whole tables compare as string arrays.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace CeeThreeDeeFree.Tests
{
    public class CivilToolsTests
    {
        /// <summary>
        /// Main runs east from (0, 0) to (30, 0). The trailing comma lets another object be
        /// appended after it.
        /// </summary>
        private const string Main = "{'Type': 'Alignment', 'Handle': '30', 'Name': 'Main', 'Entities': [{'StartPoint': [0, 0], 'EndPoint': [30, 0]}]},";

        private const string Pipes = @"
            {'Type': 'PartFamily', 'Handle': '40', 'Name': 'Concrete Pipe', 'Description': 'Circular concrete', 'Domain': 'Pipe'},
            {'Type': 'PartFamily', 'Handle': '41', 'Name': 'Manhole', 'Description': 'Concentric', 'Domain': 'Structure'},
            {'Type': 'PartFamily', 'Handle': '42', 'Name': 'PVC Pipe', 'Description': 'Circular PVC', 'Domain': 'Pipe'},
            {'Type': 'PartsList', 'Handle': '45', 'Name': 'Storm', 'PartFamilies': ['40', '41']},
            {'Type': 'PartsList', 'Handle': '46', 'Name': 'Sewer', 'PartFamilies': ['42']},
            {'Type': 'Network', 'Handle': '50', 'Name': 'Storm A', 'PartsListId': '45'},
            {'Type': 'Network', 'Handle': '51', 'Name': 'Storm B', 'PartsListId': '45'},
            {'Type': 'Network', 'Handle': '52', 'Name': 'Sewer', 'PartsListId': '46'},
            {'Type': 'Pipe', 'Handle': '60', 'Name': 'P1', 'NetworkId': '50'},
            {'Type': 'Structure', 'Handle': '61', 'Name': 'S1', 'NetworkId': '51'},
            {'Type': 'Pipe', 'Handle': '62', 'Name': 'P2', 'NetworkId': '52'},
            {'Type': 'Line', 'Handle': '70', 'StartPoint': [0, 0, 0], 'EndPoint': [1, 0, 0]}";

        private const string Legend = @"
            {'Type': 'TableStyle', 'Handle': '20', 'Name': 'Elevations', 'Title': 'Elevations Table', 'Columns': [{'HeaderString': 'No.'}, {'HeaderString': 'Min'}, {'HeaderString': 'Max'}]},
            {'Type': 'LegendTable', 'Handle': '30', 'StyleId': '20', 'Position': [0, 100, 0], 'Caption': '1.1000 = 1\'',
                'Cells': [['Number', 'Minimum', 'Maximum'], ['1', '10.00', '12.00'], ['2', '', '14.00']]}";

        /// <summary>
        /// Collects every entity of type T in the current space, in the order the space lists them.
        /// </summary>
        private static List<T> InModelSpace<T>() where T : Entity
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            var space = (BlockTableRecord)db.CurrentSpaceId.GetObject(OpenMode.ForRead);
            return space.Cast<ObjectId>().Select(id => id.GetObject(OpenMode.ForRead)).OfType<T>().ToList();
        }

        private static string[] Rows(Table table)
        {
            // Empty cells join as nothing, so a title in the first of three cells reads as the
            // title followed by two pipes.
            return Enumerable.Range(0, table.Rows.Count).Select(r => string.Join("|", Enumerable.Range(0, table.Columns.Count).Select(c => table.Cells[r, c].Value))).ToArray();
        }

        [Fact]
        public void AlignmentRelationshipTablesStationsAndOffsetsInModelSpace()
        {
            Stand.Open(Main + "{'Type': 'Alignment', 'Handle': '31', 'Name': 'Side', 'StartingStation': 100, 'Entities': [{'StartPoint': [0, -5], 'EndPoint': [40, -5]}]}");
            // Answers: Main, Side, an interval of 10 and the insertion point 50,60.
            Stand.Run(new Commands().CTD_ALIGNMENTRELATIONSHIP, "30", "31", "10", "50,60");

            Table table = InModelSpace<Table>().Single();
            Assert.Equal(new Point3d(50, 60, 0), table.Position);
            // Main is 30 long and is sampled at 0, 10 and 20. Side's station is its start of 100
            // plus the distance along it. The offset is -5 because Side lies 5 south of Main.
            Assert.Equal(new[] { "Alignment Relationship - Main to Side||", "Main|Side|Offset to Side", "0|100|-5", "10|110|-5", "20|120|-5" }, Rows(table));
        }

        [Fact]
        public void AlignmentRelationshipKeepsDecimalCommasWhole()
        {
            Stand.Open(Main + "{'Type': 'Alignment', 'Handle': '31', 'Name': 'Side', 'StartingStation': 100.5, 'Entities': [{'StartPoint': [0, -2.5], 'EndPoint': [40, -2.5]}]}");
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under de-DE the values are written with decimal commas, such as 100,5 and -2,5. The
            // finally block restores the culture so that other tests are not affected.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Stand.Run(new Commands().CTD_ALIGNMENTRELATIONSHIP, "30", "31", "10", "0,0");
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            // Skip(2) drops the title and header rows. Cells are joined with pipes, so the decimal
            // commas stay inside their values.
            Assert.Equal(new[] { "0|100,5|-2,5", "10|110,5|-2,5", "20|120,5|-2,5" }, Rows(InModelSpace<Table>().Single()).Skip(2));
        }

        // Main runs east along y = 0 and is sampled at 0, 10 and 20; the other alignment is an
        // arc about (10, 20), or an arc about (10, 12) that starts at (10, 2).
        [Theory]
        [InlineData("'StartPoint': [0, 10], 'EndPoint': [20, 10], 'Bulge': 0.41421356237", "0|4.55|8.219 10|11.107|5.858 20|17.664|8.219")]
        [InlineData("'StartPoint': [10, 2], 'EndPoint': [20, 12], 'Bulge': 0.41421356237", "10|0|2 20|6.947|5.62")]
        public void StationsAndOffsetsFollowArcsAndStopAtTheEnds(string entity, string rows)
        {
            // For the first arc, the radius is √200 ≈ 14.142. Station 10 is nearest the arc's
            // midpoint (10, 5.858), giving offset 5.858 and a station of 14.142·π/4 = 11.107.
            // Station 0 is nearest the point toward (0, 0), which lies 22.361 − 14.142 = 8.219
            // away.
            Stand.Open(Main + "{'Type': 'Alignment', 'Handle': '31', 'Name': 'Other', 'Entities': [{" + entity + "}]}");
            string printed = Stand.Run(new Commands().CTD_ALIGNMENTRELATIONSHIP, "30", "31", "10", "0,0");

            // On the second arc, (10, 0) is nearest the start (10, 2), giving station 0 and offset
            // 2. Main's point (0, 0) finds no point within the arc's span, so its row is dropped.
            string[] expected = rows.Split(' ');
            string[] found = Rows(InModelSpace<Table>().Single()).Skip(2)
                .Select(r => string.Join("|", r.Split('|').Select(v => Math.Round(double.Parse(v, CultureInfo.InvariantCulture), 3).ToString(CultureInfo.InvariantCulture)))).ToArray();
            Assert.Equal(expected, found);
            // Three samples are taken, so each missing row matches one printed "No Alignment to
            // Compare" message.
            Assert.Equal(3 - expected.Length, Regex.Matches(printed, "No Alignment to Compare at CH").Count);
        }

        [Theory]
        [InlineData("", "No Alignments Found in drawing")]
        [InlineData(Main, "Alignments have no relatioship")]
        public void AlignmentRelationshipWithoutRowsMakesNoTable(string drawing, string message)
        {
            // TrimEnd removes Main's trailing comma, which would otherwise follow the last object.
            Stand.Open(drawing.TrimEnd(','));
            // Both picks answer 30. The empty drawing fails at the alignment search, and Main
            // compared with itself gives the no-relationship message.
            Assert.Contains(message, Stand.Run(new Commands().CTD_ALIGNMENTRELATIONSHIP, "30", "30", "10", "0,0"));
            Assert.Empty(InModelSpace<Table>());
        }

        [Fact]
        public void PipeSwapPartMultipleListsTheSharedPartsListsFamiliesByDomain()
        {
            Stand.Open(Pipes);
            string printed = Stand.Run(new Commands().CTD_PIPESWAPPARTMULTIPLE, "60 61 70");

            // Families are grouped by domain, pipes first, each line giving description, name and
            // id. The $ anchor allows nothing after the Manhole line.
            Assert.Matches(@"Pipes\n  =====\nDescription: Circular concrete  Name: Concrete Pipe ID=\(\d+\)\n  Structures\n  =====\nDescription: Concentric  Name: Manhole ID=\(\d+\)\n$", printed);
        }

        /// <summary>
        /// P1 uses Storm and P2 uses Sewer, so they share no list. A lone line gives no pipe or
        /// structure, and a cancelled pick is reported as no preselection.
        /// </summary>
        [Theory]
        [InlineData("60 62", "You must select only pipes and structures that use the same parts list")]
        [InlineData("70", "No pipes or structures were selected")]
        [InlineData("*Cancel*", "There are no entities preselected")]
        public void PipeSwapPartMultipleListsNothingForOtherSelections(string selection, string message)
        {
            Stand.Open(Pipes);
            string printed = Stand.Run(new Commands().CTD_PIPESWAPPARTMULTIPLE, selection);

            Assert.Contains(message, printed);
            // None of these selections prints a family listing.
            Assert.DoesNotContain("=====", printed);
        }

        [Fact]
        public void AssemblyTitlesGoAboveEachAssembly()
        {
            Stand.Open("{'Type': 'Assembly', 'Handle': '30', 'Name': 'Road 7m', 'Location': [100, 50, 0]}, {'Type': 'Assembly', 'Handle': '31', 'Name': 'Kerb', 'Location': [200, 50, 5]}");
            string printed = Stand.Run(new Commands().CTD_ADDASSEMBLYTITLES);

            Assert.Contains("2 Assembly Titles Added", printed);
            // Each title takes its assembly's name and sits 2.5 above the assembly's location,
            // with x and z kept: (200, 50, 5) gives (200, 52.5, 5).
            Assert.Equal(new[] { "Road 7m (100,52.5,0)", "Kerb (200,52.5,5)" }, InModelSpace<DBText>().Select(t => t.TextString + " " + t.Position));
        }

        [Fact]
        public void AssemblyTitlesNeedAssemblies()
        {
            Stand.Open("{'Type': 'Line', 'Handle': '20', 'StartPoint': [0, 0, 0], 'EndPoint': [1, 0, 0]}");

            // A drawing with only a line prints the message and adds no text.
            Assert.Contains("No Assemblies Found in drawing", Stand.Run(new Commands().CTD_ADDASSEMBLYTITLES));
            Assert.Empty(InModelSpace<DBText>());
        }

        [Fact]
        public void CivilTableBecomesATableToTheRightAndTheClipboardsRows()
        {
            Stand.Open(Legend);
            Clipboard.Clear();
            Assert.Contains("Table Data Copied to clipboard", Stand.Run(new Commands().CTD_CONVERTCIVILTABLE, "30"));

            Table table = InModelSpace<Table>().Single();
            // The legend table sits at (0, 100), and its conversion is placed 90 to the right at
            // the same y.
            Assert.Equal(new Point3d(90, 100, 0), table.Position);
            // The title and headers come from the table style Elevations, not from the legend's
            // own header cells Number, Minimum and Maximum. The empty cell becomes a no-break
            // space.
            string[] rows = { "Elevations Table||", "No.|Min|Max", "1|10.00|12.00", "2|\u00A0|14.00" };
            Assert.Equal(rows, Rows(table));
            // The clipboard holds the rows as a List<string> stored under that type's full name.
            // There the title stands alone, without the pipes of empty cells.
            var copied = (List<string>)Clipboard.GetDataObject().GetData(typeof(List<string>).FullName);
            Assert.Equal(new[] { "Elevations Table", "No.|Min|Max", "1|10.00|12.00", "2|\u00A0|14.00" }, copied);
        }

        [Fact]
        public void CivilTableCancelledConvertsNothing()
        {
            Stand.Open(Legend);

            // Cancelling the pick prints the message and creates no table.
            Assert.Contains("Nothing Selected..", Stand.Run(new Commands().CTD_CONVERTCIVILTABLE, "*Cancel*"));
            Assert.Empty(InModelSpace<Table>());
        }
    }
}
