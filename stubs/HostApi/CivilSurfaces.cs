// Stand-in for Civil 3D surfaces. A TIN surface holds its points and triangles, as the
// drawing gives them or as its breaklines and boundaries build them, and computes from them.
// A volume surface's statistics come from the drawing, since only the host's analysis makes them.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate;
using Newtonsoft.Json;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;
using Segment = Autodesk.AutoCAD.DatabaseServices.Segment;

namespace Autodesk.Civil.DatabaseServices
{
    /// <summary>
    /// Base of the Civil objects in a drawing: each has a name, a description and a style.
    /// </summary>
    public abstract class Entity : Curve
    {
        [JsonProperty(Order = -3)] public string Name { get; set; } = "";
        [JsonProperty] public string Description { get; set; } = "";
        [JsonProperty] public ObjectId StyleId { get; set; }
        /// <summary>
        /// In this stub, every Civil object is a Curve, with no segments unless a subclass supplies
        /// them. In Civil 3D this base class derives from the AutoCAD Entity, not from Curve.
        /// </summary>
        internal override List<Segment> Segments => new List<Segment>();
    }

    public abstract class SurfaceAnalysisData
    {
        [JsonProperty] public Color Scheme { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
    }

    public class SurfaceAnalysisSlopeData : SurfaceAnalysisData
    {
        [JsonProperty] public double MinimumSlope { get; set; }
        [JsonProperty] public double MaximumSlope { get; set; }
    }

    public class SurfaceAnalysisSlopeArrowData : SurfaceAnalysisData
    {
        [JsonProperty] public double MinimumSlope { get; set; }
        [JsonProperty] public double MaximumSlope { get; set; }
    }

    public class SurfaceAnalysisElevationData : SurfaceAnalysisData
    {
        private SurfaceAnalysisElevationData()
        {
        }

        public SurfaceAnalysisElevationData(double minimumElevation, double maximumElevation, Color scheme)
        {
            MinimumElevation = minimumElevation;
            MaximumElevation = maximumElevation;
            Scheme = scheme;
        }

        [JsonProperty] public double MinimumElevation { get; set; }
        [JsonProperty] public double MaximumElevation { get; set; }
    }

    public class SurfaceAnalysisContourData : SurfaceAnalysisData
    {
        [JsonProperty] public double MinimumElevation { get; set; }
        [JsonProperty] public double MaximumElevation { get; set; }
    }

    public class SurfaceAnalysisDirectionData : SurfaceAnalysisData
    {
        [JsonProperty] public double MinimumDirection { get; set; }
        [JsonProperty] public double MaximumDirection { get; set; }
    }

    public class SurfaceAnalysisUserDefinedContourData : SurfaceAnalysisData
    {
        [JsonProperty] public double Elevation { get; set; }
    }

    /// <summary>
    /// The analysis ranges a surface holds, which its style shows.
    /// </summary>
    public class SurfaceAnalysis
    {
        [JsonProperty("Contour")] private SurfaceAnalysisContourData[] contour = new SurfaceAnalysisContourData[0];
        [JsonProperty("Direction")] private SurfaceAnalysisDirectionData[] direction = new SurfaceAnalysisDirectionData[0];
        [JsonProperty("Elevation")] private SurfaceAnalysisElevationData[] elevation = new SurfaceAnalysisElevationData[0];
        [JsonProperty("SlopeArrow")] private SurfaceAnalysisSlopeArrowData[] slopeArrow = new SurfaceAnalysisSlopeArrowData[0];
        [JsonProperty("Slope")] private SurfaceAnalysisSlopeData[] slope = new SurfaceAnalysisSlopeData[0];
        [JsonProperty("UserDefinedContour")] private SurfaceAnalysisUserDefinedContourData[] userDefinedContour = new SurfaceAnalysisUserDefinedContourData[0];

        public SurfaceAnalysisContourData[] GetContourData() => contour;
        public SurfaceAnalysisDirectionData[] GetDirectionData() => direction;
        public SurfaceAnalysisElevationData[] GetElevationData() => elevation;
        public SurfaceAnalysisSlopeArrowData[] GetSlopeArrowData() => slopeArrow;
        public SurfaceAnalysisSlopeData[] GetSlopeData() => slope;
        public SurfaceAnalysisUserDefinedContourData[] GetUserDefinedContourData() => userDefinedContour;
        public void SetContourData(SurfaceAnalysisContourData[] data) => contour = data;
        public void SetDirectionData(SurfaceAnalysisDirectionData[] data) => direction = data;
        public void SetElevationData(SurfaceAnalysisElevationData[] data) => elevation = data;
        public void SetSlopeArrowData(SurfaceAnalysisSlopeArrowData[] data) => slopeArrow = data;
        public void SetSlopeData(SurfaceAnalysisSlopeData[] data) => slope = data;
        public void SetUserDefinedContourData(SurfaceAnalysisUserDefinedContourData[] data) => userDefinedContour = data;
    }

