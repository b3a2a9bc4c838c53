// Stand-in for the host's geometry namespace: points, vectors, segments and extents.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        public double GetDistanceTo(Point2d point)
        {
            return Math.Sqrt((point.X - X) * (point.X - X) + (point.Y - Y) * (point.Y - Y));
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0},{1})", X, Y);
        }
    }

    /// <summary>
    /// Points compare equal within the host's default tolerance of 1e-10.
    /// </summary>
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double DistanceTo(Point3d point)
        {
            return Math.Sqrt((point.X - X) * (point.X - X) + (point.Y - Y) * (point.Y - Y) + (point.Z - Z) * (point.Z - Z));
        }

        public Point3d TransformBy(Matrix3d leftSide)
        {
            Point3d p = this;
            Func<int, double> row = i => leftSide[i, 0] * p.X + leftSide[i, 1] * p.Y + leftSide[i, 2] * p.Z + leftSide[i, 3];
            return new Point3d(row(0) / row(3), row(1) / row(3), row(2) / row(3));
        }

        public static bool operator ==(Point3d a, Point3d b)
        {
            return a.DistanceTo(b) <= 1e-10;
        }

        public static bool operator !=(Point3d a, Point3d b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Point3d p && p == this;
        }

        public override int GetHashCode()
        {
            return 0;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);
        }
    }

    public struct Vector2d
    {
        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        /// <summary>
        /// The angle from the X axis, from 0 up to 2 pi.
        /// </summary>
        public double Angle
        {
            get
            {
                double angle = Math.Atan2(Y, X);
                return angle < 0 ? angle + 2 * Math.PI : angle;
            }
        }
    }

    public class LineSegment2d
    {
        public LineSegment2d(Point2d startPoint, Point2d endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public Point2d StartPoint { get; }
        public Point2d EndPoint { get; }
        public double Length => StartPoint.GetDistanceTo(EndPoint);

        /// <summary>
        /// The unit vector from the start to the end.
        /// </summary>
        public Vector2d Direction => new Vector2d((EndPoint.X - StartPoint.X) / Length, (EndPoint.Y - StartPoint.Y) / Length);
    }

    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max)
        {
            MinPoint = min;
            MaxPoint = max;
        }

        public Point3d MinPoint { get; }
        public Point3d MaxPoint { get; }
    }

    /// <summary>
    /// A 4x4 transformation matrix, held row by row.
    /// </summary>
    public struct Matrix3d
    {
        private readonly double[] elements;

        private Matrix3d(double[] elements)
        {
            this.elements = elements;
        }

        /// <summary>
        /// Only the identity can be built in this stub; the host's Matrix3d also offers
        /// displacement, rotation and scaling matrices and the product of two matrices.
        /// </summary>
        public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        public double this[int row, int column] => elements[row * 4 + column];
    }

    public class Point3dCollection : IEnumerable<Point3d>
    {
        private readonly List<Point3d> points = new List<Point3d>();

        public Point3dCollection()
        {
        }

        public Point3dCollection(Point3d[] points)
        {
            this.points.AddRange(points);
        }

        public int Count => points.Count;

        public Point3d this[int index]
        {
            get { return points[index]; }
            set { points[index] = value; }
        }

        public int Add(Point3d point)
        {
            points.Add(point);
            return points.Count - 1;
        }

        public IEnumerator<Point3d> GetEnumerator()
        {
            return points.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
