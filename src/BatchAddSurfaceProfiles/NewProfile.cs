/*
 * Describes one profile to create from a surface. It holds the surface's ObjectId and name, the
 * new profile's name, layer and style, an offset and a flag saying whether to create it. Each
 * setter stores its value and then raises PropertyChanged with the property's name, so a bound
 * view can show edits.
 */
using System.ComponentModel;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

namespace CeeThreeDeeFree.BatchAddSurfaceProfiles
{
    public class NewProfile : INotifyPropertyChanged
    {
        private ObjectId surfaceToProfileId;
        private string surfaceToProfileName;
        private string newProfileName;
        private string newProfileLayer;
        /// <summary>
        /// Holds the ProfileStyle object itself rather than its ObjectId, unlike the surface, so
        /// bindings work with the style instance directly.
        /// </summary>
        private ProfileStyle profileStyle;
        private double profileOffset;
        private bool createProfile;

        /// <summary>
        /// createProfile_ defaults to true and profileOffset_ to 0, so a caller passing only the
        /// first five arguments gets an entry at offset 0 that is marked for creation.
        /// </summary>
        public NewProfile(
            ObjectId surfaceToProfileId_, 
            string surfaceToProfileName_, 
            string newProfileName_, 
            string newProfileLayer_, 
            ProfileStyle profileStyle, 
            bool createProfile_ = true, 
            double profileOffset_ = 0)
        {
            surfaceToProfileId = surfaceToProfileId_;
            surfaceToProfileName = surfaceToProfileName_;
            newProfileName = newProfileName_;
            newProfileLayer = newProfileLayer_;
            // The this. prefix is needed because this parameter, unlike the others, has no
            // trailing underscore and shadows the field.
            this.profileStyle = profileStyle;
            createProfile = createProfile_;
            profileOffset = profileOffset_;
        }

        public ObjectId SurfaceToProfileId { get { return surfaceToProfileId; } set { surfaceToProfileId = value; OnPropertyChanged("SurfaceToProfileId"); } }
        public string SurfaceToProfileName { get { return surfaceToProfileName; } set { surfaceToProfileName = value; OnPropertyChanged("SurfaceToProfileName"); } }
        public string NewProfileName { get { return newProfileName; } set { newProfileName = value; OnPropertyChanged("NewProfileName"); } }
        public string NewProfileLayer { get { return newProfileLayer; } set { newProfileLayer = value; OnPropertyChanged("NewProfileLayer"); } }
        public ProfileStyle ProfileStyle { get { return profileStyle; } set { profileStyle = value; OnPropertyChanged("ProfileStyle"); } }
        public double ProfileOffset { get { return profileOffset; } set { profileOffset = value; OnPropertyChanged("ProfileOffset"); } }
        public bool CreateProfile { get { return createProfile; } set { createProfile = value; OnPropertyChanged("CreateProfile"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the handler first keeps an unsubscribe made between the check and the call
            // from causing a null invocation.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
