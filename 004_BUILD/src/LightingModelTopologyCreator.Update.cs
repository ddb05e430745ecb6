/*
 * Rebuilds the analytical model shown on one analytical view in three transactions. The first
 * deletes analytical objects aimed at that view, and the second creates new ones for the stored
 * rooms, doors, windows, stairs and external shell objects. Window glass and door panel geometry
 * is gathered between these two transactions, because GeometryAnalyzer opens family documents to
 * get it. The last transaction writes the object type label and fixed reflection values onto each
 * DirectShape in the view, applies materials to those that belong to it and hides everything else.
 * Floor groups are built only after that commit.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;
using ZenveRix.Analysis;
using System;
using System.Collections.Generic;


namespace ZenveRix
{
    /// <summary>
    /// Класс, отвечающий за создание топологии
    /// </summary>

    public partial class LightingModelTopologyCreator
    {
        /// <summary>
        /// Параметр, отвечающий за тип объекта
        /// </summary>

        public static string ObjectTypeParameterName = "СитисСолярис.Тип объекта";

        /// <summary>
        /// Параметр, отвечающий за диффуузное отражение (от 0 до 1) в соответствии с https://help.autodesk.com/view/RVT/2021/RUS/?guid=GUID-8BA3AA25-ECDB-4BD0-A82E-61AA5F04D298
        /// </summary>

        public static string DiffuseReflectionParameterName = "СитисСолярис.Диффузное отражение";

        /// <summary>
        /// Параметр, отвечающий за направленное отражение (от 0 до 1)
        /// </summary>

        public static string DirectReflectionParameterName = "СитисСолярис.Направленное отражение";




        /// <summary>
        /// Функция обновления аналитической модели, выполняем все действия внутри транзакции
        /// создаем аналитические объекты
        /// </summary>

        public void Update(View analyticalView)
        {
            // Both managers are initialized before the null check, so this happens even when no
            // view is passed and nothing else runs.
            AnalyticalViewManager.Initialize();
            AnalyticalObjectManager.Initialize();

            // если выбран вид

            if (analyticalView != null)
            {
                // документ в котором находится вид

                Document document = m_Document;

                // получаем ID вида

                ElementId viewID = AnalyticalViewEntityManager.GetParentViewId(analyticalView);

                // если вид в модели

                if (document.GetElement(viewID) != null)
                {
                    // список для хранения аналитических объектов для удаления

                    List<ElementId> analyticalObjectsForRemove = new List<ElementId>();

                    //собираем удаляемые геометрические объекты аналитической модели на данном виде

                    foreach (var el in AnalyticalObjectsDataBase.GetAnalyticalObjects(m_Document))
                    {
                        // Only objects whose target view is this analytical view are removed;
                        // objects created for other analytical views stay in the database.
                        if (AnalyticalObjectEntityManager.GetTargetView(el.Value) == analyticalView.Id)
                        {
                            //удаляем только на этом виде
                            analyticalObjectsForRemove.Add(el.Key);
                        }
                    }

                    // начинаем транзакцию

                    Transaction analyticalTransaction = new Transaction(m_Document, "BRIRATIA:Очистка модели");
                    // Deletion gets its own transaction and is committed before window and door
                    // geometry is gathered, since that step needs no open transaction.
                    analyticalTransaction.Start();

                    // удаляем все элементы

                    foreach (var i in analyticalObjectsForRemove)
                    {
                        // The IDs were gathered first and are removed here, so the collection
                        // returned by GetAnalyticalObjects is not altered while it is being
                        // enumerated.
                        AnalyticalObjectsDataBase.Remove(m_Document, i);
                    }

                    analyticalTransaction.Commit();

                    // обнуляем базовые точки расположения объектов

                    RoomsCount = 0;
                    DoorsCount = 0;
                    WindowsCount = 0;
                    ShellObjectsCount = 0;
                    FormsCount = 0;

                    // геометрия окон

                    Dictionary<FamilyInstance, List<GeometryObject>> glasses = new Dictionary<FamilyInstance, List<GeometryObject>>();

                    // заполняем геометрию окон

                    if (m_Windows != null)
                    {
                        // GetGlassGeometryFromWindow calls EditFamily, which Revit does not allow
                        // while a transaction is open in the document. That is why this runs after
                        // the cleanup commit and before the creation transaction starts. The
                        // result is null when no project material matches the family's glass
                        // materials by name, and that null is still stored.
                        foreach (var window in m_Windows)
                        {
                            // Dictionary.Add throws on a repeated key, so each window may appear
                            // in m_Windows only once; the same holds for doors below.
                            if (window.Category != null && window.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
                            {
                                // добавляем окно только если оно не экземпляр семейства проемов

                                glasses.Add(window, GeometryAnalyzer.GetGlassGeometryFromWindow(m_Document, window));
                            }
                        }
                    }

                    // геометрия двери

                    Dictionary<FamilyInstance, List<GeometryObject>> panels = new Dictionary<FamilyInstance, List<GeometryObject>>();

                    // заполняем геометрию дверей

                    if (m_Doors != null)
                    {
                        foreach (var door in m_Doors)
                        {
                            // The panel geometry comes back already transformed by the door's
                            // total transform, so it is placed where the door instance stands
                            // rather than in family coordinates.
                            if (door.Category != null && door.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
                            {
                                // добавляем дверь только если она не экземпляр семейства проемов

                                panels.Add(door, GeometryAnalyzer.GetPanelGeometryFromDoor(m_Document, door));
                            }
                        }
                    }

                    // начинаем транзакцию

                    Transaction analyticalModelTransaction = new Transaction(m_Document, "ALVIRIA: Создание аналитических объектов");
                    analyticalModelTransaction.Start();

                    // если есть помещения

                    if (m_Rooms != null)
                    {
                        // создаем аналитические представления для всех помещений

                        foreach (var room in m_Rooms)
                        {
                            // Rooms are created first, then doors, windows, stairs and shell
                            // objects, all inside one transaction that commits as a whole.
                            CreateAnalyticalRoom(room, analyticalView);
                        }
                    }

                    // если есть двери

                    if (panels.Count > 0)
                    {
                        foreach (var panelData in panels)
                        {
                            List<GeometryObject> panel = panelData.Value;
                            FamilyInstance door = panelData.Key;
                            // Every door that passed the category check is passed on, even when
                            // its panel list is empty because the family has no solid in the panel
                            // category.
                            CreateAnalyticalDoor(door, panel, analyticalView);
                        }
                    }

                    // если есть окна

                    if (glasses.Count > 0)
                    {
                        foreach (var glassData in glasses)
                        {
                            List<GeometryObject> glass = glassData.Value;
                            FamilyInstance window = glassData.Key;
                            CreateAnalyticalWindow(window, glass, analyticalView);
                        }
                    }

                    // создаем аналитические представления для всех лестниц

                    if (m_Stairs != null)
                    {
                        // создаем аналитические представления для всех лестнц

                        foreach (var stair in m_Stairs)
                        {
                            if (stair.Category != null && stair.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Stairs)
                            {
                                CreateAnalyticalStair(stair, analyticalView);
                            }
                        }
                    }

                    // создаем объект оболочки

                    if (m_ExternalShellObjects != null)
                    {
                        foreach (var el in m_ExternalShellObjects)
                        {
                            try
                            {
                                // Keys are element IDs. An ID whose element no longer exists
                                // yields null and is skipped, and an exception while creating one
                                // shell object moves on to the next without cancelling the
                                // transaction.
                                Element e = m_Document.GetElement(el.Key);

                                if (e == null)
                                {
                                    continue;
                                }

                                CreateAnalyticalExternalShellObject(e, el.Value, analyticalView);

                            }
                            catch (Exception ex) { }

                        }
                    }

                    analyticalModelTransaction.Commit();

                    // начинаем транзакцию

                    Transaction subAnalyticalModelTransaction = new Transaction(m_Document, "ALVIRIA: Создание аналитических объектов");
                    subAnalyticalModelTransaction.Start();

                    //Проходимся по всем DirectShape на виде аналитической модели и в зависимости от типа проставляем параметр "СитисСолярис.Тип объекта"

                    List<ElementId> elements = new List<ElementId>();

                    // Elements in the analytical view that are not DirectShapes and can be hidden
                    // are queued for hiding, so only analytical objects remain shown in it.
                    foreach (Element element in new FilteredElementCollector(m_Document, analyticalView.Id).WhereElementIsNotElementType().ToElements())
                    {
                        // This is an exact type comparison, so only objects whose runtime type is
                        // DirectShape itself are treated as analytical objects.
                        if (element.GetType() != typeof(DirectShape))
                        {
                            if (element.CanBeHidden(analyticalView))
                            {
                                elements.Add(element.Id);
                            }
                            continue;
                        }

                        DirectShape ds = (DirectShape)element;
                        //определяем тип объекта согласно принятой типизации, записываем его в строку
                        int analyticalType = AnalyticalObjectEntityManager.GetObjectType(ds);
                        // A type code that matches none of the branches below leaves the label
                        // empty, and that empty string is still written.
                        string objectType = string.Empty;
                        if (analyticalType == (int)AnalyticalObjectType.AOT_Room)
                        {
                            objectType = "Помещения";
                        }
                        else if (analyticalType == (int)AnalyticalObjectType.AOT_RoomShell)
                        {
                            objectType = "Оболочка помещения";
                        }
                        else if (analyticalType == (int)AnalyticalObjectType.AOT_Door)
                        {
                            objectType = "Двери";
                        }
                        else if (analyticalType == (int)AnalyticalObjectType.AOT_Opening)
                        {
                            objectType = "Проем";
                        }
                        else if (analyticalType == (int)AnalyticalObjectType.AOT_Stair)
                        {
                            objectType = "Лестница";
                        }
                        else if (analyticalType == (int)AnalyticalObjectType.AOT_Window)
                        {
                            objectType = "Окно";
                        }
                        else if (analyticalType == (int)AnalyticalObjectType.AOT_ExternalShellObject)
                        {
                            objectType = "Оболочка зданий";
                        }
                        else if (analyticalType == (int)AnalyticalObjectType.AOT_ShadingObject)
                        {
                            objectType = "Оболочка форм";
                        }

                        // записываем типы объекта

                        AddTextProperty(m_Document, ds, ObjectTypeParameterName, objectType);
                        // Every DirectShape in the view gets diffuse reflection 0.5 and direct
                        // reflection 0, whatever its type. These values are written before the
                        // target view check, so objects hidden afterwards also receive them.
                        AddNumberProperty(m_Document, ds, DiffuseReflectionParameterName, 0.5);
                        AddNumberProperty(m_Document, ds, DirectReflectionParameterName, 0);

                        //если созданный объект не относится к текущему виду аналитической модели - скрываем этот объект

                        if (AnalyticalObjectEntityManager.GetTargetView(ds) != analyticalView.Id)
                        {
                            if (element.CanBeHidden(analyticalView))
                            {
                                elements.Add(element.Id);
                            }
                            continue;
                        }

                        // Materials are applied only to objects created for this analytical view.
                        ApplyMaterial(element);
                    }

                    // HideElements is called only with a non-empty list; the same list is then
                    // reused and cleared for each view below.
                    if (elements.Count > 0)
                    {
                        // скрываем элементы

                        analyticalView.HideElements(elements);
                    }

                    //Проходимся по всем видам и скрываем не относящиеся к текущему виду объекты

                    foreach (View view in new FilteredElementCollector(m_Document).WhereElementIsNotElementType().OfClass(typeof(View)))
                    {
                        // Cleared for each view so that one view never receives IDs collected for
                        // another, including those just hidden in the analytical view.
                        elements.Clear();
                        // If enumerating a view throws, that view is skipped and nothing is hidden
                        // in it.
                        try
                        {
                            foreach (Element element in new FilteredElementCollector(m_Document, view.Id).WhereElementIsNotElementType().OfClass(typeof(DirectShape)))
                            {
                                if (element.GetType() != typeof(DirectShape))
                                {
                                    continue;
                                }

                                ElementId targetView = AnalyticalObjectEntityManager.GetTargetView(element as DirectShape);

                                // DirectShapes without a recorded target view are left visible in
                                // every view.
                                if (targetView == ElementId.InvalidElementId)
                                {
                                    continue;
                                }

                                if (targetView == view.Id)
                                {
                                    continue;
                                }

                                // A DirectShape is hidden in each view other than the one it was
                                // created for, so every analytical view shows only its own
                                // objects.
                                if (element.CanBeHidden(view))
                                {
                                    elements.Add(element.Id);
                                }
                            }
                        }
                        catch (Exception ex) { continue; }

                        if (elements.Count > 0)
                        {
                            // скрываем элементы

                            view.HideElements(elements);
                        }
                    }

                    // The commit comes before CreateGroups, which runs outside these transactions.
                    subAnalyticalModelTransaction.Commit();

                    // создаем группы этажей из зон помещений по номерам

                    CreateGroups(analyticalView);
                }
            }
        }
    }
}
