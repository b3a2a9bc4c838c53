/*
 * Lists the drawing's alignments, profile styles, profile view styles, band set styles and
 * non-volume surfaces for data binding, then creates surface profiles and stacked profile views
 * for the alignments marked as selected. The constructor loads the style lists first and reads the
 * alignments; only when at least one alignment exists does it build one profile row per surface,
 * using the first name-sorted profile style. CreateSurfaceProfiles pairs each selected alignment
 * with each profile row, giving each new profile a unique name and a layer built from the Civil 3D
 * object layer settings. CreateMultipleProfileViews places one view per selected alignment,
 * starting at the picked point and placing each next view above the top of the last one created.
 * Each object is created in its own locked transaction, so a failure is written to the command
 * line and the loop goes on; the totals end up in the status message.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Autodesk.AutoCAD.Geometry;
using System.Linq;
using AcDbEntity = Autodesk.AutoCAD.DatabaseServices.Entity;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using System.Collections;
using System.Windows.Media.Media3D;
using Autodesk.Civil.Settings;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices.Styles;
using System;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Surface = Autodesk.Civil.DatabaseServices.Surface;

namespace CeeThreeDeeFree.BatchAddSurfaceProfiles
{
    public class BatchAddSurfaceProfilesViewModel : Tools
    {
        /// <summary>
        /// Filled once by GetAlignments; the IsSelected flag of each entry decides which alignments
        /// both create methods work on.
        /// </summary>
        private List<AlignmentAdd> alignmentsToAdd;
        private List<ProfileStyle> profileStyles;
        private List<ProfileViewStyle> profileViewStyles;
        /// <summary>
        /// Filled from the drawing's band set styles, but CreateMultipleProfileViews takes its band
        /// set straight from the Civil document's first entry, not from this collection.
        /// </summary>
        private ObservableCollection<ProfileViewBandSetStyle> profileViewBandSetStyles;
        /// <summary>
        /// Stays null until BuildProfileList runs, and the constructor calls that only when the
        /// drawing has alignments.
        /// </summary>
        private List<NewProfile> profilesToAdd;
        /// <summary>
        /// Defaults to the origin until GetProfilesViewInsertionPoint stores a pick.
        /// </summary>
        private Point3d profileViewInsertionPoint;
        /// <summary>
        /// Vertical gap in drawing units between stacked profile views; the constructor starts it
        /// at 300.
        /// </summary>
        private double profileViewOffset;
        private string statusMessage;

        /// <summary>
        /// The order matters: BuildProfileList reads profileStyles[0], so the profile styles must
        /// be loaded and sorted before it runs, which makes the default row style the
        /// alphabetically first one.
        /// </summary>
        public BatchAddSurfaceProfilesViewModel()
        {
            profileViewOffset = 300d;
            profileStyles = new List<ProfileStyle>();
            GetProfileStyles();
            profileStyles.Sort((x, y) => x.Name.CompareTo(y.Name));
            profileViewStyles = new List<ProfileViewStyle>();
            GetProfileViewStyles();
            profileViewStyles.Sort((x, y) => x.Name.CompareTo(y.Name));
            profileViewBandSetStyles = new ObservableCollection<ProfileViewBandSetStyle>();
            GetProfileViewBandSetStyles();
            alignmentsToAdd = new List<AlignmentAdd>();
            GetAlignments();
            if (alignmentsToAdd.Count == 0)
                statusMessage = "No Alignments Found in Drawing!";
            else
            {
                BuildProfileList();
                statusMessage = "Pick Alignments and Surface to add";
            }
        }

        public List<AlignmentAdd> AlignmentsToAdd
        {
            get { return alignmentsToAdd; }
            set
            {
                alignmentsToAdd = value;
                OnPropertyChanged("AlignmentsToAdd");
            }
        }

        public List<ProfileStyle> ProfileStyles
        {
            get { return profileStyles; }
            set
            {
                profileStyles = value;
                OnPropertyChanged("ProfileStyles");
            }
        }

        public List<ProfileViewStyle> ProfileViewStyles
        {
            get { return profileViewStyles; }
            set
            {
                profileViewStyles = value;
                OnPropertyChanged("ProfileViewStyles");
            }
        }

        public ObservableCollection<ProfileViewBandSetStyle>  ProfileViewBandSetStyles
        {
            get { return profileViewBandSetStyles; }
            set
            {
                profileViewBandSetStyles = value;
                OnPropertyChanged("ProfileViewBandSetStyles");
            }
        }

        public List<NewProfile> ProfilesToAdd
        {
            get { return profilesToAdd; }
            set
            {
                profilesToAdd = value;
                OnPropertyChanged("ProfilesToAdd");
            }
        }

        public Point3d ProfileViewInsertionPoint
        {
            get { return profileViewInsertionPoint; }
            set
            {
                profileViewInsertionPoint = value;
                OnPropertyChanged("ProfileViewInsertionPoint");
            }
        }

        public double ProfileViewOffset
        {
            get { return profileViewOffset; }
            set
            {
                profileViewOffset = value;
                OnPropertyChanged("ProfileViewOffset");
            }
        }

        public string StatusMessage
        {
            get { return statusMessage; }
            set
            {
                statusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name so bound controls reread that property; the
        /// setters above call it, but methods that assign the fields directly raise nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// The index points into the name-sorted profileViewStyles list, so the list shown to the
        /// user must keep that order; an out-of-range index throws inside the try below and is
        /// reported once per alignment.
        /// </summary>
        public void CreateMultipleProfileViews(int selectedProfileViewStyleIndex)
        {

            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = CivilApplication.ActiveDocument;
            Database db = doc.Database;

            int profileViewOutput = 0;
            int alignmentCount = 0;

            // Y position for the next view; it starts at the picked point and is moved up after
            // each view that is created.
            double insertY = profileViewInsertionPoint.Y;

            // Keeps the id of the most recently created view across iterations, so the stacking
            // step can still read a view when the current alignment failed.
            ObjectId profileviewid = new ObjectId();

            if (profilesToAdd == null)
                statusMessage = "No Profiles to Add - ERROR!";

            foreach(var alignment in alignmentsToAdd)
            {
                if (alignment.IsSelected) {
                    // The name is worked out first because the layer name is built from it: each
                    // "*" in the profile view layer format is replaced by this view name.
                    var profileViewName = GetProfileViewName(alignment.AlignmentID);
                    var profileViewLayerId = CreateLayerIfNotExists(GetProfileViewLayerformat(), profileViewName);

                    //Lock Document
                    DocumentLock docLock = Application.DocumentManager.MdiActiveDocument.LockDocument();

                    //Start a Transaction
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            //Get the alignment to add a profile view to
                            Alignment alignmentToAddProfile = (Alignment)tr.GetObject(alignment.AlignmentID, OpenMode.ForRead);

                            //Retrieve the first ProfileViewBandSetStyle
                            ObjectId bandSetStyleId = civdoc.Styles.ProfileViewBandSetStyles[0];
                            // X stays at the picked X for every view and only Y moves, so the
                            // views form one vertical column.
                            Point3d pvLocation = new Point3d(profileViewInsertionPoint.X, insertY, 0);

                            //Create the profile view
                            ObjectId profileViewId = ProfileView.Create(alignment.AlignmentID, pvLocation, profileViewName, bandSetStyleId, this.profileViewStyles[selectedProfileViewStyleIndex].ObjectId);
                            // Create takes no layer, so the view is put on its layer here.
                            ((ProfileView)tr.GetObject(profileViewId, OpenMode.ForWrite)).LayerId = profileViewLayerId;

                            //Commit the transaction
                            tr.Commit();
                            // Both counters go up together, once per created view, so the message
                            // below gives the same number twice.
                            profileViewOutput++;
                            alignmentCount++;
                            profileviewid = profileViewId;
                        }
                        catch (System.Exception ex)
                        {
                            // The transaction is not committed here, so disposing it discards any
                            // partial change and the loop goes on with the next alignment.
                            ed.WriteMessage("\n Exception message :" + ex.Message);
                        }
                    }
                    //Unlock document
                    docLock.Dispose();

                    // Until a view has been created there are no extents to read.
                    if (profileviewid.IsNull) continue;

                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        ProfileView profileView = (ProfileView)tr.GetObject(profileviewid, OpenMode.ForRead);

                        GraphStyle pvsgraph = profileViewStyles[selectedProfileViewStyleIndex].GraphStyle;

                        // The next view starts the offset above the top of this one's extents:
                        // with the top at Y = 1250 and an offset of 300, the next view goes in at
                        // Y = 1550. When creation fails after an earlier success, the same earlier
                        // view is read again, so insertY does not change.
                        insertY = profileView.Bounds.Value.MaxPoint.Y + profileViewOffset;
                    }
                }
            }

            statusMessage = profileViewOutput.ToString() + " profile views created for " + alignmentCount.ToString() + " Alignments";
        }

        /// <summary>
        /// Stores the picked point, in world coordinates, with Z = 0. On cancel or a bad pick, the
        /// previous point is kept.
        /// </summary>
        public void GetProfilesViewInsertionPoint()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = CivilApplication.ActiveDocument;
            Database db = doc.Database;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            var msg = "\nSelect bottom left point to insert profile views ";
            var opts = new PromptPointOptions(msg);

            var res = ed.GetPoint(opts);

            if (res.Status == PromptStatus.OK)
            {
                // The pick comes in the current UCS, and the views are placed in world coordinates.
                Point3d picked = res.Value.TransformBy(ed.CurrentUserCoordinateSystem);
                profileViewInsertionPoint = new Point3d(picked.X, picked.Y, 0);
            }
            else
            {
                ed.WriteMessage("\nInvalid pick or cancelled");
            }
        }

        /// <summary>
        /// Appends to alignmentsToAdd without clearing it, so a second call would list every
        /// alignment twice.
        /// </summary>
        public void GetAlignments()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = CivilApplication.ActiveDocument;
            Database db = doc.Database;

            ObjectIdCollection alignmentIdCollection = civdoc.GetAlignmentIds();

            Transaction tr = db.TransactionManager.StartTransaction();

            using (tr)
            {
                foreach (ObjectId id in alignmentIdCollection)
                {
                    // The transaction is only read from and never committed; disposing it at the
                    // end of the block simply ends it.
                    using (Alignment alignment = tr.GetObject(id, OpenMode.ForRead) as Alignment)
                    {
                        alignmentsToAdd.Add(new AlignmentAdd(alignment.ObjectId, alignment.Name, false));
                    }
                }
            }
        }

        /// <summary>
        /// The local IList has the same name as the field, which is why the loop adds through
        /// this.profileStyles; the ids come from the Civil document's style collection and each is
        /// opened read-only.
        /// </summary>
        public void GetProfileStyles()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = CivilApplication.ActiveDocument;
            Database db = doc.Database;

            List<ProfileStyle> profilesStyles = new List<ProfileStyle>();
            IList profileStyles = new ArrayList();
            profileStyles = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Styles.ProfileStyles.ToList();
            Transaction tr = db.TransactionManager.StartTransaction();

            using (tr)
            {
                foreach (ObjectId stylesId in profileStyles)
                {
                    ProfileStyle profileStyle = tr.GetObject(stylesId, OpenMode.ForRead) as ProfileStyle;
                    this.profileStyles.Add(profileStyle);
                }
            }
        }

        /// <summary>
        /// Same pattern as GetProfileStyles: ids from the Civil document, each style opened
        /// read-only and added to the field, which the constructor then sorts by name.
        /// </summary>
        public void GetProfileViewStyles()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = CivilApplication.ActiveDocument;
            Database db = doc.Database;

            List<ProfileViewStyle> profileViewStyles = new List<ProfileViewStyle>();
            IList profileViewStylesIds = new ArrayList();
            profileViewStylesIds = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Styles.ProfileViewStyles.ToList();
            Transaction tr = db.TransactionManager.StartTransaction();

            using (tr)
            {
                foreach (ObjectId stylesId in profileViewStylesIds)
                {
                    ProfileViewStyle profileViewStyle = tr.GetObject(stylesId, OpenMode.ForRead) as ProfileViewStyle;
                    this.profileViewStyles.Add(profileViewStyle);
                }
            }
        }

        /// <summary>
        /// Fills the bound ObservableCollection in the drawing's own order; unlike the other two
        /// style lists, it is not sorted.
        /// </summary>
        public void GetProfileViewBandSetStyles()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = CivilApplication.ActiveDocument;
            Database db = doc.Database;

            //create list of profile view band styles
            List<ProfileViewBandSetStyle> profileViewBandSetStyles = new List<ProfileViewBandSetStyle>();
            IList profileViewStylesIds = new ArrayList();
            profileViewStylesIds = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Styles.ProfileViewBandSetStyles.ToList();
            Transaction tr = db.TransactionManager.StartTransaction();

            using (tr)
            {
                foreach (ObjectId stylesId in profileViewStylesIds)
                {
                    ProfileViewBandSetStyle profileViewBandSetStyle = tr.GetObject(stylesId, OpenMode.ForRead) as ProfileViewBandSetStyle;
                    this.profileViewBandSetStyles.Add(profileViewBandSetStyle);
                }
            }
        }
        
        /// <summary>
        /// Replaces profilesToAdd with a new list of rows, one per surface that is not a volume
        /// surface; the rows are templates, and the actual names and layers are settled per
        /// alignment at creation time.
        /// </summary>
        public void BuildProfileList()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = CivilApplication.ActiveDocument;
            ObjectIdCollection surfaceIdCollection = civdoc.GetSurfaceIds();
            Database db = doc.Database;
            profilesToAdd = new List<NewProfile>();

            Transaction tr = db.TransactionManager.StartTransaction();
            using (tr)
            {
                foreach (ObjectId id in surfaceIdCollection)
                {
                    using (Surface surface = tr.GetObject(id, OpenMode.ForRead) as Surface)
                    {
                        if (!surface.IsVolumeSurface)
                        {
                            // The "<AlignmentName>" placeholder is kept literally here and is
                            // replaced with the real alignment name in CheckProfileNameIsUnique.
                            string newProfileName = "<AlignmentName>-" + surface.Name;
                            // Example: with a profile layer format of "PRF-*" and a surface named
                            // "EG", this gives "PRF-*-EG", and CreateLayerIfNotExists later turns
                            // each "*" into the surface name, giving "PRF-EG-EG".
                            string newProfileLayer = GetProfileLayerformat() + "-" + surface.Name;
                            // Every row starts with the first profile style after sorting; this
                            // throws if the drawing has no profile styles.
                            profilesToAdd.Add(new NewProfile(surface.ObjectId,surface.Name,newProfileName,newProfileLayer,profileStyles[0],true,0.00));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the profile layer name from the drawing's object layer setting. Example: layer
        /// "PROF", modifier "Suffix", value "-*" gives "PROF-*"; "Prefix" puts the value in front;
        /// any other modifier returns the bare layer name.
        /// </summary>
        public string GetProfileLayerformat()
        {
            var civdoc = CivilApplication.ActiveDocument;
            SettingsDrawing drawingSettings = civdoc.Settings.DrawingSettings;

            var layer = drawingSettings.ObjectLayerSettings.GetObjectLayerSetting(SettingsObjectLayerType.Profile).LayerName.ToString();
            var modifier = drawingSettings.ObjectLayerSettings.GetObjectLayerSetting(SettingsObjectLayerType.Profile).Modifier.ToString();
            var modifierValue = drawingSettings.ObjectLayerSettings.GetObjectLayerSetting(SettingsObjectLayerType.Profile).ModifierValue.ToString();

            var profilelayerformat = layer;

            if (modifier.Equals("Suffix"))
            {
                profilelayerformat = (layer + modifierValue);
            }

            if (modifier.Equals("Prefix"))
            {
                profilelayerformat = (modifierValue + layer);
            }

            return profilelayerformat;
        }

        /// <summary>
        /// Same rule as GetProfileLayerformat, applied to the profile view object layer setting;
        /// callers replace any "*" in the result with the view name.
        /// </summary>
        public string GetProfileViewLayerformat()
        {
            var civdoc = CivilApplication.ActiveDocument;
            SettingsDrawing drawingSettings = civdoc.Settings.DrawingSettings;

            var layer = drawingSettings.ObjectLayerSettings.GetObjectLayerSetting(SettingsObjectLayerType.ProfileView).LayerName.ToString();
            var modifier = drawingSettings.ObjectLayerSettings.GetObjectLayerSetting(SettingsObjectLayerType.ProfileView).Modifier.ToString();
            var modifierValue = drawingSettings.ObjectLayerSettings.GetObjectLayerSetting(SettingsObjectLayerType.ProfileView).ModifierValue.ToString();

            var profileviewlayerformat = layer;

            if (modifier.Equals("Suffix"))
            {
                profileviewlayerformat = (layer + modifierValue);
            }

            if (modifier.Equals("Prefix"))
            {
                profileviewlayerformat = (modifierValue + layer);
            }

            return profileviewlayerformat;
        }

        /// <summary>
        /// Returns the drawing's default profile name format as text, unchanged.
        /// </summary>
        public string GetProfileNameFormat()
        {
            var civilsettings = CivilApplication.ActiveDocument.Settings.GetSettings<SettingsProfile>();

            return civilsettings.DefaultNameFormat.ToString();
        }

        /// <summary>
        /// Works through every pair of selected alignment and profile row, so with 2 alignments and
        /// 3 checked rows it attempts up to 6 profiles. When preventDuplicates is set, a pair is
        /// skipped if the alignment already has a surface-sampled profile from that surface.
        /// </summary>
        public void CreateSurfaceProfiles(bool preventDuplicates)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = CivilApplication.ActiveDocument;
            Database db = doc.Database;
            int profileOutput = 0;
            int alignmentCount = 0;
            string currentAlign = null;

            if (profilesToAdd == null)
                statusMessage = "No Profiles to Add - ERROR!";

            foreach (AlignmentAdd alignment in alignmentsToAdd)
            {
                if (alignment.IsSelected)
                {
                    foreach (NewProfile profile in profilesToAdd)
                    {
                        // The duplicate check runs before the CreateProfile flag is read, so it
                        // opens a transaction even for rows that will not be created.
                        if (preventDuplicates)
                        {
                            if (AlignmentProfileExists(alignment.AlignmentID, profile.SurfaceToProfileId))
                                continue;
                        }

                        if (profile.CreateProfile)
                        {
                            // The layer is made or found before the document lock below is taken;
                            // CreateLayerIfNotExists takes and releases its own lock.
                            var newlayerid = CreateLayerIfNotExists(profile.NewProfileLayer, profile.SurfaceToProfileName);
                            // The name is checked against the profiles that exist at this moment,
                            // which include the ones committed earlier in this same loop, so two
                            // rows that resolve to the same name get different suffixes.
                            var ProfileName = CheckProfileNameIsUnique(profile.NewProfileName, alignment.AlignmentName);

                            //Lock Document
                            DocumentLock docLock = Application.DocumentManager.MdiActiveDocument.LockDocument();

                            //Start a Transaction
                            using (Transaction tr = db.TransactionManager.StartTransaction())
                            {
                                // The profile comes from sampling the chosen surface along the
                                // alignment, using the row's style and offset and the drawing's
                                // first profile label set style; a failure skips only this pair.
                                try
                                {
                                    //Get the alignment to add a profile to
                                    Alignment alignmentToAddProfile = (Alignment)tr.GetObject(alignment.AlignmentID, OpenMode.ForRead);


                                    //Retrieve the first profile label set style
                                    ObjectId profileLabelSetStyle = civdoc.Styles.LabelSetStyles.ProfileLabelSetStyles[0];

                                    //Create the profile
                                    ObjectId profileId = Profile.CreateFromSurface(ProfileName, alignment.AlignmentID, profile.SurfaceToProfileId, newlayerid, profile.ProfileStyle.Id, profileLabelSetStyle, profile.ProfileOffset);

                                    tr.Commit();

                                    // alignmentCount goes up whenever the alignment name differs
                                    // from the one that received the last profile. Example:
                                    // profiles created on A, A, B give 3 profiles on 2 alignments;
                                    // an alignment that received no new profile is not counted.
                                    if (currentAlign == alignmentToAddProfile.Name)
                                    {
                                        profileOutput++;
                                    }
                                    else
                                    {
                                        currentAlign = alignmentToAddProfile.Name;
                                        profileOutput++;
                                        alignmentCount++;
                                    }

                                }
                                catch (System.Exception ex)
                                {
                                    ed.WriteMessage("\n Exception message :" + ex.Message);
                                }
                            }
                            //Unlock document
                            docLock.Dispose();
                        }
                    }
                }
            }

            statusMessage = profileOutput.ToString() + " profiles created on " + alignmentCount.ToString() + " Alignments";

        }

        /// <summary>
        /// Replaces "&lt;AlignmentName&gt;" with the alignment name, then adds "_n" until the name
        /// matches no profile on any alignment in the drawing. The comparison with == is
        /// case-sensitive.
        /// </summary>
        private string CheckProfileNameIsUnique(string ProfileName, string alignName)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = CivilApplication.ActiveDocument;
            Database db = doc.Database;
            ObjectIdCollection alignmentIdCollection = civdoc.GetAlignmentIds();

            String newProfile = ProfileName;
            String checkProfile = ProfileName;
            var profileNames = new List<string>();

            if (newProfile.Contains("<AlignmentName>"))
            {
                newProfile = ProfileName.Replace("<AlignmentName>", alignName);
                checkProfile = newProfile;
            }

                Transaction tr = db.TransactionManager.StartTransaction();
            using (tr)
            {
                // Names are collected from the profiles of every alignment, not just the target
                // one, so a suffix is added even when the clash is on another alignment.
                foreach (ObjectId id in alignmentIdCollection)
                {
                    using (Alignment alignment = tr.GetObject(id, OpenMode.ForRead) as Alignment)
                    {
                        ObjectIdCollection profileIds = alignment.GetProfileIds();
                        foreach (ObjectId profileId in profileIds)
                        {
                            using (Profile profile = tr.GetObject(profileId, OpenMode.ForRead) as Profile)
                            {
                                profileNames.Add(profile.Name);
                            }
                        }
                    }
                }
            }


            bool Unique;
            int proFix = 1;

            // Each match replaces the candidate with base + "_" + counter and moves the counter
            // on, and the pass is repeated until a full pass finds no match. Example: base "A-EG"
            // with existing "A-EG_1" then "A-EG": the first pass turns it into "A-EG_1", the
            // second into "A-EG_2", and the third pass finds no match, so "A-EG_2" is returned.
            do
            {
                Unique = true;

                foreach (var profile in profileNames)
                {
                    if (profile == newProfile)
                    {
                        Unique = false;
                        newProfile = checkProfile + "_" + proFix.ToString();
                        proFix++;
                    }
                }

            } while (!Unique);

            return newProfile;

        }

        /// <summary>
        /// Proposes alignment name + "_PV_1" and looks for a clash only among this alignment's own
        /// profile views.
        /// </summary>
        private string GetProfileViewName(ObjectId alignmentId)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = CivilApplication.ActiveDocument;
            Database db = doc.Database;

            var profileViewBaseName = "ProfileName";
            var profileViewName = "ProfileName";
            int profileFix = 1;

            Transaction tr = db.TransactionManager.StartTransaction();

            using (tr)
            {
                using (Alignment alignment = tr.GetObject(alignmentId, OpenMode.ForRead) as Alignment)
                {
                    profileViewBaseName = alignment.Name + "_PV_" + profileFix.ToString();
                    profileViewName = profileViewBaseName;

                    var profileViewIds = alignment.GetProfileViewIds();
                    // A name proposed after a clash is checked again against every view, whatever
                    // their order.
                    var profileViewNames = profileViewIds.Cast<ObjectId>().Select(id => ((ProfileView)tr.GetObject(id, OpenMode.ForRead)).Name).ToList();
                    foreach (ObjectId pvid in profileViewIds)
                    {
                        using (ProfileView profileView = tr.GetObject(pvid, OpenMode.ForRead) as ProfileView)
                        {
                            if (profileView.Name == profileViewBaseName)
                            {
                                // Runs only when some view holds exactly the "_PV_1" name. Example
                                // with views A_PV_1 and A_PV_2: the first step sets A_PV_1 again
                                // and the counter becomes 2, the next sets A_PV_2 and the counter
                                // becomes 3, the next sets A_PV_3, which is free, so A_PV_3 is
                                // returned. If only A_PV_2 exists, no view matches and A_PV_1 is
                                // returned.
                                while (profileViewNames.Contains(profileViewBaseName))
                                {
                                    profileViewBaseName = alignment.Name + "_PV_" + profileFix.ToString();
                                    profileFix++;
                                }
                            }
                        }
                    }
                }
            }
            return profileViewBaseName;
        }

        /// <summary>
        /// Returns true when the alignment has an EG or QuickProfile type profile whose data source
        /// is the given surface; profiles of other types are ignored even if they came from that
        /// surface.
        /// </summary>
        private bool AlignmentProfileExists(ObjectId alignmentId, ObjectId surfaceToProfileId)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = CivilApplication.ActiveDocument;
            Database db = doc.Database;
            bool existingProfile = false;
            Transaction tr = db.TransactionManager.StartTransaction();

            using (tr)
            {
                using (Alignment alignment = tr.GetObject(alignmentId, OpenMode.ForRead) as Alignment)
                {
                    ObjectIdCollection profileIds = alignment.GetProfileIds();
                    foreach (ObjectId profileId in profileIds)
                    {
                        using (Profile profile = tr.GetObject(profileId, OpenMode.ForRead) as Profile)
                        {
                            // The loop does not stop at the first match; the result is the same,
                            // and every profile is still opened.
                            if (profile.ProfileType == ProfileType.EG || profile.ProfileType == ProfileType.QuickProfile)
                            {
                                if (profile.DataSourceId == surfaceToProfileId)
                                    existingProfile = true;
                            }
                        }
                    }
                }
            }

            return existingProfile;
        }

        /// <summary>
        /// Returns the id of the layer named by NewLayer with each "*" replaced by ObjectName,
        /// creating that layer with default properties when the drawing does not have it yet.
        /// </summary>
        private ObjectId CreateLayerIfNotExists(string NewLayer, string ObjectName)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            ObjectId layerId = new ObjectId();

            //Lock Document
            DocumentLock docLock = Application.DocumentManager.MdiActiveDocument.LockDocument();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayerTable layerTable = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                string wildcard = "*";
                // Example: "PRF-*-EG" with ObjectName "EG" gives "PRF-EG-EG". A format with no "*"
                // gives the same name for every object, so all of them share one layer.
                string newSurfaceLayer = NewLayer.Replace(wildcard, ObjectName);
                if (!layerTable.Has(newSurfaceLayer))
                {
                    LayerTableRecord layer = new LayerTableRecord() { Name = newSurfaceLayer };
                    // The table is opened for read first and raised to write only when a record
                    // has to be added, so finding an existing layer needs no write access.
                    layerTable.UpgradeOpen();
                    layerId = layerTable.Add(layer);
                    tr.AddNewlyCreatedDBObject(layer, true);
                }
                else
                {
                    // An existing layer is reused as it is; its properties are not changed.
                    layerId = layerTable[newSurfaceLayer];
                }
                tr.Commit();
            }

            //Unlock Document
            docLock.Dispose();

            return layerId;
        }
    }
}
