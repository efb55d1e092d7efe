/*
 * Adds labels for the download manager, the face blend and face swap tools, meeting notes, the
 * EXIF remover and more privacy cleaner entries to LocalizationUI. Each property has a
 * block-bodied getter that builds a new Translatable on every read, with a key matching the
 * property name and English text as its display name. GetAllTranslatables reaches these properties
 * by reflection exactly as it reaches the expression-bodied ones elsewhere in the class, so the
 * two forms behave the same to it. Numbered braces mark values a caller supplies in order.
 */
using bosxixi.Toolkit14;
using static bosxixi.Toolkit14.SetttingsGroup;

namespace WhisperUI
{
    /// <summary>
    /// Provides access to UI translations.
    /// </summary>
    public static partial class LocalizationUI
    {
        /// <summary>
        /// Download manager labels begin here. Each read constructs a new object, so code that
        /// compares two reads by reference finds them unequal, although their Key and DisplayName
        /// match.
        /// </summary>
        public static ITranslatable SpeedDM_PasteUrlToStart
        {
            get => new Translatable { Key = "SpeedDM_PasteUrlToStart", DisplayName = "Paste a URL above to start downloading" };
        }

        /// <summary>
        /// Empty-list text. It takes no format values, so it can be shown as it is.
        /// </summary>
        public static ITranslatable SpeedDM_NoDownloads
        {
            get => new Translatable { Key = "SpeedDM_NoDownloads", DisplayName = "No downloads yet" };
        }

        public static ITranslatable SpeedDM_Connections
        {
            get => new Translatable { Key = "SpeedDM_Connections", DisplayName = "Connections" };
        }

        public static ITranslatable SpeedDM_SaveTo
        {
            get => new Translatable { Key = "SpeedDM_SaveTo", DisplayName = "Save to" };
        }

        /// <summary>
        /// Resume All and Pause All are separate keys, unlike SpeedDM_PauseResume below, which puts
        /// both verbs into one label.
        /// </summary>
        public static ITranslatable SpeedDM_ResumeAll
        {
            get => new Translatable { Key = "SpeedDM_ResumeAll", DisplayName = "Resume All" };
        }

        public static ITranslatable SpeedDM_PauseAll
        {
            get => new Translatable { Key = "SpeedDM_PauseAll", DisplayName = "Pause All" };
        }

        /// <summary>
        /// Acts on a selection, unlike the SpeedDM_Cancel key further down, which has its own
        /// shorter text.
        /// </summary>
        public static ITranslatable SpeedDM_CancelSelected
        {
            get => new Translatable { Key = "SpeedDM_CancelSelected", DisplayName = "Cancel Selected" };
        }

        /// <summary>
        /// Remove Completed, Open Folder and Open File are plain action labels with no
        /// placeholders.
        /// </summary>
        public static ITranslatable SpeedDM_RemoveCompleted
        {
            get => new Translatable { Key = "SpeedDM_RemoveCompleted", DisplayName = "Remove Completed" };
        }

        public static ITranslatable SpeedDM_OpenFolder
        {
            get => new Translatable { Key = "SpeedDM_OpenFolder", DisplayName = "Open Folder" };
        }

        public static ITranslatable SpeedDM_OpenFile
        {
            get => new Translatable { Key = "SpeedDM_OpenFile", DisplayName = "Open File" };
        }

        public static ITranslatable SpeedDM_PauseResume
        {
            get => new Translatable { Key = "SpeedDM_PauseResume", DisplayName = "Pause/Resume" };
        }

        /// <summary>
        /// Same English text as FaceBlend_Cancel, AIMeetingNotes_Cancel and
        /// AIBatchImageResizer_Cancel, but with a distinct key. A translation can therefore change
        /// this page's button without touching the others.
        /// </summary>
        public static ITranslatable SpeedDM_Cancel
        {
            get => new Translatable { Key = "SpeedDM_Cancel", DisplayName = "Cancel" };
        }

        /// <summary>
        /// Face blend labels begin here. Each of the five modes, Swap, Blend, Enhance, Colorize and
        /// Upscale, has a matching Mode, Desc and Btn entry below.
        /// </summary>
        public static ITranslatable FaceBlend_ModeSwap
        {
            get => new Translatable { Key = "FaceBlend_ModeSwap", DisplayName = "Face Swap" };
        }

