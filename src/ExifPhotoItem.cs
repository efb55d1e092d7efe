using bosxixi.Toolkit14;

namespace WhisperUI
{
    // One photo card in the batch list.
    public class ExifPhotoItem : ViewModelBase
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }

        // Short human summary of the photo's metadata.
        private string _metadataSummary;
        public string MetadataSummary {
            get => _metadataSummary;
            set => Set(nameof(MetadataSummary), ref _metadataSummary, value);
        }

        // True when the photo carries GPS coordinates.
        private bool _hasGps = false;
        public bool HasGps {
            get => _hasGps;
            set => Set(nameof(HasGps), ref _hasGps, value);
        }

        // Glyph for status: pending / cleaned / skipped / failed.
        private string _statusGlyph;
        public string StatusGlyph {
            get => _statusGlyph;
            set => Set(nameof(StatusGlyph), ref _statusGlyph, value);
        }

        // Tint for the status glyph.
        private string _statusColorHex = "#9E9E9E";
        public string StatusColorHex {
            get => _statusColorHex;
            set => Set(nameof(StatusColorHex), ref _statusColorHex, value);
        }
    }
}
