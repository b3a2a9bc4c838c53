/*
 * Pairs a Line with a midpoint and a replaceable collection of neighbour ids, raising
 * PropertyChanged only when Neighbours is assigned.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System.ComponentModel;

namespace CeeThreeDeeFree.Model
{
    public class TriangleNet : INotifyPropertyChanged
    {
        private Line lineSegment;
        private Point3d lineMid;
        private ObjectIdCollection neighbours;
        public Line LineSegment => lineSegment;
        public Point3d LineMid => lineMid;
        public ObjectIdCollection Neighbours
        {
            get => neighbours;
            set
            {
                neighbours = value;
                // Adding ids to the existing collection raises nothing; only assigning a new
                // collection does.
                OnPropertyChanged(nameof(Neighbours));
            }
        }

        /// <summary>
        /// The midpoint is stored as given, not computed from the line, and Neighbours stays null
        /// until set.
        /// </summary>
        public TriangleNet(Line lineSegment_, Point3d lineMid_)
        {
            lineSegment = lineSegment_;
            lineMid = lineMid_;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
