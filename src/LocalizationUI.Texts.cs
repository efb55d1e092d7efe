/*
 * Adds more English default texts to LocalizationUI for the photo, voice typing, image generation,
 * frame rate, batch resize, voice, agent, mail settings and Windows Hello screens, grouped under
 * banner comments. Each expression-bodied getter builds a new Translatable on every read, so no
 * instance is shared. Unlike the nameof-based entries in
 * src/LocalizationUI.ServersAndDiskAnalyzer.cs, every Key here is a string literal that matches
 * its property name: renaming the property alone leaves the key as it was, and editing the literal
 * alone changes the key but not the member. Several texts carry {0}, {1} or {2} for a caller to
 * fill.
 */
using bosxixi.Toolkit14;
using static bosxixi.Toolkit14.SetttingsGroup;

namespace WhisperUI
{
    public static partial class LocalizationUI
    {
        // ==================== AI PHOTOOPS ====================

        public static ITranslatable AIPhotoOps_Ready => new Translatable
        {
            Key = "AIPhotoOps_Ready",
            DisplayName = "Ready"
        };

        /// <summary>
        /// The same "Error" text appears under AITinyBanana_ErrorTitle,
        /// AIVideoFrameRateEnhancher_ErrorTitle, AIBatchImageResizer_ErrorTitle and Error_Title,
        /// but each has its own key, so each screen can be translated separately.
        /// </summary>
        public static ITranslatable AIPhotoOps_ErrorTitle => new Translatable
        {
            Key = "AIPhotoOps_ErrorTitle",
            DisplayName = "Error"
        };

        /// <summary>
        /// Covers both conditions in one message; this group has no separate text for a missing
        /// image or a missing prompt alone.
        /// </summary>
        public static ITranslatable AIPhotoOps_NeedImageAndPrompt => new Translatable
        {
            Key = "AIPhotoOps_NeedImageAndPrompt",
            DisplayName = "Add at least one image and enter a prompt."
        };

        public static ITranslatable AIPhotoOps_ImageSaved => new Translatable
        {
            Key = "AIPhotoOps_ImageSaved",
            DisplayName = "Image saved"
        };

        /// <summary>
        /// Plural counterpart of AIPhotoOps_ImageSaved. Neither text contains a count placeholder,
        /// so choosing between them is left to the caller.
        /// </summary>
        public static ITranslatable AIPhotoOps_ImagesSaved => new Translatable
        {
            Key = "AIPhotoOps_ImagesSaved",
            DisplayName = "Images saved"
        };

        public static ITranslatable AIPhotoOps_Copied => new Translatable
        {
            Key = "AIPhotoOps_Copied",
            DisplayName = "Image copied"
        };

        /// <summary>
        /// The same "Processing..." text as Shared_Processing further down, under a different key.
        /// </summary>
        public static ITranslatable AIPhotoOps_Processing => new Translatable
        {
            Key = "AIPhotoOps_Processing",
            DisplayName = "Processing..."
        };

        public static ITranslatable AIPhotoOps_Cancelled => new Translatable
        {
            Key = "AIPhotoOps_Cancelled",
            DisplayName = "Processing cancelled"
        };

        // ==================== AI VOICE TYPING ====================

        public static ITranslatable AIVoiceTyping_Start => new Translatable
        {
            Key = "AIVoiceTyping_Start",
            DisplayName = "Start"
        };

        /// <summary>
        /// Start and Stop are defined here, while Correct and Correcting for the same feature are
        /// in src/LocalizationUI.Speech.cs. All four are members of one partial class, so their
        /// names must stay unique across both files.
        /// </summary>
        public static ITranslatable AIVoiceTyping_Stop => new Translatable
        {
            Key = "AIVoiceTyping_Stop",
            DisplayName = "Stop"
        };

        // ==================== AI TINY BANANA ====================

        public static ITranslatable AITinyBanana_ErrorTitle => new Translatable
        {
            Key = "AITinyBanana_ErrorTitle",
            DisplayName = "Error"
        };