        public static ITranslatable FaceBlend_ModeBlend
        {
            get => new Translatable { Key = "FaceBlend_ModeBlend", DisplayName = "Face Blend" };
        }

        /// <summary>
        /// Enhance, Colorize and Upscale complete the set of mode names. Adding a mode would mean
        /// adding its Desc and Btn keys too, to keep the pattern.
        /// </summary>
        public static ITranslatable FaceBlend_ModeEnhance
        {
            get => new Translatable { Key = "FaceBlend_ModeEnhance", DisplayName = "Enhance" };
        }

        public static ITranslatable FaceBlend_ModeColorize
        {
            get => new Translatable { Key = "FaceBlend_ModeColorize", DisplayName = "Colorize" };
        }

        public static ITranslatable FaceBlend_ModeUpscale
        {
            get => new Translatable { Key = "FaceBlend_ModeUpscale", DisplayName = "Upscale" };
        }

        /// <summary>
        /// Source Face and Target Photo name the two pictures that the swap description refers to.
        /// Photo and Black &amp; White Photo below are labels for a single input.
        /// </summary>
        public static ITranslatable FaceBlend_SourceFace
        {
            get => new Translatable { Key = "FaceBlend_SourceFace", DisplayName = "Source Face" };
        }

        public static ITranslatable FaceBlend_TargetPhoto
        {
            get => new Translatable { Key = "FaceBlend_TargetPhoto", DisplayName = "Target Photo" };
        }

        public static ITranslatable FaceBlend_Photo
        {
            get => new Translatable { Key = "FaceBlend_Photo", DisplayName = "Photo" };
        }

        public static ITranslatable FaceBlend_BWPhoto
        {
            get => new Translatable { Key = "FaceBlend_BWPhoto", DisplayName = "Black & White Photo" };
        }

        /// <summary>
        /// Two drop hints, one for the face picture and one for the photo being processed.
        /// FaceBlend_Browse offers the picker instead.
        /// </summary>
        public static ITranslatable FaceBlend_DropFacePhoto
        {
            get => new Translatable { Key = "FaceBlend_DropFacePhoto", DisplayName = "Drop the face photo" };
        }

        public static ITranslatable FaceBlend_DropPhoto
        {
            get => new Translatable { Key = "FaceBlend_DropPhoto", DisplayName = "Drop the photo to process" };
        }

        public static ITranslatable FaceBlend_Browse
        {
            get => new Translatable { Key = "FaceBlend_Browse", DisplayName = "Browse..." };
        }

        /// <summary>
        /// Option text about enhancing after a swap. It carries no value slot.
        /// </summary>
        public static ITranslatable FaceBlend_EnhanceAfterSwap
        {
            get => new Translatable { Key = "FaceBlend_EnhanceAfterSwap", DisplayName = "Enhance faces after swap" };
        }

        /// <summary>
        /// Effect strength and Upscale factor are field captions only. The 2x and 4x choices are
        /// named in FaceBlend_DescUpscale, not here.
        /// </summary>
        public static ITranslatable FaceBlend_EffectStrength
        {
            get => new Translatable { Key = "FaceBlend_EffectStrength", DisplayName = "Effect strength" };
        }

        public static ITranslatable FaceBlend_UpscaleFactor
        {
            get => new Translatable { Key = "FaceBlend_UpscaleFactor", DisplayName = "Upscale factor" };
        }

        /// <summary>
        /// Result caption, with the placeholder text below for when no result exists yet.
        /// </summary>
        public static ITranslatable FaceBlend_Result
        {
            get => new Translatable { Key = "FaceBlend_Result", DisplayName = "Result" };
        }

        public static ITranslatable FaceBlend_ResultPlaceholder
        {
            get => new Translatable { Key = "FaceBlend_ResultPlaceholder", DisplayName = "Result appears here" };
        }

        /// <summary>
        /// Save As and Open Folder reuse common wording. FaceBlend_OpenFolder has the same English
        /// text as SpeedDM_OpenFolder but its own key.
        /// </summary>
        public static ITranslatable FaceBlend_SaveAs
        {
            get => new Translatable { Key = "FaceBlend_SaveAs", DisplayName = "Save As..." };
        }

