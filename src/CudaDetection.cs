/*
 * Checks for an NVIDIA CUDA driver through kernel32 P/Invoke and reads an installed CUDA version
 * from the registry. IsCudaAvailable loads the driver library, looks up cuInit and frees the
 * library again. GetCudaVersion scans the installer's registry subkeys. The two methods share no
 * state and can be called in any order.
 */
using System.Runtime.InteropServices;

namespace WhisperUI
{
    internal class CudaDetection
    {
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);

        // Function to check if CUDA is available
        public static bool IsCudaAvailable()
        {
            try
            {
                IntPtr cudaLib = LoadLibrary("nvcuda.dll");
                // LoadLibrary returns a null handle when the library cannot be found or loaded.
                if (cudaLib == IntPtr.Zero)
                {
                    return false; // CUDA library not found
                }
                // A loaded library counts as usable only if it also exports cuInit.
                IntPtr procAddress = GetProcAddress(cudaLib, "cuInit");
                bool success = procAddress != IntPtr.Zero;
                // Freed before returning, so the check leaves the module's load count where it
                // was.
                FreeLibrary(cudaLib);
                return success;
            }
            catch (Exception)
            {
                //ignore
            }
            return false; // Assume CUDA is not available if an exception occurs
        }

        // Function to get the CUDA version
        public static string GetCudaVersion()
        {
            // Stays Not Found when the key is missing or none of its subkeys has a name containing
            // CUDA.
            string cudaVersion = "Not Found";
            string registryPath = "SOFTWARE\\NVIDIA Corporation\\Installer2";
            using (
              Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine
                .OpenSubKey(registryPath)
            )
            {
                if (key != null)
                {
                    foreach (string subKeyName in key.GetSubKeyNames())
                    {
                        // Contains is case-sensitive, and the first matching subkey in enumeration
                        // order wins.
                        if (subKeyName.Contains("CUDA"))
                        {
                            using (Microsoft.Win32.RegistryKey subKey = key.OpenSubKey(subKeyName))
                            {
                                // A matching subkey without a Version value also yields Not Found.
                                cudaVersion = subKey.GetValue("Version", "Not Found").ToString();
                                break; // Found CUDA, no need to check further
                            }
                        }
                    }
                }
            }

            return cudaVersion;
        }
    }
}
