using System.Linq;
using System.Windows.Forms;

namespace CeeThreeDeeFree.BatchCreateVolumeSurfaces
{
    public partial class BatchCreateVolumeSurfacesUserControl : Form
    {
        public enum Status { OK, CANCEL };

        private BatchCreateVolumeSurfacesViewModel viewModel;

        /// <summary>
        /// Text put before and after each new surface's name; set when OK is pressed.
        /// </summary>
        public string DGprefix = "";
        public string DGsuffix = "";

        public BatchCreateVolumeSurfacesUserControl(BatchCreateVolumeSurfacesViewModel viewModel_)
        {
            viewModel = viewModel_;
            InitializeComponent();

            // The surfaces and styles can only be chosen from the drawing's own.
            column_baseSurface.Items.AddRange(viewModel.TinSurfaceNames.ToArray());
            column_comparisonSurface.Items.AddRange(viewModel.TinSurfaceNames.ToArray());
            column_style.Items.AddRange(viewModel.SurfaceStyleNames.ToArray());
        }

        /// <summary>
        /// Shows the dialog modally. OK comes back only when the OK button closed it, after the
        /// rows have been written to the view model.
        /// </summary>
        public Status Display()
        {
            if (ShowDialog() == DialogResult.OK)
            {
                return Status.OK;
            }
            return Status.CANCEL;
        }

        private void button_ok_Click(object sender, System.EventArgs e)
        {
            DGprefix = textBox_prefix.Text;
            DGsuffix = textBox_suffix.Text;

            viewModel.DgnewVSlist.Clear();
            foreach (DataGridViewRow row in dataGridView_volumeSurfaces.Rows)
            {
                // A row is only handed on once its name, surfaces, style and layer are all given,
                // in the order that BatchCreateVolumeSurfaces splits them.
                string[] cells = row.Cells.Cast<DataGridViewCell>().Select(c => c.Value as string).ToArray();
                if (!row.IsNewRow && cells.All(c => !string.IsNullOrEmpty(c)))
                {
                    viewModel.DgnewVSlist.Add(string.Join(",", cells));
                }
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        private void button_cancel_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
