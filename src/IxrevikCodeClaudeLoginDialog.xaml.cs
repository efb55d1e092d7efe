/*
 * Signs the user in to a Claude account by driving an external login helper through its redirected
 * standard streams. The constructor shows the connected state only when a credentials file already
 * exists in the .claude folder under the user profile. ClaudeSignIn_Click starts the helper, reads
 * its output on a background task and routes every UI change back through DispatcherQueue; when a
 * sign-in URL appears it opens the browser and shows the code box. ClaudeSubmit_Click writes the
 * pasted code to the helper through the shared _claudeProcess field, so it can act only after
 * sign-in has started the process. A success line then writes a provider file and switches the
 * active profile.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Storage;
using Windows.System;

namespace WhisperUI
{
    public sealed partial class IxrevikCodeClaudeLoginDialog : ContentDialog
    {
        /// <summary>
        /// Shared by the handler that starts the helper and the handler that feeds it the code;
        /// null until the first sign-in attempt.
        /// </summary>
        Process _claudeProcess;

        public IxrevikCodeClaudeLoginDialog()
        {
            InitializeComponent();
            CheckClaudeCredentials();
        }

        private void CheckClaudeCredentials()
        {
            // Only the existence of this file is checked; its contents are never read.
            string claudePath = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".claude", ".credentials.json");
            if (File.Exists(claudePath))
            {
                ClaudeStatusIcon.Text = "●";
                ClaudeStatusIcon.Foreground = new SolidColorBrush(ColorHelper.FromArgb(255, 0, 204, 0));
                ClaudeStatusText.Text = "Connected";
                ClaudeSignInButton.Content = "Sign in again";
            }
        }

        private async void ClaudeSignIn_Click(object sender, RoutedEventArgs e)
        {
            // Disabled while the helper runs so a second click cannot start another process; each
            // exit path below enables it again.
            ClaudeSignInButton.IsEnabled = false;
            ClaudeSubmitButton.IsEnabled = true;
            ClaudeCodeInput.IsEnabled = true;
            ClaudeProgress.Visibility = Visibility.Visible;
            ClaudeStatusText.Text = "Starting login...";

            try
            {
                // Looks beside the installed package first, then under the local application data
                // folder.
                string loginExe = System.IO.Path.Combine(Windows.ApplicationModel.Package.Current.InstalledPath, "ixrevik-claudecode-login.exe");
                if (!File.Exists(loginExe))
                {
                    loginExe = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ixrevik", "ixrevik-claudecode-login.exe");
                }
                if (!File.Exists(loginExe))
                {
                    ClaudeStatusText.Text = "Login binary not found";
                    ClaudeSignInButton.IsEnabled = true;
                    ClaudeProgress.Visibility = Visibility.Collapsed;
                    return;
                }

                _claudeProcess?.Dispose();
                _claudeProcess = new Process();
                _claudeProcess.StartInfo.FileName = loginExe;
                _claudeProcess.StartInfo.Arguments = "--force";
                // All three streams are redirected so output can be parsed, the code can be
                // written in and error text shown; redirection requires UseShellExecute to be
                // false.
                _claudeProcess.StartInfo.RedirectStandardOutput = true;
                _claudeProcess.StartInfo.RedirectStandardInput = true;
                _claudeProcess.StartInfo.RedirectStandardError = true;
                _claudeProcess.StartInfo.UseShellExecute = false;
                _claudeProcess.StartInfo.CreateNoWindow = true;
                _claudeProcess.Start();
                Task<string> stderrTask = _claudeProcess.StandardError.ReadToEndAsync();

                // Reading runs off the UI thread so the dialog stays responsive; the await
                // completes when output ends or a success line is seen.
                await Task.Run(async () =>
                {
                    string authUrl = null;
                    string line;
                    while ((line = await _claudeProcess.StandardOutput.ReadLineAsync()) != null)
                    {
                        line = line.Trim();
                        if (line.StartsWith("https://claude.com/") || line.StartsWith("https://console.anthropic.com/"))
                        {
                            // Each matching line queues its own UI update, and the loop keeps
                            // reading so the later success line is still seen.
                            authUrl = line;
                            // Show the URL panel, open the browser and ask for the code
                            this.DispatcherQueue.TryEnqueue(async () =>
                            {
                                ClaudeStatusText.Text = "Waiting for browser login...";
                                ClaudeUrlPanel.Visibility = Visibility.Visible;
                                ClaudeUrlLink.Content = "Open in browser";
                                ClaudeUrlLink.NavigateUri = new Uri(authUrl);
                                await Windows.System.Launcher.LaunchUriAsync(new Uri(authUrl));
                                ClaudeCodePanel.Visibility = Visibility.Visible;
                                // Focusing the code box lets the user paste the code straight
                                // after coming back from the browser.
                                ClaudeCodeInput.Focus(FocusState.Programmatic);
                            });
                        }

                        // Either marker counts as success and returns from the task, so the
                        // failure message below is skipped.
                        if (line.Contains("Login successful") || line.Contains("✓"))
                        {
                            this.DispatcherQueue.TryEnqueue(() =>
                            {
                                ClaudeStatusIcon.Text = "●";
                                ClaudeStatusIcon.Foreground = new SolidColorBrush(ColorHelper.FromArgb(255, 0, 204, 0));
                            ClaudeStatusText.Text = "Connected";
                                ClaudeUrlPanel.Visibility = Visibility.Collapsed;
                                ClaudeCodePanel.Visibility = Visibility.Collapsed;
                                ClaudeProgress.Visibility = Visibility.Collapsed;
                                ClaudeSignInButton.Content = "Sign in again";
                                ClaudeSignInButton.IsEnabled = true;
                                // Provision env + flip active profile.
                                try {
                                    string provDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".claude", "ixrevik-env");
                                    // CreateDirectory does nothing if the folder exists and
                                    // WriteAllText replaces any earlier claude.txt, so signing in
                                    // again rewrites the same settings.
                                    System.IO.Directory.CreateDirectory(provDir);
                                    System.IO.File.WriteAllText(System.IO.Path.Combine(provDir, "claude.txt"), "PROVIDER=claude_code\nCLAUDE_CODE_TOKEN_SOURCE=local\nMODEL=sonnet\n");
                                    ScorpioxInterop.sx_slashcmd_exec("profile claude");
                                } catch {}
                            });
                            return;
                        }
                    }

                    // Reached only when standard output closes without a success line; the
                    // helper's error text, if any, becomes the status message.
                    string stderr = await stderrTask;
                    this.DispatcherQueue.TryEnqueue(() =>
                    {
                        ClaudeStatusText.Text = string.IsNullOrEmpty(stderr) ? "Login failed" : stderr.Trim();
                        ClaudeProgress.Visibility = Visibility.Collapsed;
                        ClaudeSignInButton.IsEnabled = true;
                    });
                });
            }
            catch (Exception ex)
            {
                // Catches failures while locating or starting the helper; exceptions thrown inside
                // the queued callbacks are not routed here.
                ClaudeStatusText.Text = "Error: " + ex.Message;
                ClaudeProgress.Visibility = Visibility.Collapsed;
                ClaudeSignInButton.IsEnabled = true;
            }
        }

        private void ClaudeSubmit_Click(object sender, RoutedEventArgs e)
        {
            string code = ClaudeCodeInput.Text?.Trim();
            // Does nothing for a blank code, before sign-in has started the helper, or once the
            // helper has exited.
            if (string.IsNullOrEmpty(code) || _claudeProcess == null || _claudeProcess.HasExited) return;
            try
            {
                // Flush sends the line to the helper at once so it can exchange the code without
                // waiting for more input.
                _claudeProcess.StandardInput.WriteLine(code);
                _claudeProcess.StandardInput.Flush();
                // The code box and button stay disabled after one submission; on success the whole
                // code panel is collapsed.
                ClaudeSubmitButton.IsEnabled = false;
                ClaudeCodeInput.IsEnabled = false;
                ClaudeStatusText.Text = "Exchanging code for tokens...";
            }
            catch { }
        }

    }
}
