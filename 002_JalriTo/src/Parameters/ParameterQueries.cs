/*
 * Returns the combo value names of the parameter with tag @tag, ordered by Sort, with ties broken
 * by Id.
 */
namespace JalriTo.Parameters;

public static class ParameterQueries
{
    public const string ComboValueNames = @"SELECT v.[Name]
FROM dbo.parameters_combo_values v
     JOIN dbo.parameters p ON p.Id = v.ParameterId
WHERE p.Tag = @tag
ORDER BY v.[Sort], v.Id";
}
