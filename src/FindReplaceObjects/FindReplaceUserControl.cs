/*
 * Collects find/replace settings from a dialog and hands them to a FindReplaceViewModel, which
 * does the renaming. Load creates the view model and collapses the dialog. Pick Objects stores a
 * user selection on the view model. Replace All copies every option into the view model, checks
 * the point numbering fields, calls RunFindReplace with this dialog, and then reports
 * count_success through ChangeStatus. The form is 193 pixels high when collapsed and 383 when
 * expanded, and visibility of the option group boxes records which state it is in.
 */
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;

namespace CeeThreeDeeFree.FindReplaceObjects
{
    public partial class FindReplaceUserControl : Form
    {
        public enum Status { DONE, REPLACE, REPLACEALL, CANCEL };

        /// <summary>
        /// Created only in FindReplaceDialog_Load, so it is null until Load runs; the click and
        /// combo handlers dereference it without a check.
        /// </summary>
        public FindReplaceViewModel findReplace;

        /// <summary>
        /// Starts as CANCEL and changes only to REPLACEALL, just before RunFindReplace is called.
        /// </summary>
        public Status statuslive = Status.CANCEL;

        public FindReplaceUserControl()
        {
            InitializeComponent();
        }

        private void FindReplaceDialog_Load(object sender, System.EventArgs e)
        {
            findReplace = new FindReplaceViewModel();

            this.AutoSize = true;
            // 193 matches the height in the designer's MinimumSize, so the collapsed form shows
            // only the find/replace rows and the buttons.
            this.OnResize(e);

            this.Size = new System.Drawing.Size(this.Width, 193);

            button_expandOptions.Image = Properties.Resources.CTD_expandboxbutton;
            groupBox_objectTypes.Visible = false;
            groupBox_otheroptions.Visible = false;
            groupBox_pointOptions.Visible = false;

            // The box starts unchecked, so setting it to true raises CheckedChanged, which ticks
            // every object type; by default all twelve types are selected.
            checkBox_selectDeselect.Checked = true;
            checkBox_changeDescriptions.Checked = false;

            checkBox_addPrefix.Checked = false;
            textBox_addPrefix.Enabled = false;

            checkBox_addSuffix.Checked = false;
            textBox_addSuffix.Enabled = false;

            checkBox_pointRenumbering.Checked = false;
            textBox_newPointPrefix.Enabled = false;
            textBox_startNumber.Enabled = false;
            textBox_increment.Enabled = false;
            textBox_newPointSuffix.Enabled = false;

            // Index 0 is "Entire Drawing"; index 1 is "Selected".
            comboBox_selectionMode.SelectedIndex = 0;
        }

