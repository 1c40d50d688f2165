/*
 * Base for settings objects whose properties can be set by name at runtime, using reflection on
 * the concrete subclass.
 */
namespace QuareLia.Common {
    using System;
    using System.Reflection;

    public abstract class AppSettings {
        public AppSettings() {
            this.MyType = this.GetType();
        }

        protected Type MyType { get; set; }

        public void SetValue(string name, object value) {
            var prop = this.MyType.GetProperty(name);
            // Unknown names and failed assignments, such as a mismatched value type, leave the
            // object unchanged.
            if (prop != null) {
                try {
                    prop.SetValue(this, value);
                } catch (Exception) {
                }
            }
        }
    }
}
