/*
 * Groups Windows-only helpers behind one interface: starting and stopping an audio session on a
 * capture device, holding a GPU float buffer, restarting the app, listing capture devices and
 * requesting a Store rating. The buffer is static, so all instances share it. CopyFromFloats must
 * first be called with null to allocate the buffer, because calls with data do nothing before
 * that.
 */
using Microsoft.Psi.Audio;
using Windows.Services.Store;

namespace WhisperUI
{
    public class UnkownFunctions : IUnkownFunctions
    {
        private AudioSessionDir dir;

        public static ComputeSharp.ReadWriteBuffer<float> HeightBuffer;

        public void StartAudioSessionWithDevice(string device)
        {
            ConstantValues.SoundSinusWave = true;
            dir = new AudioSessionDir(null, null, null);
            dir.Start(device, () =>
            {

            }, () =>
            {

            }, null, true);
        }

        public void StopAudioSessionForCurrentDevice()
        {
            // Does nothing if no session was started.
            dir?.Dispose();
        }

        public object HeightBufferOjbect => HeightBuffer;

        public void CopyFromFloats(float[] floats)
        {
            if (floats == null)
            {
                // With null input, a new eight-element buffer on the default GPU device replaces
                // any existing one.
                var width = 8;
                HeightBuffer = ComputeSharp.GraphicsDevice.GetDefault().AllocateReadWriteBuffer<float>(width);
                return;
            }
            // Data passed in before that allocation is dropped.
            if (HeightBuffer == null)
            {
                return;
            }
            HeightBuffer.CopyFrom(floats);
        }
        public void AppInstanceRestart()
        {
            Microsoft.Windows.AppLifecycle.AppInstance.Restart(string.Empty);
        }

        public string[] GetAudioCaptureDevices()
        {
            var inputs = AudioCapture.GetAvailableDevices();
            // Returns null rather than an empty array when no device is found.
            if (inputs.IsNotEmptyItems())
            {
                return inputs;
            }
            return null;
        }
        /// <summary>
        /// <see href="https://learn.microsoft.com/en-us/windows/apps/develop/launch/launch-store-with-review">Store review prompt</see>
        /// </summary>
        public async Task<bool> ShowRatingReviewDialog()
        {
            try
            {
                // Without the Store request API, the method returns false and shows no prompt.
                if (Windows.Foundation.Metadata.ApiInformation.IsTypePresent("Windows.Services.Store.StoreSendRequestResult"))
                {
                    var context = StoreContext.GetDefault();

                    var result = await StoreRequestHelper.SendRequestAsync(context, 16, string.Empty);
                    // With no extended error, the JSON status field decides the result, and any
                    // value other than success gives false.
                    if (result.ExtendedError == null)
                    {
                        var jsonObject = Newtonsoft.Json.Linq.JObject.Parse(result.Response);

                        var status = jsonObject.SelectToken("status").ToString();
                        if (status == "success")
                        {
                            AppGlobalSettings.IsUserRated = true;
                            return true;
                        }
                    }
                    else
                    {
                        // If the in-app request fails, the Store review page opens instead.
                        await CommunityToolkit.WinUI.Helpers.SystemInformation.LaunchStoreForReviewAsync();
                    }
                    if (!AppGlobalSettings.IsUserRated)
                    {
                        AppGlobalSettings.IsUserRated = false;
                    }
                    return false;
                }
            }
            catch (Exception)
            {
                // Any exception, including an unparsable response, also opens the Store review
                // page.
                await CommunityToolkit.WinUI.Helpers.SystemInformation.LaunchStoreForReviewAsync();
            }
            return false;
        }
    }
}
