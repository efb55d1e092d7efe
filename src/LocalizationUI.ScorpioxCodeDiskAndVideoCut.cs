/*
 * Supplies the ScorpioxCode panel, the disk analyzer, the fast video cut and the fast disk
 * benchmark screens with their interface strings, as static properties on a partial class. Every
 * property here is expression-bodied, so each read builds a new Translatable whose Key repeats the
 * property's own name and whose DisplayName holds the English text. Nothing is cached or shared
 * between reads, so changing one returned object never affects another read. Some texts carry
 * numbered format slots, which a caller has to fill in order.
 */
using System;
using System.Linq;
using bosxixi.Toolkit14;
using static bosxixi.Toolkit14.SetttingsGroup;

namespace WhisperUI
{
    public static partial class LocalizationUI
    {
        // ==================== SCORPIOXCODE PANEL ====================

        public static ITranslatable ScorpioxCode_HelpModel => new Translatable
        {
            Key = "ScorpioxCode_HelpModel",
            DisplayName = "/model   Switch model"
        };

        /// <summary>
        /// The spaces after the command word match the padding in the model help line. "/model" and
        /// "/clear" are both six characters followed by three spaces, so both descriptions start at
        /// column nine in a monospaced font.
        /// </summary>
        public static ITranslatable ScorpioxCode_HelpClear => new Translatable
        {
            Key = "ScorpioxCode_HelpClear",
            DisplayName = "/clear   Clear context"
        };

        /// <summary>
        /// Settings entries often come in pairs: a short label and a longer hint whose key adds a
        /// Desc suffix to the same stem. For example, ScorpioxCode_SettingsProvider pairs with
        /// ScorpioxCode_SettingsProviderDesc.
        /// </summary>
        public static ITranslatable ScorpioxCode_SettingsTitle => new Translatable
        {
            Key = "ScorpioxCode_SettingsTitle",
            DisplayName = "Settings"
        };

        /// <summary>
        /// The Key string equals the property name, as it does for every entry in this class.
        /// Renaming one without the other breaks that one-to-one pattern.
        /// </summary>
        public static ITranslatable ScorpioxCode_SettingsClose => new Translatable
        {
            Key = "ScorpioxCode_SettingsClose",
            DisplayName = "Close"
        };

        public static ITranslatable ScorpioxCode_SettingsProvider => new Translatable
        {
            Key = "ScorpioxCode_SettingsProvider",
            DisplayName = "Provider"
        };

        /// <summary>
        /// This hint says the choice takes effect after a restart. The MTP and Runtime hints use
        /// the same parenthesised wording, so keep them consistent when editing one.
        /// </summary>
        public static ITranslatable ScorpioxCode_SettingsProviderDesc => new Translatable
        {
            Key = "ScorpioxCode_SettingsProviderDesc",
            DisplayName = "Choose how the AI engine connects (requires restart)"
        };

        public static ITranslatable ScorpioxCode_SettingsEngine => new Translatable
        {
            Key = "ScorpioxCode_SettingsEngine",
            DisplayName = "Engine"
        };

        public static ITranslatable ScorpioxCode_SettingsBaseUrl => new Translatable
        {
            Key = "ScorpioxCode_SettingsBaseUrl",
            DisplayName = "Base URL"
        };

        /// <summary>
        /// Hint text only; nothing in this string checks or shapes the address a user types.
        /// </summary>
        public static ITranslatable ScorpioxCode_SettingsBaseUrlDesc => new Translatable
        {
            Key = "ScorpioxCode_SettingsBaseUrlDesc",
            DisplayName = "OpenAI-compatible API endpoint"
        };

        public static ITranslatable ScorpioxCode_SettingsApiKey => new Translatable
        {
            Key = "ScorpioxCode_SettingsApiKey",
            DisplayName = "API Key"
        };

        /// <summary>
        /// The em dash is a non-ASCII character, so this source file must be saved in an encoding
        /// that keeps it, or the shown text will be garbled.
        /// </summary>
        public static ITranslatable ScorpioxCode_SettingsApiKeyDesc => new Translatable
        {
            Key = "ScorpioxCode_SettingsApiKeyDesc",
            DisplayName = "Optional — leave empty if not required"
        };

        public static ITranslatable ScorpioxCode_SettingsLocalLlm => new Translatable
        {
            Key = "ScorpioxCode_SettingsLocalLlm",
            DisplayName = "Local LLM"
        };

