using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ZenveRix.Analysis
{
    /// <summary>
    /// Класс, предназначенный для создания элемента данных, описывающего геометрию
    /// </summary>

    public class GeometryAnalyzer
    {
        /// <summary>
        /// Категория элементов стекла в семействе окна
        /// </summary>

        private const int WindowGlassCategoryId = -2000016;

        /// <summary>
        /// Категория элементов полотна в семействе двери
        /// </summary>

        private const int DoorPanelCategoryId = -2000025;

        /// <summary>
        /// Получение геометрии стекла окна без элемента данных
        /// </summary>

        public static List<GeometryObject> GetGlassGeometryFromWindow(Document document, FamilyInstance window)
        {
            // если запрошено окно

            if (window.Category != null && window.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
            {
                // параметры геометрии

                Options options = new Options();

                //собираем геометрию окна

                List<GeometryObject> result = new List<GeometryObject>();

                // ID материалов

                List<ElementId> materialIDs = new List<ElementId>();

                // семейство окна

                Family family = window.Symbol.Family;

                // заполняем геометрию

                Document familyDocument = document.EditFamily(family);
                foreach (Element familyElement in new FilteredElementCollector(familyDocument).
                    OfCategory((BuiltInCategory)WindowGlassCategoryId).ToElements())
                {
                    foreach (GeometryObject geometryObject in familyElement.get_Geometry(options))
                    {
                        if (geometryObject.GetType() == typeof(Solid))
                        {
                            // получаем все материалы стекла, у которого тип объекта устанавливается обязательно как "Стекло"

                            foreach (Face face in ((Solid)geometryObject).Faces)
                            {
                                if (face != null)
                                {
                                    // получаем ID материала

                                    ElementId materialID = face.MaterialElementId;

                                    // проверяем, есть ли материал в коллекции

                                    if (materialID != ElementId.InvalidElementId)
                                    {
                                        if (!materialIDs.Contains(materialID))
                                        {
                                            // запоминаем ID материала для будущего сравнения, так как на 1 объекте может быть несколько лицевых сторон с разными материалами

                                            materialIDs.Add(materialID);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // у материалов семейства в проекте другие ID: берем материалы проекта с теми же именами; документ семейства закрываем

                materialIDs = new FilteredElementCollector(document).OfClass(typeof(Material)).
                    Where(material => materialIDs.Any(id => familyDocument.GetElement(id).Name == material.Name)).Select(material => material.Id).ToList();
                familyDocument.Close(false);

                // если нет материалов

                if (materialIDs.Count <= 0)
                {
                    return null;
                }

                // собираем геометрию стекла

                foreach (GeometryObject geometryObject in window.get_Geometry(options))
                {
                    // если экземпляр геометрии - полигон

                    if (geometryObject.GetType() == typeof(GeometryInstance))
                    {
                        foreach (GeometryObject innerGeometryObject in ((GeometryInstance)geometryObject).GetInstanceGeometry())
                        {
                            // если объект - полигон

                            if (innerGeometryObject.GetType() == typeof(Solid))
                            {
                                foreach (Face face in ((Solid)innerGeometryObject).Faces)
                                {
                                    // если найден материал

                                    if (materialIDs.Contains(face.MaterialElementId))
                                    {
                                        // сохраняем объект

                                        result.Add(innerGeometryObject);
                                        break;
                                    }
                                }
                            }
                        }
                        continue;
                    }

                    // если объект - полигон

                    if (geometryObject.GetType() == typeof(Solid))
                    {
                        // перебираем лицевые стороны

                        foreach (Face face in ((Solid)geometryObject).Faces)
                        {
                            // если найден материал

                            if (materialIDs.Contains(face.MaterialElementId))
                            {
                                // сохраняем объект

                                result.Add(geometryObject);
                                break;
                            }
                        }
                    }
                }

                // возвращаем форму

                return result;
            }

            return null;
        }

        /// <summary>
        /// Получение геометрии двери без элемента данных
        /// </summary>

        public static List<GeometryObject> GetPanelGeometryFromDoor(Document document, FamilyInstance door)
        {
            if (door.Category != null && door.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
            {
                // список для хранения геометрии

                List<GeometryObject> appropriatedGeometry = new List<GeometryObject>();

                // параметры геометрии

                Options options = new Options();

                // семейство двери

                Family family = door.Symbol.Family;

                // составляем список геометрии панели двери

                Document familyDocument = document.EditFamily(family);
                foreach (Element familyElement in new FilteredElementCollector(familyDocument).
                    OfCategory((BuiltInCategory)DoorPanelCategoryId).ToElements())
                {
                    foreach (GeometryObject geometryObject in familyElement.get_Geometry(options))
                    {
                        if (geometryObject.GetType() == typeof(Solid))
                        {
                            // добавляем геометрию в список

                            appropriatedGeometry.Add(SolidUtils.CreateTransformed((Solid)geometryObject, door.GetTotalTransform()));
                        }
                    }
                }
                familyDocument.Close(false);     // документ семейства, открытый для чтения, - без сохранения

                // возвращаем список

                return appropriatedGeometry;
            }

            return null;
        }
    }
}
