// Stand-in for the host CMS's admin web UI framework (Telerik.Cms.Web.UI, Telerik.Cms.Web.UI.Backend,
// Telerik.Web, Telerik.Framework.Web): containers that find template controls by ID, templates
// loaded from a path or from an assembly's embedded .ascx, and views chosen by the query string.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Framework.Web;
using Telerik.Web;

namespace Telerik.Web
{
    /// <summary>A module's admin screen as the CMS hosts it.</summary>
    public interface IControlPanel
    {
        string Title { get; }
        ICommandPanel[] CommandPanels { get; }
    }

    /// <summary>A side panel of commands that belongs to a control panel.</summary>
    public interface ICommandPanel
    {
        IControlPanel ControlPanel { get; }
        void Refresh();
    }

    public abstract class ControlPanelBase : CompositeControl, IControlPanel
    {
        protected string tlt;
        protected ICommandPanel[] commandPnls;

        public virtual string Title
        {
            get { return this.tlt; }
            set { this.tlt = value; }
        }

        public virtual ICommandPanel[] CommandPanels
        {
            get { return this.commandPnls; }
        }
    }

    public abstract class CommandPanelBase : CompositeControl, ICommandPanel
    {
        private readonly IControlPanel controlPanel;

        protected CommandPanelBase(IControlPanel controlPanel)
        {
            this.controlPanel = controlPanel;
        }

        public IControlPanel ControlPanel
        {
            get { return this.controlPanel; }
        }

        public virtual void Refresh()
        {
            this.ChildControlsCreated = false;
        }
    }

    /// <summary>Marks a template property with the embedded template it defaults to.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EmbeddedTemplateAttribute : Attribute
    {
        private readonly string description;

        public EmbeddedTemplateAttribute(string resourceName, string description, string defaultExternalPath, bool isFrontEnd, string lastModified)
        {
            this.description = description;
        }

        public virtual string Description
        {
            get { return this.description; }
        }
    }

    /// <summary>Names the editor that the page designer opens for a property.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class WebEditorAttribute : Attribute
    {
        public WebEditorAttribute(string editorTypeName)
        {
            this.EditorTypeName = editorTypeName;
        }

        public string EditorTypeName { get; private set; }
    }
}

namespace Telerik.Framework.Web
{
    /// <summary>Loads the templates of controls.</summary>
    public static class ControlUtils
    {
        /// <summary>Where embedded templates are copied so that ASP.NET can compile them.</summary>
        public const string TemplateFolder = "~/App_Data/Templates/";

        /// <summary>
        /// Loads the template at path; without a path, the .ascx embedded as embeddedName in
        /// assemblyInfo's assembly.
        /// </summary>
        public static ITemplate GetTemplate(string path, string embeddedName, Type assemblyInfo, Type localizationAssemblyInfo, Type controlType, string cacheKey)
        {
            if (!string.IsNullOrEmpty(path))
                return new BuiltTemplate(CurrentPage.LoadTemplate(path));
            if (string.IsNullOrEmpty(embeddedName))
                return null;
            string virtualPath = TemplateFolder + embeddedName;
            string file = HttpContext.Current.Server.MapPath(virtualPath);
            lock (typeof(ControlUtils))
            {
                if (!File.Exists(file))
                {
                    using (Stream source = assemblyInfo.Assembly.GetManifestResourceStream(embeddedName))
                    {
                        if (source == null)
                            throw new InvalidOperationException("The embedded template " + embeddedName + " is missing.");
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        using (Stream target = File.Create(file))
                            source.CopyTo(target);
                    }
                }
            }
            return new BuiltTemplate(CurrentPage.LoadTemplate(virtualPath));
        }

        /// <summary>Loads the template at path when that file exists, else a new TDefault.</summary>
        public static ITemplate GetTemplate<TDefault>(string path) where TDefault : ITemplate, new()
        {
            if (!string.IsNullOrEmpty(path) && HttpContext.Current != null && File.Exists(HttpContext.Current.Server.MapPath(path)))
                return CurrentPage.LoadTemplate(path);
            return new TDefault();
        }

        private static TemplateControl CurrentPage
        {
            get { return (TemplateControl)HttpContext.Current.Handler; }
        }

        /// <summary>
        /// Builds the template's controls as soon as it is instantiated, as the host does; Mono
        /// builds them only once the container is in the page.
        /// </summary>
        private class BuiltTemplate : ITemplate
        {
            private readonly ITemplate template;

            public BuiltTemplate(ITemplate template)
            {
                this.template = template;
            }

