/*
 * Sends one or more local images plus an instruction to a remote editing endpoint and turns
 * whatever comes back into temporary files. ProcessImagesAsync checks the inputs and stores each
 * image's bytes in a cache under a session-scoped key. It then saves a JSON list of those keys
 * through a finder store under a key built from the same session ID, and posts only the prompt and
 * session ID. The response is routed by content type to zip extraction, a single-image save or
 * JSON handling, and a JSON completion status can trigger FetchOutputImagesAsync. Every call
 * appends to the shared conversation log, and the one HttpClient and its authorization header are
 * reused across calls.
 */
using bosxixi.Toolkit14;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace WhisperUI.Services
{
	public class AIPhotoOpsService : IAIPhotoOpsService
	{
		private static string API_ENDPOINT => AppGlobalSettings.PhotoOpsServiceUrl.TrimEnd('/') + "/api/PhotoOps/Generate";
		/// <summary>
		/// Used only by FetchOutputImagesAsync, with the session ID appended as a query parameter.
		/// </summary>
		private static string API_GET_IMAGES_ENDPOINT => AppGlobalSettings.PhotoOpsServiceUrl.TrimEnd('/') + "/api/PhotoOps/GetImages";

		readonly ICustomEvent customEvent;
        private readonly AIConversationHelper conversationHelper;
		private readonly HttpClient httpClient;

		public AIPhotoOpsService(ICustomEvent customEvent)
		{
			this.customEvent = customEvent;

            // The helper lives as long as the service, so user, assistant and system messages from
            // every call accumulate in one log.
            conversationHelper = new AIConversationHelper("Process the image according to the user's request.");
			httpClient = new HttpClient();
            // The 10 minute timeout covers both the generate POST and the later GetImages request,
            // since both go through this client.
            httpClient.Timeout = TimeSpan.FromMinutes(10); // Longer timeout for image processing
		}

        public AIConversationHelper ConversationHelper => conversationHelper;

		/// <summary>
		/// Wraps the multi-file path for one image and returns only the first output path, so a zip
		/// of three images yields just the first extracted file. ProcessImagesAsync reports
		/// failures through the result, so they are turned back into an exception here, with a
		/// generic message when none is set.
		/// </summary>
		public async Task<string> ProcessImageAsync(string imageFilePath, string userPrompt)
		{
			var result = await ProcessImagesAsync(new List<string> { imageFilePath }, userPrompt);
			if (result.Success && result.OutputFiles.Count > 0)
			{
				return result.OutputFiles[0].FilePath;
			}
			throw new InvalidOperationException(result.Message ?? "Image processing failed");
		}

		/// <summary>
		/// Every exception, including validation failures and cancellation, is caught and returned
		/// as a result with Success false rather than thrown. When sessionId is null, a
		/// 32-character hex GUID is generated.
		/// </summary>
		public async Task<PhotoOpsResult> ProcessImagesAsync(List<string> imageFilePaths, string userPrompt, string sessionId = null, CancellationToken cancellationToken = default)
		{
            // The using declaration disposes the op when the method returns, on both the success
            // path and the error path.
            using var op = customEvent.StartOp(nameof(AIPhotoOpsService) + "_" + nameof(ProcessImagesAsync));

			
			try
			{
				// Validate inputs
				if (imageFilePaths == null || imageFilePaths.Count == 0 || userPrompt.IsEmptyItems())
				{
					throw new ArgumentException("At least one image file path and user prompt are required");
				}

				// All paths are checked before any upload, so a missing file is reported before
				// any bytes leave the machine.
				foreach (var imagePath in imageFilePaths)
				{
					if (!File.Exists(imagePath))
					{
						throw new FileNotFoundException("Image file not found: " + imagePath);
					}
				}

				op.AddUpdate("user_prompt", userPrompt);
				op.AddUpdate("image_count", imageFilePaths.Count.ToString());
                
				// Logged before any remote work, so a failed call leaves this user entry followed
				// by a system error entry.
				conversationHelper.AddMessage("user", userPrompt);

				// Generate unique session ID for this processing request
				sessionId ??= Guid.NewGuid().ToString("N");

				// Create GCPGlobalCache instance
				var cache = new GCPGlobalCache();

				// Create FinderServiceX instance
				var finder = MoviesFinder.FinderServiceX.Create();

				// Create metadata structure to pass to the API
				var filesMetadata = new PhotoOpsFilesMetadata
				{
					Files = new List<PhotoOpsFileMetadataItem>()
				};

				// Save each input file bytes to cache with unique keys and add to metadata
				foreach (var imagePath in imageFilePaths)
				{
					// Each input is read whole into memory before it is stored.
					var imageBytes = await File.ReadAllBytesAsync(imagePath);
					var imageFileName = Path.GetFileName(imagePath);
					// The GUID suffix gives every input its own key even when two inputs share a
					// file name, while the session ID ties all the keys to one request.
					var cacheKey = $"IXREVIK_PhotoOps_FILE_{sessionId}_{Guid.NewGuid():N}";

					// Store file bytes in GCP Cache (1 day expiry)
					await cache.SetValueAsync(cacheKey, imageBytes, TimeSpan.FromDays(1));

					// Add file metadata
					filesMetadata.Files.Add(new PhotoOpsFileMetadataItem
					{
						CacheKey = cacheKey,
						FileName = imageFileName
					});

					// Files.Count is read after the Add, so the log entries are numbered from 1.
					op.AddUpdate("input_file_" + filesMetadata.Files.Count, imageFileName + " (" + imageBytes.Length + " bytes) -> " + cacheKey);

					// Clear the bytes from memory
					imageBytes = null;
				}

				// Save FilesMetadata via FinderServiceX
				var metadataKey = "IXREVIK_PhotoOps_MetadataINPUT_" + sessionId;
				// The request body carries only the prompt and session ID, so the inputs are
				// linked to the request only through keys built from that session ID.
				await finder.SetValueAsync(metadataKey, filesMetadata.ToJSONString());

				op.AddUpdate("session_id", sessionId);
				op.AddUpdate("metadata_key", metadataKey);

				// Create request payload
				var request = new PhotoOpsRequest
				{
					Prompt = userPrompt,
					SessionId = sessionId
				};

				// Get API token
				string token = await IxreVikApiTokenService.GetApiTokenAsync();

				// An empty token stops the call before any HTTP request, but after the inputs have
				// already been stored.
				if (string.IsNullOrEmpty(token))
				{
					throw new InvalidOperationException("Failed to obtain API token for PhotoOps service");
				}

				// This is set on the client's default headers, so FetchOutputImagesAsync sends it
				// too without setting its own.
				httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

				op.AddUpdate("token_obtained", "true");

				// Create request
				var requestJson = JsonSerializer.Serialize(request);
				var httpRequest = new StringContent(requestJson, Encoding.UTF8, "application/json");


				// Cancellation is checked here and during the POST; the uploads above complete
				// before this check.
				cancellationToken.ThrowIfCancellationRequested();

				// Make API call
				var response = await httpClient.PostAsync(API_ENDPOINT, httpRequest, cancellationToken);

				// Check content type to determine if it's a file download
				var contentType = response.Content.Headers.ContentType?.MediaType ?? "";

				op.AddUpdate("response_status", response.StatusCode.ToString());
				op.AddUpdate("response_content_type", contentType);

				// The error body goes into the exception message, which ends up in result.Message
				// and the conversation log.
				if (!response.IsSuccessStatusCode)
				{
					var errorContent = await response.Content.ReadAsStringAsync();
					throw new HttpRequestException($"API error ({response.StatusCode}): {errorContent}");
				}

				// Create result with list of output files
				var result = new PhotoOpsResult
				{
					Success = true,
					SessionId = sessionId,
					OutputFiles = new List<PhotoOpsOutputFile>()
				};

				// Try to get suggested filename from Content-Disposition header
				var contentDisposition = response.Content.Headers.ContentDisposition;
				// Quotes are trimmed and any path is reduced to a bare name; with no header,
				// GetOutputFileName(null) returns "", so the branches below fall back to generated
				// names.
				var suggestedFileName = GetOutputFileName(contentDisposition?.FileName?.Trim('"'));

				// A zip is recognised by content type or by a .zip suggested name, so a zip served
				// as a generic binary type still lands here; this test runs before the image/
				// check.
				if (contentType.Contains("zip") || suggestedFileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
				{
					// Handle zip file response - extract all images from zip
					var zipBytes = await response.Content.ReadAsByteArrayAsync();
					// One folder per session and second, named
					// PhotoOps_{sessionId}_{yyyyMMddHHmmss}, keeps extracted entries apart from
					// other runs.
					var extractDir = Path.Combine(Path.GetTempPath(), $"PhotoOps_{sessionId}_{DateTime.Now:yyyyMMddHHmmss}");
					Directory.CreateDirectory(extractDir);

					// Save and extract zip
					var zipPath = Path.Combine(Path.GetTempPath(), suggestedFileName.IsNotEmptyItems() ? suggestedFileName : $"output_{sessionId}.zip");
					await File.WriteAllBytesAsync(zipPath, zipBytes);

					using (var archive = ZipFile.OpenRead(zipPath))
					{
						foreach (var entry in archive.Entries)
						{
							// Entries whose name reduces to empty, "." or ".." are skipped.
							// Entries in different folders with the same name extract to the same
							// path, and overwrite: true lets the later one replace the earlier.
							var entryName = GetOutputFileName(entry.Name);
							// Length > 0 also skips zero-byte files, not only directory entries.
							if (entry.Length > 0 && entryName.IsNotEmptyItems()) // Skip directory entries
							{
								var entryPath = Path.Combine(extractDir, entryName);
								entry.ExtractToFile(entryPath, overwrite: true);

								// Read bytes into memory
								var entryBytes = await File.ReadAllBytesAsync(entryPath);
								// Zip entries carry no MIME type, so it is inferred from the
								// extension, and an unknown extension becomes image/png.
								var entryContentType = GetContentTypeFromExtension(Path.GetExtension(entryName));

								result.OutputFiles.Add(new PhotoOpsOutputFile
								{
									FilePath = entryPath,
									FileName = entryName,
									ContentType = entryContentType,
									Size = entryBytes.Length,
									Bytes = entryBytes
								});
							}
						}
					}

					// Clean up zip file
					try { File.Delete(zipPath); } catch { }

					op.AddUpdate("output_type", "zip");
					op.AddUpdate("output_count", result.OutputFiles.Count.ToString());
					result.Message = $"Extracted {result.OutputFiles.Count} file(s) from zip";
				}
				else if (contentType.StartsWith("image/"))
				{
					// Handle single image response
					var imageBytes = await response.Content.ReadAsByteArrayAsync();
					// MediaType holds no parameters, so an exact match like image/jpeg works. The
					// extension is used only when no suggested name exists.
					var extension = GetExtensionFromContentType(contentType);
					// For image/jpeg saved at 14:03:07, the fallback name ends in 140307.jpg, so
					// two responses in the same second share a path.
					var outputFileName = suggestedFileName.IsNotEmptyItems() ? suggestedFileName : $"processed_{DateTime.Now:yyyyMMddHHmmss}{extension}";
					var outputPath = Path.Combine(Path.GetTempPath(), outputFileName);

					await File.WriteAllBytesAsync(outputPath, imageBytes);

					result.OutputFiles.Add(new PhotoOpsOutputFile
					{
						FilePath = outputPath,
						FileName = outputFileName,
						ContentType = contentType,
						Size = imageBytes.Length,
						Bytes = imageBytes
					});

					op.AddUpdate("output_type", "single_image");
					op.AddUpdate("output_size", imageBytes.Length.ToString());
					result.Message = $"Image processed successfully";
				}
				else if (contentType.Contains("json"))
				{
					// JSON response with multiple files
					var jsonContent = await response.Content.ReadAsStringAsync();
					// Case-insensitive matching lets camelCase JSON fields bind to these
					// PascalCase properties.
					var multiResponse = JsonSerializer.Deserialize<PhotoOpsMultiResponse>(jsonContent, new JsonSerializerOptions
					{
						PropertyNameCaseInsensitive = true
					});

					// A non-empty Files list takes priority over Status and OutputCount.
					if (multiResponse?.Files != null && multiResponse.Files.Count > 0)
					{
						foreach (var file in multiResponse.Files)
						{
							byte[] fileBytes = null;

							// Check if file content is base64 encoded or cache key
							if (file.Base64Content.IsNotEmptyItems())
							{
								// Base64 wins when both fields are set. Invalid base64 throws
								// FormatException, which the outer catch turns into a failed
								// result for the whole call.
								fileBytes = Convert.FromBase64String(file.Base64Content);
							}
							else if (file.CacheKey.IsNotEmptyItems())
							{
								// Fetch from cache
								fileBytes = await cache.GetValueAsync(file.CacheKey);
							}

							// Entries with no usable content are skipped without error, so the
							// output count can be lower than the number of entries.
							if (fileBytes != null && fileBytes.Length > 0)
							{
								var fileName = GetOutputFileName(file.FileName);
								// The fallback number counts outputs saved so far. If the first
								// entry is skipped and the second has no name and image/webp, it
								// becomes output_1.webp.
								var outputFileName = fileName.IsNotEmptyItems() ? fileName : $"output_{result.OutputFiles.Count + 1}{GetExtensionFromContentType(file.ContentType)}";
								var outputPath = Path.Combine(Path.GetTempPath(), outputFileName);

								await File.WriteAllBytesAsync(outputPath, fileBytes);

								// A missing ContentType is recorded as image/png.
								result.OutputFiles.Add(new PhotoOpsOutputFile
								{
									FilePath = outputPath,
									FileName = outputFileName,
									ContentType = file.ContentType ?? "image/png",
									Size = fileBytes.Length,
									Bytes = fileBytes
								});
							}

							fileBytes = null;
						}

						op.AddUpdate("output_type", "multi_json");
						op.AddUpdate("output_count", result.OutputFiles.Count.ToString());
						result.Message = $"Processed {result.OutputFiles.Count} output file(s)";
					}
					else if (multiResponse?.Status == "completed" && multiResponse?.OutputCount > 0)
					{
						// API indicates files ready - retrieve them
						result = await FetchOutputImagesAsync(sessionId, op);
					}
					else
					{
						// Reached when Files is empty and the status is not completed or
						// OutputCount is zero; the raw JSON goes into the message.
						throw new InvalidOperationException("Unexpected JSON response: " + jsonContent);
					}
				}
				else
				{
					// This covers, for example, text/plain, or an empty string when the response
					// has no Content-Type header.
					throw new InvalidOperationException("Unexpected content type: " + contentType);
				}
				

				// The assistant entry is the summary message, not image data.
				conversationHelper.AddMessage("assistant", result.Message);

				op.AddUpdate("total_outputs", result.OutputFiles.Count.ToString());

				return result;
			}
			catch (Exception ex)
			{
                op.AddUpdate("error", ex.Message);
                conversationHelper.AddMessage("system", "Processing error: " + ex.Message);

				ex.TrackError();

				// OutputFiles is left unset; ProcessImageAsync reads it only after Success is
				// true, relying on && to short-circuit.
				return new PhotoOpsResult
				{
					Success = false,
					SessionId = sessionId,
					Message = ex.Message
				};
			}
		}

		/// <summary>
		/// Fetches output images from the API for a given session
		/// </summary>
		private async Task<PhotoOpsResult> FetchOutputImagesAsync(string sessionId, dynamic op)
		{
			var cache = new GCPGlobalCache();
			var getImagesUrl = API_GET_IMAGES_ENDPOINT + "?sessionId=" + Uri.EscapeDataString(sessionId);

			// Relies on the Authorization header that ProcessImagesAsync placed on the shared
			// client, so this must run only after that.
			var response = await httpClient.GetAsync(getImagesUrl);

			if (!response.IsSuccessStatusCode)
			{
				var errorContent = await response.Content.ReadAsStringAsync();
				throw new HttpRequestException($"GetImages API error ({response.StatusCode}): {errorContent}");
			}

			var jsonContent = await response.Content.ReadAsStringAsync();
			var multiResponse = JsonSerializer.Deserialize<PhotoOpsMultiResponse>(jsonContent, new JsonSerializerOptions
			{
				PropertyNameCaseInsensitive = true
			});

			var result = new PhotoOpsResult
			{
				Success = true,
				SessionId = sessionId,
				OutputFiles = new List<PhotoOpsOutputFile>()
			};

			// Unlike the JSON branch of the caller, a missing or empty Files list here yields
			// Success with zero outputs instead of an error.
			if (multiResponse?.Files != null)
			{
				foreach (var file in multiResponse.Files)
				{
					byte[] fileBytes = null;

					// Check if file content is base64 encoded or cache key
					if (file.Base64Content.IsNotEmptyItems())
					{
						fileBytes = Convert.FromBase64String(file.Base64Content);
					}
					else if (file.CacheKey.IsNotEmptyItems())
					{
						// Fetch from cache
						fileBytes = await cache.GetValueAsync(file.CacheKey);
					}

					if (fileBytes != null && fileBytes.Length > 0)
					{
						var fileName = GetOutputFileName(file.FileName);
						var outputFileName = fileName.IsNotEmptyItems() ? fileName : $"output_{result.OutputFiles.Count + 1}{GetExtensionFromContentType(file.ContentType)}";
						var outputPath = Path.Combine(Path.GetTempPath(), outputFileName);

						await File.WriteAllBytesAsync(outputPath, fileBytes);

						result.OutputFiles.Add(new PhotoOpsOutputFile
						{
							FilePath = outputPath,
							FileName = outputFileName,
							ContentType = file.ContentType ?? "image/png",
							Size = fileBytes.Length,
							Bytes = fileBytes
						});
					}

					fileBytes = null;
				}
			}

			result.Message = $"Retrieved {result.OutputFiles.Count} output file(s)";
			// op is dynamic, so AddUpdate is bound at run time.
			op.AddUpdate("fetched_outputs", result.OutputFiles.Count.ToString());

			return result;
		}

		private static string GetOutputFileName(string name)
		{
			// Backslashes become slashes and only the last segment is kept, so both path styles
			// reduce to a bare name: "out\\sub/a.png" gives "a.png", and null gives "".
			var fileName = Path.GetFileName((name ?? "").Replace('\\', '/').Split('/').Last());
			// Rejecting "." and ".." keeps Path.Combine with the temp path from pointing at the
			// temp folder or its parent; an empty result makes callers use generated names.
			return fileName == "." || fileName == ".." ? "" : fileName;
		}

		private static string GetExtensionFromContentType(string contentType)
		{
			// Matching is exact and case-sensitive; any other value, including null, maps to .png.
			return contentType switch
			{
				"image/jpeg" => ".jpg",
				"image/png" => ".png",
				"image/gif" => ".gif",
				"image/webp" => ".webp",
				"image/bmp" => ".bmp",
				_ => ".png"
			};
		}

		private static string GetContentTypeFromExtension(string extension)
		{
			// ToLowerInvariant makes ".JPG" match, and a null extension falls through to
			// image/png.
			return extension?.ToLowerInvariant() switch
			{
				".jpg" or ".jpeg" => "image/jpeg",
				".png" => "image/png",
				".gif" => "image/gif",
				".webp" => "image/webp",
				".bmp" => "image/bmp",
				_ => "image/png"
			};
		}

		/// <summary>
		/// Serialized with default options, so the JSON property names are Prompt and SessionId as
		/// written.
		/// </summary>
		private class PhotoOpsRequest
		{
			public string Prompt { get; set; }
			public string SessionId { get; set; }
		}

		/// <summary>
		/// Metadata structure for FilesMetadata JSON sent to the API
		/// </summary>
		private class PhotoOpsFilesMetadata
		{
			public List<PhotoOpsFileMetadataItem> Files { get; set; } = new();
		}

		/// <summary>
		/// One entry per uploaded input, pairing its cache key with the original file name.
		/// </summary>
		private class PhotoOpsFileMetadataItem
		{
			public string CacheKey { get; set; }
			public string FileName { get; set; }
		}

		private class PhotoOpsMultiResponse
		{
			public string SessionId { get; set; }
			public string Status { get; set; }
			/// <summary>
			/// Consulted only when Files is missing or empty, together with Status.
			/// </summary>
			public int OutputCount { get; set; }
			public int FileCount { get; set; }
			public List<PhotoOpsFileOutput> Files { get; set; }
		}

		private class PhotoOpsFileOutput
		{
			public string FileName { get; set; }
			public string CacheKey { get; set; }
			public int Size { get; set; }
			public string ContentType { get; set; }
			/// <summary>
			/// When both this and CacheKey are set, this is the one decoded.
			/// </summary>
			public string Base64Content { get; set; }
		}
	}
}
