/*
 * Manages analytical groups as whole DataStorage elements. It filters the per-document registry
 * kept by AnalyticalGroupsDataBase by the target view stored in each element's entity, removes the
 * matches, and creates new groups. Creation builds the element, attaches the entity through
 * AnalyticalGroupEntityManager.CreateEntity and only then registers it, deleting the element again
 * if the entity could not be attached.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;

namespace ZenveRix
{
    public class AnalyticalGroupManager
    {
        /// <summary>
        /// Returns false only when the document has no registry. With no matching groups it returns
        /// true; otherwise it returns true only if every Remove call succeeds, since each result is
        /// ANDed into removed. Matches are gathered into a separate list first, so the loop over
        /// the registry's dictionary ends before Remove runs.
        /// </summary>
        public static bool RemoveGroups(Document document, ElementId targetViewId)
        {
            Dictionary<ElementId, DataStorage> analyticalGroupsDataBase = AnalyticalGroupsDataBase.GetAnalyticalGroups(document);
            if (analyticalGroupsDataBase != null)
            {
                List<DataStorage> dataStorageElements = new List<DataStorage>();
                foreach (var dataStoragePair in analyticalGroupsDataBase)
                {
                    // ElementId equality compares the id values; elements without a valid entity
                    // read as InvalidElementId, so they match only when that is the requested
                    // view.
                    if (AnalyticalGroupEntityManager.GetTargetView(dataStoragePair.Value) == targetViewId)
                    {
                        dataStorageElements.Add(dataStoragePair.Value);
                    }
                }

                bool removed = true;
                foreach (var dataStorage in dataStorageElements)
                {
                    removed &= AnalyticalGroupsDataBase.Remove(document, dataStorage.Id);
                }
                return removed;
            }
            return false;
        }

        /// <summary>
        /// Same filter as RemoveGroups; null means the document has no registry, while an empty
        /// list means it has one but no group targets the view.
        /// </summary>
        public static List<DataStorage> GetAnalyticalGroups(Document document, ElementId targetViewId)
        {
            Dictionary<ElementId, DataStorage> analyticalGroupsDataBase = AnalyticalGroupsDataBase.GetAnalyticalGroups(document);
            if (analyticalGroupsDataBase != null)
            {
                List<DataStorage> dataStorageElements = new List<DataStorage>();
                foreach (var dataStoragePair in analyticalGroupsDataBase)
                {
                    if (AnalyticalGroupEntityManager.GetTargetView(dataStoragePair.Value) == targetViewId)
                    {
                        dataStorageElements.Add(dataStoragePair.Value);
                    }
                }
                return dataStorageElements;
            }
            return null;
        }

        /// <summary>
        /// Needs an open transaction, because DataStorage.Create and Delete change the document.
        /// When CreateEntity returns false, for example for AG_None, the new element is deleted so
        /// that no DataStorage without group data remains, and null is returned; exceptions are
        /// rethrown unchanged.
        /// </summary>
        public static DataStorage CreateAnalyticalGroup(Document document, AnalyticalGroup analyticalGroupType, ElementId targetViewId, List<ElementId> members)
        {
            try
            {
                DataStorage newDataStorageElement = DataStorage.Create(document);

                if (!AnalyticalGroupEntityManager.CreateEntity(newDataStorageElement, analyticalGroupType, targetViewId, members))
                {
                    document.Delete(newDataStorageElement.Id);
                    return null;
                }

                AnalyticalGroupsDataBase.Add(document, newDataStorageElement);

                return newDataStorageElement;
            }
            catch (Exception exc)
            {
                throw;
            }
        }

        /// <summary>
        /// Same flow, using the CreateEntity overload that stores an empty member list.
        /// </summary>
        public static DataStorage CreateAnalyticalGroup(Document document, AnalyticalGroup analyticalGroupType, ElementId targetViewId)
        {
            try
            {
                DataStorage newDataStorageElement = DataStorage.Create(document);

                if (!AnalyticalGroupEntityManager.CreateEntity(newDataStorageElement, analyticalGroupType, targetViewId))
                {
                    document.Delete(newDataStorageElement.Id);
                    return null;
                }

                AnalyticalGroupsDataBase.Add(document, newDataStorageElement);

                return newDataStorageElement;
            }
            catch (Exception exc)
            {
                throw;
            }
        }
    }
}
