/*
 * Shows the claims report grid with extra unbound columns for the parameters picked in an embedded
 * selector, and exports the same layout to an OpenXml workbook. Parameter values and messages are
 * loaded per claim Id by ParametersValuesService and kept in _cache. FillUnboundColumnsAsync
 * clears and refills the cache, the grid's unbound-data handler reads it and loads any missing
 * entry, and ExportReportAsync reuses it. The selector is placed in the layout by SetControls,
 * loaded before the report is shown and saved when the form closes. Double-clicking a row opens
 * that claim's record form.
 */
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Drawing;
using System.Reflection;
using DevExpress.Data;
using DevExpress.Office;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.Spreadsheet;
using Velsabex.Controls.QueryReport;
using Velsabex.Controls.QueryReport.Attributes;
using Velsabex.Forms.Documents;
using Velsabex.Services;
using Velsabex.Utils;
using Velsabex.Controls;
using JalriTo;
using JalriTo.Laboratory;
using JalriTo.Parameters;
using DevExpress.Utils;

namespace Velsabex.Reports.QueryReports.DocClaimsAddQueryReport;

public class DocClaimsAddQueryReportForm :
    BaseQueryReportForm<DocClaimsAddQueryReportModel, DocClaimsAddQueryReportParametersModel>
{
    /// <summary>
    /// Field name of the unbound column that holds each row's joined parameter messages; the
    /// unbound-data handler compares against it to tell this column apart from the
    /// p_&lt;ParameterId&gt; columns.
    /// </summary>
    private const string ParametersMessageCol = "parameters_message_col";

    /// <summary>
    /// Its Data rows decide which p_ columns the grid gets and which extra columns the export
    /// writes; when Data is empty, no parameter columns are built, filled or exported.
    /// </summary>
    private readonly SelectParametersControl _parametersControl = new() {
        ReportName = nameof(DocClaimsAddQueryReportForm),
        Name = "SelectParametersControl1",
        TabIndex = 999,
    };
    /// <summary>
    /// Parameter results keyed by claim Id, shared by grid filling, unbound cell requests and
    /// export, so each claim's service call runs once per refill; a null result is stored too, and
    /// readers then skip that row's parameter cells.
    /// </summary>
    private Dictionary<int, ParametersResultModel> _cache = new();

    public DocClaimsAddQueryReportForm()
    {
        OnCellDoubleClick += OnOnCellDoubleClick;
        FormClosing += OnFormClosing;
        // The p_ and message columns have no backing model property, so their cell values come
        // only through this handler.
        gridVw.CustomUnboundColumnData += GridVwOnCustomUnboundColumnData;
    }
    private void OnOnCellDoubleClick(DocClaimsAddQueryReportModel data, string fieldname)
    {
        if (data?.Id == null) return;

        var form = new DocClaimRecordForm(data.Id);
        // The control name includes the claim Id, e.g. DocClaimRecordForm_DocClaimModel_42, so
        // each claim opens under its own name.
        Program.MainForm.OpenForm(form, controlName: $"{form.GetType().Name}_{nameof(DocClaimModel)}_{data.Id}");
    }

    /// <summary>
    /// Prefills the address filter from the current user's default lane: the first default-values
    /// row gives a lane, the lane gives its address, and the address Id is stored. With no default
    /// row or no lane, the dictionary stays empty.
    /// </summary>
    protected override async Task<Dictionary<string, object>>
        GetParametersDefaultValuesAsync()
    {
        var dic = new Dictionary<string, object>();

        var srv = new UsersDefaultValuesService();
        var filter = $"{nameof(UsersDefaultValueModel.UserId)} = @{nameof(Db.Id)}";
        var list = await srv.GetListAsync(filter, Program.CurrentUser);
        
        var defaultValue = list.FirstOrDefault();

        if (defaultValue?.LaboratoryLaneId != null)
        {
            var lane =await UiExts.GetCrudService<LaboratoryLaneModel>().GetAsync(defaultValue.LaboratoryLaneId.Value);
            var address =await UiExts.GetCrudService<LaboratoryAddressModel>().GetAsync(lane.LaboratoryAddressId);
            // nameof(Db.Id) is "Id", so the key becomes "LaboratoryAddressId", the name of the
            // matching property on the parameters model.
            dic.Add(nameof(LaboratoryAddressModel).Replace("Model", nameof(Db.Id)), address.Id);
        }

        return dic;
    }

    /// <summary>
    /// Writes a header row, then one row per Data item, then autofits. colDict and
    /// colDictParameters record each column position so data cells land under the matching header.
    /// </summary>
    protected override async Task ExportReportAsync(string filename)
    {
        using var workbook = new Workbook();
        var ws = workbook.Worksheets[0];
        ws.Name = "Отчет для ФГИС";
        workbook.Unit = DocumentUnit.Centimeter;

        // EndUpdate and HideLoadingPanel sit in finally, so a failing service call still ends the
        // batch update and clears the panel; the file is saved only after the batch ends.
        gridVw.ShowLoadingPanel();
        workbook.BeginUpdate();
        try
        {
            var rIdx = 0;
            var cIdx = 0;
            var colDict = new Dictionary<int, string>();
            var colDictParameters = new Dictionary<int, SelectParameterNoModel>();
            var parametersMessageCol = -1;
            var modelType = typeof(DocClaimsAddQueryReportModel);
            var properties = modelType.GetProperties();
            foreach (var prop in properties)
            {
                // Properties marked ReportColumnHidden(true) get no column; the header is the
                // DisplayAttribute name, or the property name when that is blank.
                var attributeCol = prop.GetCustomAttribute<ReportColumnHiddenAttribute>()?.Value;
                if (attributeCol != null && ((bool)attributeCol)) continue;

                var attributeDisplayName = prop.GetCustomAttribute<DisplayAttribute>()?.Name;
                var valueHeader = string.IsNullOrWhiteSpace(attributeDisplayName) ? prop.Name : attributeDisplayName;

                ws.Cells[rIdx, cIdx].SetValue(valueHeader);
                colDict.Add(cIdx, prop.Name);
                cIdx++;
            }

            // With the 13 visible model properties and 3 selected parameters, properties fill
            // columns 0 to 12, parameters 13 to 15 and the message column 16, leaving cIdx at 17.
            if (_parametersControl.Data.Count > 0)
            {
                foreach (var row in _parametersControl.Data)
                {
                    ws.Cells[rIdx, cIdx].SetValue(row.Name + " (" + row.Tag + ")");
                    colDictParameters.Add(cIdx, row);
                    cIdx++;
                }

                ws.Cells[rIdx, cIdx].SetValue("Сообщение");
                parametersMessageCol = cIdx;
                cIdx++;
            }

            //Установка стиля
            var range = ws.Range.FromLTRB(0, rIdx, cIdx - 1, rIdx);
            // The styled range covers only the header row, from column 0 to cIdx - 1, the last
            // header written.
            range.FillColor = Color.LightGray;
            range.Font.Bold = true;
            range.Alignment.Horizontal = SpreadsheetHorizontalAlignment.Center;

            //Данные
            rIdx++;
            foreach (var row in Data)
            {
                foreach (var col in colDict)
                {
                    // A null value becomes an empty string; an enum is written as its
                    // DisplayAttribute name or, without one, its member name via format G.
                    var value = row.GetValue(col.Value);
                    if (value == null)
                    {
                        ws.Cells[rIdx, col.Key].Value = "";
                        continue;
                    }
                    if (value is Enum enumEl)
                    {
                        var attributeDisplayName = enumEl.GetAttribute<DisplayAttribute>()?.Name;
                        ws.Cells[rIdx, col.Key]
                            .SetValue(string.IsNullOrWhiteSpace(attributeDisplayName)
                                ? enumEl.ToString("G")
                                : attributeDisplayName);
                    }
                    else
                        ws.Cells[rIdx, col.Key].SetValue(value);
                }

                ////Параметры
                if (_parametersControl.Data.Count > 0)
                {
                    ParametersResultModel? resultModel;
                    // Usually a hit, since FillUnboundColumnsAsync preloads every row; a miss
                    // calls the service and stores the result.
                    if (_cache.TryGetValue(row.Id, out var value))
                    {
                        resultModel = value;
                    }
                    else
                    {
                        var service = new ParametersValuesService(row.Id);
                        resultModel = await service.ExecuteAsync(true);
                        _cache.TryAdd(row.Id, resultModel);
                    }

                    if (resultModel != null)
                    {
                        foreach (var cdp in colDictParameters)
                        {
                            // A parameter absent from the result leaves its cell blank.
                            var param = resultModel.Parameters.FirstOrDefault(f => f.ParameterId == cdp.Value.ParameterId);
                            if (param != null)
                                ws.Cells[rIdx, cdp.Key].SetValue(param.Value.CellValueOf());
                        }

                        //Cообщение параметров
                        if (parametersMessageCol >= 0)
                        {
                            // One message per line as "<type>: <text>", the same text the grid's
                            // message column shows.
                            var message = string.Join("\r\n", resultModel.Messages
                                .Select(s => $"{s.MessageType:G}: {s.Message}"));
                            
                            ws.Cells[rIdx, parametersMessageCol].SetValue(message);
                        }
                    }
                }

                rIdx++;
            }

            ws.Columns.AutoFit(0, cIdx);
            workbook.CalculateFullRebuild();
        }
        finally
        {
            workbook.EndUpdate();
            gridVw.HideLoadingPanel();
        }

        await workbook.SaveDocumentAsync(filename, DocumentFormat.OpenXml);
    }

    protected override void SetControls()
    {
        base.SetControls();
        layoutCtrl.BeginUpdate();
        Root.BeginUpdate();

        // SetColumns runs before the selector is added to the layout; the BeginUpdate/EndUpdate
        // pairs batch the layout changes.
        _parametersControl.SetColumns();
        this.layoutCtrl.Controls.Add(this._parametersControl);
        var item = Root.AddItem();
        item.Control = this._parametersControl;
        item.Name = _parametersControl.Name + "LayoutCtrl";
        item.Text = "Параметры";
        item.TextLocation = Locations.Right;
        
        Root.EndUpdate();
        layoutCtrl.EndUpdate();
    }

    protected override async Task BeforeReportShownAsync()
    {
        // Loads the selector's data before the report is shown, so the first
        // FillUnboundColumnsAsync sees the selection; OnFormClosing saves it with SaveAsync.
        await _parametersControl.LoadAsync();
    }

    private async void OnFormClosing(object? sender, FormClosingEventArgs e)
    {
        await _parametersControl.SaveAsync();
    }

    /// <summary>
    /// Rebuilds the parameter columns for the current selection: it clears the cache, drops every
    /// p_ column and the message column, then re-adds one column per selected parameter plus the
    /// message column and preloads results for all Data rows.
    /// </summary>
    protected override async Task FillUnboundColumnsAsync()
    {
        _cache.Clear();

        // ToArray snapshots the matching columns so removing them does not change the collection
        // being enumerated.
        foreach (var item in gridVw.Columns.Where(w => w.FieldName.StartsWith("p_")).ToArray())
            gridVw.Columns.Remove(item);

        var col = gridVw.Columns.ColumnByFieldName(ParametersMessageCol);
        if (col != null) gridVw.Columns.Remove(col);

        //Параметры
        if (_parametersControl.Data.Count == 0) return;

        foreach (var paramControlRow in _parametersControl.Data)
        {
            var column = gridVw.Columns.ColumnByFieldName($"p_{paramControlRow.ParameterId}");
            if (column == null)
            {
                column = gridVw.Columns.AddField($"p_{paramControlRow.ParameterId}");
                column.Visible = true;
                column.Caption = paramControlRow.Name + " (" + paramControlRow.Tag + ")";
                // Integer, Digital, String and Money map to String columns; any other type throws
                // ArgumentOutOfRangeException and ends the refill.
                switch (paramControlRow.Type)
                {
                    case ParameterType.Integer:
                    case ParameterType.Digital:
                    case ParameterType.String:
                    case ParameterType.Money:
                        column.UnboundType = UnboundColumnType.String;
                        break;
                    case ParameterType.Decimal:
                        column.UnboundType = UnboundColumnType.Decimal;
                        break;
                    case ParameterType.DateTime:
                        column.UnboundType = UnboundColumnType.DateTime;
                        break;
                    case ParameterType.Boolean:
                        column.UnboundType = UnboundColumnType.Boolean;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        if(gridVw.Columns.ColumnByFieldName(ParametersMessageCol) == null){
            var column = gridVw.Columns.AddField(ParametersMessageCol);
            column.Visible = true;
            column.Caption = "Сообщения";
            column.UnboundType = UnboundColumnType.String;
        }

        // Loads results one claim at a time; an Id already cached, including a duplicate Id, is
        // not fetched again.
        foreach (var row in Data)
        {
            if (!_cache.ContainsKey(row.Id))
            {
                var service = new ParametersValuesService(row.Id);
                var res = await service.ExecuteAsync(true);
                _cache.TryAdd(row.Id, res);
            }
        }
    }

    private async void GridVwOnCustomUnboundColumnData(object? sender, CustomColumnDataEventArgs e)
    {
        // Only reads are served; a write request from the grid is ignored.
        if (!e.IsGetData) return;

        if(_parametersControl.Data.Count == 0) return;
        if (e.Row is not DocClaimsAddQueryReportModel row) return;

        ParametersResultModel? resultModel;
        // A miss calls the service and caches the result for later cells of the same row.
        if (_cache.ContainsKey(row.Id))
        {
            resultModel = _cache[row.Id];
        }
        else
        {
            var service = new ParametersValuesService(row.Id);
            resultModel = await service.ExecuteAsync(true);
            _cache.TryAdd(row.Id, resultModel);
        }

        if (resultModel == null) return;

        if (e.Column.FieldName == ParametersMessageCol)
        {
            e.Value = string.Join("\r\n", resultModel.Messages
                .Select(s => $"{s.MessageType:G}: {s.Message}"));
            return;
        }

        // A field name such as p_17 yields parameter Id 17; a name that doesn't parse, or an Id
        // absent from the result, leaves the cell without a value.
        if (!int.TryParse(e.Column.FieldName.Replace("p_", ""), out var parameterId)) return;
        var param = resultModel.Parameters.FirstOrDefault(f => f.ParameterId == parameterId);
        if (param == null) return;

        e.Value = param.Value;

    }
}
