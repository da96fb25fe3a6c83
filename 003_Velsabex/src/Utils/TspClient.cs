/*
 * Checks an RFC 3161 time-stamping service. It posts a request for a stamp on 32 random bytes with
 * a random nonce, parses the response, and reports whether a stamp came back for that exact
 * request. CheckAsync drives BuildRequest, the HTTP POST, ParseResponse and Mismatch in that
 * order, and turns every outcome, errors included, into a Check. Answer carries the parsed fields
 * between steps. The hash is not a digest of any data; only the match between request and stamp is
 * checked.
 */
using System;
using System.Diagnostics;
using System.Formats.Asn1;
using System.Linq;
using System.Net.Http;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Velsabex.Utils;

public static class TspClient
{
    /// <summary>
    /// Context-specific [0] constructed tag. It marks the explicit content wrapper in ContentInfo,
    /// the explicit eContent wrapper, and the implicit certificates set in SignedData.
    /// </summary>
    private static readonly Asn1Tag Context0 = new(TagClass.ContextSpecific, 0, isConstructed: true);

    private const string Gost2012_256 = "1.2.643.7.1.1.2.2";

    private const string SignedDataOid = "1.2.840.113549.1.7.2";

    private const string TimeStampingEku = "1.3.6.1.5.5.7.3.8";

    private const string TstInfoOid = "1.2.840.113549.1.9.16.1.4";

    /// <summary>
    /// Запрашивает штамп на хэш, выбирает из ответа время и сверяет штамп
    /// с запросом: хэш и одноразовый номер должны вернуться теми же.
    /// </summary>
    public static async Task<Check> CheckAsync(string address, TimeSpan timeout)
    {
        // 32 байта — длина хэша ГОСТ Р 34.11-2012-256
        var hash = RandomNumberGenerator.GetBytes(32);
        // без старшего бита, чтобы одноразовый номер был положительным
        var nonce = RandomNumberGenerator.GetBytes(8);
        // Clearing the top bit also keeps the DER INTEGER at 8 bytes. For example, a first byte of
        // 0xC3 becomes 0x43, so no leading 0x00 pad is needed.
        nonce[0] &= 0x7F;

        // The measured time covers the POST, reading the body and parsing, and it appears in the
        // success text.
        var watch = Stopwatch.StartNew();
        try
        {
            // When HttpClient.Timeout expires, the call throws TaskCanceledException, which is
            // caught below and reported as no answer within the timeout.
            using var http = new HttpClient { Timeout = timeout };
            using var content = new ByteArrayContent(BuildRequest(hash, nonce));
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/timestamp-query");
            using var response = await http.PostAsync(address, content);
            var body = await response.Content.ReadAsByteArrayAsync();

            if (!response.IsSuccessStatusCode)
            {
                return new Check(false, $"служба ответила HTTP {(int)response.StatusCode} {response.ReasonPhrase}");
            }

            var answer = ParseResponse(body);
            // PKIStatus 0 means granted and 1 means granted with modifications. Any other code is
            // reported as no stamp issued, with the service's status text appended if it sent one.
            if (answer.Status != 0 && answer.Status != 1)
            {
                return new Check(false, $"штамп не выдан: статус {answer.Status}" + (string.IsNullOrWhiteSpace(answer.StatusText) ? "" : ", " + answer.StatusText));
            }

            // A response carrying a status but no token leaves GenTimeUtc null.
            if (answer.GenTimeUtc == null)
            {
                return new Check(false, "в ответе нет штампа");
            }

            var mismatch = Mismatch(answer, hash, nonce);
            if (mismatch != null)
            {
                return new Check(false, mismatch);
            }

            var stampTime = answer.GenTimeUtc.Value.ToLocalTime();
            // Drift is the local clock minus the stamp time. For example, a stamp of 12:00:00 seen
            // at 12:01:30 gives 90 s, which exceeds one minute, so a warning is appended while the
            // result stays successful.
            var drift = DateTime.Now - stampTime;
            var text = $"штамп выдан за {watch.Elapsed.TotalSeconds:0.0} с, время службы {stampTime:dd.MM.yyyy HH:mm:ss}"
                       + (string.IsNullOrWhiteSpace(answer.Tsa) ? "" : ", " + answer.Tsa);
            // расхождение часов этой машины со службой больше минуты
            if (drift.Duration() > TimeSpan.FromMinutes(1))
            {
                text += $"; часы этого компьютера расходятся со службой на {drift.TotalSeconds:0} с";
            }

            return new Check(true, text);
        }
        catch (TaskCanceledException)
        {
            return new Check(false, $"служба не ответила за {timeout.TotalSeconds:0} с");
        }
        catch (Exception ex)
        {
            // Malformed ASN.1, plus the exceptions ParseResponse throws for a non-SignedData token
            // or a missing TSTInfo, end here with their message.
            return new Check(false, ex.Message);
        }
    }

