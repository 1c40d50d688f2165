/*
 * Shared helpers for paths relative to this assembly's folder, JSON file round-tripping with
 * Newtonsoft.Json and null-skipping set building.
 */
namespace QuareLia.Common {
    using System.Collections.Generic;
    using System.IO;
    using Newtonsoft.Json;

    public static class CommonUtils {
        /// <summary>
        /// Folder of the assembly containing CommonUtils, not necessarily the process's working
        /// directory.
        /// </summary>
        private static readonly string ProgramFolder = Path.GetDirectoryName(typeof(CommonUtils).Assembly.Location);

        public static string CombineProgramFolder(string path) {
            return Path.Combine(ProgramFolder, path);
        }

        public static T DeserializeJsonFile<T>(string file) {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(file));
        }

        public static void SerializeToJsonFile(string filePath, object obj) {
            File.WriteAllText(filePath, JsonConvert.SerializeObject(obj));
        }

        /// <summary>
        /// Nulls are dropped and duplicates collapse: {"a", null, "a"} gives {"a"}.
        /// </summary>
        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> collection) {
            var hashSet = new HashSet<T>();
            foreach (var element in collection) {
                if (element != null) {
                    hashSet.Add(element);
                }
            }
            return hashSet;
        }
    }
}
