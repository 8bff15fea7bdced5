/*
 * Lets a user choose the default list provider for the module from the personalization settings.
 * CanBecomeVisible shows the panel only when the user has View rights on a list security root that
 * has rights defined and more than one list provider is visible. CreateChildControls puts the
 * layout template into a private container, fills its drop-down with the visible providers and
 * preselects the saved "defaultProvider" value for ModuleName. Save stores the selected provider
 * name under the same key and module and raises the saved event with a confirmation message.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using Telerik.Cms.Web.UI;
using Telerik.Lists.ServerControls;
using Telerik.Personalization;
using Telerik.Framework.Web;
using System.ComponentModel;
using Telerik.Utilities;

namespace Telerik.Lists.WebControls.Admin
{
	/// <summary>
	/// PersonalizationSetting control for choosing the default list provider.
	/// </summary>
	public class ListModulePersonalizationSetting : PersonalizationSettingPanel
	{
        #region Fields

        /// <summary>
        /// Module key that is paired with "defaultProvider" when reading and saving the setting; it
        /// is empty unless set from inside the assembly.
        /// </summary>
        private string _moduleName = string.Empty;
		private ITemplate _layoutTemplate;
		private ListModulePersonalizationSettingContainer _container;

        #endregion Fields


        #region Properties

		[Browsable(false)]
		[DefaultValue(null)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[TemplateContainer(typeof(ListModulePersonalizationSetting), BindingDirection.OneWay)]
		public virtual ITemplate LayoutTemplate
		{
			get
			{
				// When no template has been assigned, one is loaded from TemplatePath on first
				// access and cached.
				if (_layoutTemplate == null)
					_layoutTemplate = ControlUtils.GetTemplate<DefaultTemplate>(TemplatePath);
				return _layoutTemplate;
			}
			set
			{
				_layoutTemplate = value;
			}
		}

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        internal string ModuleName
        {
            get { return _moduleName; }
            set { _moduleName = value; }
        }

        public override bool CanBecomeVisible
        {
            get
            {
                // Security roots whose rights have no keys are skipped. The first root that passes
                // a View demand ends the loop.
                bool hasRights = false;
                foreach (Telerik.Security.Permissions.ISecured secured in new ListModule().SecurityRoots.Values)
                {
                    Telerik.Security.Permissions.Rights  rights = secured.GetRights();
                    if (rights.Keys.Count > 0)
                    {
                        Telerik.Security.Permissions.ApplicationPermission applicationPermission = new Telerik.Security.Permissions.ApplicationPermission(secured,
                        Telerik.Security.Permissions.CrudRights.View);
                        if(applicationPermission.CheckDemand())
                        {
                            hasRights = true;
                            break;
                        }
                    }
                }
                if(hasRights)
                {
                    int countProvidersVisible = 0;
                    // With one registered provider the count stays 0. Counting stops at 2, and the
                    // result is true only then; for example, three providers with one visible
                    // gives 1, which is false.
                    if (ListManager.Providers.Count > 1)
                    {
                        foreach (System.Collections.Generic.KeyValuePair<string, ListProvider> provider in ListManager.Providers)
                        {
                            if (provider.Value.Visible)
                            {
                                countProvidersVisible++;
                                if (countProvidersVisible > 1)
                                    break;
                            }
                        }
                    }
                    return countProvidersVisible > 1;
                }
                return false;
            }
        }

		#endregion Properties

		#region Constructors (1) 

		/// <summary>
		/// Initializes a new instance of ListModulePersonalizationSetting.
		/// </summary>
		public ListModulePersonalizationSetting()
		{
            SettingText = Telerik.Lists.Resources.Messages.ListSettingsTitle;
		}

		#endregion Constructors 

		#region Methods

		protected override void CreateChildControls()
		{
			// Clearing first keeps repeated calls from adding a second container.
			Controls.Clear();

			using (CodeBenchmark.Start())
			{
				_container = new ListModulePersonalizationSettingContainer(this);
				LayoutTemplate.InstantiateIn(_container);
				Controls.Add(_container);

				// Without a Page the template is still built, but no providers are loaded, nothing
				// is selected and Save is not wired.
				if (Page != null)
				{
					LoadProviders(_container.ProviderDropDownList);

                    string defaultProvider = SettingManager.GetModuleValue<string>("defaultProvider", ModuleName);
                    if (!string.IsNullOrEmpty(defaultProvider))
                    {
                        // A saved provider that is no longer visible is not in the list, so the
                        // drop-down keeps its default selection.
                        SelectListByValue(_container.ProviderDropDownList, defaultProvider);
                    }

					_container.SaveButton.Click += SaveClicked;
				}
			}
		}
		
		private void SaveSettings()
		{
			using (CodeBenchmark.Start())
			{
                // Saves the selected item's value, which is the provider name, because
                // LoadProviders uses the name as both text and value.
                SettingManager.SaveModuleValue<string>("defaultProvider", ModuleName, _container.ProviderDropDownList.SelectedItem.Value);
			}
			// Raises the save event with false and the saved-settings message, after the value has
			// been written.
			RaiseSaveClicked(false, Resources.Messages.ListSettingsSaved);
		}
		
		private void SaveClicked(object sender, EventArgs e)
        {
            SaveSettings();
        }
		
		private static void LoadProviders(ListControl list)
		{
			// Only visible providers are listed, the same filter CanBecomeVisible counts.
			list.Items.Clear();
			foreach (System.Collections.Generic.KeyValuePair<string, ListProvider> provider in ListManager.Providers)
			{
				if (provider.Value.Visible)
					list.Items.Add(new ListItem(provider.Value.Name, provider.Value.Name));
			}
		}

		private static void SelectListByValue(ListControl list, string value)
		{
			ListItem foundItem = list.Items.FindByValue(value);
			// Selects the matching item's index; an unknown value changes nothing.
			if (foundItem != null)
				list.SelectedIndex = list.Items.IndexOf(foundItem);
		}

		private class DefaultTemplate : ITemplate
		{
			#region ITemplate Members

			/// <summary>
			/// Adds no controls to the container.
			/// </summary>
			public void InstantiateIn(System.Web.UI.Control container)
			{}

			#endregion
		}

		private class ListModulePersonalizationSettingContainer : GenericContainer<ListModulePersonalizationSetting>
		{
			private ListControl _ddlProvider;
			private IButtonControl _btnSave;

			public ListControl ProviderDropDownList
			{
				get
				{
					// Looks up the required ProviderDropDownList on first access and reuses it
					// afterwards.
					if (_ddlProvider == null)
						_ddlProvider = FindRequiredControl<ListControl>("ProviderDropDownList");
					return _ddlProvider;
				}
			}

			public IButtonControl SaveButton
			{
				get
				{
					if (_btnSave == null)
						_btnSave = (IButtonControl)FindRequiredControl<WebControl>("SaveListButton");
					return _btnSave;
				}
			}

			public ListModulePersonalizationSettingContainer(ListModulePersonalizationSetting owner)
				: base(owner)
			{}
		}
		#endregion
    }
}
