using System.CodeDom.Compiler;
using System.Configuration;

namespace DBEncryptTool.Properties
{
	[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
	internal sealed class Settings : ApplicationSettingsBase
	{
		public static Settings Default => defaultInstance;

		private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());

		[ApplicationScopedSetting]
		[DefaultSettingValue("https://updates.example/es3/es/")]
		public string ServiceUrl => (string)this["ServiceUrl"];
	}
}
