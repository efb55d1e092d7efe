/*
 * Imports the native VPN library's functions for version, last error, start and stop, status and
 * peer data, and a client hint built from a server address. All imports use cdecl and search only
 * the application and assembly directories. Text-returning functions are imported as raw pointers.
 * Public wrappers decode them as UTF-8 and substitute "?", an empty string, "{}" or "[]" when the
 * pointer is zero.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace WhisperUI;

/// <summary>
/// P/Invoke to the ixrevik-vpn native library.
/// </summary>
public static class VpnInterop
{
    private const string DLL = "ixrevik-vpn.dll";
    private const DllImportSearchPath SearchPaths =
        DllImportSearchPath.ApplicationDirectory |
        DllImportSearchPath.UseDllDirectoryForDependencies |
        DllImportSearchPath.AssemblyDirectory;

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "vpn_version")]
    [DefaultDllImportSearchPaths(SearchPaths)]
    private static extern nint vpn_version_raw();
    public static string vpn_version() => Marshal.PtrToStringUTF8(vpn_version_raw()) ?? "?";

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "vpn_last_error")]
    [DefaultDllImportSearchPaths(SearchPaths)]
    private static extern nint vpn_last_error_raw();
    /// <summary>
    /// Returns an empty string rather than null when there is no error text, so callers can log or
    /// display it directly.
    /// </summary>
    public static string vpn_last_error() => Marshal.PtrToStringUTF8(vpn_last_error_raw()) ?? string.Empty;

    /// <summary>
    /// Takes the whole configuration as one UTF-8 string. The view model builds that string as JSON
    /// and treats a return of 0 as success.
    /// </summary>
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern int vpn_start([MarshalAs(UnmanagedType.LPUTF8Str)] string configJson);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern int vpn_stop();

    /// <summary>
    /// The view model treats a result of 1 as running.
    /// </summary>
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern int vpn_status();

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "vpn_status_json")]
    [DefaultDllImportSearchPaths(SearchPaths)]
    private static extern nint vpn_status_json_raw();
    public static string vpn_status_json() => Marshal.PtrToStringUTF8(vpn_status_json_raw()) ?? "{}";

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "vpn_peers_json")]
    [DefaultDllImportSearchPaths(SearchPaths)]
    private static extern nint vpn_peers_json_raw();
    public static string vpn_peers_json() => Marshal.PtrToStringUTF8(vpn_peers_json_raw()) ?? "[]";

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern int vpn_peer_count();

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "vpn_client_hint")]
    [DefaultDllImportSearchPaths(SearchPaths)]
    private static extern nint vpn_client_hint_raw([MarshalAs(UnmanagedType.LPUTF8Str)] string serverAddr);
    /// <summary>
    /// The address is passed as UTF-8. A zero pointer yields "{}".
    /// </summary>
    public static string vpn_client_hint(string serverAddr) =>
        Marshal.PtrToStringUTF8(vpn_client_hint_raw(serverAddr)) ?? "{}";
}
