using System.Configuration;

namespace ElveRo.PG5.SymbolDB.Properties
{
	/// <summary>
	/// Settings of the library.
	/// </summary>
	internal sealed class Settings : ApplicationSettingsBase
	{
		private static Settings defaultInstance = (Settings)Synchronized(new Settings());

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		/// <summary> Help file of the symbol editor. </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("SymbolEditor.chm")]
		public string HelpFile
		{
			get { return (string)this["HelpFile"]; }
		}
	}
}
