/*
 * Exposes the native DNS library's C entry points as static methods: zone setup and teardown, zone
 * listing and editing, name lookups, and a built-in DNS server with stats and a query log. Every
 * import uses the cdecl convention and the same restricted library search locations. Functions
 * that return text are imported privately as raw pointers. Public wrappers read those pointers as
 * UTF-8 strings and turn a zero pointer into null or a fixed fallback such as "[]", "{}" or
 * "unknown".
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace WhisperUI;

/// <summary>
/// P/Invoke bridge for the native DNS library (ixrevik-dns.dll).
/// </summary>
public static class DnsInterop
{
    private const string DLL = "ixrevik-dns.dll";

    /// <summary>
    /// Limits the loader to the application directory and this assembly's directory.
    /// UseDllDirectoryForDependencies lets the native library's own dependencies be resolved from
    /// the folder it was loaded from.
    /// </summary>
    private const DllImportSearchPath SearchPaths =
        DllImportSearchPath.ApplicationDirectory |
        DllImportSearchPath.UseDllDirectoryForDependencies |
        DllImportSearchPath.AssemblyDirectory;

    /// <summary>
    /// Strings are marshalled as UTF-8 so non-ASCII zone names and domains reach the native side
    /// intact. The int result is passed straight through for the caller to interpret.
    /// </summary>
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern int dns_init([MarshalAs(UnmanagedType.LPUTF8Str)] string zoneFile, [MarshalAs(UnmanagedType.LPUTF8Str)] string domain, int defaultTtl);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern void dns_shutdown();

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern int dns_zone_count();

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dns_zone_list")]
    [DefaultDllImportSearchPaths(SearchPaths)]
    private static extern nint dns_zone_list_raw();
    /// <summary>
    /// PtrToStringUTF8 reads a NUL-terminated UTF-8 string and yields null for a zero pointer. That
    /// null is replaced with "[]", so callers always receive an empty-list string rather than null.
    /// </summary>
    public static string dns_zone_list() => Marshal.PtrToStringUTF8(dns_zone_list_raw()) ?? "[]";

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern int dns_zone_add([MarshalAs(UnmanagedType.LPUTF8Str)] string name, [MarshalAs(UnmanagedType.LPUTF8Str)] string ip, [MarshalAs(UnmanagedType.LPUTF8Str)] string internalIp);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern int dns_zone_remove([MarshalAs(UnmanagedType.LPUTF8Str)] string name);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dns_zone_find")]
    [DefaultDllImportSearchPaths(SearchPaths)]
    private static extern nint dns_zone_find_raw([MarshalAs(UnmanagedType.LPUTF8Str)] string name);
    /// <summary>
    /// A zero pointer means the native side returned nothing for this name, and the method returns
    /// null. Otherwise the text is decoded as UTF-8.
    /// </summary>
    public static string? DnsZoneFind(string name)
    {
        var ptr = dns_zone_find_raw(name);
        return ptr == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(ptr)!;
    }

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dns_resolve")]
    [DefaultDllImportSearchPaths(SearchPaths)]
    private static extern nint dns_resolve_raw(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string fqdn,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string server,
        int port);
    /// <summary>
    /// The port is passed as a plain int, unchecked here. A zero pointer from the native lookup
    /// becomes null, so callers must handle a null result.
    /// </summary>
    public static string? DnsResolve(string fqdn, string server, int port)
    {
        var ptr = dns_resolve_raw(fqdn, server, port);
        return ptr == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(ptr);
    }

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dns_version")]
    [DefaultDllImportSearchPaths(SearchPaths)]
    private static extern nint dns_version_raw();
    public static string dns_version()
    {
        var ptr = dns_version_raw();
        // Both a zero pointer and a null decode fall back to "unknown", so this never returns
        // null.
        return ptr == IntPtr.Zero ? "unknown" : (Marshal.PtrToStringUTF8(ptr) ?? "unknown");
    }

    // ========== DNS Server P/Invoke ==========

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern int dns_server_start(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string listenAddr,
        int port);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern void dns_server_stop();

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern int dns_server_status();

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dns_server_stats")]
    [DefaultDllImportSearchPaths(SearchPaths)]
    private static extern nint dns_server_stats_raw();
    /// <summary>
    /// A missing result reads as "{}", so callers get an empty-object string instead of null.
    /// </summary>
    public static string dns_server_stats()
    {
        var ptr = dns_server_stats_raw();
        return ptr == IntPtr.Zero ? "{}" : (Marshal.PtrToStringUTF8(ptr) ?? "{}");
    }

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dns_server_query_log")]
    [DefaultDllImportSearchPaths(SearchPaths)]
    private static extern nint dns_server_query_log_raw(int limit);
    /// <summary>
    /// The limit is passed through unchanged. A zero pointer or failed decode yields "[]".
    /// </summary>
    public static string dns_server_query_log(int limit)
    {
        var ptr = dns_server_query_log_raw(limit);
        return ptr == IntPtr.Zero ? "[]" : (Marshal.PtrToStringUTF8(ptr) ?? "[]");
    }
}
