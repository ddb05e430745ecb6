using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

internal partial class Module1
{
internal static bool mAutoActivationEnabled;

internal static double hypot(double x, double y)
{
return Math.Sqrt(x * x + y * y);
}

// цилиндрический маркер оси: круг радиуса radius в точке, вытянутый на length по направлению
internal static Solid Extrusion(XYZ point, XYZ direction, double radius, double length)
{
XYZ normal = direction.Normalize();
Plane plane = Plane.CreateByNormalAndOrigin(normal, point);
CurveLoop loop = new CurveLoop();
loop.Append(Arc.Create(plane, radius, 0.0, Math.PI));
loop.Append(Arc.Create(plane, radius, Math.PI, 2.0 * Math.PI));
return CreateExtrusionSolid(new List<CurveLoop> { loop }, normal, length);
}
}
