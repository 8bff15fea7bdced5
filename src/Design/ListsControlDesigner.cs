/*
 * Builds the design-time editor for a ListDisplay control. CreateChildControls loads a template
 * into a Container, wires a picker that opens a PropertyEditorDialog for the ListsIds property,
 * and binds a grid of the selected lists fetched through a ListManager for the component's
 * provider. It also fills the mode selectors from the ListDisplay.ListDisplayMode enum. Every
 * handler writes its change to the designed component and then calls RecreateChildControls, so the
 * whole UI is rebuilt from the component's current values. The handlers read component, manager,
 * selectedIds and cnt, which only CreateChildControls assigns, and only when DesignedControl is
 * set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Web.UI;
using Telerik.Framework.Web;
using Telerik.Framework.Web.Design;
using Telerik.Lists.WebControls.Admin;
using Telerik.Lists.WebControls;
using Telerik.Lists.Resources;

namespace Telerik.Lists.Design
{
    /// <summary>
    /// Represents control designer for list module control.
    /// </summary>
    public class ListsControlDesigner : ControlDesigner
    {
		#region Inner Classes

		/// <summary>
		/// Typed access to controls in the instantiated template, found by ID. Picker and
		/// SelectedLists (fetched with true) are used without null checks, while Edit, Mode and
		/// AllModes (fetched with false) are checked for null before use.
		/// </summary>
		protected class Container : GenericContainer
		{
			#region Properties

			public IButtonControl Picker
			{
				get { return this.GetControl<IButtonControl>("picker", true); }
			}

			public HyperLink Edit
			{
				get { return this.GetControl<HyperLink>("edit", false); }
			}

			public GridView SelectedLists
			{
				get { return this.GetControl<GridView>("selectedLists", true); }
			}

			public ListControl Mode
			{
				get { return this.GetControl<ListControl>("Mode", false); }
			}

			public ListControl AllModes
			{
				get { return this.GetControl<ListControl>("AllModes", false); }
			}
			#endregion
		}
		#endregion

		#region Members

		/// <summary>
		/// Constant containing the template used for the design-time appearance of the control.
		/// </summary>
		public const string ListsControlDesignerTemplate = "Telerik.Lists.Resources.ControlTemplates.Backend.ListsDesignerView.ascx";

		/// <summary>
		/// Cache filled lazily by the ItemTemplate getter and kept across rebuilds.
		/// </summary>
		private ITemplate itemTemplate;
		/// <summary>
		/// A new container is created on each CreateChildControls, so handlers wired to the
		/// previous one go away with it.
		/// </summary>
		private ListsControlDesigner.Container cnt;
		
		private PropertyEditorDialog editorDialog;
		/// <summary>
		/// The designed control, cast to ListDisplay; every handler reads and writes its
		/// properties.
		/// </summary>
		private ListDisplay component;
        /// <summary>
        /// Property descriptors of the component, used to look up ListsIds and Mode.
        /// </summary>
        private PropertyDescriptorCollection properties;
		/// <summary>
		/// Also passed to the template loader by ItemTemplate. The first read in
		/// CreateChildControls happens before this is assigned, so that load sees the value from an
		/// earlier run, or null.
		/// </summary>
		private string providerName;
		/// <summary>
		/// Kept across rebuilds and replaced only when the resolved provider name changes.
		/// </summary>
		private ListManager manager;
        /// <summary>
        /// Working copy of component.ListsIds. A Remove row command edits this copy and writes it
        /// back as a new array.
        /// </summary>
        private List<Guid> selectedIds;
        private Type assemblyInfo;
        private Type localizationAssemblyInfo;
        #endregion

		#region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ListsControlDesigner"/> class.
        /// </summary>
		public ListsControlDesigner()
		{
		}
		#endregion

		#region Properties

        /// <summary>
        /// Gets or sets the ItemTemplate template.
        /// </summary>
        /// <value>The item template.</value>
        [WebSysDescription("ListDisplay_SimpleListTemplate_Desc")]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DefaultValue(typeof(ITemplate), "")]
        [Browsable(false)]
        [Description("Gets or sets the ItemTemplate template.")]
        [TemplateContainer(typeof(ListsControlDesigner))]
        public ITemplate ItemTemplate
        {
            get
            {
                if (this.itemTemplate == null)
                {
                    // Loads through ControlUtils from the path, the embedded template name, both
                    // assembly types and the provider. The result is cached until the setter
                    // replaces it.
                    this.itemTemplate = ControlUtils.GetTemplate(this.ItemTemplatePath, ListsControlDesignerTemplate, this.AssemblyInfo, this.LocalizationAssemblyInfo, this.GetType(), providerName);
                }
                return this.itemTemplate;
            }
            // Assigning null clears the cache, so the next get loads the template again.
            set { this.itemTemplate = value; }
        }

        /// <summary>
        /// Gets or sets path to the template used for the rendering of the control.
        /// </summary>
        /// <value>The item template path.</value>
        [WebSysTemplate(ListsControlDesigner.ListsControlDesignerTemplate, "ListsControlDesigner_Template_Desc", "/Lists/", true, "2009-01-16")]
        [Themeable(false)]
        [Category("Appearance")]
        [Browsable(false)]
        [Description("Gets or sets path to the template used for the rendering of the control.")]
		public string ItemTemplatePath
		{
			get
			{
				// Stored in ViewState. An unset value reads as an empty string, never null.
				object path = this.ViewState["ItemTemplatePath"];
				if (path != null)
				{
					return (string)path;
				}
				return string.Empty;
			}
			set
			{
				this.ViewState["ItemTemplatePath"] = value;
			}
		}
		#endregion

        #region Public Methods

        public virtual Type AssemblyInfo
        {
            get
            {
                // Defaults lazily to the designer's runtime type. Assigning null restores that
                // default on the next read.
                if (this.assemblyInfo == null)
                {
                    this.assemblyInfo = this.GetType();
                }
                return this.assemblyInfo;
            }
            set
            {
                this.assemblyInfo = value;
            }
        }

        public virtual Type LocalizationAssemblyInfo
        {
            get
            {
                // Same lazy default as AssemblyInfo, but for localization lookups.
                if (this.localizationAssemblyInfo == null)
                {
                    this.localizationAssemblyInfo = this.GetType();
                }
                return this.localizationAssemblyInfo;
            }
            set
            {
                this.localizationAssemblyInfo = value;
            }
        }

        /// <summary>
        /// See base class documentation.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
        }
        /// <summary>
        /// See base class documentation.
        /// </summary>
        public override void RenderEndTag(HtmlTextWriter writer)
        {
        }
		#endregion

		#region Protected Methods

        protected override void CreateChildControls()
        {
            // Clearing first keeps RecreateChildControls from stacking a second dialog and
            // container.
            this.Controls.Clear();

            this.cnt = new ListsControlDesigner.Container();

            if (ItemTemplate == null && this.Page != null)
            {
                string templateUrl = this.ItemTemplatePath;
                // The file is loaded only if the mapped path exists on disk. Otherwise
                // ItemTemplate stays as it was.
                if (File.Exists(this.Page.MapPath(templateUrl)))
                {
                    this.ItemTemplate = this.Page.LoadTemplate(templateUrl);
                }
            }

            ItemTemplate.InstantiateIn(this.cnt);

            // Without a designed control, only the template is shown and the grid is bound with no
            // data source.
            if (this.DesignedControl != null)
            {
                this.component = (ListDisplay)this.DesignedControl;

                this.editorDialog = new PropertyEditorDialog();
                this.editorDialog.TypeContainer = this.component;
                // The dialog reports its result through EditorDialog_PropertyChanged.
                this.editorDialog.PropertyChanged += this.EditorDialog_PropertyChanged;
                this.Controls.Add(this.editorDialog);

                this.properties = TypeDescriptor.GetProperties(this.component);
                this.providerName = this.component.ProviderName;
                // An empty ProviderName falls back to the configured default. For example, ""
                // becomes ListManager.DefaultProviderName.
                if (String.IsNullOrEmpty(this.providerName))
                {
                    this.providerName = ListManager.DefaultProviderName;
                }
                // Reusing the manager avoids creating a new one on every rebuild when the provider
                // is unchanged.
                if (this.manager == null || this.manager.Provider.Name != this.providerName)
                {
                    this.manager = new ListManager(this.providerName);
                }

                {
                    PropertyDescriptor prop = this.properties.Find("ListsIds", false);

                    // The editor type comes from the ListsIds descriptor. Picker_Command passes it
                    // unchanged to the dialog.
                    this.cnt.Picker.CommandName = this.GetEditorType(prop);
                    this.cnt.Picker.CommandArgument = "ListsIds";
                    this.cnt.Picker.Command += this.Picker_Command;

                    // Copying means a null ListsIds becomes an empty list instead of failing the
                    // later ToArray.
                    if (this.component.ListsIds != null)
                    {
                        this.selectedIds = new List<Guid>(this.component.ListsIds);
                    }
                    else
                    {
                        this.selectedIds = new List<Guid>();
                    }

                    // Rows are bound in the order returned by the provider, which leaves out
                    // lists since deleted, so row commands take the list id from the row's data
                    // key rather than from selectedIds by position.
                    this.cnt.SelectedLists.DataSource = this.manager.GetListsByIds(this.selectedIds.ToArray());
                    // The ID data key is what SelectedLists_RowCommand reads back for each row.
                    this.cnt.SelectedLists.DataKeyNames = new string[] { "ID" };
                    this.cnt.SelectedLists.RowCommand += this.SelectedLists_RowCommand;
                    this.cnt.SelectedLists.RowDataBound += this.SelectedLists_RowDataBound;

                    // SetMode selects the item whose value equals the enum name; when none
                    // matches, nothing stays selected. Mode and AllModes are optional.
                    string modeName = this.component.Mode.ToString();
                    if (this.cnt.Mode != null)
                    {
                        this.cnt.Mode.AutoPostBack = true;
                        this.cnt.Mode.SelectedIndexChanged += this.Mode_SelectedIndexChanged;
                        this.SetMode(modeName, this.cnt.Mode);
                    }

                    if (this.cnt.AllModes != null)
                    {
                        // The descriptor variable is reused for the Mode property, whose enum type
                        // fills AllModes.
                        prop = this.properties.Find("Mode", false);

                        this.cnt.AllModes.AutoPostBack = true;
                        this.cnt.AllModes.SelectedIndexChanged += this.Mode_SelectedIndexChanged;

                        this.BindAllModesDropDown(modeName, prop);
                    }

                    // The edit link is optional.
                    if (this.cnt.Edit != null)
                    {
                        // Points at the all-lists view inside the Lists control panel.
                        this.cnt.Edit.NavigateUrl = this.CreateRootViewCommand(string.Empty, new Type[] { typeof(ListsControlPanel), typeof(AllListsView), typeof(ListsAll<AllListsView>) });

                        // Users without View rights on the provider do not see the edit link at
                        // all.
                        if (!(this.manager.GetPermission(Telerik.Security.Permissions.CrudRights.View).CheckDemand()))
                        {
                            this.cnt.Edit.Visible = false;
                        }
                        else
                        {
                            // On confirm, the link is followed. On cancel, the parent refreshes
                            // its control manager and goes to the Lists module page instead.
                            this.cnt.Edit.Attributes.Add("onclick", "if(confirm('" + Messages.SavePropertyChanges + "')){return true;}else{parent.controlManager.Refresh(); parent.location='Modules.aspx?module=Lists'; return false;}");
                        }
                    }
                }
            }

            // The container is added after the dialog, so the dialog comes first in Controls.
            this.Controls.Add(this.cnt);
            // Binding here fires SelectedLists_RowDataBound for each row.
            this.cnt.SelectedLists.DataBind();
        }

        /// <summary>
        /// Both mode selectors route through here. A ListControl's Text is its selected value,
        /// which Enum.Parse accepts as a member name or a number. An AllModes value such as "3"
        /// therefore yields the member with value 3. Text that is neither a name nor a number makes
        /// Enum.Parse throw.
        /// </summary>
        public override void UpdateProperty(object ctrl, object component)
        {
            string val = ((ITextControl)ctrl).Text;
            ((ListDisplay)component).Mode = (ListDisplay.ListDisplayMode)Enum.Parse(typeof(ListDisplay.ListDisplayMode), val);
        }

        private void SetMode(string value, ListControl list)
        {
            // Clears the selection first so that, when no item matches, nothing stays selected.
            list.ClearSelection();
            ListItem li = list.Items.FindByValue(value);
            if (li != null)
            {
                li.Selected = true;
            }
        }

        private void Redirect(string url)
        {
            // Closes the designer window before the client script navigates the parent page.
            this.OnCloseWindow(EventArgs.Empty);
            string script = "parent.location='" + url + "';";
            // The fixed "redirect" key lets only one such script block register per page render.
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "redirect", script, true);
        }

        /// <summary>
        /// Enum.GetNames and Enum.GetValues both order their entries by underlying value, so index
        /// i pairs a name with its value. A member named X with value 3 becomes an item with text
        /// "X" and value "3". The selection matches on the name, while the item value is the
        /// number.
        /// </summary>
        private void BindAllModesDropDown(string name, PropertyDescriptor desc)
        {
            string[] names = Enum.GetNames(desc.PropertyType);
            Array values = Enum.GetValues(desc.PropertyType);
            for (int i = 0; i < values.Length; i++)
            {
                int val = (int)values.GetValue(i);
                ListItem li = new ListItem(names[i], val.ToString());
                if (names[i] == name)
                {
                    li.Selected = true;
                }
                this.cnt.AllModes.Items.Add(li);
            }
        }

        private void Mode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Writes the new mode and rebuilds, so the selectors and grid reflect the choice.
            this.UpdateProperty(sender, component);
            this.RecreateChildControls();
        }

        private void Picker_Command(object sender, CommandEventArgs e)
        {
            string propertyName = (string)e.CommandArgument;
            // The command name carries the editor type and the argument carries the property name,
            // both set in CreateChildControls.
            this.editorDialog.Show(propertyName, e.CommandName, this.component.ListsIds, this.component);
        }

        private void EditorDialog_PropertyChanged(object source, PropertyValueChangedEventArgs e)
        {
            // Any value that is not a Guid array becomes null, which the next rebuild treats as an
            // empty selection.
            this.component.ListsIds = e.PropertyValue as Guid[];
            // Notifies the host that the component changed before the UI is rebuilt from it.
            this.OnPropertyChanged(EventArgs.Empty);
            this.RecreateChildControls();
        }
        private void SelectedLists_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // The command argument is the row index, and the row's data key is the list id.
            int index = Convert.ToInt32(e.CommandArgument);
            Guid id = (Guid)this.cnt.SelectedLists.DataKeys[index].Value;
            switch (e.CommandName)
            {
                case "Remove":
                    // List.Remove drops only the first occurrence of the id.
                    this.selectedIds.Remove(id);
                    this.component.ListsIds = this.selectedIds.ToArray();
                    this.OnPropertyChanged(EventArgs.Empty);
                    this.RecreateChildControls();
                    break;
                case "View":
                    // Sends the parent page to the item list of the clicked list, with the id as
                    // Param.
                    this.Redirect("Modules.aspx?module=Lists&route=ListsControlPanel.AllListsView.ListItemsAll`1&Param=" + id);
                    break;
            }
        }

        /// <summary>
        /// Sets up the second cell of each data row: it is hidden without View rights, otherwise
        /// its first control gets a confirm prompt.
        /// </summary>
        private void SelectedLists_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow && e.Row.Cells[1] != null)
            {
                if (!(this.manager.GetPermission(Telerik.Security.Permissions.CrudRights.View).CheckDemand()))
                {
                    e.Row.Cells[1].Visible = false;
                }
                else
                {
                    // Each row's data item is one of the lists that GetListsByIds returned.
                    Guid id = ((INamedList)e.Row.DataItem).ID;

                    WebControl link = (WebControl)e.Row.Cells[1].Controls[0];
                    if (link != null)
                    {
                        // Same confirm pattern as the edit link, but the cancel path opens this
                        // list by Id in the Lists module.
                        link.Attributes.Add("onclick", "if(confirm('" + Messages.SavePropertyChanges + "')){return true;}else{parent.controlManager.Refresh(); parent.location='Modules.aspx?module=Lists&Id=" + id.ToString() + "'; return false;}");
                    }
                }
            }
        }

        private void Edit_Command(object sender, CommandEventArgs e)
        {
            // Closes the dialog and sends the parent page to the Lists module.
            this.Redirect("Modules.aspx?module=Lists");
        }
		#endregion
    }
}
