// Stand-in for the host CMS's module and provider plumbing (Telerik.Modules, Telerik.Web toolbox
// types, Telerik.Framework.Configuration.ManagerBase, Telerik.Utilities.CodeBenchmark).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;
using System.Data;
using System.Web.UI;
using Telerik.Security.Permissions;
using Telerik.Web;

namespace Telerik.Framework.Configuration
{
    /// <summary>
    /// Gives access to the providers that a module's configuration section lists. Each provider is
    /// created once per name for the process.
    /// </summary>
    public abstract class ManagerBase<TProvider> where TProvider : ProviderBase
    {
        private static Dictionary<string, TProvider> providers;
        private readonly string providerName;
        private TProvider provider;

        protected ManagerBase()
        {
        }

        protected ManagerBase(string providerName)
        {
            this.providerName = providerName;
        }

        protected abstract ProviderSettingsCollection ProvidersSettings { get; }

        public abstract string ModuleName { get; }

        public virtual string DefaultProvider
        {
            get { return null; }
        }

        /// <summary>The provider named in the constructor, else the default one; resolved on first use.</summary>
        public TProvider Provider
        {
            get
            {
                if (this.provider == null)
                {
                    string name = string.IsNullOrEmpty(this.providerName) ? this.DefaultProvider : this.providerName;
                    if (name == null || !this.GetProviders().TryGetValue(name, out this.provider))
                        throw new ProviderException(string.Format("The provider '{0}' of module {1} is not configured.", name, this.ModuleName));
                }
                return this.provider;
            }
        }

        public IDictionary<string, TProvider> GetProviders()
        {
            lock (typeof(ManagerBase<TProvider>))
            {
                if (providers == null)
                {
                    Dictionary<string, TProvider> created = new Dictionary<string, TProvider>();
                    foreach (ProviderSettings settings in this.ProvidersSettings)
                    {
                        TProvider instance = (TProvider)Activator.CreateInstance(Type.GetType(settings.Type, true));
                        instance.Initialize(settings.Name, new NameValueCollection(settings.Parameters));
                        created.Add(settings.Name, instance);
                    }
                    providers = created;
                }
                return new Dictionary<string, TProvider>(providers);
            }
        }
    }
}

namespace Telerik.Modules
{
    /// <summary>A module whose actions are guarded by security roots.</summary>
    public abstract class SecuredModule
    {
        public abstract string Name { get; }
        public abstract string Title { get; }
        public abstract string Description { get; }
        public abstract IList<IToolboxItem> Controls { get; }
        public abstract Control CreateControlPanel(TemplateControl parent);
        public abstract IControlPanelCommand[] CreateToolBoxControls(TemplateControl parent);
        public abstract ISecured SecurityRoot { get; }
        public abstract IDictionary<string, ISecured> SecurityRoots { get; }
    }

    /// <summary>A module whose data the CMS can export and import.</summary>
    public interface IExporterModule
    {
        void Import(DataSet source);
        DataSet Export();
    }
}

namespace Telerik.Web
{
    /// <summary>A control that the CMS offers to page authors.</summary>
    public interface IToolboxItem
    {
        Type ControlType { get; }
        string DisplayName { get; }
        string Description { get; }
    }

    [Serializable]
    public class ToolboxItem : IToolboxItem
    {
        private readonly Type controlType;

        public ToolboxItem(Type controlType)
        {
            this.controlType = controlType;
        }

        public Type ControlType
        {
            get { return this.controlType; }
        }

        public string DisplayName { get; set; }

        public string Description { get; set; }
    }

    /// <summary>A command that a module places in the CMS's context bar.</summary>
    public interface IControlPanelCommand
    {
    }
}

namespace Telerik.Utilities
{
    /// <summary>Times a block of code; this stand-in measures nothing.</summary>
    public static class CodeBenchmark
    {
        public static IDisposable Start()
        {
            return new Block();
        }

        private sealed class Block : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
