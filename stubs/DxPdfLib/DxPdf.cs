// Stand-in for DxPdfLib's DxPdf (a private PDF library, not to be had here): page images through
// poppler-utils' pdftoppm, Excel and Word files to PDF through LibreOffice (soffice --headless).
using System.Diagnostics;

namespace DxPdfLib;

public static class DxPdf
{
    /// <summary>JPEG of each of the first <paramref name="pages"/> pages, the long side scaled to <paramref name="size"/> pixels.</summary>
    public static IEnumerable<byte[]> PdfToJpeg(string pdfPath, int size, int pages)
    {
        var dir = TempDir();
        try
        {
            Run("pdftoppm", $"-jpeg -scale-to {size} -f 1 -l {pages} {Quote(pdfPath)} {Quote(Path.Combine(dir, "p"))}");
            // pdftoppm names the pages p-1.jpg or p-01.jpg…, so shorter names come first.
            return Directory.GetFiles(dir, "p-*.jpg").OrderBy(f => f.Length).ThenBy(f => f, StringComparer.Ordinal)
                .Select(File.ReadAllBytes).ToList();
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    /// <summary>Every sheet of the workbook, as LibreOffice lays it out, to one PDF (the callers pass true, true).</summary>
    public static void XlsToPdf(string source, string pdfPath, bool allSheets, bool fitToPage) => ToPdf(source, pdfPath);

    public static void DocToPdf(string source, string pdfPath) => ToPdf(source, pdfPath);

    private static void ToPdf(string source, string pdfPath)
    {
        var dir = TempDir();
        try
        {
            // A profile of its own, so a LibreOffice the user has open does not take the job over.
            var profile = new Uri(Path.Combine(Path.GetTempPath(), "velsabex-soffice")).AbsoluteUri;
            Run("soffice", $"--headless --norestore -env:UserInstallation={profile} --convert-to pdf --outdir {Quote(dir)} {Quote(source)}");
            var pdf = Path.Combine(dir, Path.GetFileNameWithoutExtension(source) + ".pdf");
            if (!File.Exists(pdf))
                throw new Exception($"LibreOffice не сделал PDF из '{source}'");
            File.Copy(pdf, pdfPath, true);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    private static string TempDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

    private static string Quote(string s) => "\"" + s.Replace("\"", "\\\"") + "\"";

    private static void Run(string file, string arguments)
    {
        using var p = Process.Start(new ProcessStartInfo(file, arguments)
        {
            UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
        })!;
        var output = p.StandardOutput.ReadToEndAsync();
        var error = p.StandardError.ReadToEndAsync();
        if (!p.WaitForExit(180_000))
        {
            p.Kill();
            throw new TimeoutException($"{file} не закончил работу за 3 минуты");
        }
        p.WaitForExit();
        if (p.ExitCode != 0)
            throw new Exception($"{file} завершился с кодом {p.ExitCode}: {error.Result.Trim()} {output.Result.Trim()}");
    }
}
