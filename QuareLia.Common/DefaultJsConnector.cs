/*
 * Bridge object for script in a hosted page: script calls its public members to log, fetch
 * localized text and open Windows Forms dialogs. Dialog outcomes go back by raising
 * InvokeJavascript with a script function name and arguments, and log text by raising ScriptLog.
 * Results reach script only through subscribers of these events; with none, they are dropped.
 * ComVisible lets COM callers reach these members.
 */
namespace QuareLia.Common {
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Newtonsoft.Json;

    [System.Runtime.InteropServices.ComVisible(true)]
    public delegate void InvokeScriptEventHandler(object sender, InvokeScriptEventArgs e);

    [System.Runtime.InteropServices.ComVisible(true)]
    public delegate void ScriptLogEventHandler(object sender, ScriptLogEventArgs e);

    [System.Runtime.InteropServices.ComVisible(true)]
    public class DefaultJsConnector {
        /// <summary>
        /// Null until SetLanguageTexts runs; maps text keys to translated strings.
        /// </summary>
        protected Dictionary<string, string> LanguageValues;

        public event InvokeScriptEventHandler InvokeJavascript;
        public event ScriptLogEventHandler ScriptLog;

        public void SetLanguageTexts(string jsonInput) {
            // Replaces the whole table; the JSON input null leaves it null, so GetText then echoes
            // keys.
            this.LanguageValues = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonInput);
        }

        public string GetText(string key) {
            if (this.LanguageValues != null && this.LanguageValues.TryGetValue(key, out var result)) {
                return result;
            }
            // Missing keys fall back to the key itself, e.g. GetText("save") returns "save" when
            // untranslated.
            return key;
        }

        public void Log(string message) {
            this.ScriptLog?.Invoke(this, new ScriptLogEventArgs { Message = message });
        }

        public void ShowFileDialog(string filter, bool multiSelect) {
            var dialog = new OpenFileDialog {
                Filter = filter,
                Multiselect = multiSelect
            };
            // Only Cancel counts as cancelled; any other dialog result reports the selected files.
            if (dialog.ShowDialog() == DialogResult.Cancel) {
                this.CallInvokeJavascript("onFileOpenCancelled");
                return;
            }
            // string[] converts to object[] directly, so each file name becomes its own script
            // argument rather than one array argument.
            this.CallInvokeJavascript("onFileOpenCompleted", dialog.FileNames);
        }

        public void ShowFolderDialog(string defaultFolder) {
            var dialog = new FolderBrowserDialog();
            // Null keeps the dialog's default starting folder.
            if (defaultFolder != null) {
                dialog.SelectedPath = defaultFolder;
            }
            if (dialog.ShowDialog() == DialogResult.Cancel) {
                this.CallInvokeJavascript("onFolderOpenCancelled");
                return;
            }
            this.CallInvokeJavascript("onFolderOpenCompleted", dialog.SelectedPath);
        }

        public void ShowInfoDialog(string text, string title) {
            MessageBox.Show(text, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public void ShowErrorDialog(string text, string title) {
            MessageBox.Show(text, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void SetHtmlLoading(string text, int progressPercent, string progressText) {
            this.CallInvokeJavascript("setLoadingProgress", text, progressPercent, progressText);
        }

        public bool ShowConfirmDialog(string text, string title) {
            return MessageBox.Show(text, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        /// <summary>
        /// Shared by all dialog callbacks; the event args carry the script function name and its
        /// argument list.
        /// </summary>
        protected void CallInvokeJavascript(string name, params object[] arguments) {
            this.InvokeJavascript?.Invoke(this, new InvokeScriptEventArgs {
                MethodName = name,
                Arguments = arguments
            });
        }
    }

    [System.Runtime.InteropServices.ComVisible(true)]
    public class InvokeScriptEventArgs {
        public string MethodName { get; set; }
        public object[] Arguments { get; set; }
    }
}
