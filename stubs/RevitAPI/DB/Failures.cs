// Plain stand-in for the Revit API (the host program), not Revit: failures posted in a transaction, handed at commit
// to the transaction's failures preprocessor; those it leaves stay as the document's warnings.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum FailureProcessingResult { Continue, WaitForUserInput }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public partial class FailureDefinitionId : IEquatable<FailureDefinitionId>
    {
        public FailureDefinitionId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
        /// <summary>
        /// Any FailureMessageAccessor can be removed here, since messages carry no severity in this
        /// stub; Revit's DeleteWarning throws when the failure is not a warning.
        /// </summary>
        public bool Equals(FailureDefinitionId other) => !ReferenceEquals(other, null) && other.Guid == Guid;
        public override bool Equals(object obj) => Equals(obj as FailureDefinitionId);
        public override int GetHashCode() => Guid.GetHashCode();
        public static bool operator ==(FailureDefinitionId a, FailureDefinitionId b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        public static bool operator !=(FailureDefinitionId a, FailureDefinitionId b) => !(a == b);
    }

    public static partial class BuiltInFailures
    {
        public static partial class GroupFailures
        {
            public static FailureDefinitionId AtomViolationWhenOnePlaceInstance { get; } = new FailureDefinitionId(new Guid("b3b4c8f0-7a1e-4a52-9c3e-4f4c1f0a6d21"));
        }
    }

    public partial class FailureMessage
    {
        private readonly FailureDefinitionId m_Id;
        public FailureMessage(FailureDefinitionId id) { m_Id = id; }
        public FailureDefinitionId GetFailureDefinitionId() => m_Id;
    }

    public partial class FailureMessageAccessor
    {
        internal FailureMessageAccessor(FailureMessage message) { Message = message; }
        internal FailureMessage Message { get; }
        public FailureDefinitionId GetFailureDefinitionId() => Message.GetFailureDefinitionId();
    }

    public partial class FailuresAccessor
    {
        internal readonly List<FailureMessageAccessor> m_Messages;
        internal FailuresAccessor(IEnumerable<FailureMessage> messages) { m_Messages = messages.Select(m => new FailureMessageAccessor(m)).ToList(); }
        public IList<FailureMessageAccessor> GetFailureMessages() => m_Messages.ToList();
        public void DeleteWarning(FailureMessageAccessor failure) { m_Messages.Remove(failure); }
    }

    public partial class FailureHandlingOptions
    {
        internal IFailuresPreprocessor Preprocessor { get; private set; }
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { Preprocessor = preprocessor; return this; }
    }

    public partial class Document
    {
        internal List<FailureMessage> m_PostedFailures = new List<FailureMessage>();
        private readonly List<FailureMessage> m_Warnings = new List<FailureMessage>();

        public void PostFailure(FailureMessage message)
        {
            if (!IsModifiable)
                throw new InvalidOperationException("Failures are posted in an open transaction.");
            m_PostedFailures.Add(message);
        }

        public IList<FailureMessage> GetWarnings() => m_Warnings.ToList();
        internal void AddWarnings(IEnumerable<FailureMessage> warnings) { m_Warnings.AddRange(warnings); }
    }

    public partial class Transaction
    {
        private FailureHandlingOptions m_FailureHandlingOptions = new FailureHandlingOptions();

        public FailureHandlingOptions GetFailureHandlingOptions() => m_FailureHandlingOptions;
        public void SetFailureHandlingOptions(FailureHandlingOptions options) { m_FailureHandlingOptions = options; }

        private void ProcessFailures()
        {
            FailuresAccessor accessor = new FailuresAccessor(m_Document.m_PostedFailures);
            m_Document.m_PostedFailures = new List<FailureMessage>();
            // The preprocessor's returned FailureProcessingResult is ignored, so whatever it
            // leaves always becomes document warnings. Revit acts on the result, and unresolved
            // errors there can roll the transaction back.
            m_FailureHandlingOptions.Preprocessor?.PreprocessFailures(accessor);
            m_Document.AddWarnings(accessor.m_Messages.Select(m => m.Message));
        }
    }
}