    /// <summary>
    /// Проверяет, что штамп выдан на этот запрос: хэш и одноразовый номер
    /// должны совпасть. Возвращает описание расхождения или null.
    /// </summary>
    public static string Mismatch(Answer answer, byte[] hash, byte[] nonce)
    {
        // штамп обязан относиться к хэшу ровно того запроса, для которого он запрошен
        if (answer.Imprint == null || !answer.Imprint.AsSpan().SequenceEqual(hash))
        {
            return "штамп выдан не на этот запрос: хэш в штампе другой";
        }

        // номер должен вернуться тот же
        if (answer.Nonce != new BigInteger(nonce, isUnsigned: true, isBigEndian: true))
        {
            // This is reached when the stamp has no nonce (null) or when its value differs from
            // the unsigned big-endian reading of the sent bytes, which is the same reading
            // BuildRequest encodes.
            return "штамп выдан не на этот запрос: nonce в штампе другой или его нет";
        }

        return null;
    }

    /// <summary>ASN.1 запроса: версия, хэш с алгоритмом ГОСТ Р 34.11-2012-256, одноразовый номер, запрос сертификата.</summary>
    public static byte[] BuildRequest(byte[] hash, byte[] nonce)
    {
        // Writes a TimeStampReq: version 1, then a MessageImprint holding an AlgorithmIdentifier
        // (the hash OID, no parameters) and the hash, then the nonce and certReq. reqPolicy and
        // extensions are omitted.
        var writer = new AsnWriter(AsnEncodingRules.DER);
        using (writer.PushSequence())
        {
            writer.WriteInteger(1);
            using (writer.PushSequence())
            {
                using (writer.PushSequence())
                {
                    writer.WriteObjectIdentifier(Gost2012_256);
                }

                writer.WriteOctetString(hash);
            }

            writer.WriteInteger(new BigInteger(nonce, isUnsigned: true, isBigEndian: true));
            // Setting certReq to true asks the service to include its certificate in the token,
            // which ParseResponse reads to name the service.
            writer.WriteBoolean(true);
        }

        return writer.Encode();
    }

