/*
 * Holds one alignment row for a bindable list. It stores the alignment's database ObjectId, its
 * name and a selection flag. Each property setter saves the new value and then raises
 * PropertyChanged with that property's name, even when the value has not changed.
 */
using System.ComponentModel;
using Autodesk.AutoCAD.DatabaseServices;

namespace CeeThreeDeeFree.BatchAddSurfaceProfiles
{
    public class AlignmentAdd : INotifyPropertyChanged
    {
        private ObjectId alignmentID;
        private string alignmentName;
        private bool isSelected;

        public AlignmentAdd(ObjectId alignmentID_, string alignmentName_, bool isSelected_)
        {
            alignmentID = alignmentID_;
            alignmentName = alignmentName_;
            isSelected = isSelected_;
        }

        public ObjectId AlignmentID { get { return alignmentID; } set { alignmentID = value; OnPropertyChanged("AlignmentID"); } }
        public string AlignmentName { get { return alignmentName; } set { alignmentName = value; OnPropertyChanged("AlignmentName"); } }
        public bool IsSelected { get { return isSelected; } set { isSelected = value; OnPropertyChanged("IsSelected"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
