/*
 * Edits one list item or creates a new one under a parent. Changing ProviderName, ItemId or
 * ParentId clears ChildControlsCreated, and control state carries those three values across
 * postbacks. CreateChildControls picks a template (the ItemTemplate, else the provider's skin
 * file, else DefaultTemplate), instantiates it in a Container, and fills it from the stored item
 * or with add-mode captions. Both buttons go to Button_Command, which checks validation and
 * permissions, copies the fields into the item, saves it through ListManager and raises Saved, or
 * raises Canceled. Container finds the template's controls by ID and caches them.
 */
using System;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.ComponentModel;
using Telerik.Web.UI;
using Telerik.Globalization;
using Telerik.Globalization.Resources;
using Telerik.Personalization.Resources;
using Telerik.Framework.Web;
using Telerik.Cms.Web.UI;
using Telerik.Cms.Personalization;
using Telerik.Lists.Resources;
using Telerik.Security.Permissions;

namespace Telerik.Lists.WebControls
{
	[ToolboxData("<{0}:ListItemEditor runat=\"server\"></{0}:ListItemEditor>")]
	public class ListItemEditor : CompositeControl
	{
		#region Fields

		private Guid itemId;
		private Guid parentId;
		private string providerName;
		private ListManager manager;
		private Container container;
		private ITemplate template;
		/// <summary>
		/// Loaded only in edit mode, when ItemId is set; Button_Command treats null as the signal
		/// to create a new item under ParentId instead of updating this one.
		/// </summary>
		private IListItem item;

		#endregion

		#region Properties


		[Category("Data")]
		public string ProviderName
		{
			get
			{
				return providerName;
			}
			set
			{
				providerName = value;
				// Clearing the flag makes the next EnsureChildControls rebuild the tree, so the
				// new provider is used for both the manager and the template.
				ChildControlsCreated = false;
			}
		}

		[Browsable(false)]
		public virtual Guid ItemId
		{
			get
			{
				return itemId;
			}
			set
			{
				itemId = value;
				ChildControlsCreated = false;
			}
		}

		[Browsable(false)]
		public virtual Guid ParentId
		{
			get
			{
				return parentId;
			}
			set
			{
				parentId = value;
				ChildControlsCreated = false;
			}
		}

		/// <summary>
		/// When left null, CreateChildControls stores the skin or default template in this field,
		/// so later rebuilds in the same request reuse it rather than looking again.
		/// </summary>
		[DefaultValue(null)]
		[Browsable(false)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[TemplateContainer(typeof(ListItemEditor), BindingDirection.TwoWay)]
		public ITemplate ItemTemplate
		{
			get
			{
				return template;
			}
			set
			{
				template = value;
			}
		}

		#endregion

		protected override HtmlTextWriterTag TagKey
		{
			get
			{
				return HtmlTextWriterTag.Div;
			}
		}

		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			//do nothing - Must be here to avoid empty div being presented
		}

		public override void RenderEndTag(HtmlTextWriter writer)
		{
			//do nothing - Must be here to avoid empty div being presented
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);

			if (!String.IsNullOrEmpty(CssClass))
				writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
		}

