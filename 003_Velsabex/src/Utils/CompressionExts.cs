/*
 * Packs files into a zip archive built in memory, and unpacks a zip file from disk into a folder.
 * Before each entry is written, IsInsideFolder checks that its resolved path stays under the
 * target folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

 

namespace Velsabex.Utils;

public static class CompressionExts
{
    /// <summary>
    /// Entries are named by file name only, so source folder structure is not kept.
    /// </summary>
    public static byte[] CreateArchive(List<string> filePaths)
    {
        using var memoryStream = new MemoryStream();
        // leaveOpen is true so the stream stays usable after the archive is disposed. Disposing
        // the archive is what finishes the zip data, so the bytes are read only after this block.
        using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
        {
            foreach (var filePath in filePaths)
            {
                var entry = archive.CreateEntry(Path.GetFileName(filePath), CompressionLevel.Fastest);
                using var entryStream = entry.Open();
                using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                fileStream.CopyTo(entryStream);
            }
        }
        memoryStream.Position = 0;
        return memoryStream.ToArray();
    }

    public static List<string> ExtractArchive(string archivePath, string extractPath)
    {
        var filePaths = new List<string>();
        using (var archive = ZipFile.OpenRead(archivePath))
        {
            foreach (var entry in archive.Entries)
            {
                // FullName may contain subfolders and segments such as "..", so the path is
                // checked before anything is created.
                var filePath = Path.Combine(extractPath, entry.FullName);
                if (!IsInsideFolder(extractPath, filePath))
                    throw new IOException($"Элемент архива '{entry.FullName}' указывает за пределы папки распаковки");
                // Runs for directory entries too, so empty folders from the archive are recreated.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                // An empty Name means the entry is a directory.
                if (string.IsNullOrEmpty(entry.Name))
                    continue;
                // Existing files with the same path are overwritten.
                entry.ExtractToFile(filePath, true);
                filePaths.Add(filePath);
            }
        }
        return filePaths;
    }

    /// <summary>
    /// Both paths are resolved to full form. A trailing separator is appended so that a folder
    /// "out" does not also match a sibling "output". The prefix check ignores case, and an empty
    /// folder means the current directory.
    /// </summary>
    private static bool IsInsideFolder(string folder, string path)
    {
        var basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
        if (!basePath.EndsWith(Path.DirectorySeparatorChar) && !basePath.EndsWith(Path.AltDirectorySeparatorChar))
            basePath += Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
    }
}