        /// <summary>
        /// The launch toggle's label and its Desc hint contain no format slots, so they need no
        /// arguments when shown.
        /// </summary>
        public static ITranslatable ScorpioxCode_SettingsLaunchServer => new Translatable
        {
            Key = "ScorpioxCode_SettingsLaunchServer",
            DisplayName = "Launch llama-server"
        };

        public static ITranslatable ScorpioxCode_SettingsLaunchServerDesc => new Translatable
        {
            Key = "ScorpioxCode_SettingsLaunchServerDesc",
            DisplayName = "Start local LLM on app launch"
        };

        public static ITranslatable ScorpioxCode_SettingsVision => new Translatable
        {
            Key = "ScorpioxCode_SettingsVision",
            DisplayName = "Vision"
        };

        public static ITranslatable ScorpioxCode_SettingsVisionDesc => new Translatable
        {
            Key = "ScorpioxCode_SettingsVisionDesc",
            DisplayName = "Enable image understanding (uses more memory)"
        };

        /// <summary>
        /// The label spells out the abbreviation in parentheses, so the hint below it does not need
        /// to repeat it.
        /// </summary>
        public static ITranslatable ScorpioxCode_SettingsMtp => new Translatable
        {
            Key = "ScorpioxCode_SettingsMtp",
            DisplayName = "MTP (Multi-Token Prediction)"
        };

        public static ITranslatable ScorpioxCode_SettingsMtpDesc => new Translatable
        {
            Key = "ScorpioxCode_SettingsMtpDesc",
            DisplayName = "Faster generation with compatible models (requires restart)"
        };

        public static ITranslatable ScorpioxCode_SettingsDebugMode => new Translatable
        {
            Key = "ScorpioxCode_SettingsDebugMode",
            DisplayName = "Debug mode"
        };

        public static ITranslatable ScorpioxCode_SettingsDebugModeDesc => new Translatable
        {
            Key = "ScorpioxCode_SettingsDebugModeDesc",
            DisplayName = "Show llama-server console window"
        };

        public static ITranslatable ScorpioxCode_SettingsRuntime => new Translatable
        {
            Key = "ScorpioxCode_SettingsRuntime",
            DisplayName = "Runtime"
        };

        public static ITranslatable ScorpioxCode_SettingsRuntimeDesc => new Translatable
        {
            Key = "ScorpioxCode_SettingsRuntimeDesc",
            DisplayName = "llama.cpp backend (requires restart)"
        };

        public static ITranslatable ScorpioxCode_SettingsServerExe => new Translatable
        {
            Key = "ScorpioxCode_SettingsServerExe",
            DisplayName = "llama-server executable"
        };

        /// <summary>
        /// Several path hints say an empty field means the bundled default. The strings only state
        /// this; they do not choose any fallback.
        /// </summary>
        public static ITranslatable ScorpioxCode_SettingsServerExeDesc => new Translatable
        {
            Key = "ScorpioxCode_SettingsServerExeDesc",
            DisplayName = "Leave empty for bundled version"
        };

        /// <summary>
        /// This is the settings Browse label. The benchmark section has its own Browse entry under
        /// a different key and with a trailing ellipsis, so the two can be worded and translated
        /// separately.
        /// </summary>
        public static ITranslatable ScorpioxCode_SettingsBrowse => new Translatable
        {
            Key = "ScorpioxCode_SettingsBrowse",
            DisplayName = "Browse"
        };

        public static ITranslatable ScorpioxCode_SettingsModelFile => new Translatable
        {
            Key = "ScorpioxCode_SettingsModelFile",
            DisplayName = "Model file"
        };

        public static ITranslatable ScorpioxCode_SettingsModelFileDesc => new Translatable
        {
            Key = "ScorpioxCode_SettingsModelFileDesc",
            DisplayName = "Path to GGUF model (leave empty for bundled default)"
        };

        public static ITranslatable ScorpioxCode_SettingsVisionProj => new Translatable
        {
            Key = "ScorpioxCode_SettingsVisionProj",
            DisplayName = "Vision projector"
        };

        public static ITranslatable ScorpioxCode_SettingsVisionProjDesc => new Translatable
        {
            Key = "ScorpioxCode_SettingsVisionProjDesc",
            DisplayName = "Path to mmproj file (leave empty for bundled default)"
        };

