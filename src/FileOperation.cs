/*
 * FileOperation describes one planned file action (source, destination, kind, optional new name
 * and category), and FileOperationResult pairs such an operation with a success flag and an error
 * message.
 */
namespace WhisperUI
{
    public class FileOperation
    {
        public string SourcePath { get; set; }
        public string DestinationPath { get; set; }
        public FileOperationType OperationType { get; set; }
        public string NewFileName { get; set; }
        public string Category { get; set; }
    }

    public class FileOperationResult
    {
        public FileOperation Operation { get; set; }
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }
}