        public static ITranslatable FaceBlend_OpenFolder
        {
            get => new Translatable { Key = "FaceBlend_OpenFolder", DisplayName = "Open Folder" };
        }

        /// <summary>
        /// The Desc entries are full sentences, one for each mode. The blend sentence is written
        /// relative to swap, so rewording the swap sentence may call for rewording the blend one as
        /// well.
        /// </summary>
        public static ITranslatable FaceBlend_DescSwap
        {
            get => new Translatable { Key = "FaceBlend_DescSwap", DisplayName = "Swap the source face onto every face in the target photo." };
        }

        public static ITranslatable FaceBlend_DescBlend
        {
            get => new Translatable { Key = "FaceBlend_DescBlend", DisplayName = "Like swap, but with softer mask edges for a blended look." };
        }

        public static ITranslatable FaceBlend_DescEnhance
        {
            get => new Translatable { Key = "FaceBlend_DescEnhance", DisplayName = "Restore and sharpen every face in the photo." };
        }

        public static ITranslatable FaceBlend_DescColorize
        {
            get => new Translatable { Key = "FaceBlend_DescColorize", DisplayName = "Bring old black-and-white photos to life with AI color." };
        }

        /// <summary>
        /// The only description that gives a timing warning. FaceBlend_StatusUpscaling below
        /// repeats the same warning during the work.
        /// </summary>
        public static ITranslatable FaceBlend_DescUpscale
        {
            get => new Translatable { Key = "FaceBlend_DescUpscale", DisplayName = "Upscale photos 2x or 4x with AI. Large photos can take several minutes." };
        }

        public static ITranslatable FaceBlend_BtnSwap
        {
            get => new Translatable { Key = "FaceBlend_BtnSwap", DisplayName = "Swap Faces" };
        }

        public static ITranslatable FaceBlend_BtnBlend
        {
            get => new Translatable { Key = "FaceBlend_BtnBlend", DisplayName = "Blend Faces" };
        }

        public static ITranslatable FaceBlend_BtnEnhance
        {
            get => new Translatable { Key = "FaceBlend_BtnEnhance", DisplayName = "Enhance Faces" };
        }

        public static ITranslatable FaceBlend_BtnColorize
        {
            get => new Translatable { Key = "FaceBlend_BtnColorize", DisplayName = "Colorize Photo" };
        }

        public static ITranslatable FaceBlend_BtnUpscale
        {
            get => new Translatable { Key = "FaceBlend_BtnUpscale", DisplayName = "Upscale Photo" };
        }

        /// <summary>
        /// The demo button stands apart from the five mode buttons and has no matching Mode or Desc
        /// entry.
        /// </summary>
        public static ITranslatable FaceBlend_BtnDemo
        {
            get => new Translatable { Key = "FaceBlend_BtnDemo", DisplayName = "Try Demo Files" };
        }

        /// <summary>
        /// Refers to photo output from a first frame, which ties it to the video status keys
        /// further down.
        /// </summary>
        public static ITranslatable FaceBlend_FirstFrameOnly
        {
            get => new Translatable { Key = "FaceBlend_FirstFrameOnly", DisplayName = "Swap first frame only (photo output)" };
        }

        public static ITranslatable FaceBlend_StatusReady
        {
            get => new Translatable { Key = "FaceBlend_StatusReady", DisplayName = "Pick a mode, add your photos, and go." };
        }

        /// <summary>
        /// One placeholder: with "me.jpg" it reads "Source face: me.jpg". FaceBlend_StatusPhotoSet
        /// below takes the same single value.
        /// </summary>
        public static ITranslatable FaceBlend_StatusSourceSet
        {
            get => new Translatable { Key = "FaceBlend_StatusSourceSet", DisplayName = "Source face: {0}" };
        }

        public static ITranslatable FaceBlend_StatusPhotoSet
        {
            get => new Translatable { Key = "FaceBlend_StatusPhotoSet", DisplayName = "Photo: {0}" };
        }

        /// <summary>
        /// Loading, loaded and failed statuses for the models. Only the failed text takes a value.
        /// </summary>
        public static ITranslatable FaceBlend_StatusLoadingModels
        {
            get => new Translatable { Key = "FaceBlend_StatusLoadingModels", DisplayName = "Loading AI models (first run takes a moment)..." };
        }

