using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;

/// <summary>
/// Small extension helpers shared by the framework and the message assemblies. It lives in the
/// global namespace so every namespace sees it without a using.
/// </summary>
public static class MyExtensions
{
    /// <summary>
    /// An attribute that carries one value.
    /// </summary>
    public interface IAttribute<T>
    {
        T Value { get; }
    }

    /// <summary>
    /// The first maxLength characters; null and shorter strings are returned unchanged.
    /// </summary>
    public static string Truncate(this string value, int maxLength)
    {
        if (value == null || value.Length <= maxLength)
            return value;
        return value.Substring(0, maxLength);
    }

    /// <summary>
    /// The longest start of the string whose encoded form fits in maxBytes bytes, never cutting a
    /// character in two.
    /// </summary>
    public static string TruncateBinary(this string value, Encoding encoding, int maxBytes)
    {
        if (value == null || encoding.GetByteCount(value) <= maxBytes)
            return value;
        int length = value.Length;
        while (length > 0 && encoding.GetByteCount(value.Substring(0, length)) > maxBytes)
            length--;
        // A high surrogate at the end would leave half a character.
        if (length > 0 && char.IsHighSurrogate(value[length - 1]))
            length--;
        return value.Substring(0, length);
    }

    /// <summary>
    /// The [Description] text of an enum value, or its name when it has none.
    /// </summary>
    public static string GetDescription(this Enum value)
    {
        FieldInfo field = value.GetType().GetField(value.ToString());
        if (field != null)
        {
            var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            if (attribute != null)
                return attribute.Description;
        }
        return value.ToString();
    }

    /// <summary>
    /// Natural ("logical") ordering: runs of digits compare by their number, so "a2" comes before
    /// "a10"; other characters compare one by one.
    /// </summary>
    public static int CompareToLogical(this string x, string y, bool ignoreCase)
    {
        if (x == null || y == null)
            return x == null ? (y == null ? 0 : -1) : 1;
        int ix = 0, iy = 0;
        while (ix < x.Length && iy < y.Length)
        {
            if (char.IsDigit(x[ix]) && char.IsDigit(y[iy]))
            {
                int sx = ix, sy = iy;
                while (ix < x.Length && char.IsDigit(x[ix])) ix++;
                while (iy < y.Length && char.IsDigit(y[iy])) iy++;
                string nx = x.Substring(sx, ix - sx).TrimStart('0');
                string ny = y.Substring(sy, iy - sy).TrimStart('0');
                if (nx.Length != ny.Length)
                    return nx.Length < ny.Length ? -1 : 1;
                int digits = string.CompareOrdinal(nx, ny);
                if (digits != 0)
                    return digits < 0 ? -1 : 1;
            }
            else
            {
                char cx = ignoreCase ? char.ToUpperInvariant(x[ix]) : x[ix];
                char cy = ignoreCase ? char.ToUpperInvariant(y[iy]) : y[iy];
                if (cx != cy)
                    return cx < cy ? -1 : 1;
                ix++;
                iy++;
            }
        }
        int rest = (x.Length - ix).CompareTo(y.Length - iy);
        return rest < 0 ? -1 : (rest > 0 ? 1 : 0);
    }

    /// <summary>
    /// The assemblies referenced by this one, directly or through each other, whose name matches
    /// the filter. Each is listed once; a reference that cannot be loaded is skipped.
    /// </summary>
    public static IEnumerable<Assembly> GetSubAssemblies(this Assembly assembly, Func<string, bool> nameFilter)
    {
        var found = new List<Assembly>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { assembly.GetName().Name };
        var toVisit = new Queue<Assembly>();
        toVisit.Enqueue(assembly);
        while (toVisit.Count > 0)
        {
            foreach (AssemblyName reference in toVisit.Dequeue().GetReferencedAssemblies())
            {
                if (!nameFilter(reference.Name) || !seen.Add(reference.Name))
                    continue;
                try
                {
                    Assembly subAssembly = Assembly.Load(reference);
                    found.Add(subAssembly);
                    toVisit.Enqueue(subAssembly);
                }
                catch (Exception)
                {
                }
            }
        }
        return found;
    }

    /// <summary>
    /// The message of the exception and of each inner exception, joined with " -> ".
    /// </summary>
    public static string GetAllMessages(this Exception exception)
    {
        var messages = new List<string>();
        for (Exception e = exception; e != null; e = e.InnerException)
            messages.Add(e.Message);
        return string.Join(" -> ", messages);
    }

    /// <summary>
    /// True for addresses of the private ranges: 10/8, 172.16/12 and 192.168/16 for IPv4,
    /// fc00::/7 for IPv6.
    /// </summary>
    public static bool IsPrivate(this IPAddress address)
    {
        if (address.AddressFamily == AddressFamily.InterNetworkV6 && address.IsIPv4MappedToIPv6)
            address = address.MapToIPv4();
        byte[] bytes = address.GetAddressBytes();
        if (address.AddressFamily == AddressFamily.InterNetwork)
            return bytes[0] == 10 || (bytes[0] == 172 && (bytes[1] & 0xF0) == 16) || (bytes[0] == 192 && bytes[1] == 168);
        return (bytes[0] & 0xFE) == 0xFC;
    }

    /// <summary>
    /// The name the certificate is issued to (its subject name) with ':', '/' and '-' removed, in
    /// upper case.
    /// </summary>
    public static string IssuedTo(this X509Certificate certificate)
    {
        var certificate2 = certificate as X509Certificate2 ?? new X509Certificate2(certificate);
        string name = certificate2.GetNameInfo(X509NameType.SimpleName, false) ?? "";
        return name.Replace(":", "").Replace("/", "").Replace("-", "").ToUpperInvariant();
    }

    /// <summary>
    /// The average of the first count values; 0 when count is 0.
    /// </summary>
    public static double Average(this int[] values, uint count)
    {
        return count == 0 ? 0 : values.Take((int)count).Average();
    }
}
