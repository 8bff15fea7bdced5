/*
 * Edits an ordered array of list ids for a list-display control. The chosen ids live in
 * selectedIds, which control state keeps together with the provider name across postbacks.
 * CreateChildControls resolves the provider, instantiates the dialog template, fills the provider
 * drop-down, binds a paged grid of all lists through an ObjectDataSource that reuses the current
 * ListManager, and binds a second grid of the selected lists. Every grid command or provider
 * switch edits selectedIds and calls RecreateChildControls, so both grids are rebuilt from the new
 * selection. ListsIdsConverter turns id arrays into semicolon-separated text and back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Globalization;
using Telerik.Cms.Web.UI;
using System.ComponentModel;
using System.Web;
using Telerik.Framework.Web;
using Telerik.Cms;
using Telerik.Cms.Personalization;
using Telerik.Configuration;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using Telerik.Security;
using Telerik.Security.Permissions;
using Telerik.Lists.Resources;

namespace Telerik.Lists.WebControls
{
	public class ListSelector : WebUITypeEditor<System.Guid[]>, IControlPropertyEditor
	{
		#region Fields

		/// <summary>
		/// Resource name of the built-in dialog markup, handed to ControlUtils.GetTemplate as the
		/// fallback when DialogTemplatePath is empty.
		/// </summary>
		public const string ListSelectorTemplate = @"Telerik.Lists.Resources.ControlTemplates.Backend.ListSelectorView.ascx";

		/// <summary>
		/// Order here is the display order of the selected grid and the order returned by Value.
		/// </summary>
		private List<Guid> selectedIds;
		private ITemplate dialogTemplate;
		private string providerName;

		private Container cntDialog;
		private ListManager manager;

		private Dictionary<string, object> dependentProps;
		private Type assemblyInfo = null;
		private Type localizationAssemblyInfo = null;

		#endregion

		#region Properties

		public override Guid[] Value
		{
			get
			{
				// ToArray returns a new array, so changing the result does not alter the stored
				// selection.
				return selectedIds.ToArray();
			}
			set
			{
				// A control that has no lists yet passes null.
				selectedIds = value == null ? new List<Guid>() : new List<Guid>(value);
				ChildControlsCreated = false; // force re-creation of child controls
			}
		}

		/// <summary>
		/// Gets or sets the path to ascx-file which contains the template used for rendering of the dialog
		/// </summary>
		[WebSysTemplate(ListSelectorTemplate, "", "/Lists/", true, "2009-02-04")]
		[Themeable(false)]
		[Browsable(false)]
		[Description("Gets or sets path to the template used for the rendering of the control.")]
		[Category("Appearance")]
		public string DialogTemplatePath
		{
			get
			{
				string controlTemplatePath = (string)ViewState["DialogTemplatePath"];
				if (!String.IsNullOrEmpty(controlTemplatePath))
					return controlTemplatePath;

				return String.Empty;
			}
			set
			{
				ViewState["DialogTemplatePath"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the template for the dialog
		/// </summary>
		[WebSysDescription(MessageDescriptions.App_DialogTemplate)]
		[DefaultValue(typeof(ITemplate), "")]
		[TemplateContainer(typeof(ListSelector))]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[Description("Gets or sets the DialogTemplate template.")]
		[Browsable(false)]
		public ITemplate DialogTemplate
		{
			// A null result from ControlUtils.GetTemplate is not cached, so every read repeats the
			// lookup until a template is found or assigned.
			get
			{
				// Automatically loads the template from the chosen skin

				if (dialogTemplate == null)
					dialogTemplate = ControlUtils.GetTemplate(
						this.DialogTemplatePath,
						ListSelector.ListSelectorTemplate,
						this.AssemblyInfo,
						this.LocalizationAssemblyInfo,
						this.GetType(),
						providerName);

				return dialogTemplate;
			}
			set
			{
				dialogTemplate = value;
			}
		}

		/// <summary>
		/// Defaults to the runtime type of this control when no type was assigned, as does
		/// LocalizationAssemblyInfo below; both are passed to ControlUtils.GetTemplate.
		/// </summary>
		public virtual Type AssemblyInfo
		{
			get
			{
				if (assemblyInfo == null)
					assemblyInfo = this.GetType();
				return assemblyInfo;
			}
			set { assemblyInfo = value; }
		}

		public virtual Type LocalizationAssemblyInfo
		{
			get
			{
				if (localizationAssemblyInfo == null)
					localizationAssemblyInfo = this.GetType();
				return localizationAssemblyInfo;
			}
			set
			{
				localizationAssemblyInfo = value;
			}
		}

		/// <summary>
		/// Created lazily with the provider name known at that moment; CreateChildControls
		/// overwrites the "ProviderName" entry on each build so it follows provider switches.
		/// </summary>
		public IDictionary<string, object> DependentProperties
		{
			get
			{
				if (dependentProps == null)
				{
					dependentProps = new Dictionary<string, object>();
					dependentProps.Add("ProviderName", providerName);
				}
				return dependentProps;
			}
		}

		#endregion

		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			//do nothing - Must be here to avoid empty div being presented
		}

		public override void RenderEndTag(HtmlTextWriter writer)
		{
			//do nothing - Must be here to avoid empty div being presented
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			if (Page != null)
				Page.RegisterRequiresControlState(this);
		}

		protected override void LoadControlState(object savedState)
		{
			if (savedState != null)
			{
				object[] values = (object[])savedState;
				providerName = (string)values[0];
				selectedIds = (List<Guid>)values[1];
			}
		}

		protected override object SaveControlState()
		{
			return new object[] { providerName, selectedIds };
		}


		protected override void CreateChildControls()
		{
			Controls.Clear();

			if (selectedIds == null)
				selectedIds = new List<Guid>();

			// Prepare available providers
			string[] arr = null;
			int i;

			// The array is sized to all providers but only visible ones are written, so hidden
			// ones leave null slots at the end; with providers A, B and a hidden C it holds {A, B,
			// null}, and the loop below skips the null.
			if (ListManager.Providers.Count > 1)
			{
				i = 0;
				arr = new string[ListManager.Providers.Count];
				foreach (ListProvider m in ListManager.Providers.Values)
					if (m.Visible)
						arr[i++] = m.Name;
			}

			// Check if the provider name is set from ListDisplay
			if (String.IsNullOrEmpty(providerName))
			{
				// An empty name is taken first from the containing IListDisplay, then from
				// ListManager.DefaultProviderName.
				if (TypeContainer != null)
					providerName = ((IListDisplay)TypeContainer).ProviderName;

				// Use default provider if still not found
				if (String.IsNullOrEmpty(providerName))
					providerName = ListManager.DefaultProviderName;
			}

			// Add dependent properties
			DependentProperties["ProviderName"] = providerName;

			// Check the manager
			if (manager == null || manager.Provider.Name != providerName)
				manager = new ListManager(providerName);

			cntDialog = new Container();

			// Load the template
			if (DialogTemplate == null)
			{
				// Check if the skin provides this template
				if (Page != null)
				{
					string templatePath = manager.Provider.CtrlPnlListSelectorDialogTemplate;
					if (File.Exists(Page.MapPath(templatePath)))
						DialogTemplate = Page.LoadTemplate(templatePath);
				}

				// Load the default template if none is specified or found in the skin
				if (DialogTemplate == null)
					DialogTemplate = new DefaultDialogTemplate();
			}

			// Instantiate the template
			DialogTemplate.InstantiateIn(cntDialog);

			// Setup template

			// Show selector only if there is more than one provider
			ListControl ddl = cntDialog.ProvidersList;
			if (arr != null)
			{
				foreach (string provider in arr)
				{
					if (!String.IsNullOrEmpty(provider))
					{
						// Underscores become spaces only in the shown text; the value keeps the
						// real name, so "My_Lists" displays as "My Lists" and still selects
						// "My_Lists".
						ListItem item = new ListItem(provider.Replace('_', ' '), provider);
						if (provider == providerName)
							item.Selected = true;
						ddl.Items.Add(item);
					}
				}
				ddl.SelectedIndexChanged += Providers_SelectedIndexChanged;
			}
			// The drop-down shows only with at least two entries; with one provider arr is null
			// and nothing is added, and with two providers of which one is hidden it has a single
			// entry and is hidden too.
			ddl.Visible = ddl.Items.Count > 1;


			// Paging passes "from" and "max" to GetLists and uses SelectCount for the total;
			// ObjectCreating hands over the current manager so the data source queries the chosen
			// provider instead of creating its own instance.
			ObjectDataSource ods = new ObjectDataSource();
			ods.ID = "ListsDataSource";
			ods.TypeName = "Telerik.Lists.ListManager";
			ods.SelectMethod = "GetLists";
			ods.MaximumRowsParameterName = "max";
			ods.StartRowIndexParameterName = "from";
			ods.SortParameterName = "sortExp";
			ods.SelectCountMethod = "SelectCount";
			ods.EnablePaging = true;
			ods.ObjectCreating += dataSource_ObjectCreating;
			cntDialog.Controls.Add(ods);

			// This grid binds itself through DataSourceID, while SelectedLists gets an explicit
			// list and is bound at the end, after the container is in the control tree.
			cntDialog.Lists.DataSourceID = ods.ID;
			cntDialog.Lists.DataKeyNames = new string[] { "ID" };
			cntDialog.Lists.RowCommand += Lists_RowCommand;

			// The selected grid is filled from the ids in their stored order, less those of lists
			// since deleted; its data keys give each row's list id.
			cntDialog.SelectedLists.DataSource = manager.GetListsByIds(Value);
			cntDialog.SelectedLists.DataKeyNames = new string[] { "ID" };
			cntDialog.SelectedLists.RowCommand += SelectedLists_RowCommand;
			cntDialog.SelectedLists.DataBound += SelectedLists_DataBound;

			// Add dialog to the control tree and databind
			Controls.Add(cntDialog);
			cntDialog.SelectedLists.DataBind();
		}

		/// <summary>
		/// Selected ids belong to the old provider, so they are dropped before the rebuild reads
		/// the new name.
		/// </summary>
		private void Providers_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Clear the selection made for the previous provider
			selectedIds.Clear();

			// Switch to the new provider
			ListControl ddl = (ListControl)sender;
			providerName = ddl.SelectedValue;
			RecreateChildControls();
		}

		private void dataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
		{
			e.ObjectInstance = manager;
		}

		private void Lists_RowCommand(object sender, GridViewCommandEventArgs e)
		{
			if (e.CommandName == "select")
			{
				GridView view = (GridView)sender;
				// CommandArgument is the row's index on the current page, which indexes DataKeys
				// to give the list id; an id already chosen is ignored, so the selection holds no
				// duplicates.
				Guid id = (Guid)view.DataKeys[Convert.ToInt32(e.CommandArgument)].Value;
				if (!selectedIds.Contains(id))
				{
					selectedIds.Add(id);
					RecreateChildControls();
				}
			}
		}

		private void SelectedLists_RowCommand(object sender, GridViewCommandEventArgs e)
		{
			// The row's data key gives the list id, and its position in selectedIds, which may
			// also hold ids of lists since deleted that have no row.
			Guid id = (Guid)((GridView)sender).DataKeys[Convert.ToInt32(e.CommandArgument)].Value;
			int selectedIndex = selectedIds.IndexOf(id);

			switch (e.CommandName)
			{
				case "remove":
					selectedIds.RemoveAt(selectedIndex);
					RecreateChildControls();
					break;

				case "moveUp":
					// Removing then inserting one place earlier swaps with the neighbour: [a, b,
					// c] with moveUp on b gives [a, c] and then [b, a, c]; moveDown on b gives [a,
					// c] and then [a, c, b].
					selectedIds.RemoveAt(selectedIndex);
					selectedIds.Insert(selectedIndex - 1, id);
					RecreateChildControls();
					break;

				case "moveDown":
					selectedIds.RemoveAt(selectedIndex);
					selectedIds.Insert(selectedIndex + 1, id);
					RecreateChildControls();
					break;
			}
		}

		/// <summary>
		/// Relies on the column layout of the selected grid: cell 1 holds the Up button and cell 2
		/// the Down button, as in DefaultDialogTemplate, so a custom template must keep those
		/// positions. With a single row both buttons are hidden.
		/// </summary>
		private void SelectedLists_DataBound(object sender, EventArgs e)
		{
			// Hide the up button for the first item
			if (cntDialog.SelectedLists.Rows.Count > 0)
			{
				GridViewRow firstRow = cntDialog.SelectedLists.Rows[0];
				Control firstButton = firstRow.Cells[1].Controls[0];
				if (firstButton != null)
					firstButton.Visible = false;
				else
					throw new Exception("Can't find required IButtonControl 'up'");

				// Hide the down button for the last item
				GridViewRow lastRow = cntDialog.SelectedLists.Rows[cntDialog.SelectedLists.Rows.Count - 1];
				Control lastButton = lastRow.Cells[2].Controls[0];
				if (lastButton != null)
					lastButton.Visible = false;
				else
					throw new Exception("Can't find required IButtonControl 'down'");
			}
		}

		#region Dialog container

		/// <summary>
		/// Each property looks up its control by ID on every access; the IDs must match those set
		/// in the dialog template.
		/// </summary>
		class Container : GenericContainer
		{
			public GridView Lists
			{
				get
				{
					return GetControl<GridView>("lists", true);
				}
			}

			public GridView SelectedLists
			{
				get
				{
					return GetControl<GridView>("selectedLists", true);
				}
			}

			public ListControl ProvidersList
			{
				get
				{
					return GetControl<ListControl>("providersList", true);
				}
			}
		}

		#endregion

		#region Template

		private class DefaultDialogTemplate : ITemplate
		{
			/// <summary>
			/// Creates the controls with the IDs the Container expects; AutoPostBack on the
			/// drop-down posts a provider change at once so Providers_SelectedIndexChanged runs.
			/// The all-lists grid shows five rows per page and sorts by Name.
			/// </summary>
			public void InstantiateIn(Control container)
			{
				// Providers
				DropDownList ddlProvider = new DropDownList();
				ddlProvider.ID = "providersList";
				ddlProvider.AutoPostBack = true;
				container.Controls.Add(ddlProvider);

				Label dialogLabel = new Label();
				dialogLabel.Text = Messages.AllLists;
				container.Controls.Add(dialogLabel);

				GridView gv = new GridView();
				gv.ID = "lists";
				gv.AutoGenerateColumns = false;
				gv.CellPadding = 1;
				gv.AllowPaging = true;
				gv.PageSize = 5;
				gv.AllowSorting = true;
				gv.Width = Unit.Percentage(100);

				BoundField bf = new BoundField();
				bf.DataField = "Name";
				bf.HeaderText = Messages.Name;
				bf.SortExpression = "Name";
				gv.Columns.Add(bf);

				ButtonField btn = new ButtonField();
				btn.ButtonType = ButtonType.Link;
				btn.Text = Messages.Select;
				btn.CommandName = "select";
				gv.Columns.Add(btn);

				container.Controls.Add(gv);

				dialogLabel = new Label();
				dialogLabel.Text = Messages.SelectedLists;
				container.Controls.Add(dialogLabel);

				gv = new GridView();
				gv.ID = "selectedLists";
				gv.DataKeyNames = new string[] { "ID" };
				gv.AutoGenerateColumns = false;
				gv.CellPadding = 1;
				gv.Width = Unit.Percentage(100);

				bf = new BoundField();
				bf.HeaderText = Messages.Name;
				bf.DataField = "Name";
				gv.Columns.Add(bf);

				btn = new ButtonField();
				btn.ButtonType = ButtonType.Link;
				btn.Text = Messages.Up;
				btn.CommandName = "moveUp";
				btn.HeaderText = Messages.Move;
				gv.Columns.Add(btn);

				btn = new ButtonField();
				btn.ButtonType = ButtonType.Link;
				btn.Text = Messages.Down;
				btn.CommandName = "moveDown";
				btn.HeaderText = Messages.Move;
				gv.Columns.Add(btn);

				btn = new ButtonField();
				btn.ButtonType = ButtonType.Link;
				btn.Text = Messages.Remove;
				btn.CommandName = "remove";
				gv.Columns.Add(btn);

				container.Controls.Add(gv);
			}
		}

		#endregion
	}

	/// <summary>
	/// TypeConverter for Value, must serialize Guid[] to semicolon separated list lik "id1;id2;id3..."
	/// </summary>
	public class ListsIdsConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return ((sourceType == typeof(string)) || base.CanConvertFrom(context, sourceType));
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return ((destinationType == typeof(string)) || base.CanConvertTo(context, destinationType));
		}

		/// <summary>
		/// Splits on ';', trims each part and skips empty ones, so " id1; id2;" gives two ids; a
		/// part that is not a Guid makes the Guid constructor throw a FormatException.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			if (value is string)
			{
				List<Guid> ids = new List<Guid>();
				string[] arr = ((string)value).Split(';');
				string txt;

				foreach (string t in arr)
				{
					txt = t.Trim();
					if (!String.IsNullOrEmpty(txt))
						ids.Add(new Guid(txt));
				}
				return ids.ToArray();
			}
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == null)
				throw new ArgumentNullException("destinationType");

			// Every id is followed by ';', so two ids become "id1;id2;" and an empty array becomes
			// ""; ConvertFrom drops the empty last part, so the text converts back to the same
			// ids.
			if ((destinationType == typeof(string)) && (value is Guid[]))
			{
				StringBuilder sb = new StringBuilder();
				foreach (Guid id in (Guid[])value)
				{
					sb.Append(id.ToString());
					sb.Append(';');
				}
				return sb.ToString();
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
