/*
 * A search lookup listing the distinct non-empty values already stored in map_measures. The list
 * is read once, when the control's handle is created, and stays empty until then. Both the value
 * and display member are Value, so EditValue is the chosen text itself. A failed read is logged
 * and shown in a message box, and the list is left as it was.
 */
using System.Data.SqlClient;
using Dapper;
using DevExpress.XtraEditors;
using JalriTo;

namespace Velsabex.LookUps;

/// <summary>
/// Редактор выбора значения показателя: значения, уже заданные в выгружаемых показателях;
/// EditValue is the chosen text.
/// </summary>
public class FgisMeasureValuesLookupEdit : SearchLookUpEdit
{
    public FgisMeasureValuesLookupEdit()
    {
        Properties.ValueMember = nameof(ValueNameModel.Value);
        Properties.DisplayMember = nameof(ValueNameModel.Value);
        Properties.DataSource = new List<ValueNameModel>();
        HandleCreated += async (_, _) => await LoadDataAsync();
    }

    private async Task LoadDataAsync()
    {
        try
        {
            await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
            var values = await db.QueryAsync<ValueNameModel>("""
                SELECT DISTINCT x.Value
                  FROM map_measures x
                 WHERE x.Value IS NOT NULL AND x.Value <> ''
                 ORDER BY x.Value
                """);
            Properties.DataSource = values.ToList();
            Properties.PopulateViewColumns();
            // PopulateViewColumns makes a column for every model property. Name is never selected
            // by the query, so its column would be empty and is hidden.
            if (Properties.View.Columns.ColumnByFieldName(nameof(ValueNameModel.Name)) is { } name)
                name.Visible = false;
        }
        catch (Exception e)
        {
            Program.Log.Error(e);
            XtraMessageBox.Show(e.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
