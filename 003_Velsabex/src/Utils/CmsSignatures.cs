/*
 * Merges several detached CMS SignedData signatures over the same content into one. Parse reads
 * each input and keeps every part as its raw encoded bytes in a SignedData record. MergeDetached
 * requires all records to carry byte-identical EncapContentInfo with no content inside. Write then
 * rebuilds one SignedData, keeping only the first copy of each repeated part. The DER attempt
 * fails with ArgumentException or AsnContentException when a copied part is not valid DER, and the
 * same records are then written again as BER.
 */
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Linq;

 

namespace Velsabex.Utils;

/// <summary>
/// Склейка нескольких CMS-подписей (CAdES) одного документа в одну.
/// </summary>
/// <remarks>
/// Каждая подпись разбирается на части: алгоритмы хэширования, сертификаты,
/// списки отзыва и подписанты объединяются без повторов, и SignedData
/// собирается заново. Сначала результат пишется в DER; если части не
/// укладываются в DER, он пишется в BER.
/// </remarks>
public static class CmsSignatures
{
    /// <summary>
    /// Object identifier of the CMS signed-data content type, checked on input and written on
    /// output.
    /// </summary>
    private const string SignedDataOid = "1.2.840.113549.1.7.2";

    /// <summary>
    /// Constructed [0] serves twice: as the explicit wrapper of ContentInfo content and as the
    /// optional certificates set inside SignedData.
    /// </summary>
    private static readonly Asn1Tag Context0 = new Asn1Tag(TagClass.ContextSpecific, 0, true);
    /// <summary>
    /// Constructed [1] marks the optional CRL set.
    /// </summary>
    private static readonly Asn1Tag Context1 = new Asn1Tag(TagClass.ContextSpecific, 1, true);

    /// <summary>
    /// Fully parses the input, so malformed data throws exactly as in Parse.
    /// </summary>
    public static int SignerCount(byte[] signature) => Parse(signature).SignerInfos.Count;

    public static byte[] MergeDetached(IReadOnlyList<byte[]> signatures)
    {
        if (signatures == null || signatures.Count == 0)
            throw new ArgumentException("Нет подписей для склейки");
        // A single input is returned as the same array, without parsing or checks.
        if (signatures.Count == 1)
            return signatures[0];

        var parts = signatures.Select(Parse).ToList();
        var encap = parts[0].EncapContentInfo;
        // Comparison is on encoded bytes, so the same content type encoded differently still
        // counts as a mismatch.
        if (parts.Any(p => !p.EncapContentInfo.AsSpan().SequenceEqual(encap)))
            throw new Exception("Подписи сделаны к разному виду содержимого — в одну не склеить");
        // Checking only the first is enough because all were just shown equal.
        if (!IsDetached(encap))
            throw new Exception("Подпись не откреплённая (документ внутри подписи) — склеиваются только откреплённые");

        try
        {
            return Write(parts, AsnEncodingRules.DER);
        }
        catch (Exception ex) when (ex is ArgumentException || ex is AsnContentException)
        {
            return Write(parts, AsnEncodingRules.BER);
        }
    }

    private static byte[] Write(List<SignedData> parts, AsnEncodingRules rules)
    {
        var writer = new AsnWriter(rules);
        using (writer.PushSequence())
        {
            writer.WriteObjectIdentifier(SignedDataOid);
            using (writer.PushSequence(Context0))
            using (writer.PushSequence())
            {
                // The highest input version wins, e.g. inputs with versions 1 and 3 produce 3.
                writer.WriteInteger(parts.Max(p => p.Version));

                using (writer.PushSetOf())
                {
                    foreach (var algorithm in Distinct(parts.SelectMany(p => p.DigestAlgorithms)))
                        writer.WriteEncodedValue(algorithm);
                }

                // Taken from the first input, which equals all others.
                writer.WriteEncodedValue(parts[0].EncapContentInfo);

                var certificates = Distinct(parts.SelectMany(p => p.Certificates)).ToList();
                // The optional [0] set is omitted entirely when no input has certificates.
                if (certificates.Count > 0)
                {
                    using (writer.PushSetOf(Context0))
                    {
                        foreach (var certificate in certificates)
                            writer.WriteEncodedValue(certificate);
                    }
                }

                var crls = Distinct(parts.SelectMany(p => p.Crls)).ToList();
                if (crls.Count > 0)
                {
                    using (writer.PushSetOf(Context1))
                    {
                        foreach (var crl in crls)
                            writer.WriteEncodedValue(crl);
                    }
                }

                using (writer.PushSetOf())
                {
                    // Signers are deduplicated only by identical bytes, so one signer whose two
                    // SignerInfos differ in any byte stays twice.
                    foreach (var signerInfo in Distinct(parts.SelectMany(p => p.SignerInfos)))
                        writer.WriteEncodedValue(signerInfo);
                }
            }
        }
        return writer.Encode();
    }

