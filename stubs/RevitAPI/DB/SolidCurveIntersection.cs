// Plain stand-in for the Revit API (the host program), not Revit: the intersection of a solid with a line segment.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum SolidCurveIntersectionMode { CurveSegmentsInside = 0, CurveSegmentsOutside = 1 }

    public partial class SolidCurveIntersectionOptions
    {
        public SolidCurveIntersectionMode ResultType { get; set; } = SolidCurveIntersectionMode.CurveSegmentsInside;
    }

    public partial class SolidCurveIntersection
    {
        private readonly List<Curve> m_Segments;

        internal SolidCurveIntersection(List<Curve> segments) { m_Segments = segments; }

        public int SegmentCount => m_Segments.Count;
        public Curve GetCurveSegment(int index) => m_Segments[index];
    }

    public partial class Solid
    {
        // the curve is taken as the segment between its ends: cut where it crosses the faces,
        // the pieces kept whose middle is inside (or outside) the solid
        public SolidCurveIntersection IntersectWithCurve(Curve curve, SolidCurveIntersectionOptions options)
        {
            XYZ a = curve.GetEndPoint(0), d = curve.GetEndPoint(1) - a;
            List<double> cuts = new List<double> { 0, 1 };
            foreach (PlanarFace face in m_Faces)
            {
                double along = d.DotProduct(face.FaceNormal);
                if (Math.Abs(along) < 1e-12)
                    continue;
                double t = (face.Origin - a).DotProduct(face.FaceNormal) / along;
                if (t > 0 && t < 1 && face.IsInside(face.Project2D(a + d * t)))
                    cuts.Add(t);
            }
            cuts.Sort();
            bool inside = options.ResultType == SolidCurveIntersectionMode.CurveSegmentsInside;
            List<Curve> segments = new List<Curve>();
            for (int i = 0; i + 1 < cuts.Count; i++)
            {
                XYZ start = a + d * cuts[i], end = a + d * cuts[i + 1];
                if (start.DistanceTo(end) < 1e-9 || ContainsPoint(a + d * ((cuts[i] + cuts[i + 1]) / 2)) != inside)
                    continue;
                if (segments.Count > 0 && segments.Last().GetEndPoint(1).IsAlmostEqualTo(start))
                {
                    start = segments.Last().GetEndPoint(0);
                    segments.RemoveAt(segments.Count - 1);
                }
                // Each piece is returned as a bound line, even when the given curve is an arc;
                // Revit returns pieces of the given curve itself.
                segments.Add(Line.CreateBound(start, end));
            }
            return new SolidCurveIntersection(segments);
        }

        // the winding number: the faces' solid angles seen from the point, summed
        internal bool ContainsPoint(XYZ point)
        {
            double sum = 0;
            foreach (PlanarFace face in m_Faces)
                foreach (List<XYZ> loop in face.m_Loops)
                    for (int i = 1; i + 1 < loop.Count; i++)
                    {
                        XYZ p = loop[0] - point, q = loop[i] - point, r = loop[i + 1] - point;
                        double lp = p.GetLength(), lq = q.GetLength(), lr = r.GetLength();
                        sum += 2 * Math.Atan2(p.TripleProduct(q, r), lp * lq * lr + p.DotProduct(q) * lr + p.DotProduct(r) * lq + q.DotProduct(r) * lp);
                    }
            return Math.Abs(sum) > 2 * Math.PI;
        }
    }
}
