namespace CeeThreeDeeFree.BatchCreateVolumeSurfaces
{
    partial class BatchCreateVolumeSurfacesUserControl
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
            this.dataGridView_volumeSurfaces = new System.Windows.Forms.DataGridView();
            this.column_name = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.column_baseSurface = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.column_comparisonSurface = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.column_style = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.column_layer = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.label_prefix = new System.Windows.Forms.Label();
            this.textBox_prefix = new System.Windows.Forms.TextBox();
            this.label_suffix = new System.Windows.Forms.Label();
            this.textBox_suffix = new System.Windows.Forms.TextBox();
            this.label_layerHint = new System.Windows.Forms.Label();
            this.button_ok = new System.Windows.Forms.Button();
            this.button_cancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_volumeSurfaces)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView_volumeSurfaces
            // 
            this.dataGridView_volumeSurfaces.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView_volumeSurfaces.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.column_name,
            this.column_baseSurface,
            this.column_comparisonSurface,
            this.column_style,
            this.column_layer});
            this.dataGridView_volumeSurfaces.Location = new System.Drawing.Point(12, 12);
            this.dataGridView_volumeSurfaces.Name = "dataGridView_volumeSurfaces";
            this.dataGridView_volumeSurfaces.Size = new System.Drawing.Size(660, 220);
            this.dataGridView_volumeSurfaces.TabIndex = 0;
            // 
            // column_name
            // 
            this.column_name.HeaderText = "Volume Surface Name";
            this.column_name.Name = "column_name";
            this.column_name.Width = 140;
            // 
            // column_baseSurface
            // 
            this.column_baseSurface.HeaderText = "Base Surface";
            this.column_baseSurface.Name = "column_baseSurface";
            this.column_baseSurface.Width = 120;
            // 
            // column_comparisonSurface
            // 
            this.column_comparisonSurface.HeaderText = "Comparison Surface";
            this.column_comparisonSurface.Name = "column_comparisonSurface";
            this.column_comparisonSurface.Width = 120;
            // 
            // column_style
            // 
            this.column_style.HeaderText = "Style";
            this.column_style.Name = "column_style";
            this.column_style.Width = 120;
            // 
            // column_layer
            // 
            this.column_layer.HeaderText = "Layer";
            this.column_layer.Name = "column_layer";
            this.column_layer.Width = 110;
            // 
            // label_prefix
            // 
            this.label_prefix.AutoSize = true;
            this.label_prefix.Location = new System.Drawing.Point(12, 245);
            this.label_prefix.Name = "label_prefix";
            this.label_prefix.Size = new System.Drawing.Size(33, 13);
            this.label_prefix.TabIndex = 1;
            this.label_prefix.Text = "Prefix";
            // 
            // textBox_prefix
            // 
            this.textBox_prefix.Location = new System.Drawing.Point(55, 242);
            this.textBox_prefix.Name = "textBox_prefix";
            this.textBox_prefix.Size = new System.Drawing.Size(100, 20);
            this.textBox_prefix.TabIndex = 2;
            // 
            // label_suffix
            // 
            this.label_suffix.AutoSize = true;
            this.label_suffix.Location = new System.Drawing.Point(170, 245);
            this.label_suffix.Name = "label_suffix";
            this.label_suffix.Size = new System.Drawing.Size(33, 13);
            this.label_suffix.TabIndex = 3;
            this.label_suffix.Text = "Suffix";
            // 
            // textBox_suffix
            // 
            this.textBox_suffix.Location = new System.Drawing.Point(213, 242);
            this.textBox_suffix.Name = "textBox_suffix";
            this.textBox_suffix.Size = new System.Drawing.Size(100, 20);
            this.textBox_suffix.TabIndex = 4;
            // 
            // label_layerHint
            // 
            this.label_layerHint.AutoSize = true;
            this.label_layerHint.Location = new System.Drawing.Point(12, 275);
            this.label_layerHint.Name = "label_layerHint";
            this.label_layerHint.Size = new System.Drawing.Size(250, 13);
            this.label_layerHint.TabIndex = 5;
            this.label_layerHint.Text = "A * in the layer stands for the new surface's name";
            // 
            // button_ok
            // 
            this.button_ok.Image = global::CeeThreeDeeFree.Properties.Resources.CTD_GX_CreateVolumeSurface;
            this.button_ok.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.button_ok.Location = new System.Drawing.Point(514, 270);
            this.button_ok.Name = "button_ok";
            this.button_ok.Size = new System.Drawing.Size(77, 23);
            this.button_ok.TabIndex = 6;
            this.button_ok.Text = "OK";
            this.button_ok.UseVisualStyleBackColor = true;
            this.button_ok.Click += new System.EventHandler(this.button_ok_Click);
            // 
            // button_cancel
            // 
            this.button_cancel.Location = new System.Drawing.Point(595, 270);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(77, 23);
            this.button_cancel.TabIndex = 7;
            this.button_cancel.Text = "Cancel";
            this.button_cancel.UseVisualStyleBackColor = true;
            this.button_cancel.Click += new System.EventHandler(this.button_cancel_Click);
            // 
            // BatchCreateVolumeSurfacesUserControl
            // 
            this.AcceptButton = this.button_ok;
            this.CancelButton = this.button_cancel;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(684, 305);
            this.Controls.Add(this.button_cancel);
            this.Controls.Add(this.button_ok);
            this.Controls.Add(this.label_layerHint);
            this.Controls.Add(this.textBox_suffix);
            this.Controls.Add(this.label_suffix);
            this.Controls.Add(this.textBox_prefix);
            this.Controls.Add(this.label_prefix);
            this.Controls.Add(this.dataGridView_volumeSurfaces);
            this.Name = "form_BatchCreateVolumeSurfaces";
            this.Text = "Batch Create Volume Surfaces";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_volumeSurfaces)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.DataGridView dataGridView_volumeSurfaces;
        private System.Windows.Forms.DataGridViewTextBoxColumn column_name;
        private System.Windows.Forms.DataGridViewComboBoxColumn column_baseSurface;
        private System.Windows.Forms.DataGridViewComboBoxColumn column_comparisonSurface;
        private System.Windows.Forms.DataGridViewComboBoxColumn column_style;
        private System.Windows.Forms.DataGridViewTextBoxColumn column_layer;
        private System.Windows.Forms.Label label_prefix;
        private System.Windows.Forms.TextBox textBox_prefix;
        private System.Windows.Forms.Label label_suffix;
        private System.Windows.Forms.TextBox textBox_suffix;
        private System.Windows.Forms.Label label_layerHint;
        private System.Windows.Forms.Button button_ok;
        private System.Windows.Forms.Button button_cancel;
    }
}
