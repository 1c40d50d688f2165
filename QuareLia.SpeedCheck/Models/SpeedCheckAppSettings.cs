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
        /// Hides the base Load so callers get the derived type with SelectedLanguage.
        /// </summary>
        public static new SpeedCheckAppSettings Load()
        {
            return Load<SpeedCheckAppSettings>();
        }
    }
}
