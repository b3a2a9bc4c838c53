// Stand-in for the Civil 3D application services, settings and styles: a Civil document is
// a view of a drawing's database, and its collections list the objects the database holds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Settings;
using Newtonsoft.Json;

namespace Autodesk.Civil
{
    public enum FeatureLinePointType { AllPoints, PIPoints, ElevationPoints }

    public enum StyleConflictResolverType { Override, Rename, Skip }

    public enum SurfaceBoundaryType { Outer, Hide, Show, DataClip }

    /// <summary>
    /// Thrown for a point that lies off a surface or beyond an alignment's ends.
    /// </summary>
    public class PointNotOnEntityException : ArgumentException
    {
        public PointNotOnEntityException() : base("The point is not on the entity.")
        {
        }
    }
}

namespace Autodesk.Civil.ApplicationServices
{
    public static class CivilApplication
    {
        public static CivilDocument ActiveDocument => CivilDocument.GetCivilDocument(AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database);
    }

    public class CivilDocument
    {
        private CivilDocument(Database database)
        {
            Database = database;
            Styles = new StylesRoot(database);
            Settings = new SettingsRoot(database);
        }

        internal Database Database { get; }
        public StylesRoot Styles { get; }
        public SettingsRoot Settings { get; }
        public PointGroupCollection PointGroups => new PointGroupCollection(Database.LiveIds<PointGroup>());
        public AssemblyCollection AssemblyCollection => new AssemblyCollection(Database.LiveIds<Assembly>());
        public CorridorCollection CorridorCollection => new CorridorCollection(Database.LiveIds<Corridor>());

        public static CivilDocument GetCivilDocument(Database database)
        {
            return new CivilDocument(database);
        }

        public ObjectIdCollection GetSurfaceIds()
        {
            return Database.LiveIds<Surface>();
        }

        public ObjectIdCollection GetAlignmentIds()
        {
            return Database.LiveIds<Alignment>();
        }

        public ObjectIdCollection GetSiteIds()
        {
            return Database.LiveIds<Site>();
        }

        public ObjectIdCollection GetSitelessFeatureLineIds()
        {
            return new ObjectIdCollection(Database.Live<FeatureLine>().Where(f => f.SiteId.IsNull).Select(f => f.ObjectId).ToArray());
        }

        public ObjectIdCollection GetPipeNetworkIds()
        {
            return Database.LiveIds<Network>();
        }

        public ObjectIdCollection GetAllPointIds()
        {
            return Database.LiveIds<CogoPoint>();
        }

        public ObjectIdCollection GetLegendTableIds()
        {
            return Database.LiveIds<LegendTable>();
        }
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    /// <summary>
    /// A list of the ids of one kind of object.
    /// </summary>
    public abstract class IdList : IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> ids;

        internal IdList(IEnumerable<ObjectId> ids)
        {
            this.ids = ids.ToList();
        }

        public int Count => ids.Count;
        public ObjectId this[int index] => ids[index];

        public IEnumerator<ObjectId> GetEnumerator()
        {
            return ids.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PointGroupCollection : IdList
    {
        internal PointGroupCollection(IEnumerable<ObjectId> ids) : base(ids)
        {
        }
    }

    public class AssemblyCollection : IdList
    {
        internal AssemblyCollection(IEnumerable<ObjectId> ids) : base(ids)
        {
        }
    }

    public class CorridorCollection : IdList
    {
        internal CorridorCollection(IEnumerable<ObjectId> ids) : base(ids)
        {
        }
    }
}

namespace Autodesk.Civil.DatabaseServices.Styles
{
    /// <summary>
    /// The ids of the drawing's styles of one kind, in drawing order.
    /// </summary>
    public class StyleCollection<TStyle> : IdList where TStyle : StyleBase
    {
        internal StyleCollection(Database database) : base(database.LiveIds<TStyle>())
        {
        }
    }

    public class StylesRoot
    {
        private readonly Database database;

        internal StylesRoot(Database database)
        {
            this.database = database;
        }

