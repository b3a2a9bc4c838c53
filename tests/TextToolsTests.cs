using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

namespace CeeThreeDeeFree.Tests
{
    public class TextToolsTests
    {
        /// <summary>
        /// After JSON unescaping, 21 holds {\C1;Red}\Pline: a colour group followed by a paragraph
        /// break.
        /// </summary>
        private const string Texts = @"
            {'Type': 'DBText', 'Handle': '20', 'TextString': 'PLAIN'},
            {'Type': 'MText', 'Handle': '21', 'Contents': '{\\C1;Red}\\Pline'},
            {'Type': 'MLeader', 'Handle': '22', 'MText': {'Contents': 'Leader'}},
            {'Type': 'Line', 'Handle': '23', 'StartPoint': [0, 0, 0], 'EndPoint': [1, 0, 0]}";

        private static string Contents(string handle)
        {
            DBObject obj = Stand.Get<DBObject>(handle);
            // A leader's contents live in its MText.
            if (obj is DBText) return ((DBText)obj).TextString;
            if (obj is MText) return ((MText)obj).Contents;
            return ((MLeader)obj).MText.Contents;
        }

        [Theory]
        [InlineData("20", "22", "PLAIN")]
        [InlineData("22", "21", "Leader")]
        [InlineData("21", "20", "{\\C1;Red}\\Pline")]
        public void CopyPutsTheSourceContentsInTheDestination(string source, string destination, string expected)
        {
            Stand.Open(Texts);
            string printed = Stand.Run(new Commands().CTD_COPYTEXTCONTENTS, source, destination);

            Assert.Contains("Text copied successfully.", printed);
            Assert.Equal(expected, Contents(destination));
        }

        [Fact]
        public void CopyRejectsOtherObjectsAndCancelLeavesTheDestination()
        {
            Stand.Open(Texts);
            string printed = Stand.Run(new Commands().CTD_COPYTEXTCONTENTS, "23", "20", "*Cancel*");

            // The line is rejected at the source prompt, then 20 is taken and the cancel comes at
            // the destination prompt.
            Assert.Contains("Invalid selection. Please select a Text object.", printed);
            Assert.DoesNotContain("Text copied", printed);
            Assert.Equal("Leader", Contents("22"));
        }

        [Fact]
        public void StripRemovesFormattingOfMTextAndLeadersOnly()
        {
            Stand.Open(Texts);
            // 20, 21 and 22 count as found; the line does not.
            string printed = Stand.Run(new Commands().CTD_STRIPTEXTFORMATTING, "20 21 22 23");

            Assert.Contains("3 found", printed);
            // The colour group is removed, and \P stays in the contents as a paragraph break.
            Assert.Equal("Red\\Pline", Contents("21"));
            // Text shows that break as "\r\n".
            Assert.Equal("Red\r\nline", Stand.Get<MText>("21").Text);
            Assert.Equal("PLAIN", Contents("20"));
        }

        /// <summary>
        /// Font, colour, height, width, oblique, tracking, alignment, underline, overline and
        /// stacking codes all go. Escaped backslashes and braces stay as they are.
        /// </summary>
        [Theory]
        [InlineData("{\\fArial|b1|i0;\\FTxt;A}{\\c255;\\H2.5x;\\W0.8;\\Q15;\\T1.1;\\A1;B}", "AB", "AB")]
        [InlineData("\\LUnder\\l \\OOver\\o \\S1/2;", "Under Over 1/2", "Under Over 1/2")]
        [InlineData("a\\\\Pb \\{c\\}\\Pd", "a\\\\Pb \\{c\\}\\Pd", "a\\Pb {c}\r\nd")]
        public void StripKeepsTheWordsAndParagraphs(string before, string contents, string text)
        {
            Stand.Open("{'Type': 'MLeader', 'Handle': '22', 'MText': {'Contents': ''}}");
            MLeader leader = Stand.Get<MLeader>("22");
            // The contents are set in code so they avoid the JSON quoting in Stand.Write.
            leader.MText = new MText { Contents = before };
            Stand.Run(new Commands().CTD_STRIPTEXTFORMATTING, "22");

            Assert.Equal(contents, leader.MText.Contents);
            Assert.Equal(text, leader.MText.Text);
        }

        [Fact]
        public void StripOfNothingSelectableChangesNothing()
        {
            Stand.Open(Texts);
            Assert.Contains("0 found", Stand.Run(new Commands().CTD_STRIPTEXTFORMATTING, "23"));
            // A cancelled selection must not change anything either.
            Stand.Run(new Commands().CTD_STRIPTEXTFORMATTING, "*Cancel*");

            Assert.Equal("{\\C1;Red}\\Pline", Contents("21"));
        }
    }
}