        public static ITranslatable ScorpioxCode_SettingsContextSize => new Translatable
        {
            Key = "ScorpioxCode_SettingsContextSize",
            DisplayName = "Context size"
        };

        /// <summary>
        /// The hint says an empty value means auto-detect. The GPU layers hint uses the same
        /// empty-means-automatic wording.
        /// </summary>
        public static ITranslatable ScorpioxCode_SettingsContextSizeDesc => new Translatable
        {
            Key = "ScorpioxCode_SettingsContextSizeDesc",
            DisplayName = "Leave empty for auto-detect"
        };

        public static ITranslatable ScorpioxCode_SettingsGpuLayers => new Translatable
        {
            Key = "ScorpioxCode_SettingsGpuLayers",
            DisplayName = "GPU layers"
        };

        /// <summary>
        /// The numbers in this hint are only part of the display text; nothing in this class reads
        /// them, so editing them changes only what users see.
        /// </summary>
        public static ITranslatable ScorpioxCode_SettingsGpuLayersDesc => new Translatable
        {
            Key = "ScorpioxCode_SettingsGpuLayersDesc",
            DisplayName = "Leave empty for auto (0 = CPU only, 99 = full GPU)"
        };

        public static ITranslatable ScorpioxCode_SettingsExtraArgs => new Translatable
        {
            Key = "ScorpioxCode_SettingsExtraArgs",
            DisplayName = "Extra arguments"
        };

        /// <summary>
        /// The example flags are plain text inside the hint, not defaults; nothing here passes them
        /// anywhere.
        /// </summary>
        public static ITranslatable ScorpioxCode_SettingsExtraArgsDesc => new Translatable
        {
            Key = "ScorpioxCode_SettingsExtraArgsDesc",
            DisplayName = "Additional llama-server flags (e.g. --flash-attn --threads 8)"
        };

        public static ITranslatable ScorpioxCode_SettingsConfigFiles => new Translatable
        {
            Key = "ScorpioxCode_SettingsConfigFiles",
            DisplayName = "Configuration Files"
        };

        /// <summary>
        /// The text describes the key=value form and also contains an em dash, so the same encoding
        /// rule applies as for the API key hint.
        /// </summary>
        public static ITranslatable ScorpioxCode_SettingsConfigFilesDesc => new Translatable
        {
            Key = "ScorpioxCode_SettingsConfigFilesDesc",
            DisplayName = "Advanced settings — edit key=value pairs directly."
        };

        /// <summary>
        /// User and Project each have a label and a Desc hint. Default has no Desc key of its own;
        /// the read-only and bundled strings that follow appear beside it.
        /// </summary>
        public static ITranslatable ScorpioxCode_SettingsDefault => new Translatable
        {
            Key = "ScorpioxCode_SettingsDefault",
            DisplayName = "Default"
        };

        public static ITranslatable ScorpioxCode_SettingsReadOnly => new Translatable
        {
            Key = "ScorpioxCode_SettingsReadOnly",
            DisplayName = "read-only"
        };

        public static ITranslatable ScorpioxCode_SettingsBundledDesc => new Translatable
        {
            Key = "ScorpioxCode_SettingsBundledDesc",
            DisplayName = "Bundled with app"
        };

        /// <summary>
        /// View and Open are distinct keys with distinct English text, so the two actions can be
        /// worded independently.
        /// </summary>
        public static ITranslatable ScorpioxCode_SettingsView => new Translatable
        {
            Key = "ScorpioxCode_SettingsView",
            DisplayName = "View"
        };

        public static ITranslatable ScorpioxCode_SettingsUser => new Translatable
        {
            Key = "ScorpioxCode_SettingsUser",
            DisplayName = "User"
        };

        public static ITranslatable ScorpioxCode_SettingsUserDesc => new Translatable
        {
            Key = "ScorpioxCode_SettingsUserDesc",
            DisplayName = "Your personal overrides"
        };

        public static ITranslatable ScorpioxCode_SettingsOpen => new Translatable
        {
            Key = "ScorpioxCode_SettingsOpen",
            DisplayName = "Open"
        };

        public static ITranslatable ScorpioxCode_SettingsProject => new Translatable
        {
            Key = "ScorpioxCode_SettingsProject",
            DisplayName = "Project"
        };