    /// <summary>
    /// A HashSet of byte arrays would compare references, so each value is keyed by its Base64
    /// text. Order of first occurrence is kept, and the sequence is produced lazily.
    /// </summary>
    private static IEnumerable<byte[]> Distinct(IEnumerable<byte[]> values)
    {
        var seen = new HashSet<string>();
        foreach (var value in values)
        {
            if (seen.Add(Convert.ToBase64String(value)))
                yield return value;
        }
    }

    private static SignedData Parse(byte[] cms)
    {
        try
        {
            // BER is used so that DER input, a subset of BER, is also read.
            var reader = new AsnReader(cms, AsnEncodingRules.BER);
            var contentInfo = reader.ReadSequence();
            // Bytes after the ContentInfo are rejected.
            reader.ThrowIfNotEmpty();
            if (contentInfo.ReadObjectIdentifier() != SignedDataOid)
                throw new Exception("Это не подпись CMS SignedData");

            var signedData = contentInfo.ReadSequence(Context0).ReadSequence();
            // A version too large for int throws OverflowException from the cast, which the catch
            // below does not wrap.
            var version = (int)signedData.ReadInteger();
            // Passing true skips the sort-order check, so SET OF contents not in DER order are
            // accepted.
            var digestAlgorithms = Elements(signedData.ReadSetOf(true));
            var encapContentInfo = signedData.ReadEncodedValue().ToArray();

            var certificates = new List<byte[]>();
            // The HasData check keeps PeekTag from failing when the sequence ends early.
            if (signedData.HasData && signedData.PeekTag().HasSameClassAndValue(Context0))
                certificates = Elements(signedData.ReadSetOf(true, Context0));

            var crls = new List<byte[]>();
            if (signedData.HasData && signedData.PeekTag().HasSameClassAndValue(Context1))
                crls = Elements(signedData.ReadSetOf(true, Context1));

            var signerInfos = Elements(signedData.ReadSetOf(true));
            // Anything after signerInfos is rejected.
            signedData.ThrowIfNotEmpty();

            return new SignedData(version, digestAlgorithms, encapContentInfo, certificates, crls, signerInfos);
        }
        catch (AsnContentException ex)
        {
            throw new Exception("Подпись не разбирается как CMS: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Copies each element of the set as one complete encoded value, tag and length included.
    /// </summary>
    private static List<byte[]> Elements(AsnReader set)
    {
        var elements = new List<byte[]>();
        while (set.HasData)
            elements.Add(set.ReadEncodedValue().ToArray());
        return elements;
    }

    /// <summary>
    /// EncapsulatedContentInfo holds the content-type OID followed by optional content, so nothing
    /// after the OID means the content is absent.
    /// </summary>
    private static bool IsDetached(byte[] encapContentInfo)
    {
        var reader = new AsnReader(encapContentInfo, AsnEncodingRules.BER).ReadSequence();
        reader.ReadObjectIdentifier();
        return !reader.HasData;
    }

    /// <summary>
    /// Every list and array holds undecoded encodings, copied byte for byte by Write.
    /// </summary>
    private sealed record SignedData(
        int Version,
        List<byte[]> DigestAlgorithms,
        byte[] EncapContentInfo,
        List<byte[]> Certificates,
        List<byte[]> Crls,
        List<byte[]> SignerInfos);
}
