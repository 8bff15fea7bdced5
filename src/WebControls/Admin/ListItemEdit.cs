using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Cms.Web;

namespace Telerik.Lists.WebControls.Admin
{

    /// <summary>
    /// Control for managing a list item of a list.
    /// </summary>
    /// <typeparam name="THost">The type of the host (unused).</typeparam>
    public class ListItemEdit<THost> : Telerik.Cms.Web.UI.ViewModeControl<THost> where THost : AllListsView
    {
        /// <summary>
        /// The path to the Layout Template used by this Control.
        /// </summary>
        public const string ListItemEditTemplateName = "Telerik.Lists.Resources.ControlTemplates.Backend.ListItemEdit.ascx";

        /// <summary>
        /// The path to the Layout Template set for this Control.
        /// </summary>
        string layoutTemplatePath;

        /// <summary>
        /// Gets the location of the Layout template with which this Control is initialized.
        /// </summary>
        /// <returns>A string containing absolute virtual path to the template.</returns>
        protected override string LayoutTemplateName
        {
            get { return ListItemEditTemplateName; }
        }

        /// <summary>
        /// Gets or sets the path to the Layout Template used by this Control.
        /// </summary>
        /// <value>The body of the Property.</value>
        [WebSysTemplate(ListItemEditTemplateName, "ListItemEdit_Template_Desc", "/Lists/", false, "2009-01-16")]
        public override string LayoutTemplatePath
        {
            get { return layoutTemplatePath; }
            set { layoutTemplatePath = value; }
        }

        INamedList list;

        IListItem item;
        /// <summary>
        /// Lazily loaded and cached; InitializeControls fills the field directly, which makes it
        /// available before Title is read.
        /// </summary>
        private IListItem ListItem
        {
            get
            {
                if (item == null && DataItemId != Guid.Empty)
                    item = Host.Manager.GetListItem(DataItemId);
                return item;
            }
        }

        /// <summary>
        /// Gets or sets the title of the control (shown in the work area header). Defaults to "{$Lists.Resources.Messages,EditListItem}: {item.Headline]" or "New list item" if no item is provided (see ListItemInsert)
        /// </summary>        
        public override string Title
        {
            get
            {
                // An item with an empty ID falls back to the base title, the one used by the
                // new-item screen.
                if (ListItem.ID != Guid.Empty)
                    return Telerik.Lists.Resources.Messages.EditListItem + ListItem.Headline;
                else
                    return base.Title;
            }
            set
            {
                base.Title = value;
            }
        }



        /// <summary>
        /// Gets the headline - the textbox where one can settle the new headline.
        /// </summary>        
        public IEditableTextControl Headline
        {
            get
            {
                return Container.GetControl<IEditableTextControl>("headline", false);
            }
        }




        /// <summary>
        /// Gets the content - the HTML editor that is used to modify the HTML content of the list item.
        /// </summary>        
        public Telerik.Web.UI.RadEditor Content
        {
            get
            {
                return Container.GetControl<Telerik.Web.UI.RadEditor>("content", true);
            }
        }



        /// <summary>
        /// Gets the save button.
        /// </summary>        
        public IButtonControl SaveButton
        {
            get
            {
                return Container.GetControl<IButtonControl>("saveButton", true);
            }
        }



        /// <summary>
        /// Gets the cancel button.
        /// </summary>        
        public HyperLink CancelButton
        {
            get
            {
                return Container.GetControl<HyperLink>("cancelButton", true);
            }
        }



        /// <summary>
        /// Gets the title of the page.
        /// </summary>
        /// <value>The title.</value>        
        public ITextControl ListTitle
        {
            get
            {
                return Container.GetControl<ITextControl>("title", false);
            }
        }

        /// <summary>
        /// Gets the Faq section.
        /// </summary>        
        public HtmlGenericControl FaqSection
        {
            get { return Container.GetControl<HtmlGenericControl>("divFaq", false); }
        }

        /// <summary>
        /// Gets the Work area section of the management pages.
        /// </summary>        
        protected HtmlGenericControl WorkAreaSection
        {
            get { return Container.GetControl<HtmlGenericControl>("divWorkArea", false); }
        }


        ///<summary>
        /// Gets the literal in the save changes button.
        /// </summary>
        public ITextControl SaveButtonLiteral
        {
            get
            {
                return Container.GetControl<ITextControl>("saveButtonLiteral", true);
            }
        }