        public static ITranslatable ScorpioxCode_SettingsProjectDesc => new Translatable
        {
            Key = "ScorpioxCode_SettingsProjectDesc",
            DisplayName = "Current working directory overrides"
        };

        /// <summary>
        /// These Perm entries title and label the permission prompt.
        /// </summary>
        public static ITranslatable ScorpioxCode_PermTitle => new Translatable
        {
            Key = "ScorpioxCode_PermTitle",
            DisplayName = "Permission Request"
        };

        public static ITranslatable ScorpioxCode_PermAllow => new Translatable
        {
            Key = "ScorpioxCode_PermAllow",
            DisplayName = "Allow"
        };

        public static ITranslatable ScorpioxCode_PermReject => new Translatable
        {
            Key = "ScorpioxCode_PermReject",
            DisplayName = "Reject"
        };

        /// <summary>
        /// The text ends with a colon, so whatever is placed after it reads as the thing being run.
        /// </summary>
        public static ITranslatable ScorpioxCode_PermWantsToRun => new Translatable
        {
            Key = "ScorpioxCode_PermWantsToRun",
            DisplayName = "wants to run:"
        };

        // ScorpioxCode — ask_user tool + permission widget
        public static ITranslatable ScorpioxCode_PermScopeOnce => new Translatable
        {
            Key = "ScorpioxCode_PermScopeOnce",
            DisplayName = "This command only"
        };
        /// <summary>
        /// The escaped quotes put literal double quotes around slot {0}: with the argument ls, the
        /// text reads Allow "ls" for this session. If formatted with string.Format and no argument,
        /// a FormatException is thrown.
        /// </summary>
        public static ITranslatable ScorpioxCode_PermScopeSession => new Translatable
        {
            Key = "ScorpioxCode_PermScopeSession",
            DisplayName = "Allow \"{0}\" for this session"
        };
        /// <summary>
        /// This uses the same quoted {0} slot as the session scope; the parentheses are literal
        /// text and not a format item. With ls, the text reads Always allow "ls" (saved to config).
        /// </summary>
        public static ITranslatable ScorpioxCode_PermScopeAlways => new Translatable
        {
            Key = "ScorpioxCode_PermScopeAlways",
            DisplayName = "Always allow \"{0}\" (saved to config)"
        };
        /// <summary>
        /// The reject-reason header marks the field as optional.
        /// </summary>
        public static ITranslatable ScorpioxCode_PermRejectReasonHeader => new Translatable
        {
            Key = "ScorpioxCode_PermRejectReasonHeader",
            DisplayName = "Reject reason (optional)"
        };
        /// <summary>
        /// The placeholder text states that the reason is sent back on Reject; the string itself
        /// only describes this.
        /// </summary>
        public static ITranslatable ScorpioxCode_PermRejectReasonPlaceholder => new Translatable
        {
            Key = "ScorpioxCode_PermRejectReasonPlaceholder",
            DisplayName = "Tell the agent why (sent back on Reject)"
        };
        /// <summary>
        /// These Ask entries belong to the agent question widget.
        /// </summary>
        public static ITranslatable ScorpioxCode_AskTitle => new Translatable
        {
            Key = "ScorpioxCode_AskTitle",
            DisplayName = "Agent Question"
        };
        public static ITranslatable ScorpioxCode_AskSubmit => new Translatable
        {
            Key = "ScorpioxCode_AskSubmit",
            DisplayName = "Submit"
        };
        public static ITranslatable ScorpioxCode_AskCancel => new Translatable
        {
            Key = "ScorpioxCode_AskCancel",
            DisplayName = "Cancel"
        };
        /// <summary>
        /// This label ends in a colon, so a free-text answer placed after it reads as its value.
        /// </summary>
        public static ITranslatable ScorpioxCode_AskOther => new Translatable
        {
            Key = "ScorpioxCode_AskOther",
            DisplayName = "Other:"
        };
        public static ITranslatable ScorpioxCode_AskTypeAnswer => new Translatable
        {
            Key = "ScorpioxCode_AskTypeAnswer",
            DisplayName = "Type your answer"
        };
        /// <summary>
        /// This is a full sentence with a closing full stop, unlike the short labels around it.
        /// </summary>
        public static ITranslatable ScorpioxCode_AskNoQuestions => new Translatable
        {
            Key = "ScorpioxCode_AskNoQuestions",
            DisplayName = "No questions received."
        };

