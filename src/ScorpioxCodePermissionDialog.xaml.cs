/*
 * Shows a shell command waiting for approval and turns the user's choice into a small JSON reply
 * in ResultJson, which stays a plain reject until a button handler replaces it. The constructor
 * takes a prefix from the command's first word. The wider scope options are offered only when that
 * prefix exists, and both handlers attach it when such a scope is picked.
 */
using System;
using System.Runtime.CompilerServices;
using System.Linq;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Shapes;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Windowing;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.ApplicationModel.DataTransfer;
using WinUIEx;
using static System.Net.WebRequestMethods;
using System.Text;
using System.Text.Json;
using System.Security.Cryptography;
using Windows.Storage.Streams;
using System.Threading.Channels;
using System.Text.Json.Serialization;
using Microsoft.UI.Xaml.Media;
using Windows.UI.Text;
using WhisperUI.Services;

namespace WhisperUI
{
	public class RuntimeOption {
		public string Id { get; set; }
		public string Name { get; set; }
	}

	public sealed partial class ScorpioxCodePermissionDialog : ContentDialog
	{
		private string _command = "";
		private string _prefix = "";
		public string ResultJson { get; private set; } = "{\"action\":\"reject\"}";

		public ScorpioxCodePermissionDialog(string command, string tool)
		{
			this.InitializeComponent();

			_command = command ?? "";
			CommandText.Text = _command;
			ToolText.Text = string.IsNullOrEmpty(tool) ? "Bash" : tool;

			// The prefix is kept with its trailing space for the JSON reply and trimmed only for
			// the on-screen labels.
			_prefix = GetCommandPrefix(_command);
			if (!string.IsNullOrEmpty(_prefix)) {
				ScopeSessionText.Text = string.Format(
					XamarinExtension.Translate(LocalizationUI.ScorpioxCode_PermScopeSession),
					_prefix.Trim());
				ScopeAlwaysText.Text = string.Format(
					XamarinExtension.Translate(LocalizationUI.ScorpioxCode_PermScopeAlways),
					_prefix.Trim());
			} else {
				// With no prefix only the Once option is left, so neither handler can emit a
				// scope.
				ScopeSession.Visibility = Visibility.Collapsed;
				ScopeAlways.Visibility = Visibility.Collapsed;
			}

			PrimaryButtonClick += OnAllow;
			CloseButtonClick += OnReject;
		}

		/// <summary>
		/// Returns the first word plus its trailing space, e.g. "  git status" trims to "git
		/// status", the space is at index 3, and the result is "git ". Null, blank or single-word
		/// commands yield null.
		/// </summary>
		private static string GetCommandPrefix(string command)
		{
			if (string.IsNullOrWhiteSpace(command)) return null;
			string trimmed = command.TrimStart();
			int space = trimmed.IndexOf(' ');
			if (space <= 0) return null;
			return trimmed[..(space + 1)];
		}

		private void OnAllow(ContentDialog sender, ContentDialogButtonClickEventArgs args)
		{
			var sb = new System.Text.StringBuilder();
			sb.Append("{\"action\":\"allow\"");
			// Always wins over session. JsonSerializer.Serialize quotes and escapes the prefix,
			// giving e.g. {"action":"allow","scope":"session","prefix":"git "}.
			bool always = ScopeAlways.IsChecked == true && !string.IsNullOrEmpty(_prefix);
			bool session = ScopeSession.IsChecked == true && !string.IsNullOrEmpty(_prefix);
			if (always || session) {
				sb.Append(",\"scope\":\"").Append(always ? "always" : "session").Append("\",\"prefix\":");
				sb.Append(JsonSerializer.Serialize(_prefix));
			}
			sb.Append("}");
			ResultJson = sb.ToString();
		}

		private void OnReject(ContentDialog sender, ContentDialogButtonClickEventArgs args)
		{
			string reason = RejectReasonBox.Text?.Trim();
			// Only the always scope is carried on a rejection, so a session choice gives a plain
			// reject. A blank or whitespace reason is left out of the reply.
			bool always = ScopeAlways.IsChecked == true && !string.IsNullOrEmpty(_prefix);
			var sb = new System.Text.StringBuilder();
			sb.Append("{\"action\":\"reject\"");
			if (!string.IsNullOrEmpty(reason)) {
				sb.Append(",\"reason\":").Append(JsonSerializer.Serialize(reason));
			}
			if (always) {
				sb.Append(",\"scope\":\"always\",\"prefix\":");
				sb.Append(JsonSerializer.Serialize(_prefix));
			}
			sb.Append("}");
			ResultJson = sb.ToString();
		}
	}

}
