using System.Drawing;
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Velsabex.Utils;
using JalriTo;
using Newtonsoft.Json;

namespace Velsabex.Services;

/// <summary>Архив подписанного дела: файлы и откреплённые подписи.</summary>
/// <remarks>К каждому подписанному документу — в той же папке его подпись «&lt;имя файла&gt;.sig».</remarks>
public static class SignedCaseArchive
{
    public const string CaseFolder = "Дело";
    public const string SeparateFolder = "Вне дела";
    public const string PhotoFolder = "Фото";

    /// <summary>Лист подписей в корне архива.</summary>
    public const string SignaturesSheet = "Лист подписей.txt";

    /// <summary>Единственный документ дела заданного типа; у него должна быть подпись.</summary>
    public static Entry SignedDocument(IReadOnlyList<Entry> entries, FileType type)
    {
        var found = entries.Where(e => e.FileType == type.ToString()).ToList();
        var title = type.GetDisplayName();
        if (found.Count == 0) throw new InvalidDataException($"в подписанном деле нет «{title}»");
        if (found.Count > 1) throw new InvalidDataException($"в подписанном деле «{title}» несколько: {string.Join(", ", found.Select(f => f.Path))}");
        // A document of the type found without a signature path means it was not in the signing
        // order, so the case must be re-signed rather than packed with it unsigned.
        if (found[0].Signature == null)
            throw new InvalidDataException($"«{title}» в подписанном деле не подписан — его нет в очерёдности подписания; переподпишите дело");
        return found[0];
    }

    /// <summary>Имя откреплённой подписи файла: рядом «документ.pdf» и «документ.pdf.sig».</summary>
    public static string SignatureName(string fileName) => fileName + ".sig";

    /// <summary>Уникальное имя без учёта регистра; недопустимые символы заменяются на «_».</summary>
    public static string UniqueName(string name, ISet<string> taken)
    {
        // Invalid characters become "_" before trimming, so a name of only spaces trims to empty
        // and falls back to the default below.
        var clean = new string(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray()).Trim();
        if (clean.Length == 0) clean = "файл";
        var result = clean;
        // The taken set holds lower-cased names, so "A.pdf" and "a.pdf" collide; on a clash the
        // number goes before the extension, e.g. "act.pdf" becomes "act (2).pdf", then "act
        // (3).pdf".
        for (var n = 2; !taken.Add(result.ToLowerInvariant()); n++)
            result = $"{Path.GetFileNameWithoutExtension(clean)} ({n}){Path.GetExtension(clean)}";
        return result;
    }

    /// <summary>Дата и время съёмки из EXIF.</summary>
    /// <remarks><see href="https://www.awaresystems.be/imaging/tiff/tifftags/privateifd/exif/datetimeoriginal.html"/>
    /// <see href="https://stackoverflow.com/questions/2059020/does-a-jpegs-exif-datetimeoriginal-refer-to-locale-time-or-gmt"/></remarks>
    public static DateTime? ExifTaken(byte[] image)
    {
        try
        {
            using var stream = new MemoryStream(image);
            // Image data is not validated here; any failure to read the image or its tags is
            // swallowed and yields null.
            using var img = Image.FromStream(stream, false, false);
            // DateTimeOriginal is tried first and the general DateTime tag only as a fallback.
            foreach (var tag in new[] { 36867 /* DateTimeOriginal */, 306 /* DateTime */ })
            {
                if (!img.PropertyIdList.Contains(tag)) continue;
                var item = img.GetPropertyItem(tag);
                // EXIF ASCII values end in NUL and may be padded with spaces, which would make the
                // exact parse fail.
                var text = Encoding.ASCII.GetString(item!.Value!).TrimEnd('\0', ' ');
                // Dates before 1990 or more than a day ahead of local now are rejected, and the
                // next tag is tried; the one-day margin allows for time zone differences.
                if (DateTime.TryParseExact(text, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var taken)
                    && taken.Year >= 1990 && taken <= DateTime.Now.AddDays(1))
                    return taken;
            }
        }
        catch (Exception)
        {
        }
     return null;
  }

  /// <summary>Подписи одного документа — по порядку шагов — в одну совместную подпись CAdES.</summary>
  public static byte[] MergedSignature(IEnumerable<Signature> signaturesOfItem) =>
      CmsSignatures.MergeDetached(signaturesOfItem.OrderBy(s => s.Step).Select(s => s.Data).ToList());