        // ScorpioxCode — per-command approval toggle
        public static ITranslatable ScorpioxCode_SettingsSafeMode => new Translatable
        {
            Key = "ScorpioxCode_SettingsSafeMode",
            DisplayName = "Safe Mode"
        };
        /// <summary>
        /// The literal PERMISSIONS_BASH token is part of the text, so users see it verbatim next to
        /// the toggle.
        /// </summary>
        public static ITranslatable ScorpioxCode_SettingsSafeModeDesc => new Translatable
        {
            Key = "ScorpioxCode_SettingsSafeModeDesc",
            DisplayName = "Ask for approval before every bash command (PERMISSIONS_BASH)"
        };

        // ==================== DISK ANALYZER ====================

        public static ITranslatable DiskAnalyzer_BrowseFolder => new Translatable
        {
            Key = "DiskAnalyzer_BrowseFolder",
            DisplayName = "Browse Folder"
        };

        /// <summary>
        /// Cancel appears under three distinct keys in this file: the question widget, this
        /// analyzer and the video cut. All three have the same English text, so each screen's
        /// wording can change on its own.
        /// </summary>
        public static ITranslatable DiskAnalyzer_Cancel => new Translatable
        {
            Key = "DiskAnalyzer_Cancel",
            DisplayName = "Cancel"
        };

        /// <summary>
        /// ChooseDrive and SelectDrive are separate keys with differing text and capitalisation;
        /// pick the one that matches the surface being edited.
        /// </summary>
        public static ITranslatable DiskAnalyzer_ChooseDrive => new Translatable
        {
            Key = "DiskAnalyzer_ChooseDrive",
            DisplayName = "Choose a drive"
        };

        public static ITranslatable DiskAnalyzer_DiskSummary => new Translatable
        {
            Key = "DiskAnalyzer_DiskSummary",
            DisplayName = "Disk Summary"
        };

        public static ITranslatable DiskAnalyzer_Export => new Translatable
        {
            Key = "DiskAnalyzer_Export",
            DisplayName = "Export"
        };

        public static ITranslatable DiskAnalyzer_FileTypes => new Translatable
        {
            Key = "DiskAnalyzer_FileTypes",
            DisplayName = "File Types"
        };

        public static ITranslatable DiskAnalyzer_FolderAnalysis => new Translatable
        {
            Key = "DiskAnalyzer_FolderAnalysis",
            DisplayName = "Folder Analysis"
        };

        public static ITranslatable DiskAnalyzer_FreeSpace => new Translatable
        {
            Key = "DiskAnalyzer_FreeSpace",
            DisplayName = "Free Space"
        };

        public static ITranslatable DiskAnalyzer_GoUp => new Translatable
        {
            Key = "DiskAnalyzer_GoUp",
            DisplayName = "Go Up"
        };

        public static ITranslatable DiskAnalyzer_Items => new Translatable
        {
            Key = "DiskAnalyzer_Items",
            DisplayName = "Items"
        };

        /// <summary>
        /// Name, Items, Size and Percent are single-word labels with no format slots.
        /// </summary>
        public static ITranslatable DiskAnalyzer_Name => new Translatable
        {
            Key = "DiskAnalyzer_Name",
            DisplayName = "Name"
        };

        public static ITranslatable DiskAnalyzer_Percent => new Translatable
        {
            Key = "DiskAnalyzer_Percent",
            DisplayName = "Percent"
        };

        public static ITranslatable DiskAnalyzer_Refresh => new Translatable
        {
            Key = "DiskAnalyzer_Refresh",
            DisplayName = "Refresh"
        };

        public static ITranslatable DiskAnalyzer_Scan => new Translatable
        {
            Key = "DiskAnalyzer_Scan",
            DisplayName = "Scan"
        };

        public static ITranslatable DiskAnalyzer_SelectDrive => new Translatable
        {
            Key = "DiskAnalyzer_SelectDrive",
            DisplayName = "Select Drive"
        };

        public static ITranslatable DiskAnalyzer_Size => new Translatable
        {
            Key = "DiskAnalyzer_Size",
            DisplayName = "Size"
        };

