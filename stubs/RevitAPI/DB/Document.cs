// Plain stand-in for the Revit API (the host program), not Revit: a document holds its elements by id.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        private SortedDictionary<int, Element> m_Elements = new SortedDictionary<int, Element>();
        private int m_NextId = 100000;

        public Document() : this("Проект1") { }

        public Document(string title)
        {
            Title = title;
            AddElement(new ViewFamilyType(ViewFamily.ThreeDimensional) { Name = "3D вид" });
        }

        public string Title { get; set; }
        public string PathName { get; set; } = string.Empty;
        public View ActiveView { get; internal set; }
        public bool IsModifiable => Transaction.s_Open.ContainsKey(this);

        public Element GetElement(ElementId id)
        {
            Element element;
            if (id == null)
                return null;
            return m_Elements.TryGetValue(id.IntegerValue, out element) ? element : null;
        }

        /// <summary>
        /// Deleting, like adding elements, needs no open transaction here, whereas Revit throws
        /// when a document is changed outside one.
        /// </summary>
        public ICollection<ElementId> Delete(ElementId elementId)
        {
            if (GetElement(elementId) == null)
                throw new ArgumentException("The element does not exist in the document.", nameof(elementId));
            List<ElementId> deleted = new List<ElementId> { elementId };
            m_Elements.Remove(elementId.IntegerValue);
            foreach (Element dependent in m_Elements.Values.Where(e => e.IsDependentOn(elementId)).ToList())
                deleted.AddRange(Delete(dependent.Id));
            return deleted;
        }

        internal T AddElement<T>(T element) where T : Element
        {
            element.Id = new ElementId(m_NextId++);
            element.Document = this;
            m_Elements.Add(element.Id.IntegerValue, element);
            return element;
        }

        internal IEnumerable<Element> AllElements => m_Elements.Values;

        /// <summary>
        /// A rollback restores which elements exist, the next id, the entities and the active view.
        /// It does not restore names, parameter values or hidden elements changed in the meantime,
        /// all of which Revit's rollback also undoes.
        /// </summary>
        internal object TakeSnapshot()
        {
            return Tuple.Create(new SortedDictionary<int, Element>(m_Elements), m_NextId,
                m_Elements.Values.ToDictionary(e => e, e => e.CopyEntities()), ActiveView);
        }

        internal void RestoreSnapshot(object snapshot)
        {
            var state = (Tuple<SortedDictionary<int, Element>, int, Dictionary<Element, Dictionary<Guid, Entity>>, View>)snapshot;
            m_Elements = new SortedDictionary<int, Element>(state.Item1);
            m_NextId = state.Item2;
            foreach (var pair in state.Item3)
                pair.Key.RestoreEntities(pair.Value);
            ActiveView = state.Item4;
        }
    }

    public partial class Element
    {
        internal virtual bool IsDependentOn(ElementId id) => false;
    }

    public partial class Transaction : IDisposable
    {
        internal static readonly Dictionary<Document, Transaction> s_Open = new Dictionary<Document, Transaction>();
        private readonly Document m_Document;
        private TransactionStatus m_Status = TransactionStatus.Uninitialized;
        private object m_Snapshot;

        public Transaction(Document document)
        {
            m_Document = document ?? throw new ArgumentNullException(nameof(document));
        }

        /// <summary>
        /// The name is ignored here, unlike Revit, which keeps it for GetName.
        /// </summary>
        public Transaction(Document document, string name) : this(document) { }

        public bool HasStarted() => m_Status == TransactionStatus.Started;

        public TransactionStatus Start()
        {
            if (m_Status == TransactionStatus.Started)
                throw new InvalidOperationException("The transaction has already been started.");
            if (s_Open.ContainsKey(m_Document))
                throw new InvalidOperationException("Starting a new transaction is not permitted while another transaction is open.");
            m_Snapshot = m_Document.TakeSnapshot();
            s_Open[m_Document] = this;
            return m_Status = TransactionStatus.Started;
        }

        public TransactionStatus Start(string name) => Start();

        public TransactionStatus Commit()
        {
            if (m_Status != TransactionStatus.Started)
                throw new InvalidOperationException("The transaction has not been started.");
            ProcessFailures();
            End();
            return m_Status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            if (m_Status != TransactionStatus.Started)
                throw new InvalidOperationException("The transaction has not been started.");
            m_Document.RestoreSnapshot(m_Snapshot);
            m_Document.m_PostedFailures.Clear();     // failures posted in the transaction go with it
            End();
            return m_Status = TransactionStatus.RolledBack;
        }

        private void End()
        {
            m_Snapshot = null;
            if (s_Open.TryGetValue(m_Document, out Transaction open) && open == this)
                s_Open.Remove(m_Document);
        }

        public void Dispose()
        {
            if (m_Status == TransactionStatus.Started)
                RollBack();
        }
    }

    public partial class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private IEnumerable<Element> m_Elements;

        public FilteredElementCollector(Document document)
        {
            m_Elements = document.AllElements;
        }

        public FilteredElementCollector(Document document, ElementId viewId)
        {
            View view = document.GetElement(viewId) as View;
            if (view == null)
                throw new ArgumentException("The id is not the id of a view.", nameof(viewId));
            m_Elements = document.AllElements.Where(e => e.CanBeHidden(view) && !e.IsHidden(view));
        }

        private FilteredElementCollector Where(Func<Element, bool> predicate)
        {
            m_Elements = m_Elements.Where(predicate);
            return this;
        }

        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
        public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(e => e.Category != null && e.Category.Id.IntegerValue == (int)category);
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));

        public IList<Element> ToElements() => m_Elements.ToList();
        public ElementId FirstElementId() => m_Elements.FirstOrDefault()?.Id ?? ElementId.InvalidElementId;

        public IEnumerator<Element> GetEnumerator() => m_Elements.ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() { m_Elements = Enumerable.Empty<Element>(); }
    }
}
