using System.Security.Cryptography.X509Certificates;

namespace Velsabex;

/// <summary>
/// X509CertificateLoader of .NET 9 for the program, found before the Microsoft.Bcl.Cryptography
/// one: that one calls crypt32, which Mono lacks.
/// </summary>
public static class X509CertificateLoader
{
    public static X509Certificate2 LoadCertificate(byte[] data) => new(data);
}