		/// <summary>
		/// Registration makes ASP.NET call SaveControlState and LoadControlState, so the ids and
		/// provider survive postbacks even with view state turned off.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			if (Page != null)
				Page.RegisterRequiresControlState(this);
		}

		protected override object SaveControlState()
		{
			return new object[] { providerName, itemId, parentId };
		}

		protected override void LoadControlState(object savedState)
		{
			if (savedState != null)
			{
				object[] values = (object[])savedState;
				providerName = (string)values[0];
				itemId = (Guid)values[1];
				parentId = (Guid)values[2];
			}
		}

		/// <summary>
		/// Rebuilds from scratch on every call; with both ids empty it adds nothing, so no buttons
		/// exist and no Saved or Canceled event can fire.
		/// </summary>
		protected override void CreateChildControls()
		{
			Controls.Clear();

			if (itemId == Guid.Empty && parentId == Guid.Empty)
				return;

			container = new Container(this);

			// Writing the default back into the field means control state saves the resolved name,
			// not an empty one.
			if (String.IsNullOrEmpty(providerName))
				providerName = ListManager.DefaultProviderName;

			// The manager is kept between rebuilds and replaced only when the provider name
			// differs from the one it was built for.
			if (manager == null || manager.Provider.Name != providerName)
				manager = new ListManager(providerName);

			// Load the template
			if (template == null)
			{
				// Check if the skin provides this template
				if (Page != null)
				{
					// The provider supplies a virtual path; it is loaded only when MapPath
					// resolves it to a file that exists on disk.
					string templatePath = manager.Provider.CtrlPnlListItemEditorTemplate;
					if (File.Exists(Page.MapPath(templatePath)))
						template = Page.LoadTemplate(templatePath);
				}

				// Load the default template if none is specified or found in the skin
				if (template == null)
					template = new DefaultTemplate();
			}

			// Instantiate the template
			template.InstantiateIn(container);

			// Update UI
			if (itemId != Guid.Empty)
			{
				// Headline, Content and SaveButtonLiteral must be present in any template, while
				// Title is filled only when the template has a control with ID "title".
				item = manager.GetListItem(itemId);
				container.Headline.Text = item.Headline;
				container.Content.Content = item.Content;
				container.SaveButtonLiteral.Text = Messages.SaveChanges;

				// Update optional controls
				if (container.Title != null)
					container.Title.Text = Messages.EditListItem;
			}
			else
			{
				container.SaveButtonLiteral.Text = Messages.AddListItem;

				// Update optional controls
				if (container.Title != null)
					container.Title.Text = Messages.AddNewListItem;
			}

			// Attach events
			container.SaveButton.CommandName = "Save";
			container.SaveButton.Command += Button_Command;

			container.CancelButton.CommandName = "Cancel";
			container.CancelButton.Command += Button_Command;

			Controls.Add(container);
		}

		private void Button_Command(object sender, CommandEventArgs e)
		{
			// A post without client script raises Command even with empty required fields: their
			// validators are honoured here too.
			if (e.CommandName != "Cancel" && !Page.IsValid)
				return;
			switch (e.CommandName)
			{
				case "Cancel":
					OnCanceled(EventArgs.Empty);
					break;

				case "Save":
					{
						// A new item passes when the user holds either Create or Modify; only when
						// both checks are false is Demand called on the Create permission. An
						// existing item is checked against Modify on its parent list, or against
						// the general Modify permission when it has no parent.
						if (item == null)
						{
							// Creating new item -> demand create or modify rights
							if (!manager.GetPermission(CrudRights.Create).CheckDemand() &&
								!manager.GetPermission(CrudRights.Modify).CheckDemand())
								manager.GetPermission(CrudRights.Create).Demand();

							// Create
							item = manager.CreateListItem(parentId);
						}
						else
						{
							// Demand modify rights
							if (item.Parent != null)
								manager.GetPermission(item.Parent.ID, CrudRights.Modify).Demand();
							else
								manager.GetPermission(CrudRights.Modify).Demand();
						}

						// Field values are copied only after the permission checks have run, and
						// the item is saved before Saved is raised, so handlers see the stored
						// state.
						item.Headline = container.Headline.Text;
						item.Content = container.Content.Content;

						manager.SaveListItem(item);

						OnSaved(EventArgs.Empty);
						break;
					}
			}
		}

		#region Default template

		/// <summary>
		/// Builds the fallback layout; its control IDs (title, headline, content, saveButton,
		/// saveButtonLiteral, cancelButton) are the ones Container searches for, so a custom
		/// template must reuse them.
		/// </summary>
		class DefaultTemplate : ITemplate
		{
			public void InstantiateIn(Control container)
			{
				HtmlGenericControl root = new HtmlGenericControl("flds");
				root.ID = "in";

				HtmlGenericControl header = new HtmlGenericControl("h3");
				Label headerLiteral = new Label();
				headerLiteral.ID = "title";
				header.Controls.Add(headerLiteral);

				root.Controls.Add(header);

				HtmlGenericControl listElement = new HtmlGenericControl("ul");
				HtmlGenericControl listItem = new HtmlGenericControl("li");
				listElement.Controls.Add(listItem);

				TextBox headline = new TextBox();
				headline.ID = "headline";

				Label lblHeadline = new Label();
				lblHeadline.AssociatedControlID = headline.ID;
				lblHeadline.Text = Messages.ItemHeadline;
				listItem.Controls.Add(lblHeadline);

				listItem.Controls.Add(headline);

				// An empty headline or content makes Page.IsValid false, which Button_Command
				// checks before saving.
				RequiredFieldValidator headlineReq = new RequiredFieldValidator();
				headlineReq.ControlToValidate = headline.ID;
				headlineReq.ErrorMessage = Messages.RequiredField;
				headlineReq.Text = Messages.RequiredField;
				listItem.Controls.Add(headlineReq);

				listItem = new HtmlGenericControl("li");
				listElement.Controls.Add(listItem);

				RadEditor content = new RadEditor();
				content.ID = "content";

				Label lblContent = new Label();
				lblContent.AssociatedControlID = content.ID;
				lblContent.Text = Messages.ItemContent;
				listItem.Controls.Add(lblContent);

				listItem.Controls.Add(content);

				RequiredFieldValidator contentReq = new RequiredFieldValidator();
				contentReq.ControlToValidate = content.ID;
				contentReq.ErrorMessage = Messages.RequiredField;
				contentReq.Text = Messages.RequiredField;
				listItem.Controls.Add(contentReq);

				listItem = new HtmlGenericControl("li");
				listElement.Controls.Add(listItem);

				// Save button; its text is the "saveButtonLiteral" inside it.
				LinkButton save = new LinkButton();
				save.ID = "saveButton";
				Literal saveButtonLiteral = new Literal();
				saveButtonLiteral.ID = "saveButtonLiteral";
				saveButtonLiteral.Text = Messages.SaveChanges;
				save.Controls.Add(saveButtonLiteral);
				listItem.Controls.Add(save);

				Button cancel = new Button();
				cancel.ID = "cancelButton";
				// Cancel skips validation so it works with empty fields, matching the IsValid
				// bypass for "Cancel" in Button_Command.
				cancel.CausesValidation = false;
				cancel.Text = Messages.Cancel;
				listItem.Controls.Add(cancel);

				root.Controls.Add(listElement);

				container.Controls.Add(root);
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Handlers live in the control's shared Events list under these static keys rather than in
		/// per-instance delegate fields.
		/// </summary>
		private static readonly object EventSavedKey = new object();

		/// <summary>
		/// Occurs if the user clicks 'Save'
		/// </summary>
		[Category("Action")]
		public event EventHandler<EventArgs> Saved
		{
			add { Events.AddHandler(EventSavedKey, value); }
			remove { Events.RemoveHandler(EventSavedKey, value); }
		}

		private static readonly object EventCanceledKey = new object();

		/// <summary>
		/// Occurs if the user clicks 'Cancel'
		/// </summary>
		[Category("Action")]
		public event EventHandler<EventArgs> Canceled
		{
			add { Events.AddHandler(EventCanceledKey, value); }
			remove { Events.RemoveHandler(EventCanceledKey, value); }
		}

		protected void OnSaved(EventArgs e)
		{
			EventHandler<EventArgs> handler = (EventHandler<EventArgs>)Events[EventSavedKey];
			if (handler != null)
				handler(this, e);
		}

		protected void OnCanceled(EventArgs e)
		{
			EventHandler<EventArgs> handler = (EventHandler<EventArgs>)Events[EventCanceledKey];
			if (handler != null)
				handler(this, e);
		}

		#endregion

		#region Container

		/// <summary>
		/// Each property searches the instantiated template once and keeps the result in a field,
		/// so later reads during the same build do not search again.
		/// </summary>
		class Container : GenericContainer<ListItemEditor>
		{
			bool optionalLoaded;
			IEditableTextControl headline;
			RadEditor content;
			IButtonControl saveButton;
			IButtonControl cancelButton;
			ITextControl title;
			ITextControl saveButtonLiteral;

			public Container(ListItemEditor owner)
				: base(owner)
			{ }

			/// <summary>
			/// Cast to IEditableTextControl, so a template may use any control that implements it,
			/// such as a TextBox, under the ID "headline".
			/// </summary>
			public IEditableTextControl Headline
			{
				get
				{
					if (headline == null)
						headline = (IEditableTextControl)FindRequiredControl<Control>("headline");
					return headline;
				}
			}

			public RadEditor Content
			{
				get
				{
					if (content == null)
						content = FindRequiredControl<RadEditor>("content");
					return content;
				}
			}

			public IButtonControl SaveButton
			{
				get
				{
					if (saveButton == null)
						saveButton = (IButtonControl)FindRequiredControl<Control>("saveButton");
					return saveButton;
				}
			}

			public IButtonControl CancelButton
			{
				get
				{
					if (cancelButton == null)
						cancelButton = (IButtonControl)FindRequiredControl<Control>("cancelButton");
					return cancelButton;
				}
			}

			public ITextControl Title
			{
				get
				{
					LoadOptionalControls();
					return title;
				}
			}

			public ITextControl SaveButtonLiteral
			{
				get
				{
					if (saveButtonLiteral == null)
						saveButtonLiteral = (ITextControl)FindRequiredControl<Control>("saveButtonLiteral");
					return saveButtonLiteral;
				}
			}

			/// <summary>
			/// The flag records that the search happened, because title can legitimately stay null
			/// when the template has no "title" control; without it every read would search again.
			/// </summary>
			private void LoadOptionalControls()
			{
				if (!optionalLoaded)
				{
					title = (ITextControl)FindOptionalControl<Control>("title");
					optionalLoaded = true;
				}
			}
		}

		#endregion
	}
}