        /// <summary>
        /// This is a plain label only; it holds no sorting logic.
        /// </summary>
        public static ITranslatable DiskAnalyzer_SortBySize => new Translatable
        {
            Key = "DiskAnalyzer_SortBySize",
            DisplayName = "Sort by Size"
        };

        /// <summary>
        /// The total, free and used space labels carry no format slots, so no figure is embedded
        /// inside them.
        /// </summary>
        public static ITranslatable DiskAnalyzer_TotalSpace => new Translatable
        {
            Key = "DiskAnalyzer_TotalSpace",
            DisplayName = "Total Space"
        };

        public static ITranslatable DiskAnalyzer_UsedSpace => new Translatable
        {
            Key = "DiskAnalyzer_UsedSpace",
            DisplayName = "Used Space"
        };

        // ==================== FAST VIDEO CUT ====================

        public static ITranslatable FastVideoCut_Ready => new Translatable
        {
            Key = "FastVideoCut_Ready",
            DisplayName = "Open a video to begin."
        };

        /// <summary>
        /// Open Video is the button label. Ready and DropHint are the prompt sentences for the same
        /// screen.
        /// </summary>
        public static ITranslatable FastVideoCut_OpenVideo => new Translatable
        {
            Key = "FastVideoCut_OpenVideo",
            DisplayName = "Open Video"
        };

        public static ITranslatable FastVideoCut_DropHint => new Translatable
        {
            Key = "FastVideoCut_DropHint",
            DisplayName = "Open a video file to trim it losslessly"
        };

        /// <summary>
        /// The sentence names In, Out and Cut, matching the labels defined below. Renaming those
        /// labels without updating this text would leave the instruction and the labels using
        /// different words.
        /// </summary>
        public static ITranslatable FastVideoCut_Loaded => new Translatable
        {
            Key = "FastVideoCut_Loaded",
            DisplayName = "Video loaded. Set In and Out points, then press Cut."
        };

        public static ITranslatable FastVideoCut_In => new Translatable
        {
            Key = "FastVideoCut_In",
            DisplayName = "In"
        };

        public static ITranslatable FastVideoCut_Out => new Translatable
        {
            Key = "FastVideoCut_Out",
            DisplayName = "Out"
        };

        /// <summary>
        /// SetIn and SetOut share the same English text under different keys, so each can be
        /// translated differently if a language needs to distinguish them.
        /// </summary>
        public static ITranslatable FastVideoCut_SetIn => new Translatable
        {
            Key = "FastVideoCut_SetIn",
            DisplayName = "Set from player"
        };

        public static ITranslatable FastVideoCut_SetOut => new Translatable
        {
            Key = "FastVideoCut_SetOut",
            DisplayName = "Set from player"
        };

        /// <summary>
        /// The label names the lossless mode in parentheses, matching the wording of the drop hint.
        /// </summary>
        public static ITranslatable FastVideoCut_Cut => new Translatable
        {
            Key = "FastVideoCut_Cut",
            DisplayName = "Cut (Lossless)"
        };

        public static ITranslatable FastVideoCut_Cancel => new Translatable
        {
            Key = "FastVideoCut_Cancel",
            DisplayName = "Cancel"
        };

        public static ITranslatable FastVideoCut_Cutting => new Translatable
        {
            Key = "FastVideoCut_Cutting",
            DisplayName = "Cutting..."
        };

        /// <summary>
        /// There are three slots in order. With the arguments clip.mp4, 12 MB and 340, the text
        /// reads Done: clip.mp4 (12 MB) in 340 ms — saved beside the original. Under string.Format,
        /// fewer than three arguments throws a FormatException, while extra arguments are ignored.
        /// </summary>
        public static ITranslatable FastVideoCut_Done => new Translatable
        {
            Key = "FastVideoCut_Done",
            DisplayName = "Done: {0} ({1}) in {2} ms — saved beside the original."
        };

        /// <summary>
        /// This is a slot-free counterpart to Done that needs no arguments.
        /// </summary>
        public static ITranslatable FastVideoCut_DoneSimple => new Translatable
        {
            Key = "FastVideoCut_DoneSimple",
            DisplayName = "Cut complete."
        };

        public static ITranslatable FastVideoCut_Cancelled => new Translatable
        {
            Key = "FastVideoCut_Cancelled",
            DisplayName = "Cut cancelled."
        };

