// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Geometry), not AutoCAD itself: the points,
// vectors and transforms the plug-in calls.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public sealed class Tolerance
    {
        public static Tolerance Global { get; } = new Tolerance { EqualPoint = 1e-10 };

        public double EqualPoint { get; private set; }
    }

    /// <summary>A 4x4 transform, row by row.</summary>
    public struct Matrix3d
    {
        private readonly double[] _m;

        public Matrix3d(double[] rowsOf4)
        {
            _m = rowsOf4;
        }

        public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        internal double this[int row, int column] => _m == null ? (row == column ? 1 : 0) : _m[row * 4 + column];
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Point3d Origin => new Point3d(0, 0, 0);

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public Point3d TransformBy(Matrix3d m) => new Point3d(
            m[0, 0] * X + m[0, 1] * Y + m[0, 2] * Z + m[0, 3],
            m[1, 0] * X + m[1, 1] * Y + m[1, 2] * Z + m[1, 3],
            m[2, 0] * X + m[2, 1] * Y + m[2, 2] * Z + m[2, 3]);

        public bool IsEqualTo(Point3d other, Tolerance tolerance) =>
            Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y) + (Z - other.Z) * (Z - other.Z))
            <= tolerance.EqualPoint;
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);

        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public Vector3d TransformBy(Matrix3d m) => new Vector3d(
            m[0, 0] * X + m[0, 1] * Y + m[0, 2] * Z,
            m[1, 0] * X + m[1, 1] * Y + m[1, 2] * Z,
            m[2, 0] * X + m[2, 1] * Y + m[2, 2] * Z);

        /// <summary>
        /// The angle of the vector laid onto the plane, from 0 to 2π; the stand-in measures it from
        /// the world X axis, as on a plane whose normal is Z.
        /// </summary>
        public double AngleOnPlane(Plane plane)
        {
            Vector3d n = plane.Normal;
            double along = X * n.X + Y * n.Y + Z * n.Z;
            double angle = Math.Atan2(Y - along * n.Y, X - along * n.X);
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }
    }

    public sealed class Plane
    {
        /// <summary>
        /// The origin is dropped here, unlike AutoCAD's Plane, which keeps it as a point on the
        /// plane; AngleOnPlane reads only the normal.
        /// </summary>
        public Plane(Point3d origin, Vector3d normal)
        {
            Normal = normal;
        }

        internal Vector3d Normal { get; }
    }

    public struct Scale3d
    {
        public Scale3d(double factor)
        {
            X = Y = Z = factor;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }
    }
}