        /// <summary>
        /// Checks the prompt only, unlike AIPhotoOps_NeedImageAndPrompt, which also asks for an
        /// image.
        /// </summary>
        public static ITranslatable AITinyBanana_EmptyPrompt => new Translatable
        {
            Key = "AITinyBanana_EmptyPrompt",
            DisplayName = "Please enter a prompt first."
        };

        public static ITranslatable AITinyBanana_TaskCompleted => new Translatable
        {
            Key = "AITinyBanana_TaskCompleted",
            DisplayName = "Task completed"
        };

        public static ITranslatable AITinyBanana_Copied => new Translatable
        {
            Key = "AITinyBanana_Copied",
            DisplayName = "The image was copied to the clipboard."
        };

        public static ITranslatable AITinyBanana_Ready => new Translatable
        {
            Key = "AITinyBanana_Ready",
            DisplayName = "Ready"
        };

        /// <summary>
        /// The "(optional)" wording is display text only; nothing in this entry makes the image
        /// optional.
        /// </summary>
        public static ITranslatable AITinyBanana_NoInputImage => new Translatable
        {
            Key = "AITinyBanana_NoInputImage",
            DisplayName = "No input image (optional)"
        };

        public static ITranslatable AITinyBanana_ImageSaved => new Translatable
        {
            Key = "AITinyBanana_ImageSaved",
            DisplayName = "Image saved successfully"
        };

        public static ITranslatable AITinyBanana_InputImageLoaded => new Translatable
        {
            Key = "AITinyBanana_InputImageLoaded",
            DisplayName = "Input image loaded"
        };

        public static ITranslatable AITinyBanana_InputImageCleared => new Translatable
        {
            Key = "AITinyBanana_InputImageCleared",
            DisplayName = "Input image cleared"
        };

        public static ITranslatable AITinyBanana_Generating => new Translatable
        {
            Key = "AITinyBanana_Generating",
            DisplayName = "Generating image..."
        };

        public static ITranslatable AITinyBanana_UploadingInputImage => new Translatable
        {
            Key = "AITinyBanana_UploadingInputImage",
            DisplayName = "Uploading input image..."
        };

        public static ITranslatable AITinyBanana_CompletedSuccessfully => new Translatable
        {
            Key = "AITinyBanana_CompletedSuccessfully",
            DisplayName = "Image generated successfully"
        };

        public static ITranslatable AITinyBanana_Cancelled => new Translatable
        {
            Key = "AITinyBanana_Cancelled",
            DisplayName = "Generation cancelled"
        };

        // ==================== AI VIDEO FRAME RATE ENHANCER ====================

        public static ITranslatable AIVideoFrameRateEnhancher_ErrorTitle => new Translatable
        {
            Key = "AIVideoFrameRateEnhancher_ErrorTitle",
            DisplayName = "Error"
        };

        /// <summary>
        /// The literal key repeats the property name character for character, so editing one
        /// without the other breaks that match.
        /// </summary>
        public static ITranslatable AIVideoFrameRateEnhancher_NoVideo => new Translatable
        {
            Key = "AIVideoFrameRateEnhancher_NoVideo",
            DisplayName = "Please choose a video first."
        };

        public static ITranslatable AIVideoFrameRateEnhancher_TaskCompleted => new Translatable
        {
            Key = "AIVideoFrameRateEnhancher_TaskCompleted",
            DisplayName = "Task completed"
        };

        public static ITranslatable AIVideoFrameRateEnhancher_Copied => new Translatable
        {
            Key = "AIVideoFrameRateEnhancher_Copied",
            DisplayName = "The video was copied to the clipboard."
        };

        public static ITranslatable AIVideoFrameRateEnhancher_Ready => new Translatable
        {
            Key = "AIVideoFrameRateEnhancher_Ready",
            DisplayName = "Ready to enhance video frame rate"
        };

        /// <summary>
        /// Both this and Ready are ready-state texts; this one adds that a video is already loaded.
        /// </summary>
        public static ITranslatable AIVideoFrameRateEnhancher_VideoLoaded => new Translatable
        {
            Key = "AIVideoFrameRateEnhancher_VideoLoaded",
            DisplayName = "Video loaded. Ready to enhance frame rate."
        };