        public static ITranslatable FaceBlend_StatusModelsLoaded
        {
            get => new Translatable { Key = "FaceBlend_StatusModelsLoaded", DisplayName = "AI models loaded. Ready." };
        }

        /// <summary>
        /// {0} carries the failure text: with "file missing" it reads "Failed to load AI models:
        /// file missing".
        /// </summary>
        public static ITranslatable FaceBlend_StatusModelsFailed
        {
            get => new Translatable { Key = "FaceBlend_StatusModelsFailed", DisplayName = "Failed to load AI models: {0}" };
        }

        public static ITranslatable FaceBlend_StatusProcessing
        {
            get => new Translatable { Key = "FaceBlend_StatusProcessing", DisplayName = "Processing..." };
        }

        /// <summary>
        /// Three statuses describe video work: extracting frames, swapping each frame, and
        /// encoding.
        /// </summary>
        public static ITranslatable FaceBlend_StatusExtractingFrames
        {
            get => new Translatable { Key = "FaceBlend_StatusExtractingFrames", DisplayName = "Extracting video frames..." };
        }

        /// <summary>
        /// Two placeholders, filled in order: 3 and 120 give "Swapping frame 3 of 120...".
        /// String.Format with only one argument throws a FormatException, because {1} has no value.
        /// </summary>
        public static ITranslatable FaceBlend_StatusVideoFrames
        {
            get => new Translatable { Key = "FaceBlend_StatusVideoFrames", DisplayName = "Swapping frame {0} of {1}..." };
        }

        public static ITranslatable FaceBlend_StatusEncodingVideo
        {
            get => new Translatable { Key = "FaceBlend_StatusEncodingVideo", DisplayName = "Encoding video..." };
        }

        public static ITranslatable FaceBlend_Cancel
        {
            get => new Translatable { Key = "FaceBlend_Cancel", DisplayName = "Cancel" };
        }

        /// <summary>
        /// Cancelled status that pairs with the FaceBlend_Cancel button above. It takes no value.
        /// </summary>
        public static ITranslatable FaceBlend_StatusCancelled
        {
            get => new Translatable { Key = "FaceBlend_StatusCancelled", DisplayName = "Cancelled." };
        }

        public static ITranslatable FaceBlend_StatusUpscaling
        {
            get => new Translatable { Key = "FaceBlend_StatusUpscaling", DisplayName = "Upscaling... this can take several minutes on large photos." };
        }

        /// <summary>
        /// Done, Failed and SavedTo each take one value in {0}. For example, Done with "out.png"
        /// reads "Done! Saved: out.png".
        /// </summary>
        public static ITranslatable FaceBlend_StatusDone
        {
            get => new Translatable { Key = "FaceBlend_StatusDone", DisplayName = "Done! Saved: {0}" };
        }

        public static ITranslatable FaceBlend_StatusFailed
        {
            get => new Translatable { Key = "FaceBlend_StatusFailed", DisplayName = "Failed: {0}" };
        }

        public static ITranslatable FaceBlend_StatusSavedTo
        {
            get => new Translatable { Key = "FaceBlend_StatusSavedTo", DisplayName = "Saved to {0}" };
        }

        /// <summary>
        /// SwapShot labels are a set separate from FaceBlend. They keep their own keys even where
        /// the wording overlaps, as with the loading and failure statuses.
        /// </summary>
        public static ITranslatable SwapShot_Tagline
        {
            get => new Translatable { Key = "SwapShot_Tagline", DisplayName = "Swap any face into any photo — fully offline" };
        }

        public static ITranslatable SwapShot_DropFace
        {
            get => new Translatable { Key = "SwapShot_DropFace", DisplayName = "Drop your face photo here" };
        }

        public static ITranslatable SwapShot_DropTarget
        {
            get => new Translatable { Key = "SwapShot_DropTarget", DisplayName = "Drop the target photo here" };
        }

        public static ITranslatable SwapShot_BtnSwap
        {
            get => new Translatable { Key = "SwapShot_BtnSwap", DisplayName = "Swap" };
        }

        /// <summary>
        /// Result title, then the Save and New Swap button labels, none of which have placeholders.
        /// </summary>
        public static ITranslatable SwapShot_ResultTitle
        {
            get => new Translatable { Key = "SwapShot_ResultTitle", DisplayName = "Your SwapShot" };
        }

