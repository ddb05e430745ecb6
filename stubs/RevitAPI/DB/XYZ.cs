// Plain stand-in for the Revit API (the host program), not Revit: points, vectors and transforms.
using System;

namespace Autodesk.Revit.DB
{
    public partial class XYZ
    {
        public static readonly XYZ Zero = new XYZ(0, 0, 0);
        public static readonly XYZ BasisX = new XYZ(1, 0, 0);
        public static readonly XYZ BasisY = new XYZ(0, 1, 0);
        public static readonly XYZ BasisZ = new XYZ(0, 0, 1);

        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public XYZ Add(XYZ source) => new XYZ(X + source.X, Y + source.Y, Z + source.Z);
        public XYZ Subtract(XYZ source) => new XYZ(X - source.X, Y - source.Y, Z - source.Z);
        public XYZ Multiply(double value) => new XYZ(X * value, Y * value, Z * value);
        public XYZ Divide(double value) => new XYZ(X / value, Y / value, Z / value);
        public XYZ Negate() => new XYZ(-X, -Y, -Z);
        public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;
        public XYZ CrossProduct(XYZ source) => new XYZ(Y * source.Z - Z * source.Y, Z * source.X - X * source.Z, X * source.Y - Y * source.X);
        public double TripleProduct(XYZ middle, XYZ right) => DotProduct(middle.CrossProduct(right));
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public double DistanceTo(XYZ source) => Subtract(source).GetLength();
        public XYZ Normalize() { double length = GetLength(); return length < 1e-12 ? Zero : Divide(length); }
        public bool IsAlmostEqualTo(XYZ source) => IsAlmostEqualTo(source, 1e-9);
        public bool IsAlmostEqualTo(XYZ source, double tolerance) => DistanceTo(source) <= tolerance;

        public double AngleTo(XYZ source) => Math.Acos(Math.Max(-1, Math.Min(1, Normalize().DotProduct(source.Normalize()))));

        public double AngleOnPlaneTo(XYZ right, XYZ normal)
        {
            double angle = Math.Atan2(normal.DotProduct(CrossProduct(right)), DotProduct(right));
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        public static XYZ operator +(XYZ a, XYZ b) => a.Add(b);
        public static XYZ operator -(XYZ a, XYZ b) => a.Subtract(b);
        public static XYZ operator -(XYZ a) => a.Negate();
        public static XYZ operator *(XYZ a, double value) => a.Multiply(value);
        public static XYZ operator *(double value, XYZ a) => a.Multiply(value);
        public static XYZ operator /(XYZ a, double value) => a.Divide(value);
    }

    public partial class UV
    {
        public static readonly UV Zero = new UV(0, 0);

        public UV() : this(0, 0) { }
        public UV(double u, double v) { U = u; V = v; }

        public double U { get; }
        public double V { get; }

        public UV Add(UV source) => new UV(U + source.U, V + source.V);
        public UV Subtract(UV source) => new UV(U - source.U, V - source.V);
        public UV Multiply(double value) => new UV(U * value, V * value);
        public double GetLength() => Math.Sqrt(U * U + V * V);

        public static UV operator +(UV a, UV b) => a.Add(b);
        public static UV operator -(UV a, UV b) => a.Subtract(b);
        public static UV operator *(UV a, double value) => a.Multiply(value);
    }

    public partial class Transform
    {
        private Transform(XYZ origin, XYZ basisX, XYZ basisY, XYZ basisZ)
        {
            Origin = origin; BasisX = basisX; BasisY = basisY; BasisZ = basisZ;
        }

        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }

        public static Transform CreateTranslation(XYZ vector) => new Transform(vector, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            XYZ k = axis.Normalize();
            Func<XYZ, XYZ> rotate = v => v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
            Transform rotation = new Transform(XYZ.Zero, rotate(XYZ.BasisX), rotate(XYZ.BasisY), rotate(XYZ.BasisZ));
            rotation.Origin = origin - rotation.OfVector(origin);
            return rotation;
        }

        public XYZ OfVector(XYZ vector) => BasisX * vector.X + BasisY * vector.Y + BasisZ * vector.Z;
        public XYZ OfPoint(XYZ point) => Origin + OfVector(point);

        public Transform Multiply(Transform right) =>
            new Transform(OfPoint(right.Origin), OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ));

        public Transform Inverse
        {
            get
            {
                XYZ c0 = BasisX, c1 = BasisY, c2 = BasisZ;
                double det = c0.TripleProduct(c1, c2);
                XYZ r0 = c1.CrossProduct(c2) / det, r1 = c2.CrossProduct(c0) / det, r2 = c0.CrossProduct(c1) / det;
                Transform inverse = new Transform(XYZ.Zero, new XYZ(r0.X, r1.X, r2.X), new XYZ(r0.Y, r1.Y, r2.Y), new XYZ(r0.Z, r1.Z, r2.Z));
                inverse.Origin = -inverse.OfVector(Origin);
                return inverse;
            }
        }
    }
}