        public static ITranslatable AIVideoFrameRateEnhancher_Enhancing => new Translatable
        {
            Key = "AIVideoFrameRateEnhancher_Enhancing",
            DisplayName = "Enhancing video frame rate..."
        };

        public static ITranslatable AIVideoFrameRateEnhancher_CompletedSuccessfully => new Translatable
        {
            Key = "AIVideoFrameRateEnhancher_CompletedSuccessfully",
            DisplayName = "Frame rate enhanced successfully"
        };

        public static ITranslatable AIVideoFrameRateEnhancher_Cancelled => new Translatable
        {
            Key = "AIVideoFrameRateEnhancher_Cancelled",
            DisplayName = "Enhancement cancelled"
        };

        public static ITranslatable AIVideoFrameRateEnhancher_VideoSaved => new Translatable
        {
            Key = "AIVideoFrameRateEnhancher_VideoSaved",
            DisplayName = "Enhanced video saved successfully"
        };

        // ==================== AI BATCH IMAGE RESIZER ====================

        public static ITranslatable AIBatchImageResizer_ChooseOutputFolder => new Translatable
        {
            Key = "AIBatchImageResizer_ChooseOutputFolder",
            DisplayName = "Choose output folder"
        };

        public static ITranslatable AIBatchImageResizer_LoadImages => new Translatable
        {
            Key = "AIBatchImageResizer_LoadImages",
            DisplayName = "Load images"
        };

        public static ITranslatable AIBatchImageResizer_ResizeMode => new Translatable
        {
            Key = "AIBatchImageResizer_ResizeMode",
            DisplayName = "Resize mode"
        };

        /// <summary>
        /// The three mode labels, Percentage, Pixels and Max dimension, are independent entries,
        /// and nothing here links them to a mode value.
        /// </summary>
        public static ITranslatable AIBatchImageResizer_ModePercentage => new Translatable
        {
            Key = "AIBatchImageResizer_ModePercentage",
            DisplayName = "Percentage"
        };

        public static ITranslatable AIBatchImageResizer_ModePixels => new Translatable
        {
            Key = "AIBatchImageResizer_ModePixels",
            DisplayName = "Pixels"
        };

        public static ITranslatable AIBatchImageResizer_ModeMaxDimension => new Translatable
        {
            Key = "AIBatchImageResizer_ModeMaxDimension",
            DisplayName = "Max dimension"
        };

        /// <summary>
        /// The "%" sign is literal text, not a format item.
        /// </summary>
        public static ITranslatable AIBatchImageResizer_ScalePercentage => new Translatable
        {
            Key = "AIBatchImageResizer_ScalePercentage",
            DisplayName = "Scale (%)"
        };

        public static ITranslatable AIBatchImageResizer_TargetDimensions => new Translatable
        {
            Key = "AIBatchImageResizer_TargetDimensions",
            DisplayName = "Target dimensions"
        };

        /// <summary>
        /// Width and Height are short hint texts with no braces and need no formatting.
        /// </summary>
        public static ITranslatable AIBatchImageResizer_WidthPlaceholder => new Translatable
        {
            Key = "AIBatchImageResizer_WidthPlaceholder",
            DisplayName = "Width"
        };

        public static ITranslatable AIBatchImageResizer_HeightPlaceholder => new Translatable
        {
            Key = "AIBatchImageResizer_HeightPlaceholder",
            DisplayName = "Height"
        };

        public static ITranslatable AIBatchImageResizer_MaxDimensionLabel => new Translatable
        {
            Key = "AIBatchImageResizer_MaxDimensionLabel",
            DisplayName = "Longest side (px)"
        };

        /// <summary>
        /// A general key with no feature prefix, placed among the resizer entries; where a property
        /// is declared in the class does not limit which code can read it.
        /// </summary>
        public static ITranslatable Button_Cancel => new Translatable
        {
            Key = "Button_Cancel",
            DisplayName = "Cancel"
        };

        public static ITranslatable AIBatchImageResizer_Ready => new Translatable
        {
            Key = "AIBatchImageResizer_Ready",
            DisplayName = "Ready - Add images to resize"
        };

        public static ITranslatable AIBatchImageResizer_Cancelled => new Translatable
        {
            Key = "AIBatchImageResizer_Cancelled",
            DisplayName = "Operation cancelled"
        };