        public static ITranslatable SwapShot_BtnSave
        {
            get => new Translatable { Key = "SwapShot_BtnSave", DisplayName = "Save" };
        }

        public static ITranslatable SwapShot_BtnNewSwap
        {
            get => new Translatable { Key = "SwapShot_BtnNewSwap", DisplayName = "New Swap" };
        }

        public static ITranslatable SwapShot_StatusLoading
        {
            get => new Translatable { Key = "SwapShot_StatusLoading", DisplayName = "Loading AI models..." };
        }

        public static ITranslatable SwapShot_StatusSwapping
        {
            get => new Translatable { Key = "SwapShot_StatusSwapping", DisplayName = "Swapping faces..." };
        }

        /// <summary>
        /// Two failure texts with one placeholder each: one for the engine failing to load and one
        /// for a failed swap.
        /// </summary>
        public static ITranslatable SwapShot_StatusEngineFailed
        {
            get => new Translatable { Key = "SwapShot_StatusEngineFailed", DisplayName = "Engine failed to load: {0}" };
        }

        public static ITranslatable SwapShot_StatusSwapFailed
        {
            get => new Translatable { Key = "SwapShot_StatusSwapFailed", DisplayName = "Swap failed: {0}" };
        }

        /// <summary>
        /// Meeting notes labels begin here. GetAllTranslatables orders them by Key, so their place
        /// in its output does not depend on where they are declared.
        /// </summary>
        public static ITranslatable AIMeetingNotes_AppName
        {
            get => new Translatable { Key = "AIMeetingNotes_AppName", DisplayName = "AI Meeting Notes" };
        }

        public static ITranslatable AIMeetingNotes_Browse
        {
            get => new Translatable { Key = "AIMeetingNotes_Browse", DisplayName = "Browse" };
        }

        public static ITranslatable AIMeetingNotes_Cancel
        {
            get => new Translatable { Key = "AIMeetingNotes_Cancel", DisplayName = "Cancel" };
        }

        public static ITranslatable AIMeetingNotes_Copy
        {
            get => new Translatable { Key = "AIMeetingNotes_Copy", DisplayName = "Copy" };
        }

        public static ITranslatable AIMeetingNotes_DropOrBrowse
        {
            get => new Translatable { Key = "AIMeetingNotes_DropOrBrowse", DisplayName = "Drop an audio or video file here, or browse" };
        }

        /// <summary>
        /// Export, Generate and Generate Meeting Notes are separate keys, so a short and a long
        /// generate label can be translated independently.
        /// </summary>
        public static ITranslatable AIMeetingNotes_Export
        {
            get => new Translatable { Key = "AIMeetingNotes_Export", DisplayName = "Export" };
        }

        public static ITranslatable AIMeetingNotes_Generate
        {
            get => new Translatable { Key = "AIMeetingNotes_Generate", DisplayName = "Generate" };
        }

        public static ITranslatable AIMeetingNotes_GenerateNotes
        {
            get => new Translatable { Key = "AIMeetingNotes_GenerateNotes", DisplayName = "Generate Meeting Notes" };
        }

        public static ITranslatable AIMeetingNotes_InputFile
        {
            get => new Translatable { Key = "AIMeetingNotes_InputFile", DisplayName = "Input File" };
        }

        public static ITranslatable AIMeetingNotes_MeetingNotes
        {
            get => new Translatable { Key = "AIMeetingNotes_MeetingNotes", DisplayName = "Meeting Notes" };
        }

        /// <summary>
        /// Tooltip text rather than a visible caption, kept under its own key.
        /// </summary>
        public static ITranslatable AIMeetingNotes_NoteStyleTooltip
        {
            get => new Translatable { Key = "AIMeetingNotes_NoteStyleTooltip", DisplayName = "Choose the style of generated notes" };
        }

        /// <summary>
        /// Placeholder texts for the two output areas, notes and raw transcription. Both end with
        /// an ellipsis and take no format values.
        /// </summary>
        public static ITranslatable AIMeetingNotes_NotesPlaceholder
        {
            get => new Translatable { Key = "AIMeetingNotes_NotesPlaceholder", DisplayName = "Generated meeting notes will appear here..." };
        }

