// Stand-in for CryptoPro's CAdESCOM interop (COM, not to be had here): CPSigner and CadesSignedData
// as Velsabex uses them (Utils/SignExt.cs, Utils/CryptoProPkcs7Signer.cs), signing and verifying CMS
// with .NET's SignedCms and certificates of the user's store. No time-stamp service is asked, so
// EnhanceCades keeps the signature as it is.
using System.Formats.Asn1;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using CAPICOM;

namespace CAdESCOM;

public enum CADESCOM_CONTENT_ENCODING_TYPE
{
    /// <summary>The default: Content is text, signed as UTF-16LE.</summary>
    CADESCOM_STRING_TO_UCS2LE = 0,
    CADESCOM_BASE64_TO_BINARY = 1
}

public enum CADESCOM_CADES_TYPE
{
    CADESCOM_CADES_BES = 1,
    CADESCOM_CADES_X_LONG_TYPE_1 = 0x5D,
    CADESCOM_PKCS7_TYPE = 0xFFFF
}

public enum CAPICOM_ENCODING_TYPE
{
    CAPICOM_ENCODE_BASE64 = 0
}

public class CPSigner
{
    public ICertificate Certificate { get; set; }
    public CAPICOM_CERTIFICATE_INCLUDE_OPTION Options { get; set; }
    /// <summary>
    /// Stored but never read here, so EnhanceCades gets no time stamp and returns the signature as
    /// it is, whereas CAdESCOM would ask the service at this address.
    /// </summary>
    public string TSAAddress { get; set; }
    /// <summary>Check the certificate's chain up to a trusted root before signing.</summary>
    public bool CheckCertificate { get; set; }
}

public class CPSignerClass : CPSigner;

public class CadesSignedData
{
    private const string SigningTimeOid = "1.2.840.113549.1.9.5";
    private const string SignatureTimeStampOid = "1.2.840.113549.1.9.16.2.14";
    private byte[]? _message;

    public CADESCOM_CONTENT_ENCODING_TYPE ContentEncoding { get; set; }
    public string Content { get; set; }

    /// <summary>The signers of the last signed or verified message: Count and 1-based Item(i).</summary>
    public object Signers { get; private set; } = new CadesSigners([]);

    /// <summary>Signs Content; the CMS comes back in Base64.</summary>
    public string SignCades(CPSigner signer, CADESCOM_CADES_TYPE cadesType, bool detached, CAPICOM_ENCODING_TYPE encoding)
    {
        // CAdESCOM would fetch a time stamp for this type, but the stub has no service to ask, so
        // it throws instead of signing.
        if (cadesType == CADESCOM_CADES_TYPE.CADESCOM_CADES_X_LONG_TYPE_1)
            throw new COMException("Служба штампов времени недоступна: подпись CAdES-X Long Type 1 не создаётся", unchecked((int)0x80004001));
        var certificate = (signer.Certificate as Certificate)?.X509 ?? throw new COMException("Не задан сертификат подписи", unchecked((int)0x80070057));
        if (!certificate.HasPrivateKey)
            throw new COMException("У сертификата нет закрытого ключа", unchecked((int)0x8009000D));
        if (signer.CheckCertificate)
        {
            using var chain = new X509Chain { ChainPolicy = { RevocationMode = X509RevocationMode.NoCheck } };
            if (!chain.Build(certificate))
                throw new COMException("Цепочка сертификата не проверена: " +
                    string.Join("; ", chain.ChainStatus.Select(s => s.StatusInformation.Trim())), unchecked((int)0x800B010A));
        }

        var cms = new SignedCms(new ContentInfo(ContentBytes()), detached);
        // The digest is always SHA-256 here, whatever the key, whereas CAdESCOM matches the hash
        // algorithm to the certificate's key, such as a GOST one.
        var cmsSigner = new CmsSigner(certificate)
        {
            DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1"), // SHA-256
            IncludeOption = signer.Options == CAPICOM_CERTIFICATE_INCLUDE_OPTION.CAPICOM_CERTIFICATE_INCLUDE_WHOLE_CHAIN
                ? X509IncludeOption.WholeChain
                : X509IncludeOption.ExcludeRoot
        };
        cmsSigner.SignedAttributes.Add(new Pkcs9SigningTime(DateTime.UtcNow));
        cms.ComputeSignature(cmsSigner);
        _message = cms.Encode();
        Signers = ReadSigners(cms);
        return Convert.ToBase64String(_message);
    }