        /// <summary>
        /// Two arguments, {0} for the number loaded and {1} for the total: 5 and 12 give "5 images
        /// loaded, 12 total".
        /// </summary>
        public static ITranslatable AIBatchImageResizer_ImagesLoaded => new Translatable
        {
            Key = "AIBatchImageResizer_ImagesLoaded",
            DisplayName = "{0} images loaded, {1} total"
        };

        /// <summary>
        /// One count: 12 gives "12 images ready to resize".
        /// </summary>
        public static ITranslatable AIBatchImageResizer_TotalImages => new Translatable
        {
            Key = "AIBatchImageResizer_TotalImages",
            DisplayName = "{0} images ready to resize"
        };

        /// <summary>
        /// {0} takes the chosen folder path, so "D:\out" gives "Output folder: D:\out".
        /// </summary>
        public static ITranslatable AIBatchImageResizer_OutputFolderSet => new Translatable
        {
            Key = "AIBatchImageResizer_OutputFolderSet",
            DisplayName = "Output folder: {0}"
        };

        /// <summary>
        /// Three arguments in the order position, count, file name: 3, 10 and "a.png" give
        /// "Processing 3 of 10: a.png". Passing fewer than three to string.Format throws
        /// FormatException.
        /// </summary>
        public static ITranslatable AIBatchImageResizer_Processing => new Translatable
        {
            Key = "AIBatchImageResizer_Processing",
            DisplayName = "Processing {0} of {1}: {2}"
        };

        /// <summary>
        /// {0} counts successes and {1} failures: 8 and 2 give "Done! 8 resized successfully, 2
        /// failed".
        /// </summary>
        public static ITranslatable AIBatchImageResizer_Complete => new Translatable
        {
            Key = "AIBatchImageResizer_Complete",
            DisplayName = "Done! {0} resized successfully, {1} failed"
        };

        /// <summary>
        /// A title text, kept apart from the Complete status line above and the CompleteSummary
        /// text below.
        /// </summary>
        public static ITranslatable AIBatchImageResizer_TaskCompleted => new Translatable
        {
            Key = "AIBatchImageResizer_TaskCompleted",
            DisplayName = "Batch Resize Complete"
        };

        /// <summary>
        /// {0} is a count and {1} an output location: 8 and "D:\out" give "8 images resized
        /// successfully. Output: D:\out".
        /// </summary>
        public static ITranslatable AIBatchImageResizer_CompleteSummary => new Translatable
        {
            Key = "AIBatchImageResizer_CompleteSummary",
            DisplayName = "{0} images resized successfully. Output: {1}"
        };

        public static ITranslatable AIBatchImageResizer_ErrorTitle => new Translatable
        {
            Key = "AIBatchImageResizer_ErrorTitle",
            DisplayName = "Error"
        };

        // ==================== VOICES AND TRANSCRIPTION ====================

        public static ITranslatable LocoTTS_AudioSource => new Translatable
        {
            Key = "LocoTTS_AudioSource",
            DisplayName = "Audio source"
        };

        /// <summary>
        /// Each Desc entry here holds the prompt text for the label defined just before it, under
        /// its own key.
        /// </summary>
        public static ITranslatable LocoTTS_AudioSourceDesc => new Translatable
        {
            Key = "LocoTTS_AudioSourceDesc",
            DisplayName = "Please choose the audio file to convert first."
        };

        public static ITranslatable LocoTTS_AudioTemplate => new Translatable
        {
            Key = "LocoTTS_AudioTemplate",
            DisplayName = "Audio files"
        };

        /// <summary>
        /// Asks for at least one file; there is no count placeholder, so the number one is fixed in
        /// the wording.
        /// </summary>
        public static ITranslatable LocoTTS_AudioTemplateDesc => new Translatable
        {
            Key = "LocoTTS_AudioTemplateDesc",
            DisplayName = "Please add at least one audio or video file first."
        };

        public static ITranslatable LocoTTS_UploadAudioSample => new Translatable
        {
            Key = "LocoTTS_UploadAudioSample",
            DisplayName = "Upload an audio sample"
        };

