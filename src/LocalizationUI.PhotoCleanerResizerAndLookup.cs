/*
 * Adds labels for the privacy photo cleaner and the batch image resizer to LocalizationUI, and
 * holds the lookup that collects every label in the class. Each property getter builds a new
 * Translatable on every read. It pairs a key with English text, and numbered braces in that text
 * mark values a caller fills in. GetAllTranslatables scans the class's public static ITranslatable
 * properties once, including those declared in its other partial declarations, and caches the
 * result sorted by key.
 */
using System.Reflection;
using bosxixi.Toolkit14;
using static bosxixi.Toolkit14.SetttingsGroup;
namespace WhisperUI;

public static partial class LocalizationUI
{
    /// <summary>
    /// Guards the first build of the cache, so two threads calling GetAllTranslatables at the same
    /// moment do not both run the reflection scan.
    /// </summary>
    private static readonly object _cacheLock = new object();
    /// <summary>
    /// Stays null until the first GetAllTranslatables call completes. After that it holds the
    /// single sorted array that every later call returns, and nothing in this file clears it.
    /// </summary>
    private static Translatable[]? _cachedTranslatables;

    /// <summary>
    /// Static property with no backing field: each read runs the initializer again, so two reads
    /// give two distinct Translatable objects with equal contents.
    /// </summary>
    public static ITranslatable PrivacyPhotoCleaner_HeroSubtitle => new Translatable
    {
        Key = "PrivacyPhotoCleaner_HeroSubtitle",
        DisplayName = "Photos can contain hidden GPS location, device details and timestamps. Clean them before sharing."
    };

    /// <summary>
    /// One placeholder, {0}. If the text is formatted with 2, it reads "2 photo(s) reveal your
    /// exact location", and the (s) suffix covers singular and plural alike.
    /// </summary>
    public static ITranslatable PrivacyPhotoCleaner_HeroGps => new Translatable
    {
        Key = "PrivacyPhotoCleaner_HeroGps",
        DisplayName = "{0} photo(s) reveal your exact location"
    };

    public static ITranslatable PrivacyPhotoCleaner_HeroDevice => new Translatable
    {
        Key = "PrivacyPhotoCleaner_HeroDevice",
        DisplayName = "{0} photo(s) reveal device details"
    };

    public static ITranslatable PrivacyPhotoCleaner_HeroClean => new Translatable
    {
        Key = "PrivacyPhotoCleaner_HeroClean",
        DisplayName = "All photos look safe to share"
    };

    public static ITranslatable PrivacyPhotoCleaner_CountGps => new Translatable
    {
        Key = "PrivacyPhotoCleaner_CountGps",
        DisplayName = "Location"
    };

    public static ITranslatable PrivacyPhotoCleaner_CountDevice => new Translatable
    {
        Key = "PrivacyPhotoCleaner_CountDevice",
        DisplayName = "Device info"
    };

    public static ITranslatable PrivacyPhotoCleaner_CountClean => new Translatable
    {
        Key = "PrivacyPhotoCleaner_CountClean",
        DisplayName = "Safe"
    };

    public static ITranslatable PrivacyPhotoCleaner_LeakGps => new Translatable
    {
        Key = "PrivacyPhotoCleaner_LeakGps",
        DisplayName = "Reveals GPS location"
    };

    /// <summary>
    /// One placeholder, {0}, holding the device text shown after the colon.
    /// </summary>
    public static ITranslatable PrivacyPhotoCleaner_LeakDevice => new Translatable
    {
        Key = "PrivacyPhotoCleaner_LeakDevice",
        DisplayName = "Device: {0}"
    };

    public static ITranslatable PrivacyPhotoCleaner_NoRisk => new Translatable
    {
        Key = "PrivacyPhotoCleaner_NoRisk",
        DisplayName = "No personal data found"
    };