        protected override string AdditionalTemplateKey
        {
            get
            {
                return Host.Manager.Provider.Name;
            }
        }



        Guid listId = Guid.Empty;
        Guid itemId = Guid.Empty;
        /// <summary>
        /// Initializes the passed Control.
        /// </summary>
        /// <param name="viewContainer">The <see cref="T:System.Web.UI.Control"></see> to initialize.</param>
        protected override void InitializeControls(Control viewContainer)
        {
            base.InitializeControls(viewContainer);

            itemId = DataItemId;
            // The item has to be loaded first: its Parent gives the list id used by the cancel
            // link and the data source.
            item = Host.Manager.GetListItem(itemId);
            listId = item.Parent.ID;
            list = Host.Manager.GetList(listId);

            var itemsDataSource = new ObjectDataSource();
            itemsDataSource.ID = "ListItemsDataSource";
            itemsDataSource.TypeName = "Telerik.Lists.ListManager";
            itemsDataSource.SelectMethod = "GetListItems";
            itemsDataSource.SelectParameters.Add("parentId", listId.ToString());
            itemsDataSource.ObjectCreating += new ObjectDataSourceObjectEventHandler(dataSource_ObjectCreating);
            Controls.Add(itemsDataSource);

            //initialize the cancel button
            if (CancelButton != null)
                CancelButton.NavigateUrl = this.CreateHostViewCommand<ListItemsAll<AllListsView>>(listId.ToString());

            //initialize the list name text box
            if (Headline != null)
                Headline.Text = item.Headline;
            // Stored content keeps links in an unresolved form; resolving them to URLs here lets
            // the editor show working links, and SaveListItem turns them back.
            if (item.HasDynamicLinks)
            {
                Content.Content = LinkParser.ResolveLinks(item.Content, new GetItemUrl(Telerik.Cms.Engine.ContentManager.ResolveItemUrl), null, true, false);
            }
            else
            {
                Content.Content = item.Content;
            }

            this.SaveButtonLiteral.Text = Telerik.Lists.Resources.Messages.SaveChanges;
            if (ListTitle != null)
            {
                ListTitle.Text = Telerik.Lists.Resources.Messages.EditListItem;
            }

            //init the save button ("Save Changes")
            SaveButton.CommandName = "Save";
            SaveButton.Command += new CommandEventHandler(this.Button_Command);

            if (this.FaqSection != null)
            {
                bool show = Telerik.Personalization.PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showFaq", true);
                this.FaqSection.Visible = show;
                if (!show)
                {
                    if (this.WorkAreaSection != null)
                    {
                        string css = this.WorkAreaSection.Attributes["class"];
                        if (!css.Contains("noInfoColumn"))
                        {
                            css += " noInfoColumn";
                        }
                        this.WorkAreaSection.Attributes["class"] = css;
                    }
                }
            }
        }




        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.PreRender"></see> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }


        /// <summary>
        /// Handles the ObjectCreating event of the dataSource control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.ObjectDataSourceEventArgs"/> instance containing the event data.</param>
        void dataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
        {
            e.ObjectInstance = Host.Manager;
        }

        /// <summary>
        /// Manages button click events.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.CommandEventArgs"/> instance containing the event data.</param>
        protected virtual void Button_Command(object sender, CommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "Save":
                    SaveListItem();
                    break;
            }
        }

        /// <summary>
        /// Saves a list item - i.e. it's HTML content, headline etc.
        /// </summary>
        protected virtual void SaveListItem()
        {
            if (Headline != null)
                item.Headline = Headline.Text;
            // Links are unresolved before storing, the opposite of the conversion done when
            // loading the editor.
            item.Content = Telerik.Cms.Web.LinkParser.UnresolveLinks(Content.Content);
            // Demand throws when the user lacks modify rights, so nothing is saved; the field
            // changes above stay only on the in-memory item.
            Host.Manager.GetPermission(Telerik.Security.Permissions.CrudRights.Modify).Demand();
            Host.Manager.SaveListItem(item);
            // After saving, the user returns to the overview of the parent list, which was taken
            // from the item in InitializeControls.
            NavigateHostCommand<ListItemsAll<AllListsView>>(listId.ToString());
        }
    }
}
