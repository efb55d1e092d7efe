/*
 * Pairs a picked StorageFile with a FileInfo for the same path and exposes the file's name for
 * display.
 */
namespace WhisperUI;

/// <summary>A document attached to the chat.</summary>
public class DocumentFileViewModel : ViewModelBase
{
    public DocumentFileViewModel(StorageFile file)
    {
        WinRTFile = file;
        File = new FileInfo(file.Path);
    }

    public StorageFile WinRTFile { get; }

    public FileInfo File { get; }

    public string Name => File.Name;
}
