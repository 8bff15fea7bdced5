/*
 * Renders one or more named lists as a div-based ASP.NET control, in one of seven layouts chosen
 * by Mode: simple, expanded, expandable, an anchored index, a page-style detail view, and two
 * rotator layouts. CreateChildControls takes its data from CustomDataSource or, failing that, from
 * the manager by ListsIds. It reads the lazily created container for the chosen layout, filled
 * once from a template given by a view-state path or an embedded default, and binds that
 * container's top-level repeater or rotator. Each list row then binds a nested items repeater
 * through its own ItemDataBound handler. The ids, provider name and mode travel in control state,
 * and setting ListsIds can switch the provider to whichever one holds the first id.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Telerik.Cms.Web.UI;
using Telerik.Framework.Web;
using Telerik.Lists.WebControls;
using Telerik.Lists.Resources;
using Telerik.Web;
using Telerik.Web.UI;

namespace Telerik.Lists.WebControls
{
    #region ListDisplay

    /// <summary>
    /// The display contro of the Lists Module.
    /// </summary>
    [ToolboxData(@"<{0}:ListDisplay runat=""server""></{0}:ListDisplay>"),
    DefaultProperty("ListsIds"),
    Telerik.Framework.Web.Design.ControlDesigner("Telerik.Lists.Design.ListsControlDesigner, Telerik.Lists")]
    public class ListDisplay : CompositeControl, IListDisplay, IEmptyControl
    {
        #region ** Default templates **

        /// <summary>
        /// Embedded resource names of the default .ascx templates, one per layout. Each template
        /// getter passes its constant to ControlUtils.GetTemplate next to the matching path
        /// property, and the WebSysTemplate attribute on that path property names the same
        /// constant.
        /// </summary>
        public const string SimpleListView = "Telerik.Lists.Resources.ControlTemplates.Frontend.SimpleListView.ascx";
        public const string AnchorListView = "Telerik.Lists.Resources.ControlTemplates.Frontend.AnchorListView.ascx";
        public const string ExpandableListView = "Telerik.Lists.Resources.ControlTemplates.Frontend.ExpandableListView.ascx";
        public const string ExpandedListView = "Telerik.Lists.Resources.ControlTemplates.Frontend.ExpandedListView.ascx";
        public const string RotatingListsSimpleView = "Telerik.Lists.Resources.ControlTemplates.Frontend.RotatingListsSimpleView.ascx";
        public const string RotatingListsExpandedView = "Telerik.Lists.Resources.ControlTemplates.Frontend.RotatingListsExpandedView.ascx";
        public const string PageListView = "Telerik.Lists.Resources.ControlTemplates.Frontend.PageListView.ascx";
        #endregion
        #region ** Declarations **

        /// <summary>
        /// Cached result of CmsContext.CurrentRequest.ToString(), filled on the first read of
        /// RootPath and kept for the lifetime of the instance.
        /// </summary>
        private string rootPath;

        /// <summary>
        /// Backing field for ProviderName. It stays null until the property is read or set, or
        /// until CheckProviderName fills it, and SaveControlState stores this raw field.
        /// </summary>
        private string providerName;

        /// <summary>
        /// Ids of the lists to show. Both the ListsIds setter and LoadControlState write it, and
        /// only the setter runs the provider lookup.
        /// </summary>
        private Guid[] listsIds;
        /// <summary>
        /// Cached manager. The Manager property replaces it whenever its provider name no longer
        /// matches ProviderName.
        /// </summary>
        private ListManager manager;
        /// <summary>
        /// Never initialized, so the mode starts as SimpleList, the first enum member, until Mode
        /// or control state sets it.
        /// </summary>
        private ListDisplayMode listDisplayMode;
        /// <summary>
        /// When not null, this list replaces the lists fetched by id in CreateChildControls, and
        /// every entry must be an INamedList for the binders' casts to succeed.
        /// </summary>
        private IList customDataSource;

        /// <summary>
        /// Both fall back to the control's runtime type when unset. AssemblyInfo is also handed to
        /// the CSS and JS link controls found in the templates.
        /// </summary>
        private Type assemblyInfo;
        private Type localizationAssemblyInfo;
        /// <summary>
        /// Template caches. Each getter fills its field once from ControlUtils.GetTemplate, and a
        /// value assigned through a setter, such as inner template markup, takes precedence and is
        /// never replaced.
        /// </summary>
        private ITemplate simpleListTemplate;
        private ITemplate expandedListTemplate;
        private ITemplate expandableListTemplate;
        private ITemplate anchorListTemplate;
        private ITemplate pageListTemplate;
        private ITemplate rotatingListsSimpleTemplate;
        private ITemplate rotatingListsExpandedTemplate;

        /// <summary>
        /// Container caches. expCnt is shared by the simple, expanded and expandable container
        /// properties, and rotCnt by both rotating ones. The first of those properties to be read
        /// decides which template fills the shared instance, and the sibling properties then return
        /// that same instance.
        /// </summary>
        private PageListsContainer pgCnt;
        private ExpandedListsContainer expCnt;
        private AnchorListsContainer anchCnt;
        private RotatingListContainer rotCnt;
        #endregion

        #region ** Properties **

        [Category("Data")]
        public string ProviderName
        {
            get
            {
                // A null or empty value falls back to ListManager.DefaultProviderName, and the
                // fallback is written back to the field. From then on SaveControlState records the
                // default rather than null.
                if (String.IsNullOrEmpty(providerName))
                {
                    providerName = ListManager.DefaultProviderName;
                }
                return providerName;
            }
            set
            {
                providerName = value;
            }
        }

        public virtual Type AssemblyInfo
        {
            get
            {
                // Falls back to the runtime type, so a derived control defined in another assembly
                // passes its own type to the template and link lookups instead of ListDisplay.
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
                // Same lazy fallback as AssemblyInfo, but kept separately so the localization type
                // can differ from the resource type.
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
        /// Sets or gets an array of ListsIds that will be display
        /// </summary>
        [WebEditor("Telerik.Lists.WebControls.ListSelector, Telerik.Lists"),
        TypeConverter("Telerik.Lists.WebControls.ListsIdsConverter, Telerik.Lists")]
        public Guid[] ListsIds
        {
            get
            {
                return listsIds;
            }
            set
            {
                listsIds = value;
                // Only a non-null array triggers the provider lookup, so assigning null clears the
                // ids and leaves providerName as it was. A ProviderName assigned before ListsIds
                // may be overwritten by the lookup, while one assigned afterwards is kept.
                if (listsIds != null)
                {
                    CheckProviderName(listsIds);
                }
            }
        }

        /// <summary>
        /// Sets or gets the type of ListDisplay that does the rendering
        /// </summary>
        [Category("Appearance")]
        public ListDisplayMode Mode
        {
            // Because the mode lives in control state, postbacks keep it even when view state is
            // disabled for the control.
            get { return this.listDisplayMode; }
            set { this.listDisplayMode = value; }
        }

        /// <summary>
        /// Gets or sets path to the template used for 
        /// the rendering of the control.
        /// </summary>
        [Themeable(false),
        Category("Appearance"),
        WebSysTemplate(ListDisplay.SimpleListView, "ListDisplay_SimpleListView_Desc", "/Lists/", true, "2009-01-16"),
        Description("Gets or sets path to the template used for the rendering of the control."),
        Browsable(true)]
        public virtual string SimpleListTemplatePath
        {
            get
            {
                // The path is kept in view state so it survives postbacks. An unset path reads as
                // an empty string rather than null, and SimpleListTemplate passes that value to
                // ControlUtils.GetTemplate together with the default resource.
                object viewState = this.ViewState["SimpleListTemplatePath"];
                if (viewState != null)
                {
                    return (string)viewState;
                }
                return string.Empty;
            }
            set
            {
                this.ViewState["SimpleListTemplatePath"] = value;
            }
        }

        /// <summary>
        /// Gets or sets path to the template used for 
        /// the rendering of the control.
        /// </summary>
        [Themeable(false),
        Category("Appearance"),
        WebSysTemplate(ListDisplay.ExpandedListView, "ListDisplay_ExpandedListView_Desc", "/Lists/", true, "2009-01-16"),
        Description("Gets or sets path to the template used for the rendering of the control."),
        Browsable(true)]
        public virtual string ExpandedListTemplatePath
        {
            get
            {
                // Same view-state pattern as SimpleListTemplatePath; ExpandedListTemplate reads it
                // the first time that template is needed.
                object viewState = this.ViewState["ExpandedListTemplatePath"];
                if (viewState != null)
                {
                    return (string)viewState;
                }
                return string.Empty;
            }
            set
            {
                this.ViewState["ExpandedListTemplatePath"] = value;
            }
        }

        /// <summary>
        /// Gets or sets path to the template used for 
        /// the rendering of the control.
        /// </summary>
        [Themeable(false),
        Category("Appearance"),
        WebSysTemplate(ListDisplay.ExpandableListView, "ListDisplay_ExpandableListView_Desc", "/Lists/", true, "2009-01-16"),
        Description("Gets or sets path to the template used for the rendering of the control."),
        Browsable(true)]
        public virtual string ExpandableListTemplatePath
        {
            get
            {
                // Same view-state pattern; ExpandableListTemplate reads it on its first read.
                object viewState = this.ViewState["ExpandableListTemplatePath"];
                if (viewState != null)
                {
                    return (string)viewState;
                }
                return string.Empty;
            }
            set
            {
                this.ViewState["ExpandableListTemplatePath"] = value;
            }
        }

        /// <summary>
        /// Gets or sets path to the template used for 
        /// the rendering of the control.
        /// </summary>
        [Themeable(false),
        Category("Appearance"),
        WebSysTemplate(ListDisplay.AnchorListView, "ListDisplay_AnchorListView_Desc", "/Lists/", true, "2009-01-16"),
        Description("Gets or sets path to the template used for the rendering of the control."),
        Browsable(true)]
        public virtual string AnchorListTemplatePath
        {
            get
            {
                // Same view-state pattern; AnchorListTemplate reads it on its first read.
                object viewState = this.ViewState["AnchorListTemplatePath"];
                if (viewState != null)
                {
                    return (string)viewState;
                }
                return string.Empty;
            }
            set
            {
                this.ViewState["AnchorListTemplatePath"] = value;
            }
        }

        /// <summary>
        /// Gets or sets path to the template used for 
        /// the rendering of the control.
        /// </summary>
        [Themeable(false),
        Category("Appearance"),
        WebSysTemplate(ListDisplay.PageListView, "ListDisplay_PageListView_Desc", "/Lists/", true, "2009-01-16"),
        Description("Gets or sets path to the template used for the rendering of the control."),
        Browsable(true)]
        public virtual string PageListTemplatePath
        {
            get
            {
                // Same view-state pattern; PageListTemplate reads it on its first read.
                object viewState = this.ViewState["PageListTemplatePath"];
                if (viewState != null)
                {
                    return (string)viewState;
                }
                return string.Empty;
            }
            set
            {
                this.ViewState["PageListTemplatePath"] = value;
            }
        }

        /// <summary>
        /// Gets or sets path to the template used for 
        /// the rendering of the control.
        /// </summary>
        [Themeable(false),
        Category("Appearance"),
        WebSysTemplate(ListDisplay.RotatingListsSimpleView, "ListDisplay_RotatingListsSimpleView_Desc", "/Lists/", true, "2009-01-16"),
        Description("Gets or sets path to the template used for the rendering of the control."),
        Browsable(true)]
        public virtual string RotatingListsSimpleTemplatePath
        {
            get
            {
                // Same view-state pattern; RotatingListsSimpleTemplate reads it on its first read.
                object viewState = this.ViewState["RotatingListsSimpleTemplatePath"];
                if (viewState != null)
                {
                    return (string)viewState;
                }
                return string.Empty;
            }
            set
            {
                this.ViewState["RotatingListsSimpleTemplatePath"] = value;
            }
        }

        /// <summary>
        /// Gets or sets path to the template used for 
        /// the rendering of the control.
        /// </summary>
        [Themeable(false),
        Category("Appearance"),
        WebSysTemplate(ListDisplay.RotatingListsExpandedView, "ListDisplay_RotatingListsExpandedView_Desc", "/Lists/", true, "2009-01-16"),
        Description("Gets or sets path to the template used for the rendering of the control."),
        Browsable(true)]
        public virtual string RotatingListsExpandedTemplatePath
        {
            get
            {
                // Same view-state pattern; RotatingListsExpandedTemplate reads it on its first
                // read.
                object viewState = this.ViewState["RotatingListsExpandedTemplatePath"];
                if (viewState != null)
                {
                    return (string)viewState;
                }
                return string.Empty;
            }
            set
            {
                this.ViewState["RotatingListsExpandedTemplatePath"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the SimpleListTemplate
        /// template.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty),
        DefaultValue(typeof(ITemplate), ""),
        TemplateContainer(typeof(ListDisplay)),
        Description("Gets or sets the SimpleListTemplate template."),
        Browsable(false),
        WebSysDescription("ListDisplay_SimpleListTemplate_Desc")]
        public virtual ITemplate SimpleListTemplate
        {
            get
            {
                // Resolved once per instance. GetTemplate receives the view-state path, the
                // embedded default, both assembly types, the runtime type, and a key that joins
                // the property name and provider; for a provider named Sql the key is
                // SimpleListTemplatePath|Sql. Changing the path after this first read has no
                // effect, because the field is already set.
                if (this.simpleListTemplate == null)
                {
                    this.simpleListTemplate = ControlUtils.GetTemplate(this.SimpleListTemplatePath, SimpleListView, this.AssemblyInfo, this.LocalizationAssemblyInfo, this.GetType(), "SimpleListTemplatePath" + "|" + this.ProviderName);
                }
                return this.simpleListTemplate;
            }
            set
            {
                this.simpleListTemplate = value;
            }
        }

        /// <summary>
        /// Gets or sets the ExpandedListTemplate
        /// template.
        /// </summary>
        [TemplateContainer(typeof(ListDisplay)),
        PersistenceMode(PersistenceMode.InnerProperty),
        DefaultValue(typeof(ITemplate), ""),
        Description("Gets or sets the ExpandedListTemplate template."),
        Browsable(false),
        WebSysDescription("ListDisplay_ExpandedListTemplate_Desc")]
        public virtual ITemplate ExpandedListTemplate
        {
            get
            {
                // Lazily resolved like SimpleListTemplate, with key ExpandedListTemplatePath plus
                // a bar and the current provider name.
                if (this.expandedListTemplate == null)
                {
                    this.expandedListTemplate = ControlUtils.GetTemplate(ExpandedListTemplatePath, ExpandedListView,
                        this.AssemblyInfo, this.LocalizationAssemblyInfo,
                        this.GetType(), "ExpandedListTemplatePath" + "|" + this.ProviderName);
                }
                return expandedListTemplate;
            }
            set
            {
                expandedListTemplate = value;
            }
        }

        /// <summary>
        /// Gets or sets the ExpandableListTemplate
        /// template.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty),
        TemplateContainer(typeof(ListDisplay)),
        DefaultValue(typeof(ITemplate), ""),
        Description("Gets or sets the ExpandableListTemplate template."),
        Browsable(false),
        WebSysDescription("ListDisplay_ExpandableListTemplate_Desc")]
        public virtual ITemplate ExpandableListTemplate
        {
            get
            {
                // Lazily resolved the same way. This template is used only by the expandable
                // layout, which also wires its JS link and toggle anchors.
                if (expandableListTemplate == null)
                {
                    this.expandableListTemplate = ControlUtils.GetTemplate(ExpandableListTemplatePath, ExpandableListView,
                        this.AssemblyInfo, this.LocalizationAssemblyInfo,
                        this.GetType(), "ExpandableListTemplatePath" + "|" + this.ProviderName);
                }
                return expandableListTemplate;
            }
            set
            {
                expandableListTemplate = value;
            }
        }

        /// <summary>
        /// Gets or sets the AnchorListTemplate
        /// template.
        /// </summary>
        [TemplateContainer(typeof(ListDisplay)),
        PersistenceMode(PersistenceMode.InnerProperty),
        DefaultValue(typeof(ITemplate), ""),
        Description("Gets or sets the AnchorListTemplate template."),
        Browsable(false),
        WebSysDescription("ListDisplay_AnchorListTemplate_Desc")]
        public virtual ITemplate AnchorListTemplate
        {
            get
            {
                // Lazily resolved the same way. The template has to supply the index repeater
                // listsLinks and the section repeater lists.
                if (anchorListTemplate == null)
                {
                    this.anchorListTemplate = ControlUtils.GetTemplate(AnchorListTemplatePath, AnchorListView,
                        this.AssemblyInfo, this.LocalizationAssemblyInfo,
                        this.GetType(), "AnchorListTemplatePath" + "|" + this.ProviderName);
                }
                return anchorListTemplate;
            }
            set
            {
                anchorListTemplate = value;
            }
        }

        /// <summary>
        /// Gets or sets the RotatingListsSimpleTemplate
        /// template.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty),
        TemplateContainer(typeof(ListDisplay)),
        DefaultValue(typeof(ITemplate), ""),
        Description("Gets or sets the RotatingListsSimpleTemplate template."),
        Browsable(false),
        WebSysDescription("ListDisplay_RotatingListsSimpleTemplate_Desc")]
        public virtual ITemplate RotatingListsSimpleTemplate
        {
            get
            {
                // Lazily resolved the same way. This template is instantiated outside design mode
                // only, because design mode renders the simple layout instead.
                if (rotatingListsSimpleTemplate == null)
                {
                    this.rotatingListsSimpleTemplate = ControlUtils.GetTemplate(RotatingListsSimpleTemplatePath, RotatingListsSimpleView,
                        this.AssemblyInfo, this.LocalizationAssemblyInfo,
                        this.GetType(), "RotatingListsSimpleTemplatePath" + "|" + this.ProviderName);
                }
                return rotatingListsSimpleTemplate;
            }
            set
            {
                rotatingListsSimpleTemplate = value;
            }
        }

        /// <summary>
        /// Gets or sets the RotatingListsExpandedTemplate
        /// template.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty),
        TemplateContainer(typeof(ListDisplay)),
        DefaultValue(typeof(ITemplate), ""),
        Description("Gets or sets the RotatingListsExpandedTemplate template."),
        Browsable(false),
        WebSysDescription("ListDisplay_RotatingListsExpandedTemplate_Desc")]
        public virtual ITemplate RotatingListsExpandedTemplate
        {
            get
            {
                // Lazily resolved the same way. Outside design mode only; design mode renders the
                // expanded layout instead.
                if (rotatingListsExpandedTemplate == null)
                {
                    this.rotatingListsExpandedTemplate = ControlUtils.GetTemplate(RotatingListsExpandedTemplatePath, RotatingListsExpandedView,
                        this.AssemblyInfo, this.LocalizationAssemblyInfo,
                        this.GetType(), "RotatingListsExpandedTemplatePath" + "|" + this.ProviderName);
                }
                return rotatingListsExpandedTemplate;
            }
            set
            {
                rotatingListsExpandedTemplate = value;
            }
        }

        /// <summary>
        /// Gets or sets the PageListTemplate
        /// template.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty),
        TemplateContainer(typeof(ListDisplay)),
        DefaultValue(typeof(ITemplate), ""),
        Description("Gets or sets the PageListTemplate template."),
        Browsable(false),
        WebSysDescription("ListDisplay_PageListTemplate_Desc")]
        public virtual ITemplate PageListTemplate
        {
            get
            {
                // Lazily resolved the same way. Its headline, content and back-button controls
                // drive the detail view shown by PageListItems_ItemCommand.
                if (pageListTemplate == null)
                {
                    this.pageListTemplate = ControlUtils.GetTemplate(PageListTemplatePath, PageListView,
                        this.AssemblyInfo, this.LocalizationAssemblyInfo,
                        this.GetType(), "PageListTemplatePath" + "|" + this.ProviderName);
                }
                return pageListTemplate;
            }
            set
            {
                pageListTemplate = value;
            }
        }

        [Category("Data")]
        public IList CustomDataSource
        {
            get { return this.customDataSource; }
            set
            {
                this.customDataSource = value;
                // Marking child controls as not created makes the next EnsureChildControls call
                // run CreateChildControls again, so the new source gets bound. The cached
                // container fields are not reset, so the rebuild reuses the same container
                // instance.
                this.ChildControlsCreated = false;// we have to rebuild the controls
            }
        }
        
        protected virtual ListManager Manager
        {
            get
            {
                // Recreated when no manager exists yet, or when ProviderName now names a different
                // provider than the cached one. For example, a manager built for the default
                // provider is replaced after CheckProviderName switches to the provider holding
                // the first list id.
                if (manager == null || manager.Provider.Name != this.ProviderName)
                {
                    manager = this.CreateManager(this.ProviderName);
                }
                return manager;
            }
        }

        protected virtual ExpandedListsContainer SimpleListContainer
        {
            get
            {
                // Shares expCnt with ExpandedListContainer and ExpandableListContainer. The
                // template is instantiated only when the container is created, so reading this
                // after a sibling has created expCnt returns a container built from the sibling's
                // template.
                if (expCnt == null)
                {
                    expCnt = this.CreateExpandedListsContainer();
                    this.SimpleListTemplate.InstantiateIn(expCnt);
                }
                return expCnt;
            }
        }

        protected virtual ExpandedListsContainer ExpandedListContainer
        {
            get
            {
                // On first creation this fills the shared expCnt from ExpandedListTemplate. In
                // design mode the RotatingListsExpanded case reads it too.
                if (expCnt == null)
                {
                    expCnt = this.CreateExpandedListsContainer();
                    this.ExpandedListTemplate.InstantiateIn(expCnt);
                }
                return expCnt;
            }
        }

        protected virtual ExpandedListsContainer ExpandableListContainer
        {
            get
            {
                // On first creation this fills the shared expCnt from ExpandableListTemplate,
                // which is the template whose toggle anchors the expandable binders wire.
                if (expCnt == null)
                {
                    expCnt = this.CreateExpandedListsContainer();
                    this.ExpandableListTemplate.InstantiateIn(expCnt);
                }
                return expCnt;
            }
        }

        protected virtual AnchorListsContainer AnchorListContainer
        {
            get
            {
                // Created and filled from AnchorListTemplate on first read. CreateAnchorList reads
                // this property many times and gets the same instance each time.
                if (anchCnt == null)
                {
                    anchCnt = this.CreateAnchorListsContainer();
                    this.AnchorListTemplate.InstantiateIn(anchCnt);
                }
                return anchCnt;
            }
        }

        protected virtual PageListsContainer PageListContainer
        {
            get
            {
                // Created once and filled from PageListTemplate. The item-command and back-button
                // handlers read it again later in the same request to switch between the list view
                // and the detail view.
                if (pgCnt == null)
                {
                    pgCnt = this.CreatePageListsContainer();
                    this.PageListTemplate.InstantiateIn(pgCnt);
                }
                return pgCnt;
            }
        }

        protected virtual RotatingListContainer RotatingListSimpleContainer
        {
            get
            {
                // Shares rotCnt with RotatingListExpandedContainer, so whichever property is read
                // first fixes the template used.
                if (rotCnt == null)
                {
                    rotCnt = this.CreateRotatingListContainer();
                    this.RotatingListsSimpleTemplate.InstantiateIn(rotCnt);
                }
                return rotCnt;
            }
        }

        protected virtual RotatingListContainer RotatingListExpandedContainer
        {
            get
            {
                // On first creation this fills the shared rotCnt from
                // RotatingListsExpandedTemplate.
                if (rotCnt == null)
                {
                    rotCnt = this.CreateRotatingListContainer();
                    this.RotatingListsExpandedTemplate.InstantiateIn(rotCnt);
                }
                return rotCnt;
            }
        }
        #endregion
        #region ** Private methods **

        /// <summary>
        /// Returns the content of a <see cref="IListItem"/> object.
        /// If the list item has dynamic links they are resolved and
        /// the resulting string is returned
        /// </summary>
        private string GetItemContent(IListItem listItem)
        {
            // Starts from the raw content, and only items flagged with dynamic links go through
            // the URL service. When no content service is available, the unresolved text is
            // returned. Whatever TryResolveDynamicLinks leaves in the ref variable is what comes
            // back.
            string content = listItem.Content;
            if (listItem.HasDynamicLinks)
            {
                IUrlService urlService = UrlServices.GetContentService();
                if (urlService != null)
                {
                    urlService.TryResolveDynamicLinks(ref content);
                }
            }
            return content;
        }
        #endregion

        #region ** Overrides **

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Control state is requested only when the control sits on a page. Without this
            // registration, SaveControlState and LoadControlState are not called, and the ids,
            // provider and mode are not restored on postback.
            if (Page != null)
            {
                Page.RegisterRequiresControlState(this);//register request control state
            }
            
            // For a disabled control, a startup script neutralizes every link inside the rendered
            // div. It finds the element by ClientID and, for each anchor, sets the href to
            // javascript:void(0), turns the text gray and removes the underline. This also reaches
            // anchors whose href comes straight from the template markup, not only those the
            // binders would set.
            if (!this.Enabled)
            {
                string script =
                    "function RemoveNavigation()" +
                    "{" +
                    "var ctrl = document.getElementById('" + this.ClientID + "');" +
                    "var els = ctrl.getElementsByTagName('a');" +
                    "for (i = 0; i < els.length; i++)" +
                    "{" +
                        "    var el = els[i];" +
                        "    el.href = 'javascript:void(0)';" +
                        "    el.style.color = 'gray';" +
                        "    el.style.textDecoration  = 'none';" +
                    "}" +
                    "}" +
                    "RemoveNavigation();";
                // Registered under the fixed key CancelNavigate for this type. ASP.NET ignores a
                // second startup script with the same type and key, so only the first disabled
                // instance on a page contributes its script.
                Page.ClientScript.RegisterStartupScript(this.GetType(), "CancelNavigate", script, true);
            }
        }
        
        /// <summary>
        /// Specify which html tag to use for rendering the control.
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            // Renders as a div, and that div's id is the ClientID the disabling script looks up.
            get { return HtmlTextWriterTag.Div; }
        }

        protected override void LoadControlState(object savedState)
        {
            // A null savedState leaves the fields untouched. Otherwise the array order must match
            // SaveControlState: ids, provider, mode. The fields are written directly, so the
            // ListsIds setter and its provider lookup do not run on postback.
            if (savedState != null)
            {
                object[] value = (object[])savedState;
                this.listsIds = (Guid[])value[0];
                this.providerName = (string)value[1];
                this.listDisplayMode = (ListDisplayMode) value[2];
            }
        }
        
        protected override object SaveControlState()
        {
            // The raw providerName is saved, which is null if ProviderName was never read or set.
            // The ids array may also be null, and LoadControlState restores it as null.
            return new object[] { this.listsIds, this.providerName, this.listDisplayMode };
        }
        /// <summary>
        /// Overides <see cref="Control.CreateChildControls"/> to create necessary controls and databind them.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Clearing first lets a rebuild triggered by CustomDataSource start from an empty
            // control tree.
            this.Controls.Clear();

            IList dataSource = null;
            // When both sources exist, the ids are still fetched, but CustomDataSource wins. With
            // neither source, null is bound and no list rows appear.
            if (this.listsIds != null)
            {
                dataSource = this.Manager.GetListsByIds(this.listsIds);
            }
            if (this.customDataSource != null)
            {
                dataSource = this.customDataSource;
            }

            // Each case picks a container and a binding path. Only the expandable case passes true
            // to CreateLists, which adds the JS link and the expandable binders. A mode value
            // outside the enum matches no case and adds nothing.
            switch (this.listDisplayMode)
            {

                case ListDisplayMode.SimpleList:
                    this.CreateLists(dataSource, this.SimpleListContainer, false);
                    break;
                case ListDisplayMode.ExpandedLists:
                    this.CreateLists(dataSource, this.ExpandedListContainer, false);
                    break;
                case ListDisplayMode.ExpandableLists:
                    this.CreateLists(dataSource, this.ExpandableListContainer, true);
                    break;
                case ListDisplayMode.AnchorList:
                    this.CreateAnchorList(dataSource);
                    break;
                case ListDisplayMode.PageList:
                    this.CreatePageList(dataSource);
                    break;
                case ListDisplayMode.RotatingListsSimple:
                    // In design mode the rotator is replaced by the simple list layout. That path
                    // reads SimpleListContainer, so the shared expCnt is filled from
                    // SimpleListTemplate rather than a rotating template.
                    if (!this.DesignMode)
                    {
                        this.CreateRotatingLists(dataSource, this.RotatingListSimpleContainer);
                    }
                    else
                    {
                        this.CreateLists(dataSource, this.SimpleListContainer, false);
                    }
                    break;
                case ListDisplayMode.RotatingListsExpanded:
                    // Design mode falls back to the expanded layout in the same way, filling
                    // expCnt from ExpandedListTemplate.
                    if (!this.DesignMode)
                    {
                        this.CreateRotatingLists(dataSource, this.RotatingListExpandedContainer);
                    }
                    else
                    {
                        this.CreateLists(dataSource, this.ExpandedListContainer, false);
                    }
                    break;
            }
        }
        #endregion
        #region ** Control creation methods **

        /// <summary>
        /// Factory seam for subclasses. Manager calls it whenever it needs a manager for the
        /// current provider name.
        /// </summary>
        protected virtual ListManager CreateManager(string providerName)
        {
            return new ListManager(providerName);
        }

        /// <summary>
        /// Container factories. The container properties call them, then instantiate the chosen
        /// template into the result.
        /// </summary>
        protected virtual ExpandedListsContainer
                CreateExpandedListsContainer()
        {
            return new ExpandedListsContainer();
        }

        protected virtual AnchorListsContainer
                CreateAnchorListsContainer()
        {
            return new AnchorListsContainer();
        }

        protected virtual PageListsContainer
                CreatePageListsContainer()
        {
            return new PageListsContainer();
        }

        protected virtual RotatingListContainer
                CreateRotatingListContainer()
        {
            return new RotatingListContainer();
        }
        #endregion
        #region ** Control Creator methods **

        protected virtual void CreateLists(IList dataSource, ExpandedListsContainer cnt, bool isExpandable)
        {
            // Points the template's CssFileLink1, if there is one, at AssemblyInfo before anything
            // is bound.
            this.SetCssAssemblyInfo(cnt);
            // Only the expandable layout needs the JS link and the binder that writes toggle
            // hrefs. The simple and expanded layouts share Lists_ItemDataBound.
            if (isExpandable)
            {
                this.SetJsAssemblyInfo(cnt);
                cnt.Lists.ItemDataBound += new RepeaterItemEventHandler(ExpandableLists_ItemDataBound);
            }
            else
            {
                cnt.Lists.ItemDataBound += new RepeaterItemEventHandler(Lists_ItemDataBound);
            }
            // Handlers are attached before DataBind so they run for every row. The container joins
            // the control tree before binding, so the ClientID values built in the handlers carry
            // this control's naming prefix.
            cnt.Lists.DataSource = dataSource;
            this.Controls.Add(cnt);
            cnt.Lists.DataBind();
        }

        protected virtual void CreateAnchorList(IList dataSource)
        {
            // Two repeaters share one data source: ListsLinks builds the index of links, and Lists
            // builds the sections those links jump to. Both are bound after the container is in
            // the tree, index first.
            this.SetCssAssemblyInfo(this.AnchorListContainer);
            AnchorListContainer.ListsLinks.DataSource = dataSource;
            AnchorListContainer.ListsLinks.ItemDataBound += new RepeaterItemEventHandler(AnchorListsLinks_ItemDataBound);

            AnchorListContainer.Lists.DataSource = dataSource;
            AnchorListContainer.Lists.ItemDataBound += new RepeaterItemEventHandler(AnchorLists_ItemDataBound);
            this.Controls.Add(AnchorListContainer);

            AnchorListContainer.ListsLinks.DataBind();
            AnchorListContainer.Lists.DataBind();
        }

        protected virtual void CreatePageList(IList dataSource)
        {
            // The back button starts hidden and gets the BackToAllItems command, which
            // PageListButton_Command checks before restoring the list view.
            this.SetCssAssemblyInfo(this.PageListContainer);
            PageListContainer.Lists.DataSource = dataSource;
            PageListContainer.Lists.ItemDataBound += new RepeaterItemEventHandler(PageLists_ItemDataBound);
            // ItemCreated, not ItemDataBound, wires the nested command handler. A repeater raises
            // ItemCreated whenever it builds an item, including rebuilding from view state on
            // postback, so the nested ItemCommand handler is attached on each request.
            PageListContainer.Lists.ItemCreated += new RepeaterItemEventHandler(PageLists_ItemCreated);
            if (PageListContainer.BackToAllItemsButton != null)
            {
                ((Control)PageListContainer.BackToAllItemsButton).Visible = false;
                PageListContainer.BackToAllItemsButton.CommandName = "BackToAllItems";
                PageListContainer.BackToAllItemsButton.Command += new CommandEventHandler(PageListButton_Command);
            }
            this.Controls.Add(PageListContainer);
            PageListContainer.Lists.DataBind();
        }

        protected virtual void CreateRotatingLists(IList dataSource, RotatingListContainer rotCnt)
        {
            this.SetCssAssemblyInfo(rotCnt);
            // The control's own Height and Width, when set, override the rotator's size, whether
            // or not the template gave the rotator one.
            if (rotCnt.ListsRotator.Height != this.Height)
            {
                if (!this.Height.IsEmpty)
                {
                    rotCnt.ListsRotator.Height = this.Height;
                }
            }
            if (rotCnt.ListsRotator.Width != this.Width)
            {
                if (!this.Width.IsEmpty)
                {
                    rotCnt.ListsRotator.Width = this.Width;
                }
            }

            // An unset item size defaults to the rotator size resolved above. For example, a
            // control Height of 300px over a template rotator of 200px gives a rotator and item
            // height of 300px. With the control's Height empty, the rotator keeps 200px and the
            // item height becomes 200px.
            if (rotCnt.ListsRotator.ItemHeight == Unit.Empty)
            {
                rotCnt.ListsRotator.ItemHeight = rotCnt.ListsRotator.Height;
            }
            if (rotCnt.ListsRotator.ItemWidth == Unit.Empty)
            {
                rotCnt.ListsRotator.ItemWidth = rotCnt.ListsRotator.Width;
            }

            // The handler is attached before binding and the container is added to the tree first,
            // in the same order as CreateLists.
            rotCnt.ListsRotator.DataSource = dataSource;
            rotCnt.ListsRotator.ItemDataBound += new RadRotatorEventHandler(ListsRotator_ItemDataBound);
            this.Controls.Add(rotCnt);
            rotCnt.ListsRotator.DataBind();
        }
        #endregion
        #region ** Helper methods **

        private void SetCssAssemblyInfo(GenericContainer container)
        {
            // Looked up by the fixed ID CssFileLink1, and a template without it is simply skipped.
            CssFileLink styleLink = container.GetControl<CssFileLink>("CssFileLink1", false);
            if (styleLink != null)
            {
                styleLink.AssemblyInfo = this.AssemblyInfo;
            }
        }

        private void SetJsAssemblyInfo(GenericContainer container)
        {
            // Looked up by the fixed ID JsFileLink1. Only the expandable layout calls this,
            // because only it carries the toggle script links.
            JsFileLink jsLink = container.GetControl<JsFileLink>("JsFileLink1", false);
            if (jsLink != null)
            {
                jsLink.AssemblyInfo = this.AssemblyInfo;
            }
        }

        private void CheckProviderName(Guid[] listsIds)
        {
            // Only the first id matters. Providers are scanned in dictionary enumeration order,
            // and the first one whose GetList returns a list for that id becomes providerName. If
            // no provider has it, or the array is empty, providerName stays unchanged.
            if (listsIds.Length > 0)
            {
                Guid listId = listsIds[0];
                IDictionary<string, ListProvider> providers = ListManager.Providers;
                foreach (KeyValuePair<string, ListProvider> item in providers)
                {
                    INamedList list = item.Value.GetList(listId);
                    if (list != null)
                    {
                        this.providerName = item.Key;
                        break;
                    }
                }
            }
        }
        #endregion

        #region ** One level templates items binding **

        protected virtual void Lists_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator rows are skipped, because only data rows carry an
            // INamedList in DataItem.
            if ((e.Item.ItemType == ListItemType.Item)
                || (e.Item.ItemType == ListItemType.AlternatingItem))
            {
                // listTitle is optional and only filled when present, but the nested listItems
                // repeater is required.
                ITextControl title = (ITextControl)e.Item.FindControl("listTitle");
                if (title != null)
                {
                    title.Text = ((INamedList)e.Item.DataItem).Name;
                }

                Repeater items = (Repeater)e.Item.FindControl("listItems");
                if (items != null)
                {
                    items.DataSource = ((INamedList)e.Item.DataItem).Items;
                    // A handler is attached to each nested repeater instance, so every list's
                    // items go through ListItems_ItemDataBound exactly once per bind.
                    items.ItemDataBound += new RepeaterItemEventHandler(this.ListItems_ItemDataBound);
                    items.DataBind();
                }
                else
                {
                    // A template missing listItems makes binding throw here, so each list template
                    // must declare that repeater.
                    throw new Exception("Required repeater control 'listItems' cannot be found.");
                }
            }
        }

        protected virtual void ListItems_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if ((e.Item.ItemType == ListItemType.Item)
                || (e.Item.ItemType == ListItemType.AlternatingItem))
            {
                // headline and content are both optional. Content goes through GetItemContent, so
                // dynamic links in items that have them are resolved.
                IListItem dataItem = (IListItem)e.Item.DataItem;
                ITextControl headline = (ITextControl)e.Item.FindControl("headline");
                if (headline != null)
                {
                    headline.Text = dataItem.Headline;
                }
                ITextControl content = (ITextControl)e.Item.FindControl("content");
                if (content != null)
                {
                    content.Text = this.GetItemContent(dataItem);
                }
            }
        }
        #endregion
        #region ** Expandable templates items binding **

        protected virtual void ExpandableLists_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Same list-level binding as Lists_ItemDataBound, except the nested items use the
            // expandable binder and the expand/collapse anchors are wired afterwards.
            if ((e.Item.ItemType == ListItemType.Item)
                || (e.Item.ItemType == ListItemType.AlternatingItem))
            {
                ITextControl title = (ITextControl)e.Item.FindControl("listTitle");
                if (title != null)
                {
                    title.Text = ((INamedList)e.Item.DataItem).Name;
                }

                Repeater items = (Repeater)e.Item.FindControl("listItems");
                if (items != null)
                {
                    items.DataSource = ((INamedList)e.Item.DataItem).Items;
                    items.ItemDataBound += new RepeaterItemEventHandler(this.ExpandableListItems_ItemDataBound);
                    items.DataBind();
                }
                else
                {
                    throw new Exception("Required repeater control 'listItems' cannot be found.");
                }

                // The expand and collapse anchors are wired only when both exist, the
                // expandableList element is present, and the control is enabled.
                HtmlAnchor expandAll = (HtmlAnchor)e.Item.FindControl("expandAll");
                HtmlAnchor closeAll = (HtmlAnchor)e.Item.FindControl("collapseAll");
                HtmlGenericControl expandableList = (HtmlGenericControl)e.Item.FindControl("expandableList");
                if (expandableList != null)
                {
                    if (expandAll != null && closeAll != null && this.Enabled)
                    {
                        // toggleAll receives the list id, the opposite anchor, the clicked anchor
                        // and a flag. Concatenating a C# bool produces True or False inside the
                        // quoted argument.
                        expandAll.HRef = "javascript:toggleAll('" + expandableList.ClientID + "','" + closeAll.ClientID + "','" + expandAll.ClientID + "','" + true + "')";
                    }
                    if (closeAll != null && expandAll != null && this.Enabled)
                    {
                        closeAll.HRef = "javascript:toggleAll('" + expandableList.ClientID + "','" + expandAll.ClientID + "','" + closeAll.ClientID + "','" + false + "')";
                    }
                }
            }
        }

        protected virtual void ExpandableListItems_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if ((e.Item.ItemType == ListItemType.Item)
                || (e.Item.ItemType == ListItemType.AlternatingItem))
            {
                // Unlike the simple binder, this one requires headlineContainer, contentContainer
                // and the headline anchor, and throws for each one missing. Content stays
                // optional.
                IListItem dataItem = (IListItem)e.Item.DataItem;
                HtmlGenericControl headlineContainer = (HtmlGenericControl)e.Item.FindControl("headlineContainer");
                if (headlineContainer == null)
                {
                    throw new Exception("Can't find required HtmlGenericControl 'headlineContainer'");
                }
                HtmlAnchor headline = (HtmlAnchor)e.Item.FindControl("headline");
                HtmlGenericControl contentContainer = (HtmlGenericControl)e.Item.FindControl("contentContainer");
                if (contentContainer == null)
                {
                    throw new Exception("Can't find reguired HtmlGenericControl 'contentContainer'");
                }
                ITextControl content = (ITextControl)e.Item.FindControl("content");
                if (headline != null)
                {
                    // The headline is written as inner HTML. When the control is enabled, clicking
                    // it calls toggleDisplay with the content and headline container ids; when
                    // disabled, the anchor keeps its template href.
                    headline.InnerHtml = dataItem.Headline;
                    if (this.Enabled)
                    {
                        headline.HRef = "javascript:toggleDisplay('" + contentContainer.ClientID + "','" + headlineContainer.ClientID + "')";
                    }
                }
                else
                {
                    throw new Exception("Can't find required HtmlAnchor control 'headline'");
                }
                if (content != null)
                {
                    content.Text = this.GetItemContent(dataItem);
                }
            }
        }
        #endregion
        #region ** Anchor templates items binding **

        protected virtual void AnchorListsLinks_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if ((e.Item.ItemType == ListItemType.Item)
                || (e.Item.ItemType == ListItemType.AlternatingItem))
            {
                // One index link per list. Its text is the list name, and its href is RootPath
                // plus # plus the list Guid, matching the name attribute AnchorLists_ItemDataBound
                // puts on the section anchor. In design mode the href is the bare Guid. Unlike
                // item links, this href is set even when the control is disabled.
                HtmlAnchor title = (HtmlAnchor)e.Item.FindControl("listTitle");
                if (title != null)
                {
                    title.InnerHtml = ((INamedList)e.Item.DataItem).Name;
                    if (!this.DesignMode)
                    {
                        title.HRef = this.RootPath + "#" + ((INamedList)e.Item.DataItem).ID.ToString();
                    }
                    else
                    {
                        title.HRef = ((INamedList)e.Item.DataItem).ID.ToString();
                    }
                }


                // listItemsLinks is optional here. Without it, only the list-level links render in
                // the index.
                Repeater items = (Repeater)e.Item.FindControl("listItemsLinks");
                if (items != null)
                {
                    items.DataSource = ((INamedList)e.Item.DataItem).Items;
                    items.ItemDataBound += new RepeaterItemEventHandler(ListItemsLinks_ItemDataBound);
                    items.DataBind();
                }
            }
        }

        protected virtual void ListItemsLinks_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if ((e.Item.ItemType == ListItemType.Item)
                || (e.Item.ItemType == ListItemType.AlternatingItem))
            {
                // Item links follow the list-link pattern with the item Guid, but only when the
                // control is enabled. The headline is written as inner HTML either way.
                HtmlAnchor itemLink = (HtmlAnchor)e.Item.FindControl("itemLink");
                if (itemLink != null)
                {
                    if (this.Enabled)
                    {
                        if (!this.DesignMode)
                        {
                            itemLink.HRef = this.RootPath + "#" + ((IListItem)e.Item.DataItem).ID.ToString();
                        }
                        else
                        {
                            itemLink.HRef = ((IListItem)e.Item.DataItem).ID.ToString();
                        }
                    }
                    itemLink.InnerHtml = ((IListItem)e.Item.DataItem).Headline;
                }
            }
        }

        protected virtual void AnchorLists_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if ((e.Item.ItemType == ListItemType.Item)
                || (e.Item.ItemType == ListItemType.AlternatingItem))
            {
                // The section anchor gets a name attribute holding the list Guid, either
                // overwriting an existing one or adding it, so index hrefs ending in # plus that
                // Guid land here.
                HtmlAnchor listAnchor = (HtmlAnchor)e.Item.FindControl("listTarget");
                if (listAnchor != null)
                {
                    if (listAnchor.Attributes["name"] != null)
                    {
                        listAnchor.Attributes["name"] = ((INamedList)e.Item.DataItem).ID.ToString();
                    }
                    else
                    {
                        listAnchor.Attributes.Add("name", ((INamedList)e.Item.DataItem).ID.ToString());
                    }
                }
                ITextControl title = (ITextControl)e.Item.FindControl("listTitle");
                if (title != null)
                {
                    title.Text = ((INamedList)e.Item.DataItem).Name;
                }

                // The nested items repeater is required in each section, and its absence throws
                // below.
                Repeater items = (Repeater)e.Item.FindControl("listItems");
                if (items != null)
                {
                    items.DataSource = ((INamedList)e.Item.DataItem).Items;
                    items.ItemDataBound += new RepeaterItemEventHandler(this.AnchorListItems_ItemDataBound);
                    items.DataBind();
                }
                else
                {
                    throw new Exception("Can't find required Repeater control 'listItems'");
                }
            }
        }

        protected virtual void AnchorListItems_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if ((e.Item.ItemType == ListItemType.Item)
                   || (e.Item.ItemType == ListItemType.AlternatingItem))
            {
                IListItem dataItem = (IListItem)e.Item.DataItem;
                // Each item anchor is named with the item Guid, which is the target of the
                // matching index link built by ListItemsLinks_ItemDataBound.
                HtmlAnchor itemAnchor = (HtmlAnchor)e.Item.FindControl("itemTarget");
                if (itemAnchor != null)
                {
                    if (itemAnchor.Attributes["name"] != null)
                    {
                        itemAnchor.Attributes["name"] = ((IListItem)e.Item.DataItem).ID.ToString();
                    }
                    else
                    {
                        itemAnchor.Attributes.Add("name", ((IListItem)e.Item.DataItem).ID.ToString());
                    }
                }
                ITextControl headline = (ITextControl)e.Item.FindControl("headline");
                if (headline != null)
                {
                    headline.Text = dataItem.Headline;
                }
                ITextControl content = (ITextControl)e.Item.FindControl("content");
                if (content != null)
                {
                    content.Text = this.GetItemContent(dataItem);
                }
                // backToTop points at RootPath plus a bare #, or just # in design mode. When the
                // control is disabled it is left untouched.
                HtmlAnchor backToTop = (HtmlAnchor)e.Item.FindControl("backToTop");
                if (backToTop != null && this.Enabled)
                {
                    if (!this.DesignMode)
                    {
                        backToTop.HRef = this.RootPath + "#";
                    }
                    else
                    {
                        backToTop.HRef = "#";
                    }
                }
            }
        }
        #endregion
        #region ** Page templates items binding and command execution **

        protected virtual void PageLists_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if ((e.Item.ItemType == ListItemType.Item)
                || (e.Item.ItemType == ListItemType.AlternatingItem))
            {
                // Same list binding as the simple layout, except that nested items are bound for
                // the page layout's command links.
                ITextControl title = (ITextControl)e.Item.FindControl("listTitle");
                if (title != null)
                {
                    title.Text = ((INamedList)e.Item.DataItem).Name;
                }

                Repeater items = (Repeater)e.Item.FindControl("listItems");
                if (items != null)
                {
                    items.DataSource = ((INamedList)e.Item.DataItem).Items;
                    items.ItemDataBound += new RepeaterItemEventHandler(this.PageListItems_ItemDataBound);
                    items.DataBind();
                }
                else
                {
                    throw new Exception("Can't find required Repeater 'listItems'");
                }
            }
        }

        protected virtual void PageLists_ItemCreated(object sender, RepeaterItemEventArgs e)
        {
            // Runs as each data row is created. A missing listItems throws here, before
            // ItemDataBound gets to check for it.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                Repeater listItems = (Repeater)e.Item.FindControl("listItems");
                if (listItems != null)
                {
                    listItems.ItemCommand += new RepeaterCommandEventHandler(PageListItems_ItemCommand);
                }
                else
                {
                    throw new Exception("Can't find required Repeater 'listItems'");
                }
            }
        }

        protected virtual void PageListItems_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if ((e.Item.ItemType == ListItemType.Item)
               || (e.Item.ItemType == ListItemType.AlternatingItem))
            {
                // The headline must implement IButtonControl. It raises ShowItem with the item
                // Guid as its argument, and that command bubbles up to the nested repeater's
                // ItemCommand.
                IButtonControl headlineLink = (IButtonControl)e.Item.FindControl("headline");
                if (headlineLink != null)
                {
                    headlineLink.Text = ((IListItem)e.Item.DataItem).Headline;
                    headlineLink.CommandName = "ShowItem";
                    headlineLink.CommandArgument = ((IListItem)e.Item.DataItem).ID.ToString();
                }
            }
        }

        protected virtual void PageListItems_ItemCommand(object sender, RepeaterCommandEventArgs e)
        {
            // The command argument is parsed as a Guid, so an argument that is not a Guid throws a
            // FormatException. The item is then reloaded through Manager for the current provider.
            // This handler does not look at CommandName.
            IListItem contextItem = Manager.GetListItem(new Guid(e.CommandArgument.ToString()));

            // Switches to the detail view: headline, content and back button become visible, and
            // the whole lists repeater is hidden.
            if (PageListContainer.Headline != null)
            {
                ((Control)PageListContainer.Headline).Visible = true;
                PageListContainer.Headline.Text = contextItem.Headline;
            }

            if (PageListContainer.Content != null)
            {
                ((Control)PageListContainer.Content).Visible = true;
                // Content is resolved through GetItemContent, so dynamic links are handled the
                // same way as in the list layouts.
                PageListContainer.Content.Text = this.GetItemContent(contextItem);
            }

            if (PageListContainer.BackToAllItemsButton != null)
            {
                ((Control)PageListContainer.BackToAllItemsButton).Visible = true;
            }
            PageListContainer.Lists.Visible = false;
        }

        protected virtual void PageListButton_Command(object sender, CommandEventArgs e)
        {
            // Reverses PageListItems_ItemCommand by showing the lists again and hiding the detail
            // controls and the back button. Any other command name is ignored.
            if (e.CommandName == "BackToAllItems")
            {
                PageListContainer.Lists.Visible = true;
                if (PageListContainer.BackToAllItemsButton != null)
                {
                    ((Control)PageListContainer.BackToAllItemsButton).Visible = false;
                }
                if (PageListContainer.Headline != null)
                {
                    ((Control)PageListContainer.Headline).Visible = false;
                }
                if (PageListContainer.Content != null)
                {
                    ((Control)PageListContainer.Content).Visible = false;
                }
            }
        }
        #endregion
        #region ** Rotating templates items binding **

        protected virtual void ListsRotator_ItemDataBound(object sender, RadRotatorEventArgs e)
        {
            // Rotator items are not filtered by item type, so every item's DataItem must be an
            // INamedList. The nested items bind through the same ListItems_ItemDataBound as the
            // simple layout.
            ITextControl title =
                (ITextControl)e.Item.FindControl("listTitle");
            if (title != null)
            {
                title.Text = ((INamedList)e.Item.DataItem).Name;
            }

            Repeater items = (Repeater)e.Item.FindControl("listItems");
            if (items != null)
            {
                items.DataSource = ((INamedList)e.Item.DataItem).Items;
                items.ItemDataBound += new RepeaterItemEventHandler(this.ListItems_ItemDataBound);
                items.DataBind();
            }
            else
            {
                throw new Exception("Required repeater control 'listItems' cannot be found.");
            }
        }
        #endregion
        #region ** Utilities **

        private string RootPath
        {
            get
            {
                // Computed once per instance from the current CMS request and used as the prefix
                // of in-page links. For example, a request string R gives R# followed by the list
                // Guid.
                if (rootPath == null)
                {
                    rootPath = CmsContext.CurrentRequest.ToString();
                }
                return rootPath;
            }
        }
        #endregion
        #region ** IEmptyControl **

        [Browsable(false)]
        public bool IsEmpty
        {
            get
            {
                // Reports empty when there are no list ids, whether the array is null or
                // zero-length. CustomDataSource is not taken into account.
                bool isEmpty = false;
                if (this.listsIds == null)
                {
                    isEmpty = true;
                }
                else if (this.listsIds.Length == 0)
                {
                    isEmpty = true;
                }
                return isEmpty;
            }
        }

        public string SetEmptyControlDefaultMessage()
        {
            // Returns the Messages.SelectList resource string for the empty case that IsEmpty
            // reports.
            return Messages.SelectList;
        }
        #endregion

        #region ** Nested type ExpandedListsContainer **

        /// <summary>
        /// Typed accessors over GenericContainer.GetControl for the simple, expanded and expandable
        /// templates, each looked up by a fixed ID. Lists is fetched with true, and the two link
        /// getters with false; the callers null-check the link results.
        /// </summary>
        protected class ExpandedListsContainer : GenericContainer
        {
            public CssFileLink CssFileLink1
            {
                get { return GetControl<CssFileLink>("CssFileLink1", false); }
            }

            public JsFileLink JsFileLink1
            {
                get { return GetControl<JsFileLink>("JsFileLink1", false); }
            }

            public Repeater Lists
            {
                get { return GetControl<Repeater>("lists", true); }
            }
        }
        #endregion
        #region ** Nested type AnchorListsContainer **

        /// <summary>
        /// Accessors for the anchor layout: listsLinks for the index, lists for the sections, and
        /// the optional CSS link.
        /// </summary>
        protected class AnchorListsContainer : GenericContainer
        {
            public Repeater ListsLinks
            {
                get
                {
                    return GetControl<Repeater>("listsLinks", true);
                }
            }

            public Repeater Lists
            {
                get { return GetControl<Repeater>("lists", true); }
            }

            public CssFileLink CssFileLink1
            {
                get { return GetControl<CssFileLink>("CssFileLink1", false); }
            }
        }
        #endregion
        #region ** Nested type PageListsContainer **

        /// <summary>
        /// Accessors for the page layout. BackToAllItemsButton, Headline and Content are fetched as
        /// plain controls and then cast, so whatever sits under those IDs must implement
        /// IButtonControl or ITextControl, or the cast throws.
        /// </summary>
        protected class PageListsContainer : GenericContainer
        {
            public Repeater Lists
            {
                get { return GetControl<Repeater>("lists", true); }
            }

            public IButtonControl BackToAllItemsButton
            {
                get { return (IButtonControl)GetControl<Control>("backToAllItemsButton", false); }
            }

            public ITextControl Headline
            {
                get { return (ITextControl)GetControl<Control>("headline", false); }
            }

            public ITextControl Content
            {
                get { return (ITextControl)GetControl<Control>("content", false); }
            }

            public CssFileLink CssFileLink1
            {
                get { return GetControl<CssFileLink>("CssFileLink1", false); }
            }
        }
        #endregion

        #region ** Nested type RotatingListContainer **

        /// <summary>
        /// Accessors for the rotator layout. listsRotator is fetched with true and CssFileLink1
        /// with false.
        /// </summary>
        protected class RotatingListContainer : GenericContainer
        {
            public RadRotator ListsRotator
            {
                get { return GetControl<RadRotator>("listsRotator", true); }
            }

            public CssFileLink CssFileLink1
            {
                get { return GetControl<CssFileLink>("CssFileLink1", false); }
            }
        }
        #endregion


        #region ** DummyData class **

        /// <summary>
        /// Builds two sample lists named List 1 and List 2, each with a fresh Guid, the current
        /// time and the owner text owner.
        /// </summary>
        private class DummyData : List<INamedList>
        {
            public DummyData()
            {
                for (int i = 0; i < 2; i++)
                {
                    INamedList namedList = new NamedList();
                    namedList.ID = Guid.NewGuid();
                    namedList.Name = "List " + (i + 1).ToString();
                    namedList.Created = DateTime.Now;
                    namedList.Owner = "owner";
                    this.Add(namedList);
                }
            }

            #region ** Items class **

            private class Items : List<IListItem>
            {
                /// <summary>
                /// Builds three sample items, Headline 1 to 3 and Content 1 to 3, with ordinals 0
                /// to 2, each pointing back to the given list.
                /// </summary>
                public Items(INamedList parent)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        IListItem listItem = new ListItem();
                        listItem.ID = Guid.NewGuid();
                        listItem.Headline = "Headline " + (i + 1).ToString();
                        listItem.Content = "Content " + (i + 1).ToString();
                        listItem.Ordinal = i;
                        listItem.Parent = parent;
                        this.Add(listItem);
                    }
                }
            }
            #endregion

            #region ** NamedList class **
            private class NamedList : INamedList
            {
                private Guid id;
                private string name;
                private DateTime created;
                private string owner;

                public Guid ID
                {
                    get { return this.id; }
                    set { this.id = value; }
                }

                public string Name
                {
                    get { return this.name; }
                    set { this.name = value; }
                }

                public DateTime Created
                {
                    get { return this.created; }
                    set { this.created = value; }
                }

                public string Owner
                {
                    get { return this.owner; }
                    set { this.owner = value; }
                }

                public IList Items
                {
                    get
                    {
                        // Builds a new Items list on every read, so each access yields new item
                        // objects with new Guids.
                        return new Items(this);
                    }
                }
            }
            #endregion

            #region ** ListItem class **

            private class ListItem : IListItem
            {
                private Guid id;
                private string headline;
                private string content;
                private int ordinal;
                private INamedList parent;

                public Guid ID
                {
                    get { return this.id; }
                    set { this.id = value; }
                }

                public string Headline
                {
                    get { return this.headline; }
                    set { this.headline = value; }
                }

                public string Content
                {
                    get { return this.content; }
                    set { this.content = value; }
                }

                public int Ordinal
                {
                    get { return this.ordinal; }
                    set { this.ordinal = value; }
                }

                public INamedList Parent
                {
                    get { return this.parent; }
                    set { this.parent = value; }
                }

                public bool HasDynamicLinks
                {
                    get
                    {
                        // Sample items never report dynamic links, so GetItemContent returns their
                        // content unchanged.
                        return false;
                    }
                }
            }
            #endregion
        }
        #endregion

        #region ** ListDisplayMode enum **

        /// <summary>
        /// Each member selects one case in CreateChildControls. SimpleList, the first member, is
        /// the starting mode, and the two rotating members fall back to the simple and expanded
        /// layouts in design mode.
        /// </summary>
        public enum ListDisplayMode
        {
            SimpleList,
            ExpandedLists,
            ExpandableLists,
            AnchorList,
            PageList,
            RotatingListsSimple,
            RotatingListsExpanded
        }
        #endregion
    }
    #endregion
}
