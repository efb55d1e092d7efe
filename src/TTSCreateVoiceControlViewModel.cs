/*
 * Backs the create-voice dialog. The picker fills the sample path, and fills the name when none
 * was typed. TryCreateVoiceAsync then converts the sample to a WAV in the voice-clone folder.
 */
namespace WhisperUI;

/// <summary>Makes a voice of the voice library from an audio sample: its speech as a WAV named after the voice.</summary>
public class TTSCreateVoiceControlViewModel : ViewModelBase
{
    /// <summary>
    /// The sample path and the status both start as null.
    /// </summary>
    string _name = string.Empty, _samplePath, _status;

    public string Name { get => _name; set => Set(nameof(Name), ref _name, value); }

    public string SamplePath { get => _samplePath; set => Set(nameof(SamplePath), ref _samplePath, value); }

    public string Status { get => _status; set => Set(nameof(Status), ref _status, value); }

    public SimpleCommand PickSampleCommand { get; }

    public TTSCreateVoiceControlViewModel()
    {
        // GlobalApp.Initialize prepares the picker before it is shown.
        PickSampleCommand = new SimpleCommand(async _ =>
        {
            var picker = new Windows.Storage.Pickers.FileOpenPicker { SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.MusicLibrary, FileTypeFilter = { "*" } };
            GlobalApp.Initialize(picker);
            var file = await picker.PickSingleFileAsync();
            // A cancelled pick returns null and leaves both fields unchanged.
            if (file != null)
            {
                SamplePath = file.Path;
                // A name the user typed is kept.
                if (Name.IsEmptyItems()) Name = Path.GetFileNameWithoutExtension(file.Path);
            }
        });
    }

    /// <summary>Converts the sample into the voice library; the voice's WAV, or null (Status says why).</summary>
    public async Task<string> TryCreateVoiceAsync()
    {
        // The busy scope lasts until the method returns, including the early return.
        using var busy = MakeBusy();
        if (SamplePath.IsEmptyItems() || !File.Exists(SamplePath))
        {
            Status = "No audio sample chosen.";
            return null;
        }
        // Splitting on invalid file-name characters and joining the parts drops those characters,
        // e.g. "My:Voice?" becomes "MyVoice".
        var name = string.Concat((Name.IfEmptyUse(Path.GetFileNameWithoutExtension(SamplePath))).Split(Path.GetInvalidFileNameChars()));
        var output = await CLIToolBox.ConverToPCMAsync(SamplePath, Path.Combine(FileSystemService.TTSProjectsFolderVoiceClone, name + ".wav"));
        // A successful conversion clears any earlier status.
        Status = output == null ? "The sample is not audio that can be read." : null;
        return output;
    }
}
