// Stand-in for the MimeMapping package (not served here): the MIME type of a file name by its
// extension, for the file types Velsabex stores and the common others.
namespace MimeMapping;

public static class MimeUtility
{
    public const string UnknownMimeType = "application/octet-stream";

    private static readonly Dictionary<string, string> Types = new(StringComparer.OrdinalIgnoreCase)
    {
        ["pdf"] = "application/pdf",
        ["xls"] = "application/vnd.ms-excel",
        ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
        ["doc"] = "application/msword",
        ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        ["rtf"] = "application/rtf",
        ["odt"] = "application/vnd.oasis.opendocument.text",
        ["ods"] = "application/vnd.oasis.opendocument.spreadsheet",
        ["jpg"] = "image/jpeg",
        ["jpeg"] = "image/jpeg",
        ["png"] = "image/png",
        ["gif"] = "image/gif",
        ["bmp"] = "image/bmp",
        ["tif"] = "image/tiff",
        ["tiff"] = "image/tiff",
        ["dcr"] = "application/x-director",
        ["zip"] = "application/zip",
        ["7z"] = "application/x-7z-compressed",
        ["rar"] = "application/vnd.rar",
        ["sig"] = "application/pgp-signature",
        ["p7s"] = "application/pkcs7-signature",
        ["txt"] = "text/plain",
        ["csv"] = "text/csv",
        ["xml"] = "application/xml",
        ["json"] = "application/json",
        ["htm"] = "text/html",
        ["html"] = "text/html",
    };

    /// <summary>
    /// A path or name is reduced to its extension; a string without a dot is taken as the extension
    /// itself. Unknown extensions give application/octet-stream.
    /// </summary>
    public static string GetMimeMapping(string file)
    {
        if (file == null)
            throw new ArgumentNullException(nameof(file));
        var extension = file.IndexOf('.') >= 0 ? Path.GetExtension(file).TrimStart('.') : file;
        return Types.TryGetValue(extension, out var type) ? type : UnknownMimeType;
    }
}
