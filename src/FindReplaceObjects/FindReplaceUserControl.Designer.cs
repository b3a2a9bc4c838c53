namespace CeeThreeDeeFree.FindReplaceObjects
{
    partial class FindReplaceUserControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.textBox_find = new System.Windows.Forms.TextBox();
            this.textBox_replace = new System.Windows.Forms.TextBox();
            this.label_find = new System.Windows.Forms.Label();
            this.label_replace = new System.Windows.Forms.Label();
            this.comboBox_selectionMode = new System.Windows.Forms.ComboBox();
            this.button_pickobjects = new System.Windows.Forms.Button();
            this.button_replaceAll = new System.Windows.Forms.Button();
            this.button_done = new System.Windows.Forms.Button();
            this.button_expandOptions = new System.Windows.Forms.Button();
            this.groupBox_objectTypes = new System.Windows.Forms.GroupBox();
            this.checkBox_selectDeselect = new System.Windows.Forms.CheckBox();
            this.checkedListBox_objectTypes = new System.Windows.Forms.CheckedListBox();
            this.groupBox_otheroptions = new System.Windows.Forms.GroupBox();
            this.textBox_addSuffix = new System.Windows.Forms.TextBox();
            this.checkBox_addSuffix = new System.Windows.Forms.CheckBox();
            this.textBox_addPrefix = new System.Windows.Forms.TextBox();
            this.checkBox_addPrefix = new System.Windows.Forms.CheckBox();
            this.checkBox_changeDescriptions = new System.Windows.Forms.CheckBox();
            this.groupBox_pointOptions = new System.Windows.Forms.GroupBox();
            this.label_result = new System.Windows.Forms.Label();
            this.checkBox_pointRenumbering = new System.Windows.Forms.CheckBox();
            this.label_startNumber = new System.Windows.Forms.Label();
            this.textBox_startNumber = new System.Windows.Forms.TextBox();
            this.textBox_increment = new System.Windows.Forms.TextBox();
            this.label_increment = new System.Windows.Forms.Label();
            this.textBox_newPointPrefix = new System.Windows.Forms.TextBox();
            this.label_newPrefix = new System.Windows.Forms.Label();
            this.textBox_newPointSuffix = new System.Windows.Forms.TextBox();
            this.label_newSuffix = new System.Windows.Forms.Label();
            this.groupBox_objectTypes.SuspendLayout();
            this.groupBox_otheroptions.SuspendLayout();
            this.groupBox_pointOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBox_find
            // 
            this.textBox_find.Location = new System.Drawing.Point(12, 29);
            this.textBox_find.Name = "textBox_find";
            this.textBox_find.Size = new System.Drawing.Size(361, 20);
            this.textBox_find.TabIndex = 0;
            // 
            // textBox_replace
            // 
            this.textBox_replace.Location = new System.Drawing.Point(12, 79);
            this.textBox_replace.Name = "textBox_replace";
            this.textBox_replace.Size = new System.Drawing.Size(361, 20);
            this.textBox_replace.TabIndex = 1;
            // 
            // label_find
            // 
            this.label_find.AutoSize = true;
            this.label_find.Location = new System.Drawing.Point(13, 13);
            this.label_find.Name = "label_find";
            this.label_find.Size = new System.Drawing.Size(56, 13);
            this.label_find.TabIndex = 2;
            this.label_find.Text = "Find what:";
            // 
            // label_replace
            // 
            this.label_replace.AutoSize = true;
            this.label_replace.Location = new System.Drawing.Point(12, 63);
            this.label_replace.Name = "label_replace";
            this.label_replace.Size = new System.Drawing.Size(72, 13);
            this.label_replace.TabIndex = 3;
            this.label_replace.Text = "Replace with:";
            // 
            // comboBox_selectionMode
            // 
            this.comboBox_selectionMode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBox_selectionMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_selectionMode.FormattingEnabled = true;
            this.comboBox_selectionMode.Items.AddRange(new object[] {
            "Entire Drawing",
            "Selected"});
            this.comboBox_selectionMode.Location = new System.Drawing.Point(407, 29);
            this.comboBox_selectionMode.Name = "comboBox_selectionMode";
            this.comboBox_selectionMode.Size = new System.Drawing.Size(121, 21);
            this.comboBox_selectionMode.TabIndex = 4;
            this.comboBox_selectionMode.SelectionChangeCommitted += new System.EventHandler(this.comboBox_selectionMode_SelectionChangeCommitted);
            // 
            // button_pickobjects
            // 
            this.button_pickobjects.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_pickobjects.Image = global::CeeThreeDeeFree.Properties.Resources.CTD_SelectObjects;
            this.button_pickobjects.Location = new System.Drawing.Point(543, 28);
            this.button_pickobjects.Name = "button_pickobjects";
            this.button_pickobjects.Size = new System.Drawing.Size(24, 24);
            this.button_pickobjects.TabIndex = 5;
            this.button_pickobjects.UseVisualStyleBackColor = true;
            this.button_pickobjects.Click += new System.EventHandler(this.button_pickobjects_Click);
            // 
            // button_replaceAll
            // 
            this.button_replaceAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_replaceAll.Location = new System.Drawing.Point(418, 119);
            this.button_replaceAll.Name = "button_replaceAll";
            this.button_replaceAll.Size = new System.Drawing.Size(77, 23);
            this.button_replaceAll.TabIndex = 7;
            this.button_replaceAll.Text = "Replace All";
            this.button_replaceAll.UseVisualStyleBackColor = true;
            this.button_replaceAll.Click += new System.EventHandler(this.button_replaceAll_Click);
            // 
            // button_done
            // 
            this.button_done.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_done.Location = new System.Drawing.Point(501, 119);
            this.button_done.Name = "button_done";
            this.button_done.Size = new System.Drawing.Size(77, 23);
            this.button_done.TabIndex = 9;
            this.button_done.Text = "Done/Exit";
            this.button_done.UseVisualStyleBackColor = true;
            this.button_done.Click += new System.EventHandler(this.button_done_Click);
            // 
            // button_expandOptions
            // 
            this.button_expandOptions.FlatAppearance.BorderSize = 0;
            this.button_expandOptions.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button_expandOptions.Image = global::CeeThreeDeeFree.Properties.Resources.CTD_expandboxbutton;
            this.button_expandOptions.Location = new System.Drawing.Point(15, 119);
            this.button_expandOptions.Margin = new System.Windows.Forms.Padding(0);
            this.button_expandOptions.Name = "button_expandOptions";
            this.button_expandOptions.Size = new System.Drawing.Size(22, 23);
            this.button_expandOptions.TabIndex = 10;
            this.button_expandOptions.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.button_expandOptions.UseMnemonic = false;
            this.button_expandOptions.UseVisualStyleBackColor = false;
            this.button_expandOptions.Click += new System.EventHandler(this.button_expandOptions_Click);
            // 
            // groupBox_objectTypes
            // 
            this.groupBox_objectTypes.Controls.Add(this.checkBox_selectDeselect);
            this.groupBox_objectTypes.Controls.Add(this.checkedListBox_objectTypes);
            this.groupBox_objectTypes.Location = new System.Drawing.Point(16, 145);
            this.groupBox_objectTypes.Name = "groupBox_objectTypes";
            this.groupBox_objectTypes.Size = new System.Drawing.Size(139, 232);
            this.groupBox_objectTypes.TabIndex = 11;
            this.groupBox_objectTypes.TabStop = false;
            this.groupBox_objectTypes.Text = "Object Types to Change";
            // 
            // checkBox_selectDeselect
            // 
            this.checkBox_selectDeselect.AutoSize = true;
            this.checkBox_selectDeselect.Location = new System.Drawing.Point(6, 20);
            this.checkBox_selectDeselect.Name = "checkBox_selectDeselect";
            this.checkBox_selectDeselect.Size = new System.Drawing.Size(117, 17);
            this.checkBox_selectDeselect.TabIndex = 1;
            this.checkBox_selectDeselect.Text = "Select/Deselect All";
            this.checkBox_selectDeselect.UseVisualStyleBackColor = true;
            this.checkBox_selectDeselect.CheckedChanged += new System.EventHandler(this.checkBox_selectDeselect_CheckedChanged);
            // 
            // checkedListBox_objectTypes
            // 
            this.checkedListBox_objectTypes.FormattingEnabled = true;
            this.checkedListBox_objectTypes.Items.AddRange(new object[] {
            "Points",
            "PointGroups",
            "Surfaces",
            "Alignments",
            "Profiles",
            "Sites",
            "FeatureLines",
            "PipeNetworks",
            "Pipes",
            "Structures",
            "Corridors",
            "Assemblies"});
            this.checkedListBox_objectTypes.Location = new System.Drawing.Point(6, 42);
            this.checkedListBox_objectTypes.Name = "checkedListBox_objectTypes";
            this.checkedListBox_objectTypes.Size = new System.Drawing.Size(117, 184);
            this.checkedListBox_objectTypes.TabIndex = 0;
            // 
            // groupBox_otheroptions
            // 
            this.groupBox_otheroptions.Controls.Add(this.textBox_addSuffix);
            this.groupBox_otheroptions.Controls.Add(this.checkBox_addSuffix);
            this.groupBox_otheroptions.Controls.Add(this.textBox_addPrefix);
            this.groupBox_otheroptions.Controls.Add(this.checkBox_addPrefix);
            this.groupBox_otheroptions.Controls.Add(this.checkBox_changeDescriptions);
            this.groupBox_otheroptions.Location = new System.Drawing.Point(154, 145);
            this.groupBox_otheroptions.Name = "groupBox_otheroptions";
            this.groupBox_otheroptions.Size = new System.Drawing.Size(424, 97);
            this.groupBox_otheroptions.TabIndex = 12;
            this.groupBox_otheroptions.TabStop = false;
            this.groupBox_otheroptions.Text = "Other Options";
            // 
            // textBox_addSuffix
            // 
            this.textBox_addSuffix.Location = new System.Drawing.Point(201, 67);
            this.textBox_addSuffix.Name = "textBox_addSuffix";
            this.textBox_addSuffix.Size = new System.Drawing.Size(188, 20);
            this.textBox_addSuffix.TabIndex = 4;
            // 
            // checkBox_addSuffix
            // 
            this.checkBox_addSuffix.AutoSize = true;
            this.checkBox_addSuffix.Location = new System.Drawing.Point(201, 44);
            this.checkBox_addSuffix.Name = "checkBox_addSuffix";
            this.checkBox_addSuffix.Size = new System.Drawing.Size(74, 17);
            this.checkBox_addSuffix.TabIndex = 3;
            this.checkBox_addSuffix.Text = "Add Suffix";
            this.checkBox_addSuffix.UseVisualStyleBackColor = true;
            this.checkBox_addSuffix.CheckedChanged += new System.EventHandler(this.checkBox_addSuffix_CheckedChanged);
            // 
            // textBox_addPrefix
            // 
            this.textBox_addPrefix.Location = new System.Drawing.Point(7, 67);
            this.textBox_addPrefix.Name = "textBox_addPrefix";
            this.textBox_addPrefix.Size = new System.Drawing.Size(188, 20);
            this.textBox_addPrefix.TabIndex = 2;
            // 
            // checkBox_addPrefix
            // 
            this.checkBox_addPrefix.AutoSize = true;
            this.checkBox_addPrefix.Location = new System.Drawing.Point(7, 44);
            this.checkBox_addPrefix.Name = "checkBox_addPrefix";
            this.checkBox_addPrefix.Size = new System.Drawing.Size(74, 17);
            this.checkBox_addPrefix.TabIndex = 1;
            this.checkBox_addPrefix.Text = "Add Prefix";
            this.checkBox_addPrefix.UseVisualStyleBackColor = true;
            this.checkBox_addPrefix.CheckedChanged += new System.EventHandler(this.checkBox_addPrefix_CheckedChanged);
            // 
            // checkBox_changeDescriptions
            // 
            this.checkBox_changeDescriptions.AutoSize = true;
            this.checkBox_changeDescriptions.Location = new System.Drawing.Point(7, 20);
            this.checkBox_changeDescriptions.Name = "checkBox_changeDescriptions";
            this.checkBox_changeDescriptions.Size = new System.Drawing.Size(155, 17);
            this.checkBox_changeDescriptions.TabIndex = 0;
            this.checkBox_changeDescriptions.Text = "Search Object Descriptions";
            this.checkBox_changeDescriptions.UseVisualStyleBackColor = true;
            // 
            // groupBox_pointOptions
            // 
            this.groupBox_pointOptions.Controls.Add(this.textBox_newPointSuffix);
            this.groupBox_pointOptions.Controls.Add(this.label_newSuffix);
            this.groupBox_pointOptions.Controls.Add(this.textBox_newPointPrefix);
            this.groupBox_pointOptions.Controls.Add(this.label_newPrefix);
            this.groupBox_pointOptions.Controls.Add(this.textBox_increment);
            this.groupBox_pointOptions.Controls.Add(this.label_increment);
            this.groupBox_pointOptions.Controls.Add(this.textBox_startNumber);
            this.groupBox_pointOptions.Controls.Add(this.label_startNumber);
            this.groupBox_pointOptions.Controls.Add(this.checkBox_pointRenumbering);
            this.groupBox_pointOptions.Location = new System.Drawing.Point(154, 249);
            this.groupBox_pointOptions.Name = "groupBox_pointOptions";
            this.groupBox_pointOptions.Size = new System.Drawing.Size(424, 128);
            this.groupBox_pointOptions.TabIndex = 13;
            this.groupBox_pointOptions.TabStop = false;
            this.groupBox_pointOptions.Text = "Point Raw Description Renaming";
            // 
            // label_result
            // 
            this.label_result.AutoSize = true;
            this.label_result.Location = new System.Drawing.Point(49, 119);
            this.label_result.Name = "label_result";
            this.label_result.Size = new System.Drawing.Size(130, 13);
            this.label_result.TabIndex = 14;
            this.label_result.Text = "Expand for more options...";
            // 
            // checkBox_pointRenumbering
            // 
            this.checkBox_pointRenumbering.AutoSize = true;
            this.checkBox_pointRenumbering.Location = new System.Drawing.Point(8, 20);
            this.checkBox_pointRenumbering.Name = "checkBox_pointRenumbering";
            this.checkBox_pointRenumbering.Size = new System.Drawing.Size(196, 17);
            this.checkBox_pointRenumbering.TabIndex = 0;
            this.checkBox_pointRenumbering.Text = "Autonumber Point Raw Descriptions";
            this.checkBox_pointRenumbering.UseVisualStyleBackColor = true;
            this.checkBox_pointRenumbering.CheckedChanged += new System.EventHandler(this.checkBox_pointRenumbering_CheckedChanged);
            // 
            // label_startNumber
            // 
            this.label_startNumber.AutoSize = true;
            this.label_startNumber.Location = new System.Drawing.Point(88, 45);
            this.label_startNumber.Name = "label_startNumber";
            this.label_startNumber.Size = new System.Drawing.Size(69, 13);
            this.label_startNumber.TabIndex = 1;
            this.label_startNumber.Text = "Start Number";
            // 
            // textBox_startNumber
            // 
            this.textBox_startNumber.Location = new System.Drawing.Point(91, 62);
            this.textBox_startNumber.Name = "textBox_startNumber";
            this.textBox_startNumber.Size = new System.Drawing.Size(100, 20);
            this.textBox_startNumber.TabIndex = 2;
            // 
            // textBox_increment
            // 
            this.textBox_increment.Location = new System.Drawing.Point(197, 62);
            this.textBox_increment.Name = "textBox_increment";
            this.textBox_increment.Size = new System.Drawing.Size(51, 20);
            this.textBox_increment.TabIndex = 4;
            // 
            // label_increment
            // 
            this.label_increment.AutoSize = true;
            this.label_increment.Location = new System.Drawing.Point(194, 45);
            this.label_increment.Name = "label_increment";
            this.label_increment.Size = new System.Drawing.Size(54, 13);
            this.label_increment.TabIndex = 3;
            this.label_increment.Text = "Increment";
            // 
            // textBox_newPointPrefix
            // 
            this.textBox_newPointPrefix.Location = new System.Drawing.Point(8, 62);
            this.textBox_newPointPrefix.Name = "textBox_newPointPrefix";
            this.textBox_newPointPrefix.Size = new System.Drawing.Size(73, 20);
            this.textBox_newPointPrefix.TabIndex = 6;
            // 
            // label_newPrefix
            // 
            this.label_newPrefix.AutoSize = true;
            this.label_newPrefix.Location = new System.Drawing.Point(5, 45);
            this.label_newPrefix.Name = "label_newPrefix";
            this.label_newPrefix.Size = new System.Drawing.Size(58, 13);
            this.label_newPrefix.TabIndex = 5;
            this.label_newPrefix.Text = "New Prefix";
            // 
            // textBox_newPointSuffix
            // 
            this.textBox_newPointSuffix.Location = new System.Drawing.Point(253, 62);
            this.textBox_newPointSuffix.Name = "textBox_newPointSuffix";
            this.textBox_newPointSuffix.Size = new System.Drawing.Size(88, 20);
            this.textBox_newPointSuffix.TabIndex = 8;
            // 
            // label_newSuffix
            // 
            this.label_newSuffix.AutoSize = true;
            this.label_newSuffix.Location = new System.Drawing.Point(250, 45);
            this.label_newSuffix.Name = "label_newSuffix";
            this.label_newSuffix.Size = new System.Drawing.Size(58, 13);
            this.label_newSuffix.TabIndex = 7;
            this.label_newSuffix.Text = "New Suffix";
            // 
            // FindReplaceUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(590, 384);
            this.Controls.Add(this.label_result);
            this.Controls.Add(this.groupBox_pointOptions);
            this.Controls.Add(this.groupBox_otheroptions);
            this.Controls.Add(this.groupBox_objectTypes);
            this.Controls.Add(this.button_expandOptions);
            this.Controls.Add(this.button_done);
            this.Controls.Add(this.button_replaceAll);
            this.Controls.Add(this.button_pickobjects);
            this.Controls.Add(this.comboBox_selectionMode);
            this.Controls.Add(this.textBox_replace);
            this.Controls.Add(this.textBox_find);
            this.Controls.Add(this.label_find);
            this.Controls.Add(this.label_replace);
            this.MinimumSize = new System.Drawing.Size(606, 193);
            this.Name = "form_FindReplaceDialog";
            this.Text = "Find Replace Civil 3D Objects";
            this.Load += new System.EventHandler(this.FindReplaceDialog_Load);
            this.groupBox_objectTypes.ResumeLayout(false);
            this.groupBox_objectTypes.PerformLayout();
            this.groupBox_otheroptions.ResumeLayout(false);
            this.groupBox_otheroptions.PerformLayout();
            this.groupBox_pointOptions.ResumeLayout(false);
            this.groupBox_pointOptions.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox textBox_find;
        private System.Windows.Forms.TextBox textBox_replace;
        private System.Windows.Forms.Label label_find;
        private System.Windows.Forms.Label label_replace;
        private System.Windows.Forms.ComboBox comboBox_selectionMode;
        private System.Windows.Forms.Button button_pickobjects;
        private System.Windows.Forms.Button button_replaceAll;
        private System.Windows.Forms.Button button_done;
        private System.Windows.Forms.Button button_expandOptions;
        private System.Windows.Forms.GroupBox groupBox_objectTypes;
        private System.Windows.Forms.CheckBox checkBox_selectDeselect;
        private System.Windows.Forms.CheckedListBox checkedListBox_objectTypes;
        private System.Windows.Forms.GroupBox groupBox_otheroptions;
        private System.Windows.Forms.CheckBox checkBox_changeDescriptions;
        private System.Windows.Forms.TextBox textBox_addPrefix;
        private System.Windows.Forms.CheckBox checkBox_addPrefix;
        private System.Windows.Forms.TextBox textBox_addSuffix;
        private System.Windows.Forms.CheckBox checkBox_addSuffix;
        private System.Windows.Forms.GroupBox groupBox_pointOptions;
        private System.Windows.Forms.Label label_result;
        private System.Windows.Forms.CheckBox checkBox_pointRenumbering;
        private System.Windows.Forms.TextBox textBox_newPointSuffix;
        private System.Windows.Forms.Label label_newSuffix;
        private System.Windows.Forms.TextBox textBox_newPointPrefix;
        private System.Windows.Forms.Label label_newPrefix;
        private System.Windows.Forms.TextBox textBox_increment;
        private System.Windows.Forms.Label label_increment;
        private System.Windows.Forms.TextBox textBox_startNumber;
        private System.Windows.Forms.Label label_startNumber;
    }
}
