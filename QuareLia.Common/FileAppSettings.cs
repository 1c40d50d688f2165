/*
 * Settings stored as JSON in settings.json beside the assembly, loaded with defaults when the file
 * is absent and saved by serializing the whole object.
 */
namespace QuareLia.Common {
    using System.IO;

    public abstract class FileAppSettings : AppSettings {
        public const string SettingsFileName = "settings.json";

        public static string SettingsFilePath => CommonUtils.CombineProgramFolder(SettingsFileName);

        public static T Load<T>() where T : AppSettings, new() {
            var settingsPath = SettingsFilePath;
            return File.Exists(settingsPath)
                ? CommonUtils.DeserializeJsonFile<T>(settingsPath)
                : new T();
        }

        public void Save() {
            // Public properties of the concrete subclass are written; the protected MyType is not.
            CommonUtils.SerializeToJsonFile(SettingsFilePath, this);
        }
    }
}