            public void InstantiateIn(Control container)
            {
                int count = container.Controls.Count;
                this.template.InstantiateIn(container);
                for (int i = count; i < container.Controls.Count; i++)
                {
                    UserControl control = container.Controls[i] as UserControl;
                    if (control != null)
                        control.InitializeAsUserControl(CurrentPage.Page);
                }
            }
        }
    }
}

namespace Telerik.Cms.Web.UI
{
    /// <summary>A control whose template controls are looked up by ID.</summary>
    public class GenericContainer : Control, INamingContainer
    {
        public T GetControl<T>(string id)
        {
            return GetControl<T>(id, false);
        }

        /// <summary>
        /// Finds the control with the ID (ignoring case) below this container, not inside
        /// repeaters or other data-bound controls; throws when it is required and missing.
        /// </summary>
        public T GetControl<T>(string id, bool required)
        {
            Control found = Find(this, id);
            if (found is T)
                return (T)(object)found;
            if (required)
                throw new InvalidOperationException(string.Format("The template must have a {0} with ID \"{1}\".", typeof(T).Name, id));
            return default(T);
        }

        private static Control Find(Control parent, string id)
        {
            foreach (Control child in parent.Controls)
            {
                if (string.Equals(child.ID, id, StringComparison.OrdinalIgnoreCase))
                    return child;
                // Nor into data-bound controls: reading their Controls builds them before their view state is loaded.
                if (child is Repeater || child is BaseDataBoundControl || child is IDataItemContainer)
                    continue;
                Control found = Find(child, id);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public class GenericContainer<TOwner> : GenericContainer
    {
        public GenericContainer(TOwner owner)
        {
            this.Owner = owner;
        }

        public TOwner Owner { get; private set; }

        public T FindRequiredControl<T>(string id)
        {
            return GetControl<T>(id, true);
        }

        public T FindOptionalControl<T>(string id)
        {
            return GetControl<T>(id, false);
        }
    }

    public enum MessageMode
    {
        Success,
        Information,
        Error
    }

    /// <summary>Shows a message to the user.</summary>
    public class MessageControl : Control
    {
        public string Message { get; set; }
        public MessageMode Mode { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            if (string.IsNullOrEmpty(this.Message))
                return;
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "message " + this.Mode.ToString().ToLowerInvariant());
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.WriteEncodedText(this.Message);
            writer.RenderEndTag();
        }
    }

    /// <summary>
    /// A view of an admin screen. It instantiates its layout template into Container, then shows
    /// one of the child views it registers, chosen by the "route" query value: the type names
    /// from the root view down, joined with dots, with "Param" as the view's data item.
    /// </summary>
    public abstract class ViewModeControlBase : CompositeControl
    {
        public const string RouteKey = "route";
        public const string ParamKey = "Param";

        private readonly List<Type> views = new List<Type>();
        private GenericContainer container;
        private ViewModeControlBase currentView;
        private string title;

        internal ViewModeControlBase HostView { get; set; }

        /// <summary>The view this one belongs to: the one that shows it, else its Host.</summary>
        internal virtual ViewModeControlBase HostControl
        {
            get { return this.HostView; }
        }

        protected virtual string LayoutTemplateName
        {
            get { return null; }
        }

        public virtual string LayoutTemplatePath { get; set; }

        protected virtual string AdditionalTemplateKey
        {
            get { return null; }
        }

        public virtual string Title
        {
            get { return this.title; }
            set { this.title = value; }
        }

        public GenericContainer Container
        {
            get { return this.container; }
        }

        /// <summary>The type of the innermost view now shown.</summary>
        public Type ViewModeType
        {
            get
            {
                EnsureChildControls();
                return this.currentView == null ? GetType() : this.currentView.ViewModeType;
            }
        }

        /// <summary>The Param of the query string as a Guid; Guid.Empty when it is not one.</summary>
        public Guid DataItemId
        {
            get
            {
                Guid id;
                return Guid.TryParse(Context.Request.QueryString[ParamKey], out id) ? id : Guid.Empty;
            }
        }

        protected virtual void CreateViews()
        {
        }

        protected void AddView<TView>() where TView : ViewModeControlBase, new()
        {
            this.views.Add(typeof(TView));
        }

        protected virtual void InitializeControls(Control viewContainer)
        {
        }

        /// <summary>Whether the views may be shown; a refused panel shows nothing else.</summary>
        protected virtual bool CanShowViews
        {
            get { return true; }
        }

        /// <summary>Builds the view by the Load phase, so that its data-bound controls bind as usual.</summary>
        protected override void OnLoad(EventArgs e)
        {
            EnsureChildControls();
            base.OnLoad(e);
        }

        protected override void CreateChildControls()
        {
            this.Controls.Clear();
            this.container = new GenericContainer();
            this.container.ID = "ctnView";
            this.Controls.Add(this.container);
            if (!this.CanShowViews)
                return;
            ITemplate template = ControlUtils.GetTemplate(this.LayoutTemplatePath, this.LayoutTemplateName, GetType(), GetType(), GetType(), this.AdditionalTemplateKey);
            if (template != null)
                template.InstantiateIn(this.container);
            this.views.Clear();
            CreateViews();
            if (this.views.Count > 0)
            {
                string[] route = (Context.Request.QueryString[RouteKey] ?? string.Empty).Split('.');
                int depth = Path.Count;
                Type viewType = depth < route.Length ? this.views.FirstOrDefault(v => v.Name == route[depth]) : null;
                this.currentView = (ViewModeControlBase)Activator.CreateInstance(viewType ?? this.views[0]);
                this.currentView.HostView = this;
                this.currentView.ID = "view";
            }
            InitializeControls(this.container);
            if (this.currentView != null)
                this.Controls.Add(this.currentView);
        }

        /// <summary>The types of the views from the root down to this one.</summary>
        internal List<Type> Path
        {
            get
            {
                List<Type> path = this.HostControl == null ? new List<Type>() : this.HostControl.Path;
                path.Add(GetType());
                return path;
            }
        }

        internal ViewModeControlBase Root
        {
            get { return this.HostControl == null ? this : this.HostControl.Root; }
        }

        /// <summary>The URL that shows TView beside this view, under the same host.</summary>
        public string CreateHostViewCommand<TView>()
        {
            return CreateHostViewCommand<TView>(null);
        }

        public string CreateHostViewCommand<TView>(string param)
        {
            List<Type> path = this.HostControl == null ? new List<Type>() : this.HostControl.Path;
            path.Add(typeof(TView));
            return CreateRootViewCommand(param, path.ToArray());
        }

        public void NavigateHostCommand<TView>()
        {
            NavigateHostCommand<TView>(null);
        }

        public void NavigateHostCommand<TView>(string param)
        {
            Navigate(CreateHostViewCommand<TView>(param));
        }

        /// <summary>The URL that shows the view at the end of path, the root view first.</summary>
        public string CreateRootViewCommand(string param, Type[] path)
        {
            return PageUrl(this.Root.CurrentProviderName, string.Join(".", path.Select(t => t.Name).ToArray()), param);
        }

        /// <summary>The URL of this page for the provider, showing the view of the route (null: the first views) with param.</summary>
        internal string PageUrl(string provider, string route, string param)
        {
            NameValueCollection query = HttpUtility.ParseQueryString(Context.Request.Url.Query);
            foreach (string key in new[] { RouteKey, ParamKey, "Id", "provider" })
                query.Remove(key);
            if (!string.IsNullOrEmpty(provider))
                query["provider"] = provider;
            if (route != null)
                query[RouteKey] = route;
            if (!string.IsNullOrEmpty(param))
                query[ParamKey] = param;
            return Context.Request.Path + "?" + query;
        }

        internal void Navigate(string url)
        {
            Context.Response.Redirect(url, false);
            Context.ApplicationInstance.CompleteRequest();
        }

        internal virtual string CurrentProviderName
        {
            get { return null; }
        }
    }

    public abstract class ViewModeControl<THost> : ViewModeControlBase where THost : class
    {
        private THost host;

        public virtual THost Host
        {
            get { return this.host ?? this.HostView as THost; }
            set { this.host = value; }
        }

        internal override ViewModeControlBase HostControl
        {
            get { return this.Host as ViewModeControlBase; }
        }
    }

    public interface IEmptyControl
    {
        bool IsEmpty { get; }
        string SetEmptyControlDefaultMessage();
    }

    /// <summary>The request the CMS is serving.</summary>
    public static class CmsContext
    {
        /// <summary>The URL of the current page, as the browser asked for it.</summary>
        public static string CurrentRequest
        {
            get { return HttpContext.Current.Request.RawUrl; }
        }
    }

    /// <summary>Resolves the dynamic links of content.</summary>
    public interface IUrlService
    {
        bool TryResolveDynamicLinks(ref string content);
    }

    public static class UrlServices
    {
        public static IUrlService GetContentService()
        {
            return new ContentUrlService();
        }

        private class ContentUrlService : IUrlService
        {
            public bool TryResolveDynamicLinks(ref string content)
            {
                content = Telerik.Cms.Web.LinkParser.ResolveLinks(content, Telerik.Cms.Engine.ContentManager.ResolveItemUrl);
                return true;
            }
        }
    }
}

namespace Telerik.Cms.Web
{
    using System.Text.RegularExpressions;

