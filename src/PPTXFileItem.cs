/*
 * Declares an empty subclass of DocumentFileItemBase, so all of its behavior comes from that base
 * class.
 */
using Microsoft.Graphics.Canvas;
using Microsoft.UI;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SciFiGlassOfficeUI;
using System.IO.Compression;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI.Xaml;

namespace WhisperUI
{
    public class PPTXFileItem : DocumentFileItemBase
    {
    }
}