        private void button_done_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void button_replaceAll_Click(object sender, System.EventArgs e)
        {
            //replace all dialog box options

            ChangeStatus("Renaming Objects...", 1);

            // The status is set to blue before any check, so a validation failure below replaces
            // it with a red message.
            findReplace.str_find = textBox_find.Text;
            findReplace.str_replace = textBox_replace.Text;
            findReplace.changeDescriptions = checkBox_changeDescriptions.Checked;

            //Entire/Selected Objects
            if (comboBox_selectionMode.SelectedIndex == 0)
            {
                // Any index other than 0, which in practice is "Selected", makes
                // changeEntireDrawing false.
                findReplace.changeEntireDrawing = true;
            }
            else
            {
                findReplace.changeEntireDrawing = false;
            }

            //Additional Pre/Suffix Replacements
            findReplace.addprefix = checkBox_addPrefix.Checked;
            findReplace.addprefix_text = textBox_addPrefix.Text;
            findReplace.addsuffix = checkBox_addSuffix.Checked;
            findReplace.addsuffix_text = textBox_addSuffix.Text;

            //Get Objects to change
            findReplace.objectsToRename.Clear();
            // objectsToRename was just cleared, so it holds only the types checked on this click.
            // For example, ticking Points and Surfaces gives exactly ["Points", "Surfaces"], using
            // the item text as it is shown in the list.
            for (int i = 0; i < checkedListBox_objectTypes.Items.Count; i++)
            {
                if (checkedListBox_objectTypes.GetItemChecked(i))
                {
                    string objectType = checkedListBox_objectTypes.Items[i].ToString();
                    findReplace.objectsToRename.Add(objectType);
                }

            }

            //Check Point renaming options
            if (checkBox_pointRenumbering.Checked)
            {
                // The -999 initial values are overwritten by TryParse in every path that continues
                // past the checks.
                double val_startNumber = -999;
                double val_increment = -999;

                //start number validate
                if (!double.TryParse(textBox_startNumber.Text, out val_startNumber))
                {
                    ChangeStatus("Start Number must be a number", 3);
                    // Returning here leaves statuslive unchanged and skips RunFindReplace, but the
                    // text and type options assigned above are already stored on the view model.
                    return;
                }

                //Increment validate
                if (!double.TryParse(textBox_increment.Text, out val_increment))
                {
                    ChangeStatus("Increment must be a number", 3);
                    return;
                }

                // This runs only after both TryParse checks have passed, so the strings parse to
                // the same values the checks accepted.
                findReplace.renumberStart = double.Parse(this.textBox_startNumber.Text);
                findReplace.renumberIncrement = double.Parse(this.textBox_increment.Text);
                findReplace.renumberPrefix = this.textBox_newPointPrefix.Text;
                findReplace.renumberSuffix = this.textBox_newPointSuffix.Text;
                findReplace.renumberPoints = true;
            }
            else
            {
                // When renumbering is off, renumberStart, renumberIncrement, renumberPrefix and
                // renumberSuffix keep their previous values; only this flag changes.
                findReplace.renumberPoints = false;
            }


            //Pass to viewModel
            statuslive = Status.REPLACEALL;
            // The dialog itself is passed in, so the view model can reach public members such as
            // ChangeStatus and statuslive.
            findReplace.RunFindReplace(this);

            // Shown in green (code 2), followed by the success count the view model recorded
            // during this run.
            ChangeStatus("Find Replace Complete..." + findReplace.count_success.ToString() + " Objects Renamed", 2);
        }

        /// <summary>
        /// Toggles between collapsed (193) and expanded (383) heights and swaps the arrow image to
        /// match.
        /// </summary>
        private void button_expandOptions_Click(object sender, System.EventArgs e)
        {
            // Handle expand arrow icon, then expand dialog box

            if (!checkedListBox_objectTypes.Visible)
            {
                this.AutoSize = true;
                this.OnResize(e);
                this.Size = new System.Drawing.Size(this.Width, 383);

                ChangeStatus("Select Additional Options", 0);
                button_expandOptions.Image = Properties.Resources.CTD_expandboxbutton_reverse;

                groupBox_objectTypes.Visible = true;
                groupBox_otheroptions.Visible = true;
                groupBox_pointOptions.Visible = true;

            }
            else
            {
                //Make it small again

                this.AutoSize = true;
                this.OnResize(e);
                this.Size = new System.Drawing.Size(this.Width, 193);

                ChangeStatus("Expand for more options...", 0);
                button_expandOptions.Image = Properties.Resources.CTD_expandboxbutton;

                groupBox_objectTypes.Visible = false;
                groupBox_otheroptions.Visible = false;
                groupBox_pointOptions.Visible = false;
            }
        }

        /// <summary>
        /// Overwrites the tick on every item, so individual choices made in the list are lost
        /// whenever this box is toggled.
        /// </summary>
        private void checkBox_selectDeselect_CheckedChanged(object sender, System.EventArgs e)
        {
            //check if all is checked

            if (this.checkBox_selectDeselect.Checked)
            {
                for (int i = 0; i < this.checkedListBox_objectTypes.Items.Count; i++)
                {
                    this.checkedListBox_objectTypes.SetItemChecked(i, true);
                }
            }
            else
            {
                for (int i = 0; i < this.checkedListBox_objectTypes.Items.Count; i++)
                {
                    this.checkedListBox_objectTypes.SetItemChecked(i, false);
                }

            }
        }