    public static ITranslatable PrivacyPhotoCleaner_RiskHigh => new Translatable
    {
        Key = "PrivacyPhotoCleaner_RiskHigh",
        DisplayName = "HIGH RISK"
    };

    public static ITranslatable PrivacyPhotoCleaner_RiskMedium => new Translatable
    {
        Key = "PrivacyPhotoCleaner_RiskMedium",
        DisplayName = "MEDIUM"
    };

    public static ITranslatable PrivacyPhotoCleaner_RiskNone => new Translatable
    {
        Key = "PrivacyPhotoCleaner_RiskNone",
        DisplayName = "SAFE"
    };

    public static ITranslatable PrivacyPhotoCleaner_Cleaning => new Translatable
    {
        Key = "PrivacyPhotoCleaner_Cleaning",
        DisplayName = "Creating share-safe copies..."
    };

    public static ITranslatable PrivacyPhotoCleaner_Cleaned => new Translatable
    {
        Key = "PrivacyPhotoCleaner_Cleaned",
        DisplayName = "CLEANED"
    };

    public static ITranslatable PrivacyPhotoCleaner_Failed => new Translatable
    {
        Key = "PrivacyPhotoCleaner_Failed",
        DisplayName = "FAILED"
    };

    public static ITranslatable PrivacyPhotoCleaner_SavedAs => new Translatable
    {
        Key = "PrivacyPhotoCleaner_SavedAs",
        DisplayName = "Saved to Cleaned folder as {0}"
    };

    /// <summary>
    /// Two placeholders, filled in order. With 4 and 1 the text reads "Done — 4 share-safe cop(ies)
    /// created in the Cleaned folder, 1 failed". Passing it to string.Format with only one argument
    /// throws a FormatException, because {1} has no value.
    /// </summary>
    public static ITranslatable PrivacyPhotoCleaner_CleanDone => new Translatable
    {
        Key = "PrivacyPhotoCleaner_CleanDone",
        DisplayName = "Done — {0} share-safe cop(ies) created in the Cleaned folder, {1} failed"
    };

    /// <summary>
    /// The resizer entries happen to be declared in name order. GetAllTranslatables sorts by key
    /// anyway, so declaration order does not change its output.
    /// </summary>
    public static ITranslatable AIBatchImageResizer_AddImages => new Translatable
    {
        Key = "AIBatchImageResizer_AddImages",
        DisplayName = "Add Images"
    };

    public static ITranslatable AIBatchImageResizer_ByMaxDimension => new Translatable
    {
        Key = "AIBatchImageResizer_ByMaxDimension",
        DisplayName = "Max dimension"
    };

    public static ITranslatable AIBatchImageResizer_ByPercentage => new Translatable
    {
        Key = "AIBatchImageResizer_ByPercentage",
        DisplayName = "Percentage"
    };

    public static ITranslatable AIBatchImageResizer_ByPixels => new Translatable
    {
        Key = "AIBatchImageResizer_ByPixels",
        DisplayName = "Exact pixels"
    };

    /// <summary>
    /// "Cancel" also appears under several other keys in this class. Each page has its own key, so
    /// one page's translation can differ from another's.
    /// </summary>
    public static ITranslatable AIBatchImageResizer_Cancel => new Translatable
    {
        Key = "AIBatchImageResizer_Cancel",
        DisplayName = "Cancel"
    };

    public static ITranslatable AIBatchImageResizer_ClearAll => new Translatable
    {
        Key = "AIBatchImageResizer_ClearAll",
        DisplayName = "Clear All"
    };

    public static ITranslatable AIBatchImageResizer_DragDropHint => new Translatable
    {
        Key = "AIBatchImageResizer_DragDropHint",
        DisplayName = "Drag and drop images here, or click Add Images"
    };

    public static ITranslatable AIBatchImageResizer_Height => new Translatable
    {
        Key = "AIBatchImageResizer_Height",
        DisplayName = "Height"
    };

