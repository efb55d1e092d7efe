/*
 * Loads a native voice-cloning text-to-speech model, and the model stays inside the native library
 * while _loaded tracks it. LoadModel needs a model file and a vocab file in the app folder, and
 * the espeak-ng-data folder is optional. Speak turns text into a WAV file in the voice of a
 * reference speaker WAV, for a given language and speed, and Unload releases the model.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace WhisperUI
{
    /// <summary>
    /// C# P/Invoke interop for Coqui XTTS v2 voice TTS via libtorch.
    /// Native DLL: scorpiox-libtorch-xtts-v2-voice-clone-inference.dll
    /// Model: xtts_model.pth
    /// </summary>
    public static class XTTSInterop
    {
        const string DllName = "scorpiox-libtorch-xtts-v2-voice-clone-inference.dll";
        /// <summary>
        /// Set only when xtts_load returns 0, and cleared by Unload.
        /// </summary>
        static bool _loaded = false;

        [DllImport(DllName, EntryPoint = "xtts_load", CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]
        public static extern int xtts_load(
            [MarshalAs(UnmanagedType.LPStr)] string modelPath,
            [MarshalAs(UnmanagedType.LPStr)] string vocabPath,
            [MarshalAs(UnmanagedType.LPStr)] string espeakDataPath);

        /// <summary>
        /// The text is marshalled as UTF-8, while the speaker, language and output arguments are
        /// ANSI strings.
        /// </summary>
        [DllImport(DllName, EntryPoint = "xtts_tts_to_file", CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]
        public static extern int xtts_tts_to_file(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string text,
            [MarshalAs(UnmanagedType.LPStr)] string speakerWav,
            [MarshalAs(UnmanagedType.LPStr)] string language,
            [MarshalAs(UnmanagedType.LPStr)] string outputWav,
            float speed);

        [DllImport(DllName, EntryPoint = "xtts_unload", CallingConvention = CallingConvention.Cdecl)]
        public static extern void xtts_unload();

        /// <summary>Load XTTS v2 model. Returns true on success.</summary>
        public static bool LoadModel()
        {
            if (_loaded) return true;
            string basePath = NativeResource.appxFolder;
            string modelPath = Path.Combine(basePath, "xtts_model.pth");
            string vocabPath = Path.Combine(basePath, "vocab.json");
            string espeakPath = Path.Combine(basePath, "espeak-ng-data");

            SxDebugLog.Log("XTTS", $"LoadModel: model={modelPath} exists={File.Exists(modelPath)}");
            SxDebugLog.Log("XTTS", $"LoadModel: vocab={vocabPath} exists={File.Exists(vocabPath)}");
            SxDebugLog.Log("XTTS", $"LoadModel: espeak={espeakPath} exists={Directory.Exists(espeakPath)}");

            // Only the model and vocab files are required here. The espeak folder's existence is
            // logged but does not block loading.
            if (!File.Exists(modelPath) || !File.Exists(vocabPath))
            {
                SxDebugLog.Log("XTTS", "LoadModel: files not found, skipping native path");
                return false;
            }

            try
            {
                SxDebugLog.Log("XTTS", "LoadModel: calling xtts_load...");
                // When the espeak folder is missing, null is passed, which marshals as a null
                // pointer.
                int result = xtts_load(modelPath, vocabPath, Directory.Exists(espeakPath) ? espeakPath : null);
                SxDebugLog.Log("XTTS", $"LoadModel: result={result}");
                // A nonzero result leaves _loaded false, so a later call tries again.
                _loaded = (result == 0);
                return _loaded;
            }
            catch (Exception ex)
            {
                SxDebugLog.Log("XTTS", $"LoadModel EXCEPTION: {ex.GetType().Name}: {ex.Message}");
                return false;
            }
        }

        /// <summary>Speak text with cloned voice from speakerWav. Writes WAV to outputWav.</summary>
        public static bool Speak(string text, string speakerWav, string language, string outputWav, float speed = 1.0f)
        {
            // Returns false until LoadModel has succeeded.
            if (!_loaded) return false;
            SxDebugLog.Log("XTTS", $"Speak: text={text} speaker={speakerWav} lang={language} output={outputWav}");
            int hr = xtts_tts_to_file(text, speakerWav, language, outputWav, speed);
            SxDebugLog.Log("XTTS", $"Speak: result={hr}");
            // Only a native return of 0 counts as success.
            return hr == 0;
        }

        public static void Unload()
        {
            if (_loaded)
            {
                xtts_unload();
                // Clearing the flag makes Speak return false until LoadModel runs again.
                _loaded = false;
            }
        }
    }
}
