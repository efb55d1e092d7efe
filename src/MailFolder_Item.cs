/*
 * Holds one mail folder's short name, full name and message count for display, and turns the count
 * into a bracketed label that is left blank when the folder has no messages.
 */
using bosxixi.Toolkit14;
using CommunityToolkit.WinUI.UI.Controls;
using HtmlAgilityPack;
using Humanizer;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using DORTAREL.Toolkit.Std;
using System.IO;
using System.Text.Json;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using WinUIEx;
using Path = System.IO.Path;
using Page = Microsoft.UI.Xaml.Controls.Page;
using Border = Microsoft.UI.Xaml.Controls.Border;
using TextBlock = Microsoft.UI.Xaml.Controls.TextBlock;
using StackPanel = Microsoft.UI.Xaml.Controls.StackPanel;
using Button = Microsoft.UI.Xaml.Controls.Button;

#nullable disable warnings

namespace WhisperUI;
public class MailFolder_Item
{
    public string Name { get; set; }
    public string FullName { get; set; }
    public int MessageCount { get; set; }

    /// <summary>
    /// Recomputed from MessageCount on every read, so it tracks whatever count was last assigned.
    /// </summary>
    public string MessageCountDisplay
    {
        get
        {
            // Zero or negative counts give an empty label, so no "(0)" is shown; a count of 5
            // gives "(5)".
            if (MessageCount <= 0)
            {
                return "";
            }

            return $"({MessageCount})";
        }
    }
}
