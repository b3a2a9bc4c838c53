/*
 * Row models for the xref renamer. DrawingFile describes a drawing by name and path, with
 * selection and xref flags. DrawingReference describes one reference inside a host DrawingFile,
 * with its own path, name, overlay and nesting flags and a status text. Each settable property
 * except HostDrawing raises PropertyChanged so a bound view can refresh, while the constructors
 * assign fields directly and raise nothing.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Windows;
using System.ComponentModel;

namespace CeeThreeDeeFree.XrefRenamer
{
    public class DrawingFile : INotifyPropertyChanged
    {
        private string drawingName;
        private string drawingPath;
        private bool isSelected;
        private bool isXref;

        public string DrawingName
        {
            get { return drawingName; }
            set { drawingName = value; OnPropertyChanged(nameof(DrawingName)); }
        }

        public string DrawingPath
        {
            get { return drawingPath; }
            set { drawingPath = value; OnPropertyChanged(nameof(DrawingPath)); }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }

        public bool IsXref
        {
            get { return isXref; }
            set { isXref = value; OnPropertyChanged(nameof(IsXref)); }
        }

        /// <summary>
        /// isXref defaults to false, so callers listing plain drawings can omit it.
        /// </summary>
        public DrawingFile(string drawingName_, string drawingPath_, bool isSelected_, bool isXref_ = false)
        {
            drawingName = drawingName_;
            drawingPath = drawingPath_;
            isSelected = isSelected_;
            isXref = isXref_;

        }

        /// <summary>
        /// The drawing list and the references' host column show the drawing's name.
        /// </summary>
        public override string ToString()
        {
            return drawingName;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    public class DrawingReference : INotifyPropertyChanged
    {
        /// <summary>
        /// Fixed by the constructor; this class keeps its own drawingPath, which need not match the
        /// host's DrawingPath.
        /// </summary>
        private DrawingFile hostDrawing;
        private string drawingPath;
        private string referenceName;
        private bool isOverlay;
        private bool isNested;
        private string status;

        public DrawingFile HostDrawing
        {
            get { return hostDrawing; }
            // The setter discards the value, so a binding or caller that assigns HostDrawing
            // changes nothing and raises no event.
            set { }
        }

        public string DrawingPath
        {
            get { return drawingPath; }
            set { drawingPath = value; OnPropertyChanged(nameof(DrawingPath)); }
        }

        public string ReferenceName
        {
            get { return referenceName; }
            set { referenceName = value; OnPropertyChanged(nameof(ReferenceName)); }
        }

        public bool IsOverlay
        {
            get { return isOverlay; }
            // IsOverlay and IsNested are plain flags set by whoever builds the reference; nothing
            // here derives them from the path.
            set { isOverlay = value; OnPropertyChanged(nameof(IsOverlay)); }
        }

        public bool IsNested
        {
            get { return isNested; }
            set { isNested = value; OnPropertyChanged(nameof(IsNested)); }
        }

        public string Status
        {
            get { return status; }
            // Status is free text with no fixed set of values in this class.
            set { status = value; OnPropertyChanged(nameof(Status)); }
        }

        /// <summary>
        /// Unlike DrawingFile's constructor, every argument here is required.
        /// </summary>
        public DrawingReference(DrawingFile hostDrawing_, string drawingPath_, string referenceName_, bool isOverlay_, bool isNested_, string status_)
        {
            hostDrawing = hostDrawing_;
            drawingPath = drawingPath_;
            referenceName = referenceName_;
            isOverlay = isOverlay_;
            isNested = isNested_;
            status = status_;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
