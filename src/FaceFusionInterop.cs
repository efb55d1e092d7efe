/*
 * Declares the native engine's exports as cdecl P/Invoke imports with every string marshalled as
 * UTF-8, and turns the engine's last-error pointer into a managed string. The view model calls
 * them in a set order: detector options, then init with a model folder, then one image function.
 * For video it calls init with a source, sets or clears a reference, processes a frame folder
 * while polling progress and total, and then calls cleanup.
 */
using System;
using System.Runtime.InteropServices;

namespace WhisperUI
{
    /// <summary>
    /// P/Invoke bindings for the native FaceFusion engine, loaded at run time as `facefusion.dll`.
    /// </summary>
    public static class FaceFusionInterop
    {
        /// <summary>
        /// The view model calls this once, after the detector settings, and treats 0 as success.
        /// </summary>
        [DllImport("facefusion.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int facefusion_init([MarshalAs(UnmanagedType.LPUTF8Str)] string model_dir);

        [DllImport("facefusion.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int facefusion_set_detector([MarshalAs(UnmanagedType.LPUTF8Str)] string kind);

        [DllImport("facefusion.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int facefusion_set_detector_score(float score);

        /// <summary>
        /// The image functions take file paths, and the view model treats a return of 0 as success;
        /// on any other code it reads GetError.
        /// </summary>
        [DllImport("facefusion.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int face_swap(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string source_path,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string target_path,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string output_path);

        [DllImport("facefusion.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int face_blend(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string source_path,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string target_path,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string output_path);

        [DllImport("facefusion.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int face_enhance(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string input_path,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string output_path);

        /// <summary>
        /// scale_factor is 2 or 4 from the view model, and blend_level is the 0 to 100 slider value
        /// as a float.
        /// </summary>
        [DllImport("facefusion.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int frame_upscale(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string input_path,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string output_path,
            int scale_factor,
            float blend_level);

        [DllImport("facefusion.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int frame_colorize(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string input_path,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string output_path,
            float blend_level);

        [DllImport("facefusion.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int face_swap_video_init([MarshalAs(UnmanagedType.LPUTF8Str)] string source_path);

        /// <summary>
        /// do_enhance is 1 or 0; the view model treats a return of 1 as cancellation and other
        /// nonzero values as errors.
        /// </summary>
        [DllImport("facefusion.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int face_swap_video_dir(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string input_dir,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string output_dir,
            int do_enhance);

        /// <summary>
        /// Together with face_swap_video_total, polled about every 500 ms while face_swap_video_dir
        /// runs on a worker thread; the caller skips the update while total is 0.
        /// </summary>
        [DllImport("facefusion.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int face_swap_video_progress();

        [DllImport("facefusion.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int face_swap_video_total();

        /// <summary>
        /// Called from the cancel command while face_swap_video_dir is still running on a worker
        /// thread.
        /// </summary>
        [DllImport("facefusion.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int face_swap_video_cancel();

        [DllImport("facefusion.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int face_swap_video_cleanup();

        /// <summary>
        /// nth picks which face in the reference photo to use; the view model passes 0.
        /// </summary>
        [DllImport("facefusion.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int face_swap_video_set_reference(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string path, int nth);

        [DllImport("facefusion.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int face_swap_video_clear_reference();

        [DllImport("facefusion.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr facefusion_last_error();

        /// <summary>
        /// Reads the engine's last error text as UTF-8, returning "unknown error" when the pointer
        /// is zero or decodes to null.
        /// </summary>
        public static string GetError()
        {
            IntPtr ptr = facefusion_last_error();
            if (ptr == IntPtr.Zero) return "unknown error";
            return Marshal.PtrToStringUTF8(ptr) ?? "unknown error";
        }
    }
}
