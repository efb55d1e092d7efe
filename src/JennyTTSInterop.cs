/*
 * Loads a native text-to-speech model, and the model stays inside the native library. On the C#
 * side only _loaded is tracked. LoadModel needs a model file and an espeak-ng-data folder in the
 * app folder. Speak then writes the spoken text to a WAV file at a given speed, and Unload
 * releases the model.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace WhisperUI
{
    /// <summary>
    /// C# P/Invoke interop for Jenny VITS TTS via libtorch.
    /// Native DLL: scorpiox-libtorch-jenny-vits-tts-inference.dll
    /// Model: jenny_model_clean.pth
    /// </summary>
    public static class JennyTTSInterop
    {
        const string DllName = "scorpiox-libtorch-jenny-vits-tts-inference.dll";
        /// <summary>
        /// Set only when jenny_load returns 0, and cleared by Unload.
        /// </summary>
        static bool _loaded = false;

        [DllImport(DllName, EntryPoint = "jenny_load", CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]
        public static extern int jenny_load(
            [MarshalAs(UnmanagedType.LPStr)] string modelPath,
            [MarshalAs(UnmanagedType.LPStr)] string espeakDataPath);

        /// <summary>
        /// The text is marshalled as UTF-8 (LPUTF8Str) while the output path is ANSI, so non-ASCII
        /// text reaches the native side intact.
        /// </summary>
        [DllImport(DllName, EntryPoint = "jenny_tts_to_file", CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]
        public static extern int jenny_tts_to_file(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string text,
            [MarshalAs(UnmanagedType.LPStr)] string outputWav,
            float speed);

        [DllImport(DllName, EntryPoint = "jenny_unload", CallingConvention = CallingConvention.Cdecl)]
        public static extern void jenny_unload();

        /// <summary>Load Jenny model. Returns true on success.</summary>
        public static bool LoadModel()
        {
            if (_loaded) return true;
            string basePath = NativeResource.appxFolder;
            string modelPath = Path.Combine(basePath, "jenny_model_clean.pth");
            string espeakPath = Path.Combine(basePath, "espeak-ng-data");

            SxDebugLog.Log("JennyTTS", $"LoadModel: model={modelPath} exists={File.Exists(modelPath)}");
            SxDebugLog.Log("JennyTTS", $"LoadModel: espeak={espeakPath} exists={Directory.Exists(espeakPath)}");

            // The espeak data must be a folder. Without it or the model file, false is returned
            // and nothing native is called.
            if (!File.Exists(modelPath) || !Directory.Exists(espeakPath))
            {
                SxDebugLog.Log("JennyTTS", "LoadModel: files not found, skipping native path");
                return false;
            }

            try
            {
                SxDebugLog.Log("JennyTTS", "LoadModel: calling jenny_load...");
                int result = jenny_load(modelPath, espeakPath);
                SxDebugLog.Log("JennyTTS", $"LoadModel: result={result}");
                // A nonzero result leaves _loaded false, so a later call tries again.
                _loaded = (result == 0);
                return _loaded;
            }
            catch (Exception ex)
            {
                SxDebugLog.Log("JennyTTS", $"LoadModel EXCEPTION: {ex.GetType().Name}: {ex.Message}");
                return false;
            }
        }

        /// <summary>Speak text and write WAV to outputWav. Returns true on success.</summary>
        public static bool Speak(string text, string outputWav, float speed = 1.0f)
        {
            // Returns false until LoadModel has succeeded.
            if (!_loaded) return false;
            SxDebugLog.Log("JennyTTS", $"Speak: text={text} output={outputWav} speed={speed}");
            // Speed is passed through unchanged and defaults to 1.0.
            int hr = jenny_tts_to_file(text, outputWav, speed);
            SxDebugLog.Log("JennyTTS", $"Speak: result={hr}");
            return hr == 0;
        }

        public static void Unload()
        {
            if (_loaded)
            {
                jenny_unload();
                // Clearing the flag makes Speak return false until LoadModel runs again.
                _loaded = false;
            }
        }
    }
}
