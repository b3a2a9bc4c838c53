/*
 * Carries one surface's id, name, type and optional Civil 3D property objects for display. Only
 * SurfaceName can change after construction, and it alone raises PropertyChanged. Which property
 * objects are filled depends on the constructor used.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using System;
using System.ComponentModel;

namespace CeeThreeDeeFree.Model
{
    public class SurfaceResult : INotifyPropertyChanged
    {
        private ObjectId surfaceId;
        private string surfaceName;
        private Type surfaceType;
        private GeneralSurfaceProperties generalSurfaceProperties;
        private TinSurfaceProperties tinSurfaceProperties;
        /// <summary>
        /// No constructor fills both volumeSurfaceProperties and terrainSurfaceProperties; the one
        /// not passed stays null.
        /// </summary>
        private VolumeSurfaceProperties volumeSurfaceProperties;
        private TerrainSurfaceProperties terrainSurfaceProperties;

        public ObjectId SurfaceId
        {
            get { return surfaceId; }
        }

        public string SurfaceName
        {
            get { return surfaceName; }
            // A bound view sees renames through this event; the other properties are fixed by the
            // constructor and never announced.
            set { surfaceName = value; OnPropertyChanged(nameof(SurfaceName)); }
        }

        public Type SurfaceType
        {
            get { return surfaceType; }
        }

        public GeneralSurfaceProperties GeneralSurfaceProperties
        {
            get { return generalSurfaceProperties; }
        }

        public TinSurfaceProperties TinSurfaceProperties
        {
            get { return tinSurfaceProperties; }
        }

        public TerrainSurfaceProperties TerrainSurfaceProperties
        {
            get { return terrainSurfaceProperties; }
        }

        public VolumeSurfaceProperties VolumeSurfaceProperties
        {
            get { return volumeSurfaceProperties; }
        }

        /// <summary>
        /// Terrain form: general, TIN and terrain properties are kept and volumeSurfaceProperties
        /// stays null.
        /// </summary>
        public SurfaceResult(ObjectId surfaceId_, string surfaceName_, Type surfaceType_, GeneralSurfaceProperties generalSurfaceProperties_,
            TinSurfaceProperties tinSurfaceProperties_, TerrainSurfaceProperties terrainSurfaceProperties_)
        {
            surfaceId = surfaceId_;
            surfaceName = surfaceName_;
            surfaceType = surfaceType_;
            generalSurfaceProperties = generalSurfaceProperties_;
            tinSurfaceProperties = tinSurfaceProperties_;
            terrainSurfaceProperties = terrainSurfaceProperties_;
        }

        /// <summary>
        /// Leaves all four property objects null, so readers must check them before use.
        /// </summary>
        public SurfaceResult(ObjectId surfaceId_, string surfaceName_, Type surfaceType_)
        {
            surfaceId = surfaceId_; surfaceName = surfaceName_; surfaceType = surfaceType_;
        }

        /// <summary>
        /// Volume form: it differs from the terrain form only in its last parameter's type, so
        /// passing a bare null there is an ambiguous call in C# and needs a cast.
        /// </summary>
        public SurfaceResult(ObjectId surfaceId_, string surfaceName_, Type surfaceType_, GeneralSurfaceProperties generalSurfaceProperties_,
            TinSurfaceProperties tinSurfaceProperties_, VolumeSurfaceProperties volumeSurfaceProperties_)
        {
            surfaceId = surfaceId_;
            surfaceName = surfaceName_;
            surfaceType = surfaceType_;
            generalSurfaceProperties = generalSurfaceProperties_;
            tinSurfaceProperties = tinSurfaceProperties_;
            volumeSurfaceProperties = volumeSurfaceProperties_;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising the event when nothing is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
