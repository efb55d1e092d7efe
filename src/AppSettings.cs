/*
 * Implements the toolkit's settings interface by forwarding every property except
 * UseConnectedAnimation to static storage, so all instances read and write the same values.
 */
namespace WhisperUI
{
    public class AppSettings : bosxixi.Toolkit14.IAppSettings
    {
        public string UserID { get => AppGlobalSettings.UserID; set => AppGlobalSettings.UserID = value; }
        public int ProfileID { get => AppGlobalSettings.ProfileID; set => AppGlobalSettings.ProfileID = value; }
        public string ProfileIcon { get => AppGlobalSettings.ProfileIcon; set => AppGlobalSettings.ProfileIcon = value; }
        public string DeviceCode { get => AppGlobalSettings.DeviceCode; set => AppGlobalSettings.DeviceCode = value; }
        /// <summary>
        /// Only this property is kept per instance, so a new AppSettings starts with it false.
        /// </summary>
        public bool UseConnectedAnimation { get; set; }
        public string UserIDTracker { get => AppGlobalSettings.UserIDTracker; set => AppGlobalSettings.UserIDTracker = value; }
        public string SessionId { get => ConstantValues.SessionId; set => ConstantValues.SessionId = value; }
    }
}
