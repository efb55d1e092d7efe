// The movie detail page (MovieDetailPage.xaml.cs) is not in this build; the converters of the
// Scorpio Player build name its running instance. Delete this file when the page comes in.
namespace WhisperUI;

public partial class MovieDetailPage : Microsoft.UI.Xaml.Controls.Page
{
    public static MovieDetailPage Instance;
}