        /// <summary>
        /// Slot {0} is the only slot and follows the prefix. For example, the argument file not
        /// found gives Error: file not found.
        /// </summary>
        public static ITranslatable FastVideoCut_Error => new Translatable
        {
            Key = "FastVideoCut_Error",
            DisplayName = "Error: {0}"
        };

        /// <summary>
        /// This is a plain sentence with no slots, so it can be shown as is.
        /// </summary>
        public static ITranslatable FastVideoCut_InvalidRange => new Translatable
        {
            Key = "FastVideoCut_InvalidRange",
            DisplayName = "Out point must be after the In point."
        };

        /// <summary>
        /// Slot {0} receives the keyframe position as text. For example, 00:00:04 gives Cut will
        /// start at keyframe 00:00:04.
        /// </summary>
        public static ITranslatable FastVideoCut_SnapInfo => new Translatable
        {
            Key = "FastVideoCut_SnapInfo",
            DisplayName = "Cut will start at keyframe {0}"
        };

        /// <summary>
        /// There are three slots, for start, end and length in that order. The values 00:01, 00:05
        /// and 00:04 give Cut: 00:01 → 00:05 (length 00:04). The arrow is non-ASCII, so the file
        /// encoding must keep it.
        /// </summary>
        public static ITranslatable FastVideoCut_Range => new Translatable
        {
            Key = "FastVideoCut_Range",
            DisplayName = "Cut: {0} → {1} (length {2})"
        };

        // ==================== FAST DISK BENCHMARK ====================

        public static ITranslatable FastDiskBenchmark_Ready => new Translatable
        {
            Key = "FastDiskBenchmark_Ready",
            DisplayName = "Ready. Select a drive and press Start."
        };

        /// <summary>
        /// Start and Stop are separate single-word button labels.
        /// </summary>
        public static ITranslatable FastDiskBenchmark_Start => new Translatable
        {
            Key = "FastDiskBenchmark_Start",
            DisplayName = "Start"
        };

        public static ITranslatable FastDiskBenchmark_Stop => new Translatable
        {
            Key = "FastDiskBenchmark_Stop",
            DisplayName = "Stop"
        };

        /// <summary>
        /// Unlike the settings Browse entry, this label ends with an ellipsis.
        /// </summary>
        public static ITranslatable FastDiskBenchmark_Browse => new Translatable
        {
            Key = "FastDiskBenchmark_Browse",
            DisplayName = "Browse..."
        };

        /// <summary>
        /// The Preparing, Complete and Cancelled status strings take no arguments.
        /// </summary>
        public static ITranslatable FastDiskBenchmark_Preparing => new Translatable
        {
            Key = "FastDiskBenchmark_Preparing",
            DisplayName = "Preparing test file..."
        };

        public static ITranslatable FastDiskBenchmark_Complete => new Translatable
        {
            Key = "FastDiskBenchmark_Complete",
            DisplayName = "Benchmark complete."
        };

        public static ITranslatable FastDiskBenchmark_Cancelled => new Translatable
        {
            Key = "FastDiskBenchmark_Cancelled",
            DisplayName = "Benchmark cancelled."
        };

        /// <summary>
        /// Slot {0} carries the failure detail after the colon; for example, disk full gives
        /// Benchmark failed: disk full.
        /// </summary>
        public static ITranslatable FastDiskBenchmark_Failed => new Translatable
        {
            Key = "FastDiskBenchmark_Failed",
            DisplayName = "Benchmark failed: {0}"
        };

        public static ITranslatable FastDiskBenchmark_NoTarget => new Translatable
        {
            Key = "FastDiskBenchmark_NoTarget",
            DisplayName = "Please select a drive or folder first."
        };

        /// <summary>
        /// Slot {0} sits inside the parentheses after the word error; the argument 5 gives Failed
        /// to start benchmark (error 5).
        /// </summary>
        public static ITranslatable FastDiskBenchmark_StartFailed => new Translatable
        {
            Key = "FastDiskBenchmark_StartFailed",
            DisplayName = "Failed to start benchmark (error {0})."
        };

        /// <summary>
        /// This Read header is a single word with no slots.
        /// </summary>
        public static ITranslatable FastDiskBenchmark_ReadHeader => new Translatable
        {
            Key = "FastDiskBenchmark_ReadHeader",
            DisplayName = "Read"
        };

    }
}
