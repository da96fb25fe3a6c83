/*
 * Writes a diagnostic Excel workbook for a claim, listing the parameter-preparation messages and
 * then every parameter with its value, type, source and file. All cells go into one worksheet
 * inside a BeginUpdate/EndUpdate pair. The workbook is then recalculated, saved to a temporary
 * .xlsx file and returned as a single report. It is disposed whether or not saving succeeds.
 */
using JalriTo.Documents;
using JalriTo.Parameters;
using Velsabex.Utils;
using DevExpress.Spreadsheet;
using static Velsabex.Utils.ReportsExts;

namespace Velsabex.Reports;

public class ParametersValuesDocClaimReport : IDocClaimReport
{
    public async Task<List<ReportResultModel>> ExecuteAsync(DocClaimModel claim, ParametersResultModel? parameters)
    {
        var workbook = new Workbook();

        try
        {
            var worksheet0 = workbook.Worksheets[0];
            worksheet0.Name = "Параметры и значения";

            workbook.Unit = DevExpress.Office.DocumentUnit.Centimeter;
            workbook.BeginUpdate();
            try
            {
                // Rows are 1-based to fit A1-style addresses. row always points at the last
                // written row, so each entry increments it first.
                var row = 1;

                if (parameters.Messages.Any())
                {
                    // Messages are sorted by the underlying value of MessageType.
                    var orderMessages = parameters.Messages.OrderBy(o => o.MessageType)
                                                  .ToList();

                    worksheet0.Cells[$"A{row}"].Value = "Тип";
                    worksheet0.Cells[$"B{row}"].Value = "Текст";


                    var rng = worksheet0.Range[$"A{row}:B{row}"];
                    rng.FillColor                                                   = System.Drawing.Color.LightGray;
                    rng.Font.Bold                                                   = true;
                    rng.Alignment.Horizontal                                        = SpreadsheetHorizontalAlignment.Center;

                    foreach (var message in orderMessages)
                    {
                        row++;

                        worksheet0.Cells[$"A{row}"].Value = message.MessageType.ToString();
                        worksheet0.Cells[$"B{row}"].Value = message.Message;
                    }

                    // This leaves one blank row between the last message and the parameter header.
                    // With no messages, the header lands on row 1.
                    row += 2;
                }

                var colRow = row;

                worksheet0.Cells[$"A{colRow}"].Value = "Обозначение в макете";
                worksheet0.Cells[$"B{colRow}"].Value = "Значение";
                worksheet0.Cells[$"C{colRow}"].Value = "Наименование";
                worksheet0.Cells[$"D{colRow}"].Value = "Тип";
                worksheet0.Cells[$"E{colRow}"].Value = "Источник (факт)";
                worksheet0.Cells[$"F{colRow}"].Value = "Наименование источника";
                worksheet0.Cells[$"G{colRow}"].Value = "Имя файла";

                var cells = worksheet0.Range[$"A{colRow}:G{colRow}"];
                cells.FillColor                                                 = System.Drawing.Color.LightGray;
                cells.Font.Bold                                                 = true;
                cells.Alignment.Horizontal                                      = SpreadsheetHorizontalAlignment.Center;

                // Parameters are sorted by Tag. Without a parameter list, only the header row is
                // written.
                if (parameters.Parameters is not null)
                {
                    foreach (var parameter in parameters.Parameters.OrderBy(o => o.Tag))
                    {
                        try
                        {
                            row++;

                            worksheet0.Cells[$"A{row}"].Value = parameter.Tag;
                            // CellValueOf turns the raw value into a spreadsheet cell value.
                            // Column D shows the runtime type name, or stays empty for null.
                            worksheet0.Cells[$"B{row}"].SetValue(parameter.Value.CellValueOf());
                            worksheet0.Cells[$"C{row}"].Value = $"{parameter.ParameterName} #{parameter.ParameterId}";
                            worksheet0.Cells[$"D{row}"].Value = parameter.Value == null ? "" : parameter.Value.GetType().Name;
                            worksheet0.Cells[$"E{row}"].Value = parameter.SourceType.ToString("G");
                            worksheet0.Cells[$"F{row}"].Value = parameter.MasterName;
                            worksheet0.Cells[$"G{row}"].Value = parameter.Filename;

                            worksheet0.Cells[$"B{row}"].Alignment.Vertical = SpreadsheetVerticalAlignment.Top;
                            worksheet0.Cells[$"B{row}"].Alignment.WrapText = true;
                            worksheet0.Cells[$"B{row}"].Alignment.Horizontal = SpreadsheetHorizontalAlignment.Left;
                        }
                        catch (Exception e)
                        {
                            // A failure on one parameter stops the whole export, and the rethrown
                            // message names its tag and id.
                            throw new Exception($"Ошибка при выводе {parameter.Tag} #{parameter.Id}: {e.Message}\r\n{e.StackTrace}", e);
                        }
                    }
                }

                // Fits columns 0 to 9, which include the seven used columns A to G.
                worksheet0.Columns.AutoFit(0, 9);
            }
            finally
            {
                workbook.EndUpdate();
            }

            // Recalculation runs once all cells have been written and the update block is closed.
            workbook.CalculateFullRebuild();

            // Title is the name shown for the report, while the workbook itself is saved to a
            // generated temporary path in Filename.
            var report = new ReportResultModel
                         {
                             Title      = $"Параметры и значения, {claim.Name}.xlsx",
                             MimeType   = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                             Filename   = Exts.GetTempFilename("xlsx"),
                             SourceId   = claim.Id
                         };

            await workbook.SaveDocumentAsync(report.Filename, DocumentFormat.OpenXml);

            return [report];
        }
        finally
        {
            // This outer finally disposes the workbook on every exit path, including failed saves
            // or row errors.
            workbook?.Dispose();
        }
    }
}
