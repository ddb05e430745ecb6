/*
 * Keeps an in-memory index, per open document, of the DirectShapes that carry analytical-object
 * data. Initialize rebuilds a document's index from its elements, AnalyticalObjectManager adds
 * newly created shapes through Add, and Remove and Clear delete elements from both the document
 * and the index. Lookups return null when a document or id is not known.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace ZenveRix
{
    public class AnalyticalObjectsDataBase
    {
        /// <summary>
        /// Outer key is the document; inner map goes from element id to its shape. Lazily created
        /// by Initialize or Add.
        /// </summary>
        static Dictionary<Document, Dictionary<ElementId, DirectShape>> s_AnalyticalObjectsMap = null;

        /// <summary>
        /// Rebuilds one document's index inside its own transaction. Any shape with a valid entity
        /// whose parent still resolves is indexed, and any shape whose parent does not resolve is
        /// deleted from the document. It also initializes the schema and category first, because
        /// the loop below needs the schema.
        /// </summary>
        public static bool Initialize(Document document)
        {
            AnalyticalObjectManager.Initialize();

            if (s_AnalyticalObjectsMap == null)
                s_AnalyticalObjectsMap = new Dictionary<Document, Dictionary<ElementId, DirectShape>>();

            // Process all direct shapes and check if they are analytical elements
            FilteredElementCollector fec = new FilteredElementCollector(document);
            // ToElements copies the matches into a list before the collector is disposed on the
            // next line, so the enumerator can still be used afterwards.
            IEnumerator<Element> iter = fec.WhereElementIsNotElementType().OfClass(typeof(DirectShape)).ToElements().GetEnumerator();
            fec.Dispose();

            // Remove all existing analytical elements from the data base
            Transaction transaction = new Transaction(document, "ALVIRIA:Analytical database initialize");
            // The transaction is needed because the loop may delete orphaned shapes.
            transaction.Start();
            if (!s_AnalyticalObjectsMap.ContainsKey(document))
            {
                var newBaseForDocument = new Dictionary<ElementId, DirectShape>();
                s_AnalyticalObjectsMap.Add(document, newBaseForDocument);
            }
            else
            {
                // Old entries are dropped, so shapes that were deleted since the last build do not
                // remain in the index.
                s_AnalyticalObjectsMap[document].Clear();
            }

            // Rebuilt the database
            try
            {
                while (iter.MoveNext())
                {
                    DirectShape directShape = (DirectShape)iter.Current;
                    // Shapes without this schema's entity are ordinary DirectShapes and are
                    // skipped.
                    if (directShape.GetEntity(AnalyticalObjectEntityManager.Schema).IsValid())
                    {
                        // Check if the Parent exists

                        ElementId parentId = AnalyticalObjectEntityManager.GetParent(directShape);
                        if (document.GetElement(parentId) != null)
                        {
                            s_AnalyticalObjectsMap[document].Add(directShape.Id, directShape);
                        }
                        else
                        {
                            // something wrong
                            document.Delete(directShape.Id);
                        }
                    }
                }
            }
            finally
            {
                // Runs even if the loop throws. In that case Commit is not reached.
                iter.Dispose();
            }
            transaction.Commit();
            return true;
        }

        /// <summary>
        /// Deletes each indexed element that still exists, then empties the index. Because
        /// document.Delete changes the document, the caller must already have a transaction open.
        /// It returns false for an unknown document or on an exception; after a partial failure the
        /// index is not cleared.
        /// </summary>
        public static bool Clear(Document document)
        {
            if ((document != null) && (s_AnalyticalObjectsMap != null))
            {
                if (s_AnalyticalObjectsMap.ContainsKey(document))
                {
                    try
                    {

                        foreach (KeyValuePair<ElementId, DirectShape> pair in s_AnalyticalObjectsMap[document])
                        {
                            if (document.GetElement(pair.Key) != null)
                                document.Delete(pair.Key);
                        }

                        // Remove all data from the map
                        s_AnalyticalObjectsMap[document].Clear();
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes one indexed object from the document, if it still exists, and from the index.
        /// Ids that were never indexed are rejected, so shapes the index does not know about are
        /// never deleted here. As with Clear, the caller must have a transaction open.
        /// </summary>
        public static bool Remove(Document document, ElementId analyticalObjectId)
        {
            if ((document != null) && (analyticalObjectId != ElementId.InvalidElementId) && (s_AnalyticalObjectsMap != null))
            {
                if (s_AnalyticalObjectsMap.ContainsKey(document) && s_AnalyticalObjectsMap[document].ContainsKey(analyticalObjectId))
                {
                    // Remove from the document too
                    try
                    {
                        if (document.GetElement(analyticalObjectId) != null)
                        {
                            document.Delete(analyticalObjectId);
                        }
                        // Remove from our map
                        s_AnalyticalObjectsMap[document].Remove(analyticalObjectId);
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public static Dictionary<ElementId, DirectShape> GetAnalyticalObjects(Document document)
        {
            if ((document != null) && (s_AnalyticalObjectsMap != null))
            {
                if (s_AnalyticalObjectsMap.ContainsKey(document))
                {
                    // Returns the stored inner dictionary itself, so changes the caller makes to
                    // it change the index.
                    return s_AnalyticalObjectsMap[document];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// TryGetValue leaves the result null when the id is not indexed, so a miss and an unknown
        /// document both return null.
        /// </summary>
        public static DirectShape Get(Document document, ElementId analyticalObjectId)
        {
            DirectShape analyticalObject = null;

            if ((document != null) && (analyticalObjectId != ElementId.InvalidElementId))
            {
                if (s_AnalyticalObjectsMap == null)
                    return null;

                analyticalObject = null;
                if (s_AnalyticalObjectsMap.ContainsKey(document))
                {
                    s_AnalyticalObjectsMap[document].TryGetValue(analyticalObjectId, out analyticalObject);
                    return analyticalObject;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Creates the outer and inner maps as needed. Adding an id that is already present leaves
        /// the existing entry unchanged.
        /// </summary>
        public static void Add(Document document, DirectShape analyticalObject)
        {
            if ((document != null) && (analyticalObject != null))
            {
                if (s_AnalyticalObjectsMap == null)
                    s_AnalyticalObjectsMap = new Dictionary<Document, Dictionary<ElementId, DirectShape>>();

                if (!s_AnalyticalObjectsMap.ContainsKey(document))
                {
                    Dictionary<ElementId, DirectShape> analyticalObjectsDocument = new Dictionary<ElementId, DirectShape>();
                    s_AnalyticalObjectsMap[document] = analyticalObjectsDocument;
                }

                if (!s_AnalyticalObjectsMap[document].ContainsKey(analyticalObject.Id))
                {
                    s_AnalyticalObjectsMap[document].Add(analyticalObject.Id, analyticalObject);
                }
            }

        }
    }
}