    public class GeneralSurfaceProperties
    {
        public int NumberOfPoints { get; internal set; }
        public double MinimumElevation { get; internal set; }
        public double MaximumElevation { get; internal set; }
        public double MeanElevation { get; internal set; }
    }

    public class TinSurfaceProperties
    {
        public int NumberOfTriangles { get; internal set; }
    }

    public class TerrainSurfaceProperties
    {
        public double SurfaceArea2D { get; internal set; }
        public double SurfaceArea3D { get; internal set; }
    }

    public class VolumeSurfaceProperties
    {
        [JsonProperty] public ObjectId BaseSurface { get; set; }
        [JsonProperty] public ObjectId ComparisonSurface { get; set; }
        [JsonProperty] public double UnadjustedCutVolume { get; set; }
        [JsonProperty] public double UnadjustedFillVolume { get; set; }
        [JsonProperty] public double UnadjustedNetVolume { get; set; }
    }

    public class TinSurfaceVertex
    {
        internal TinSurfaceVertex(Point3d location)
        {
            Location = location;
        }

        public Point3d Location { get; }
    }

    /// <summary>
    /// The edits made to a surface, in order.
    /// </summary>
    public class SurfaceOperationCollection
    {
        internal SurfaceOperationCollection(int count)
        {
            Count = count;
        }

        public int Count { get; }
    }

    public abstract class Surface : Entity
    {
        [JsonProperty] public SurfaceAnalysis Analysis { get; set; } = new SurfaceAnalysis();
        public virtual bool IsVolumeSurface => false;

        public abstract double FindElevationAtXY(double x, double y);
        public abstract GeneralSurfaceProperties GetGeneralProperties();
        internal override string DxfName => "AECC_" + GetType().Name.ToUpperInvariant();
    }

    public class TinSurface : Surface
    {
        [JsonProperty("Points")] internal List<Point3d> points = new List<Point3d>();
        [JsonProperty("Triangles")] internal List<int[]> triangles = new List<int[]>();
        [JsonProperty("Operations")] internal List<string> operations = new List<string>();

        public SurfaceOperationCollection Operations => new SurfaceOperationCollection(operations.Count);
        public SurfaceDefinitionBreaklines BreaklinesDefinition => new SurfaceDefinitionBreaklines(this);
        public SurfaceDefinitionBoundaries BoundariesDefinition => new SurfaceDefinitionBoundaries(this);
        private IEnumerable<Point3d[]> Faces => triangles.Select(t => new[] { points[t[0]], points[t[1]], points[t[2]] });

        public static ObjectId Create(string surfaceName, ObjectId styleId)
        {
            return Add(new TinSurface { Name = surfaceName, StyleId = styleId });
        }

        internal static ObjectId Add(Surface surface)
        {
            return HostApplicationServices.WorkingDatabase.Add(surface);
        }

        /// <summary>
        /// Interpolates in the triangle under the point; off the triangles it throws, as the
        /// host does.
        /// </summary>
        public override double FindElevationAtXY(double x, double y)
        {
            foreach (Point3d[] f in Faces)
            {
                double d = (f[1].Y - f[2].Y) * (f[0].X - f[2].X) + (f[2].X - f[1].X) * (f[0].Y - f[2].Y);
                if (d == 0) continue;
                double a = ((f[1].Y - f[2].Y) * (x - f[2].X) + (f[2].X - f[1].X) * (y - f[2].Y)) / d;
                double b = ((f[2].Y - f[0].Y) * (x - f[2].X) + (f[0].X - f[2].X) * (y - f[2].Y)) / d;
                if (a >= -1e-9 && b >= -1e-9 && a + b <= 1 + 1e-9) return a * f[0].Z + b * f[1].Z + (1 - a - b) * f[2].Z;
            }
            throw new PointNotOnEntityException();
        }

