/*
 * Declares an empty subclass of DocumentChatMessageBase that adds no members of its own.
 */
using ComputeSharp.__Internals;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.Web.WebView2.Core;
using SciFiGlassOfficeUI;

namespace WhisperUI
{
    public class PPTXQnAChatMessage : DocumentChatMessageBase
    {
    }
}
