// Stand-in for the host's drawing entities. Lengths, areas and points along curves are
// computed from each entity's own vertices, arcs given by their bulges.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Newtonsoft.Json;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum Poly3dType { SimplePoly, QuadSplinePoly, CubicSplinePoly }

    public enum CellAlignment { TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }

    public enum DxfCode { Operator = -4, Start = 0, Text = 1, LayerName = 8 }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }
        public object Value { get; }
    }

    /// <summary>
    /// A plan vertex with the bulge of the arc that starts at it (0 for a straight segment).
    /// </summary>
    internal struct Vertex
    {
        internal Vertex(Point2d point, double bulge)
        {
            Point = point;
            Bulge = bulge;
        }

        internal Point2d Point { get; }
        internal double Bulge { get; }
    }

    /// <summary>
    /// A straight or arc segment; an arc lies in plan and its elevation changes evenly.
    /// </summary>
    internal struct Segment
    {
        internal Segment(Point3d start, Point3d end, double bulge)
        {
            Start = start;
            End = end;
            Bulge = bulge;
        }

        internal Point3d Start { get; }
        internal Point3d End { get; }
        internal double Bulge { get; }
        private double Chord => new Point2d(Start.X, Start.Y).GetDistanceTo(new Point2d(End.X, End.Y));
        private double Sweep => 4 * Math.Atan(Bulge);
        private double Radius => Chord / (2 * Math.Sin(Math.Abs(Sweep) / 2));

        private Point2d Center
        {
            get
            {
                double offset = (1 - Bulge * Bulge) / (4 * Bulge);
                return new Point2d((Start.X + End.X) / 2 - (End.Y - Start.Y) * offset, (Start.Y + End.Y) / 2 + (End.X - Start.X) * offset);
            }
        }

        private double StartAngle => Math.Atan2(Start.Y - Center.Y, Start.X - Center.X);

        internal double PlanLength => Bulge == 0 ? Chord : Radius * Math.Abs(Sweep);
        internal double Length => Math.Sqrt(PlanLength * PlanLength + (End.Z - Start.Z) * (End.Z - Start.Z));

        internal Point3d PointAt(double t)
        {
            double z = Start.Z + (End.Z - Start.Z) * t;
            if (Bulge == 0) return new Point3d(Start.X + (End.X - Start.X) * t, Start.Y + (End.Y - Start.Y) * t, z);
            double angle = StartAngle + Sweep * t;
            return new Point3d(Center.X + Radius * Math.Cos(angle), Center.Y + Radius * Math.Sin(angle), z);
        }

        /// <summary>
        /// The fraction of the segment at the plan point nearest to the given point.
        /// </summary>
        internal double ParameterOf(Point3d point)
        {
            if (Bulge == 0)
            {
                double dx = End.X - Start.X, dy = End.Y - Start.Y, length2 = dx * dx + dy * dy;
                return length2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((point.X - Start.X) * dx + (point.Y - Start.Y) * dy) / length2));
            }
            double turn = Math.Atan2(point.Y - Center.Y, point.X - Center.X) - StartAngle;
            turn = Sweep > 0 ? (turn % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI) : -((-turn % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI));
            double t = turn / Sweep;
            return t <= 1 ? t : (Math.Abs(turn) - Math.Abs(Sweep) < 2 * Math.PI - Math.Abs(turn) ? 1 : 0);
        }

        /// <summary>
        /// The unit plan direction of travel at the fraction t of the segment.
        /// </summary>
        internal Vector2d DirectionAt(double t)
        {
            if (Bulge == 0) return new Vector2d((End.X - Start.X) / Chord, (End.Y - Start.Y) / Chord);
            double angle = StartAngle + Sweep * t;
            return new Vector2d(-Math.Sin(angle) * Math.Sign(Sweep), Math.Cos(angle) * Math.Sign(Sweep));
        }

        internal double PlanDistanceTo(Point3d point)
        {
            Point3d on = PointAt(ParameterOf(point));
            return new Point2d(on.X, on.Y).GetDistanceTo(new Point2d(point.X, point.Y));
        }

        /// <summary>
        /// The signed area that this segment adds to its outline's area.
        /// </summary>
        internal double AreaTerm
        {
            get
            {
                double term = (Start.X * End.Y - End.X * Start.Y) / 2;
                if (Bulge != 0) term += Math.Sign(Bulge) * Radius * Radius * (Math.Abs(Sweep) - Math.Sin(Math.Abs(Sweep))) / 2;
                return term;
            }
        }

        internal static List<Segment> Chain(IList<Point3d> points, IList<double> bulges, bool closed)
        {
            var segments = new List<Segment>();
            int count = closed && points.Count > 1 ? points.Count : points.Count - 1;
            for (int i = 0; i < count; i++) segments.Add(new Segment(points[i], points[(i + 1) % points.Count], bulges == null || i >= bulges.Count ? 0 : bulges[i]));
            return segments;
        }

        internal static double Area(List<Segment> segments)
        {
            if (segments.Count == 0) return 0;
            Segment closing = new Segment(segments.Last().End, segments.First().Start, 0);
            return Math.Abs(segments.Sum(s => s.AreaTerm) + closing.AreaTerm);
        }

        internal static double PlanLengthOf(List<Segment> segments)
        {
            return segments.Sum(s => s.PlanLength);
        }

        internal static Point3d PointAtDistance(List<Segment> segments, double distance)
        {
            double travelled = 0;
            foreach (Segment segment in segments)
            {
                if (distance <= travelled + segment.Length + 1e-9) return segment.PointAt(segment.Length == 0 ? 0 : Math.Max(0, distance - travelled) / segment.Length);
                travelled += segment.Length;
            }
            throw new Exception(ErrorStatus.InvalidInput);
        }

        /// <summary>
        /// The unit plan direction of travel at the distance; at a joint, halfway between the
        /// directions of the segments that meet there.
        /// </summary>
        internal static Vector2d DirectionAtDistance(List<Segment> segments, double distance)
        {
            double travelled = 0, x = 0, y = 0;
            foreach (Segment segment in segments)
            {
                if (segment.Length > 0 && distance >= travelled - 1e-9 && distance <= travelled + segment.Length + 1e-9)
                {
                    Vector2d direction = segment.DirectionAt(Math.Max(0, Math.Min(1, (distance - travelled) / segment.Length)));
                    x += direction.X;
                    y += direction.Y;
                }
                travelled += segment.Length;
            }
            double norm = Math.Sqrt(x * x + y * y);
            if (norm == 0) throw new Exception(ErrorStatus.InvalidInput);
            return new Vector2d(x / norm, y / norm);
        }

        internal static double DistanceAtPoint(List<Segment> segments, Point3d point)
        {
            double travelled = 0, best = double.MaxValue, bestDistance = 0;
            foreach (Segment segment in segments)
            {
                double off = segment.PlanDistanceTo(point);
                if (off < best - 1e-9)
                {
                    best = off;
                    bestDistance = travelled + segment.ParameterOf(point) * segment.Length;
                }
                travelled += segment.Length;
            }
            return bestDistance;
        }
    }

    public abstract class Entity : DBObject
    {
        [JsonProperty(Order = -2)] public string Layer { get; set; } = "0";
        [JsonProperty] public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByLayer, 256);

        public ObjectId LayerId
        {
            get { return ((LayerTable)database.LayerTableId.Find())[Layer]; }
            set { Layer = ((LayerTableRecord)value.Find()).Name; }
        }

        /// <summary>
        /// The corners of the entity's extents, or null when it has no extent of its own.
        /// </summary>
        public virtual Extents3d? Bounds => null;

        /// <summary>
        /// This stub always sets layer "0" and a ByLayer color, unlike AutoCAD, which takes the
        /// current layer, color and other entity settings from the database.
        /// </summary>
        public void SetDatabaseDefaults()
        {
            Layer = "0";
            Color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
        }

        public virtual void Explode(DBObjectCollection entitySet)
        {
            throw new Exception(ErrorStatus.NotApplicable);
        }
    }

    /// <summary>
    /// A curve measured along its segments: lengths are 3D, areas are in plan.
    /// </summary>
    public abstract class Curve : Entity
    {
        internal abstract List<Segment> Segments { get; }

        public virtual bool Closed { get; set; }
        public double Length => Segments.Sum(s => s.Length);
        public double Area => Segment.Area(Segments);

        /// <summary>
        /// A negative distance gives the start point in this stub, because the first segment clamps
        /// its fraction to 0, unlike AutoCAD, which throws eInvalidInput.
        /// </summary>
        public Point3d GetPointAtDist(double value)
        {
            return Segment.PointAtDistance(Segments, value);
        }

        /// <summary>
        /// A point off the curve gives, in this stub, the distance along the curve to the plan
        /// point nearest it, unlike AutoCAD, which throws eInvalidInput for a point that does not
        /// lie on the curve.
        /// </summary>
        public double GetDistAtPoint(Point3d point)
        {
            return Segment.DistanceAtPoint(Segments, point);
        }
    }

    public class Line : Curve
    {
        public Line()
        {
        }

        public Line(Point3d pointer1, Point3d pointer2)
        {
            StartPoint = pointer1;
            EndPoint = pointer2;
        }

        [JsonProperty] public Point3d StartPoint { get; set; }
        [JsonProperty] public Point3d EndPoint { get; set; }
        internal override List<Segment> Segments => new List<Segment> { new Segment(StartPoint, EndPoint, 0) };
    }

    /// <summary>
    /// A lightweight polyline: plan vertices with bulges at one elevation.
    /// </summary>
    public class Polyline : Curve
    {
        [JsonProperty("Vertices")] private List<Vertex> vertices = new List<Vertex>();
        [JsonProperty] public override bool Closed { get; set; }
        [JsonProperty] public double Elevation { get; set; }

        public int NumberOfVertices => vertices.Count;
        public Point3d StartPoint => GetPoint3dAt(0);
        public Point3d EndPoint => GetPoint3dAt(vertices.Count - 1);
        internal override List<Segment> Segments => Segment.Chain(Enumerable.Range(0, vertices.Count).Select(GetPoint3dAt).ToList(), vertices.Select(v => v.Bulge).ToList(), Closed);

        /// <summary>
        /// This stub ignores startWidth and endWidth, so every segment has no width, unlike
        /// AutoCAD, which stores both widths at the new vertex.
        /// </summary>
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            vertices.Insert(index, new Vertex(pt, bulge));
        }

        public Point2d GetPoint2dAt(int index)
        {
            return Vertex(index).Point;
        }

        public Point3d GetPoint3dAt(int index)
        {
            return new Point3d(Vertex(index).Point.X, Vertex(index).Point.Y, Elevation);
        }

        public double GetBulgeAt(int index)
        {
            return Vertex(index).Bulge;
        }

        public LineSegment2d GetLineSegment2dAt(int index)
        {
            return new LineSegment2d(GetPoint2dAt(index), GetPoint2dAt((index + 1) % vertices.Count));
        }

        private Vertex Vertex(int index)
        {
            if (index < 0 || index >= vertices.Count) throw new Exception(ErrorStatus.InvalidIndex);
            return vertices[index];
        }
    }

    /// <summary>
    /// A vertex of a 2D or 3D polyline, reached through the polyline's vertex ids.
    /// </summary>
    public abstract class PolylineVertex : DBObject
    {
        [JsonProperty] public Point3d Position { get; set; }
        [JsonProperty] public double Bulge { get; set; }

        internal ObjectId Register(Database owner)
        {
            if (ObjectId.IsNull) ObjectId.Register(this);
            database = owner;
            return ObjectId;
        }
    }

    public class PolylineVertex3d : PolylineVertex
    {
        public PolylineVertex3d()
        {
        }

        public PolylineVertex3d(Point3d point)
        {
            Position = point;
        }
    }

    public class Vertex2d : PolylineVertex
    {
    }

    /// <summary>
    /// A polyline whose vertices are objects of their own; enumerating it gives their ids.
    /// </summary>
    public abstract class VertexPolyline<TVertex> : Curve, IEnumerable where TVertex : PolylineVertex, new()
    {
        internal List<TVertex> vertices = new List<TVertex>();

        [JsonProperty] public override bool Closed { get; set; }
        public Point3d StartPoint => vertices.First().Position;
        public Point3d EndPoint => vertices.Last().Position;
        internal override List<Segment> Segments => Segment.Chain(vertices.Select(v => v.Position).ToList(), vertices.Select(v => v.Bulge).ToList(), Closed);

        public IEnumerator GetEnumerator()
        {
            return vertices.Select(v => v.Register(database)).ToList().GetEnumerator();
        }
    }

    public class Polyline3d : VertexPolyline<PolylineVertex3d>
    {
        public Polyline3d()
        {
        }

        /// <summary>
        /// This stub ignores the type, so quadratic and cubic spline types still give straight
        /// segments through the given points, unlike AutoCAD, which fits the spline.
        /// </summary>
        public Polyline3d(Poly3dType type, Point3dCollection vertices, bool closed)
        {
            foreach (Point3d point in vertices) AppendVertex(new PolylineVertex3d(point));
            Closed = closed;
        }

        [JsonProperty("Vertices")]
        private List<Point3d> Points
        {
            get { return vertices.Select(v => v.Position).ToList(); }
            set { vertices = value.Select(p => new PolylineVertex3d(p)).ToList(); }
        }

        internal override string ClassName => "AcDb3dPolyline";
        internal override string DxfName => "POLYLINE";

        /// <summary>
        /// A polyline that is not yet in a database still takes the vertex here and returns
        /// ObjectId.Null, unlike AutoCAD, which needs the polyline added to the database before
        /// vertices are appended.
        /// </summary>
        public ObjectId AppendVertex(PolylineVertex3d vertex)
        {
            vertices.Add(vertex);
            return database == null ? ObjectId.Null : vertex.Register(database);
        }
    }

    /// <summary>
    /// A 2D polyline: plan vertices with bulges at one elevation.
    /// </summary>
    public class Polyline2d : VertexPolyline<Vertex2d>
    {
        [JsonProperty] public double Elevation { get; set; }

        [JsonProperty("Vertices")]
        private List<Vertex> Points
        {
            get { return vertices.Select(v => new Vertex(new Point2d(v.Position.X, v.Position.Y), v.Bulge)).ToList(); }
            set { vertices = value.Select(v => new Vertex2d { Position = new Point3d(v.Point.X, v.Point.Y, 0), Bulge = v.Bulge }).ToList(); }
        }

        [System.Runtime.Serialization.OnDeserialized]
        private void PlaceAtElevation(System.Runtime.Serialization.StreamingContext context)
        {
            foreach (Vertex2d vertex in vertices) vertex.Position = new Point3d(vertex.Position.X, vertex.Position.Y, Elevation);
        }

        internal override string ClassName => "AcDb2dPolyline";
        internal override string DxfName => "POLYLINE";
    }

    public class Face : Entity
    {
        [JsonProperty("Vertices")] private List<Point3d> vertices = new List<Point3d>();

        internal override string DxfName => "3DFACE";

        /// <summary>
        /// A face given three corners has its fourth corner on its third.
        /// </summary>
        public Point3d GetVertexAt(short index)
        {
            return vertices[Math.Min(index, (short)(vertices.Count - 1))];
        }
    }

    /// <summary>
    /// A hatch's area is its first boundary loop's, less the loops inside it.
    /// </summary>
    public class Hatch : Entity
    {
        [JsonProperty("Loops")] private List<List<Vertex>> loops = new List<List<Vertex>>();

        public double Area => loops.Select((loop, i) => (i == 0 ? 1 : -1) * Segment.Area(Segment.Chain(loop.Select(v => new Point3d(v.Point.X, v.Point.Y, 0)).ToList(), loop.Select(v => v.Bulge).ToList(), true))).Sum();
    }

    public class DBText : Entity
    {
        [JsonProperty] public string TextString { get; set; } = "";
        [JsonProperty] public Point3d Position { get; set; }
        [JsonProperty] public double Height { get; set; } = 2.5;
        internal override string ClassName => "AcDbText";
        internal override string DxfName => "TEXT";
    }

    /// <summary>
    /// Multiline text; Contents holds the format codes and Text the words without them.
    /// </summary>
    public class MText : Entity
    {
        [JsonProperty] public string Contents { get; set; } = "";
        [JsonProperty] public Point3d Location { get; set; }
        [JsonProperty] public double TextHeight { get; set; } = 2.5;

        public string Text => Strip(Contents, false);

        /// <summary>
        /// Drops format codes and braces. As contents, paragraph breaks stay \P and escaped
        /// characters stay escaped; as text, they become a line break and the characters.
        /// </summary>
        internal static string Strip(string contents, bool asContents)
        {
            var text = new StringBuilder();
            for (int i = 0; i < contents.Length; i++)
            {
                char c = contents[i];
                if (c == '{' || c == '}') continue;
                if (c != '\\' || i + 1 == contents.Length)
                {
                    text.Append(c);
                    continue;
                }
                char code = contents[++i];
                int end = contents.IndexOf(';', i);
                if (code == 'P') text.Append(asContents ? "\\P" : "\r\n");
                else if (code == '~') text.Append(asContents ? "\\~" : "\u00A0");
                else if ("\\{}".IndexOf(code) >= 0) text.Append(asContents ? "\\" + code : code.ToString());
                else if (code == 'S' && end > 0) text.Append(contents.Substring(i + 1, end - i - 1).Replace('^', '/').Replace('#', '/'));
                if ("SfFcCHWQTAp".IndexOf(code) >= 0 && end > 0) i = end;
            }
            return text.ToString();
        }

        internal override string ClassName => "AcDbMText";
    }

    /// <summary>
    /// A multileader hands out a copy of its text, which has to be assigned back.
    /// </summary>
    public class MLeader : Entity
    {
        [JsonProperty("MText")] private MText mtext = new MText();

        public MText MText
        {
            get { return Json.Copy(mtext, null); }
            set { mtext = Json.Copy(value, null); }
        }

        internal override string DxfName => "MULTILEADER";
    }

    public class TextEditor
    {
        public enum ExitStatus { ExitSave, ExitQuit }

        private readonly MText mtext;

        private TextEditor(MText mtext)
        {
            this.mtext = mtext;
            Selection = new TextEditorSelection { Contents = mtext.Contents };
        }

        public TextEditorSelection Selection { get; }

        public static TextEditor CreateTextEditor(MText mtext)
        {
            return new TextEditor(mtext);
        }

        public void SelectAll()
        {
            Selection.IsAll = true;
        }

        public void Close(ExitStatus exitStatus)
        {
            if (exitStatus == ExitStatus.ExitSave) mtext.Contents = Selection.Contents;
        }
    }

    public class TextEditorSelection
    {
        internal string Contents;
        internal bool IsAll;

        /// <summary>
        /// Strips the format codes from the selected text, which is all of it or none.
        /// </summary>
        public void RemoveAllFormatting()
        {
            if (IsAll) Contents = MText.Strip(Contents, true);
        }
    }

    public class Cell
    {
        [JsonProperty] public object Value { get; set; }
        [JsonProperty] public double TextHeight { get; set; }
        [JsonProperty] public CellAlignment Alignment { get; set; }
    }

    public class Table : Entity
    {
        [JsonProperty("Cells")] private List<List<Cell>> cells = new List<List<Cell>> { new List<Cell> { new Cell() } };
        [JsonProperty] public Point3d Position { get; set; }
        [JsonProperty] public ObjectId TableStyle { get; set; }
        [JsonProperty] public double RowHeight { get; set; } = 1;
        [JsonProperty] public double ColumnWidth { get; set; } = 1;

        public Table()
        {
        }

        public TableRows Rows => new TableRows(cells.Count);
        public TableRows Columns => new TableRows(cells[0].Count);
        public TableCells Cells => new TableCells(this);
        public override Extents3d? Bounds => new Extents3d(new Point3d(Position.X, Position.Y - cells.Count * RowHeight, 0), new Point3d(Position.X + cells[0].Count * ColumnWidth, Position.Y, 0));

        public void SetSize(int rows, int columns)
        {
            cells = Enumerable.Range(0, rows).Select(r => Enumerable.Range(0, columns).Select(c => r < cells.Count && c < cells[r].Count ? cells[r][c] : new Cell()).ToList()).ToList();
        }

        public void SetRowHeight(double height)
        {
            RowHeight = height;
        }

        public void SetColumnWidth(double width)
        {
            ColumnWidth = width;
        }

        /// <summary>
        /// This stub ignores the height, so new rows keep the table's single RowHeight, unlike
        /// AutoCAD, which gives each inserted row the height passed.
        /// </summary>
        public void InsertRows(int row, double height, int rows)
        {
            for (int i = 0; i < rows; i++) cells.Insert(row, cells[0].Select(c => new Cell()).ToList());
        }

        /// <summary>
        /// This stub ignores the width, so new columns keep the table's single ColumnWidth, unlike
        /// AutoCAD, which gives each inserted column the width passed.
        /// </summary>
        public void InsertColumns(int col, double width, int columns)
        {
            foreach (List<Cell> row in cells) for (int i = 0; i < columns; i++) row.Insert(col, new Cell());
        }

        /// <summary>
        /// Rows and columns keep the table's one height and width, so there is nothing to lay out.
        /// </summary>
        public void GenerateLayout()
        {
        }

        public class TableCells
        {
            private readonly Table table;

            internal TableCells(Table table)
            {
                this.table = table;
            }

            public Cell this[int row, int column]
            {
                get
                {
                    if (row < 0 || row >= table.cells.Count || column < 0 || column >= table.cells[row].Count) throw new Exception(ErrorStatus.InvalidIndex);
                    return table.cells[row][column];
                }
            }
        }

        public class TableRows
        {
            internal TableRows(int count)
            {
                Count = count;
            }

            public int Count { get; }
        }
    }

    /// <summary>
    /// A block reference made by exploding another entity; it explodes into the parts it was
    /// made of.
    /// </summary>
    public class BlockReference : Entity
    {
        internal readonly List<Entity> Parts = new List<Entity>();

        [JsonProperty] public Point3d Position { get; set; }

        public override void Explode(DBObjectCollection entitySet)
        {
            foreach (Entity part in Parts) entitySet.Add(Json.Copy(part, null));
        }
    }
}
