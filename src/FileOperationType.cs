/*
 * Three kinds of file operation: moving, copying or renaming a file.
 */
namespace WhisperUI
{
    public enum FileOperationType
    {
        Move,
        Copy,
        Rename
    }
}
