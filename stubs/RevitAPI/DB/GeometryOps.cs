// Plain stand-in for the Revit API (the host program), not Revit: solids built from given faces, boolean union,
// the plane of a face, and the other geometry kinds the project's files test for.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum TessellatedShapeBuilderTarget { Solid = 1 }

    public enum TessellatedShapeBuilderFallback { Salvage = 2 }

    public enum BooleanOperationsType { Union = 0 }

    public partial class TessellatedFace
    {
        internal readonly List<List<XYZ>> m_Loops;
        internal readonly ElementId m_MaterialId;

        public TessellatedFace(IList<IList<XYZ>> loops, ElementId materialId) { m_Loops = loops.Select(l => l.ToList()).ToList(); m_MaterialId = materialId; }
        public TessellatedFace(IList<XYZ> outerLoop, ElementId materialId) : this(new List<IList<XYZ>> { outerLoop }, materialId) { }
    }

    public partial class TessellatedShapeBuilder
    {
        private List<PlanarFace> m_Faces;
        private TessellatedShapeBuilderResult m_Result;

        public TessellatedShapeBuilderTarget Target { get; set; }
        public TessellatedShapeBuilderFallback Fallback { get; set; }

        public void OpenConnectedFaceSet(bool isSolid) { m_Faces = new List<PlanarFace>(); }
        public bool DoesFaceHaveEnoughLoopsAndVertices(TessellatedFace face) => face.m_Loops.Count > 0 && face.m_Loops.All(l => l.Count >= 3);
        public void AddFace(TessellatedFace face) { m_Faces.Add(new PlanarFace(face.m_Loops.Cast<IList<XYZ>>().ToList()) { MaterialElementId = face.m_MaterialId }); }
        public void CloseConnectedFaceSet() { }

        /// <summary>
        /// Target, Fallback and the isSolid flag are ignored here, and the faces always become one
        /// Solid. In Revit they decide whether a solid, a mesh or nothing is built.
        /// </summary>
        public void Build()
        {
            if (m_Faces == null || m_Faces.Count == 0)
                throw new InvalidOperationException("No faces were given to the builder.");
            m_Result = new TessellatedShapeBuilderResult(new List<GeometryObject> { new Solid(m_Faces) });
        }

        public TessellatedShapeBuilderResult GetBuildResult() => m_Result;
    }

    public partial class TessellatedShapeBuilderResult
    {
        private readonly IList<GeometryObject> m_Objects;
        internal TessellatedShapeBuilderResult(IList<GeometryObject> objects) { m_Objects = objects; }
        public IList<GeometryObject> GetGeometricalObjects() => m_Objects;
    }

    public static partial class BooleanOperationsUtils
    {
        // the union keeps both solids' faces
        public static Solid ExecuteBooleanOperation(Solid solid0, Solid solid1, BooleanOperationsType booleanType)
        {
            // booleanType is ignored and no intersection is computed, so overlapping or shared
            // faces of both solids all stay. Revit computes the true union.
            return new Solid(solid0.m_Faces.Concat(solid1.m_Faces));
        }
    }

    public abstract partial class Face
    {
        public Surface GetSurface() => new Surface(Plane.CreateByNormalAndOrigin(ComputeNormal(new UV(0, 0)), Evaluate(new UV(0, 0))));
    }

    // the plane of a planar face
    public partial class Surface
    {
        private readonly Plane m_Plane;

        internal Surface(Plane plane) { m_Plane = plane; }

        public void Project(XYZ point, out UV uv, out double distance) => m_Plane.Project(point, out uv, out distance);
    }

    public partial class PolyLine : GeometryObject
    {
        private readonly List<XYZ> m_Points = new List<XYZ>();
        public IList<XYZ> GetCoordinates() => m_Points.ToList();
    }

    public partial class Profile : GeometryObject
    {
        public IList<Curve> Curves { get; } = new List<Curve>();
    }

    public partial class MeshTriangle
    {
        private readonly XYZ[] m_Vertices = new XYZ[3];
        public XYZ get_Vertex(int index) => m_Vertices[index];
    }

    public partial class Mesh : GeometryObject
    {
        private readonly List<MeshTriangle> m_Triangles = new List<MeshTriangle>();
        public int NumTriangles => m_Triangles.Count;
        public MeshTriangle get_Triangle(int index) => m_Triangles[index];
    }
}