    public delegate string GetItemUrl(string dynamicUrl);

    /// <summary>
    /// Content keeps links to the site's own pages as dynamic links, app-relative ("~/page.aspx"),
    /// so that they survive a move of the site; they are resolved when the content is shown.
    /// </summary>
    public static class LinkParser
    {
        private static readonly Regex DynamicLink = new Regex("(?<=(href|src)=[\"'])~/[^\"']*", RegexOptions.IgnoreCase);

        public static bool HasDynamicLinks(string content)
        {
            return content != null && DynamicLink.IsMatch(content);
        }

        public static string ResolveLinks(string content, GetItemUrl getItemUrl)
        {
            return ResolveLinks(content, getItemUrl, null, false, false);
        }

        public static string ResolveLinks(string content, GetItemUrl getItemUrl, object context, bool resolveAsAbsoluteUrl, bool encode)
        {
            return content == null ? null : DynamicLink.Replace(content, m => getItemUrl(m.Value));
        }

        /// <summary>Turns the links to this site's pages back into dynamic links.</summary>
        public static string UnresolveLinks(string content)
        {
            if (content == null)
                return null;
            string root = Regex.Escape(VirtualPathUtility.AppendTrailingSlash(HttpRuntime.AppDomainAppVirtualPath ?? "/"));
            return Regex.Replace(content, "(?<=(href|src)=[\"'])" + root, "~/", RegexOptions.IgnoreCase);
        }
    }
}

namespace Telerik.Cms.Engine
{
    public static class ContentManager
    {
        /// <summary>Gives the URL a dynamic link stands for.</summary>
        public static string ResolveItemUrl(string dynamicUrl)
        {
            return VirtualPathUtility.ToAbsolute(dynamicUrl);
        }
    }
}

namespace Telerik.Cms.Web.UI.Backend
{
    using Telerik.Cms.Web.UI;

