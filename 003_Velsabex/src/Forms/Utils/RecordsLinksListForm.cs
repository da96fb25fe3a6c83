/*
 * Lists the rows of other tables whose foreign keys point at one record. When the form is shown,
 * it reads the foreign keys that reference the record's table from the schema catalog. It then
 * queries each referencing table for rows that hold the record's id and fills the grid. A double
 * click on a row builds that row's record card by reflection and shows it as a dialog.
 */
using System.Data.SqlClient;
using Dapper;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using JalriTo;
using Velsabex.Utils;

namespace Velsabex.Forms.Utils;

/// <summary>
/// Rows of other tables whose foreign keys point at one record, which is why it can't be deleted;
/// a double click opens the linked record's card.
/// </summary>
public class RecordsLinksListForm : XtraForm
{
    // Foreign keys that reference the table, one row per referencing column.
    private const string ForeignKeysSql = """
        SELECT rc.CONSTRAINT_NAME AS ConstraintName, fk.TABLE_NAME AS TableName, fk.COLUMN_NAME AS ColumnName
          FROM INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS rc
               INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE fk ON fk.CONSTRAINT_NAME = rc.CONSTRAINT_NAME
               INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE pk ON pk.CONSTRAINT_NAME = rc.UNIQUE_CONSTRAINT_NAME
         WHERE pk.TABLE_NAME = @table
        """;

    /// <summary>
    /// The model type of the record, used to find its table.
    /// </summary>
    private readonly Type _type;
    /// <summary>
    /// The key of the record whose links are listed.
    /// </summary>
    private readonly int _id;
    private readonly GridView _view = new();
    private readonly GridControl _grid = new() { Dock = DockStyle.Fill };

    public RecordsLinksListForm(Type type, int id)
    {
        _type = type;
        _id = id;
        Text = $"Связи записи: {type.GetBusinessName()} #{id}";
        ClientSize = new Size(900, 450);
        StartPosition = FormStartPosition.CenterParent;
        _grid.MainView = _view;
        _view.OptionsBehavior.Editable = false;
        _view.OptionsView.ShowGroupPanel = false;
        _grid.DataSource = new BindingList<RecordLinkModel>();
        Controls.Add(_grid);
        _view.DoubleClick += (_, _) => OpenLink(_view.GetFocusedRowData<RecordLinkModel>());
        // Loading starts once the window is shown, so the empty grid and its loading panel are
        // visible while the queries run.
        Shown += async (_, _) => await LoadDataAsync();
    }

    private async Task LoadDataAsync()
    {
        _view.ShowLoadingPanel();
        try
        {
            // For a name such as dbo.Claims, the next step keeps Claims; a name without a dot
            // stays whole, because LastIndexOf gives -1.
            var table = _type.GetTableName()!;
            // The catalog names the table without its schema.
            table = table.Substring(table.LastIndexOf('.') + 1);
            await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
            var links = new List<RecordLinkModel>();
            // Each referencing table is queried for Id, CreatedBy and Created. Any failing query
            // ends the whole load and its message is shown.
            foreach (var fk in await db.QueryAsync<RecordLinkModel>(ForeignKeysSql, new { table }))
            {
                var rows = await db.QueryAsync<RecordLinkModel>(
                    $"SELECT Id, CreatedBy, Created FROM [{fk.TableName}] WHERE [{fk.ColumnName}] = @id", new { id = _id });
                // Each found row is tagged with the constraint, table and column that link it, so
                // the grid shows where the reference comes from.
                links.AddRange(rows.Select(r =>
                {
                    r.ConstraintName = fk.ConstraintName;
                    r.TableName = fk.TableName;
                    r.ColumnName = fk.ColumnName;
                    return r;
                }));
            }
            _grid.DataSource = new BindingList<RecordLinkModel>(links);
            _view.BestFitColumns();
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            // The loading panel is hidden on success and on error alike.
            _view.HideLoadingPanel();
        }
    }

    /// <summary>
    /// Opens the card of the linked record as a dialog; rows of tables without a model open nothing.
    /// </summary>
    private static void OpenLink(RecordLinkModel? link)
    {
        if (link?.Type is not { } type) return;
        try
        {
            var service = Activator.CreateInstance(type.GetCrudServiceType());
            // The type is known only at run time, so the generic UiExts.GetRecordForm is closed
            // over it by reflection and called statically. The call gets null and an argument
            // array holding the service and the id.
            var form = (Form?)typeof(UiExts).GetMethod(nameof(UiExts.GetRecordForm))!.MakeGenericMethod(type)
                .Invoke(null, [null, new object?[] { service, link.Id }]);
            form?.ShowDialog();
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            // Exceptions thrown inside a reflection call arrive wrapped, so the inner message is
            // preferred when there is one.
            XtraMessageBox.Show(ex.InnerException?.Message ?? ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