        public TinSurfaceVertex[] GetVerticesInsidePolylines(ObjectIdCollection polylineIds)
        {
            List<Polygon> outlines = polylineIds.Cast<ObjectId>().Select(id => Outline((Curve)id.Find())).ToList();
            return points.Where(p => outlines.Any(o => o.Covers(new Point(p.X, p.Y)))).Select(p => new TinSurfaceVertex(p)).ToArray();
        }

        private static Polygon Outline(Curve curve)
        {
            List<Segment> segments = curve.Segments;
            List<Coordinate> ring = segments.Select(s => new Coordinate(s.Start.X, s.Start.Y)).ToList();
            if (!curve.Closed) ring.Add(new Coordinate(segments.Last().End.X, segments.Last().End.Y));
            ring.Add(ring[0]);
            return new GeometryFactory().CreatePolygon(ring.ToArray());
        }

        public void RaiseSurface(double offset)
        {
            points = points.Select(p => new Point3d(p.X, p.Y, p.Z + offset)).ToList();
            operations.Add("Raise " + offset);
        }

        /// <summary>
        /// Adds the curves' vertices as points and triangulates all the points again (Delaunay).
        /// </summary>
        internal void AddBreaklines(IEnumerable<Curve> curves)
        {
            foreach (Curve curve in curves)
            {
                points.AddRange(curve.Segments.Select(s => s.Start).Concat(curve.Closed ? new Point3d[0] : new[] { curve.Segments.Last().End }));
                operations.Add("Breakline " + curve.Handle);
            }
            // This plain Delaunay triangulation does not force the breaklines in as triangle
            // edges, so a triangle can still cross a breakline. Civil 3D's standard breaklines
            // always become triangle edges.
            var builder = new DelaunayTriangulationBuilder();
            builder.SetSites(points.Select(p => new Coordinate(p.X, p.Y)).ToArray());
            triangles = builder.GetTriangles(new GeometryFactory()).Geometries
                .Select(t => t.Coordinates.Take(3).Select(c => points.FindIndex(p => p.X == c.X && p.Y == c.Y)).ToArray()).ToList();
        }

        /// <summary>
        /// An outer boundary keeps the triangles inside it; a hide boundary removes them.
        /// </summary>
        internal void AddBoundaries(IEnumerable<Curve> curves, SurfaceBoundaryType type)
        {
            foreach (Curve curve in curves)
            {
                Polygon outline = Outline(curve);
                // Any boundary type other than Outer removes the triangles inside it here,
                // including show and data-clip boundaries. Civil 3D treats those two types
                // differently.
                triangles = triangles.Where(t => outline.Contains(new Point(t.Average(i => points[i].X), t.Average(i => points[i].Y))) == (type == SurfaceBoundaryType.Outer)).ToList();
                operations.Add(type + " boundary " + curve.Handle);
            }
        }

        /// <summary>
        /// Adds to model space a polyline for each contour at the elevation, closed where the
        /// contour closes. A vertex at the elevation counts as above it.
        /// </summary>
        public ObjectIdCollection ExtractContoursAt(double elevation)
        {
            var pieces = new List<List<long>>();
            foreach (int[] t in triangles)
            {
                var crossed = new List<long>();
                for (int k = 0; k < 3; k++)
                {
                    int a = t[k], b = t[(k + 1) % 3];
                    if ((points[a].Z >= elevation) != (points[b].Z >= elevation)) crossed.Add(Math.Min(a, b) * (long)points.Count + Math.Max(a, b));
                }
                if (crossed.Count == 2) pieces.Add(crossed);
            }
            var ids = new ObjectIdCollection();
            while (pieces.Count > 0)
            {
                List<long> chain = pieces[0];
                pieces.RemoveAt(0);
                for (bool grown = true; grown;)
                {
                    grown = false;
                    foreach (List<long> piece in pieces.ToList())
                    {
                        if (chain.Last() == chain.First() && chain.Count > 2) break;
                        if (piece.Contains(chain.Last())) chain.Add(piece.First(e => e != chain.Last()));
                        else if (piece.Contains(chain.First())) chain.Insert(0, piece.First(e => e != chain.First()));
                        else continue;
                        pieces.Remove(piece);
                        grown = true;
                    }
                }
                var contour = new Polyline { Elevation = elevation, Layer = Layer };
                bool closed = chain.Count > 2 && chain.First() == chain.Last();
                if (closed) chain.RemoveAt(chain.Count - 1);
                foreach (long edge in chain)
                {
                    Point3d a = points[(int)(edge / points.Count)], b = points[(int)(edge % points.Count)];
                    double f = (elevation - a.Z) / (b.Z - a.Z);
                    contour.AddVertexAt(contour.NumberOfVertices, new Point2d(a.X + (b.X - a.X) * f, a.Y + (b.Y - a.Y) * f), 0, 0, 0);
                }
                contour.Closed = closed;
                ids.Add(((BlockTableRecord)Database.CurrentSpaceId.Find()).AppendEntity(contour));
            }
            return ids;
        }

