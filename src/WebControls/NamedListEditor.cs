/*
 * Creates a new named list or renames an existing one through a ListManager. CreateChildControls
 * falls back to the default provider and resolves a template: the assigned ItemTemplate, else the
 * provider's template file when it exists, else a built-in layout. It instantiates that template
 * into a private Container that finds the title box and buttons by ID, then configures it for
 * editing when ListId is set or for creation when it is empty. Provider name and list id persist
 * through control state, and setting either forces a rebuild. Button commands check permissions,
 * save the list and raise Saved, or raise Canceled.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Cms.Web.UI;
using Telerik.Lists.Resources;
using Telerik.Security.Permissions;
using Telerik.Web;
using Telerik.Web.UI;

namespace Telerik.Lists.WebControls
{
    [ToolboxData("<{0}:NamedListEditor runat=\"server\"></{0}:NamedListEditor>")]
    public class NamedListEditor : CompositeControl
    {
        /// <summary>
        /// Keys into the control's Events list, compared by reference; being static, every instance
        /// uses the same two key objects.
        /// </summary>
        private static object EventSavedKey = new object();
        private static object EventCanceledKey = new object();

        #region Create the template internally

        /// <summary>
        /// Built-in layout used when no ItemTemplate is assigned and the provider's template file
        /// is missing; its control IDs are exactly the ones Container looks up.
        /// </summary>
        private class DefaultTemplate : ITemplate
        {
            void ITemplate.InstantiateIn(Control container)
            {
                LinkButton cancelAndGoBack = new LinkButton();
                cancelAndGoBack.Text = Messages.CancelAndGoBack;
                // The ID must match Container.CancelAndGoBackButton, and CausesValidation is off
                // so going back works even with an empty title.
                cancelAndGoBack.ID = "cancelAndGoBackButton";
                cancelAndGoBack.CausesValidation = false;
                container.Controls.Add(cancelAndGoBack);

                HtmlGenericControl header = new HtmlGenericControl("h3");
                Label editorTitle = new Label();
                // Optional: Container tolerates a template without editorTitle, and the heading
                // text is only set when this control is found.
                editorTitle.ID = "editorTitle";
                header.Controls.Add(editorTitle);
                container.Controls.Add(header);

                HtmlGenericControl ul = new HtmlGenericControl("ul");
                HtmlGenericControl li = new HtmlGenericControl("li");
                ul.Controls.Add(li);

                TextBox titleText = new TextBox();
                titleText.ID = "titleText";
                Label label = new Label();
                label.Text = Messages.ListTitle;
                label.AssociatedControlID = titleText.ID;
                li.Controls.Add(label);
                li.Controls.Add(titleText);

                // Bound to the "listName" group, which only the save and create buttons use, so
                // the cancel buttons never trigger it.
                RequiredFieldValidator requiredName = new RequiredFieldValidator();
                requiredName.ControlToValidate = titleText.ID;
                requiredName.ErrorMessage = Messages.RequiredField;
                requiredName.Text = Messages.RequiredField;
                requiredName.Display = ValidatorDisplay.Dynamic;
                requiredName.ValidationGroup = "listName";
                li.Controls.Add(requiredName);

                // Reuses the li variable for a second item holding the action buttons; the first
                // item is already attached to ul.
                li = new HtmlGenericControl("li");
                li.Attributes.Add("class", "butt_area");
                ul.Controls.Add(li);

                Button save = new Button();
                save.ID = "saveButton";
                save.ValidationGroup = "listName";
                save.Text = Messages.SaveChanges;
                li.Controls.Add(save);

                // Save and create are both always instantiated; CreateChildControls shows the one
                // matching the mode and hides the other.
                Button create = new Button();
                create.ID = "createButton";
                create.ValidationGroup = "listName";
                create.Text = Messages.CreateThisList;
                li.Controls.Add(create);

                Literal orLit = new Literal();
                orLit.Text = Messages.Or;
                li.Controls.Add(orLit);

                Button cancel = new Button();
                cancel.ID = "cancelButton";
                cancel.CausesValidation = false;
                cancel.Text = Messages.Cancel;
                li.Controls.Add(cancel);

                container.Controls.Add(ul);
            }
        }
        #endregion

        #region Container

        /// <summary>
        /// Typed view over the instantiated template: each property looks its control up by ID on
        /// first access and caches it. Required lookups use FindRequiredControl, the heading uses
        /// FindOptionalControl.
        /// </summary>
        private class Container : GenericContainer<NamedListEditor>
        {
            private IEditableTextControl titleText;
            private IButtonControl saveButton;
            private IButtonControl createButton;
            private IButtonControl cancelButton;
            private IButtonControl cancelAndGoBackButton;
            private ITextControl editorTitle;
            /// <summary>
            /// Marks that the optional lookup has run, so a missing editorTitle, cached as null, is
            /// not searched for again on every access.
            /// </summary>
            private bool optionalLoaded;

            public Container(NamedListEditor owner)
                : base(owner)
            {}

            public IEditableTextControl TitleText
            {
                get
                {
                    if (titleText == null)
                    {
                        // The as cast yields null when the control found under this ID does not
                        // implement the expected interface.
                        titleText = FindRequiredControl<Control>("titleText") as IEditableTextControl;
                    }
                    return titleText;
                }
            }

            public IButtonControl SaveButton
            {
                get
                {
                    if (saveButton == null)
                    {
                        saveButton = FindRequiredControl<Control>("saveButton") as IButtonControl;
                    }
                    return saveButton;
                }
            }

            /// <summary>
            /// Because the getter uses FindRequiredControl, a template must supply a
            /// "createButton" as well.
            /// </summary>
            public IButtonControl CreateButton
            {
                get
                {
                    if (createButton == null)
                    {
                        createButton = FindRequiredControl<Control>("createButton") as IButtonControl;
                    }
                    return createButton;
                }
            }

            public IButtonControl CancelButton
            {
                get
                {
                    if (cancelButton == null)
                    {
                        cancelButton = FindRequiredControl<Control>("cancelButton") as IButtonControl;
                    }
                    return cancelButton;
                }
            }

            public IButtonControl CancelAndGoBackButton
            {
                get
                {
                    if (cancelAndGoBackButton == null)
                    {
                        cancelAndGoBackButton = FindRequiredControl<Control>("cancelAndGoBackButton") as IButtonControl;
                    }
                    return cancelAndGoBackButton;
                }
            }


            /// <summary>
            /// Can return null when the template has no editorTitle; callers in CreateChildControls
            /// check for null before writing to it.
            /// </summary>
            public ITextControl EditorTitle
            {
                get
                {
                    LoadOptionalControls();

                    return editorTitle;
                }
            }

            private void LoadOptionalControls()
            {
                if (!optionalLoaded)
                {
                    editorTitle = FindOptionalControl<Control>("editorTitle") as ITextControl;

                    optionalLoaded = true;
                }
            }
        }
        #endregion

        #region Public members

        /// <summary>
        /// Gets or sets the name of the list provider to use with this control.
        /// </summary>
        /// <value>The name of the list provider.</value>
        [Category("Data")]
        public string ProviderName
        {
            get { return this.providerName; }
            set
            {
                this.providerName = value;
                // Clearing ChildControlsCreated makes the next EnsureChildControls rebuild the
                // template against the new provider.
                ChildControlsCreated = false;
            }
        }

        /// <summary>
        /// Guid.Empty means create mode; any other value names the existing list to rename.
        /// </summary>
        Guid listId = Guid.Empty;

        /// <summary>
        /// Gets or sets the ID of the displayed favorite list.
        /// </summary>
        /// <value>The ID of the displayed favorite list.</value>
        [Browsable(false)]
        public virtual Guid ListId
        {
            get {return this.listId; }
            set
            {
                this.listId = value;
                ChildControlsCreated = false;
            }
        }

        #region Template

        /// <summary>
        /// Once set, either by the caller or by CreateChildControls, the template is reused on
        /// every rebuild instead of being resolved again.
        /// </summary>
        ITemplate template;

        /// <summary>
        /// Gets or sets a custom <link ph_lists_templating_listItemEditor.html,
        /// type of template> used to render the control.
        /// </summary>
        /// <value>A custom template.</value>
        [DefaultValue(null)]
        [TemplateContainer(typeof(ListItemEditor), BindingDirection.TwoWay)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [Browsable(false)]
        public ITemplate ItemTemplate
        {
            get {return this.template; }
            set {this.template = value; }
        }
        #endregion

        #region Control override
        /// <summary>
        /// Do not output begin tag.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {}

        /// <summary>
        /// Do not output end tag.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void RenderEndTag(HtmlTextWriter writer)
        {}

        protected override HtmlTextWriterTag TagKey
        {
            get {return HtmlTextWriterTag.Div; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);

            if (!String.IsNullOrEmpty(CssClass))
                writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
        }

        /// <summary>
        /// Registering for control state keeps providerName and listId across postbacks even when
        /// view state is turned off.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page != null)
            {
                Page.RegisterRequiresControlState(this);
            }        
        }

        protected override object SaveControlState()
        {
            // Position matters: LoadControlState reads index 0 as the provider name and index 1 as
            // the list id.
            return new object[] {providerName, listId};
        }

        /// <summary>
        /// Writes the fields directly rather than through the properties, so restoring state does
        /// not reset ChildControlsCreated.
        /// </summary>
        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                object[] os = (object[]) savedState;
                providerName = (string) os[0];
                listId = (Guid) os[1];
            }
        }

        /// <summary>
        /// See <see cref="M:System.Web.UI.WebControls.WebControl.CreateChildControls"></see>.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Removes previously built children so a rebuild after ProviderName or ListId changes
            // does not add a second template.
            Controls.Clear();
            
            if (String.IsNullOrEmpty(providerName))
            {
                // The fallback is stored in the field, so it is also what SaveControlState
                // persists.
                providerName = ListManager.DefaultProviderName;
            }
            // Keeps the current manager unless the provider changed; switching ProviderName from
            // "A" to "B" creates a new ListManager("B").
            if (this.manager == null || this.manager.Provider.Name != this.providerName)
            {
                this.manager = new ListManager(this.providerName);
            }

            this.container = new Container(this);

            #region Load the template
            if (this.template == null)
            {
                if (this.Page != null)
                {
                    // The provider's template path is only tried when a Page exists, since MapPath
                    // and LoadTemplate both need it.
                    string fileName = manager.Provider.CtrlPnlListEditorTemplate;
                    if (File.Exists(Page.MapPath(fileName)))
                    {
                        template = Page.LoadTemplate(fileName);
                    }
                }
                if (template == null)
                {
                    template = new DefaultTemplate();
                }
            }
            // The container must be filled before any Container property is read, because their
            // lookups search these instantiated controls.
            template.InstantiateIn(container);
            #endregion

            #region Setup to Edit
            // Edit mode loads the list, prefills the title with its current name and hides the
            // go-back link; item is kept for the Save command.
            if (listId != Guid.Empty)
            {
                this.item = this.manager.GetList(listId);

                this.container.TitleText.Text = this.item.Name;
                if (this.container.EditorTitle != null)
                {
                    this.container.EditorTitle.Text = Resources.Messages.RenameThisList;
                }
                ((Control)this.container.CancelAndGoBackButton).Visible = false;
            }
            else
            {
                // Create mode leaves item unset; the Create command builds the new list.
                if (this.container.EditorTitle != null)
                {
                    this.container.EditorTitle.Text = Resources.Messages.NewList;
                }
            }
            #endregion

            // Every button routes through Button_Command by CommandName; save is visible only when
            // ListId is set, create only when it is empty.
            this.container.SaveButton.CommandName = "Save";
            this.container.SaveButton.Command += Button_Command;
            ((Control)this.container.SaveButton).Visible = this.listId != Guid.Empty;
            this.container.CreateButton.CommandName = "Create";
            this.container.CreateButton.Command += Button_Command;
            ((Control)this.container.CreateButton).Visible = this.listId == Guid.Empty;

            // Both cancel controls share the "Cancel" command, so either one raises Canceled
            // without validation.
            this.container.CancelButton.CommandName = "Cancel";
            this.container.CancelButton.Command += Button_Command;
            this.container.CancelAndGoBackButton.CommandName = "Cancel";
            this.container.CancelAndGoBackButton.Command += Button_Command;

            Controls.Add(container);
        }

        /// <summary>
        /// One handler for all buttons: CommandName picks the branch, and an unknown name reaches
        /// default and does nothing.
        /// </summary>
        private void Button_Command(object sender, CommandEventArgs e)
        {
            // A post without client script raises Command even with an empty title: the title's
            // validator is honoured here too.
            if (e.CommandName != "Cancel" && !Page.IsValid)
                return;
            switch (e.CommandName)
            {
                case "Cancel":
                    {
                        OnCanceled(EventArgs.Empty);
                        break;
                    }
                // Demands Modify permission on the current list before writing, then copies the
                // new title onto the list loaded in CreateChildControls and saves it.
                case "Save":
                    {
                        this.manager.GetPermission(ListId, CrudRights.Modify).Demand();

                        item.Name = container.TitleText.Text;

                        this.manager.SaveList(item);

                        OnSaved(new DataItemEventArgs(item, item.ID));

                        break;
                    }
                // Demands Create permission, asks the manager for a new list, sets its name and
                // creation time, saves it, then reports the list and its id through Saved.
                case "Create":
                    {
                        this.manager.GetPermission(CrudRights.Create).Demand();

                        item = this.manager.CreateList();
                        item.Name = container.TitleText.Text;
                        // DateTime.Now is the server's local time, not UTC.
                        item.Created = System.DateTime.Now;

                        this.manager.SaveList(item);

                        OnSaved(new DataItemEventArgs(item, item.ID));

                        break;
                    }
                default:
                    break;
            }
        }


        /// <summary>
        /// The list being renamed or just created; set in CreateChildControls for edit mode or in
        /// the Create branch.
        /// </summary>
        INamedList item;

        #endregion

        #endregion

        /// <summary>
        /// Raises the <see cref="E:Saved"/> event.
        /// </summary>
        /// <param name="e">The <see cref="Telerik.Lists.WebControls.DataItemEventArgs"/> instance containing the event data.</param>
        protected void OnSaved(DataItemEventArgs e)
        {
            // Null when nobody subscribed, so raising Saved with no handlers does nothing.
            EventHandler<DataItemEventArgs> handler = (EventHandler<DataItemEventArgs>) Events[EventSavedKey];
            if (handler != null)
                handler(this, e);
        }

        protected void OnCanceled(EventArgs e)
        {
            // Same lookup as OnSaved, under the Canceled key.
            EventHandler<EventArgs> handler = (EventHandler<EventArgs>) Events[EventCanceledKey];
            if (handler != null)
                handler(this, e);
        }

        [Category("Action")]
        public event EventHandler<DataItemEventArgs> Saved
        {
            // Handlers live in the control's Events list under the static key rather than in a
            // delegate field.
            add { Events.AddHandler(EventSavedKey, value); }
            remove { Events.RemoveHandler(EventSavedKey, value); }
        }

        [Category("Action")]
        public event EventHandler<EventArgs> Canceled
        {
            add { Events.AddHandler(EventCanceledKey, value); }
            remove { Events.RemoveHandler(EventCanceledKey, value); }
        }

        string providerName;
        ListManager manager;
        Container container;
    }

    /// <summary>
    /// Carries a data item, its id, or both; a constructor that omits one leaves DataItem null or
    /// DataItemID as Guid.Empty.
    /// </summary>
    public class DataItemEventArgs : EventArgs
    {
        private Guid itemId;
        private object item;

        public DataItemEventArgs(Guid id)
        {
            this.itemId = id;
        }

        public DataItemEventArgs(object item)
        {
            this.item = item;
        }

        public DataItemEventArgs(object item, Guid id)
        {
            this.item = item;
            this.itemId = id;
        }

        public object DataItem
        {
            get{return this.item;}
        }

        public Guid DataItemID
        {
            get {return this.itemId;}
        }
    }

}