        public static ITranslatable LocoTTS_CreateClone => new Translatable
        {
            Key = "LocoTTS_CreateClone",
            DisplayName = "Create clone"
        };

        public static ITranslatable TTS_VoiceCloneDeleteTitle => new Translatable
        {
            Key = "TTS_VoiceCloneDeleteTitle",
            DisplayName = "Delete voice"
        };

        public static ITranslatable TTS_VoiceCloneDeleteDescription => new Translatable
        {
            Key = "TTS_VoiceCloneDeleteDescription",
            DisplayName = "Delete this cloned voice? This can't be undone."
        };

        /// <summary>
        /// The key ends in Confirm, but the text users see is "Delete".
        /// </summary>
        public static ITranslatable CONFIRM_REMOVE_Confirm => new Translatable
        {
            Key = "CONFIRM_REMOVE_Confirm",
            DisplayName = "Delete"
        };

        /// <summary>
        /// Quality and speed texts are a pair of separate keys, with no shared format.
        /// </summary>
        public static ITranslatable Whisper_Code_PreferQuality => new Translatable
        {
            Key = "Whisper_Code_PreferQuality",
            DisplayName = "Prefers quality"
        };

        public static ITranslatable Whisper_Code_PreferSpeed => new Translatable
        {
            Key = "Whisper_Code_PreferSpeed",
            DisplayName = "Prefers speed"
        };

        public static ITranslatable VoiceAssistant_MicrophoneNotConnectedTitle => new Translatable
        {
            Key = "VoiceAssistant_MicrophoneNotConnectedTitle",
            DisplayName = "No microphone"
        };

        public static ITranslatable VoiceAssistant_MicrophoneNotConnectedDesc => new Translatable
        {
            Key = "VoiceAssistant_MicrophoneNotConnectedDesc",
            DisplayName = "No microphone is connected. Connect one and try again."
        };

        // ==================== CHAT AND CODING AGENT ====================

        public static ITranslatable Ok => new Translatable
        {
            Key = "Ok",
            DisplayName = "OK"
        };

        /// <summary>
        /// Title, description and three choices for one prompt: AllowOnce, AlwaysAllow and UseCPU
        /// follow below as separate entries.
        /// </summary>
        public static ITranslatable IXREVIK_Code_RequiresAdminTitle => new Translatable
        {
            Key = "IXREVIK_Code_RequiresAdminTitle",
            DisplayName = "Administrator rights needed"
        };

        /// <summary>
        /// Describes both options in prose; the button texts come from the separate entries that
        /// follow.
        /// </summary>
        public static ITranslatable IXREVIK_Code_RequiresAdminDesc => new Translatable
        {
            Key = "IXREVIK_Code_RequiresAdminDesc",
            DisplayName = "Running the model on the graphics card needs administrator rights. Allow it, or run on the CPU."
        };

        public static ITranslatable IXREVIK_Code_AllowOnce => new Translatable
        {
            Key = "IXREVIK_Code_AllowOnce",
            DisplayName = "Allow once"
        };

        public static ITranslatable IXREVIK_Code_AlwaysAllow => new Translatable
        {
            Key = "IXREVIK_Code_AlwaysAllow",
            DisplayName = "Always allow"
        };

        public static ITranslatable IXREVIK_Code_UseCPU => new Translatable
        {
            Key = "IXREVIK_Code_UseCPU",
            DisplayName = "Use CPU"
        };

        public static ITranslatable SCORPIOX_Code_Settings => new Translatable
        {
            Key = "SCORPIOX_Code_Settings",
            DisplayName = "Settings"
        };

        /// <summary>
        /// The key keeps its upper-case suffix exactly as written in the literal.
        /// </summary>
        public static ITranslatable SCORPIOX_Code_YEAR => new Translatable
        {
            Key = "SCORPIOX_Code_YEAR",
            DisplayName = "Year"
        };

        public static ITranslatable SCORPIOX_Code_TITLE => new Translatable
        {
            Key = "SCORPIOX_Code_TITLE",
            DisplayName = "Title"
        };

        public static ITranslatable SCORPIOX_Code_Rating => new Translatable
        {
            Key = "SCORPIOX_Code_Rating",
            DisplayName = "Rating"
        };

