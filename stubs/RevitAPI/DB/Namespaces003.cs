// Plain stand-in for the Revit API (the host program), not Revit: more namespaces the project's files name in their
// using directives; each holds the plainest type Revit keeps there.
namespace Autodesk.Revit.DB.Electrical
{
    public enum ElectricalSystemType { UndefinedSystemType = 0 }
}

namespace Autodesk.Revit.DB.Analytical
{
    public enum AnalyticalAlignmentMethod { AutoDetect = 0 }
}

namespace Autodesk.Revit.DB.Structure.StructuralSections
{
    public enum StructuralSectionGeneralShape { NotDefined = 0 }
}

namespace Autodesk.Revit.DB.Visual
{
    public enum AssetPropertyType { Unknown = 0 }
}
