/*
 * Supplies an IEvaluationValidator that approves every evaluation: the good, bad and doubt checks
 * each set the message text and title to empty strings and return true, and the class holds no
 * state that could change that answer.
 */
using TestdocViewer.Contracts;


namespace TestdocViewer
{
    public class DefaultToolbarEvalButtonValidator : IEvaluationValidator
    {
        #region Construction

        public DefaultToolbarEvalButtonValidator()
        {
        }

        #endregion


        #region IEvaluationValidator Member

        public bool IsValidEvaluationGood(out string text, out string title)
        {
            text = "";
            title = "";
            return true;
        }

        public bool IsValidEvaluationBad(out string text, out string title)
        {
            text = "";
            title = "";
            return true;
        }

        public bool IsValidEvaluationDoubt(out string text, out string title)
        {
            text = "";
            title = "";
            return true;
        }

        #endregion
    }
}
