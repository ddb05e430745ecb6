/*
 * Checks that WinOffInfoFailure, set as a transaction's failures preprocessor, removes on commit
 * only the group atom-violation warnings and lets every other warning through in its order.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;

namespace KEO.Forms.Tests
{
    public class WinOffInfoFailureTests
    {
        /// <summary>
        /// A fresh GUID matches no built-in failure, so the preprocessor must let it through.
        /// </summary>
        private static readonly FailureDefinitionId Other = new FailureDefinitionId(Guid.NewGuid());
        private static readonly FailureDefinitionId Atom = BuiltInFailures.GroupFailures.AtomViolationWhenOnePlaceInstance;

        // the warnings left after a transaction that posts these, with the preprocessor set as the drawing operations set it
        private static FailureDefinitionId[] Left(params FailureDefinitionId[] posted)
        {
            Document document = new Document();
            Transaction transaction = new Transaction(document, "Draw Analise Room");
            FailureHandlingOptions failOpt = transaction.GetFailureHandlingOptions();
            failOpt.SetFailuresPreprocessor(new WinOffInfoFailure());
            transaction.SetFailureHandlingOptions(failOpt);
            transaction.Start();
            foreach (FailureDefinitionId id in posted)
                document.PostFailure(new FailureMessage(id));
            transaction.Commit();
            // Warnings are read after commit, once the preprocessor has run.
            return document.GetWarnings().Select(w => w.GetFailureDefinitionId()).ToArray();
        }

        [Fact]
        public void OnlyTheAtomViolationWarningsAreDeleted()
        {
            Assert.Equal(new[] { Other, Other }, Left(Other, Atom, Other, Atom));
        }
    }
}
