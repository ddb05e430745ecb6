// Plain stand-in for the Revit API (the host program), not Revit: planes, arcs, frames, revolved solids,
// intersections of curves and faces, sketch planes, model curves and groups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Plane
    {
        private Plane(XYZ origin, XYZ xVec, XYZ yVec) { Origin = origin; XVec = xVec.Normalize(); YVec = yVec.Normalize(); Normal = XVec.CrossProduct(YVec).Normalize(); }

        public XYZ Origin { get; }
        public XYZ Normal { get; }
        public XYZ XVec { get; }
        public XYZ YVec { get; }

        /// <summary>
        /// basisX and basisY are normalized and never checked here, unlike Revit, which throws when
        /// they are not unit length and perpendicular.
        /// </summary>
        public static Plane CreateByOriginAndBasis(XYZ origin, XYZ basisX, XYZ basisY) => new Plane(origin, basisX, basisY);

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            XYZ n = normal.Normalize();
            XYZ a = Math.Abs(n.X) < 0.9 ? XYZ.BasisX : XYZ.BasisY;
            XYZ x = (a - n * a.DotProduct(n)).Normalize();
            return new Plane(origin, x, n.CrossProduct(x));
        }

        public void Project(XYZ point, out UV uv, out double distance)
        {
            XYZ v = point - Origin;
            uv = new UV(v.DotProduct(XVec), v.DotProduct(YVec));
            distance = Math.Abs(v.DotProduct(Normal));
        }
    }

    public partial class UV
    {
        public UV Normalize() { double length = GetLength(); return length < 1e-12 ? Zero : new UV(U / length, V / length); }
    }

    public partial class Frame
    {
        public Frame(XYZ origin, XYZ basisX, XYZ basisY, XYZ basisZ) { Origin = origin; BasisX = basisX; BasisY = basisY; BasisZ = basisZ; }
        public XYZ Origin { get; }
        public XYZ BasisX { get; }
        public XYZ BasisY { get; }
        public XYZ BasisZ { get; }
    }

    // an arc of a circle: the points Center + Radius (cos t XDirection + sin t YDirection), t from the start to the end angle
    public partial class Arc : Curve
    {
        private readonly double m_Start, m_End;

        private Arc(XYZ center, XYZ xDirection, XYZ yDirection, double radius, double start, double end)
        {
            Center = center; XDirection = xDirection; YDirection = yDirection; Radius = radius; m_Start = start; m_End = end;
        }

        internal XYZ Center { get; }
        internal XYZ XDirection { get; }
        internal XYZ YDirection { get; }
        internal double Radius { get; }

        public static Arc Create(Plane plane, double radius, double startAngle, double endAngle) =>
            new Arc(plane.Origin, plane.XVec, plane.YVec, radius, startAngle, endAngle);

        // the arc from end0 through pointOnArc to end1
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            XYZ a = end0 - pointOnArc, b = end1 - pointOnArc, axb = a.CrossProduct(b);
            if (axb.GetLength() < 1e-9)
                throw new ArgumentException("The points lie on a line.");
            XYZ center = pointOnArc + (b * a.DotProduct(a) - a * b.DotProduct(b)).CrossProduct(axb) / (2 * axb.DotProduct(axb));
            XYZ normal = (pointOnArc - end0).CrossProduct(end1 - pointOnArc).Normalize();
            XYZ x = (end0 - center).Normalize();
            XYZ y = normal.CrossProduct(x);
            return new Arc(center, x, y, center.DistanceTo(end0), 0, x.AngleOnPlaneTo(end1 - center, normal));
        }

        private XYZ PointAt(double angle) => Center + (XDirection * Math.Cos(angle) + YDirection * Math.Sin(angle)) * Radius;

        public override double Length => Radius * (m_End - m_Start);
        public override XYZ GetEndPoint(int index) => PointAt(index == 0 ? m_Start : m_End);

        public override IList<XYZ> Tessellate()
        {
            int count = Math.Max(2, (int)Math.Ceiling((m_End - m_Start) / (Math.PI / 12)));
            return Enumerable.Range(0, count + 1).Select(i => PointAt(m_Start + (m_End - m_Start) * i / count)).ToList();
        }

        public override Curve CreateTransformed(Transform transform) =>
            new Arc(transform.OfPoint(Center), transform.OfVector(XDirection), transform.OfVector(YDirection), Radius, m_Start, m_End);
    }

    public enum SetComparisonResult { Disjoint, Overlap, Subset, Superset }

    public partial class IntersectionResult
    {
        public XYZ XYZPoint { get; internal set; }
    }

    public partial class IntersectionResultArray
    {
        private readonly List<IntersectionResult> m_Results = new List<IntersectionResult>();
        public int Size => m_Results.Count;
        public bool IsEmpty => m_Results.Count == 0;
        public IntersectionResult this[int index] => m_Results[index];
        internal void Append(IntersectionResult result) { m_Results.Add(result); }
    }

    public abstract partial class Curve
    {
        // the points where the tessellations of two curves cross
        public SetComparisonResult Intersect(Curve curve, out IntersectionResultArray resultArray)
        {
            IntersectionResultArray results = new IntersectionResultArray();
            IList<XYZ> p = Tessellate(), q = curve.Tessellate();
            // Only points where the tessellations cross count: parallel or collinear segments give
            // no point, so curves sharing a stretch come out Disjoint, unlike Revit, which does
            // not report such an overlap as Disjoint.
            for (int i = 0; i + 1 < p.Count; i++)
                for (int j = 0; j + 1 < q.Count; j++)
                {
                    XYZ point = Geometry.SegmentsCrossing(p[i], p[i + 1], q[j], q[j + 1]);
                    if (point != null && !Enumerable.Range(0, results.Size).Any(k => results[k].XYZPoint.IsAlmostEqualTo(point, 1e-9)))
                        results.Append(new IntersectionResult { XYZPoint = point });
                }
            resultArray = results.IsEmpty ? null : results;
            return results.IsEmpty ? SetComparisonResult.Disjoint : SetComparisonResult.Overlap;
        }
    }

    public abstract partial class Face
    {
        // Overlap when the curve crosses the face, Subset when it lies in the face, else Disjoint
        public SetComparisonResult Intersect(Curve curve)
        {
            // Only planar faces are handled; any other face throws InvalidCastException in this
            // stub, unlike Revit.
            PlanarFace face = (PlanarFace)this;
            IList<XYZ> points = curve.Tessellate();
            Func<XYZ, double> height = p => (p - face.Origin).DotProduct(face.FaceNormal);
            if (points.All(p => Math.Abs(height(p)) < 1e-9))
                return points.Any(p => face.IsInside(face.Project2D(p))) ? SetComparisonResult.Subset : SetComparisonResult.Disjoint;
            for (int i = 0; i + 1 < points.Count; i++)
            {
                double h0 = height(points[i]), h1 = height(points[i + 1]);
                if (h0 * h1 > 0 || h0 == h1)
                    continue;
                XYZ point = points[i] + (points[i + 1] - points[i]) * (h0 / (h0 - h1));
                if (face.IsInside(face.Project2D(point)))
                    return SetComparisonResult.Overlap;
            }
            return SetComparisonResult.Disjoint;
        }

        // the nearest point of the face's plane, when it lies on the face
        public IntersectionResult Project(XYZ point)
        {
            PlanarFace face = (PlanarFace)this;
            XYZ projected = point - face.FaceNormal * (point - face.Origin).DotProduct(face.FaceNormal);
            return face.IsInside(face.Project2D(projected)) ? new IntersectionResult { XYZPoint = projected } : null;
        }
    }

    public static partial class GeometryCreationUtilities
    {
        // the profile loops, lying in a half-plane bounded by the frame's Z axis, turned about that axis
        public static Solid CreateRevolvedGeometry(Frame baseFrame, IList<CurveLoop> loops, double startAngle, double endAngle)
        {
            XYZ axis = baseFrame.BasisZ.Normalize();
            Func<XYZ, XYZ> radial = p => { XYZ v = p - baseFrame.Origin; return v - axis * v.DotProduct(axis); };
            Func<XYZ, double> r = p => radial(p).GetLength(), h = p => (p - baseFrame.Origin).DotProduct(axis);
            Func<XYZ, double, XYZ> turn = (p, angle) => Transform.CreateRotationAtPoint(axis, angle, baseFrame.Origin).OfPoint(p);
            int steps = Math.Max(2, (int)Math.Ceiling((endAngle - startAngle) / (Math.PI / 12)));
            List<PlanarFace> faces = new List<PlanarFace>();
            List<List<XYZ>> profiles = loops.Select(l => l.Points()).ToList();
            foreach (List<XYZ> profile in profiles)
            {
                double area = 0;
                for (int i = 0; i < profile.Count; i++)
                {
                    XYZ a = profile[i], b = profile[(i + 1) % profile.Count];
                    area += r(a) * h(b) - r(b) * h(a);
                }
                for (int i = 0; i < profile.Count; i++)
                {
                    XYZ a = profile[i], b = profile[(i + 1) % profile.Count];
                    bool aOnAxis = r(a) < 1e-9, bOnAxis = r(b) < 1e-9;
                    if (aOnAxis && bOnAxis)
                        continue;
                    for (int k = 0; k < steps; k++)
                    {
                        double t0 = startAngle + (endAngle - startAngle) * k / steps, t1 = startAngle + (endAngle - startAngle) * (k + 1) / steps;
                        List<XYZ> polygon = new List<XYZ> { turn(a, t0), turn(b, t0) };
                        if (!bOnAxis) polygon.Add(turn(b, t1));
                        if (!aOnAxis) polygon.Add(turn(a, t1));
                        // the profile edge's outward normal in its half-plane (radius, height), turned to the middle angle
                        XYZ outward = (radial(turn((a + b) / 2, (t0 + t1) / 2)).Normalize() * (h(b) - h(a)) - axis * (r(b) - r(a))) * Math.Sign(area);
                        PlanarFace face = new PlanarFace(new List<IList<XYZ>> { polygon });
                        faces.Add(face.FaceNormal.DotProduct(outward) < 0 ? face.Reversed() : face);
                    }
                }
            }
            if (Math.Abs(endAngle - startAngle - 2 * Math.PI) > 1e-9)
                foreach (double angle in new[] { startAngle, endAngle })
                {
                    PlanarFace cap = new PlanarFace(profiles.Select(l => (IList<XYZ>)l.Select(p => turn(p, angle)).ToList()).ToList());
                    XYZ outward = axis.CrossProduct(radial(cap.Origin)) * (angle == startAngle ? -1 : 1);
                    faces.Add(cap.FaceNormal.DotProduct(outward) < 0 ? cap.Reversed() : cap);
                }
            return new Solid(faces);
        }
    }

    internal static partial class Geometry
    {
        // the common point of two segments, or null
        internal static XYZ SegmentsCrossing(XYZ p0, XYZ p1, XYZ q0, XYZ q1)
        {
            XYZ d1 = p1 - p0, d2 = q1 - q0, r = p0 - q0;
            double a = d1.DotProduct(d1), e = d2.DotProduct(d2), b = d1.DotProduct(d2), c = d1.DotProduct(r), f = d2.DotProduct(r);
            double denominator = a * e - b * b;
            if (denominator < 1e-12 * a * e)
                return null;
            double s = (b * f - c * e) / denominator, t = (a * f - b * c) / denominator;
            if (s < -1e-9 || s > 1 + 1e-9 || t < -1e-9 || t > 1 + 1e-9)
                return null;
            XYZ point = p0 + d1 * s;
            return point.DistanceTo(q0 + d2 * t) < 1e-6 ? point : null;
        }
    }

    public partial class SketchPlane : Element
    {
        private Plane m_Plane;
        public static SketchPlane Create(Document document, Plane plane) => document.AddElement(new SketchPlane { m_Plane = plane });
        public Plane GetPlane() => m_Plane;
        public override bool CanBeHidden(View view) => false;
    }

    public partial class View
    {
        public SketchPlane SketchPlane { get; set; }
        internal bool ShowsActiveWorkPlane { get; private set; }
        public void ShowActiveWorkPlane() { ShowsActiveWorkPlane = true; }
    }

    public partial class Element
    {
        internal ElementId GroupId { get; set; } = ElementId.InvalidElementId;
    }

    // a model curve is deleted with its group
    public partial class ModelCurve : Element
    {
        internal Curve GeometryCurve { get; set; }
        internal SketchPlane SketchPlane { get; set; }
        public override GeometryElement get_Geometry(Options options) => new GeometryElement(new GeometryObject[] { GeometryCurve });
        internal override bool IsDependentOn(ElementId id) => id == GroupId;
    }

    public partial class ModelLine : ModelCurve { }

    public partial class ModelArc : ModelCurve { }

    public partial class DirectShape
    {
        internal override bool IsDependentOn(ElementId id) => id == GroupId;
    }

    public partial class GroupType : ElementType
    {
        // a group type's name is unique in its document
        public override string Name
        {
            get => base.Name;
            set
            {
                if (Document != null && Document.AllElements.OfType<GroupType>().Any(t => t != this && t.Name == value))
                    throw new ArgumentException("The name is already in use.", nameof(value));
                base.Name = value;
            }
        }
    }

    public partial class Group : Element
    {
        public GroupType GroupType { get; internal set; }
        public override string Name { get => GroupType.Name; set => GroupType.Name = value; }
    }

    public partial class Document
    {
        public Autodesk.Revit.Creation.Document Create => new Autodesk.Revit.Creation.Document(this);
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public partial class Document
    {
        private readonly DB.Document m_Document;

        internal Document(DB.Document document) { m_Document = document; }

        public ModelCurve NewModelCurve(Curve curve, SketchPlane sketchPlane)
        {
            // The curve is not checked against the sketch plane here, unlike Revit, which throws
            // when the curve does not lie in that plane.
            ModelCurve modelCurve = curve is Arc ? (ModelCurve)new ModelArc() : new ModelLine();
            modelCurve.GeometryCurve = curve;
            modelCurve.SketchPlane = sketchPlane;
            modelCurve.Category = Category.GetCategory(m_Document, BuiltInCategory.OST_Lines);
            return m_Document.AddElement(modelCurve);
        }

        // a group of the elements, of a new group type
        public Group NewGroup(ICollection<ElementId> elementIds)
        {
            if (elementIds.Count == 0)
                throw new ArgumentException("There are no elements to group.", nameof(elementIds));
            GroupType type = m_Document.AddElement(new GroupType { Name = "Группа " + (m_Document.AllElements.OfType<GroupType>().Count() + 1) });
            Group group = m_Document.AddElement(new Group { GroupType = type });
            foreach (ElementId id in elementIds)
                m_Document.GetElement(id).GroupId = group.Id;
            return group;
        }
    }
}