        public static ITranslatable TT_PLAY => new Translatable
        {
            Key = "TT_PLAY",
            DisplayName = "Play"
        };

        public static ITranslatable TT_RESUME => new Translatable
        {
            Key = "TT_RESUME",
            DisplayName = "Resume"
        };

        public static ITranslatable MegaZoom_OutputFolderPath => new Translatable
        {
            Key = "MegaZoom_OutputFolderPath",
            DisplayName = "Output folder"
        };

        /// <summary>
        /// A feature-neutral processing text, matching AIPhotoOps_Processing word for word under a
        /// different key.
        /// </summary>
        public static ITranslatable Shared_Processing => new Translatable
        {
            Key = "Shared_Processing",
            DisplayName = "Processing..."
        };

        public static ITranslatable InvalidDeviceCode => new Translatable
        {
            Key = "InvalidDeviceCode",
            DisplayName = "This device code is not valid."
        };

        /// <summary>
        /// A general error title with no feature prefix, alongside the feature-specific ErrorTitle
        /// entries above.
        /// </summary>
        public static ITranslatable Error_Title => new Translatable
        {
            Key = "Error_Title",
            DisplayName = "Error"
        };

        // ==================== PERSONAL MAIL SERVER ====================

        public static ITranslatable PersonalMailServer_TestAndSave => new Translatable
        {
            Key = "PersonalMailServer_TestAndSave",
            DisplayName = "Test and save"
        };

        /// <summary>
        /// This second group of PersonalMailServer_ entries adds to those in
        /// src/LocalizationUI.ServersAndDiskAnalyzer.cs, and no name may repeat between the two
        /// files.
        /// </summary>
        public static ITranslatable PersonalMailServer_SMTPServer => new Translatable
        {
            Key = "PersonalMailServer_SMTPServer",
            DisplayName = "SMTP server"
        };

        public static ITranslatable PersonalMailServer_SMTPPort => new Translatable
        {
            Key = "PersonalMailServer_SMTPPort",
            DisplayName = "SMTP port"
        };

        public static ITranslatable PersonalMailServer_IMAPServer => new Translatable
        {
            Key = "PersonalMailServer_IMAPServer",
            DisplayName = "IMAP server"
        };

        public static ITranslatable PersonalMailServer_IMAPPort => new Translatable
        {
            Key = "PersonalMailServer_IMAPPort",
            DisplayName = "IMAP port"
        };

        public static ITranslatable PersonalMailServer_Credentials => new Translatable
        {
            Key = "PersonalMailServer_Credentials",
            DisplayName = "Credentials"
        };

        public static ITranslatable PersonalMailServer_Username => new Translatable
        {
            Key = "PersonalMailServer_Username",
            DisplayName = "Username"
        };

        /// <summary>
        /// Only the label "Password"; this class stores no credential values.
        /// </summary>
        public static ITranslatable PersonalMailServer_Password => new Translatable
        {
            Key = "PersonalMailServer_Password",
            DisplayName = "Password"
        };

        public static ITranslatable PersonalMailServer_UseSSL => new Translatable
        {
            Key = "PersonalMailServer_UseSSL",
            DisplayName = "Use SSL"
        };

        // ==================== HELLO SIGN-IN ====================

        public static ITranslatable PasswordHello_PassportStatusText_IsReady => new Translatable
        {
            Key = "PasswordHello_PassportStatusText_IsReady",
            DisplayName = "Windows Hello is ready to use."
        };

        /// <summary>
        /// IsReady and NotReady are alternative status texts, and choosing between them is left to
        /// the caller.
        /// </summary>
        public static ITranslatable PasswordHello_PassportStatusText_NotReady => new Translatable
        {
            Key = "PasswordHello_PassportStatusText_NotReady",
            DisplayName = "Windows Hello is not set up on this device."
        };

        /// <summary>
        /// Has no placeholder, so the failure reason is not included in this text.
        /// </summary>
        public static ITranslatable PasswordHello_InvalidCredentials => new Translatable
        {
            Key = "PasswordHello_InvalidCredentials",
            DisplayName = "Sign-in failed. Please try again."
        };
    }
}
