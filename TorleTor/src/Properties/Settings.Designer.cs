namespace TorleTor.Properties
{


    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
<ArrayOfAnyType xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
  <anyType />
</ArrayOfAnyType>")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.ArrayList TRT
        {
            get
            {
                return ((global::System.Collections.ArrayList)(this["TRT"]));
            }
            set
            {
                this["TRT"] = value;
            }
        }
    }
}
