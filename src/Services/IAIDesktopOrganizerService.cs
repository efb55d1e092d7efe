namespace WhisperUI.Services
{
    public interface IAIDesktopOrganizerService
    {
        Task<List<FileOrganizationItem>> ScanFolderAsync(string folderPath, bool includeSubfolders = false);

        Task<string> GenerateOrganizationPlanAsync(
            string folderPath,
            List<FileOrganizationItem> files,
            string userInstruction,
            CancellationToken cancellationToken = default);

        Task<FileOperationResult> ExecuteFileOperationAsync(FileOperation operation);
    }
}