    /// <summary>
    /// Разбирает ответ службы: PKIStatusInfo и SignedData со штампом.
    /// </summary>
    public static Answer ParseResponse(byte[] body)
    {
        // Reading uses BER so non-DER encodings from the service are accepted. The outer SEQUENCE
        // is the TimeStampResp.
        var response = new AsnReader(body, AsnEncodingRules.BER).ReadSequence();

        var status = response.ReadSequence();
        var code = (int)status.ReadInteger();
        string statusText = null;
        // statusString is an optional sequence of UTF8Strings, joined with "; ". A trailing
        // failInfo BIT STRING is left unread.
        if (status.HasData && status.PeekTag().HasSameClassAndValue(Asn1Tag.Sequence))
        {
            var texts = status.ReadSequence();
            var parts = new System.Collections.Generic.List<string>();
            while (texts.HasData)
            {
                parts.Add(texts.ReadCharacterString(UniversalTagNumber.UTF8String));
            }

            statusText = string.Join("; ", parts);
        }

        // With no token after the status, as in a rejection, time, service name, imprint and nonce
        // all stay null.
        if (!response.HasData)
        {
            return new Answer(code, statusText, null, null, null, null);
        }

        // The token is a ContentInfo: a content-type OID, then the SignedData wrapped in an
        // explicit [0].
        var token = response.ReadSequence();
        if (token.ReadObjectIdentifier() != SignedDataOid)
        {
            throw new Exception("Штамп — не SignedData");
        }

        var contentInfo = token.ReadSequence(Context0);
        var signedData = contentInfo.ReadSequence();
        // Skips the SignedData version and the digest algorithms set, reading the set without
        // sort-order validation.
        signedData.ReadInteger();
        signedData.ReadSetOf(true);

        var encapsulated = signedData.ReadSequence();
        if (encapsulated.ReadObjectIdentifier() != TstInfoOid)
        {
            throw new Exception("В штампе нет TSTInfo");
        }

        // eContent is an explicit [0] holding an OCTET STRING whose bytes are a separately encoded
        // TSTInfo, which is why a fresh reader is used.
        var tokenInfo = new AsnReader(encapsulated.ReadSequence(Context0).ReadOctetString(), AsnEncodingRules.BER)
            .ReadSequence();
        tokenInfo.ReadInteger(); // версия
        tokenInfo.ReadObjectIdentifier(); // политика, по которой выдан штамп

        // хэш, по которому выдан штамп: его сверяют с тем, что запрашивалось
        var messageImprint = tokenInfo.ReadSequence();
        // The hash algorithm identifier is skipped; only the hash bytes are kept for comparison.
        messageImprint.ReadSequence();
        var imprint = messageImprint.ReadOctetString();

        tokenInfo.ReadInteger(); // серийный номер

        var genTime = tokenInfo.ReadGeneralizedTime().UtcDateTime;

        BigInteger? nonce = null;
        // Optional accuracy, ordering and nonce follow genTime in that order. Each is read only if
        // the next tag matches, so absent fields are passed over without error.
        if (tokenInfo.HasData && tokenInfo.PeekTag().HasSameClassAndValue(Asn1Tag.Sequence))
        {
            tokenInfo.ReadSequence(); // гарантия
        }

        if (tokenInfo.HasData && tokenInfo.PeekTag().HasSameClassAndValue(Asn1Tag.Boolean))
        {
            tokenInfo.ReadBoolean(); // упорядочение
        }

        if (tokenInfo.HasData && tokenInfo.PeekTag().HasSameClassAndValue(Asn1Tag.Integer))
        {
            nonce = tokenInfo.ReadInteger();
        }

        string tsa = null;
        // Certificates follow encapContentInfo as an implicit [0] SET, and this branch runs only
        // if the SignedData contains it.
        if (signedData.HasData && signedData.PeekTag().HasSameClassAndValue(Context0))
        {
            var certificates = signedData.ReadSetOf(true, Context0);
            string fallback = null;
            // The loop stops at the first certificate with the time-stamping extended key usage.
            // If none has it, the simple name of the first parsable certificate is used instead.
            while (certificates.HasData && tsa == null)
            {
                var raw = certificates.ReadEncodedValue();
                try
                {
                    using var certificate = X509CertificateLoader.LoadCertificate(raw.ToArray());
                    var name = certificate.GetNameInfo(X509NameType.SimpleName, false);
                    fallback ??= name;
                    if (certificate.Extensions.OfType<X509EnhancedKeyUsageExtension>()
                        .Any(extension => extension.EnhancedKeyUsages.Cast<Oid>().Any(oid => oid.Value == TimeStampingEku)))
                    {
                        tsa = name;
                    }
                }
                catch (Exception)
                {
                    // отдельный сертификат из цепочки мог не разобраться — штамп уже есть
                }
            }

            tsa ??= fallback;
        }

        return new Answer(code, statusText, DateTime.SpecifyKind(genTime, DateTimeKind.Utc), tsa, imprint, nonce);
    }

    /// <summary>Ответ службы на запрос штампа: статус и штамп, из него — время и признак службы.</summary>
    public sealed record Answer(int Status, string StatusText, DateTime? GenTimeUtc, string Tsa, byte[] Imprint = null, BigInteger? Nonce = null);

    /// <summary>
    /// Ok is true only on success; Text holds the stamp description or the reason for failure.
    /// </summary>
    public sealed record Check(bool Ok, string Text);
}
