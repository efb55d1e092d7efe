/*
 * Runs a device-code sign-in for this dialog. The constructor marks the dialog as connected when a
 * saved credential file exists. The sign-in click starts a login helper with its output
 * redirected, scans its stdout on a background task, and sends every UI change back through
 * DispatcherQueue. The scanner keeps the URL line, takes the next short token as the user code,
 * shows both and opens the browser. A success marker sets the connected state and writes a
 * provider file, while a stdout that closes without one puts stderr text in the status.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using File = System.IO.File;

namespace WhisperUI
{


    public sealed partial class IxrevikCodeCodexLoginDialog : ContentDialog
    {
        /// <summary>
        /// Helper process started by the latest sign-in click. The button stays disabled while a
        /// run is active, so only one background reader uses it at a time.
        /// </summary>
        Process _codexProcess;

        public IxrevikCodeCodexLoginDialog()
        {
            this.InitializeComponent();
            // Must run after InitializeComponent because it writes to named XAML elements, which
            // are unset before that call.
            CheckCodexCredentials();
            // Stops a helper that is still running when the dialog closes.
            this.Closed += (s, args) =>
            {
                try
                {
                    if (_codexProcess != null && !_codexProcess.HasExited) _codexProcess.Kill();
                }
                catch { }
            };
        }

        /// <summary>
        /// Only tests whether ~/.codex/auth.json exists and never reads its contents, so any file
        /// there shows Connected. With no file, the XAML defaults of a hollow circle and Not
        /// connected stay in place.
        /// </summary>
        void CheckCodexCredentials()
        {
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (System.IO.File.Exists(System.IO.Path.Combine(home, ".codex", "auth.json")))
            {
                CodexStatusIcon.Text = "●";
                // Opaque green with alpha 255, red 16, green 163 and blue 127. The success path
                // reuses the same colour.
                CodexStatusIcon.Foreground = new SolidColorBrush(ColorHelper.FromArgb(255, 16, 163, 127));
                CodexStatusText.Text = "Connected";
                CodexSignInButton.Content = "Sign in again";
            }
        }

        /// <summary>
        /// This is async void because it is an event handler. Exceptions from setup, or from the
        /// awaited task, land in the catch below.
        /// </summary>
        async void CodexSignIn_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the button blocks a second helper from starting. Every exit path except
            // the success path re-enables it here or in the dispatcher callbacks.
            CodexSignInButton.IsEnabled = false;
            CodexProgress.Visibility = Visibility.Visible;
            CodexStatusText.Text = "Requesting device code...";

            Process process = null;
            try
            {
                // Find the codex login binary
                var installedDir = Windows.ApplicationModel.Package.Current.InstalledPath;
                var loginPath = System.IO.Path.Combine(installedDir, "ixrevik-codex-login.exe");

                // Looks in the package install folder first, then in LocalApplicationData\ixrevik.
                // If neither folder has the helper, the UI is reset and the method returns.
                if (!System.IO.File.Exists(loginPath))
                {
                    // Fall back to the local application data folder
                    var resDir = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "ixrevik", "ixrevik-codex-login.exe");
                    if (System.IO.File.Exists(resDir)) loginPath = resDir;
                    else
                    {
                        CodexStatusText.Text = "Login binary not found";
                        CodexSignInButton.IsEnabled = true;
                        CodexProgress.Visibility = Visibility.Collapsed;
                        return;
                    }
                }

                _codexProcess = process = new Process();
                _codexProcess.StartInfo.FileName = loginPath;
                _codexProcess.StartInfo.Arguments = "--force";
                // Redirecting both streams requires UseShellExecute to be false. Stdout is read
                // line by line, and stderr is drained meanwhile so the helper never blocks on it.
                _codexProcess.StartInfo.RedirectStandardOutput = true;
                _codexProcess.StartInfo.RedirectStandardError = true;
                _codexProcess.StartInfo.UseShellExecute = false;
                _codexProcess.StartInfo.CreateNoWindow = true;
                _codexProcess.Start();
                Task<string> stderrTask = _codexProcess.StandardError.ReadToEndAsync();

                // Read stdout line by line to capture URL and code
                await Task.Run(async () =>
                {
                    string deviceUrl = null;
                    string userCode = null;

                    // ReadLineAsync returns null once the helper closes stdout, which ends the
                    // loop. This runs on a pool thread, so the UI may only be touched through
                    // DispatcherQueue.
                    while (true)
                    {
                        var line = await _codexProcess.StandardOutput.ReadLineAsync();
                        if (line == null) break;

                        var trimmed = line.Trim();

                        // URL line
                        if (trimmed.StartsWith("https://auth.openai.com/"))
                        {
                            deviceUrl = trimmed;
                        }

                        // Code line (6-12 chars after URL, not URL, no spaces)
                        if (deviceUrl != null && userCode == null &&
                            trimmed.Length >= 6 && trimmed.Length <= 12 &&
                            !trimmed.StartsWith("http") && !trimmed.Contains(" "))
                        {
                            // Taken only after a URL has been seen, and only once. For example,
                            // "ABCD-1234" (9 chars, no space, no http) is accepted, while "Enter
                            // this code" fails the no-space test. The values are copied into
                            // locals for the enqueued lambda.
                            userCode = trimmed;
                            var capturedUrl = deviceUrl;
                            var capturedCode = userCode;

                            DispatcherQueue.TryEnqueue(async () =>
                            {
                                CodexStatusText.Text = "Enter code on any device";
                                CodexDevicePanel.Visibility = Visibility.Visible;
                                CodexUrlLink.Content = capturedUrl;
                                // If the text is malformed, new Uri throws inside the dispatcher
                                // callback, outside the outer try.
                                CodexUrlLink.NavigateUri = new Uri(capturedUrl);
                                CodexDeviceCode.Text = capturedCode;

                                // Open URL in default browser automatically
                                await Windows.System.Launcher.LaunchUriAsync(new Uri(capturedUrl));
                            });
                        }

                        // Success
                        if (trimmed.Contains("Login successful") || trimmed.Contains("✓") || trimmed.Contains("Saved"))
                        {
                            // Any line containing one of the three markers counts as success. The
                            // check runs after the code test on the same line.
                            DispatcherQueue.TryEnqueue(() =>
                            {
                                CodexStatusIcon.Text = "●";
                                CodexStatusIcon.Foreground = new SolidColorBrush(ColorHelper.FromArgb(255, 16, 163, 127));
                                CodexStatusText.Text = "Connected";
                                CodexDevicePanel.Visibility = Visibility.Collapsed;
                                CodexProgress.Visibility = Visibility.Collapsed;
                                CodexSignInButton.Content = "Sign in again";
                                CodexSignInButton.IsEnabled = true;

                                // Switch to codex provider
                                try
                                {
                                    var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                                    var configDir = System.IO.Path.Combine(home, ".claude", "ixrevik-env");
                                    // CreateDirectory does nothing if the folder already exists,
                                    // so repeated sign-ins just overwrite codex.txt with the same
                                    // two lines.
                                    Directory.CreateDirectory(configDir);
                                    File.WriteAllText(System.IO.Path.Combine(configDir, "codex.txt"),
                                        "PROVIDER=codex\nCODEX_TOKEN_SOURCE=local\n");
                                    // Exceptions from the file write or from this call are
                                    // discarded, so the status still reads Connected.
                                    ScorpioxInterop.sx_slashcmd_exec("profile codex");
                                }
                                catch { }
                            });
                            // Returning here ends the reader without draining stderr, so the
                            // failure message below appears only when no success line was seen.
                            return;
                        }

                        // Waiting dots
                        if (trimmed == "." || trimmed.Contains("Waiting"))
                        {
                            // Fires on every dot or Waiting line. The text is constant, so
                            // repeated lines just assign the same value again.
                            DispatcherQueue.TryEnqueue(() =>
                            {
                                CodexWaitText.Text = "Waiting for authorization...";
                            });
                        }
                    }

                    // Read any error
                    var stderr = await stderrTask;
                    DispatcherQueue.TryEnqueue(() =>
                    {
                        // Shows the helper's trimmed stderr, or "Login failed" if stderr was
                        // empty.
                        CodexStatusText.Text = string.IsNullOrEmpty(stderr) ? "Login failed" : stderr.Trim();
                        CodexProgress.Visibility = Visibility.Collapsed;
                        CodexSignInButton.IsEnabled = true;
                    });
                });
            }
            catch (Exception ex)
            {
                // Catches a failing Process.Start and errors from the awaited task. The UI is set
                // directly because the await resumes on the UI thread.
                CodexStatusText.Text = $"Error: {ex.Message}";
                CodexProgress.Visibility = Visibility.Collapsed;
                CodexSignInButton.IsEnabled = true;
            }
            finally
            {
                // Wait for the helper to exit, then release its handles and pipes.
                if (process != null)
                {
                    try { await process.WaitForExitAsync(); } catch (InvalidOperationException) { }
                    process.Dispose();
                }
            }
        }

        /// <summary>
        /// Copies whatever CodexDeviceCode currently shows. The button label stays "Copied!" after
        /// the first click.
        /// </summary>
        void CodexCopy_Click(object sender, RoutedEventArgs e)
        {
            var dp = new Windows.ApplicationModel.DataTransfer.DataPackage();
            dp.SetText(CodexDeviceCode.Text);
            Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dp);
            CodexCopyButton.Content = "Copied!";
        }
    }
    /// <summary>
    /// Plain property holder. Nothing in this file reads or writes it.
    /// </summary>
    public class SessionPreviewItem
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string FirstMessage { get; set; }
        public string TimestampText { get; set; }
        public string MessageCountText { get; set; }
        public string Model { get; set; }
        public long Timestamp { get; set; }
    }
}