        /// <summary>
        /// If the selection comes back null, the mode is reset to Entire Drawing; otherwise it
        /// switches to Selected. Setting SelectedIndex in code does not raise
        /// SelectionChangeCommitted, so the status text here is the only message shown.
        /// </summary>
        private void button_pickobjects_Click(object sender, System.EventArgs e)
        {
            //Run Selection Method
            findReplace.userSelection = findReplace.GetUserSelection("Select Objects to Find/Replace", this);

            if (this.findReplace.userSelection == null)
            {
                ChangeStatus("No Objects Selected!", 3);

                this.comboBox_selectionMode.SelectedIndex = 0;
            }
            else
            {
                ChangeStatus(this.findReplace.userSelection.Count.ToString() + " Objects Selected", 1);

                this.comboBox_selectionMode.SelectedIndex = 1;
            }
        }

        private void checkBox_addPrefix_CheckedChanged(object sender, System.EventArgs e)
        {
            if (this.checkBox_addPrefix.Checked)
            {
                textBox_addPrefix.Enabled = true;
            }
            else
            {
                textBox_addPrefix.Enabled = false;
            }
        }

        private void checkBox_addSuffix_CheckedChanged(object sender, System.EventArgs e)
        {
            if (this.checkBox_addSuffix.Checked)
            {
                textBox_addSuffix.Enabled = true;
            }
            else
            {
                textBox_addSuffix.Enabled = false;
            }
        }


        //Status label with color coding...
        public void ChangeStatus(string msg, int colour)
        {
            // Colour codes: 1 is blue (in progress or informational), 2 is green (success), 3 is
            // red (error), and any other value is dark grey.
            this.label_result.Text = msg;

            if (colour == 1)
            {
                this.label_result.ForeColor = System.Drawing.Color.FromArgb(0, 0, 255);
            }
            else if (colour == 2)
            {
                this.label_result.ForeColor = System.Drawing.Color.FromArgb(0, 155, 0);
            }
            else if (colour == 3)
            {
                this.label_result.ForeColor = System.Drawing.Color.FromArgb(255, 0, 0);
            }
            else
            {
                this.label_result.ForeColor = System.Drawing.Color.FromArgb(40, 40, 40);
            }
        }

        /// <summary>
        /// Reports the current selection only when the user picks "Selected"; it does not open a
        /// selection prompt. Choosing "Entire Drawing" leaves the status text unchanged.
        /// </summary>
        private void comboBox_selectionMode_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            //Entire/Selected
            if (this.comboBox_selectionMode.SelectedIndex == 1)
            {
                if (this.findReplace.userSelection == null)
                {
                    ChangeStatus("No Objects Selected!", 3);
                }
                else
                {
                    ChangeStatus(this.findReplace.userSelection.Count.ToString() + " Objects Selected", 1);
                }
            }
        }

        private void checkBox_pointRenumbering_CheckedChanged(object sender, System.EventArgs e)
        {
            if (this.checkBox_pointRenumbering.Checked)
            {
                textBox_newPointPrefix.Enabled = true;
                textBox_startNumber.Enabled = true;
                textBox_increment.Enabled = true;
                // Resets the increment to "1" each time renumbering is switched on, replacing any
                // value typed earlier; the other fields keep their text.
                textBox_increment.Text = "1";
                textBox_newPointSuffix.Enabled = true;
            }
            else
            {
                textBox_newPointPrefix.Enabled = false;
                textBox_startNumber.Enabled = false;
                textBox_increment.Enabled = false;
                textBox_newPointSuffix.Enabled = false;
            }
        }
    }
}
