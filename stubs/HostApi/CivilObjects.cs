// Stand-in for the other Civil 3D objects: alignments and profiles computed from their
// geometry, feature lines, points, sites, pipe networks, corridors, assemblies and legend tables.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Newtonsoft.Json;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace Autodesk.Civil.DatabaseServices
{
    public enum ProfileType { EG, FG, File, QuickProfile, CorridorFeature, OffsetProfile }

    public enum DomainType { Pipe, Structure }

    /// <summary>
    /// A fixed line or arc of an alignment, from its start to its end with the bulge of an arc.
    /// </summary>
    public class AlignmentEntity
    {
        [JsonProperty] public int EntityId { get; internal set; }
        [JsonProperty] public Point2d StartPoint { get; internal set; }
        [JsonProperty] public Point2d EndPoint { get; internal set; }
        [JsonProperty] public double Bulge { get; internal set; }
    }

    public class AlignmentLine : AlignmentEntity
    {
    }

    public class AlignmentEntityCollection
    {
        private readonly List<AlignmentEntity> entities;

        internal AlignmentEntityCollection(List<AlignmentEntity> entities)
        {
            this.entities = entities;
        }

        public int Count => entities.Count;

        /// <summary>
        /// The id of the entity added last.
        /// </summary>
        public int LastEntity => entities.Count == 0 ? 0 : entities.Last().EntityId;

        public AlignmentLine AddFixedLine(Point3d startPoint, Point3d endPoint)
        {
            var line = new AlignmentLine { EntityId = LastEntity + 1, StartPoint = new Point2d(startPoint.X, startPoint.Y), EndPoint = new Point2d(endPoint.X, endPoint.Y) };
            entities.Add(line);
            return line;
        }
    }

    /// <summary>
    /// An alignment's stations run along its entities from its starting station; offsets are
    /// positive to the right.
    /// </summary>
    public class Alignment : Entity
    {
        [JsonProperty("Entities")] private List<AlignmentEntity> entities = new List<AlignmentEntity>();
        [JsonProperty] public double StartingStation { get; set; }

        public AlignmentEntityCollection Entities => new AlignmentEntityCollection(entities);
        internal override List<Segment> Segments => entities.Select(e => new Segment(new Point3d(e.StartPoint.X, e.StartPoint.Y, 0), new Point3d(e.EndPoint.X, e.EndPoint.Y, 0), e.Bulge)).ToList();
        public double EndingStation => StartingStation + Length;

        /// <summary>
        /// In this stub, siteName and labelSetName are ignored. Civil 3D instead puts the alignment
        /// in the named site and gives it the named label set.
        /// </summary>
        public static ObjectId Create(CivilDocument document, string alignmentName, string siteName, string layerName, string styleName, string labelSetName)
        {
            Database database = document.Database;
            var alignment = new Alignment
            {
                Name = alignmentName,
                Layer = layerName,
                StyleId = database.Live<AlignmentStyle>().FirstOrDefault(s => s.Name == styleName)?.ObjectId ?? ObjectId.Null
            };
            return database.Add(alignment);
        }

        public void PointLocation(double station, double offset, ref double easting, ref double northing)
        {
            List<Segment> segments = Segments;
            double distance = station - StartingStation;
            Point3d on = Segment.PointAtDistance(segments, distance);
            Vector2d direction = Segment.DirectionAtDistance(segments, distance);
            easting = on.X + offset * direction.Y;
            northing = on.Y - offset * direction.X;
        }

        /// <summary>
        /// The station and offset of the point's foot on the nearest entity; a point whose foot
        /// falls before the start or past the end throws, as the host does.
        /// </summary>
        public void StationOffset(double easting, double northing, ref double station, ref double offset)
        {
            var point = new Point3d(easting, northing, 0);
            List<Segment> segments = Segments;
            double distance = Segment.DistanceAtPoint(segments, point);
            Point3d foot = Segment.PointAtDistance(segments, distance);
            Vector2d direction = Segment.DirectionAtDistance(segments, distance);
            double along = (easting - foot.X) * direction.X + (northing - foot.Y) * direction.Y;
            if ((distance <= 1e-9 && along < -1e-9) || (distance >= Length - 1e-9 && along > 1e-9)) throw new PointNotOnEntityException();
            station = StartingStation + distance;
            offset = (easting - foot.X) * direction.Y - (northing - foot.Y) * direction.X;
        }

        /// <summary>
        /// Adds to model space a polyline that follows the alignment and gives its id.
        /// </summary>
        public ObjectId GetPolyline()
        {
            var polyline = new Polyline { Layer = Layer };
            foreach (AlignmentEntity entity in entities) polyline.AddVertexAt(polyline.NumberOfVertices, entity.StartPoint, entity.Bulge, 0, 0);
            if (entities.Count > 0) polyline.AddVertexAt(polyline.NumberOfVertices, entities.Last().EndPoint, 0, 0, 0);
            return ((BlockTableRecord)Database.CurrentSpaceId.Find()).AppendEntity(polyline);
        }

        public ObjectIdCollection GetProfileIds()
        {
            return new ObjectIdCollection(Database.Live<Profile>().Where(p => p.AlignmentId == ObjectId).Select(p => p.ObjectId).ToArray());
        }

        public ObjectIdCollection GetProfileViewIds()
        {
            return new ObjectIdCollection(Database.Live<ProfileView>().Where(p => p.AlignmentId == ObjectId).Select(p => p.ObjectId).ToArray());
        }
    }

    /// <summary>
    /// A profile: elevations by station along its alignment.
    /// </summary>
    public class Profile : Entity
    {
        [JsonProperty] public ObjectId AlignmentId { get; set; }
        [JsonProperty] public ObjectId DataSourceId { get; set; }
        [JsonProperty] public ProfileType ProfileType { get; set; }
        [JsonProperty("Elevations")] internal List<Point2d> elevations = new List<Point2d>();

        /// <summary>
        /// Samples the surface at a hundred even steps along the alignment, the sample offset to
        /// its right (negative to its left), leaving out the stations where that is off the surface.
        /// </summary>
        public static ObjectId CreateFromSurface(string profileName, ObjectId alignmentId, ObjectId surfaceId, ObjectId layerId, ObjectId styleId, ObjectId labelSetId, double sampleOffset)
        {
            var alignment = (Alignment)alignmentId.Find();
            var surface = (Surface)surfaceId.Find();
            // In this stub, labelSetId is ignored. Civil 3D applies that label set to the new
            // profile.
            var profile = new Profile { Name = profileName, AlignmentId = alignmentId, DataSourceId = surfaceId, ProfileType = ProfileType.EG, StyleId = styleId, LayerId = layerId };
            // Civil 3D samples a surface profile wherever the alignment crosses an edge of the
            // surface's triangles. This stub takes only these 101 evenly spaced stations, so grade
            // breaks between them are lost.
            for (int i = 0; i <= 100; i++)
            {
                double station = alignment.StartingStation + alignment.Length * i / 100, x = 0, y = 0;
                alignment.PointLocation(station, sampleOffset, ref x, ref y);
                try
                {
                    profile.elevations.Add(new Point2d(station, surface.FindElevationAtXY(x, y)));
                }
                catch (PointNotOnEntityException)
                {
                }
            }
            return alignment.Database.Add(profile);
        }
    }

    /// <summary>
    /// A profile view spans its alignment's length, and its profiles' elevations times the
    /// style's vertical exaggeration, up from its insertion point.
    /// </summary>
    public class ProfileView : Entity
    {
        [JsonProperty] public ObjectId AlignmentId { get; set; }
        [JsonProperty] public Point3d Location { get; set; }
        [JsonProperty] public Point3d TopRight { get; set; }

        public override Extents3d? Bounds => new Extents3d(Location, TopRight);

        /// <summary>
        /// In this stub, bandSetId is ignored. Civil 3D adds that band set to the new profile view.
        /// </summary>
        public static ObjectId Create(ObjectId alignmentId, Point3d insertionPoint, string profileViewName, ObjectId bandSetId, ObjectId profileViewStyleId)
        {
            var alignment = (Alignment)alignmentId.Find();
            List<double> elevations = alignment.GetProfileIds().Cast<ObjectId>().SelectMany(id => ((Profile)id.Find()).elevations.Select(e => e.Y)).ToList();
            double height = elevations.Count == 0 ? 0 : (elevations.Max() - elevations.Min()) * ((ProfileViewStyle)profileViewStyleId.Find()).GraphStyle.VerticalExaggeration;
            var view = new ProfileView
            {
                Name = profileViewName,
                AlignmentId = alignmentId,
                StyleId = profileViewStyleId,
                Location = insertionPoint,
                TopRight = new Point3d(insertionPoint.X + alignment.Length, insertionPoint.Y + height, insertionPoint.Z)
            };
            return alignment.Database.Add(view);
        }
    }

    public class FeatureLine : Entity
    {
        [JsonProperty("Points")] private List<Point3d> points = new List<Point3d>();
        [JsonProperty("Bulges")] private List<double> bulges = new List<double>();
        [JsonProperty] public ObjectId SiteId { get; set; }
        [JsonProperty] public override bool Closed { get; set; }

        internal override List<Segment> Segments => Segment.Chain(points, bulges, Closed);
        public int PointsCount => points.Count;
        public double Length2D => Segment.PlanLengthOf(Segments);
        public double Length3D => Length;

        /// <summary>
        /// In this stub, pointType is ignored and every point is returned. Civil 3D returns only
        /// the points of the requested type, such as the PI points or the elevation points.
        /// </summary>
        public Point3dCollection GetPoints(FeatureLinePointType pointType)
        {
            return new Point3dCollection(points.ToArray());
        }

        public double GetBulge(int vertexIndex)
        {
            return vertexIndex < bulges.Count ? bulges[vertexIndex] : 0;
        }
    }

    public class Site : Entity
    {
        public ObjectIdCollection GetFeatureLineIds()
        {
            return new ObjectIdCollection(Database.Live<FeatureLine>().Where(f => f.SiteId == ObjectId).Select(f => f.ObjectId).ToArray());
        }
    }

    public class CogoPoint : Entity
    {
        [JsonProperty] public uint PointNumber { get; set; }
        [JsonProperty] public string RawDescription { get; set; } = "";
        [JsonProperty] public Point3d Location { get; set; }
    }

    public class PointGroup : Entity
    {
    }

    public class Corridor : Entity
    {
    }

    public class Assembly : Entity
    {
        [JsonProperty] public Point3d Location { get; set; }
    }

    public class PartFamily : DBObject
    {
        [JsonProperty(Order = -3)] public string Name { get; set; }
        [JsonProperty] public string Description { get; set; }
        [JsonProperty] public DomainType Domain { get; set; }
    }

    public class PartsList : DBObject
    {
        [JsonProperty(Order = -3)] public string Name { get; set; }
        [JsonProperty("PartFamilies")] private List<ObjectId> families = new List<ObjectId>();

        public ObjectIdCollection GetPartFamilyIdsByDomain(DomainType domain)
        {
            return new ObjectIdCollection(families.Where(id => ((PartFamily)id.Find()).Domain == domain).ToArray());
        }
    }

    public class Network : Entity
    {
        [JsonProperty] public ObjectId PartsListId { get; set; }

        public ObjectIdCollection GetPipeIds()
        {
            return new ObjectIdCollection(Database.Live<Pipe>().Where(p => p.NetworkId == ObjectId).Select(p => p.ObjectId).ToArray());
        }

        public ObjectIdCollection GetStructureIds()
        {
            return new ObjectIdCollection(Database.Live<Structure>().Where(p => p.NetworkId == ObjectId).Select(p => p.ObjectId).ToArray());
        }
    }

    public abstract class Part : Entity
    {
        [JsonProperty] public ObjectId NetworkId { get; set; }
        public abstract DomainType Domain { get; }
    }

    public class Pipe : Part
    {
        public override DomainType Domain => DomainType.Pipe;
    }

    public class Structure : Part
    {
        public override DomainType Domain => DomainType.Structure;
    }

    /// <summary>
    /// A legend table as the host's command made it: a caption above rows of cells, the first
    /// row the column headers. It explodes into a block reference of its texts: the caption
    /// first, then each column's cells from the top.
    /// </summary>
    public class LegendTable : Entity
    {
        [JsonProperty("Cells")] private List<List<string>> cells = new List<List<string>>();
        [JsonProperty] public Point3d Position { get; set; }
        [JsonProperty] public string Caption { get; set; } = "";
        [JsonProperty] public double RowHeight { get; set; } = 3;
        [JsonProperty] public double ColumnWidth { get; set; } = 15;

        private int Columns => cells.Count == 0 ? 0 : cells.Max(r => r.Count);
        public override Extents3d? Bounds => new Extents3d(new Point3d(Position.X, Position.Y - (cells.Count + 1) * RowHeight, 0), new Point3d(Position.X + Columns * ColumnWidth, Position.Y, 0));

        public override void Explode(DBObjectCollection entitySet)
        {
            var block = new BlockReference { Position = Position, Layer = Layer };
            block.Parts.Add(new MText { Contents = Caption, Location = new Point3d(Position.X + Columns * ColumnWidth / 2, Position.Y - RowHeight / 2, 0) });
            for (int c = 0; c < Columns; c++)
            {
                for (int r = 0; r < cells.Count; r++)
                {
                    if (c >= cells[r].Count || string.IsNullOrEmpty(cells[r][c])) continue;
                    block.Parts.Add(new MText { Contents = cells[r][c], Location = new Point3d(Position.X + (c + 0.5) * ColumnWidth, Position.Y - (r + 1.5) * RowHeight, 0) });
                }
            }
            entitySet.Add(block);
        }
    }
}