        public StyleCollection<SurfaceStyle> SurfaceStyles => new StyleCollection<SurfaceStyle>(database);
        public StyleCollection<ProfileStyle> ProfileStyles => new StyleCollection<ProfileStyle>(database);
        public StyleCollection<ProfileViewStyle> ProfileViewStyles => new StyleCollection<ProfileViewStyle>(database);
        public StyleCollection<ProfileViewBandSetStyle> ProfileViewBandSetStyles => new StyleCollection<ProfileViewBandSetStyle>(database);
        public LabelSetStylesRoot LabelSetStyles => new LabelSetStylesRoot(database);
        public TableStylesRoot TableStyles => new TableStylesRoot(database);
    }

    public class LabelSetStylesRoot
    {
        private readonly Database database;

        internal LabelSetStylesRoot(Database database)
        {
            this.database = database;
        }

        public StyleCollection<ProfileLabelSetStyle> ProfileLabelSetStyles => new StyleCollection<ProfileLabelSetStyle>(database);
    }

    public class TableStylesRoot
    {
        private readonly Database database;

        internal TableStylesRoot(Database database)
        {
            this.database = database;
        }

        public StyleCollection<TableStyle> SurfaceElevationTableStyles => new StyleCollection<TableStyle>(database);
    }

    public abstract class StyleBase : DBObject
    {
        [JsonProperty(Order = -3)] public string Name { get; set; }

        /// <summary>
        /// Copies the styles into the other drawing. With Override a style of the same kind and
        /// name there takes the copied definition; otherwise it is kept and the copy skipped.
        /// </summary>
        public static void ExportTo(ObjectIdCollection objIds, Database destDb, StyleConflictResolverType resolverType)
        {
            foreach (StyleBase style in objIds.Cast<ObjectId>().Select(id => id.Find()).OfType<StyleBase>())
            {
                StyleBase existing = destDb.Live<StyleBase>().FirstOrDefault(s => s.GetType() == style.GetType() && s.Name == style.Name);
                StyleBase copy = Json.Copy(style, destDb);
                // Rename also ends up here and acts like Skip, leaving the drawing's style as it
                // is and adding nothing, whereas Civil 3D's Rename brings the copy in under a new
                // name.
                if (existing == null) destDb.Add(copy);
                else if (resolverType == StyleConflictResolverType.Override)
                {
                    destDb.TransactionManager.TopTransaction?.Touch(existing);
                    using (Json.Reading(destDb)) Json.Populate(existing, Json.State(copy));
                }
            }
        }
    }

    public enum SurfaceDisplayStyleType
    {
        Points, Triangles, Boundary, MajorContour, MinorContour, UserContours, Gridded, Directions, Elevations, Slopes, SlopeArrows, Watersheds
    }

    /// <summary>
    /// This stub keeps only visibility, while Civil 3D's display style also carries layer, color,
    /// linetype and lineweight.
    /// </summary>
    public class DisplayStyle
    {
        [JsonProperty] public bool Visible { get; set; }
    }

    /// <summary>
    /// A surface style holds a plan and a model display style for each component.
    /// </summary>
    public class SurfaceStyle : StyleBase
    {
        [JsonProperty("Plan")] private Dictionary<SurfaceDisplayStyleType, DisplayStyle> plan = new Dictionary<SurfaceDisplayStyleType, DisplayStyle>();
        [JsonProperty("Model")] private Dictionary<SurfaceDisplayStyleType, DisplayStyle> model = new Dictionary<SurfaceDisplayStyleType, DisplayStyle>();

        public DisplayStyle GetDisplayStylePlan(SurfaceDisplayStyleType type)
        {
            return Component(plan, type);
        }

        public DisplayStyle GetDisplayStyleModel(SurfaceDisplayStyleType type)
        {
            return Component(model, type);
        }

        private static DisplayStyle Component(Dictionary<SurfaceDisplayStyleType, DisplayStyle> styles, SurfaceDisplayStyleType type)
        {
            if (!styles.ContainsKey(type)) styles[type] = new DisplayStyle();
            return styles[type];
        }
    }

