using System.Configuration;

namespace PerseusLib.Properties
{
    /// <summary>
    /// The window's settings. <see cref="AnnotationUrl"/> is the address that Tools › Annotation
    /// download fetches; it can be set in the userSettings section of the program's .config file.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("http://docs.example/perseus/annotations/mainAnnot.txt")]
        public string AnnotationUrl
        {
            get => (string)this["AnnotationUrl"];
            set => this["AnnotationUrl"] = value;
        }
    }
}
