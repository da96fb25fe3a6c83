// Stand-in for DevExpress.Office, DevExpress.Office.Utils and DevExpress.Drawing.Printing (DevExpress
// can't be had): measure units, their conversions and paper kinds shared by the document APIs, and
// the conversions the document APIs hand on to LibreOffice.
using System.Diagnostics;

namespace DevExpress.Office
{
    /// <summary>Unit of the numbers a document API takes and gives; Document is 1/300 inch.</summary>
    public enum DocumentUnit { Document, Inch, Millimeter, Centimeter, Point }

    internal static class UnitMath
    {
        /// <summary>Twips (1/1440 inch) in one unit.</summary>
        public static float Twips(DocumentUnit unit) => unit switch
        {
            DocumentUnit.Inch => 1440f,
            DocumentUnit.Millimeter => 1440f / 25.4f,
            DocumentUnit.Centimeter => 1440f / 2.54f,
            DocumentUnit.Point => 20f,
            _ => 1440f / 300f,
        };
    }

    /// <summary>Converts files with LibreOffice (<c>soffice --headless --convert-to</c>), one at a time.</summary>
    internal static class Soffice
    {
        static readonly SemaphoreSlim gate = new(1, 1);
        static readonly string profile = new Uri(Path.Combine(Path.GetTempPath(), "velsabex-soffice-" + Process.GetCurrentProcess().Id)).AbsoluteUri;

        /// <summary>Converts the file to the format (e.g. "pdf", "docx") in a new temporary folder; returns the new file.</summary>
        public static string Convert(string path, string format)
        {
            var dir = Path.Combine(Path.GetTempPath(), "soffice-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var info = new ProcessStartInfo("soffice", $"-env:UserInstallation={profile} --headless --norestore --convert-to {format} --outdir \"{dir}\" \"{path}\"")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true };
            gate.Wait();
            try
            {
                using var process = Process.Start(info)!;
                var output = process.StandardOutput.ReadToEndAsync();
                var errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                var result = Path.Combine(dir, Path.GetFileNameWithoutExtension(path) + "." + format.Split(':')[0]);
                return File.Exists(result) ? result : throw new InvalidOperationException($"LibreOffice did not convert {Path.GetFileName(path)} to {format}: {errors}{output.Result}");
            }
            finally { gate.Release(); }
        }
    }
}

namespace DevExpress.Office.Utils
{
    public static class Units
    {
        public static float InchesToDocumentsF(float value) => value * 300f;
        public static float DocumentsToTwipsF(float value) => value * 1440f / 300f;
    }

    /// <summary>A picture held by a document (its bytes).</summary>
    public class OfficeImage
    {
        public OfficeImage(byte[] data) => Data = data;
        public byte[] Data { get; }
    }
}

namespace DevExpress.Drawing.Printing
{
    /// <summary>Paper sizes, numbered as System.Drawing.Printing.PaperKind.</summary>
    public enum DXPaperKind { Custom = 0, Letter = 1, Legal = 5, A3 = 8, A4 = 9, A5 = 11 }
}
