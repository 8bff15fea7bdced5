using System.Configuration;

namespace Telerik.Lists.Configuration
{
	/// <summary>
	/// Represents the configuration section handler.
	/// </summary>
	public class SectionHandler : ConfigurationSection
	{
		#region Properties

		/// <summary>
		/// Gets or sets name of the default provider for the Lists module.
		/// </summary>
		/// <value>The default provider.</value>
		[StringValidator]
		[ConfigurationProperty("defaultProvider")]
		public string DefaultProvider
		{
			get
			{
				// Null when the attribute is absent, because no default value is declared.
				return (string)this["defaultProvider"];
			}
			set
			{
				this["defaultProvider"] = value;
			}
		}

		/// <summary>
		/// Gets or sets list of <see cref="ProviderSettings"/> objects.
		/// </summary>
		/// <value>The list of providers.</value>
		[ConfigurationProperty("providers")]
		public ProviderSettingsCollection Providers
		{
			get
			{
				// The collection is created by the configuration system even when the providers
				// element is absent, so it is empty rather than null.
				return (ProviderSettingsCollection)this["providers"];
			}
		}

		/// <summary>
		/// Gets ot sets the path to the user control which will be used for personalization settings.
		/// </summary>
		[ConfigurationProperty("personalizationSettingTemplate", DefaultValue = "~/Sitefinity/Admin/ControlTemplates/Personalization/ListSettings.ascx", IsRequired = false)]
		public string SettingTemplate
		{
			get
			{
				return (string)this["personalizationSettingTemplate"];
			}
			set
			{
				this["personalizationSettingTemplate"] = value;
			}
		}

		/// <summary>
		/// Gets ot sets the path to the user control which will be used to render dashboard item.
		/// </summary>
		[ConfigurationProperty("personalizationDashboardItemTemplate", DefaultValue = "~/Sitefinity/Admin/ControlTemplates/Personalization/ListDashboard.ascx", IsRequired = false)]
		public string DashboardItemTemplate
		{
			get
			{
				return (string)this["personalizationDashboardItemTemplate"];
			}
			set
			{
				this["personalizationDashboardItemTemplate"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the order of the personalization setting panel.
		/// </summary>
		[ConfigurationProperty("settingOrder", DefaultValue = 6, IsRequired = false)]
		public int SettingOrder
		{
			get
			{
				return (int)this["settingOrder"];
			}
			set
			{
				this["settingOrder"] = value;
			}
		}
		#endregion
	}
}
