using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using ZenveRix.Analysis;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace ZenveRix
{
    /// <summary>
    /// Класс для создания аналитической модели для освещенности
    /// </summary>
    public partial class LightingModelTopologyCreator
    {
        /// <summary>
        /// Returns true or throws; it never returns false. When the element lacks the parameter, a
        /// Number project parameter is bound to the element's category, and the lookup is repeated
        /// so the new binding is found.
        /// </summary>
        static bool AddNumberProperty(Document document, Element element, string propertyName, double propertyValue)
        {
            try
            {
                var propertyInfo = element.LookupParameter(propertyName);
                if (propertyInfo == null)
                {
                    CreateProjectParameter(document, propertyName, BuiltInParameterGroup.PG_ADSK_MODEL_PROPERTIES, ParameterType.Number, true, new Category[] { element.Category });
                    propertyInfo = element.LookupParameter(propertyName);
                }

                propertyInfo.Set(propertyValue);
            }
            catch (Exception e)
            {
                // Слишком большое значение не нужно скрывать!
                throw e;
            }

            return true;
        }


        /// <summary>
        /// Вспомогательный метод для определения набора категорий (для привязки параметров из общего файла параметров)
        /// </summary>
        /// <param name="document">Проект</param>
        /// <returns></returns>
        static CategorySet AllCategories(Document document)
        {
            CategorySet categorySet = document.Application.Create.NewCategorySet();
            foreach (Category category in document.Settings.Categories)
            {
                // Only categories that allow bound parameters are collected, since Revit rejects a
                // parameter binding to any other category.
                if (category.AllowsBoundParameters)
                    categorySet.Insert(category);
            }

            return categorySet;
        }

        /// <summary>
        /// Перевод футов в метры
        /// </summary>
        /// <param name="value">Значение в футах</param>
        /// <returns>Значение в метрах</returns>
        static double Meters(double value)
        {
            // Revit stores lengths in feet internally; 1 ft gives 0.3048 m.
            return UnitUtils.ConvertFromInternalUnits(value, DisplayUnitType.DUT_METERS);
        }

        /// <summary>
        /// Перевод квадратных футов в квадратные метры
        /// </summary>
        /// <param name="value">Значение в квадратных футах</param>
        /// <returns>Значение в квадратных метрах</returns>
        static double SquareMeters(double value)
        {
            // Revit stores areas in square feet internally; 1 sq ft gives 0.09290304 m².
            return UnitUtils.ConvertFromInternalUnits(value, DisplayUnitType.DUT_SQUARE_METERS);
        }

        /// <summary>
        /// Перевод футов в мм
        /// </summary>
        /// <param name="value">Значение в футах</param>
        /// <returns>Значение в мм</returns>
        static double Millimeters(double value)
        {
            // 1 ft gives 304.8 mm.
            return UnitUtils.ConvertFromInternalUnits(value, DisplayUnitType.DUT_MILLIMETERS);
        }

        /// <summary>
        /// Задание цвета Помещений схемы
        /// </summary>
        /// <param name="R">R</param>
        /// <param name="G">G</param>
        /// <param name="B">B</param>
        /// <param name="A">A</param>
        public void SetRoomsColor(int R, int G, int B, int A)
        {
            // Each channel is cast to byte without a range check, so in an unchecked context
            // out-of-range values wrap: 300 becomes 44 and -1 becomes 255. A is stored unchanged
            // and later used as surface transparency, which Revit accepts only from 0 to 100.
            m_TypeColorsMap[AnalyticalObjectType.AOT_Room] = Tuple.Create(new Color((byte)R, (byte)G, (byte)B), A);
        }

        /// <summary>
        /// Задание цвета Окон схемы
        /// </summary>
        /// <param name="R">R</param>
        /// <param name="G">G</param>
        /// <param name="B">B</param>
        /// <param name="A">A</param>
        public void SetWindowsColor(int R, int G, int B, int A)
        {
            m_TypeColorsMap[AnalyticalObjectType.AOT_Window] = Tuple.Create(new Color((byte)R, (byte)G, (byte)B), A);
        }

        /// <summary>
        /// Задание цвета Дверей схемы
        /// </summary>
        /// <param name="R">R</param>
        /// <param name="G">G</param>
        /// <param name="B">B</param>
        /// <param name="A">A</param>
        public void SetDoorsColor(int R, int G, int B, int A)
        {
            m_TypeColorsMap[AnalyticalObjectType.AOT_Door] = Tuple.Create(new Color((byte)R, (byte)G, (byte)B), A);
        }

        /// <summary>
        /// Задание цвета Лестницы схемы
        /// </summary>
        /// <param name="R">R</param>
        /// <param name="G">G</param>
        /// <param name="B">B</param>
        /// <param name="A">A</param>
        public void SetStairsColor(int R, int G, int B, int A)
        {
            m_TypeColorsMap[AnalyticalObjectType.AOT_Stair] = Tuple.Create(new Color((byte)R, (byte)G, (byte)B), A);
        }

        /// <summary>
        /// Установка списка Помещений
        /// </summary>
        /// <param name="rooms">Список помещений</param>
        public void SetRooms(List<SpatialElement> rooms)
        {
            // The list is kept by reference, so changes the caller makes before Create are seen
            // there. A null list means no rooms are created.
            m_Rooms = rooms;
        }
        /// <summary>
        /// Установка списка Дверей
        /// </summary>
        /// <param name="doors">Список дверей</param>
        public void SetDoors(List<FamilyInstance> doors)
        {
            m_Doors = doors;
        }

        /// <summary>
        /// Установка списка Окон
        /// </summary>
        /// <param name="windows">Список окон</param>
        public void SetWindows(List<FamilyInstance> windows)
        {
            m_Windows = windows;
        }

        /// <summary>
        /// Установка списка Лестниц
        /// </summary>
        /// <param name="stairs">Список лестниц</param>
        public void SetStairs(List<Autodesk.Revit.DB.Architecture.Stairs> stairs)
        {
            m_Stairs = stairs;
        }

        /// <summary>
        /// Установка списка Проемов
        /// </summary>
        /// <param name="externalShellObjects">Словарь "ИД Families" - "Список Reference"</param>
        public void SetExternalShellObjects(Dictionary<ElementId, HashSet<Reference>> externalShellObjects)
        {
            // Create skips keys whose element no longer exists. A null reference set makes the
            // entry count against the forms limit.
            m_ExternalShellObjects = externalShellObjects;
        }

        /// <summary>
        /// Создание аналитической топологии
        /// </summary>
        /// <returns>Аналитический вид</returns>
        public View Create(View parentView, string modelName)
        {
            View3D analyticalView3d = null;

            AnalyticalViewManager.Initialize();
            AnalyticalObjectManager.Initialize();

            // Создание вида
            Transaction tCreateView = new Transaction(m_Document, "ALVIRIA:Создание аналитического вида");
            tCreateView.Start();

            // Numbering starts at 1 when no analytical views are stored; otherwise it is one past
            // their count.
            int numberAV = 1;
            var analyticalViews = AnalyticalViewsDataBase.GetAnalyticalViews(m_Document);
            if (analyticalViews != null)
            {
                numberAV = analyticalViews.Count + 1;
            }

            // Revit does not accept braces in view names, and the default 3D view is named "{3D}",
            // so braces become parentheses. Example: model "A" of type AMT_SpacePlaning, parent
            // view "{3D}" and two stored analytical views give "A(ОПМ)-(3D)-3".
            var viewName = parentView.Name.Replace('{', '(').Replace('}', ')');
            if (m_Type == AnalyticalModelType.AMT_SpacePlaning)
            {
                modelName = modelName + string.Format("({0})", "ОПМ");
            }
            else if (m_Type == AnalyticalModelType.AMT_UrbanPlaning)
            {
                modelName = modelName + string.Format("({0})", "ГМ");
            }
            string NameAV = $"{modelName}-{viewName}-{numberAV}";
            analyticalView3d = AnalyticalViewManager.CreateAnalyticalView3d(m_Document, parentView, NameAV);
            AnalyticalViewEntityManager.SetModelTypeProperty(analyticalView3d, (int)m_Type);
            tCreateView.Commit();
            if (analyticalView3d == null)
            {
                return null;
            }

            // Glass and panel geometry is read before the object transaction starts, since reading
            // geometry needs no open transaction. Only instances whose category is exactly Windows
            // (or Doors below) are kept. Dictionary.Add throws if the same instance object appears
            // twice.
            Dictionary<FamilyInstance, List<GeometryObject>> Glasses = new Dictionary<FamilyInstance, List<GeometryObject>>();
            if (m_Windows != null)
            {
                foreach (FamilyInstance FI in m_Windows)
                {
                    if (FI.Category == null) continue;
                    if (FI.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
                        Glasses.Add(FI, GeometryAnalyzer.GetGlassGeometryFromWindow(m_Document, FI));
                }
            }

            Dictionary<FamilyInstance, List<GeometryObject>> Panels = new Dictionary<FamilyInstance, List<GeometryObject>>();
            if (m_Doors != null)
            {
                foreach (FamilyInstance FI in m_Doors)
                {
                    if (FI.Category == null) continue;
                    if (FI.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
                        Panels.Add(FI, GeometryAnalyzer.GetPanelGeometryFromDoor(m_Document, FI));
                }
            }

            // Создание объектов
            Transaction tCreateObjects = new Transaction(m_Document, "ALVIRIA: Создание аналитических объектов");
            tCreateObjects.Start();

            // Rooms
            if (m_Rooms != null)
            {
                foreach (var room in m_Rooms)
                {
                    // A limit of zero or less means no cap. Otherwise the loop stops once
                    // RoomsCount reaches the limit.
                    if (m_MaxRoomsCount > 0)
                        if (RoomsCount >= m_MaxRoomsCount) break;

                    CreateAnalyticalRoom(room, analyticalView3d);
                }
            }

            // DrawDoors
            if (Panels.Count > 0)
            {
                foreach (var panel in Panels)
                {
                    if (m_MaxDoorsCount > 0)
                        if (DoorsCount >= m_MaxDoorsCount) break;

                    List<GeometryObject> geom = panel.Value;
                    FamilyInstance instance = panel.Key;
                    CreateAnalyticalDoor(instance, geom, analyticalView3d);
                }
            }

            if (Glasses.Count > 0)
            {
                foreach (var glass in Glasses)
                {
                    if (m_MaxWindowsCount > 0)
                        if (WindowsCount >= m_MaxWindowsCount) break;

                    List<GeometryObject> geom = glass.Value;
                    FamilyInstance instance = glass.Key;
                    CreateAnalyticalWindow(instance, geom, analyticalView3d);
                }
            }

            // Lestnica
            if (m_Stairs != null)
            {
                foreach (var stair in m_Stairs)
                {
                    if (stair.Category == null) continue;
                    if (stair.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Stairs)
                        CreateAnalyticalStair(stair, analyticalView3d);
                }
            }

            // Проем
            if (m_ExternalShellObjects != null)
            {
                foreach (var familyId in m_ExternalShellObjects)
                {
                    // A failure on one entry skips only that entry. The other entries are still
                    // created in the same transaction.
                    try
                    {
                        var element = m_Document.GetElement(familyId.Key);
                        if (element == null)
                            continue;
                        // Entries with a null reference set count against the forms limit, and the
                        // others against the shell-objects limit. Reaching one limit skips only
                        // that kind, and the loop goes on with the other.
                        if (familyId.Value == null)
                        {
                            if (m_MaxFormsCount > 0 && FormsCount >= m_MaxFormsCount)
                                continue;
                        }
                        if (familyId.Value != null)
                        {
                            if (m_MaxShellObjectsCount > 0 && ShellObjectsCount >= m_MaxShellObjectsCount)
                                continue;
                        }

                        CreateAnalyticalExternalShellObject(element, familyId.Value, analyticalView3d);
                    }
                    catch (Exception e)
                    {

                    }
                }
            }

            tCreateObjects.Commit();

            Transaction EditModel = new Transaction(m_Document, "ALVIRIA: Создание аналитических объектов");
            EditModel.Start();

            // Прячем геометрию
            List<ElementId> elementIds = new List<ElementId>();
            using (var collector = new FilteredElementCollector(m_Document, analyticalView3d.Id))
            {
                foreach (Element elem in collector.WhereElementIsNotElementType().ToElements())
                {
                    // Everything that is not exactly a DirectShape is hidden, so the view shows
                    // only the analytical model. The test is on the exact type, so subclasses also
                    // land in this branch.
                    if (elem.GetType() != typeof(DirectShape))
                    {
                        if (elem.CanBeHidden(analyticalView3d))
                            elementIds.Add(elem.Id);
                    }
                    else
                    {
                        DirectShape directShape = (DirectShape)elem;

                        string resultString = string.Empty;
                        int type = AnalyticalObjectEntityManager.GetObjectType(directShape);
                        if (type == (int)AnalyticalObjectType.AOT_Room)
                            resultString = "Помещения";
                        else if (type == (int)AnalyticalObjectType.AOT_RoomShell)
                            resultString = "Оболочка помещения";
                        else if (type == (int)AnalyticalObjectType.AOT_Door)
                            resultString = "Двери";
                        else if (type == (int)AnalyticalObjectType.AOT_Opening)
                            resultString = "Проем";
                        else if (type == (int)AnalyticalObjectType.AOT_Stair)
                            resultString = "Лестница";
                        else if (type == (int)AnalyticalObjectType.AOT_Window)
                            resultString = "Окно";
                        else if (type == (int)AnalyticalObjectType.AOT_ExternalShellObject)
                            resultString = "Оболочка зданий";
                        else if (type == (int)AnalyticalObjectType.AOT_ShadingObject)
                            resultString = "Оболочка форм";

                        // Each shape gets its type label and default reflection values: 0.5
                        // diffuse and 0 direct. The number parameters are created on the first
                        // shape that lacks them.
                        AddTextProperty(m_Document, directShape, ObjectTypeParameterName, resultString);
                        AddNumberProperty(m_Document, directShape, DiffuseReflectionParameterName, 0.5);
                        AddNumberProperty(m_Document, directShape, DirectReflectionParameterName, 0);

                        // Shapes made for another analytical view also appear in this collector,
                        // so they are hidden here. Only shapes that target this view get a
                        // material.
                        if (AnalyticalObjectEntityManager.GetTargetView(directShape) != analyticalView3d.Id)
                        {
                            if (elem.CanBeHidden(analyticalView3d))
                                elementIds.Add(elem.Id);
                        }
                        else
                        {
                            ApplyMaterial(elem);
                        }
                    }
                }
            }

            // HideElements throws on an empty collection, hence the count check.
            if (elementIds.Count > 0)
            {
                analyticalView3d.HideElements(elementIds);
            }

            // Прячем элемент
            using (var collector = new FilteredElementCollector(m_Document))
            {
                // This pass walks every view in the document, not only analytical ones. If the
                // view-scoped collector rejects a view, the inner block throws and that view is
                // skipped.
                foreach (View view in collector.WhereElementIsNotElementType().OfClass(typeof(View)).ToElements())
                {
                    // The same list is reused for each view, so it must be cleared before that
                    // view is scanned.
                    elementIds.Clear();

                    try
                    {
                        using (var collector2 = new FilteredElementCollector(m_Document, view.Id))
                        {
                            foreach (Element elem in collector2.WhereElementIsNotElementType().OfClass(typeof(DirectShape)).ToElements())
                            {
                                if (elem.GetType() == typeof(DirectShape))
                                {
                                    ElementId id = AnalyticalObjectEntityManager.GetTargetView((DirectShape)elem);
                                    // A shape with no target view stays visible in every view. A
                                    // shape with a target view is hidden in all other views, so it
                                    // shows only in the view it was made for.
                                    if (id != ElementId.InvalidElementId && id != view.Id)
                                    {
                                        if (elem.CanBeHidden(view))
                                            elementIds.Add(elem.Id);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    // HideElements throws on an empty collection, hence the count check.
                    if (elementIds.Count > 0)
                    {
                        view.HideElements(elementIds);
                    }
                }
            }

            EditModel.Commit();

            //создаем группы
            CreateGroups(analyticalView3d);

            return analyticalView3d;
        }
    }
}
