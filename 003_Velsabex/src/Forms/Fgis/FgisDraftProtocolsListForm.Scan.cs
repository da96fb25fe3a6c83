using System.IO.Compression;
using FgisLibV2.Models.File;
using JalriTo;
using JalriTo.Fgis;
using Newtonsoft.Json.Linq;
using Velsabex.Services;

namespace Velsabex.Forms.Fgis;

public partial class FgisDraftProtocolsListForm
{
    /// <summary>
    /// The PDF of the protocol sent with the draft: from the claim's signed case when it has one,
    /// else the separately signed protocol, else the scan with the protocol number in its name in
    /// the laboratory's scan folder. Without any of them the draft goes without a scan and a note says so.
    /// </summary>
    private async Task<FileBiModel?> GetProtocolScanAsync(FgisDocClaimModel claim, List<string> notes)
    {
        var type = claim.ProtocolType == FgisProtocolType.ПИ ? FileType.ШаблонПИ : FileType.ШаблонПТЭ;
        var files = new FilesCrudService();

        if (await SignQueueService.SignedCaseFileIdAsync(claim.Id) is { } caseId)
        {
            var archive = await files.GetWithBodyAsync(caseId);
            var document = SignedCaseArchive.SignedDocument(ReadCase(archive.Data!), type);
            return new FileBiModel { FileName = Path.GetFileName(document.Path), Data = document.Data };
        }

        if (SignJobPlanner.SignTypeOf(type) is { } signType && SignQueueService.SeparatelySigned.Contains(signType)
            && await SignQueueService.ClaimFileIdAsync(claim.Id, SignQueueService.ResultFileType(signType)) is { } signedId)
        {
            var signed = await files.GetWithBodyAsync(signedId);
            return new FileBiModel { FileName = signed.Filename!, Data = signed.Data! };
        }

        var number = FgisDraftProtocolData.ProtocolNumber(claim.No, claim.ProtocolType, claim.NumberMask);
        var folder = claim.PathToScanProtocols;
        var scans = string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder)
            ? []
            : GetProtocolFilenames(Directory.GetFiles(folder, "*.pdf").ToList(), number, claim.ProtocolType != FgisProtocolType.ПИ);
        if (scans.Count == 0)
        {
            notes.Add($"Скана протокола {number} нет: у заявки нет подписанного дела, а в папке сканов лаборатории " +
                      $"«{folder}» нет такого файла — черновик без скана");
            return null;
        }

        // Скан, положенный последним, заменяет прежние.
        var scan = scans.OrderByDescending(File.GetLastWriteTime).First();
        if (scans.Count > 1)
            notes.Add($"Сканов протокола {number} несколько — взят последний: {Path.GetFileName(scan)}");
        return new FileBiModel { FileName = Path.GetFileName(scan), Data = File.ReadAllBytes(scan) };
    }

    /// <summary>
    /// The files of a signed case as its manifest.json lists them; the archive keeps them under one
    /// root folder.
    /// </summary>
    private static List<SignedCaseArchive.Entry> ReadCase(byte[] archive)
    {
        using var zip = new ZipArchive(new MemoryStream(archive), ZipArchiveMode.Read);
        var manifestEntry = zip.Entries.FirstOrDefault(e => e.Name == "manifest.json")
                            ?? throw new InvalidDataException("в подписанном деле нет manifest.json");
        var root = manifestEntry.FullName[..^manifestEntry.Name.Length];

        byte[] Read(ZipArchiveEntry? entry, string path)
        {
            using var stream = (entry ?? throw new InvalidDataException($"в подписанном деле нет файла «{path}»")).Open();
            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            return ms.ToArray();
        }

        var manifest = JObject.Parse(System.Text.Encoding.UTF8.GetString(Read(manifestEntry, "manifest.json")));
        return manifest["files"]!.Select(f =>
        {
            var path = (string)f["path"]!;
            return new SignedCaseArchive.Entry(path, (string?)f["signature"], (string)f["Kind"]!, (string)f["FileType"]!,
                (string)f["sha256"]!, Read(zip.GetEntry(root + path), path), (DateTime)f["time"]!);
        }).ToList();
    }
}
