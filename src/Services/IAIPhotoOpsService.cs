using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace WhisperUI.Services
{
	/// <summary>
	/// Edits images by an instruction through the remote PhotoOps service.
	/// </summary>
	public interface IAIPhotoOpsService
	{
		AIConversationHelper ConversationHelper { get; }

		Task<string> ProcessImageAsync(string imageFilePath, string userPrompt);

		Task<PhotoOpsResult> ProcessImagesAsync(List<string> imageFilePaths, string userPrompt, string sessionId = null, CancellationToken cancellationToken = default);
	}

	/// <summary>
	/// The outcome of one PhotoOps call: on success the output files, otherwise the error in Message.
	/// </summary>
	public class PhotoOpsResult
	{
		public bool Success { get; set; }
		public string SessionId { get; set; }
		public string Message { get; set; }
		public List<PhotoOpsOutputFile> OutputFiles { get; set; }
	}

	/// <summary>
	/// One output image, written to a temp file and kept in memory.
	/// </summary>
	public class PhotoOpsOutputFile
	{
		public string FilePath { get; set; }
		public string FileName { get; set; }
		public string ContentType { get; set; }
		public long Size { get; set; }
		public byte[] Bytes { get; set; }
	}
}
