using FFmpegInteropX;
using Windows.Foundation;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage.Streams;

namespace WhisperUI
{
    public class FFmpegInteropXAbstract : IFFmpegInteropXAbstract
    {
        /// <summary>
        /// Extracts a single video frame from a specified video file at a given timestamp and saves it as a PNG file.
        /// </summary>
        /// <remarks>The method uses FFmpegInteropX to decode the video and extract the specified frame.
        /// The extracted frame is saved as a temporary PNG file. If the written file is missing or empty, the
        /// return value will be <see langword="null"/>.</remarks>
        /// <param name="position">The time position within the video from which to extract the frame.</param>
        /// <param name="videoPath">The file path of the video from which the frame will be extracted.</param>
        /// <returns>A string representing the file path of the extracted PNG image, or <see langword="null"/> if no
        /// image was written.</returns>
        public async Task<string> ExtractVideoFrameAsPngFileAsync(TimeSpan position, string videoPath)
        {
            var osFile = string.Empty;
            IRandomAccessStream stream = null;
            try
            {
                using var frameGrabber = await FrameGrabber.CreateFromUriAsync(videoPath);
                var videoFrame = await frameGrabber.ExtractVideoFrameAsync(position, true);
                osFile = SystemExtension.GetTmpFileWithExtension("png");
                stream = File.OpenWrite(osFile).AsRandomAccessStream();
                await videoFrame.EncodeAsPngAsync(stream).AsTask();
            }
            finally
            {
                stream?.Dispose();
            }
            var fileInfo = new FileInfo(osFile);
            if (!fileInfo.Exists || fileInfo.Length <= 0)
            {
                return null;
            }
            return fileInfo.FullName;
        }

        /// <summary>
        /// Asynchronously retrieves the width and height of the video file located at the specified path.
        /// </summary>
        /// <param name="UpscaledVideoPath">The path of the video file to inspect.</param>
        public async Task<(int, int, string)> GetWidthHeightAsync(string UpscaledVideoPath)
        {
            try
            {
                string title = null;
                if (AppGlobalSettings.IsSkiaMacOSApp)
                {
                    var file = await CLIToolBox.OpenMediaInfoFileAsync(UpscaledVideoPath);
                    var (currentWidth, currentHeight) = file.GetWidthHeight();
                    if(AppGlobalSettings.IsFaceFusionApp)
                    {                        
                        title = $" [faceswap_{currentWidth}x{currentHeight}]";
                    }
                    else if (AppGlobalSettings.IsPhotoVideoColorizerApp)
                    {
                        title = $" [colorizer_{currentWidth}x{currentHeight}]";
                    }
                    else if (AppGlobalSettings.IsAIPhotoVideoEnhancerApp)
                    {
                        title = $" [enhanced_{currentWidth}x{currentHeight}]";
                    }
                    else
                    {
                        title = $" [upscaled_{currentWidth}x{currentHeight}]";
                    }
                    return (currentWidth, currentHeight, title);
                }
                else
                {
                    using var media = await FFmpegInteropX.FFmpegMediaSource.CreateFromUriAsync(UpscaledVideoPath);
                    if (media.CurrentVideoStream is not null)
                    {
                        var currentWidth = media.CurrentVideoStream.PixelWidth;
                        var currentHeight = media.CurrentVideoStream.PixelHeight;
                        if (currentWidth > 0 && currentHeight > 0)
                        {
                            if (AppGlobalSettings.IsFaceFusionApp)
                            {
                                title = $" [faceswap_{currentWidth}x{currentHeight}]";
                            }
                            else if (AppGlobalSettings.IsPhotoVideoColorizerApp)
                            {
                                title = $" [colorizer_{currentWidth}x{currentHeight}]";
                            }
                            else if (AppGlobalSettings.IsAIPhotoVideoEnhancerApp)
                            {
                                title = $" [enhanced_{currentWidth}x{currentHeight}]";
                            }
                            else
                            {
                                title = $" [upscaled_{currentWidth}x{currentHeight}]";
                            }
                            return (currentWidth, currentHeight, title);
                        }
                    }

                }
            }
            catch (Exception)
            {
            }
            return (0,0,null);
        }

    }
}
