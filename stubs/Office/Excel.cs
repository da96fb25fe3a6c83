// Stand-in for Microsoft.Office.Interop.Excel (Office automation, not to be had here): the members
// that Velsabex's Utils/ExcelExts.cs names. A workbook (.xlsx) lists its sheets from its own
// workbook.xml; a sheet is exported to PDF by LibreOffice from a copy in which every other sheet is
// hidden (LibreOffice does not print hidden sheets).
using System.IO.Compression;
using System.Xml.Linq;
using DxPdfLib;

namespace Microsoft.Office.Interop.Excel;

public enum XlFixedFormatType
{
    xlTypePDF = 0
}

public class ApplicationClass
{
    public bool Visible { get; set; }
    public bool DisplayAlerts { get; set; }
    public Workbooks Workbooks { get; } = new();

    /// <summary>LibreOffice recalculates when it loads the copy it exports, so nothing is left to do here.</summary>
    public void CalculateFullRebuild()
    {
    }

    public void Quit()
    {
    }
}

public class Workbooks
{
    public Workbook Open(string Filename, bool ReadOnly = false) => new(Filename);
}

public class Workbook
{
    private static readonly XNamespace Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

    public Workbook(string filename)
    {
        using var zip = ZipFile.OpenRead(filename);
        using var stream = zip.GetEntry("xl/workbook.xml")!.Open();
        Worksheets = XDocument.Load(stream).Descendants(Main + "sheet")
            .Select(s => new Worksheet(filename, (string)s.Attribute("name")!)).ToList();
    }

    public List<Worksheet> Worksheets { get; }

    public void Close()
    {
    }
}

public class Worksheet(string workbook, string name)
{
    private static readonly XNamespace Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

    public string Name { get; } = name;

    public void ExportAsFixedFormat(XlFixedFormatType type, string filename)
    {
        var copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), Path.GetFileName(workbook));
        Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
        try
        {
            File.Copy(workbook, copy);
            using (var zip = ZipFile.Open(copy, ZipArchiveMode.Update))
            {
                var entry = zip.GetEntry("xl/workbook.xml")!;
                XDocument xml;
                using (var stream = entry.Open())
                    xml = XDocument.Load(stream);
                foreach (var sheet in xml.Descendants(Main + "sheet"))
                    sheet.SetAttributeValue("state", (string)sheet.Attribute("name")! == Name ? null : "hidden");
                // The sheet exported becomes the active one, as a hidden sheet can't be.
                var view = xml.Descendants(Main + "workbookView").FirstOrDefault();
                view?.SetAttributeValue("activeTab", xml.Descendants(Main + "sheet").TakeWhile(s => (string)s.Attribute("name")! != Name).Count());
                view?.SetAttributeValue("firstSheet", null);
                entry.Delete();
                using var output = zip.CreateEntry("xl/workbook.xml").Open();
                xml.Save(output);
            }
            DxPdf.XlsToPdf(copy, filename, true, true);
        }
        finally
        {
            Directory.Delete(Path.GetDirectoryName(copy)!, true);
        }
    }
}