  /// <summary>Собрать zip-архив: лист подписей, manifest.json, файлы дела и к каждому подписанному — его совместная подпись.</summary>
  public static byte[] Build(string root, Header header, IReadOnlyList<Item> items, IReadOnlyList<Signature> signatures)
  {
   // Signatures are grouped by file index and sorted by step once here; the manifest, the sheet
   // and the merged .sig all reuse this order, so a file with no signatures simply has no key and
   // gets no .sig.
   var byItem = signatures.GroupBy(s => s.ItemIndex).ToDictionary(g => g.Key, g => g.OrderBy(s => s.Step).ToList());
   var manifest = new
    {
     header.DocClaimId, header.DocClaimName, header.Laboratory, header.JobId, header.SignLevel, built = header.Built,
     files = items.Select((item, index) => new
         {
          path = $"{item.Folder}/{item.Name}",
          signature = byItem.ContainsKey(index) ? $"{item.Folder}/{SignatureName(item.Name)}" : null,
          item.Kind,
          item.FileType,
          sha256 = Convert.ToHexString(SHA256.HashData(item.Data)),
          item.Pages,
          time = item.Time
         }),
     // путь и имя файла — от подписанного файла; одна строка на подписанта
     signatures = signatures.OrderBy(s => s.Step).ThenBy(s => s.ItemIndex).Select(s =>
         {
          // ItemIndex must be a valid index into items; an out-of-range value throws here.
          var item = items[s.ItemIndex];
          return new
          {
           path = $"{item.Folder}/{item.Name}",
           signature = $"{item.Folder}/{SignatureName(item.Name)}",
           s.Step, s.Role, s.Signer, s.Thumbprint, s.SerialNumber, signedAt = s.SignedAt, timestampAt = s.TimestampAt,
           s.Level
          };
         })
    };
   using var ms = new MemoryStream();
   // leaveOpen is true so the memory stream outlives the archive; the archive must be disposed
   // before ToArray so its central directory is written.
   using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true, Encoding.UTF8))
    {
     Add(zip, $"{root}/{SignaturesSheet}", Sheet(header, items, byItem), header.Built);
     Add(zip, $"{root}/manifest.json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(manifest, Formatting.Indented)), header.Built);
     for (var index = 0; index < items.Count; index++)
     {
      var item = items[index];
      // Each file entry keeps the file's own time, not the build time, so unpacked files show when
      // the file was made.
      Add(zip, $"{root}/{item.Folder}/{item.Name}", item.Data, item.Time);
      if (byItem.TryGetValue(index, out var signs))
       Add(zip, $"{root}/{item.Folder}/{SignatureName(item.Name)}", MergedSignature(signs), signs.Max(s => s.TimestampAt ?? s.SignedAt));
     }
    }
   return ms.ToArray();
  }

  /// <summary>Что за чем идёт и кем подписано — человеку, открывшему ZIP без программы.</summary>
  private static byte[] Sheet(Header header, IReadOnlyList<Item> items, Dictionary<int, List<Signature>> byItem)
   {
    var text = new StringBuilder();
    text.AppendLine($"Подписанное дело: {header.DocClaimName}");
    text.AppendLine($"Лаборатория: {header.Laboratory}");
    text.AppendLine($"Уровень подписи: {header.SignLevel}. Собрано: {header.Built:dd.MM.yyyy HH:mm:ss}");
    text.AppendLine();
    text.AppendLine("К каждому подписанному файлу приложена одна откреплённая подпись «<имя файла>.sig» со всеми");
    text.AppendLine("его подписантами (совместная подпись CAdES). Проверка — Контур.Крипто («Проверить подпись»),");
    text.AppendLine("КриптоАРМ или Госуслуги: выбрать файл и его .sig, будут показаны все подписи. Один человек мог");
    text.AppendLine("подписать документ дважды (Акт приёма-передачи — при приёме и при возврате): две подписи");
    text.AppendLine("различаются временем. У дозаверенной подписи (CAdES-X Long Type 1) два времени: время подписи —");
    text.AppendLine("когда подписано, и время штампа — доверенное, от службы штампов времени при дозаверении.");
    for (var i = 0; i < items.Count; i++)
     {
      var item = items[i];
      text.AppendLine();
      text.AppendLine($"{item.Folder}/{item.Name}{(item.Pages is { } p ? $" — листов: {p}" : "")}");
      // Files without signatures are still listed, marked as not signed, so the sheet covers every
      // file in the archive.
      if (!byItem.TryGetValue(i, out var signs)) { text.AppendLine("    не подписывается"); continue; }
      text.AppendLine($"    подпись: {SignatureName(item.Name)}");
      foreach (var s in signs)
       text.AppendLine($"    шаг {s.Step}: {s.Role} — {s.Signer}, подписано {s.SignedAt:dd.MM.yyyy HH:mm:ss}{(s.TimestampAt is { } t ? $", штамп времени {t:dd.MM.yyyy HH:mm:ss}" : "")}, сертификат {s.SerialNumber}");
     }
    // A UTF-8 BOM is prepended so plain text editors detect the Cyrillic text as UTF-8.
    return Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(text.ToString())).ToArray();
   }

  /// <summary>Запись с датой файла вместо даты упаковки.</summary>
  private static void Add(ZipArchive zip, string path, byte[] data, DateTime time)
  {
   var entry = zip.CreateEntry(path, CompressionLevel.Optimal);
   // ZIP хранит дату в MS-DOS — диапазон 1980–2107, вне него открытие падает; берём ближайший поддерживаемый край
   entry.LastWriteTime = time.Year < 1980 ? new DateTime(1980, 1, 1) : time.Year > 2107 ? new DateTime(2107, 12, 31) : time;
   using var raw = entry.Open();
   raw.Write(data, 0, data.Length);
  }

  /// <summary>Файл дела.</summary>
  /// <param name="Folder">Папка внутри архива.</param>
  /// <param name="Pages">Число листов, если известно.</param>
  public sealed record Item(string Folder, string Name, byte[] Data, DateTime Time, string Kind, string FileType, int? Pages);

  /// <summary>Подпись одного подписанта под документом дела.</summary>
  /// <param name="ItemIndex">Номер подписанного файла в списке файлов дела.</param>
  /// <param name="Data">Откреплённая подпись CAdES этого подписанта.</param>
  /// <param name="TimestampAt">Время штампа времени, если подпись дозаверена.</param>
  public sealed record Signature(int ItemIndex, int Step, string Role, string Signer, string Thumbprint, string SerialNumber, DateTime SignedAt, byte[] Data, string Level, DateTime? TimestampAt = default);

  /// <summary>Шапка карточки.</summary>
  public sealed record Header(int DocClaimId, string DocClaimName, string Laboratory, int JobId, string SignLevel, DateTime Built);

  /// <summary>Файл подписанного дела и путь к его подписи, если она есть.</summary>
  public sealed record Entry(string Path, string? Signature, string Kind, string FileType, string Sha256, byte[] Data, DateTime Time);
}
