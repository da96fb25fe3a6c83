/*
 * Wraps the CryptoPro CAdESCOM and CAPICOM COM objects to find certificates in the current user's
 * "My" store, create detached CAdES-BES signatures, verify and extend them, and check that signing
 * works on this station. Most methods open the store read-only, scan it for a match and close it
 * in a finally block. Thumbprints and serial numbers are compared after Normalize strips spaces
 * and uppercases them, so callers can pass them with spaces or in either case. SignDetachedBes
 * goes through Find, SignCades, VerifyDetachedBes and PlausibleSigningTime in that order, and the
 * verify helpers return thumbprints already normalized.
 */
using JalriTo;
using CAdESCOM;
using CAPICOM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using CadesType = CAdESCOM.CADESCOM_CADES_TYPE;
using CapicomEncoding = CAdESCOM.CAPICOM_ENCODING_TYPE;
using ICertificate = CAPICOM.ICertificate;
using Store = CAPICOM.Store;
using StoreClass = CAPICOM.StoreClass;

namespace Velsabex.Utils;

public class SignExt
{
    /// <summary>
    /// Returns the value of the first comma-separated part that starts with "CN=", ignoring case.
    /// For example, "CN=Test, O=Org" splits into "CN=Test" and " O=Org", the first part matches,
    /// and splitting it on '=' gives "Test". A blank input gives null, and a subject with no CN
    /// part comes back whole. Only the text between the first and second '=' is kept.
    /// </summary>
    private static string? GetCn(string subjectName)
    {
        if (string.IsNullOrWhiteSpace(subjectName)) return null;
        var parse = subjectName.Split(",", StringSplitOptions.RemoveEmptyEntries);
        if (parse.Length == 0) return subjectName;
        var first = parse.FirstOrDefault(f => f.Trim().StartsWith("CN=", StringComparison.CurrentCultureIgnoreCase));
        if (string.IsNullOrWhiteSpace(first)) return subjectName;
        var firstParse = first.Split("=", StringSplitOptions.RemoveEmptyEntries);
        return firstParse.Length >= 2 ? firstParse[1] : first;
    }
    public static ICertificate? GetCertificateBySerialNumber(string serialNumber)
    {
        if (string.IsNullOrWhiteSpace(serialNumber)) return null;
        // Создаём объект Store, устанавливающий связь с хранилищем системных сертификатов
        Store store = new StoreClass();
        // Открываем хранилище для получения сведений о сертификатах
        store.Open(CAPICOM.CAPICOM_STORE_LOCATION.CAPICOM_CURRENT_USER_STORE,
            "My", CAPICOM.CAPICOM_STORE_OPEN_MODE.CAPICOM_STORE_OPEN_READ_ONLY);
        ICertificate? cert = null;
        try
        {
            foreach (ICertificate certificate in store.Certificates)
            {
                // Both sides are uppercased with the current culture, trimmed and stripped of
                // spaces, so "0a 1b" matches "0A1B". The first matching certificate wins.
                if (certificate.SerialNumber.ToUpper().Trim().Replace(" ", "") == serialNumber.ToUpper().Trim().Replace(" ", ""))
                {
                    cert = certificate;
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            // The error is logged and rethrown, so callers still see the failure. The finally
            // block closes the store either way.
            throw;
        }
        finally
        {
            store?.Close();
        }
        return cert;
    }
    /// <summary>
    /// Builds one CertificateModel per certificate in the store, in the store's enumeration order.
    /// Name holds the CN taken by GetCn, or the whole subject if it has no CN part.
    /// </summary>
    public static List<CertificateModel> GetCeritificates()
    {
        List<CertificateModel> result = new();
        Store store = new StoreClass();
        store.Open(CAPICOM.CAPICOM_STORE_LOCATION.CAPICOM_CURRENT_USER_STORE,
            "My", CAPICOM.CAPICOM_STORE_OPEN_MODE.CAPICOM_STORE_OPEN_READ_ONLY);
        try
        {
            foreach (ICertificate certificate in store.Certificates)
            {
                result.Add(new CertificateModel()
                {
                    SerialNumber = certificate.SerialNumber,
                    SubjectName = certificate.SubjectName,
                    IssuerName = certificate.IssuerName,
                    ValidFromDate = certificate.ValidFromDate,
                    ValidToDate = certificate.ValidToDate,
                    Name = GetCn(certificate.SubjectName),
                });
            }
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            throw;
        }
        finally
        {
            store?.Close();
        }
        return result;
    }
    /// <summary>
    /// Proves the key works by making a real signature. It returns null on success and a
    /// user-facing message on any failure. It never throws, because every exception becomes a
    /// message.
    /// </summary>
    public static string? CheckKey(string thumbprint)
    {
        if (string.IsNullOrWhiteSpace(thumbprint))
            return "Нет отпечатка сертификата";

        // This is the same normalization Normalize performs; the loop below repeats it inline for
        // each stored thumbprint.
        string finger = thumbprint.Replace(" ", "").ToUpperInvariant();

        try
        {
            Store store = new StoreClass();
            store.Open(CAPICOM.CAPICOM_STORE_LOCATION.CAPICOM_CURRENT_USER_STORE,
                "My", CAPICOM.CAPICOM_STORE_OPEN_MODE.CAPICOM_STORE_OPEN_READ_ONLY);
            try
            {
                ICertificate? cert = null;

                foreach (ICertificate certificate in store.Certificates)
                {
                    if (string.Equals(certificate.Thumbprint?.Replace(" ", ""), finger, StringComparison.OrdinalIgnoreCase))
                    {
                        cert = certificate;
                        break;
                    }
                }

                if (cert is null)
                    return "Сертификата нет в хранилище «Личное» пользователя на этом компьютере";

                // This is the COM certificate's own HasPrivateKey method, not the string overload
                // declared below.
                if (!cert.HasPrivateKey())
                    return "К сертификату на этом компьютере нет закрытого ключа";

                CPSigner signer = new CPSignerClass();
                signer.Certificate = cert;
                // With CheckCertificate on, the certificate's chain is also checked while signing,
                // so an invalid certificate fails here and its error text reaches the caller
                // through the general catch.
                signer.CheckCertificate = true;

                var signedData = new CadesSignedDataClass();
                signedData.Content = "Проверка ключа";

                // The fixed text is signed detached (true) as CAdES-BES. Only whether a non-empty
                // Base64 string comes back matters; the signature itself is thrown away.
                var signature = signedData.SignCades(signer,
                    CadesType.CADESCOM_CADES_BES, true,
                    CapicomEncoding.CAPICOM_ENCODE_BASE64);

                return string.IsNullOrWhiteSpace(signature) ? "КриптоПро вернул пустую подпись" : null;
            }
            finally
            {
                store?.Close();
            }
        }
        catch (COMException ex) when (ex.HResult == -2147221164)
        {
            return "На этом компьютере не установлен КриптоПро ЭЦП Browser plug-in (CAdESCOM)" +
                   " — проверяйте на станции подписи";
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            return "Ошибка подписи: " + ex.Message;
        }
    }
    /// <summary>
    /// Creating a CadesSignedDataClass instance is enough to find out whether the COM component can
    /// be loaded. Null means it can; otherwise a message explains why not.
    /// </summary>
    public static string? CadesProblem()
    {
        try
        {
            _ = new CadesSignedDataClass();
            return null;
        }
        catch (COMException ex) when (ex.HResult == -2147221164)
        {
            return "На этом компьютере не установлен КриптоПро ЭЦП Browser plug-in (CAdESCOM)";
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            return "КриптоПро CAdESCOM недоступен: " + ex.Message;
        }
    }
    /// <summary>
    /// For example, "ab 12 cd" becomes "AB12CD". Null passes through as null.
    /// </summary>
    private static string? Normalize(string? thumbprint)
        => thumbprint?.Replace(" ", "").ToUpperInvariant();

    /// <summary>
    /// Expects an already normalized thumbprint and returns the first stored certificate whose
    /// normalized thumbprint matches it, ignoring case, or null if none does. It neither opens nor
    /// closes the store; the caller owns it.
    /// </summary>
    private static ICertificate? Find(Store store, string thumbprint)
    {
        foreach (ICertificate certificate in store.Certificates)
        {
            if (string.Equals(Normalize(certificate.Thumbprint), thumbprint, StringComparison.OrdinalIgnoreCase))
                return certificate;
        }
        return null;
    }
    /// <summary>На станции ли закрытый ключ сертификата — иначе подпись там не поставить</summary>
    public static bool HasPrivateKey(string thumbprint)
    {
        Store store = new StoreClass();
        store.Open(CAPICOM.CAPICOM_STORE_LOCATION.CAPICOM_CURRENT_USER_STORE,
            "My", CAPICOM.CAPICOM_STORE_OPEN_MODE.CAPICOM_STORE_OPEN_READ_ONLY);
        try
        {
            // The argument is normalized here because Find does not normalize the thumbprint it is
            // given.
            ICertificate? cert = Find(store, Normalize(thumbprint)!);
            return cert is not null && cert.HasPrivateKey();
        }
        finally
        {
            store?.Close();
        }
    }
    /// <summary>
    /// Из любой подписи выдаёт время подписания, похоже на настоящее. В одной и той же
    /// подписи КриптоПро отдаёт то SigningTime как UTC, то как локальное — поэтому
    /// реальным считается то время, которое близко к часам станции.
    /// </summary>
    public static DateTime PlausibleSigningTime(DateTime fromSignature, DateTime now)
    {
        // Ten minutes is the window for treating a reading as close to the station clock.
        // TimestampToLocal uses the same window.
        var tolerance = TimeSpan.FromMinutes(10);
        if ((fromSignature - now).Duration() <= tolerance)
            return fromSignature;
        // This is the second reading: the raw value is treated as UTC and converted to the
        // station's zone. For example, at UTC+3 with now at 12:00, a raw 09:00 is three hours off
        // as is, but becomes 12:00 as local time and is accepted.
        var local = DateTime.SpecifyKind(fromSignature, DateTimeKind.Utc).ToLocalTime();
        if ((local - now).Duration() <= tolerance)
            return DateTime.SpecifyKind(local, DateTimeKind.Unspecified);
        Program.Log.Warn(
            $"Время подписи {fromSignature:O} не похоже на настоящее — взято текущее");
        // When neither reading falls within the window, the station time replaces the signature's
        // time.
        return now;
    }
    /// <summary>
    /// Время штампа времени в местном времени. У штампа время UTC, но КриптоПро временами
    /// отдаёт его как локальное. Берётся то из двух толкований, что ближе к часам станции;
    /// расхождение больше 10 минут попадает в лог.
    /// </summary>
    public static DateTime TimestampToLocal(DateTime fromSignature, DateTime now)
    {
        var asIs = DateTime.SpecifyKind(fromSignature, DateTimeKind.Unspecified);
        var translated = DateTime.SpecifyKind(
            DateTime.SpecifyKind(fromSignature, DateTimeKind.Utc).ToLocalTime(),
            DateTimeKind.Unspecified);
        // The closer reading wins, and a tie goes to the as-is value. Unlike PlausibleSigningTime,
        // the result is never swapped for now; a large gap is only logged.
        var result = (asIs - now).Duration() <= (translated - now).Duration() ? asIs : translated;
        if ((result - now).Duration() > TimeSpan.FromMinutes(10))
            Program.Log.Warn(
                $"Время штампа {result:O} расходится с часами станции ({now:O}) больше 10 минут — "
                + "часы станции сбиты? Взято время штампа");
        return result;
    }
    /// <summary>Проверяет отсоединённую CAdES-BES подпись документа и возвращает отпечаток единственного подписанта и время подписи</summary>
    public static (string Thumbprint, DateTime SigningTime) VerifyDetachedBes(byte[] content, byte[] signature)
    {
        // The content goes in as Base64 and CADESCOM_BASE64_TO_BINARY makes CAdESCOM decode it
        // back to the original bytes. That way arbitrary binary content is hashed unchanged.
        var signedData = new CadesSignedDataClass
        {
            ContentEncoding = CADESCOM_CONTENT_ENCODING_TYPE.CADESCOM_BASE64_TO_BINARY,
            Content = Convert.ToBase64String(content),
        };

        // VerifyCades throws if the signature does not match the content or the BES check fails.
        // In that case the method exits before the signer is read.
        signedData.VerifyCades(Convert.ToBase64String(signature), CadesType.CADESCOM_CADES_BES, true);

        dynamic signers = signedData.Signers;

        // Signers is a late-bound COM collection; its items are numbered from 1, hence Item(1).
        if ((int)signers.Count != 1)
            throw new Exception($"Подписантов в подписи {(int)signers.Count}, а должен быть один");

        var signer = signers.Item(1);
        var thumbprint = Normalize((string)signer.Certificate.Thumbprint)!;
        // If SigningTime cannot be read, the station's current time is returned instead and a
        // warning is logged.
        var signingTime = DateTime.Now;

        try
        {
            signingTime = (DateTime)signer.SigningTime;
        }
        catch (Exception ex)
        {
            Program.Log.Warn(ex, "Время подписи из подписи не прочитано");
        }

        // The thumbprint comes back normalized, so SignDetachedBes can compare it directly with
        // its own normalized thumbprint.
        return (thumbprint, signingTime);
    }
    /// <summary>
    /// Проверяет отсоединённую подпись — ту, что приезжает рядом с документом.
    /// Ошибка проверки — исключение: такая подпись не годится.
    /// </summary>
    public static List<SignerView> VerifyDetached(byte[] content, byte[] signature, bool xLongType1 = false)
    {
        var signedData = new CadesSignedDataClass
        {
            ContentEncoding = CADESCOM_CONTENT_ENCODING_TYPE.CADESCOM_BASE64_TO_BINARY,
            Content = Convert.ToBase64String(content),
        };

        signedData.VerifyCades(Convert.ToBase64String(signature),
            xLongType1 ? CadesType.CADESCOM_CADES_X_LONG_TYPE_1 : CadesType.CADESCOM_CADES_BES, true);

        var result = new List<SignerView>();
        dynamic signers = signedData.Signers;
        for (int i = 1; i <= (int)signers.Count; i++)
        {
            var signer = signers.Item(i);
            DateTime? signingTime = null;
            DateTime? timestampTime = null;
            // A signer without a signing time attribute, or without a timestamp, gets null for
            // that field with no log entry. The two attributes are read separately, so one missing
            // does not hide the other.
            try
            {
                signingTime = (DateTime)signer.SigningTime;
            }
            catch (Exception)
            {
            }
            try
            {
                timestampTime = (DateTime)signer.SignatureTimeStampTime;
            }
            catch (Exception)
            {
            }

            result.Add(new SignerView(
                Normalize((string)signer.Certificate.Thumbprint),
                Normalize((string)signer.Certificate.SerialNumber),
                (string)signer.Certificate.SubjectName,
                signingTime,
                timestampTime));
        }

        return result;
    }
    /// <summary>
    /// Дополняет отсоединённую подпись до CAdES-X Long Type 1 штампом времени
    /// от службы по адресу tsaAddress.
    /// </summary>
    public static byte[] EnhanceXLongType1(byte[] content, byte[] signature, string tsaAddress)
    {
        var signedData = new CadesSignedDataClass
        {
            ContentEncoding = CADESCOM_CONTENT_ENCODING_TYPE.CADESCOM_BASE64_TO_BINARY,
            Content = Convert.ToBase64String(content),
        };

        // Перед дополнением подпись проверяется по документу
        signedData.VerifyCades(Convert.ToBase64String(signature), CadesType.CADESCOM_CADES_BES, true);

        // EnhanceCades returns the enhanced signature as Base64, which is decoded back to bytes
        // for the caller.
        var enhanced = signedData.EnhanceCades(
            CadesType.CADESCOM_CADES_X_LONG_TYPE_1,
            tsaAddress,
            CapicomEncoding.CAPICOM_ENCODE_BASE64);

        return Convert.FromBase64String(enhanced);
    }
    /// <summary>Отпечаток сертификата на этой станции — по серийному номеру; null, если сертификата нет</summary>
    public static string? ThumbprintBySerial(string serialNumber)
    {
        // The first certificate whose normalized serial number matches wins, and its thumbprint
        // comes back normalized.
        var wanted = Normalize(serialNumber);

        Store store = new StoreClass();
        store.Open(CAPICOM.CAPICOM_STORE_LOCATION.CAPICOM_CURRENT_USER_STORE,
            "My", CAPICOM.CAPICOM_STORE_OPEN_MODE.CAPICOM_STORE_OPEN_READ_ONLY);
        try
        {
            foreach (ICertificate certificate in store.Certificates)
            {
                if (string.Equals(Normalize(certificate.SerialNumber), wanted, StringComparison.OrdinalIgnoreCase))
                    return Normalize(certificate.Thumbprint);
            }

            return null;
        }
        finally
        {
            store?.Close();
        }
    }
    /// <summary>
    /// Ошибки смарт-карты о PIN: неверный PIN (0x8010006B) и PIN заблокирован (0x8010006C).
    /// Повторять подпись после них нельзя.
    /// </summary>
    private static readonly uint[] PinErrors = [0x8010006Bu, 0x8010006Cu];

    /// <summary>
    /// SignDetachedBes throws this for a missing thumbprint, a missing certificate, a missing
    /// private key and a PIN error. Its other failures surface as plain Exception, so callers can
    /// tell the two groups apart.
    /// </summary>
    public class SignKeyException(string message, Exception? inner = null) : Exception(message, inner);

    /// <summary>
    /// Подписывает документ отсоединённой BES-подписью тем сертификатом, что есть на станции,
    /// и возвращает подпись и время подписания. Иначе — SignKeyException; при неверном PIN
    /// тоже SignKeyException, повторно подписывать нельзя.
    /// </summary>
    public static (byte[] Signature, DateTime SigningTime) SignDetachedBes(string thumbprint, byte[] content)
    {
        var wanted = Normalize(thumbprint);
        // A blank or whitespace-only thumbprint stops here, before the store is opened.
        if (string.IsNullOrWhiteSpace(wanted))
            throw new SignKeyException("Нет отпечатка сертификата");

        Store store = new StoreClass();
        store.Open(CAPICOM.CAPICOM_STORE_LOCATION.CAPICOM_CURRENT_USER_STORE,
            "My", CAPICOM.CAPICOM_STORE_OPEN_MODE.CAPICOM_STORE_OPEN_READ_ONLY);
        try
        {
            var cert = Find(store, wanted);
            if (cert is null)
                throw new SignKeyException($"Сертификата {wanted} нет в хранилище «Личное» пользователя на станции");

            // The private key is checked before any signing attempt, so a certificate whose key
            // lives elsewhere fails with a clear message rather than a COM error.
            if (!cert.HasPrivateKey())
                throw new SignKeyException($"К сертификату {wanted} на станции нет закрытого ключа");

            var base64 = Convert.ToBase64String(content);

            CPSigner signer = new CPSignerClass();
            signer.Certificate = cert;
            signer.CheckCertificate = true;
            // В подпись включается вся цепочка сертификатов до корня включительно,
            // чтобы подпись проверялась и на других машинах
            signer.Options = CAPICOM.CAPICOM_CERTIFICATE_INCLUDE_OPTION.CAPICOM_CERTIFICATE_INCLUDE_WHOLE_CHAIN;

            var signedData = new CadesSignedDataClass
            {
                ContentEncoding = CADESCOM_CONTENT_ENCODING_TYPE.CADESCOM_BASE64_TO_BINARY,
                Content = base64,
            };

            string signature;
            try
            {
                signature = signedData.SignCades(signer,
                    CadesType.CADESCOM_CADES_BES, true, CapicomEncoding.CAPICOM_ENCODE_BASE64);
            }
            catch (COMException ex) when (PinErrors.Contains((uint)ex.HResult))
            {
                throw new SignKeyException($"Неверный PIN ключа {wanted} — повторять нельзя, носитель заблокируется", ex);
            }

            if (string.IsNullOrWhiteSpace(signature))
                throw new Exception("КриптоПро вернул пустую подпись");

            var bytes = Convert.FromBase64String(signature);

            // Только что созданная подпись проверяется, и её подписант сверяется с сертификатом
            var (cn, signedAt) = VerifyDetachedBes(content, bytes);
            if (!string.Equals(cn, wanted, StringComparison.OrdinalIgnoreCase))
                throw new Exception($"В подписи другой сертификат ({cn}), а не {wanted}");

            // Both the verification and the time correction use the content bytes as given, and
            // the returned signature is the raw decoded bytes.
            return (bytes, PlausibleSigningTime(signedAt, DateTime.Now));
        }
        finally
        {
            store?.Close();
        }
    }
    /// <summary>
    /// Unlike CheckKey, this looks the certificate up by serial number and returns "Успешно" on
    /// success instead of null. It also signs attached (false), so the sample content is embedded
    /// in the throwaway signature.
    /// </summary>
    public static string? CheckSertificate(string serialNumber)
    {
        if (string.IsNullOrWhiteSpace(serialNumber)) return "Отсутствует серийный номер сертификата";
        try
        {
            var cert = GetCertificateBySerialNumber(serialNumber);
            if (cert == null) return "Сертификат не найден в локальном хранилище сертификатов";
            CPSigner signer = new CPSignerClass();
            signer.Certificate = cert;
            signer.CheckCertificate = true;
            var cadeSsignedData = new CadesSignedDataClass();
            cadeSsignedData.Content = "HELLO";
            var signature =
            cadeSsignedData.SignCades(signer, CadesType.CADESCOM_CADES_BES, false, CapicomEncoding.CAPICOM_ENCODE_BASE64);
            // A non-empty Base64 signature counts as success. Every exception is logged and turned
            // into a message instead of being thrown.
            return string.IsNullOrWhiteSpace(signature) is false ? "Успешно" : "Подпись пустая";
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            return "Ошибка подписания: " + ex.Message;
        }
    }

    /// <summary>
    /// Подписант из проверенной отсоединённой подписи
    /// </summary>
    public sealed record SignerView(
        string? Thumbprint,
        string? SerialNumber,
        string? Subject,
        DateTime? SigningTime,
        DateTime? TimestampTime);
}