    /// <summary>
    /// A module's admin screen over one of its providers: the provider comes from the
    /// "provider" query value when the user may see it, else from GetDefaultProviderName(); a
    /// user with no provider to see is refused.
    /// </summary>
    public abstract class ProviderControlPanel<TSelf> : ViewModeControlBase, IControlPanel where TSelf : ProviderControlPanel<TSelf>
    {
        private string providerName;
        private string providerSelectorPanelTitle;
        private ICommandPanel[] commandPanels;

        protected ProviderControlPanel() : this(true)
        {
        }

        protected ProviderControlPanel(bool autoGenerateViewCommands)
        {
        }

        public virtual string ProviderSelectorPanelTitle
        {
            get { return this.providerSelectorPanelTitle; }
            set { this.providerSelectorPanelTitle = value; }
        }

        /// <summary>
        /// The provider shown; setting another one that the user may see shows the panel again for it.
        /// </summary>
        public string ProviderName
        {
            set
            {
                Navigate(PageUrl(GetProviderNames().Contains(value) ? value : this.ProviderName, null, null));
            }
            get
            {
                if (this.providerName == null)
                {
                    string requested = Context.Request.QueryString["provider"];
                    string[] allowed = GetProviderNames();
                    this.providerName = !string.IsNullOrEmpty(requested) && allowed.Contains(requested) ? requested : GetDefaultProviderName();
                    if (!allowed.Contains(this.providerName))
                        this.providerName = allowed.FirstOrDefault() ?? string.Empty;
                }
                return this.providerName;
            }
        }

        internal override string CurrentProviderName
        {
            get { return this.ProviderName; }
        }

        protected override bool CanShowViews
        {
            get { return this.ProviderName.Length > 0; }
        }

        protected virtual string[] GetProviderNames()
        {
            return new string[0];
        }

        protected virtual string GetDefaultProviderName()
        {
            return null;
        }

        /// <summary>The command panels that the CMS shows beside this panel; none for a refused user.</summary>
        public ICommandPanel[] CommandPanels
        {
            get
            {
                if (this.commandPanels == null)
                    this.commandPanels = this.CanShowViews ? CreateCommandPanels() : new ICommandPanel[0];
                return this.commandPanels;
            }
        }

        protected virtual ICommandPanel[] CreateCommandPanels()
        {
            return new ICommandPanel[0];
        }

        protected void AddView<TView>(string viewName, string titleKey, string descriptionKey, string cssClass, ResourceManager resources) where TView : ViewModeControlBase, new()
        {
            AddView<TView>();
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            if (!this.CanShowViews)
                this.Controls.Add(new LiteralControl("<p class=\"refused\">You have no permission to see this module.</p>"));
        }
    }
}
