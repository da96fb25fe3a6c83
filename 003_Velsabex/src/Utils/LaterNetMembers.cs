using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Velsabex;

// Members of later .NET that the program's files use and that neither .NET Framework, Mono nor a
// served polyfill has.

/// <summary>
/// StringSplitOptions with TrimEntries: GlobalUsings.cs lets the name StringSplitOptions stand for
/// this enum, and the Split overloads below take it.
/// </summary>
[Flags]
public enum SplitOptions
{
    None = 0,
    RemoveEmptyEntries = 1,
    TrimEntries = 2
}

public static class LaterNetMembers
{
    public static string[] Split(this string text, char separator, SplitOptions options) => Split(text, [separator], options);

    public static string[] Split(this string text, string separator, SplitOptions options) => Split(text, [separator], options);

    /// <summary>
    /// A null separator array makes string.Split break on whitespace.
    /// </summary>
    public static string[] Split(this string text, char[]? separators, SplitOptions options) => Apply(text.Split(separators), options);

    /// <summary>
    /// Empty parts are kept here so that Apply can trim them first and only then drop them.
    /// </summary>
    public static string[] Split(this string text, string[] separators, SplitOptions options) => Apply(text.Split(separators, System.StringSplitOptions.None), options);

    private static string[] Apply(IEnumerable<string> parts, SplitOptions options)
    {
        // Trimming runs before empty removal, so "a, ,b" split on ',' with both flags gives
        // ["a","b"], while TrimEntries alone gives ["a","","b"].
        if (options.HasFlag(SplitOptions.TrimEntries)) parts = parts.Select(p => p.Trim());
        if (options.HasFlag(SplitOptions.RemoveEmptyEntries)) parts = parts.Where(p => p.Length > 0);
        return parts.ToArray();
    }

    /// <summary>
    /// A C# 14 extension block: the method is called as X509Certificate2.CreateFromPem, like the
    /// static member of later .NET.
    /// </summary>
    extension(X509Certificate2)
    {
        /// <summary>The certificate of the first PEM block of the text.</summary>
        public static X509Certificate2 CreateFromPem(ReadOnlySpan<char> pem)
        {
            var text = pem.ToString();
            const string begin = "-----BEGIN CERTIFICATE-----";
            // IndexOf finds the first marker, so only the first certificate block is read;
            // Convert.FromBase64String skips the line breaks between the markers.
            int start = text.IndexOf(begin, StringComparison.Ordinal) + begin.Length;
            int end = text.IndexOf("-----END CERTIFICATE-----", start, StringComparison.Ordinal);
            return new X509Certificate2(Convert.FromBase64String(text.Substring(start, end - start)));
        }
    }

    /// <summary>The name's relative distinguished names, in encoded order or reversed.</summary>
    public static IEnumerable<RelativeDistinguishedName> EnumerateRelativeDistinguishedNames(this X500DistinguishedName name, bool reversed = false)
    {
        // The outer SEQUENCE holds one SET OF per relative distinguished name, in encoded order.
        var names = new AsnReader(name.RawData, AsnEncodingRules.DER).ReadSequence();
        var list = new List<RelativeDistinguishedName>();
        while (names.HasData)
        {
            var set = names.ReadSetOf();
            var attributes = new List<(Oid Type, string? Value)>();
            while (set.HasData)
            {
                var attribute = set.ReadSequence();
                var type = new Oid(attribute.ReadObjectIdentifier());
                var tag = attribute.PeekTag();
                // Only universal-class tags are read as character strings; any other tag gives a
                // null value.
                attributes.Add((type, tag.TagClass == TagClass.Universal ? attribute.ReadCharacterString((UniversalTagNumber)tag.TagValue) : null));
            }
            list.Add(new RelativeDistinguishedName(attributes.ToArray()));
        }
        if (reversed) list.Reverse();
        return list;
    }

    /// <summary>
    /// The GetSingleElement members read only the first attribute; HasMultipleElements tells the
    /// caller whether there are more.
    /// </summary>
    public sealed class RelativeDistinguishedName((Oid Type, string? Value)[] attributes)
    {
        public bool HasMultipleElements => attributes.Length > 1;

        public Oid GetSingleElementType() => attributes[0].Type;

        public string? GetSingleElementValue() => attributes[0].Value;
    }
}
