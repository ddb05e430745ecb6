// Plain stand-in for the Revit API (the host program), not Revit: namespaces the project's files name in their
// using directives; each holds the plainest type Revit keeps there.
namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural = 0 }
}

namespace Autodesk.Revit.DB.Events
{
    public enum UndoOperation { TransactionCommitted = 0 }
}
