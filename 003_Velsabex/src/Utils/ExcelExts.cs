/*
 * Converts an Excel workbook to PDFs through Excel COM interop and DevExpress. ExceltoPdf exports
 * each sheet except two named service sheets to its own PDF. MergePdf then joins the sheets whose
 * names contain "Протокол" or "Приложение" into one combined file. The returned list holds the
 * per-sheet PDFs in sheet order, followed by the combined file.
 */
using System.Runtime.InteropServices;
using DevExpress.Pdf;

namespace Velsabex.Utils;

public static class ExcelExts
{
    public static List<string> ExceltoPdf(string excelFilename, string outputDirectory, string? filePrefix = null)
    {
        var res = new List<string>();
        var name = Path.GetFileNameWithoutExtension(excelFilename);

        Microsoft.Office.Interop.Excel.ApplicationClass? excelApp = null;
        Microsoft.Office.Interop.Excel.Workbook? workbook = null;

        try
        {
            excelApp = new Microsoft.Office.Interop.Excel.ApplicationClass
            {
                Visible = false,
                DisplayAlerts = false
            };
            // The workbook is opened read-only and alerts are off, so the hidden Excel instance
            // neither changes the source nor stops on a prompt.
            workbook = excelApp.Workbooks.Open(excelFilename, ReadOnly: true);

            // Recalculates every formula before export so the PDFs show current values.
            excelApp.CalculateFullRebuild();

            var filenames = new List<string>();

            foreach (Microsoft.Office.Interop.Excel.Worksheet sheet in workbook.Worksheets)
            {
                if (!sheet.Name.Equals("Преамбула", StringComparison.InvariantCultureIgnoreCase) &&
                    !sheet.Name.Equals("Тэги и значения", StringComparison.InvariantCultureIgnoreCase))
                {
                    // File names are the prefix, or else the workbook name without extension, plus
                    // "_" and the sheet name. Sheet "Протокол 1" of Report.xlsx gives
                    // Report_Протокол 1.pdf.
                    var filename = Path.Combine(outputDirectory, $"{(string.IsNullOrWhiteSpace(filePrefix) ? name : filePrefix)}_{sheet.Name}.pdf");
                    sheet.ExportAsFixedFormat(Microsoft.Office.Interop.Excel.XlFixedFormatType.xlTypePDF, filename);
                    res.Add(filename);

                    if (sheet.Name.Contains("Протокол", StringComparison.InvariantCultureIgnoreCase) ||
                        sheet.Name.Contains("Приложение", StringComparison.InvariantCultureIgnoreCase))
                    {
                        filenames.Add(filename);
                    }
                }
            }

            // Excel is closed and released before merging. Setting the references to null keeps
            // the finally block from closing them a second time.
            workbook.Close();
            Marshal.FinalReleaseComObject(workbook);
            workbook = null;
            excelApp.Quit();
            Marshal.FinalReleaseComObject(excelApp);
            excelApp = null;

            // Объединяем файлы в один
            var outputFName = Path.Combine(outputDirectory, $"{(string.IsNullOrWhiteSpace(filePrefix) ? name : filePrefix)}_Протоколы.pdf");
            // MergePdf is called even when no sheet name matched and filenames is empty.
            MergePdf(filenames, outputFName);
            res.Add(outputFName);

            return res;
        }
        catch (Exception ex)
        {
            // Errors are logged and rethrown. The finally block then closes and releases any Excel
            // objects still held.
            Program.Log.Error(ex);
            throw;
        }
        finally
        {
            if (workbook != null)
            {
                workbook.Close();
                Marshal.FinalReleaseComObject(workbook);
            }
            if (excelApp != null)
            {
                excelApp.Quit();
                Marshal.FinalReleaseComObject(excelApp);
            }
        }
    }

    /// <summary>
    /// Объединяет pdf файлы в один 
    /// </summary>
    /// <param name="filenames"></param>
    /// <param name="outputFilename"></param>
    public static void MergePdf(List<string> filenames, string outputFilename)
    {
        // Pages are appended in list order, so the combined PDF follows sheet order.
        using var processor = new PdfDocumentProcessor();
        // Создаем пустой выходной документ
        processor.CreateEmptyDocument(outputFilename);
        
        foreach (var inputPdfPath in filenames)
        {
            processor.AppendDocument(inputPdfPath);
        }
        
        processor.CloseDocument();
    }
}
