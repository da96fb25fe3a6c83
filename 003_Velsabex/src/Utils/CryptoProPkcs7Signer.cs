/*
 * Signs PDF data for DevExpress through CryptoPro CAdESCOM as a detached PKCS#7 signature.
 * BuildSignature buffers the stream, converts it to Base64 and passes it to Sign. Sign builds a
 * CPSigner that includes the whole certificate chain and decodes the Base64 result.
 * GetSignatureSize calls Sign without content to measure the signature length.
 */
using System;
using System.IO;

using CAdESCOM;
using CAPICOM;
using DevExpress.Pdf;

 

namespace Velsabex.Utils;

/// <summary>
/// Подпись PDF-документа через КриптоПро CAdESCOM: откреплённая PKCS#7 с отметкой времени.
/// </summary>
public class CryptoProPkcs7Signer : IExternalSigner
{
    private readonly CAPICOM.ICertificate _certificate;
    private readonly string _tSaAddress;

    /// <summary>
    /// The optional second argument replaces the default time-stamp service address.
    /// </summary>
    public CryptoProPkcs7Signer(CAPICOM.ICertificate certificate, string tSaAddress = "http://pki.tax.gov.ru/tsp/tsp.srf")
    {
        _certificate = certificate;
        _tSaAddress = tSaAddress;
    }

    public string Filter { get; } = "CryptoPro PDF";

    /// <summary>
    /// Matches the detached mode passed to SignCades in Sign.
    /// </summary>
    public string SubFilter { get; } = "adbe.pkcs7.detached";

    public string Type { get; }

    /// <summary>
    /// Each call performs a full signing with the certificate only to learn the length.
    /// </summary>
    public int GetSignatureSize() => Sign(null).Length;

    public byte[] BuildSignature(Stream stream)
    {
        using var memoryStream = new MemoryStream();
        // The whole stream is held in memory.
        stream.CopyTo(memoryStream);
        var bytes = memoryStream.ToArray();
        // Base64 is needed because the content encoding makes the library decode it back to binary
        // before signing.
        var documentBase64 = Convert.ToBase64String(bytes, 0, bytes.Length);
        return Sign(documentBase64);
    }

    private byte[] Sign(string documentBase64)
    {
        CPSigner signer = new CPSigner
        {
            Certificate = _certificate,
            Options = CAPICOM.CAPICOM_CERTIFICATE_INCLUDE_OPTION.CAPICOM_CERTIFICATE_INCLUDE_WHOLE_CHAIN,
            TSAAddress = _tSaAddress
        };

        CadesSignedData signedData = new CadesSignedData
        {
            ContentEncoding = CADESCOM_CONTENT_ENCODING_TYPE.CADESCOM_BASE64_TO_BINARY
        };
        // With null or whitespace input the content is left unset.
        if (!string.IsNullOrWhiteSpace(documentBase64))
            signedData.Content = documentBase64;

        var signature = signedData.SignCades(
            signer,
            CADESCOM_CADES_TYPE.CADESCOM_PKCS7_TYPE,
            true,
            CAdESCOM.CAPICOM_ENCODING_TYPE.CAPICOM_ENCODE_BASE64);
        // SignCades returns Base64 because of the chosen encoding type, so it is decoded to raw
        // bytes.
        return Convert.FromBase64String(signature);
    }
}
