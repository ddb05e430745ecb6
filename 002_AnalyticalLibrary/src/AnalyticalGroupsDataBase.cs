/*
 * Caches, per Revit document, the DataStorage elements that carry the analytical-group
 * extensible-storage schema, keyed by element id, in one static map. Initialize rebuilds a
 * document's cache inside its own transaction by scanning every DataStorage instance.
 * GetAnalyticalGroups, Get and Add call Initialize lazily only while the static map has never been
 * created, so a later document is not scanned automatically. Clear and Remove delete elements from
 * the document as well as from the cache.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;

namespace ZenveRix
{
	public class AnalyticalGroupsDataBase
	{
		public static bool Initialize(Document document)
		{
			// initial map data base of analytical groups by document
			AnalyticalGroupEntityManager.Initialize();
			if(s_AnalyticalGroupsMap == null)
			{
				s_AnalyticalGroupsMap = new Dictionary<Document, Dictionary<ElementId, DataStorage>>();
			}

			DataStorage ds;

			// find all Analytical Groups data storages (library objects)
			Transaction trans = new Transaction(document, "ALVIRIA:Analytical database initialize");
			trans.Start();
			// A first call creates the document's map, and a repeat call empties it so the scan
			// below rebuilds it from scratch.
			if(!s_AnalyticalGroupsMap.ContainsKey(document))
			{
				Dictionary<ElementId, DataStorage> map = new Dictionary<ElementId, DataStorage>();
				s_AnalyticalGroupsMap.Add(document, map);
			}
			else
			{
				s_AnalyticalGroupsMap[document].Clear();
			}

			using(FilteredElementCollector collector = new FilteredElementCollector(document))
			using(System.Collections.Generic.IEnumerator<Element> iter = collector.WhereElementIsNotElementType().OfClass(typeof(DataStorage)).ToElements().GetEnumerator())
			{
				while(iter.MoveNext())
				{
					ds = iter.Current as DataStorage;
					// Storages without a valid entity of this schema are not analytical groups and
					// are left untouched.
					if(ds.GetEntity(AnalyticalGroupEntityManager.Schema).IsValid())
					{
						if(AnalyticalGroupEntityManager.GetType(ds) != AnalyticalGroup.AG_None)
						{
							s_AnalyticalGroupsMap[document].Add(ds.Id, ds);
						}
						else
						{
							// A storage that has the schema but whose group reads as AG_None is
							// deleted from the document instead of cached.
							document.Delete(ds.Id);
						}
					}
				}
			}
			trans.Commit();
			return true;
		}

		public static bool Clear(Document document)
		{
			if(document != null && s_AnalyticalGroupsMap != null)
			{
				if(s_AnalyticalGroupsMap.ContainsKey(document))
				{
					try
					{
						// Elements already gone from the document are skipped; if any delete
						// throws, false is returned and the cache is not cleared.
						foreach(KeyValuePair<ElementId, DataStorage> pair in s_AnalyticalGroupsMap[document])
						{
							if(document.GetElement(pair.Key) != null)
								document.Delete(pair.Key);
						}

						s_AnalyticalGroupsMap[document].Clear();
						return true;
					}
					catch(Exception)
					{
						return false;
					}
				}
				return false;
			}
			return false;
		}

		public static bool Remove(Document document, ElementId dataStorageId)
		{
			if(document != null && dataStorageId != ElementId.InvalidElementId && s_AnalyticalGroupsMap != null)
			{
				if(s_AnalyticalGroupsMap.ContainsKey(document) && s_AnalyticalGroupsMap[document].ContainsKey(dataStorageId))
				{
					try
					{
						// Returns true only when the id was cached; an element already missing
						// from the document is just dropped from the cache.
						if(document.GetElement(dataStorageId) != null)
							document.Delete(dataStorageId);
						s_AnalyticalGroupsMap[document].Remove(dataStorageId);
						return true;
					}
					catch(Exception)
					{
						return false;
					}
				}
				return false;
			}
			return false;
		}


		// find database structure
		// key: documnent
		// value: database structure map (key: elementids.id, value: data storage)
		private static Dictionary<Document, Dictionary<ElementId, DataStorage>> s_AnalyticalGroupsMap = null;

		public static Dictionary<ElementId, DataStorage> GetAnalyticalGroups(Document document)
		{
			if(document == null)
				return null;

			if(s_AnalyticalGroupsMap == null)
				Initialize(document);

			// A document other than the one that first created the map gets null here until
			// Initialize is called for it.
			if(s_AnalyticalGroupsMap.ContainsKey(document))
				return s_AnalyticalGroupsMap[document];

			return null;
		}

		public static DataStorage Get(Document document, ElementId dataStorageId)
		{
			if(document != null && dataStorageId != ElementId.InvalidElementId)
			{
				if(s_AnalyticalGroupsMap == null)
					Initialize(document);

				DataStorage ds = null;
				if(s_AnalyticalGroupsMap.ContainsKey(document))
					s_AnalyticalGroupsMap[document].TryGetValue(dataStorageId, out ds);

				return ds;
			}
			return null;
		}

		public static void Add(Document document, DataStorage dataStorage)
		{
			if(document != null && dataStorage != null)
			{
				if(s_AnalyticalGroupsMap == null)
					Initialize(document);

				if(!s_AnalyticalGroupsMap.ContainsKey(document))
				{
					Dictionary<ElementId, DataStorage> map = new Dictionary<ElementId, DataStorage>();
					s_AnalyticalGroupsMap[document] = map;
				}

				// Only caches the given element: no schema check is made, and an id already
				// present is ignored.
				if(!s_AnalyticalGroupsMap[document].ContainsKey(dataStorage.Id))
				{
					s_AnalyticalGroupsMap[document].Add(dataStorage.Id, dataStorage);
				}
			}
		}
	}
}
