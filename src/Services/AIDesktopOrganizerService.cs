/*
 * Lists the files in a folder, asks a chatbot for a plan to sort them, and carries out move, copy
 * and rename operations on disk. ScanFolderAsync builds one pre-selected FileOrganizationItem per
 * readable file and gives it a category from its extension. GenerateOrganizationPlanAsync turns
 * such a list and an optional instruction into a prompt that asks for a JSON plan, and returns the
 * raw reply text. This class does not parse that reply into FileOperation objects.
 * ExecuteBatchOperationsAsync runs the operations one by one through ExecuteFileOperationAsync,
 * which reports each failure in its result instead of throwing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using bosxixi.Toolkit14;
using Newtonsoft.Json;
using WhisperUI.Services;

namespace WhisperUI.Services
{
    /// <summary>
    /// AI Desktop Organizer service that can scan folders, analyze files,
    /// generate organization plans, and execute file operations (rename, move, copy).
    /// </summary>
    public class AIDesktopOrganizerService : IAIDesktopOrganizerService
    {
        private readonly ICustomEvent customEvent;
        private readonly IChatbotService chatbotService;
        /// <summary>
        /// Holds the history of plan requests and replies for the life of the service. Nothing here
        /// clears it, so repeated plan requests keep adding to it.
        /// </summary>
        private readonly AIConversationHelper conversationHelper;

        public AIDesktopOrganizerService(
            ICustomEvent customEvent,
            IChatbotService chatbotService)
        {
            this.customEvent = customEvent;
            this.chatbotService = chatbotService;
            this.conversationHelper = new AIConversationHelper(
                "Analyze the files and provide organization suggestions.");
        }

        public AIConversationHelper ConversationHelper => conversationHelper;

        /// <summary>
        /// Does all its work synchronously and wraps the list in a completed Task. A null, empty or
        /// missing folder gives an empty list rather than an error.
        /// </summary>
        public Task<List<FileOrganizationItem>> ScanFolderAsync(string folderPath, bool includeSubfolders = false)
        {
            var items = new List<FileOrganizationItem>();

            if (string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath))
            {
                return Task.FromResult(items);
            }

            var searchOption = includeSubfolders
                ? SearchOption.AllDirectories
                : SearchOption.TopDirectoryOnly;

            try
            {
                // AttributesToSkip = 0 keeps hidden and system files, which the default options
                // would skip. IgnoreInaccessible passes over folders that cannot be opened during
                // recursion. With Win32 matching, "*.*" also matches names that have no dot.
                var files = Directory.GetFiles(folderPath, "*.*", new EnumerationOptions
                {
                    RecurseSubdirectories = searchOption == SearchOption.AllDirectories,
                    IgnoreInaccessible = true,
                    MatchType = MatchType.Win32,
                    AttributesToSkip = 0
                });
                foreach (var filePath in files)
                {
                    try
                    {
                        // A file that vanishes or cannot be read after listing is dropped silently
                        // by the empty catch, so the result can have fewer entries than the
                        // listing.
                        var fileInfo = new FileInfo(filePath);
                        // Extension is stored lowercased with its leading dot, and is empty for a
                        // name without one. Every item starts with IsSelected true.
                        var item = new FileOrganizationItem
                        {
                            FileName = fileInfo.Name,
                            FullPath = fileInfo.FullName,
                            Extension = fileInfo.Extension.ToLowerInvariant(),
                            SizeBytes = fileInfo.Length,
                            CreatedDate = fileInfo.CreationTime,
                            ModifiedDate = fileInfo.LastWriteTime,
                            Category = CategorizeByExtension(fileInfo.Extension),
                            IsSelected = true
                        };
                        items.Add(item);
                    }
                    catch
                    {
                        // Skip files that can't be accessed
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Handle permission errors gracefully
            }

            // Sorted by file name with the default string comparer. When subfolders are included,
            // files with the same name from different folders end up next to each other.
            return Task.FromResult(items.OrderBy(f => f.FileName).ToList());
        }

        public async Task<string> GenerateOrganizationPlanAsync(
            string folderPath,
            List<FileOrganizationItem> files,
            string userInstruction,
            CancellationToken cancellationToken = default)
        {
            using var opMetric = customEvent.StartOp("AIDesktopOrganizerService_GenerateOrganizationPlanAsync");

            try
            {
                var filesSummary = new StringBuilder();
                filesSummary.AppendLine($"Folder: {folderPath}");
                filesSummary.AppendLine($"Total files: {files.Count}");
                filesSummary.AppendLine();
                filesSummary.AppendLine("Files:");

                foreach (var file in files)
                {
                    // Writes one line per file with its name, extension, display size, modified
                    // date and the category from the scan, so the model sees the category
                    // CategorizeByExtension chose.
                    filesSummary.AppendLine($"  - {file.FileName} | {file.Extension} | {file.SizeDisplay} | Modified: {file.ModifiedDateDisplay} | Current category: {file.Category}");
                }

                // Asks the model for a JSON object with plan_summary, categories and operations,
                // where each operation has source, destination_folder, operation and reason. The
                // doubled quotes are verbatim-string escapes, and the reply is returned without
                // parsing.
                var systemMessage = @"You are an intelligent desktop/folder organizer assistant. Your job is to analyze files in a folder and suggest how to organize them into a clean, logical folder structure.

RULES:
1. Analyze the file list and suggest category folders (e.g., Documents, Images, Videos, Music, Archives, Code, Spreadsheets, Presentations, etc.)
2. Map each file to a suggested destination subfolder
3. Consider file extensions, names, and modification dates for smart categorization
4. If the user provides specific instructions, follow them
5. Return your plan in the following JSON format:

```json
{
  ""plan_summary"": ""Brief description of the organization plan"",
  ""categories"": [
    {
      ""folder_name"": ""Documents"",
      ""description"": ""Word docs, PDFs, text files"",
      ""file_count"": 5
    }
  ],
  ""operations"": [
    {
      ""source"": ""file.pdf"",
      ""destination_folder"": ""Documents"",
      ""operation"": ""move"",
      ""reason"": ""PDF document""
    }
  ]
}
```

6. Do NOT suggest moving system files, hidden files, or files starting with '.'
7. Keep the original filenames unless the user asks for renaming
8. Create meaningful category names based on file content types
9. If user instruction is empty, use smart defaults based on file types";

                // A null, empty or whitespace instruction is replaced by a default request, so the
                // model always gets an instruction ahead of the file summary.
                var userMessage = $"User instruction: {(string.IsNullOrWhiteSpace(userInstruction) ? "Organize these files into logical categories" : userInstruction)}\n\n{filesSummary}";

                // The message is recorded before sending. If the request throws, the message stays
                // in history with no reply, and no error entry is added.
                conversationHelper.AddMessage("user", userMessage);

                // No attachments are passed, so all file details travel in the message text.
                var response = await chatbotService.SendCompletionAsync(
                    userMessage,
                    systemMessage,
                    null,
                    true);

                // A null or empty reply is not recorded, but it is still returned to the caller
                // unchanged.
                if (response.IsNotEmptyItems())
                {
                    conversationHelper.AddMessage("assistant", response);
                }

                // The null-conditional chain makes the tag "0" when the reply is null.
                opMetric.AddUpdate("response_length", response?.Length.ToString() ?? "0");
                return response;
            }
            catch (Exception ex)
            {
                opMetric.AddUpdate("error", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Catches every exception, so a failing operation gives Success false with the exception
        /// message instead of throwing. For an operation type the switch does not handle, no file
        /// is touched and Success keeps its initial value. Moves and renames write the final path
        /// back into operation.DestinationPath.
        /// </summary>
        public async Task<FileOperationResult> ExecuteFileOperationAsync(FileOperation operation)
        {
            var result = new FileOperationResult { Operation = operation };

            try
            {
                switch (operation.OperationType)
                {
                    case FileOperationType.Move:
                        var destDir = Path.GetDirectoryName(operation.DestinationPath);
                        // Any missing destination folder, including missing parent folders, is
                        // created before the move.
                        if (!Directory.Exists(destDir))
                        {
                            Directory.CreateDirectory(destDir);
                        }

                        // Handle naming conflicts
                        if (File.Exists(operation.DestinationPath))
                        {
                            var dir = Path.GetDirectoryName(operation.DestinationPath);
                            var baseName = Path.GetFileNameWithoutExtension(operation.DestinationPath);
                            var ext = Path.GetExtension(operation.DestinationPath);
                            // Searches with a counter: if "Sorted\report.pdf" exists, it tries
                            // "report (1).pdf", then "report (2).pdf", and so on until a name is
                            // free.
                            int counter = 1;
                            string newPath;
                            do
                            {
                                newPath = Path.Combine(dir, $"{baseName} ({counter}){ext}");
                                counter++;
                            } while (File.Exists(newPath));
                            // The chosen name is stored back on the operation, which the result
                            // also references, so callers can see where the file ended up.
                            operation.DestinationPath = newPath;
                        }

                        File.Move(operation.SourcePath, operation.DestinationPath);
                        result.Success = true;
                        break;

                    case FileOperationType.Copy:
                        var copyDir = Path.GetDirectoryName(operation.DestinationPath);
                        if (!Directory.Exists(copyDir))
                        {
                            Directory.CreateDirectory(copyDir);
                        }
                        // Copy has no rename-on-conflict step. With overwrite false, an existing
                        // destination makes File.Copy throw, and that becomes a failed result.
                        File.Copy(operation.SourcePath, operation.DestinationPath, overwrite: false);
                        result.Success = true;
                        break;

                    case FileOperationType.Rename:
                        var renameDir = Path.GetDirectoryName(operation.SourcePath);
                        // Rename keeps the file in its current folder by combining NewFileName
                        // with that folder. If a file with that name already exists, File.Move
                        // throws.
                        var newFullPath = Path.Combine(renameDir, operation.NewFileName);
                        File.Move(operation.SourcePath, newFullPath);
                        operation.DestinationPath = newFullPath;
                        result.Success = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Runs the operations strictly in order and awaits each one before the next. A failure
        /// does not stop the batch, because each failure is captured in its result.
        /// </summary>
        public async Task<List<FileOperationResult>> ExecuteBatchOperationsAsync(
            List<FileOperation> operations,
            Action<int, int> progressCallback = null,
            CancellationToken cancellationToken = default)
        {
            var results = new List<FileOperationResult>();
            int completed = 0;

            foreach (var operation in operations)
            {
                // Cancellation is checked only before each operation, so an operation already in
                // progress finishes. When cancellation fires, the exception propagates and the
                // results gathered so far are not returned, but files already moved stay moved.
                cancellationToken.ThrowIfCancellationRequested();

                var result = await ExecuteFileOperationAsync(operation);
                results.Add(result);
                completed++;

                // Reports after every operation, whether it succeeded or not. With three
                // operations the callback receives (1, 3), (2, 3) and (3, 3).
                progressCallback?.Invoke(completed, operations.Count);
            }

            return results;
        }

        /// <summary>
        /// Expects an extension with its leading dot, as FileInfo.Extension gives it. Lowercasing
        /// makes the match case-insensitive, so ".JPG" gives "Images". Null, an empty string or any
        /// unlisted extension gives "Other". Each extension appears in only one arm, so ".ts" is
        /// always Videos and ".ai" is always Design.
        /// </summary>
        private string CategorizeByExtension(string extension)
        {
            extension = extension?.ToLowerInvariant() ?? "";

            return extension switch
            {
                ".jpg" or ".jpeg" or ".png" or ".gif" or ".bmp" or ".webp" or ".svg" or ".ico" or ".tiff" or ".tif"
                or ".heic" or ".heif" or ".raw" or ".cr2" or ".nef" => "Images",
                ".mp4" or ".avi" or ".mkv" or ".mov" or ".wmv" or ".flv" or ".webm" or ".m4v" or ".mpg" or ".mpeg"
                or ".3gp" or ".ts" => "Videos",
                ".mp3" or ".wav" or ".flac" or ".aac" or ".ogg" or ".wma" or ".m4a" or ".opus" or ".aiff" => "Music",
                ".doc" or ".docx" or ".odt" or ".rtf" => "Documents",
                ".pdf" => "PDFs",
                ".txt" or ".md" or ".log" or ".csv" or ".json" or ".xml" or ".yaml" or ".yml" => "Text Files",
                ".xls" or ".xlsx" or ".ods" => "Spreadsheets",
                ".ppt" or ".pptx" or ".odp" => "Presentations",
                ".zip" or ".rar" or ".7z" or ".tar" or ".gz" or ".bz2" or ".xz" or ".cab" => "Archives",
                ".exe" or ".msi" or ".msix" or ".appx" => "Installers",
                ".cs" or ".js" or ".py" or ".java" or ".cpp" or ".c" or ".h" or ".html" or ".css" or ".php"
                or ".rb" or ".go" or ".rs" or ".swift" or ".kt" => "Code",
                ".sln" or ".csproj" or ".vcxproj" or ".proj" => "Projects",
                ".iso" or ".img" or ".vhd" or ".vhdx" => "Disk Images",
                ".psd" or ".ai" or ".sketch" or ".fig" or ".xd" => "Design",
                ".ttf" or ".otf" or ".woff" or ".woff2" => "Fonts",
                ".bat" or ".cmd" or ".ps1" or ".sh" or ".bash" => "Scripts",
                ".dll" or ".lib" or ".so" or ".dylib" => "Libraries",
                ".db" or ".sqlite" or ".mdb" or ".accdb" or ".sql" => "Databases",
                ".torrent" or ".nzb" => "Downloads",
                ".lnk" or ".url" => "Shortcuts",
                _ => "Other"
            };
        }
    }
}
