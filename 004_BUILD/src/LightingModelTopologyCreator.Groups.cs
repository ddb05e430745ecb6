/*
 * Sorts the analytical shapes that target one view into groups by kind, then rebuilds that view's
 * groups in a single transaction. The transaction removes the view's old groups, creates one
 * stored group per kind and stamps each shape with the id of its group's DataStorage. GetGroupType
 * picks the kind from the shape's object type and its IsExternal flag.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ZenveRix
{
    public partial class LightingModelTopologyCreator
    {
        /// <summary>
        /// Собирает аналитические объекты вида в аналитические группы этого вида (прежние группы вида удаляются)
        /// </summary>
        private void CreateGroups(View analyticalView)
        {
            // An entry is added only when a shape of that kind turns up, so groups with no members
            // are never created.
            Dictionary<AnalyticalGroup, List<ElementId>> groups = new Dictionary<AnalyticalGroup, List<ElementId>>();
            // A null result counts as an empty set: no groups are created, but the view's old
            // groups are still removed below.
            Dictionary<ElementId, DirectShape> objects = AnalyticalObjectsDataBase.GetAnalyticalObjects(m_Document) ?? new Dictionary<ElementId, DirectShape>();
            foreach (DirectShape shape in objects.Values)
            {
                // Shapes that target other views are skipped and keep their current group id.
                if (AnalyticalObjectEntityManager.GetTargetView(shape) != analyticalView.Id)
                    continue;
                AnalyticalGroup group = GetGroupType(shape);
                if (!groups.ContainsKey(group))
                    groups.Add(group, new List<ElementId>());
                groups[group].Add(shape.Id);
            }

            // база групп читается до транзакции: ее первое чтение в сеансе само открывает транзакцию
            AnalyticalGroupsDataBase.GetAnalyticalGroups(m_Document);
            Transaction transaction = new Transaction(m_Document, "ALVIRIA: Создание аналитических групп");
            transaction.Start();
            // Removing before creating means the view ends up with only the groups built in this
            // call.
            AnalyticalGroupManager.RemoveGroups(m_Document, analyticalView.Id);
            foreach (var group in groups)
            {
                DataStorage dataStorage = AnalyticalGroupManager.CreateAnalyticalGroup(m_Document, group.Key, analyticalView.Id, group.Value);
                foreach (ElementId id in group.Value)
                    AnalyticalObjectEntityManager.SetGroupId((DirectShape)m_Document.GetElement(id), dataStorage.Id);
            }
            transaction.Commit();
        }

        /// <summary>
        /// Группа объекта по его типу; окна и двери - наружные, если не отмечены как внутренние
        /// </summary>
        private static AnalyticalGroup GetGroupType(DirectShape shape)
        {
            bool isExternal;
            Dictionary<string, bool> properties = AnalyticalObjectEntityManager.GetBoolProperties(shape);
            // A shape counts as external unless its IsExternal flag is present and false. A window
            // with no properties goes to AG_ExternalWindows; one with IsExternal=false goes to
            // AG_InternalWindows.
            bool external = properties == null || !properties.TryGetValue("IsExternal", out isExternal) || isExternal;
            // Frames share the group of their window or door, and any unlisted type falls to
            // AG_Other.
            switch ((AnalyticalObjectType)AnalyticalObjectEntityManager.GetObjectType(shape))
            {
                case AnalyticalObjectType.AOT_Room: return AnalyticalGroup.AG_Rooms;
                case AnalyticalObjectType.AOT_RoomShell: return AnalyticalGroup.AG_RoomShells;
                case AnalyticalObjectType.AOT_Window:
                case AnalyticalObjectType.AOT_WindowFrame: return external ? AnalyticalGroup.AG_ExternalWindows : AnalyticalGroup.AG_InternalWindows;
                case AnalyticalObjectType.AOT_Door:
                case AnalyticalObjectType.AOT_DoorFrame: return external ? AnalyticalGroup.AG_ExternalDoors : AnalyticalGroup.AG_InternalDoors;
                case AnalyticalObjectType.AOT_Stair: return AnalyticalGroup.AG_Stairs;
                case AnalyticalObjectType.AOT_ExternalShellObject: return AnalyticalGroup.AG_BuildingShells;
                case AnalyticalObjectType.AOT_ShadingObject: return AnalyticalGroup.AG_Buildings;
                default: return AnalyticalGroup.AG_Other;
            }
        }
    }
}