        public static ITranslatable AIMeetingNotes_RawTranscription
        {
            get => new Translatable { Key = "AIMeetingNotes_RawTranscription", DisplayName = "Raw Transcription" };
        }

        public static ITranslatable AIMeetingNotes_Save
        {
            get => new Translatable { Key = "AIMeetingNotes_Save", DisplayName = "Save" };
        }

        /// <summary>
        /// Source language and Translate to English are option captions with no placeholders.
        /// </summary>
        public static ITranslatable AIMeetingNotes_SourceLanguage
        {
            get => new Translatable { Key = "AIMeetingNotes_SourceLanguage", DisplayName = "Source language" };
        }

        public static ITranslatable AIMeetingNotes_Transcribe
        {
            get => new Translatable { Key = "AIMeetingNotes_Transcribe", DisplayName = "Transcribe" };
        }

        public static ITranslatable AIMeetingNotes_TranscriptionPlaceholder
        {
            get => new Translatable { Key = "AIMeetingNotes_TranscriptionPlaceholder", DisplayName = "Transcription will appear here..." };
        }

        public static ITranslatable AIMeetingNotes_TranslateToEnglish
        {
            get => new Translatable { Key = "AIMeetingNotes_TranslateToEnglish", DisplayName = "Translate to English" };
        }

        /// <summary>
        /// EXIF remover labels begin here. The three Mode keys describe how much metadata each
        /// cleaning option removes, from all of it down to GPS only.
        /// </summary>
        public static ITranslatable BatchPhotoEXIFRemover_AddPhotos
        {
            get => new Translatable { Key = "BatchPhotoEXIFRemover_AddPhotos", DisplayName = "Add Photos" };
        }

        public static ITranslatable BatchPhotoEXIFRemover_Clear
        {
            get => new Translatable { Key = "BatchPhotoEXIFRemover_Clear", DisplayName = "Clear" };
        }

        public static ITranslatable BatchPhotoEXIFRemover_CleanAll
        {
            get => new Translatable { Key = "BatchPhotoEXIFRemover_CleanAll", DisplayName = "Clean All" };
        }

        public static ITranslatable BatchPhotoEXIFRemover_ModeAll
        {
            get => new Translatable { Key = "BatchPhotoEXIFRemover_ModeAll", DisplayName = "Remove all metadata" };
        }

        public static ITranslatable BatchPhotoEXIFRemover_ModeGpsOnly
        {
            get => new Translatable { Key = "BatchPhotoEXIFRemover_ModeGpsOnly", DisplayName = "Remove GPS only" };
        }

        public static ITranslatable BatchPhotoEXIFRemover_ModeGpsCamera
        {
            get => new Translatable { Key = "BatchPhotoEXIFRemover_ModeGpsCamera", DisplayName = "Remove GPS + camera info" };
        }

        public static ITranslatable BatchPhotoEXIFRemover_DropHint
        {
            get => new Translatable { Key = "BatchPhotoEXIFRemover_DropHint", DisplayName = "Drop photos here or click Add Photos" };
        }

        /// <summary>
        /// Status sequence texts. Only PhotosLoaded and the two CleanDone entries take values.
        /// </summary>
        public static ITranslatable BatchPhotoEXIFRemover_Ready
        {
            get => new Translatable { Key = "BatchPhotoEXIFRemover_Ready", DisplayName = "Ready — add photos to check their metadata" };
        }

        /// <summary>
        /// {0} takes the count: 5 gives "5 photo(s) loaded".
        /// </summary>
        public static ITranslatable BatchPhotoEXIFRemover_PhotosLoaded
        {
            get => new Translatable { Key = "BatchPhotoEXIFRemover_PhotosLoaded", DisplayName = "{0} photo(s) loaded" };
        }

        public static ITranslatable BatchPhotoEXIFRemover_NoMetadata
        {
            get => new Translatable { Key = "BatchPhotoEXIFRemover_NoMetadata", DisplayName = "No metadata found" };
        }

        public static ITranslatable BatchPhotoEXIFRemover_MetadataPresent
        {
            get => new Translatable { Key = "BatchPhotoEXIFRemover_MetadataPresent", DisplayName = "Metadata present" };
        }

