using Windows.Media.Core;

namespace WhisperUI
{
    public class MediaPlayerInstance : IMediaPlayerInstance
    {
        string _mediaPath;
        string _mediaPathsHash;
        Windows.Media.Playback.MediaPlayer mediaPlayer;
        Windows.Media.Playback.MediaPlayer multipleMediaPlayer;

        public event EventHandler<bool> IsPlayingChanged;

        bool paused;

        // Off Windows: ffplay plays the single file and the list.
        readonly FFplayProcess ffplay = new(), ffplayList = new();
        CancellationTokenSource ffplayListCancel;

        public void Reset()
        {
            paused = false;
        }

        public void Play(string path, Action<TimeSpan> callbackDuration = null)
        {
            if (!OperatingSystem.IsWindows())
            {
                ffplay.Start(path, AppGlobalSettings.TTSVolume);
                _ = Task.Run(async () =>
                {
                    var duration = (await CLIToolBox.OpenMediaInfoFileAsync(path))?.GetDuration();
                    if (duration > TimeSpan.Zero) callbackDuration?.Invoke(duration.Value);
                });
                return;
            }
            if (mediaPlayer == null)
            {
                mediaPlayer = new Windows.Media.Playback.MediaPlayer();
                AppGlobalSettings.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(AppGlobalSettings.TTSVolume))
                    {
                        mediaPlayer.Volume = AppGlobalSettings.TTSVolume / 100d;
                    }
                };
            }
            if (!_mediaPath.IsEqualToInsensitive(path) || mediaPlayer.Source == null)
            {
                _mediaPath = path;
                mediaPlayer?.Dispose();
                mediaPlayer = new Windows.Media.Playback.MediaPlayer();
                if (path.IsNotEmptyItems())
                {
                    mediaPlayer.SetUriSource(new Uri(path));
                    mediaPlayer.PlaybackSession.NaturalDurationChanged += (a, b) =>
                    {
                        callbackDuration?.Invoke(a.NaturalDuration);
                    };
                }
            }
            mediaPlayer.Position = TimeSpan.Zero;
            mediaPlayer.Volume = AppGlobalSettings.TTSVolume / 100d;
            mediaPlayer.Play();
        }

        /// <summary>
        /// Asynchronously plays media from the specified path and returns the total duration of the media after
        /// playback completes.
        /// </summary>
        /// <remarks>The method waits for the media to start reporting a duration before returning. The
        /// returned duration is zero if the media could not be loaded or does not report a duration within 3
        /// seconds.</remarks>
        /// <param name="path">The file system path or URL of the media to play. Must reference a valid and accessible media source.</param>
        /// <returns>A TimeSpan representing the total duration of the media that was played. Returns TimeSpan.Zero if the
        /// duration cannot be determined.</returns>
        public async Task<TimeSpan> PlayAsync(string path)
        {
            TimeSpan duration = TimeSpan.Zero;
            var cancel = new CancellationTokenSource();
            cancel.CancelAfter(TimeSpan.FromSeconds(3));
            Play(path, (c) =>
            {
                duration = c;
                cancel.Cancel();
            });
            while (!cancel.IsCancellationRequested)
            {
                if (duration > TimeSpan.Zero)
                {
                    break;
                }
                await Task.Delay(100);
            }
            await Task.Delay(duration);
            return duration;
        }

        public void Stop()
        {
            if (!OperatingSystem.IsWindows())
            {
                ffplay.Stop();
                paused = true;
                return;
            }
            try
            {
                if (mediaPlayer?.CanPause == true)
                {
                    mediaPlayer.Pause();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Pauses playback of the currently loaded media source, if a source is set and pausing is supported.
        /// </summary>
        /// <remarks>After calling this method, playback can be resumed by calling Play. If no media source is
        /// loaded or the player does not support pausing, the method performs no action.</remarks>
        public void Pause()
        {
            if (!OperatingSystem.IsWindows())
            {
                ffplayList.Pause();
                paused = !ffplayList.IsPlaying && ffplayList.IsRunning;
                return;
            }
            if (multipleMediaPlayer?.Source != null && multipleMediaPlayer.CanPause)
            {
                multipleMediaPlayer.Pause();
                paused = true;
            }
        }

        /// <summary>
        /// Plays a sequence of speech message blocks using the multiple media player.
        /// </summary>
        /// <remarks>If the player is currently paused, calling this method resumes playback from the paused
        /// position. The method creates a new media playback list each time the input collection changes.</remarks>
        /// <param name="path">The collection of text-to-speech message blocks to be played in sequence. Each block corresponds to an audio file and
        /// may be selected to determine the starting position.</param>
        /// <param name="callbackPosition">An optional callback that is invoked when the playback position changes. The first parameter is the current
        /// playback position; the second is the associated message block. May be null.</param>
        public void Play(IReadOnlyList<TTSMessageBlock> path, Action<TimeSpan, TTSMessageBlock> callbackPosition = null)
        {
            if (!OperatingSystem.IsWindows())
            {
                PlayWithFFplay(path, callbackPosition);
                return;
            }
            if (paused)
            {
                paused = false;
                if (multipleMediaPlayer?.Source != null)
                {
                    multipleMediaPlayer.Play();
                    return;
                }
            }
            if (multipleMediaPlayer == null)
            {
                multipleMediaPlayer = new Windows.Media.Playback.MediaPlayer();
                AppGlobalSettings.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(AppGlobalSettings.TTSVolume))
                    {
                        multipleMediaPlayer.Volume = AppGlobalSettings.TTSVolume / 100d;
                    }
                };
            }
            var hash = string.Join(',', path.Select(c => c.ActiveFileName));
            if (!_mediaPathsHash.IfEmptyUse(string.Empty).IsEqualToInsensitive(hash) || multipleMediaPlayer.Source == null)
            {
                _mediaPathsHash = hash;
                multipleMediaPlayer?.Dispose();
                multipleMediaPlayer = new Windows.Media.Playback.MediaPlayer();
                var playbackList = new Windows.Media.Playback.MediaPlaybackList();
                var files = path.Where(c => c.ActiveFileName.IsNotEmptyItems() && File.Exists(c.ActiveFileName)).ToList();
                foreach (var file in files)
                {
                    var item = new Windows.Media.Playback.MediaPlaybackItem(MediaSource.CreateFromUri(new Uri(file.ActiveFileName)));
                    playbackList.Items.Add(item);
                }
                multipleMediaPlayer.Source = playbackList;
                multipleMediaPlayer.PlaybackSession.PositionChanged += (a, b) =>
                {
                    if (playbackList.CurrentItemIndex < files.Count)
                    {
                        callbackPosition?.Invoke(a.Position, files[(int)playbackList.CurrentItemIndex]);
                    }
                };
                multipleMediaPlayer.PlaybackSession.PlaybackStateChanged += (a, b) =>
                {
                    IsPlayingChanged?.Invoke(this, a.PlaybackState == Windows.Media.Playback.MediaPlaybackState.Playing);
                };
            }
            var playbackListSource = multipleMediaPlayer.Source as Windows.Media.Playback.MediaPlaybackList;
            if (playbackListSource != null && playbackListSource != null && playbackListSource.Items.Count > 0)
            {
                var index = -1;
                foreach (var item in path.Where(c => c.ActiveFileName.IsNotEmptyItems() && File.Exists(c.ActiveFileName)))
                {
                    index++;
                    if (item.Selected)
                    {
                        break;
                    }
                }
                if (path.All(c => !c.Selected))
                {
                    index = 0;
                }
                if (index > -1)
                {
                    playbackListSource.MoveTo((uint)index);
                }
            }
            multipleMediaPlayer.Position = TimeSpan.Zero;
            multipleMediaPlayer.Volume = AppGlobalSettings.TTSVolume / 100d;
            multipleMediaPlayer.Play();
        }

        /// <summary>Plays the blocks' files one after another from the selected block (resumes when paused).</summary>
        void PlayWithFFplay(IReadOnlyList<TTSMessageBlock> blocks, Action<TimeSpan, TTSMessageBlock> callbackPosition)
        {
            if (paused)
            {
                paused = false;
                if (ffplayList.Resume()) return;
            }
            ffplayListCancel?.Cancel();
            var cancel = ffplayListCancel = new CancellationTokenSource();
            var start = Math.Max(0, blocks.ToList().FindIndex(c => c.Selected));
            _ = Task.Run(async () =>
            {
                IsPlayingChanged?.Invoke(this, true);
                foreach (var block in blocks.Skip(start).Where(c => c.ActiveFileName.IsNotEmptyItems() && File.Exists(c.ActiveFileName)))
                {
                    if (cancel.IsCancellationRequested) break;
                    callbackPosition?.Invoke(TimeSpan.Zero, block);
                    await ffplayList.PlayToEndAsync(block.ActiveFileName, AppGlobalSettings.TTSVolume, cancel.Token);
                }
                IsPlayingChanged?.Invoke(this, false);
            });
        }
    }
}