    public class ProfileStyle : StyleBase
    {
    }

    public class GraphStyle
    {
        [JsonProperty] public double VerticalExaggeration { get; set; } = 10;
    }

    public class ProfileViewStyle : StyleBase
    {
        [JsonProperty] public GraphStyle GraphStyle { get; set; } = new GraphStyle();
    }

    public class ProfileViewBandSetStyle : StyleBase
    {
    }

    public class ProfileLabelSetStyle : StyleBase
    {
    }

    public class AlignmentStyle : StyleBase
    {
    }

    public class AlignmentLabelSetStyle : StyleBase
    {
    }

    public class ColumnStyle
    {
        [JsonProperty] public string HeaderString { get; set; }
    }

    public class ColumnStyleCollection : IEnumerable<ColumnStyle>
    {
        private readonly List<ColumnStyle> columns;

        internal ColumnStyleCollection(List<ColumnStyle> columns)
        {
            this.columns = columns;
        }

        public int Count => columns.Count;

        public IEnumerator<ColumnStyle> GetEnumerator()
        {
            return columns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A legend table's style: its title and its columns' headers.
    /// </summary>
    public class TableStyle : StyleBase
    {
        [JsonProperty("Columns")] private List<ColumnStyle> columns = new List<ColumnStyle>();
        [JsonProperty] public string Title { get; set; }

        public ColumnStyleCollection ColumnStyles => new ColumnStyleCollection(columns);
    }
}

namespace Autodesk.Civil.Settings
{
    public enum DrawingUnitType { Feet, Meters }

    public enum SettingsObjectLayerType { Alignment, Profile, ProfileView, Surface, FeatureLine, Assembly, Corridor }

    public enum ObjectLayerModifierType { None, Prefix, Suffix }

    public class SettingsRoot
    {
        private readonly Database database;

        internal SettingsRoot(Database database)
        {
            this.database = database;
        }

        public SettingsDrawing DrawingSettings => GetSettings<SettingsDrawing>();

        /// <summary>
        /// The drawing's settings object of this kind, added with default values when the
        /// drawing has none.
        /// </summary>
        public T GetSettings<T>() where T : DBObject, new()
        {
            T settings = database.Live<T>().FirstOrDefault();
            if (settings == null) database.Add(settings = new T());
            return settings;
        }
    }

    public class SettingsUnitZone
    {
        [JsonProperty] public DrawingUnitType DrawingUnits { get; set; } = DrawingUnitType.Meters;
    }

    public class SettingsTransformation
    {
        [JsonProperty] public double GridScaleFactor { get; set; } = 1;
    }

    public class SettingsObjectLayer
    {
        [JsonProperty] public string LayerName { get; set; } = "0";
        [JsonProperty] public ObjectLayerModifierType Modifier { get; set; }
        [JsonProperty] public string ModifierValue { get; set; } = "";
    }

    public class SettingsObjectLayers
    {
        [JsonProperty("Layers")] private Dictionary<SettingsObjectLayerType, SettingsObjectLayer> layers = new Dictionary<SettingsObjectLayerType, SettingsObjectLayer>();

        public SettingsObjectLayer GetObjectLayerSetting(SettingsObjectLayerType settingsType)
        {
            if (!layers.ContainsKey(settingsType)) layers[settingsType] = new SettingsObjectLayer();
            return layers[settingsType];
        }
    }

    /// <summary>
    /// The drawing's settings: units, transformation and the layers new objects go on.
    /// </summary>
    public class SettingsDrawing : DBObject
    {
        [JsonProperty] public SettingsUnitZone UnitZoneSettings { get; set; } = new SettingsUnitZone();
        [JsonProperty] public SettingsTransformation TransformationSettings { get; set; } = new SettingsTransformation();
        [JsonProperty] public SettingsObjectLayers ObjectLayerSettings { get; set; } = new SettingsObjectLayers();
    }

    public class SettingsProfile : DBObject
    {
        [JsonProperty] public string DefaultNameFormat { get; set; } = "<[Profile Type]> (<[Next Counter(CP)]>)";
    }
}
