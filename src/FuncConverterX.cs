/*
 * Fills the shared converter registry, FuncConverter.Converters, with named SimpleConverter
 * entries. Bindings then look up each entry by its string key and call it with a value and an
 * optional parameter. InitConverter first hands the caller's two visibility factories and a
 * translate lambda to the toolkit initializer. It then adds general converters, adds a further set
 * only when AppGlobalSettings.IsScorpioPlayerApp is true, and ends with the status and recording
 * converters. Most converters follow two parameter conventions: "r" inverts the result, and a
 * dash-separated pair such as "a-b" gives the true choice first and the false choice last.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Reflection.Metadata;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using bosxixi.Toolkit14;
using Humanizer;
using Newtonsoft.Json.Linq;
using ParallaxGalleryControl;
using Windows.ApplicationModel;
using Windows.Storage;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI;
using NamedColor = bosxixi.Toolkit14.NamedColor;
using File = System.IO.File;
using MD5 = System.Security.Cryptography.MD5;
using System.Reflection;
using Application = Microsoft.UI.Xaml.Application;
using System.Text.Json.Serialization;
using Windows.Media.Ocr;
using Image = Microsoft.UI.Xaml.Controls.Image;
using Microsoft.UI.Xaml.Documents;
using FontWeights = Microsoft.UI.Text.FontWeights;
using Colors = Microsoft.UI.Colors;
using LoginPageType = System.LoginPageType;
using SortOption = bosxixi.Toolkit14.SortOption;
using Color = Windows.UI.Color;
using Point = Windows.Foundation.Point;
using TextAlignment = Microsoft.UI.Xaml.TextAlignment;
using Microsoft.UI.Xaml.Input;
using VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment;
using System.IO.Compression;
using Humanizer.Bytes;
using Humanizer.Localisation;
using TorrentHashesPair = System.Collections.Generic.KeyValuePair<bosxixi.Toolkit14.SetttingsGroup.Item, System.Collections.Generic.KeyValuePair<bosxixi.Toolkit14.SetttingsGroup.Item, System.Collections.Generic.KeyValuePair<Microsoft.UI.Xaml.Controls.ListView, Microsoft.UI.Xaml.Controls.StackPanel>>>;
using System.Text.Json;
using System.Text.Encodings.Web;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using Windows.UI.Text;

namespace WhisperUI;

/// <summary>
/// Holds no state of its own. Everything it sets up lives in FuncConverter.Converters, so none of
/// the names below can be resolved by a binding until InitConverter has run.
/// </summary>
public static class FuncConverterX
{
    /// <summary>
    /// The two factories are called again on every conversion rather than cached. Each visibility
    /// result is therefore whatever the caller's delegate returns at that moment. Converters that
    /// return Visibility.Visible or Visibility.Collapsed directly skip these factories altogether.
    /// </summary>
    public static void InitConverter(Func<object>
        visibilityCollapsed, Func<object> visibilityVisible)
    {
        // Passes the same visibility factories to the toolkit initializer, together with a lambda
        // that routes translation through the same Translate extension used throughout this
        // method.
        bosxixi.Toolkit14.FuncConverterX.InitConverter(visibilityCollapsed, visibilityVisible,
            c => c.Translate());
        
        // Ignores both the value and the parameter and always yields null. It is useful where a
        // binding needs a converter slot that produces nothing.
        FuncConverter.Converters.TryAdd("NullConverter", new SimpleConverter((v, p) => null));
        // Convert.ToBoolean accepts a bool, a number (non-zero means true) or the strings "True"
        // and "False" in any case. Null counts as false, and a string such as "yes" throws
        // FormatException. The parameter "r" swaps the outcome: for example, v = 0 with p = "r"
        // gives false, which becomes visible.
        FuncConverter.Converters.TryAdd("BoolVisibilityConverter", new SimpleConverter((v, p) => {

            bool b = System.Convert.ToBoolean(v);

            if (p?.ToString() == "r")
            {
                if (!b) return visibilityVisible();
                return visibilityCollapsed();
            }
            
            if (!b) return visibilityCollapsed();
            return visibilityVisible();

        }));
        
        // Uses the same ToBoolean conversion as above but never reads the parameter, so the
        // inversion is fixed: true collapses and false shows.
        FuncConverter.Converters.TryAdd("InvertedBoolVisibilityConverter", new SimpleConverter((v, p) => {

            bool b = System.Convert.ToBoolean(v);
            
            if (b)
                return visibilityCollapsed();

            return visibilityVisible();

        }));
        
        // Returns a bool rather than a visibility value, which suits IsEnabled or IsChecked
        // bindings. For example, an int 1 becomes true, and with p = "r" the result is false.
        FuncConverter.Converters.TryAdd("ToggleBoolConverter", new SimpleConverter((v, p) => {

            bool b = System.Convert.ToBoolean(v);

            if (p?.ToString() == "r")
                return !b;

            return b;

        }));
        
        // Expects a JObject that carries an "aliases" array. Only when that list has items is its
        // first alias returned. Any other value, or an object whose list is empty, gives an empty
        // string, so a bound TextBlock never receives null.
        FuncConverter.Converters.TryAdd("MonacoLangugeConverter", new SimpleConverter((v, p) => {

            if (v is JObject jObject)
            {
                var aliases = jObject.GetArrayValue<string>("aliases");
                if (aliases.IsNotEmptyItems())
                {
                    return aliases.FirstOrDefault();
                }
            }

            return string.Empty;
        }));
        
        // Shows a message only when it is a MessageItem with no message generator attached. Every
        // other value, including null, collapses.
        FuncConverter.Converters.TryAdd("MessageItemVisibilityConverter", new SimpleConverter((v, p) => {

            if (v is MessageItem x)
            {
                if (!x.HasMessageGenerator) return visibilityVisible();
                return visibilityCollapsed();
            }

            return visibilityCollapsed();
        }));
        
        // The default brush follows the current theme: white when XamarinExtension.IsDarkTheme()
        // is true and black otherwise. It is built before the value is read. The value is unboxed
        // straight to bool, so a null or non-bool value throws instead of falling back. True
        // always gives LightBlue, whatever the theme.
        FuncConverter.Converters.TryAdd("IsCastingBrushConverter", new SimpleConverter((v, p) => {

            var defaultColor = XamarinExtension.IsDarkTheme()?
                new SolidColorBrush(Colors.White):
                new SolidColorBrush(Colors.Black);
            
            if (!(bool)v) return defaultColor;
                
            return new SolidColorBrush(Colors.LightBlue);
        }));
        
        // Always returns null, so anything bound through this name stays empty whatever reference
        // data the message holds.
        FuncConverter.Converters.TryAdd("MessageReferencesConverter", new SimpleConverter((v, p) => {
            return null;
        }));

        // Returns a UI element rather than text, so it must be bound to a content slot. Only a
        // MessageItem with no generator and a non-empty Message produces an element. Every other
        // case returns null and the host shows nothing.
        FuncConverter.Converters.TryAdd("MessageItemMarkdownConverter", new SimpleConverter((v, p) => {   
            
            if (v is MessageItem x)
            {
                if (!x.HasMessageGenerator && x.Message.IsNotEmptyItems())
                {
                    // Renders markdown only when the global setting asks for it and the app is not
                    // the Uno 5 build. Otherwise the message falls through to a plain, selectable
                    // TextBlock that uses the named body style.
                    if (AppGlobalSettings.RenderAsMarkdown && !AppGlobalSettings.IsUno5App) 
                        return MarkdownConverter.ConvertMarkdownToRichTextBlock(x.Message).GetUIElement();

                    return new TextBlock()
                    {
                        Style = MarkdownConverter.GetStyleByName("BodyStrongTextBlockStyle"),
                        Text = x.Message,
                        IsTextSelectionEnabled = true
                    };
                }
            }

            return null;
        }));
        
        // The custom format "hh" is the hours component (0 to 23), so whole days are dropped. For
        // example, 1 day, 2 h, 3 min and 4.5 s shows as "02:03:04.500". Non-TimeSpan values give
        // an empty string.
        FuncConverter.Converters.TryAdd("TSfffConverter", new SimpleConverter((v, p) => {

            if (v is TimeSpan span)
            {
                return span.ToString(@"hh\:mm\:ss\.fff");
            }
            
            return string.Empty;
        }));
        
        // Returns a name only when the path names an existing file. File.Exists is false for
        // directories and for missing files, so both give an empty string. For example, an
        // existing "C:\a\b.txt" gives "b.txt".
        FuncConverter.Converters.TryAdd("FileNameConverter", new SimpleConverter((v, p) => {

            var path = v?.ToString();
            
            if(path != null && File.Exists(path))
            {
                return new FileInfo(path).Name;
            }
            
            return string.Empty;
        }));
        
        FuncConverter.Converters.TryAdd("IsAppVisibilityConverter", new SimpleConverter((v, p) => {
            // Resolves the device info provider from the IOC container on every call. It tests
            // whether the package name contains the parameter. A null parameter becomes "", and
            // Contains("") is always true, so the element is shown.
            bool b = IOC.Container.GetInstance<IDeviceInfoProvider>().PackageName.Contains(p?.ToString() ?? "");
            
            if (b) return visibilityVisible();
            return visibilityCollapsed();
        }));
        
        // Maps a whisper binary name to a backend label. Only "whisper-bin-x64" is matched
        // exactly; the other labels are found by substring, in the order written. Names that match
        // nothing are returned unchanged, and null stays null.
        FuncConverter.Converters.TryAdd("WhisperCppBinConverter", new SimpleConverter((v, p) => {

            var val = v?.ToString();
            if (val.IsNotEmptyItems())
            {
                if (val == "whisper-bin-x64") return "CPU";
                if (val.Contains("clblast")) return "OpenCL";
                if (val.Contains("cublas-11")) return "NVIDIA CUDA 11";
                if (val.Contains("cublas-12")) return "NVIDIA CUDA 12";
            }

            return val;
        }));

        // With p = "r" the source text and its translation are shown side by side unless they are
        // equal ignoring case. For example, "Hello" translated as "Bonjour" gives "Hello -
        // Bonjour", while a word that translates to itself shows once.
        FuncConverter.Converters.TryAdd("TranslateConverter", new SimpleConverter((v, p) => {

            if (p?.ToString() == "r")
            {
                var trans = v?.ToString().Translate();
                var text = v?.ToString();

                if (text.IsEqualToInsensitive(trans))
                {
                    return text;
                }

                return $"{text} - {trans}";
            }
            
            // In the normal mode a null value stays null instead of becoming an empty translated
            // string.
            if (v == null) return null;

            return v.ToString().Translate();

        }));
        
        // The parameter is the JSON key to read. Keys ending in "Time" whose value parses as a
        // TimeSpan are reformatted to hh:mm:ss, which drops fractions and days. For example,
        // StartTime "00:01:02.345" shows as "00:01:02". Other values are trimmed. A missing key or
        // a non-JObject value gives null.
        FuncConverter.Converters.TryAdd("JsonValue", new SimpleConverter((v, p) => {

            if (v is JObject jo)
            {
                var key = p?.ToString();
                if (key != null && key.IsNotEmptyItems())
                {
                    var val = jo.GetStringValue(key);

                    if (val.IsNotEmptyItems() && key.EndsWith("Time") && TimeSpan.TryParse(val, out var ts))
                    {
                        return ts.ToString(@"hh\:mm\:ss");
                    }

                    return val?.Trim();
                }
            }

            return null;

        }));

        // Works on the Visibility enum itself, not on the factory results. Anything that is not a
        // Visibility, null included, gives Visible.
        FuncConverter.Converters.TryAdd("ToggleVisibility", new SimpleConverter((v, p) => {

            if (v is Visibility visible)
            {
                return visible == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            }

            return Visibility.Visible;

        }));

        // Visible only strictly between 0 and 100, so the bar is hidden both before any progress
        // and once it is complete. The pattern match is exact on a boxed double, so int or float
        // progress values always collapse.
        FuncConverter.Converters.TryAdd("ProgressValueVisibilityConverter", new SimpleConverter((v, p) => {

            if (v is double progress)
            {
                if (progress > 0 && progress < 100)
                {
                    return visibilityVisible();
                }
            }

            return visibilityCollapsed();
        }));

        // bool.Parse reads the value's ToString, so the value must render as "True" or "False".
        // The parameter is dereferenced without a null check, so a parameter must be supplied. For
        // example, v = false with p = "r" flips to true and gives a uniform thickness of 3.
        FuncConverter.Converters.TryAdd("BoolToThickness3Converter", new SimpleConverter((v, p) => {

            var value = bool.Parse(v.ToString());
            
            if(p.ToString() == "r") value = !value;

            return value ? new Thickness(3) : new Thickness(0);
            
        }));

        // Prefixes a string path with its translated label, such as "<label>: D:\out". Non-string
        // values pass through unchanged.
        FuncConverter.Converters.TryAdd("OutputFolderPathConverter", new SimpleConverter((v, p) => {

            if (v is string path)
            {
                return "MegaZoom_OutputFolderPath".Translate() + ": " + path;
            }

            return v;

        }));

        // Prefers the converted file at NewPath and falls back to the original Path when NewPath
        // is empty. An image is built only when that file exists. new Uri(path) needs an absolute
        // path here, because a relative path makes the Uri constructor throw.
        FuncConverter.Converters.TryAdd("HeicFileItemImage", new SimpleConverter((v, p) => {

            if (v is HeicFileItem item)
            {
                var path = item.NewPath.IfEmptyUse(item.Path);
                if (path.IsNotEmptyItems() && File.Exists(path))
                {
                    return new BitmapImage(new Uri(path));
                }
            }

            return null;
        }));

        FuncConverter.Converters.TryAdd("StringEqualsVisibility", new SimpleConverter((v, p) => {

            // Compares the two strings ignoring case. A null value makes the comparison null
            // rather than true, so it collapses.
            if (v?.ToString().IsEqualToInsensitive(p?.ToString()) == true)
            {
                return visibilityVisible();
            }

            return visibilityCollapsed();

        }));
        
        FuncConverter.Converters.TryAdd("StringVisibilityConverter", new SimpleConverter((v, p) => {

            // Any non-empty string form shows the element; null or empty text collapses it.
            if (v?.ToString().IsNotEmptyItems() == true)
            {
                return visibilityVisible();
            }

            return visibilityCollapsed();

        }));

        // Resolves the path with the same rule as HeicFileItemImage, so this visibility always
        // agrees with whether that image can load. The "r" form flips the result, which lets a
        // placeholder appear exactly when the image cannot.
        FuncConverter.Converters.TryAdd("HeicFileItemVisibility", new SimpleConverter((v, p) => {

            if (v is HeicFileItem item)
            {
                var path = item.NewPath.IfEmptyUse(item.Path);
                if (path.IsNotEmptyItems() && File.Exists(path))
                {
                    if (p?.ToString() == "r")
                    {
                        return Visibility.Collapsed;
                    }
                    return Visibility.Visible;
                }   
            }

            if (p?.ToString() == "r")
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }));

        // Visible only for a MediaInfoFileItem whose Info has been filled. The "r" form shows the
        // opposite element, for example a loading placeholder while Info is still null.
        FuncConverter.Converters.TryAdd("MediaFileItemVisibility", new SimpleConverter((v, p) => {

            if (v is MediaInfoFileItem item && item.Info != null)
            {
                if (p?.ToString() == "r")
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            
            if (p?.ToString() == "r")
            {
                return Visibility.Visible;
            }
            
            return Visibility.Collapsed;
        }));

        // Passes three gates before building an image: the text must parse as a URI, the file must
        // exist, and its type must be a picture. Any failure returns null, so a non-image file
        // never reaches the BitmapImage.
        FuncConverter.Converters.TryAdd("FileImageSourceConverter", new SimpleConverter((v, p) => {

            var path = v?.ToString();
            if (path != null && Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out var uri))
            {
                var fi = new FileInfo(path);

                if(fi is { Exists: true } && bosxixi.ScorpioPlayer.Core.Extension.IsPictureType(fi.FullName))
                {
                    // IgnoreImageCache makes the bitmap reload from disk, so a file rewritten at
                    // the same path shows its new content instead of a cached copy.
                    var be = new BitmapImage()
                    {
                        CreateOptions = BitmapCreateOptions.IgnoreImageCache,
                    };

                    be.UriSource = uri;

                    // On the Skia builds (macOS, Linux) the file's bytes are read fully into memory and
                    // set as the stream source. The bitmap is returned while that asynchronous load is
                    // still running.
                    if (AppGlobalSettings.IsSkiaMacOSApp || OperatingSystem.IsLinux())
                    {
                        if (File.Exists(path))
                        {
                            be.SetSourceAsync(new MemoryStream(File.ReadAllBytes(path)).AsRandomAccessStream());
                        }
                    }
                    else
                    {
                        be.UriSource = uri;
                    }
                    
                    return be;
                }
            }

            return null;
        }));
        
        // Unlike FileImageSourceConverter, it applies no existence or picture-type check on the
        // normal path. Any parsable URI, a web address included, becomes the source.
        FuncConverter.Converters.TryAdd("ImageSourceConverter", new SimpleConverter((v, p) => {

            var path = v?.ToString();
            if (path != null && Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out var uri))
            {
                var be = new BitmapImage()
                {
                    CreateOptions = BitmapCreateOptions.IgnoreImageCache,
                };

                // On Skia (macOS, Linux) a path to an existing local file is loaded from its bytes.
                // Any other URI falls back to UriSource, just as on the other platforms.
                if (AppGlobalSettings.IsSkiaMacOSApp || OperatingSystem.IsLinux())
                {
                    if (File.Exists(path))
                    {
                        be.SetSourceAsync(new MemoryStream(File.ReadAllBytes(path)).AsRandomAccessStream());
                    }
                    else
                    {
                        be.UriSource = uri;
                    }
                }
                else
                {
                    be.UriSource = uri;
                }
                
                return be;
            }

            return null;
        }));

        // The parameter holds two integers separated by a dash: the true thickness first and the
        // false thickness last. For example, "4-0" gives Thickness(4) for true and Thickness(0)
        // for false. A single number such as "5" is both First and Last, so both states get 5.
        // int.Parse throws when the parameter is missing or not numeric.
        FuncConverter.Converters.TryAdd("BoolToThicknessConverter", new SimpleConverter((v, p) => {

            if (v is bool value)
            {
                var list = p?.ToString()?.Split('-');
                var x1 = int.Parse(list.First());
                var x2 = int.Parse(list.Last());
                if (value)
                    return new Thickness(x1);

                return new Thickness(x2);
            }

            return null;
        }));
        
        // Reads the same dash pair as decimals, so "1-0.4" yields 1 for true and 0.4 for false.
        // Because the dash is the separator, a negative number cannot be written in the pair.
        FuncConverter.Converters.TryAdd("BoolToDoubleConverter", new SimpleConverter((v, p) => {

            if (v is bool value)
            {
                var list = p?.ToString()?.Split('-');
                var x1 = list.First().AsDouble();
                var x2 = list.Last().AsDouble();
                
                if (value)
                    return x1.Value;

                return x2.Value;
            }

            return null;
        }));
        
        // Needs at least two dash-separated parts; with fewer it returns null. With more parts
        // only the outer two are used, so "a-b-c" gives "a" for true and "c" for false.
        FuncConverter.Converters.TryAdd("BoolToStringConverter", new SimpleConverter((v, p) => {

            if (v is bool value)
            {
                var list = p?.ToString()?.Split('-');
                if (list is {Length: >= 2})
                {
                    var x1 = list.First();
                    var x2 = list.Last();
                    if (value)
                        return x1;

                    return x2;
                }
            }

            return null;
        }));

        // Only positive spans get text. Zero or negative spans give an empty string. Days are
        // dropped by "hh", so 25 hours shows as "01:00:00".
        FuncConverter.Converters.TryAdd("ZeroTimeSpanConverter", new SimpleConverter((v, p) => {

            if (v is TimeSpan ts)
            {
                if (ts > TimeSpan.Zero)
                {
                    return ts.ToString(@"hh\:mm\:ss");
                }
            }
            
            return string.Empty;
        }));

        // Uses the same greater-than-zero test as ZeroTimeSpanConverter, so a container bound here
        // hides exactly when that text is empty.
        FuncConverter.Converters.TryAdd("ZeroTimeSpanVisibilityConverter", new SimpleConverter((v, p) => {

            if (v is TimeSpan ts)
            {
                if (ts > TimeSpan.Zero)
                {
                    return visibilityVisible();
                }
            }
            
            return visibilityCollapsed();
        }));

        FuncConverter.Converters.TryAdd("PreferPerfQuality", new SimpleConverter((v, p) => {

            if (v is WhisperModel model)
            {
                // Humanizer's megabyte is 1,048,576 bytes, so the threshold is 104,857,600 bytes.
                // A model of that size or larger is labelled as preferring quality, and a smaller
                // one as preferring speed.
                if (model.Size>=100.Megabytes().Bytes)
                {
                    return "Whisper_Code_PreferQuality".Translate();
                }
                return "Whisper_Code_PreferSpeed".Translate();
            }

            return null;
        }));

        // An ITranslatable value uses its own Translate. Anything else translates its string form,
        // and null gives an empty string.
        FuncConverter.Converters.TryAdd("ITranslateConverter", new SimpleConverter((v, p) => {
            
            if (v is ITranslatable t)
            {
                return t.Translate();
            }
            
            return v?.ToString().Translate() ?? string.Empty;
        }));
        
        // The parameter is "trueKey-falseKey", and the chosen key is translated. Split always
        // returns at least one element, so a parameter with no dash translates the same key for
        // both states. A non-bool value or a non-string parameter gives an empty string.
        FuncConverter.Converters.TryAdd("BoolToTranslate", new SimpleConverter((v, p) => {
            
            if (v is bool value)
            {
                if (p is string x)
                {
                    var xs = x.Split('-');
                    if (xs != null)
                    {
                        if (value)
                        {
                            var t = xs.FirstOrDefault();
                            if (t == null) return null;
                            return t.Translate();
                        }
                        else
                        {
                            var f = xs.LastOrDefault();
                            if (f == null) return null;
                            return f.Translate();
                        }
                    }
                }
            }
            
            return string.Empty;
        }));

        // Visible when the string form has content. With p = "r" the test is reversed, so v = null
        // with "r" is visible and is useful for empty-state hints.
        FuncConverter.Converters.TryAdd("strvis", new SimpleConverter((v, p) => {

            var isEvalEmpty = (v?.ToString()).IsEmptyItems();
            
            if (p?.ToString() == "r")
            {
                isEvalEmpty = !isEvalEmpty;
            }
            
            if (!isEvalEmpty)
            {
                return visibilityVisible();
            }
            else
            {
                return visibilityCollapsed();
            }
        }));

        FuncConverter.Converters.TryAdd("tojson", new SimpleConverter((v, p) => {

            // Null stays null. Any other value is serialized with ToJSONString(true), which is
            // handy for showing a whole object while debugging.
            if (v == null) return null;

            return v.ToJSONString(true);

        }));

        // True aligns left and false aligns right. A non-bool value falls back to Left.
        FuncConverter.Converters.TryAdd("BoolToHorizontalAlignment", new SimpleConverter((v, p) => {

            if (v is bool value)
            {
                if (value)
                {
                    return HorizontalAlignment.Left;
                }
                else
                {
                    return HorizontalAlignment.Right;
                }
            }

            return HorizontalAlignment.Left;

        }));

        // True when the value is null. With p = "r" it instead reports that a value exists. An
        // empty string is not null, so "" gives false without "r".
        FuncConverter.Converters.TryAdd("ntb", new SimpleConverter((v, p) => {

            var eb = v == null;

            if (p?.ToString() == "r")
            {
                return !eb;
            }
            
            return eb;

        }));

        FuncConverter.Converters.TryAdd("IconFileToImageConverter", new SimpleConverter((v, p) => {

            string str = v?.ToString();
            // The value is a file name, extension included, under Assets\ControlImages in the
            // package install folder. An empty value falls back to "AppLogo", and no extension is
            // added here.
            string iconPath = Package.Current.InstalledPath + "\\Assets\\ControlImages\\" + str.IfEmptyUse("AppLogo");
            
            if (File.Exists(iconPath))
            {
                // The whole file is read into memory and the bitmap is set from a memory stream,
                // so no file handle stays open after this call. The result is an Image control
                // rather than an ImageSource, so it must be bound to a content slot.
                byte[] bits = File.ReadAllBytes(iconPath);
                Image image = new Image();
                BitmapImage bitmapImage = new BitmapImage();

                bitmapImage.SetSource(new MemoryStream(bits).AsRandomAccessStream());
                image.Source = bitmapImage;

                return image;
            }
            
            return null;
        }));
        
        FuncConverter.Converters.TryAdd("AssetIconToImageConverter", new SimpleConverter((v, p) => {

            string str = v?.ToString();
            // Looks directly under Assets and always appends ".png", so the value "Settings"
            // resolves to Assets\Settings.png. An empty value resolves to AppLogo.png.
            string iconPath = Package.Current.InstalledPath + "\\Assets\\" + str.IfEmptyUse("AppLogo") + ".png";

            if (File.Exists(iconPath))
            {
                byte[] bits = File.ReadAllBytes(iconPath);
                Image image = new Image();
                BitmapImage bitmapImage = new BitmapImage();

                bitmapImage.SetSource(new MemoryStream(bits).AsRandomAccessStream());
                image.Source = bitmapImage;

                return image;
            }
            
            return null;
        }));
        
        FuncConverter.Converters.TryAdd("SpeakerWAVToImageConverter", new SimpleConverter((v, p) => {

            if (v is SpeakerWAV item)
            {
                // Takes the first avatar whose file name starts with the speaker's ShortName.
                // Because this is a prefix match, list order decides between similar names.
                // File.Exists(null) is false, so no match returns null.
                var f = NativeResource.ttsspeakersavatars.FirstOrDefault(c => new FileInfo(c).Name.StartsWith(item.ShortName));
                if (File.Exists(f))
                {
                    byte[] bits = File.ReadAllBytes(f);
                    Image image = new Image();
                    BitmapImage bitmapImage = new BitmapImage();

                    bitmapImage.SetSource(new MemoryStream(bits).AsRandomAccessStream());
                    image.Source = bitmapImage;

                    return image;
                }
            }
            
            return null;
        }));
        
        FuncConverter.Converters.TryAdd("FlagsToImageConverter", new SimpleConverter((v, p) => {

            var defaultflag = "United States of America(USA)";

            // The flag folder is listed again on every conversion, so flag files added while the
            // app runs are picked up without a restart.
            var flags = Directory.GetFiles(NativeResource.getFlagFolder())
                .Select(c => new FileInfo(c))
                .ToArray();

            string flagPath = null;
            
            // Only a voice group decides the flag, and it uses the first voice in the group. Any
            // other value goes straight to the default flag.
            if (v is IGrouping<string, TTSVoiceCloneViewModel> item)
            {
                var spkwav = item.FirstOrDefault();
                var locname = spkwav?.SpeakerWAV?.LocaleName;
                if (locname != null && locname.IsNotEmptyItems() && locname.Contains('('))
                {
                    // Takes the text after the last "(" and strips ")". For example, "English
                    // (United Kingdom)" gives "United Kingdom", and the first flag file whose name
                    // contains it is chosen.
                    var countryName = locname.Split('(').LastOrDefault()
                        .Trim(')');

                    var flag = flags.FirstOrDefault(c => c.Name.Contains(countryName));

                    if (flag != null)
                    {
                        flagPath = flag.FullName;
                    }
                }

                // When no flag was found by name, three locale codes override the default flag
                // name. For example, "vi-VN" resolves to flags\Viet Nam.png. Every other locale
                // keeps the default.
                if (flagPath.IsEmptyItems())
                {
                    var locale = spkwav?.SpeakerWAV?.Locale;
                    if (locale != null && locale.IsNotEmptyItems())
                    {
                        if (locale == "en-HK")
                        {
                            defaultflag = "Hong Kong";
                        }
                        
                        if (locale == "vi-VN")
                        {
                            defaultflag = "Viet Nam";
                        }
                        
                        if (locale == "sw-CD")
                        {
                            defaultflag = "Congo-Kinshasa(Zaire)";
                        }
                    }
                }
            }
            
            // The fallback is read from the flags folder in the package install path, not from the
            // folder listed above. A missing fallback file returns null.
            if(flagPath.IsEmptyItems())
                flagPath = Package.Current.InstalledPath + "\\flags\\" + defaultflag + ".png";
            
            if (File.Exists(flagPath))
            {
                byte[] bits = File.ReadAllBytes(flagPath);
                Image image = new Image();
                BitmapImage bitmapImage = new BitmapImage();

                bitmapImage.SetSource(new MemoryStream(bits).AsRandomAccessStream());
                image.Source = bitmapImage;

                return image;
            }
            
            return null;
        }));

        FuncConverter.Converters.TryAdd("DeviceNameToImageConverter", new SimpleConverter((v, p) => {

            var defaulticonPath = Package.Current.InstalledPath + "/Assets/ControlImages/AutomationProperties.png";
            
            if (v is AudioDevice item && item != null)
            {
                // Icon rules come from the "deviceicons.json" entry in the runtime configs. When
                // that text cannot be read as rules, the default passed to FromJSONObject, a
                // single pair of empty strings, is used instead.
                var del = SystemHelper.TryGetValue(RuntimeService.RuntimeConfigs, "deviceicons.json");
                if (del.IsNotEmptyItems())
                {
                    var obj = del.FromJSONObject<MData<D<string, string>[]>>(
                        new MData<D<string, string>[]>([new D<string, string>(string.Empty, string.Empty)]));

                    // Each rule's regex is tested against both the device Name and its Id, with
                    // null treated as "". The first rule that matches and whose icon key resolves
                    // to non-empty base64 wins, and its bytes become the image.
                    foreach (var rx in obj.regex)
                    {
                        var f1 = Regex.IsMatch(item.Name ?? "", rx.pattern);
                        var f2 = Regex.IsMatch(item.Id ?? "", rx.pattern);
                        
                        if (f1 || f2)
                        {
                            var imgRx = SystemHelper.TryGetValue(RuntimeService.RuntimeConfigs, rx.icon);

                            if (imgRx.IsNotEmptyItems())
                            {
                                byte[] bits = imgRx.FromBase64ToBytes();
                                Image image = new Image();
                                BitmapImage bitmapImage = new BitmapImage();

                                bitmapImage.SetSource(new MemoryStream(bits).AsRandomAccessStream());
                                image.Source = bitmapImage;
                                
                                return image;
                            }
                        }
                    }
                }
            }
            
            // Reached whenever no rule yields an image, non-device values included.
            // File.ReadAllBytes throws if the bundled default icon is absent, so that asset must
            // ship with the package.
            byte[] bits2 = File.ReadAllBytes(defaulticonPath);
            Image image2 = new Image();
            BitmapImage bitmapImage2 = new BitmapImage();

            bitmapImage2.SetSource(new MemoryStream(bits2).AsRandomAccessStream());
            image2.Source = bitmapImage2;

            return image2;
        }));

        FuncConverter.Converters.TryAdd("BoolToListViewSelectionModeConverter", new SimpleConverter((v, p) => {

            // Compares the string form with "True" exactly. Only a bool true or the exact string
            // "True" selects Multiple; "true" in lower case and everything else give Extended.
            var value = v?.ToString() == true.ToString();
            
            if (value)
            {
                return ListViewSelectionMode.Multiple;
            }

            return ListViewSelectionMode.Extended;
        }));

        FuncConverter.Converters.TryAdd("DownloadListSortByConverter", new SimpleConverter((v, p) => {

            // Both the value and the parameter are dereferenced, so each must be non-null. The
            // header whose name equals the parameter gets a checkmark icon, and every other header
            // gets null.
            var sortedColumnHeader = v.ToString();
            var ccc = p.ToString();

            if (sortedColumnHeader == ccc)
            {
                return new SymbolIcon()
                {
                    Symbol = Symbol.Accept
                };
            }

            return null;
        }));
        
        FuncConverter.Converters.TryAdd("StringImageToUriConverter", new SimpleConverter((v, p) => {

            var str = v?.ToString();

            if (str != null)
            {
                // Accepts absolute URIs only and returns the Uri itself rather than an image.
                // Relative strings give null.
                if (Uri.TryCreate(str, UriKind.Absolute, out var uri))
                {
                    return uri;
                }
            }

            return null;

        }));

        FuncConverter.Converters.TryAdd("Translate3Converter", new SimpleConverter((v, p) => {

            if (v is string str)
            {
                // A null or empty translation falls back to the original text, so the binding
                // always shows something. Non-string values pass through unchanged.
                return (TranslateText(str) ?? "").IfEmptyUse(str);
            }
                
            return v;

        }));
        
        FuncConverter.Converters.TryAdd("DoubleToColorBrushConverter", new SimpleConverter((v, p) => {

            // 根据v的范围返回不同的颜色
            if (v is double d)
            {
                // The bands are below 30 red, 30 up to but not including 70 yellow, and 70 or more
                // green. For example, 29.9 is red, 30 is yellow and 70 is green. Non-double values
                // are green too.
                if (d < 30)
                {
                    return new SolidColorBrush(Colors.Red);
                }
                else if (d < 70)
                {
                    return new SolidColorBrush(Colors.Yellow);
                }
            }
                
            return new SolidColorBrush(Colors.Green);
                
        }));

        FuncConverter.Converters.TryAdd("SubscriptionPageTypeConverter", new SimpleConverter((v, p) => {

            if (v is LoginPageType pageType)
            {
                // Enum.TryParse matches the parameter against LoginPageType names,
                // case-sensitively, and also accepts numeric strings. The parameter is
                // dereferenced whenever the value is a LoginPageType.
                if (Enum.TryParse(p.ToString(), out LoginPageType x) && pageType == x)
                {
                    return visibilityVisible();
                }
            }
            
            return visibilityCollapsed();
        }));

        // The parameter is "trueName-falseName". Each name must be one of the four fixed names
        // below; any other name gives null, which leaves the brush unset.
        FuncConverter.Converters.TryAdd("SelectBrushConverter", new SimpleConverter((v, p) => {

            if (v is bool value)
            {
                if (p is string x)
                {
                    var xs = x.Split('-');
                    if (xs != null)
                    {
                        var t = value ? xs.FirstOrDefault() : xs.LastOrDefault();
                        
                        if (t == "Red01")
                        {
                            return new SolidColorBrush(Color.FromArgb(255, 134, 27, 45));
                        }
                        
                        if (t == "Gray01")
                        {
                            return new SolidColorBrush(Color.FromArgb(255, 66, 66, 66));
                        }
                        
                        if (t == "Green01")
                        {
                            return new SolidColorBrush(Color.FromArgb(255, 138, 226, 138));
                        }
                        
                        if (t == "Blue01")
                        {
                            return new SolidColorBrush(Color.FromArgb(255, 0, 122, 138));
                        }
                    }
                }
            }

            return null;
        }));

        FuncConverter.Converters.TryAdd("SelectionBorderColorConverter", new SimpleConverter((v, p) => {

            // Returns a Color, not a brush, so it must target a Color property. Both resources are
            // read from Application.Current on every call, and the casts throw if either resource
            // is missing or has another type.
            if (v is bool value)
            {
                if (value)
                {
                    return (Color) Application.Current.Resources["SystemAccentColor"];
                }
                else
                {
                    return ((SolidColorBrush) Application.Current.Resources["CardStrokeColorDefaultBrush"]).Color;
                }
            }
            
            return ((SolidColorBrush) Application.Current.Resources["CardStrokeColorDefaultBrush"]).Color;
        }));

        FuncConverter.Converters.TryAdd("ExpandCollapseGlyphConverter", new SimpleConverter((v, p) => {

            // The value is unboxed straight to bool, so a null or non-bool value throws. True and
            // false pick between the two glyph strings.
            return (bool) v ? "\xE70E" : "\xE70D";
        }));
        
        FuncConverter.Converters.TryAdd("ChatAlignmentConverter", new SimpleConverter((v, p) => {

            // True aligns right and false aligns left.
            return (bool) v ? HorizontalAlignment.Right : HorizontalAlignment.Left;
        }));
        
        FuncConverter.Converters.TryAdd("ChatBackgroundConverter", new SimpleConverter((v, p) => {

            // True builds a new brush from the accent color on each call. False reuses the shared
            // resource brush instance.
            if ((bool)v)
                return new SolidColorBrush((Color) Application.Current.Resources["SystemAccentColor"]);

            return (Brush) Application.Current.Resources["CardBackgroundFillColorSecondaryBrush"];
        }));

        FuncConverter.Converters.TryAdd("GenreIsExporeCornerRadiusConverter", new SimpleConverter((v, p) => {

            // True gives a corner radius of 3 and false gives 12. The value must be a bool.
            return (bool) v ? new CornerRadius(3) : new CornerRadius(12);
        }));

        FuncConverter.Converters.TryAdd("GenreIsExporeMarginConverter", new SimpleConverter((v, p) => {
            
            // True adds 22 on the right only and false adds no margin.
            return (bool) v ? new Thickness(0, 0, 22, 0) : new Thickness(0, 0, 0, 0);
        }));

        FuncConverter.Converters.TryAdd("HasItemsConverter", new SimpleConverter((v, p) => {

            // Only an IList is counted. Other sequences and null are treated as empty. With p =
            // "r" the element shows when there are no items, as an empty-state placeholder would.
            if ((p?.ToString() == "r"))
            {
                if (v is System.Collections.IList list && list.Count > 0)
                {
                    return visibilityCollapsed();
                }
                else
                {
                    return visibilityVisible();
                }
            }
            else
            {
                if (v is System.Collections.IList list && list.Count > 0)
                {
                    return visibilityVisible();
                }
                else
                {
                    return visibilityCollapsed();
                }
            }
        }));

        FuncConverter.Converters.TryAdd("SortOptionStringConverter", new SimpleConverter((v, p) => {

            if (v is SortOption option)
            {
                // Popularity gets no label and the next three options get translated labels. Any
                // other option falls back to its enum name.
                if (option == SortOption.Popularity) return string.Empty;
                if (option == SortOption.Year) return "SCORPIOX_Code_YEAR".Translate();
                if (option == SortOption.Title) return "SCORPIOX_Code_TITLE".Translate();
                if (option == SortOption.KXRating) return "SCORPIOX_Code_Rating".Translate();
                return option.ToString();
            }
            
            return string.Empty;
        }));
        
        FuncConverter.Converters.TryAdd("SortOptionVisibilityConverter", new SimpleConverter((v, p) => {

            if (v is SortOption option)
            {
                // Hides the label exactly when SortOptionStringConverter returns an empty string
                // for Popularity, so no blank label space is left behind.
                if (option == SortOption.Popularity)
                    return Visibility.Collapsed;
                
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }));
        
        FuncConverter.Converters.TryAdd("QueueMessageConverter", new SimpleConverter((v, p) => {

            if (v is Queue<string> items)
            {
                // A Queue enumerates from its head, so the oldest message comes first and each
                // entry sits on its own line. Only an exact Queue<string> matches.
                return string.Join(Environment.NewLine, items);
            }
            
            return string.Empty;
        }));
        
        FuncConverter.Converters.TryAdd("BitmapImageConverter", new SimpleConverter((v, p) => {

            var str = v?.ToString() ?? string.Empty;
            if (str.IsEmptyItems()) return null;
            
            // A non-zero numeric parameter rewrites the "/original/" path segment to a width
            // variant. For example, ".../original/abc.jpg" with p = "300" becomes
            // ".../w300/abc.jpg". Zero or a non-numeric parameter leaves the URL unchanged.
            if (int.TryParse(p?.ToString(), out var maxWidth))
            {
                if (maxWidth != 0)
                {
                    str = str.Replace("/original/", $"/w{maxWidth}/");
                }
            }
            
            if (Uri.TryCreate(str, UriKind.RelativeOrAbsolute, out var uri))
            {
                return new BitmapImage(uri);
            }

            return null;
        }));

        FuncConverter.Converters.TryAdd("SessionValueToTimeSpanStrConverter", new SimpleConverter((v, p) => {

            if (v is string str && str.IsNotEmptyItems())
            {
                // Each '1' character counts as one second and every other character is ignored.
                // Humanize(1) keeps only the largest unit, so 3,700 ones read as about one hour.
                var count = str.Count(c => c == '1');
                return TimeSpan.FromSeconds(count).Humanize(1);
            }

            return string.Empty;
        }));
        
        FuncConverter.Converters.TryAdd("BoolThicknessConverter", new SimpleConverter((v, p) => {
            // The value goes through Convert.ToBoolean, with the same accepted inputs as
            // BoolVisibilityConverter. True with a numeric parameter gives a uniform thickness of
            // that size; every other case gives zero.
            if (Convert.ToBoolean(v))
            {
                if (double.TryParse(p?.ToString(), out var value))
                {
                    return new Thickness(value);
                }
            }

            return new Thickness(0);
        }));
        
        // The converters in this block are registered only in the ScorpioPlayer edition and build
        // its media screens.
        if (AppGlobalSettings.IsScorpioPlayerApp)
        {
            FuncConverter.Converters.TryAdd("ThemedBrushConverter", new SimpleConverter((v, p) =>
            {
                // The value is a dark-theme flag. The parameter is "darkName;lightName", split on
                // a semicolon rather than a dash. For example, p = "Accent;Muted" with v = false
                // looks up "Muted". A name without a semicolon is used for both themes.
                if (v is not bool isDark)
                    return null;

                var colorName = p as string;
                if (string.IsNullOrWhiteSpace(colorName))
                    return null;

                var names = colorName.Split(';');
                var rawName = isDark ? names.FirstOrDefault() : names.LastOrDefault();
                if (string.IsNullOrWhiteSpace(rawName))
                    return null;

                // A name missing from Get.SysColorDic gives a gray brush.
                if (!Get.SysColorDic.TryGetValue(rawName, out var namedColor))
                    return new SolidColorBrush(Colors.Gray);

                if (namedColor.IsNamedColor)
                {
                    // GetProperty is case-sensitive, so the stored name must match a public static
                    // Colors property exactly. If no property matches, the hex color is tried
                    // next.
                    var prop = typeof(Colors).GetProperty(namedColor.Name);
                    if (prop != null)
                    {
                        var color = (Color)prop.GetValue(null);
                        return new SolidColorBrush(color);
                    }
                }

                if (namedColor.IsHexColor)
                {
                    return new SolidColorBrush(namedColor.HexColor);
                }

                return new SolidColorBrush(Colors.Gray);

            }));
            FuncConverter.Converters.TryAdd("DoubleToColorBrushConverter", new SimpleConverter((v, p) => {

                // 根据v的范围返回不同的颜色
                if (v is double d)
                {
                    if (d < 30)
                    {
                        return new SolidColorBrush(Colors.Red);
                    }
                    else if (d < 70)
                    {
                        return new SolidColorBrush(Colors.Yellow);
                    }
                }
                
                return new SolidColorBrush(Colors.Green);
                
            }));
            
            FuncConverter.Converters.TryAdd("CellItemConverter", new SimpleConverter((v, p) => {

                // Items whose Extension has a non-empty FallbackIconUrl get an IconCellControl,
                // and all others get a DefaultCellControl. A new control is created on every
                // conversion.
                if (v is SetttingsGroup.Item item)
                {
                    if (item.Extension?.FallbackIconUrl?.IsNotEmptyItems() == true)
                    {
                        return new IconCellControl(item);;
                    }

                    return new DefaultCellControl(item, true);
                }
                
                return null;
                
            }));
            
            FuncConverter.Converters.TryAdd("HasIconConverter", new SimpleConverter((v, p) => {

                if (v is SetttingsGroup.Item item)
                {
                    // Only the exact type strings "PageGroup" and "MultiValue" show the indicator;
                    // every other type, or a non-item value, collapses.
                    if (item.Type == "PageGroup" || item.Type == "MultiValue")
                    {
                        return Visibility.Visible;
                    }
                }
                
                return Visibility.Collapsed;
                
            }));
            
            FuncConverter.Converters.TryAdd("ITranslateConverter", new SimpleConverter((v, p) => {
                
                if (v is ITranslatable t)
                {
                    // Here an ITranslatable goes through XamarinExtension.Translate rather than
                    // its own Translate method.
                    return XamarinExtension.Translate(t);
                }
                
                return v?.ToString().Translate() ?? string.Empty;
            }));
            
            FuncConverter.Converters.TryAdd("PeoplesItemsConverter", new SimpleConverter((v, p) => {

                if (v is IEnumerable<CastItem> list)
                {
                    // Builds new CastItem copies that carry only the five listed properties. The
                    // ObservableCollection constructor runs the Select at once, so the result no
                    // longer depends on the source sequence.
                    return new ObservableCollection<IItem>(list.Select(xx => new CastItem()
                    {
                        Birthday = xx.Birthday, 
                        CharacterOrRole = xx.CharacterOrRole, 
                        IdOrName = xx.IdOrName, 
                        Name = xx.Name,
                        Poster = xx.Poster
                    }));
                }

                return null;
            }));
            
            FuncConverter.Converters.TryAdd("UpperConverter", new SimpleConverter((v, p) => {

                // Uppercases with invariant rules, so the result does not change with the user's
                // culture.
                return v?.ToString()?.ToUpperInvariant();
            }));
            
            FuncConverter.Converters.TryAdd("MoreIndicatorConverter", new SimpleConverter((v, p) => {

                if (v is SetttingsGroup.Item item)
                {
                    // Uses the same type test as HasIconConverter, so the indicator and the icon
                    // always appear together.
                    if (item.Type == "PageGroup" || item.Type == "MultiValue")
                    {
                        return Visibility.Visible;
                    }
                }
                
                return Visibility.Collapsed;
                
            }));
            
            FuncConverter.Converters.TryAdd("BitmapImageConverter", new SimpleConverter((v, p) => {

                var str = v?.ToString() ?? string.Empty;
                if (str.IsEmptyItems()) return null;

                if (int.TryParse(p?.ToString(), out var maxWidth))
                {
                    if (maxWidth != 0)
                    {
                        // On iPad a requested width of 300 is raised to 500, so
                        // ".../original/x.jpg" with p = "300" becomes ".../w500/x.jpg". Only
                        // absolute URIs produce an image here.
                        if (XamarinExtension.IsiPad)
                        {
                            if (maxWidth == 300) maxWidth = 500;
                        }
                        str = str.Replace("/original/", $"/w{maxWidth}/");
                    }
                }
            
                if (Uri.TryCreate(str, UriKind.Absolute, out var uri))
                {
                    return new BitmapImage(uri);
                }
            
                return null;
            }));
            
            FuncConverter.Converters.TryAdd("NullToVisiblityConverter", new SimpleConverter((v, p) => {

                // Collapses for null and for any value whose string form is empty.
                return string.IsNullOrEmpty(v?.ToString()) ? Visibility.Collapsed : Visibility.Visible;
            }));
            
            FuncConverter.Converters.TryAdd("IsCastingBrushConverter", new SimpleConverter((v, p) => {

                var defaultColor = XamarinExtension.IsDarkTheme()?
                    new SolidColorBrush(Colors.White):
                    new SolidColorBrush(Colors.Black);
            
                if (!(bool)v) return defaultColor;
                
                return new SolidColorBrush(Colors.LightBlue);
            }));
            
            FuncConverter.Converters.TryAdd("GenreIsExporeCornerRadiusConverter", new SimpleConverter((v, p) => {

                return (bool)v ? new CornerRadius(3) : new CornerRadius(12);
            }));

            FuncConverter.Converters.TryAdd("GenreIsExporeMarginConverter", new SimpleConverter((v, p) => {
            
                return (bool) v ? new Thickness(0,0, 22, 0) : new Thickness(0, 0,0,0);
            }));
            
            FuncConverter.Converters.TryAdd("GenreIsExporePaddingConverter", new SimpleConverter((v, p) => {
            
                // True adds 22 on the right only, the same as the matching margin converter.
                return (bool) v ? new Thickness(0, 0, 22, 0) : new Thickness(0);
            }));
            
            FuncConverter.Converters.TryAdd("GenreIsExporeBorderThicknessConverter", new SimpleConverter((v, p) => {
            
                // True draws a one-pixel border on the right only, and false draws no border.
                return (bool) v ? new Thickness(0, 0, 1, 0) : new Thickness(0);
            }));
            
            FuncConverter.Converters.TryAdd("RatioConverter", new SimpleConverter((v, p) => {
                // Multiplies a double by the parameter. For example, a width of 400 with p = "0.5"
                // gives 200. Non-double values, or a parameter that does not parse, pass through
                // unchanged.
                if (v is double width)
                {
                    if (double.TryParse(p?.ToString(), out var ratio))
                    {
                        return width * ratio;
                    }
                }
            
                return v;
            }));
            
            FuncConverter.Converters.TryAdd("EpisodeNumberTitleConverter", new SimpleConverter((v, p) => {

                if (v is EpisodeItem item)
                {
                    // Gives text such as "3. Pilot" from the episode index and title.
                    return $"{item.EpisodeIndex}. {item.Title}";
                }
                
                return string.Empty;
            }));
            
            FuncConverter.Converters.TryAdd("ValueEqParamVisibilityConverter", new SimpleConverter((v, p) => {

                // Compares the strings ordinally and case-sensitively, unlike
                // StringEqualsVisibility. A null value with a null parameter is treated as equal,
                // so it is visible.
                if (v?.ToString() == p?.ToString())
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }));
            
            FuncConverter.Converters.TryAdd("ValueEqParamOpacityConverter", new SimpleConverter((v, p) => {

                // The matching item stays fully opaque and the others dim to 0.6.
                if (v?.ToString() == p?.ToString())
                {
                    return 1d;
                }
                else
                {
                    return 0.6;
                }
            }));
            
            FuncConverter.Converters.TryAdd("DoubleStarConverter", new SimpleConverter((v, p) => {

                // Both numbers are parsed with the invariant culture, and the parameter is a
                // percentage. For example, v = 800 with p = "25" gives 200. Both the value and the
                // parameter must be non-null.
                return v.ToString().ToDoubleInvariantCulture() * 
                (p.ToString().ToDoubleInvariantCulture() / 100D);
            }));
            
            FuncConverter.Converters.TryAdd("ValuesConverter", new SimpleConverter((v, p) => {

                if (v is string str)
                {
                    if (str.Contains(","))
                    {
                        // Splits only strings that contain a comma and drops empty entries, so
                        // "a,,b" gives ["a","b"]. Spaces are kept, so "a, b" gives ["a"," b"]. A
                        // string without a comma is returned as a string, not as an array.
                        var arr = str.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (arr != null)
                            return arr.ToArray();
                    }
                }
            
                return v;
            }));
            
            FuncConverter.Converters.TryAdd("LoginPageTypeConverter", new SimpleConverter((v, p) => {
                if (v is LoginPageType pageType)
                {
                    // Same test as SubscriptionPageTypeConverter, but it returns the Visibility
                    // enum directly instead of calling the factories.
                    if (Enum.TryParse(p.ToString(), out LoginPageType x))
                    {
                        if (pageType == x)
                        {
                            return Visibility.Visible;
                        }
                    }
                }
                
                return Visibility.Collapsed;
            }));
            
            FuncConverter.Converters.TryAdd("ReserseBool", new SimpleConverter((v, p) => {
                // The value is unboxed straight to bool, so null or a non-bool value throws.
                return !(bool)v;
            }));
            
            FuncConverter.Converters.TryAdd("ToCommaStringConverter", new SimpleConverter((v, p) => {

                if (v is string[] arr)
                {
                    // Drops empty entries and "N/A" before translating. For example,
                    // ["Drama","N/A","Comedy"] gives the two translated genres joined by ", ". A
                    // single survivor is returned on its own, and none at all gives null.
                    arr = arr.Where(c => (c.IsNotEmptyItems() && c != "N/A"))
                        .Select(c=> c.Translate()).ToArray();
                    
                    if (arr.Length > 1)
                    {
                        return string.Join(", ", arr);
                    }
                    return arr.FirstOrDefault();
                }
                
                return v;
            }));
            
            
            FuncConverter.Converters.TryAdd("MovieBasicToInfoBarConverter", new SimpleConverter((v, p) => {

                if (v is IMovieBasic item)
                {
                    var stringBuilder = new StringBuilder();

                    // Builds a line like "2010 · 148min · Action, Sci-Fi". Each part is appended
                    // only when its data is present.
                    if (item.Year is {} year)
                    {
                        stringBuilder.Append(year);
                    }

                    if (item.Duration is { } duration)
                    {
                        stringBuilder.Append(" · ");
                        stringBuilder.Append($"{duration}{"min"}");
                    }

                    if (item.Genres is {Length: > 0} genres)
                    {
                        // Reuses the registered ToCommaStringConverter through the registry
                        // indexer, so that name must already be registered; it is added just
                        // above.
                        var gString = FuncConverter.Converters["ToCommaStringConverter"].Convert(genres, null, null, null);
                        stringBuilder.Append(" · ");
                        stringBuilder.Append(gString);
                    }

                    return stringBuilder.ToString();
                }

                return v;
            }));
            
            FuncConverter.Converters.TryAdd("TaglineConverter", new SimpleConverter((v, p) => {
                if (v is string overview)
                {
                    // Shortens the overview to its first sentence with TakeFirstSentence.
                    // Non-string values give an empty string.
                    return overview.TakeFirstSentence();
                }

                return string.Empty;
            }));
            
            FuncConverter.Converters.TryAdd("TranslateCommaConverter", new SimpleConverter((v, p) => {
                if (v is string lang)
                {
                    // Hands the string to TranslateComma. Non-string values pass through
                    // unchanged.
                    return lang.TranslateComma();
                }

                return v;
            }));
            
            FuncConverter.Converters.TryAdd("IsFolderImageConverter", new SimpleConverter((v, p) => {
                // The value must be a bool, because it is unboxed directly.
                var isFolder = (bool)v;

                var image = new Image()
                {
                    Width = 30,
                    Height = 30,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                // Picks between the built-in folder and file image bytes. Each call returns a new
                // 30 by 30 Image control with those bytes set as its source.
                var isfolderImage = isFolder? XamarinExtension.folderBits:  XamarinExtension.fileBits;
                
                XamarinExtension.SetImageSource(image, isfolderImage );
                
                return image;
            }));
            
            FuncConverter.Converters.TryAdd("ScreenWidthConverter", new SimpleConverter((v, p) => {
                // Ignores the value. The width is read once, when the converter runs, so it
                // changes only when the binding is evaluated again.
                return XamarinExtension.GetWindowWidth() * 0.8; // 取一个百分比即可
            }));
            
            // 字幕信息转换器
            FuncConverter.Converters.TryAdd("SubtitlesInfoVisibilityConverter", new SimpleConverter((v, p) => {

                if (v is ObservableCollection<TheFile> files)
                {
                    // Visible when any file has subtitle language titles. Only an exact
                    // ObservableCollection<TheFile> matches.
                    if (files.Any(c=> !string.IsNullOrEmpty(c.SubtitleLanguageTitles)))
                    {
                        return Visibility.Visible;
                    }
                }
                
                return Visibility.Collapsed;
            }));
            
            FuncConverter.Converters.TryAdd("SubtitlesInfoTitlesConverter", new SimpleConverter((v, p) => {
            
                if (v is ObservableCollection<TheFile> files)
                {
                    // Orders by the title text itself, so the alphabetically greatest string wins
                    // rather than the longest one. For example, "zh" beats "en, fr".
                    var file = files.Where(c=> !string.IsNullOrEmpty(c.SubtitleLanguageTitles))
                        .OrderByDescending(c=>c.SubtitleLanguageTitles)
                        .FirstOrDefault();

                    if (file != null)
                    {
                        return file.SubtitleLanguageTitles;
                    }
                }
                
                return string.Empty;
            }));
            
            FuncConverter.Converters.TryAdd("BestFileConverter", new SimpleConverter((v, p) => {
                // Output appears only when both the channel count and the video width are known;
                // otherwise the result is null.
                if (v is TheFile file)
                {
                    if (file.AudioChannelCount is {} channels)
                    {
                        if (file.VideoWidth is {} width)
                        {
                            var textBlock = new TextBlock();
                            var t = "HD";

                            // Tiers by width alone: below 720 is SD, 720 to 1079 HD, 1080 to 2159
                            // FHD and 2160 or more 4K. For example, a width of 1920 gives FHD.
                            if (width < 720) t = "SD";
                            if (width >= 720 && width < 1080) t = "HD";
                            if (width >= 1080 && width < 2160) t = "FHD";
                            if (width >= 2160) t = "4K";
                            
                            // 添加第一个Run
                            textBlock.Inlines.Add(new Run
                            {
                                Text = t
                            });

                            // Surround is labelled only above two channels. Exactly 8 gives 7.1,
                            // more than 8 gives 7.1.2, and 3 to 7 give 5.1. For example, 1920 wide
                            // with 6 channels shows "FHD · 5.1", and stereo shows just the tier.
                            if (channels > 2)
                            {
                                var c = "5.1";
                                if (channels == 8) c = "7.1";
                                if (channels > 8) c = "7.1.2";
                                
                                textBlock.Inlines.Add(new Run
                                {
                                    Text = " · ",
                                    FontWeight = FontWeights.ExtraBold
                                });
                                
                                textBlock.Inlines.Add(new Run
                                {
                                    Text = c
                                });
                            }

                            textBlock.TextWrapping = TextWrapping.Wrap;
                            
                            return textBlock;
                        }
                    }
                }
                
                return null;
            }));

            FuncConverter.Converters.TryAdd("BoolBrushConverter", new SimpleConverter((v, p) => {
                // True gives green and false gives white. The value is unboxed straight to bool.
                return (bool) v ? new SolidColorBrush(Colors.Green) : new SolidColorBrush(Colors.White);
            }));

            FuncConverter.Converters.TryAdd("AppBackgroundConverter", new SimpleConverter((v, p) => {
                // Ignores the value and always returns a new transparent brush.
                return new SolidColorBrush(Colors.Transparent);
            }));
            
            FuncConverter.Converters.TryAdd("BoolToOpacityConverter", new SimpleConverter((v, p) => {
                // A null value counts as false, and true always gives full opacity 1.0. On Android
                // the "BlurSheet" parameter is fully opaque in both states.
                if (v == null) v = false;
                
                var b = (bool)v;
                //转换器参数
                if (!string.IsNullOrEmpty(p?.ToString()))
                {
                    //专门属性
                    if (XamarinExtension.IsDROID && p.ToString() == "BlurSheet")
                    {
                        return 1.0;
                    }

                    //动态自定义参数
                    var testval = bosxixi.Toolkit.UrlService.Get($"SMF_BoolToOpacityConverter_{p}");

                    if (testval != null && !string.IsNullOrEmpty(testval) && double.TryParse(testval, out var d))
                    {
                        return !b ? d : 1.0;
                    }

                }
                
                return !b ? 0.3 : 1.0;
            }));

            FuncConverter.Converters.TryAdd("BoolToOpacityHalfConverter", new SimpleConverter((v, p) => {
                
                // Any non-bool value counts as false. By default true is 1.0 and false is 0.5, and
                // "r" swaps the two.
                var b = v is bool bv && bv;
                if ((p?.ToString() == "r"))
                {
                    return b? 0.5: 1.0;
                }
                
                return b? 1.0 : 0.5;
            }));

            FuncConverter.Converters.TryAdd("ProgressVisibilityConverter", new SimpleConverter((v, p) => {
                // Any non-empty progress array shows the progress element.
                if (v is IIMDbProgress[] iz && iz.Length > 0)
                {
                    return Visibility.Visible;   
                }

                return Visibility.Collapsed;
            }));
            
            FuncConverter.Converters.TryAdd("ProgressTextConverter", new SimpleConverter((v, p) => {

                // The presence of any saved progress switches the label from play to resume, using
                // the same test as ProgressVisibilityConverter.
                if (v is IIMDbProgress[] iz && iz.Length > 0)
                {
                    return "TT_RESUME".Translate();   
                }

                return "TT_PLAY".Translate();
            }));
            
            FuncConverter.Converters.TryAdd("ImageFileSizeConverter", new SimpleConverter((v, p) => {

                var path = v?.ToString();
                // Reads the size of the file on disk. A missing or zero-length file gives an empty
                // string. "#.##" keeps up to two decimals, so 1,572,864 bytes shows as "1.5 MB".
                if (path != null && File.Exists(path))
                {
                    var fi = new FileInfo(path);
                    var len = fi.Length;
                    if (len > 0)
                    {
                        return ByteSize.FromBytes(len).Humanize("#.##");
                    }
                }

                return string.Empty;
            }));
            
            FuncConverter.Converters.TryAdd("FileSizeConverter", new SimpleConverter((v, p) => {

                // Only a boxed long or ulong matches, so an int size gives an empty string. For
                // example, 2048 shows as "2 KB".
                if (v is long len)
                {
                    if (len > 0)
                    {
                        return ByteSize.FromBytes(len).Humanize("#.##");
                    }
                }
                
                if (v is ulong ul)
                {
                    if (ul > 0)
                    {
                        return ByteSize.FromBytes(ul).Humanize("#.##");
                    }
                }

                return string.Empty;
            }));
            
            FuncConverter.Converters.TryAdd("TimeSpanHumanizeConverter", new SimpleConverter((v, p) => {

                if (v is TimeSpan ts)
                {
                    // Only spans under one hour get text, rounded to one unit, so 90 seconds reads
                    // as about one minute. Longer spans give an empty string.
                    if (ts.TotalHours < 1)
                    {
                        return ts.Humanize(1);
                    }
                }

                return string.Empty;
            }));
            
            FuncConverter.Converters.TryAdd("ProgressValueConverter", new SimpleConverter((v, p) => {

                if (v is IIMDbProgress[] items)
                {
                    // The most recently updated entry decides, and its fraction is scaled to a
                    // percentage, so 0.42 becomes 42. An empty array yields 0.
                    double? value = items
                        .OrderByDescending(c => c.UpdatedAt)
                        .Select(c=>c.Value*100d)
                        .FirstOrDefault();

                    return value.GetValueOrDefault();
                }

                if (v is double x)
                {
                    // A plain double is also treated as a fraction and scaled by 100. Every other
                    // value gives 0.
                    return x*100d;
                }
                
                return 0d;
            }));

            FuncConverter.Converters.TryAdd("MovieBasicHasRatingsConverter", new SimpleConverter((v, p) => {

                if (v is IMovieBasic mb)
                {
                    // Visible only when the movie has at least one rating.
                    if (mb.Ratings.IsNotEmptyItems())
                    {
                        return Visibility.Visible;
                    }
                }

                return Visibility.Collapsed;
            }));
            
            FuncConverter.Converters.TryAdd("IsNullOrEmptyOrNAVisibilityConverter", new SimpleConverter((v, p) => {

                var str = v?.ToString();
                
                // Treats the literal "N/A" like an empty value, so placeholder text never shows.
                return (str.IsEmptyItems() || str == "N/A") ?
                    Visibility.Collapsed : Visibility.Visible;
            }));
            
            FuncConverter.Converters.TryAdd("IsNullOrEmptyVisibilityConverter", new SimpleConverter((v, p) => {

                var path = v?.ToString();
                
                // This exact background path is collapsed as if it were empty; any other non-empty
                // path shows.
                if (path == "\\Assets\\Images\\background.jpg") return Visibility.Collapsed;

                return path.IsEmptyItems() ?
                    Visibility.Collapsed : Visibility.Visible;
            }));

            FuncConverter.Converters.TryAdd("ExtraChangeVisibilityConverter", new SimpleConverter((v, p) => {

                // The threshold defaults to 1 and a numeric parameter replaces it. The list must
                // be strictly longer, so p = "3" shows for 4 items and hides for 3.
                // IEnumerable<object> matches only collections of reference types.
                var threshold = 1;
                if (!string.IsNullOrEmpty(p?.ToString()) && int.TryParse(p.ToString(), out var x))
                {
                    threshold = x;
                }
                
                if (v is IEnumerable<object> list)
                {
                    return list.Count() > threshold ? Visibility.Visible : Visibility.Collapsed;
                }

                return Visibility.Collapsed;
            }));
            
            FuncConverter.Converters.TryAdd("ExtraStringConverter", new SimpleConverter((v, p) => {

                var str = v as string;
                
                // Appends " >" to non-empty text; empty or non-string values show just ">".
                if (str != null && !string.IsNullOrEmpty(str))
                {
                    return str + " >";
                }

                return ">";
            }));
            
            FuncConverter.Converters.TryAdd("SeasonString2Converter", new SimpleConverter((v, p) => {

                if (v is int season)
                {
                    // The formatted text, such as "Season 2", is what gets translated, so each
                    // season number is looked up as its own text.
                    return $"Season {season}".Translate() ?? string.Empty;
                }
                
                return v;
            }));
            
            FuncConverter.Converters.TryAdd("BoolAcceptConverter", new SimpleConverter((v, p) => {

                if (v is bool value)
                {
                    // True gives a transparent brush and false gives dark red. Non-bool values
                    // give null.
                    if (value)
                        return new SolidColorBrush(Colors.Transparent);
                    return new SolidColorBrush(Colors.DarkRed);
                }
                
                return null;
            }));
            
            FuncConverter.Converters.TryAdd("SelectBrushConverter", new SimpleConverter((v, p) => {

                if (v is bool value)
                {
                    if (p is string x)
                    {
                        var xs = x.Split('-');
                        if (xs != null)
                        {
                            string t;
                            if (value)
                            {
                                t = xs.FirstOrDefault();
                            }
                            else
                            {
                                t = xs.LastOrDefault();
                            }
                            
                            if (t == "Red01")
                            {
                                return new SolidColorBrush(Color.FromArgb(255, 134, 27, 45));
                            }
                            
                            if (t == "Gray01")
                            {
                                return new SolidColorBrush(Color.FromArgb(255, 66, 66, 66));
                            }
                            
                            if (t == "Green01")
                            {
                                return new SolidColorBrush(Color.FromArgb(255, 138, 226, 138));
                            }
                            
                            if (t == "Blue01")
                            {
                                return new SolidColorBrush(Color.FromArgb(255, 0, 122, 138));
                            }
                        }
                    }
                }

                return null;
            }));
            
            FuncConverter.Converters.TryAdd("BoolVisibilityConverter", new SimpleConverter((v, p) => {

                bool b = Convert.ToBoolean(v);

                if (p?.ToString() == "r")
                {
                    return b ? Visibility.Collapsed : Visibility.Visible;
                }
                
                return !b? Visibility.Collapsed : Visibility.Visible;
            }));
            
            FuncConverter.Converters.TryAdd("StringIsVisibilityConverter", new SimpleConverter((v, p) => {

                // The inverse of ValueEqParamVisibilityConverter: an ordinal match collapses the
                // element and anything else shows it.
                if (p?.ToString() == v?.ToString())
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }

            }));

            FuncConverter.Converters.TryAdd("BoolThicknessConverter", new SimpleConverter((v, p) => {
                if (Convert.ToBoolean(v))
                {
                    if (double.TryParse(p?.ToString(), out var value))
                    {
                        return new Thickness(value);
                    }
                }

                return new Thickness(0);
            }));
            
            FuncConverter.Converters.TryAdd("StorageSizeConverter", new SimpleConverter((v, p) => {

                if (v is double d)
                {
                    // The value is a byte count shown with at most one decimal and prefixed by the
                    // translated parameter label. For example, 5,368,709,120 shows as "<label>: 5
                    // GB". The parameter must be non-null.
                    var ss = ByteSize.FromBytes(d).Humanize("#.#");
                    return p.ToString().Translate() + ": " + ss;
                }

                return string.Empty;
            }));
            
            FuncConverter.Converters.TryAdd("AnyVisibilityConverter", new SimpleConverter((v, p) => {
                // The as-cast turns any value that is not an IEnumerable<object> into null before
                // the emptiness check.
                return (v as IEnumerable<object>).IsEmptyItems()? 
                    Visibility.Collapsed : 
                    Visibility.Visible;
            }));
            
            FuncConverter.Converters.TryAdd("WatchProviders2Converter", new SimpleConverter((v, p) => {

                if (v is WatchProviderItem[] items)
                    if (items.Length != 0)
                    {
                        // Keeps one entry per provider name, sorts by DisplayPriority from low to
                        // high and shows at most five logos.
                        var list = items
                            .DistinctByEX(c => c.ProviderName)
                                    .OrderBy(c => c.DisplayPriority)
                            .Take(5)
                            .ToArray();
                        if (list.Length != 0)
                        {
                            var stack = new StackPanel();
                            stack.Orientation = Orientation.Horizontal;

                            foreach (var item in list)
                            {
                                // new Uri throws for a provider logo path that is not absolute, so
                                // MyProperty must hold a full URL.
                                var image = new Image()
                                {
                                    Height = 26,
                                    Width = 26,
                                    Source = new BitmapImage(new Uri(item.MyProperty)),
                                };

                                // Only the Chromecast logo is tappable. The tap vibrates, then
                                // opens the cast menu anchored on the play button of the detail
                                // page current at tap time.
                                if (item.ProviderName == "Chromecast")
                                {
                                    image.Tapped += (a,b)=> {

                                        AppGlobalSettings.TryVibration();

                                        // The page is resolved when the tap happens rather than
                                        // when the logo is built.
                                        MockMovieDetailPage pg = IOC.Container.GetInstance<IPageAccessor>()?.CurrentMovieDetailPage;

                                        //指定開始投射按鈕
                                        IOC.Container.GetInstance<ICastManager>()
                                            .ShowMenuAsync(pg.PlayButton, ((HasModalParent)MovieDetailPage.Instance).TheModalParent, c => { });
                                    };   
                                }

                                // Each logo is wrapped in a transparent border with rounded
                                // corners, and the stack spaces them 6 apart.
                                var border = new Border()
                                {
                                    Background = new SolidColorBrush(Colors.Transparent),
                                    CornerRadius = new CornerRadius(6),
                                };

                                border.Child = image;
                                stack.Children.Add(border);
                            }

                            stack.Spacing = 6;
                                
                            return stack;
                        }
                    }

                return null;
            }));
        }

        #region 状态绑定
        FuncConverter.Converters.TryAdd("StatusToPauseResumeTooltipConverter_", new SimpleConverter((v, p) => {
            // The status is lowercased first, so "Paused" and "PAUSED" match too. Any other
            // status, null included, offers Pause.
            var status = v?.ToString()?.ToLower() ?? "";
            return status switch
            {
                "paused" => "Resume",
                _ => "Pause"
            };
        }));

        FuncConverter.Converters.TryAdd("StatusToPauseResumeGlyphConverter_", new SimpleConverter((v, p) => {
            // Uses the same lowercase match as the tooltip converter, so the glyph and the tooltip
            // always agree.
            var status = v?.ToString()?.ToLower() ?? "";
            return status switch
            {
                "paused" => "\uE768", // Play icon
                _ => "\uE769", // Pause icon
            };
        }));

        FuncConverter.Converters.TryAdd("StatusToBackgroundConverter_", new SimpleConverter((v, p) => {
            // Unknown statuses, and null, fall back to a transparent background.
            var status = v?.ToString()?.ToLower() ?? "";
            return status switch
            {
                "downloading" => new SolidColorBrush(Color.FromArgb(255, 0, 120, 215)), // 蓝色
                "paused" => new SolidColorBrush(Color.FromArgb(255, 128, 128, 128)), // 灰色
                "finished" => new SolidColorBrush(Color.FromArgb(255, 16, 124, 16)), // 绿色
                "error" => new SolidColorBrush(Color.FromArgb(255, 232, 17, 35)), // 红色
                "seeding" => new SolidColorBrush(Color.FromArgb(255, 0, 204, 153)), // 青色
                _ => new SolidColorBrush(Colors.Transparent),
            };
        }));
        
        FuncConverter.Converters.TryAdd("BoolToColorConverter_", new SimpleConverter((v, p) => {
            // Invert is true only for a boxed true. With the parameter "Green-Red", true picks
            // Green and false or null picks Red.
            bool Invert = v is bool val && val;
            var colorNames = p?.ToString()?.Split('-') ?? new[] { "Gray", "Gray" };

            // The parameter must have exactly two parts; otherwise the result is gray. A missing
            // parameter uses Gray for both states.
            if (colorNames.Length != 2)
                return new SolidColorBrush(Colors.Gray);

            var colorName = (Invert ? colorNames[0] : colorNames[1]).Trim();

            Color color;
            try
            {
                // The trimmed name is resolved as a Colors property by reflection. An unknown
                // name, or any failure while reading it, falls back to gray.
                var prop = typeof(Colors).GetProperty(colorName);
                color = prop != null ? (Color)prop.GetValue(null) : Colors.Gray;
            }
            catch
            {
                color = Colors.Gray;
            }

            return new SolidColorBrush(color);
        }));
        
        FuncConverter.Converters.TryAdd("BoolToTranslateConverter_", new SimpleConverter((v, p) => {
            bool Invert = v is bool val && val;
            // The parameter is a dash-separated pair of LocalizationUI property names. The first
            // is used for a boxed true and the second otherwise. Anything other than two parts
            // gives an empty string.
            var keys = p?.ToString()?.Split('-') ?? new[] { "Key_False", "Key_True" };

            if (keys.Length != 2) return string.Empty;
            var key = (Invert ? keys[0] : keys[1]).Trim();
            
            try
            {
                // When the named property holds an ITranslatable, its translation is returned. An
                // unknown property, or any exception, shows the key name itself.
                var prop = typeof(LocalizationUI).GetProperty(key);
                if (prop != null && prop.GetValue(null) is ITranslatable translatable)
                {
                    return translatable.Translate();
                }
            }
            catch
            {
                return key;
            }

            return key;
        })); 
        
        FuncConverter.Converters.TryAdd("DateTimeFormatConverter", new SimpleConverter((v, p) => {
            if (v is DateTime dt)
            {
                // A non-empty parameter is used as a .NET date format; otherwise "g" gives the
                // short date and time in the current culture. A value that is not a DateTime, a
                // DateTimeOffset included, gives an empty string.
                var format = p?.ToString();
                return format.IsNotEmptyItems() ? dt.ToString(format) : dt.ToString("g");
            }
            return string.Empty;
        }));
        
        FuncConverter.Converters.TryAdd("RecordingIconConverter", new SimpleConverter((v, p) => {
            // A boxed true shows the stop glyph; anything else shows the microphone.
            var isRecording = v is bool val && val;
            return isRecording ? WinUIExtension.ASL_GlyphA.Stop : WinUIExtension.ASL_GlyphR.Microphone;
        }));
        
        FuncConverter.Converters.TryAdd("RecordingTextConverter", new SimpleConverter((v, p) => {
            var isRecording = v is bool val && val;
            // Falls back to the plain words "Stop" and "Start" when the translation comes back
            // empty.
            return isRecording ? "AIVoiceTyping_Stop".Translate().IfEmptyUse("Stop") : "AIVoiceTyping_Start".Translate().IfEmptyUse("Start");
        }));
        
        FuncConverter.Converters.TryAdd("CountToBoolConverter_1", new SimpleConverter((v, p) => {
            // Strings are checked first because a string is also enumerable. ICollection comes
            // before IEnumerable so its Count is used without enumerating. For example, "" and an
            // empty list give false. Any other non-null object, such as 5, gives true, and null
            // gives false.
            if (v is string s) return s.Length >= 1;
            if (v is ICollection c) return c.Count >= 1;
            if (v is IEnumerable en) return en.Cast<object>().Any();
            return v != null;
        }));
        #endregion
    }

    /// <summary>
    /// 翻译成国际化文本
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    internal static string? TranslateText(string str)
    {
        // Wraps the Translate extension so Translate3Converter can substitute the original text
        // when the result is null or empty.
        return str.Translate();
    }
}
