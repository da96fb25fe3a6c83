// Stand-in for CryptoPro's CAPICOM interop (COM, not to be had here): the certificate store as
// Velsabex uses it (Utils/SignExt.cs), over .NET's X509Store, which under Mono is the user's store
// that `certmgr -add -c My` fills.
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace CAPICOM;

public enum CAPICOM_STORE_LOCATION
{
    CAPICOM_CURRENT_USER_STORE = 2
}

public enum CAPICOM_STORE_OPEN_MODE
{
    CAPICOM_STORE_OPEN_READ_ONLY = 0
}

public enum CAPICOM_CERTIFICATE_INCLUDE_OPTION
{
    /// <summary>The default: the chain without its root.</summary>
    CAPICOM_CERTIFICATE_INCLUDE_CHAIN_EXCEPT_ROOT = 0,
    CAPICOM_CERTIFICATE_INCLUDE_WHOLE_CHAIN = 1
}

public interface ICertificate
{
    string SerialNumber { get; }
    string SubjectName { get; }
    string IssuerName { get; }
    string Thumbprint { get; }
    DateTime ValidFromDate { get; }
    DateTime ValidToDate { get; }
    bool HasPrivateKey();
}

public class Certificate(X509Certificate2 x509) : ICertificate
{
    public X509Certificate2 X509 { get; } = x509;
    public string SerialNumber => X509.SerialNumber;
    public string SubjectName => X509.Subject;
    public string IssuerName => X509.Issuer;
    public string Thumbprint => X509.Thumbprint;
    public DateTime ValidFromDate => X509.NotBefore;
    public DateTime ValidToDate => X509.NotAfter;
    public bool HasPrivateKey() => X509.HasPrivateKey;
}

public class Store
{
    private X509Store? _store;

    /// <summary>The certificates of the open store, enumerated as ICertificate.</summary>
    public IEnumerable Certificates => (_store ?? throw new InvalidOperationException("Хранилище не открыто")).Certificates
        .Cast<X509Certificate2>().Select(c => new Certificate(c)).ToList();

    /// <summary>Opens the user's store; a store that can't be opened reports REGDB_E_CLASSNOTREG, as a missing CAPICOM would.</summary>
    public void Open(CAPICOM_STORE_LOCATION location, string storeName, CAPICOM_STORE_OPEN_MODE mode)
    {
        try
        {
            _store = new X509Store(storeName, StoreLocation.CurrentUser);
            _store.Open(OpenFlags.ReadOnly);
        }
        catch (Exception ex)
        {
            _store = null;
            throw new COMException($"Хранилище сертификатов {storeName} не открывается: {ex.Message}", unchecked((int)0x80040154));
        }
    }

    public void Close()
    {
        _store?.Close();
        _store = null;
    }
}

public class StoreClass : Store;