    public static ITranslatable AIBatchImageResizer_MaintainAspectRatio => new Translatable
    {
        Key = "AIBatchImageResizer_MaintainAspectRatio",
        DisplayName = "Maintain aspect ratio"
    };

    public static ITranslatable AIBatchImageResizer_MaxDimension => new Translatable
    {
        Key = "AIBatchImageResizer_MaxDimension",
        DisplayName = "Max dimension (px)"
    };

    public static ITranslatable AIBatchImageResizer_OutputFolder => new Translatable
    {
        Key = "AIBatchImageResizer_OutputFolder",
        DisplayName = "Output folder"
    };

    public static ITranslatable AIBatchImageResizer_OutputFormat => new Translatable
    {
        Key = "AIBatchImageResizer_OutputFormat",
        DisplayName = "Output format"
    };

    public static ITranslatable AIBatchImageResizer_Quality => new Translatable
    {
        Key = "AIBatchImageResizer_Quality",
        DisplayName = "Quality"
    };

    public static ITranslatable AIBatchImageResizer_ResizeAll => new Translatable
    {
        Key = "AIBatchImageResizer_ResizeAll",
        DisplayName = "Resize All"
    };

    public static ITranslatable AIBatchImageResizer_ScalePercent => new Translatable
    {
        Key = "AIBatchImageResizer_ScalePercent",
        DisplayName = "Scale (%)"
    };

    public static ITranslatable AIBatchImageResizer_SupportedFormats => new Translatable
    {
        Key = "AIBatchImageResizer_SupportedFormats",
        DisplayName = "Supports JPG, PNG, BMP, TIFF, WebP"
    };

    public static ITranslatable AIBatchImageResizer_Title => new Translatable
    {
        Key = "AIBatchImageResizer_Title",
        DisplayName = "AI Batch Image Resizer"
    };

    public static ITranslatable AIBatchImageResizer_Width => new Translatable
    {
        Key = "AIBatchImageResizer_Width",
        DisplayName = "Width"
    };

    /// <summary>
    /// Returns the value of every ITranslatable property in LocalizationUI as one array sorted by
    /// Key. The array is built on the first call and reused on every call after that.
    /// </summary>
    public static Translatable[] GetAllTranslatables()
    {
        // Fast path without the lock: once the cache is set, callers return here without waiting.
        if (_cachedTranslatables is not null)
        {
            return _cachedTranslatables;
        }

        lock (_cacheLock)
        {
            // Second check inside the lock. A thread that waited while another thread built the
            // cache returns that result instead of scanning again.
            if (_cachedTranslatables is not null)
            {
                return _cachedTranslatables;
            }

            // GetProperties sees every partial declaration of LocalizationUI, so labels from the
            // agent, photo tools and meeting notes files are included. Private and instance
            // members are not returned.
            var props = typeof(LocalizationUI).GetProperties(BindingFlags.Public | BindingFlags.Static);
            var translatables = new List<Translatable>();
            foreach (var prop in props)
            {
                // The type must match exactly. A property declared as Translatable, or as any type
                // other than ITranslatable, is skipped.
                if (prop.PropertyType == typeof(ITranslatable))
                {
                    // A getter that throws is ignored. That one label is left out of the array,
                    // and the rest of the call goes on.
                    try
                    {
                        // Only values whose runtime type is Translatable are kept. A null, or an
                        // ITranslatable of another class, is dropped.
                        if (prop.GetValue(null) is Translatable t)
                        {
                            translatables.Add(t);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // Sorted by Key with the default string comparer, so, for example,
            // AIBatchImageResizer_AddImages comes before PrivacyPhotoCleaner_AddPhotos. Duplicate
            // keys would both be kept, because nothing here removes them.
            _cachedTranslatables = translatables.OrderBy(p => p.Key).ToArray();
            // The array is shared, not copied: a caller that changes the array or one of its
            // elements changes what every later call returns.
            return _cachedTranslatables;
        }
    }
}
