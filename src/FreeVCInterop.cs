/*
 * Loads a native voice-conversion model from two files in the app folder and keeps the returned
 * native handle in _model. Convert passes that handle with three WAV paths, and Unload releases
 * it. Convert returns false until LoadModel has succeeded.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace WhisperUI
{
    /// <summary>
    /// C# P/Invoke interop for FreeVC voice conversion via libtorch.
    /// DLL: scorpiox-libtorch-inference.dll
    /// Model: freevc.pth + WavLM-Large.pt
    /// </summary>
    public static class FreeVCInterop
    {
        const string DllName = "scorpiox-libtorch-inference.dll";
        /// <summary>
        /// IntPtr.Zero means no model is loaded. Any other value is the handle from freevc_load,
        /// which convert and unload need.
        /// </summary>
        static IntPtr _model = IntPtr.Zero;

        /// <summary>
        /// LPStr with CharSet.Ansi sends the paths as ANSI strings.
        /// </summary>
        [DllImport(DllName, EntryPoint = "freevc_load", CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]
        public static extern IntPtr freevc_load(
            [MarshalAs(UnmanagedType.LPStr)] string archivePath,
            [MarshalAs(UnmanagedType.LPStr)] string wavlmPath,
            int useCuda);

        [DllImport(DllName, EntryPoint = "freevc_convert", CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]
        public static extern int freevc_convert(
            IntPtr model,
            [MarshalAs(UnmanagedType.LPStr)] string sourceWav,
            [MarshalAs(UnmanagedType.LPStr)] string targetWav,
            [MarshalAs(UnmanagedType.LPStr)] string outputWav);

        [DllImport(DllName, EntryPoint = "freevc_unload", CallingConvention = CallingConvention.Cdecl)]
        public static extern void freevc_unload(IntPtr model);

        /// <summary>Load FreeVC model. Returns true on success.</summary>
        public static bool LoadModel()
        {
            // A second call does not reload and reports success.
            if (_model != IntPtr.Zero) return true;
            string basePath = NativeResource.appxFolder;
            string archivePath = Path.Combine(basePath, "freevc.pth");
            string wavlmPath = Path.Combine(basePath, "WavLM-Large.pt");

            SxDebugLog.Log("FreeVC", $"LoadModel: freevc={archivePath} exists={File.Exists(archivePath)}");
            SxDebugLog.Log("FreeVC", $"LoadModel: wavlm={wavlmPath} exists={File.Exists(wavlmPath)}");

            // Both files are required. If either is missing, false is returned without calling
            // into the native library.
            if (!File.Exists(archivePath) || !File.Exists(wavlmPath))
            {
                SxDebugLog.Log("FreeVC", "LoadModel: model files not found, skipping native path");
                return false;
            }

            // Catches load-time failures such as DllNotFoundException or
            // EntryPointNotFoundException and reports them as false.
            try
            {
                SxDebugLog.Log("FreeVC", "LoadModel: calling freevc_load...");
                // Passes 0 for the useCuda parameter.
                _model = freevc_load(archivePath, wavlmPath, 0);
                SxDebugLog.Log("FreeVC", $"LoadModel: result ptr={_model}");
                // A null handle from the native side means failure, and _model stays zero, so the
                // next LoadModel call tries again.
                return _model != IntPtr.Zero;
            }
            catch (Exception ex)
            {
                SxDebugLog.Log("FreeVC", $"LoadModel EXCEPTION: {ex.GetType().Name}: {ex.Message}");
                return false;
            }
        }

        /// <summary>Convert source audio voice to match target voice.</summary>
        public static bool Convert(string sourceWav, string targetWav, string outputWav)
        {
            if (_model == IntPtr.Zero) return false;
            SxDebugLog.Log("FreeVC", $"Convert: src={sourceWav} target={targetWav} out={outputWav}");
            // Exceptions from this call are not caught here, unlike in LoadModel.
            int hr = freevc_convert(_model, sourceWav, targetWav, outputWav);
            SxDebugLog.Log("FreeVC", $"Convert: result={hr}");
            // Only a native return of 0 counts as success.
            return hr == 0;
        }

        public static void Unload()
        {
            if (_model != IntPtr.Zero)
            {
                freevc_unload(_model);
                // Resetting the handle makes Convert return false and lets LoadModel load again.
                _model = IntPtr.Zero;
            }
        }
    }
}
