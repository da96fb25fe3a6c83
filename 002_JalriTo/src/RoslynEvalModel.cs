/*
 * Bundles four document models and a parameter list into one object, and looks up a parameter by
 * tag with a linear scan that returns the first match.
 */
using JalriTo.Documents;
using JalriTo.Parameters;

namespace JalriTo
{
    public class RoslynEvalModel
    {
        public DocChecklistModel? Checklist { get; set; }
        public DocBlankIncomeModel? BlankIncome { get; set; }
        public DocClaimModel? Claim { get; set; }
        public DocConditionModel? Conditions { get; set; }

        public List<ParameterValueModel>? Parameters { get; set; }

        /// <summary>
        /// Поиск параметра по его обозначению
        /// </summary>
        public ParameterValueModel? GetParameterByTag(string tag)
        {
            // A null list and an empty list both return null before the loop.
            if (Parameters == null || Parameters.Count == 0)
                return null;

            foreach (var parameter in Parameters)
            {
                // Null entries and null tags are skipped; string.Equals is ordinal and
                // case-sensitive, so "a1" does not match "A1".
                if (parameter?.Tag != null && parameter.Tag.Equals(tag))
                    return parameter;
            }
            return null;
        }
    }
}
