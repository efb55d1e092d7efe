/*
 * Loads a whisper.cpp speech-to-text model from a path the caller supplies, and the model stays
 * inside the native library while _loaded tracks it. Transcribe sends a WAV path and options and
 * gets back a native UTF-8 string. It copies that string into a managed one and then frees the
 * native buffer with whisper_inf_free. Unload releases the model.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace WhisperUI
{
    /// <summary>
    /// C# P/Invoke interop for standalone whisper.cpp ASR.
    /// Native DLL: scorpiox-whispercpp-transcription-inference.dll
    /// Model: GGML format.
    /// </summary>
    public static class WhisperCppInterop
    {
        const string DllName = "scorpiox-whispercpp-transcription-inference.dll";
        /// <summary>
        /// Set only when whisper_inf_load returns 0, and cleared by Unload.
        /// </summary>
        static bool _loaded = false;

        [DllImport(DllName, EntryPoint = "whisper_inf_load", CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]
        public static extern int whisper_inf_load(
            [MarshalAs(UnmanagedType.LPStr)] string modelPath);

        /// <summary>
        /// Returns a native string that the caller must copy and then release with
        /// whisper_inf_free; a zero pointer signals failure.
        /// </summary>
        [DllImport(DllName, EntryPoint = "whisper_inf_transcribe", CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]
        public static extern IntPtr whisper_inf_transcribe(
            [MarshalAs(UnmanagedType.LPStr)] string wavPath,
            [MarshalAs(UnmanagedType.LPStr)] string language,
            int translate, int maxLen);

        [DllImport(DllName, EntryPoint = "whisper_inf_free", CallingConvention = CallingConvention.Cdecl)]
        public static extern void whisper_inf_free(IntPtr ptr);

        [DllImport(DllName, EntryPoint = "whisper_inf_unload", CallingConvention = CallingConvention.Cdecl)]
        public static extern void whisper_inf_unload();

        /// <summary>Load whisper.cpp model. Returns true on success.</summary>
        public static bool LoadModel(string modelPath)
        {
            // Returns true without looking at modelPath, so a different path passed while a model
            // is loaded is ignored until Unload.
            if (_loaded) return true;

            SxDebugLog.Log("WhisperCpp", $"LoadModel: model={modelPath} exists={File.Exists(modelPath)}");
            if (!File.Exists(modelPath))
            {
                SxDebugLog.Log("WhisperCpp", "LoadModel: model not found");
                return false;
            }

            try
            {
                SxDebugLog.Log("WhisperCpp", "LoadModel: calling whisper_inf_load...");
                int result = whisper_inf_load(modelPath);
                SxDebugLog.Log("WhisperCpp", $"LoadModel: result={result}");
                // A nonzero result leaves _loaded false, so a later call tries again.
                _loaded = (result == 0);
                return _loaded;
            }
            catch (Exception ex)
            {
                SxDebugLog.Log("WhisperCpp", $"LoadModel EXCEPTION: {ex.GetType().Name}: {ex.Message}");
                return false;
            }
        }

        /// <summary>Transcribe WAV file. Returns transcribed text or null on failure.</summary>
        public static string? Transcribe(string wavPath, string language = "auto", bool translate = false, int maxLen = 0)
        {
            // Returns null until LoadModel has succeeded.
            if (!_loaded) return null;

            SxDebugLog.Log("WhisperCpp", $"Transcribe: wav={wavPath} lang={language} translate={translate}");
            IntPtr resultPtr;
            string? text;
            try
            {
                // The bool is sent as 1 or 0, and maxLen, 0 by default, is passed through
                // unchanged.
                resultPtr = whisper_inf_transcribe(wavPath, language, translate ? 1 : 0, maxLen);
                if (resultPtr == IntPtr.Zero)
                {
                    SxDebugLog.Log("WhisperCpp", "Transcribe: returned null");
                    return null;
                }

                // The copy must come before the free, because the pointer is not valid after
                // whisper_inf_free.
                text = Marshal.PtrToStringUTF8(resultPtr);
                whisper_inf_free(resultPtr);
                SxDebugLog.Log("WhisperCpp", $"Transcribe: got {text?.Length ?? 0} chars");
                // May return an empty string when the native side produced no text.
                return text;
            }
            catch (Exception ex)
            {
                SxDebugLog.Log("WhisperCpp", $"Transcribe EXCEPTION: {ex.GetType().Name}: {ex.Message}");
                return null;
            }
        }

        public static void Unload()
        {
            if (_loaded)
            {
                // Afterwards Transcribe returns null, and LoadModel can load a model again, even
                // from another path.
                whisper_inf_unload();
                _loaded = false;
            }
        }
    }
}
