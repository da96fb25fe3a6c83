using JalriTo;
using DxPdfLib;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Velsabex.Services;

/// <summary>
/// Миниатюры 256px по длинной стороне в формате JPEG. Файл миниатюры имеет то же имя,
/// что и вложение, плюс «.jpg»: `AllFiles/{Id}.{ext}` → `AllFiles/{Id}.{ext}.jpg`.
/// </summary>
public static class ThumbnailsService {
    /// <summary>
    /// The longest side of a thumbnail, in pixels, for both images and PDF pages.
    /// </summary>
    public const int Size = 256;

    /// <summary>Хвост имени файла миниатюры.</summary>
    private const string Extension = ".jpg";

    /// <summary>MIME-тип PDF, превращается первой страницей.</summary>
    private const string MimePdf = "application/pdf";

    private const string MimeJpeg = "image/jpeg";

    private const string MimePng = "image/png";

    /// <summary>
    /// Лог ошибок построения миниатюр.
    /// </summary>
    public static Action<Exception, string?>? Logger { get; set; }

    /// <summary>Полный путь файла миниатюры.</summary>
    public static string? GetPath(string? storageFilename) {
        // For example "AllFiles/12.pdf" becomes "AllFiles/12.pdf.jpg".
        return string.IsNullOrWhiteSpace(storageFilename) ? null : storageFilename + Extension;
    }

    /// <summary>Полный путь файла миниатюры записи; null у недоступного файла.</summary>
    public static string? GetPath(FileModel? file) {
        // A record without Created gives null and no path.
        return file is { Created: not null } ? GetPath(FilesCrudService.GetStorageFilePath(file)) : null;
    }

    /// <summary>true, если из исходного файла миниатюра строится без посредника: PDF и изображения.</summary>
    public static bool IsSupported(string? mimeType) {
        return mimeType is MimePdf or MimeJpeg or MimePng;
    }

    /// <summary>
    /// Построение миниатюры по PDF или изображению, остальные форматы — через промежуточный PDF.
    /// Отсутствующий исходный файл, пустой результат и ошибки возвращают false.
    /// </summary>
    public static async Task<bool> CreateAsync(string sourceFilename, string? mimeType, string? thumbnailFilename, string? pdfFilename = null) {
        if (string.IsNullOrWhiteSpace(thumbnailFilename)) {
            return false;
        }

        try {
            byte[]? bytes;
            // PDF and images are read directly; any other type needs a PDF already built next to
            // it.
            if (IsSupported(mimeType)) {
                if (!HasContent(sourceFilename)) {
                    return false;
                }

                bytes = mimeType == MimePdf ? CreateFromPdf(sourceFilename) : CreateFromImage(sourceFilename);
            } else {

                // В остальных случаях миниатюра строится с промежуточного PDF, если был уже построен
                if (!HasContent(pdfFilename)) {
                    return false;
                }

                bytes = CreateFromPdf(pdfFilename!);
            }

            if (bytes == null || bytes.Length == 0) {
                return false;
            }

            await WriteAsync(thumbnailFilename, bytes);
            return true;
        } catch (Exception ex) {
            // Any failure is logged and reported as false, so callers never see an exception.
            Log(ex, $"Не удалось построить миниатюру '{thumbnailFilename}' из '{sourceFilename}' ({mimeType})");
            return false;
        }
    }

    /// <summary>
    /// Errors inside the logger are swallowed so logging cannot break thumbnail building.
    /// </summary>
    private static void Log(Exception exception, string message) {
        try {
            Logger?.Invoke(exception, message);
        } catch {

            // Подсистема лога недоступна, в миниатюре ничего не меняется от этого
        }
    }

    private static bool HasContent(string? filename) {
        if (string.IsNullOrWhiteSpace(filename)) {
            return false;
        }

        var file = new FileInfo(filename);
        // A zero-length file counts as absent, because it cannot be decoded.
        return file.Exists && file.Length > 0;
    }

    /// <summary>
    /// Изображения не больше размера перекодируются в JPEG без масштабирования,
    /// большие уменьшаются до <see cref="Size"/> по длинной стороне.
    /// </summary>
    private static byte[]? CreateFromImage(string sourceFilename) {
        using var image = Image.FromFile(sourceFilename);
        var longSide = Math.Max(image.Width, image.Height);
        if (longSide <= 0) {
            return null;
        }

        using var jpeg = new MemoryStream();
        // Small images are redrawn onto a 24-bit RGB bitmap before saving, since JPEG has no alpha
        // channel.
        if (longSide <= Size) {
            using var copy = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb);
            using (var graphics = Graphics.FromImage(copy)) {
                graphics.DrawImage(image, 0, 0, image.Width, image.Height);
            }

            copy.Save(jpeg, ImageFormat.Jpeg);
            return jpeg.ToArray();
        }

        // Example: 1024x512 gives scale 0.25 and a 256x128 result; Math.Max keeps each side at
        // least 1 pixel.
        var scale = Size / Convert.ToDouble(longSide);
        var width = Math.Max(1, Convert.ToInt32(Convert.ToDouble(image.Width) * scale));
        var height = Math.Max(1, Convert.ToInt32(Convert.ToDouble(image.Height) * scale));
        using var thumbnail = image.GetThumbnailImage(width, height, () => false, IntPtr.Zero);
        thumbnail.Save(jpeg, ImageFormat.Jpeg);
        return jpeg.ToArray();
    }

    /// <summary>
    /// JPEG первой страницы PDF, уменьшенной до <see cref="Size"/>.
    /// </summary>
    private static byte[]? CreateFromPdf(string pdfFilename) {
        // Only page 1 is rendered; an empty result comes back as null.
        return DxPdf.PdfToJpeg(pdfFilename, Size, 1).FirstOrDefault();
    }

    /// <summary>Запись через временный файл и замену, чтобы частичный JPEG не оказался на месте миниатюры.</summary>
    private static async Task WriteAsync(string thumbnailFilename, byte[] bytes) {
        var directory = Path.GetDirectoryName(thumbnailFilename);
        if (!string.IsNullOrWhiteSpace(directory)) {
            Directory.CreateDirectory(directory);
        }

        // A random suffix keeps temporary names from clashing when several writers target the same
        // thumbnail.
        var temporary = $"{thumbnailFilename}.{Path.GetRandomFileName()}";
        try {
            await File.WriteAllBytesAsync(temporary, bytes);
            // Move with overwrite replaces the old thumbnail only after the new bytes are fully
            // written.
            File.Move(temporary, thumbnailFilename, overwrite: true);
        } finally {
            // After a successful move the temporary file is already gone; the cleanup removes it
            // only when writing or moving failed.
            try {
                if (File.Exists(temporary)) {
                    File.Delete(temporary);
                }
            } catch (Exception ex) {
                Log(ex, $"Не удалось убрать временный файл миниатюры '{temporary}'");
            }
        }
    }
}