        public override GeneralSurfaceProperties GetGeneralProperties()
        {
            return new GeneralSurfaceProperties
            {
                NumberOfPoints = points.Count,
                MinimumElevation = points.Count == 0 ? 0 : points.Min(p => p.Z),
                MaximumElevation = points.Count == 0 ? 0 : points.Max(p => p.Z),
                MeanElevation = points.Count == 0 ? 0 : points.Average(p => p.Z)
            };
        }

        public TinSurfaceProperties GetTinProperties()
        {
            return new TinSurfaceProperties { NumberOfTriangles = triangles.Count };
        }

        public TerrainSurfaceProperties GetTerrainProperties()
        {
            return new TerrainSurfaceProperties
            {
                SurfaceArea2D = Faces.Sum(f => Math.Abs((f[1].X - f[0].X) * (f[2].Y - f[0].Y) - (f[2].X - f[0].X) * (f[1].Y - f[0].Y)) / 2),
                SurfaceArea3D = Faces.Sum(f =>
                {
                    double ux = f[1].X - f[0].X, uy = f[1].Y - f[0].Y, uz = f[1].Z - f[0].Z, vx = f[2].X - f[0].X, vy = f[2].Y - f[0].Y, vz = f[2].Z - f[0].Z;
                    return Math.Sqrt(Math.Pow(uy * vz - uz * vy, 2) + Math.Pow(uz * vx - ux * vz, 2) + Math.Pow(ux * vy - uy * vx, 2)) / 2;
                })
            };
        }
    }

    /// <summary>
    /// The difference between a base and a comparison surface.
    /// </summary>
    public class TinVolumeSurface : TinSurface
    {
        [JsonProperty] public bool IsOutOfDate { get; set; }
        [JsonProperty("VolumeProperties")] private VolumeSurfaceProperties volumeProperties = new VolumeSurfaceProperties();

        public override bool IsVolumeSurface => true;

        public static ObjectId Create(string surfaceName, ObjectId baseSurface, ObjectId comparisonSurface, ObjectId styleId)
        {
            var surface = new TinVolumeSurface { Name = surfaceName, StyleId = styleId };
            surface.volumeProperties.BaseSurface = baseSurface;
            surface.volumeProperties.ComparisonSurface = comparisonSurface;
            return Add(surface);
        }

        public VolumeSurfaceProperties GetVolumeProperties()
        {
            return volumeProperties;
        }
    }

    public class SurfaceDefinitionBreaklines
    {
        private readonly TinSurface surface;

        internal SurfaceDefinitionBreaklines(TinSurface surface)
        {
            this.surface = surface;
        }

        /// <summary>
        /// In this stub, the three distances and the angle are ignored, so an arc contributes only
        /// its end vertices. Civil 3D uses these values to add, weed and tessellate breakline
        /// vertices.
        /// </summary>
        public void AddStandardBreaklines(ObjectIdCollection entities, double maximumDistance, double weedingDistance, double weedingAngle, double midOrdinateDistance)
        {
            surface.AddBreaklines(entities.Cast<ObjectId>().Select(id => (Curve)id.Find()));
        }
    }

    public class SurfaceDefinitionBoundaries
    {
        private readonly TinSurface surface;

        internal SurfaceDefinitionBoundaries(TinSurface surface)
        {
            this.surface = surface;
        }

        /// <summary>
        /// In this stub, midOrdinateDistance and useNonDestructiveBreakline are ignored, and whole
        /// triangles stay or go by their centroid. With a non-destructive boundary, Civil 3D
        /// instead cuts the triangles along the boundary.
        /// </summary>
        public void AddBoundaries(ObjectIdCollection boundaryEntities, double midOrdinateDistance, SurfaceBoundaryType boundaryType, bool useNonDestructiveBreakline)
        {
            surface.AddBoundaries(boundaryEntities.Cast<ObjectId>().Select(id => (Curve)id.Find()), boundaryType);
        }
    }
}
