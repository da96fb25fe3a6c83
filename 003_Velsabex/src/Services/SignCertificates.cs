/*
 * Turns certificate files into X509Certificate2 objects and into the stored certificate model, and
 * judges certificate validity. Load accepts DER bytes, PEM text with its header, or bare base64,
 * and AsText decides whether the bytes are text at all. FromX509 fills the model and uses
 * OwnerName for the display name and PrivateKeyNotAfter for the key expiry. ProblemForSigning and
 * Term work only on the stored dates, so they need no certificate bytes.
 */
using JalriTo.Sign;
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace Velsabex.Services
{
    /// <summary>Разбор файла сертификата (DER или PEM) и вычисление ФИО владельца.</summary>
    public static class SignCertificates
    {
        private const string SurnameOid = "2.5.4.4";      //  фамилия
        private const string GivenNameOid = "2.5.4.42";   //  имя и отчество
        private const string CommonNameOid = "2.5.4.3";   //  общепринятое имя (ИП, организации)
        private const string PrivateKeyUsagePeriodOid = "2.5.29.16"; //  срок действия закрытого ключа

        /// <summary>Дата окончания срока закрытого ключа из расширения 2.5.29.16 (PrivateKeyUsagePeriod),
        /// в местном времени; null — расширения нет или в нём нет notAfter.</summary>
        public static DateTime? PrivateKeyNotAfter(X509Certificate2 certificate)
        {
            // The extensions indexer looks the extension up by OID and returns null when the
            // certificate lacks it.
            X509Extension extension = certificate.Extensions[PrivateKeyUsagePeriodOid];
            if (extension == null)
                return null;
            try
            {
                //  SEQUENCE { notBefore [0] OPTIONAL, notAfter [1] OPTIONAL }
                AsnReader reader = new AsnReader(extension.RawData, AsnEncodingRules.DER);
                AsnReader sequence = reader.ReadSequence();
                Asn1Tag notAfter = new Asn1Tag(TagClass.ContextSpecific, 1);
                // Both fields are optional and tagged [0] and [1], so the loop checks each
                // element's tag and skips everything except [1].
                while (sequence.HasData)
                {
                    if (sequence.PeekTag().HasSameClassAndValue(notAfter))
                        return sequence.ReadGeneralizedTime(notAfter).LocalDateTime;
                    sequence.ReadEncodedValue();   //  notBefore и неизвестное поле пропускаем
                }
            }
            catch (AsnContentException) { }
            return null;
        }

        public static X509Certificate2 Load(byte[] data)
        {
            // An empty file is rejected before any parsing, so a zero-length input never reaches
            // the loader.
            if (data == null || data.Length == 0)
                throw new Exception("Файл сертификата пуст");
            //  UTF-8 BOM в начале файла отбрасываем
            if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
                data = data[3..];
            // Bytes that fail the text test stay binary and go straight to the loader as DER.
            string text = AsText(data);
            if (text != null)
            {
                if (text.Contains("-----BEGIN CERTIFICATE-----"))
                    return X509Certificate2.CreateFromPem(text.AsSpan());
                //  PEM без шапки — просто base64
                string body = Regex.Replace(text, @"\s", "");
                if (body.Length > 0 && Regex.IsMatch(body, @"^[A-Za-z0-9+/]+={0,2}$"))
                    data = Convert.FromBase64String(body);
            }
            return X509CertificateLoader.LoadCertificate(data);
        }

        public static JalriTo.Sign.SignCertificateModel FromX509(X509Certificate2 certificate) => new JalriTo.Sign.SignCertificateModel
        {
            Thumbprint = certificate.Thumbprint.ToUpperInvariant(),
            SerialNumber = certificate.SerialNumber.ToUpperInvariant(),
            Issuer = certificate.Issuer,
            Subject = certificate.Subject,
            OwnerName = OwnerName(certificate.SubjectName),
            ValidFrom = certificate.NotBefore,
            ValidTo = certificate.NotAfter,
            KeyValidTo = PrivateKeyNotAfter(certificate),
            RawData = certificate.RawData,
            IsActive = true,
        };

        /// <summary>Человек — фамилия и имя;  не человек — общепринятое имя;  нет ни того ни другого — имя субъекта целиком.</summary>
        public static string OwnerName(X500DistinguishedName subject)
        {
            string surname = null, givenName = null, commonName = null;
            // RDNs with several attributes are skipped. For each attribute type, the first value
            // met in this enumeration order is kept.
            foreach (var rdn in subject.EnumerateRelativeDistinguishedNames(reversed: true))
            {
                if (rdn.HasMultipleElements)
                    continue;
                string value = rdn.GetSingleElementValue()?.Trim();
                switch (rdn.GetSingleElementType().Value)
                {
                    case SurnameOid: surname ??= value; break;
                    case GivenNameOid: givenName ??= value; break;
                    case CommonNameOid: commonName ??= value; break;
                }
            }
            // Blank parts are dropped. For example, SN "A" with G "B C" gives "A B C", and G alone
            // gives "B C". With neither present, CN is used, and without CN the whole subject
            // string is returned.
            string fullName = string.Join(" ", new[] { surname, givenName }.Where(s => !string.IsNullOrWhiteSpace(s)));
            return fullName.Length > 0 ? fullName : (commonName ?? subject.Name);
        }

        /// <summary>Почему сертификат не годится для подписания на заданный момент; null — годится.</summary>
        public static string ProblemForSigning(JalriTo.Sign.SignCertificateModel certificate, DateTime at, int reserveDays = 0)
        {
            // The checks run in a fixed order and only the first problem found is reported.
            // Inactive comes before any date check.
            if (certificate == null)
                return "сертификата нет";
            if (!certificate.IsActive)
                return "сертификат погашен («Действует» снят)";
            if (at < certificate.ValidFrom)
                return $"сертификат действует только с {certificate.ValidFrom:dd.MM.yyyy}";
            // The reserve applies to both end dates. For example, with reserveDays 10 and a
            // certificate ending 7 days after at, need is 3 days past ValidTo and the certificate
            // is refused. An empty KeyValidTo skips the key check.
            DateTime need = at.AddDays(reserveDays);
            if (certificate.ValidTo < need)
                return $"сертификат действует по {certificate.ValidTo:dd.MM.yyyy} — меньше запаса {reserveDays} дн.";
            if (certificate.KeyValidTo is DateTime keyTo && keyTo < need)
                return $"закрытый ключ действует по {keyTo:dd.MM.yyyy} — меньше запаса {reserveDays} дн.";
            return null;
        }

        /// <summary>Состояние срока по ближайшей из дат: истёк, истекает в пределах <paramref name="warnDays"/> дней или действует.</summary>
        public static CertificateTerm Term(DateTime? validTo, DateTime? keyValidTo, DateTime now, int warnDays)
        {
            // Only the earlier of the two known dates counts. For example, if the key ends in 12
            // days, the certificate ends in 50 days and warnDays is 30, the result is Истекает.
            // With no dates at all, the result is Действует.
            List<DateTime> bounds = new DateTime?[] { validTo, keyValidTo }.OfType<DateTime>().ToList();
            if (bounds.Count == 0)
                return CertificateTerm.Действует;
            DateTime endOfLife = bounds.Min();
            if (endOfLife < now)
                return CertificateTerm.Истёк;
            return endOfLife < now.AddDays(warnDays) ? CertificateTerm.Истекает : CertificateTerm.Действует;
        }

        /// <summary>Содержимое файла как текст ASCII; null — файл двоичный.</summary>
        private static string AsText(byte[] data)
        {
            // Any byte above '~', or any control byte other than tab, LF or CR, marks the data as
            // binary. This is what routes DER files away from the text branch.
            if (data.Any(b => b > 0x7E || (b < 0x20 && b is not (0x09 or 0x0A or 0x0D))))
                return null;
            return Encoding.ASCII.GetString(data);
        }
    }
}
