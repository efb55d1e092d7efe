/*
 * Holds one file row for an organization view. The file metadata and suggested folder are plain
 * auto-properties. IsSelected and Status are routed through the inherited Set helper. SizeDisplay
 * and ModifiedDateDisplay derive readable text from SizeBytes and ModifiedDate on every read.
 */
using System;
using Windows.Storage;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using bosxixi.Toolkit14;
using Newtonsoft.Json;

namespace WhisperUI
{
    public class FileOrganizationItem : ViewModelBase
    {
        public string FileName { get; set; }
        public string FullPath { get; set; }
        public string Extension { get; set; }
        public long SizeBytes { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string Category { get; set; }
        public string SuggestedFolder { get; set; }

        /// <summary>
        /// New items start selected.
        /// </summary>
        private bool _isSelected = true;
        public bool IsSelected
        {
            get => _isSelected;
            set => Set(nameof(IsSelected), ref _isSelected, value);
        }

        public string SizeDisplay
        {
            get
            {
                // Thresholds use 1024-based units, so 1536 bytes gives "1.5 KB" and 3221225472
                // gives "3.00 GB". Negative sizes fall into this bytes branch.
                if (SizeBytes < 1024) return $"{SizeBytes} B";
                if (SizeBytes < 1024 * 1024) return $"{SizeBytes / 1024.0:F1} KB";
                if (SizeBytes < 1024 * 1024 * 1024) return $"{SizeBytes / (1024.0 * 1024):F1} MB";
                return $"{SizeBytes / (1024.0 * 1024 * 1024):F2} GB";
            }
        }

        /// <summary>
        /// Uses a 24-hour clock with minute precision and no seconds.
        /// </summary>
        public string ModifiedDateDisplay => ModifiedDate.ToString("yyyy-MM-dd HH:mm");

        /// <summary>
        /// Stays "Pending" until some caller assigns another value.
        /// </summary>
        private string _status = "Pending";
        public string Status
        {
            get => _status;
            set => Set(nameof(Status), ref _status, value);
        }
    }
}
