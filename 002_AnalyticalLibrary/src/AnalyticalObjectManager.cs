/*
 * Creates analytical objects as Generic Model DirectShapes, tags each one with a parent, a type
 * and a target view through AnalyticalObjectEntityManager, and registers it in
 * AnalyticalObjectsDataBase. Initialize must run first, or creation returns null.
 */
using System;
using Autodesk.Revit.DB;

namespace ZenveRix
{
    public class AnalyticalObjectManager
    {
        /// <summary>
        /// Null until Initialize runs. CreateAnalyticalObject uses this null to detect that it has
        /// not been initialized.
        /// </summary>
        private static ElementId s_AnalyticalObjectsCategory = null;

        /// <summary>
        /// Builds or finds the storage schema before the category is set, so the entity calls made
        /// later have a schema to work with.
        /// </summary>
        public static bool Initialize()
        {
            AnalyticalObjectEntityManager.Initialize();

            // Use the generic model category for analytical elements
            s_AnalyticalObjectsCategory = new ElementId(BuiltInCategory.OST_GenericModel);

            return true;
        }

        /// <summary>
        /// Returns the new shape, or null when uninitialized or on any exception. A null
        /// parentElement or targetView throws when its Id is read, ends in the catch, and also
        /// returns null.
        /// </summary>
        public static DirectShape CreateAnalyticalObject(Document document, Element parentElement, AnalyticalObjectType analyticalObjectType, View targetView)
        {
            DirectShape directShape = null;

            if (s_AnalyticalObjectsCategory == null)
                return null;

            try
            {
                // Create an empty direct shape
                directShape = DirectShape.CreateElement(document, s_AnalyticalObjectsCategory);
                ElementId targetViewId = targetView.Id;
                ElementId parentId = parentElement.Id;
                AnalyticalObjectEntityManager.CreateEntity(directShape, parentId, (int)analyticalObjectType, targetViewId);
                // Add the analtytical object to the analytical elements data base
                AnalyticalObjectsDataBase.Add(document, directShape);

                return directShape;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
