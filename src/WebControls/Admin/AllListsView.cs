namespace Telerik.Lists.WebControls.Admin
{
    using Cms.Web.UI;

	/// <summary>
	/// Container for the currently displayed list messages and all lists view controls.
	/// </summary>
	public class AllListsView : ViewModeControl<ListsControlPanel>
	{
		#region Properties

		/// <summary>
		/// Gets the list manager of the host control panel.
		/// </summary>
		public ListManager Manager
		{
			get
			{
				// Valid only once the view is hosted by a ListsControlPanel, since the manager
				// comes from the host.
				return this.Host.Manager;
			}
		}

		#endregion

		#region Overriden Members

		/// <summary>
		/// Creates available view controls.
		/// </summary>
		protected override void CreateViews()
		{
			// Each of these screens is bound to this container type, so the container can switch
			// between list and item screens.
			this.AddView<ListsAll<AllListsView>>();
			this.AddView<ListInsert<AllListsView>>();
			this.AddView<ListEdit<AllListsView>>();
			this.AddView<ListItemsAll<AllListsView>>();
            this.AddView<ListItemEdit<AllListsView>>();
			this.AddView<ListItemInsert<AllListsView>>();
		}

		/// <summary>
		/// Gets the additional template key, which is the name of the current provider.
		/// </summary>
		protected override string AdditionalTemplateKey
		{
			get
			{
				// Keying templates by provider name lets each provider carry its own set of view
				// templates.
				return this.Host.Manager.Provider.Name;
			}
		}

		#endregion
	}
}