    /// <summary>Verifies the message (detached: over Content); a bad signature throws.</summary>
    public void VerifyCades(string signedMessage, CADESCOM_CADES_TYPE cadesType, bool detached)
    {
        var message = Convert.FromBase64String(signedMessage);
        var cms = detached ? new SignedCms(new ContentInfo(ContentBytes()), true) : new SignedCms();
        cms.Decode(message);
        cms.CheckSignature(false);
        // Only the presence of a time-stamp token is checked here, not its own signature or hash,
        // which CAdESCOM verifies for this type.
        if (cadesType == CADESCOM_CADES_TYPE.CADESCOM_CADES_X_LONG_TYPE_1 && cms.SignerInfos.Cast<SignerInfo>().Any(s => TimeStamp(s) == null))
            throw new COMException("В подписи нет штампа времени CAdES-X Long Type 1", unchecked((int)0x80091004));
        _message = message;
        Signers = ReadSigners(cms);
    }

    /// <summary>With no time-stamp service to ask, the verified signature comes back unchanged.</summary>
    public string EnhanceCades(CADESCOM_CADES_TYPE cadesType, string tsaAddress, CAPICOM_ENCODING_TYPE encoding)
        => Convert.ToBase64String(_message ?? throw new COMException("Нет подписи для дополнения", unchecked((int)0x80070057)));

    private byte[] ContentBytes() => string.IsNullOrEmpty(Content)
        ? []
        : ContentEncoding == CADESCOM_CONTENT_ENCODING_TYPE.CADESCOM_BASE64_TO_BINARY
            ? Convert.FromBase64String(Content)
            : Encoding.Unicode.GetBytes(Content);

    private static CadesSigners ReadSigners(SignedCms cms) => new(cms.SignerInfos.Cast<SignerInfo>().Select(s =>
    {
        var signingTime = s.SignedAttributes.Cast<CryptographicAttributeObject>().FirstOrDefault(a => a.Oid.Value == SigningTimeOid);
        return new CadesSigner(new Certificate(s.Certificate),
            signingTime == null ? null : new Pkcs9SigningTime(signingTime.Values[0].RawData).SigningTime, TimeStamp(s));
    }).ToList());

    /// <summary>genTime of the signature's time-stamp token (the TSTInfo inside its SignedData), or null.</summary>
    private static DateTime? TimeStamp(SignerInfo signer)
    {
        var token = signer.UnsignedAttributes.Cast<CryptographicAttributeObject>().FirstOrDefault(a => a.Oid.Value == SignatureTimeStampOid);
        if (token == null)
            return null;
        var contentInfo = new AsnReader(token.Values[0].RawData, AsnEncodingRules.BER).ReadSequence();
        contentInfo.ReadObjectIdentifier();
        var signedData = contentInfo.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 0, true)).ReadSequence();
        signedData.ReadInteger();
        signedData.ReadSetOf();
        var encapsulated = signedData.ReadSequence();
        encapsulated.ReadObjectIdentifier();
        var tstInfo = new AsnReader(encapsulated.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 0, true)).ReadOctetString(), AsnEncodingRules.BER).ReadSequence();
        tstInfo.ReadInteger();
        tstInfo.ReadObjectIdentifier();
        tstInfo.ReadSequence();
        tstInfo.ReadInteger();
        return tstInfo.ReadGeneralizedTime().UtcDateTime;
    }
}

public class CadesSignedDataClass : CadesSignedData;

/// <summary>The Signers collection, reached late-bound by the callers.</summary>
public class CadesSigners(List<CadesSigner> signers)
{
    public int Count => signers.Count;
    public CadesSigner Item(int index) => signers[index - 1];
}

public class CadesSigner(Certificate certificate, DateTime? signingTime, DateTime? timeStamp)
{
    public Certificate Certificate { get; } = certificate;
    public DateTime SigningTime => signingTime ?? throw new COMException("В подписи нет времени подписания", unchecked((int)0x80091004));
    public DateTime SignatureTimeStampTime => timeStamp ?? throw new COMException("В подписи нет штампа времени", unchecked((int)0x80091004));
}