        /// <summary>
        /// Per-photo findings: no metadata, some metadata, or GPS present. These are plain texts
        /// with no slots.
        /// </summary>
        public static ITranslatable BatchPhotoEXIFRemover_GpsFound
        {
            get => new Translatable { Key = "BatchPhotoEXIFRemover_GpsFound", DisplayName = "GPS location found" };
        }

        public static ITranslatable BatchPhotoEXIFRemover_Cleaning
        {
            get => new Translatable { Key = "BatchPhotoEXIFRemover_Cleaning", DisplayName = "Cleaning photos..." };
        }

        /// <summary>
        /// Three placeholders, filled in order: 4, 2 and 1 give "Done — 4 cleaned, 2 had no
        /// metadata, 1 failed. Saved as *_clean". The asterisk is literal text, not a format slot.
        /// </summary>
        public static ITranslatable BatchPhotoEXIFRemover_CleanDone
        {
            get => new Translatable { Key = "BatchPhotoEXIFRemover_CleanDone", DisplayName = "Done — {0} cleaned, {1} had no metadata, {2} failed. Saved as *_clean" };
        }

        public static ITranslatable BatchPhotoEXIFRemover_InPlace
        {
            get => new Translatable { Key = "BatchPhotoEXIFRemover_InPlace", DisplayName = "Modify in place" };
        }

        /// <summary>
        /// In-place counterpart of CleanDone, with the same three slots in the same order: 4, 2 and
        /// 1 give "Done - 4 cleaned in place, 2 had no metadata, 1 failed".
        /// </summary>
        public static ITranslatable BatchPhotoEXIFRemover_CleanDoneInPlace
        {
            get => new Translatable { Key = "BatchPhotoEXIFRemover_CleanDoneInPlace", DisplayName = "Done - {0} cleaned in place, {1} had no metadata, {2} failed" };
        }

        /// <summary>
        /// More PrivacyPhotoCleaner keys. They share their prefix with the entries in the
        /// PhotoCleanerResizerAndLookup file, and the same reflection scan picks them all up
        /// because both files declare the same partial class.
        /// </summary>
        public static ITranslatable PrivacyPhotoCleaner_AddPhotos
        {
            get => new Translatable { Key = "PrivacyPhotoCleaner_AddPhotos", DisplayName = "Add Photos" };
        }

        public static ITranslatable PrivacyPhotoCleaner_Clear
        {
            get => new Translatable { Key = "PrivacyPhotoCleaner_Clear", DisplayName = "Clear" };
        }

        public static ITranslatable PrivacyPhotoCleaner_CleanShare
        {
            get => new Translatable { Key = "PrivacyPhotoCleaner_CleanShare", DisplayName = "Create Share-Safe Copies" };
        }

        /// <summary>
        /// Option text with no placeholder. The prefix places it among the other privacy cleaner
        /// keys when the list is sorted.
        /// </summary>
        public static ITranslatable PrivacyPhotoCleaner_Anonymize
        {
            get => new Translatable { Key = "PrivacyPhotoCleaner_Anonymize", DisplayName = "Anonymize file names" };
        }

        public static ITranslatable PrivacyPhotoCleaner_DropHint
        {
            get => new Translatable { Key = "PrivacyPhotoCleaner_DropHint", DisplayName = "Drop photos here to check what they reveal about you" };
        }

        public static ITranslatable PrivacyPhotoCleaner_Ready
        {
            get => new Translatable { Key = "PrivacyPhotoCleaner_Ready", DisplayName = "Ready — add photos to run a privacy check" };
        }

        /// <summary>
        /// {0} takes the count: 3 gives "3 photo(s) checked". It has the same shape as
        /// BatchPhotoEXIFRemover_PhotosLoaded but is worded for the privacy check.
        /// </summary>
        public static ITranslatable PrivacyPhotoCleaner_PhotosLoaded
        {
            get => new Translatable { Key = "PrivacyPhotoCleaner_PhotosLoaded", DisplayName = "{0} photo(s) checked" };
        }

        /// <summary>
        /// Hero text for the empty case, alongside the HeroGps, HeroDevice and HeroClean entries
        /// declared with the other PrivacyPhotoCleaner keys.
        /// </summary>
        public static ITranslatable PrivacyPhotoCleaner_HeroEmpty
        {
            get => new Translatable { Key = "PrivacyPhotoCleaner_HeroEmpty", DisplayName = "Your photos may reveal more than you think" };
        }
    }
}
