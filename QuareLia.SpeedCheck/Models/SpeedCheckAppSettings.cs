namespace QuareLia.SpeedCheck.Models
{
    using QuareLia.Common;

    /// <summary>
    /// Adds the chosen interface language to the file-backed settings.
    /// </summary>
    public class SpeedCheckAppSettings : FileAppSettings
    {
        public string SelectedLanguage { get; set; }

        /// <summary>
        /// Loads the settings file as this type, so callers get SelectedLanguage.
        /// </summary>
        public static SpeedCheckAppSettings Load()
        {
            return Load<SpeedCheckAppSettings>();
        }
    }
}
