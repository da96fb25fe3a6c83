/*
 * Writes a ParametersResultModel to a one-sheet xlsx workbook with DevExpress Spreadsheet. An
 * optional message table, sorted by type, comes first, followed by a parameter table sorted by
 * tag. The file is saved under a temporary name and returned as a single ReportResultModel whose
 * title comes from the payload. The workbook is disposed in a finally block, so it is released on
 * failure as well.
 */
using System.Drawing;
using Velsabex.Reports;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Parameters;
using DevExpress.Spreadsheet;

namespace Velsabex.Services;

/// <summary>
/// The BaseModel constraint provides payload.Id, which becomes the report's SourceId.
/// </summary>
public class ParametersValuesReport<T> : IReport<T> where T : BaseModel
{
    public async Task<List<ReportResultModel>> ExecuteAsync(T payload, ParametersResultModel parameters)
    {
        var workbook = new Workbook();
        try
        {
            var worksheet = workbook.Worksheets[0];
            worksheet.Name = "Параметры и значения";
            workbook.Unit = DevExpress.Office.DocumentUnit.Point;
            // Batches cell changes; the inner finally pairs it with EndUpdate so the workbook does
            // not stay in update mode when a row throws.
            workbook.BeginUpdate();
            try
            {
                // Rows use 1-based A1-style addressing, so the first header goes in row 1.
                var currentRow = 1;
                if (parameters.Messages.Any())
                {
                    // Sorting by the enum value keeps messages of the same type together.
                    var messages = parameters.Messages
                        .OrderBy(o => o.MessageType).ToList();

                    worksheet.Cells[$"A{currentRow}"].Value = "Тип";
                    worksheet.Cells[$"B{currentRow}"].Value = "Текст";

                    CellRange cellRangeMess = worksheet.Range[$"A{currentRow}:B{currentRow}"];
                    cellRangeMess.FillColor = Color.LightGray;
                    cellRangeMess.Font.Bold = true;
                    cellRangeMess.Alignment.Horizontal = SpreadsheetHorizontalAlignment.Center;

                    foreach (var message in messages)
                    {
                        currentRow++;
                        worksheet.Cells[$"A{currentRow}"].Value = message.MessageType.ToString("G");
                        worksheet.Cells[$"B{currentRow}"].Value = message.Message;
                    }

                    // Leaves one blank row. For example, a header in row 1 and 3 messages in rows
                    // 2–4 give currentRow 6, which puts the parameter header in row 6 and leaves
                    // row 5 empty.
                    currentRow += 2;
                }

                var row = currentRow;
                worksheet.Cells[$"A{row}"].Value = "Обозначение в макете";
                worksheet.Cells[$"B{row}"].Value = "Значение";
                worksheet.Cells[$"C{row}"].Value = "Наименование";
                worksheet.Cells[$"D{row}"].Value = "Тип";
                worksheet.Cells[$"E{row}"].Value = "Источник (факт)";
                worksheet.Cells[$"F{row}"].Value = "Наименование источника";
                worksheet.Cells[$"G{row}"].Value = "Имя файла";

                CellRange cellRange = worksheet.Range[$"A{row}:G{row}"];
                cellRange.FillColor = Color.LightGray;
                cellRange.Font.Bold = true;
                cellRange.Alignment.Horizontal = SpreadsheetHorizontalAlignment.Center;

                // When Parameters is null, only the header row is written.
                if (parameters.Parameters != null)
                    foreach (var parameter in parameters.Parameters.OrderBy(o => o.Tag))
                        try
                        {
                            row++;
                            worksheet.Cells[$"A{row}"].Value = parameter.Tag;
                            worksheet.Cells[$"B{row}"].SetValue(parameter.Value.CellValueOf());
                            worksheet.Cells[$"C{row}"].Value = $"{parameter.ParameterName} #{parameter.ParameterId}";
                            // Holds the runtime type name of the value, or an empty string when
                            // the value is null.
                            worksheet.Cells[$"D{row}"].Value = parameter.Value?.GetType().Name ?? "";
                            worksheet.Cells[$"E{row}"].Value = parameter.SourceType.ToString("G");
                            worksheet.Cells[$"F{row}"].Value = parameter.MasterName;
                            worksheet.Cells[$"G{row}"].Value = parameter.Filename;
                            worksheet.Cells[$"B{row}"].Alignment.Vertical = SpreadsheetVerticalAlignment.Top;
                            worksheet.Cells[$"B{row}"].Alignment.WrapText = true;
                            worksheet.Cells[$"B{row}"].Alignment.Horizontal = SpreadsheetHorizontalAlignment.Left;
                        }
                        catch (Exception e)
                        {
                            // Adds the tag and Id so the failing row can be identified; the
                            // exception propagates out after EndUpdate and Dispose have run.
                            throw new Exception(
                                $"Ошибка при выводе {parameter.Tag} #{parameter.Id}: {e.Message}\r\n{e.StackTrace}",
                                e);
                        }

                // Fits columns at indexes 0 through 9, which covers the seven used columns A–G.
                worksheet.Columns.AutoFit(0, 9);
            }
            finally
            {
                workbook.EndUpdate();
            }

            // Recalculates once all updates are done and before saving.
            workbook.CalculateFullRebuild();

            var title = payload.GetType().Name;
            // Uses the payload's Name property value when its type has one, otherwise the type
            // name, for example "Параметры и значения, DocBlankIncomeModel.xlsx".
            if (payload.GetType().IsPropertyExists("Name")) title = Convert.ToString(payload.GetValue("Name"));

            var result = new ReportResultModel
            {
                Title = $"Параметры и значения, {title}.xlsx",
                MimeType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                Filename = Exts.GetTempFilename("xlsx"),
                SourceId = payload.Id
            };
            // The caller receives the path of the saved file in Filename.
            await workbook.SaveDocumentAsync(result.Filename, DevExpress.Spreadsheet.DocumentFormat.OpenXml);
            return [result];
        }
        finally
        {
            // Runs on success and on failure, including exceptions thrown by the row loop.
            workbook?.Dispose();
        }
    }
}
