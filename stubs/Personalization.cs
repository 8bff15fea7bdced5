// Stand-in for the host CMS's personalization (Telerik.Personalization): values kept per user in
// memory for the process, the dashboard item and recent-item types, and the setting panel base.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Security;

namespace Telerik.Personalization
{
    /// <summary>Keeps settings per signed-in user (anonymous visitors share one set).</summary>
    public class PersonalizationManager
    {
        public static readonly PersonalizationManager DefaultInstance = new PersonalizationManager();

        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public T GetGlobalValue<T>(string key, T defaultValue)
        {
            return Get(Key(null, key), defaultValue);
        }

        public void SaveGlobalValue<T>(string key, T value)
        {
            Set(Key(null, key), value);
        }

        public T GetModuleValue<T>(string key, string moduleName)
        {
            return Get(Key(moduleName, key), default(T));
        }

        public T GetModuleValue<T>(string key, string moduleName, T defaultValue)
        {
            return Get(Key(moduleName, key), defaultValue);
        }

        public void SaveModuleValue<T>(string key, string moduleName, T value)
        {
            Set(Key(moduleName, key), value);
        }

        private T Get<T>(string key, T defaultValue)
        {
            lock (this.values)
            {
                object value;
                return this.values.TryGetValue(key, out value) ? (T)value : defaultValue;
            }
        }

        private void Set(string key, object value)
        {
            lock (this.values)
            {
                this.values[key] = value;
            }
        }

        private static string Key(string moduleName, string key)
        {
            return SecurityManager.GetCurrentUserName() + "|" + moduleName + "|" + key;
        }
    }

    /// <summary>A module that offers dashboard settings.</summary>
    public interface IPersonalizedModule
    {
        IDictionary<string, string> DashboardSettings { get; }
    }

    /// <summary>A module that offers dashboard items and a setting panel.</summary>
    public interface IPersonalizedDashboard
    {
        IList<IPersonalizedDashboardItem> DashboardItems { get; }
        IPersonalizationSetting CreateSettingPanel();
    }

    /// <summary>A module that lists a user's recent items.</summary>
    public interface IPersonalizationRecentItemProvider
    {
        IList<PersonalizationRecentItem> GetRecentItems(string userName, int count);
    }

    /// <summary>A setting panel of the user's personal settings page.</summary>
    public interface IPersonalizationSetting
    {
        string SettingText { get; }
        int SettingOrder { get; }
        bool CanBecomeVisible { get; }
    }

    public interface IPersonalizedDashboardItem
    {
        string ModuleName { get; }
        string Title { get; }
    }

    /// <summary>One entry of a user's recent items.</summary>
    public class PersonalizationRecentItem
    {
        public string Type { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public DateTime LastModified { get; set; }
    }

    public class PersonalizedDashboardItemSettingSaveEventArgs : EventArgs
    {
        public PersonalizedDashboardItemSettingSaveEventArgs(int rowPerPage)
        {
            this.RowPerPage = rowPerPage;
        }

        public int RowPerPage { get; private set; }
    }

    /// <summary>
    /// A dashboard box: renders the user control at TemplatePath bound to DataSource, offers a
    /// rows-per-page setting saved under RowPerPageSettingKey, and a close link that hides the
    /// box by saving false under CloseSettingKey.
    /// </summary>
    public class PersonalizedDashboardItem : CompositeControl, IPersonalizedDashboardItem
    {
        public string ModuleName { get; set; }
        public string Title { get; set; }
        public string CloseSettingKey { get; set; }
        public string RowPerPageSettingKey { get; set; }
        public string TemplatePath { get; set; }
        public int ProviderColumnIndex { get; set; }
        public bool ShowProviderName { get; set; }
        public object DataSource { get; set; }

        public event EventHandler<PersonalizedDashboardItemSettingSaveEventArgs> Saved;

        private DropDownList rowsPerPage;
        private Control template;

        /// <summary>The template's data control ("items") shows DataSource.</summary>
        protected override void CreateChildControls()
        {
            this.Controls.Clear();
            this.Controls.Add(new LiteralControl("<h3>" + HttpUtility.HtmlEncode(this.Title) + "</h3>"));
            LinkButton close = new LinkButton { ID = "close", Text = "Close" };
            close.Click += delegate
            {
                PersonalizationManager.DefaultInstance.SaveGlobalValue(this.CloseSettingKey, false);
                this.Visible = false;
            };
            this.Controls.Add(close);
            this.template = Page.LoadControl(this.TemplatePath);
            this.Controls.Add(this.template);
            this.rowsPerPage = new DropDownList { ID = "rowsPerPage" };
            foreach (string rows in new[] { "5", "10", "20" })
                this.rowsPerPage.Items.Add(rows);
            this.rowsPerPage.SelectedValue = PersonalizationManager.DefaultInstance.GetModuleValue<int>(this.RowPerPageSettingKey, this.ModuleName, 5).ToString();
            this.Controls.Add(this.rowsPerPage);
            Button save = new Button { ID = "saveRows", Text = "Save" };
            save.Click += delegate
            {
                int rows = int.Parse(this.rowsPerPage.SelectedValue);
                PersonalizationManager.DefaultInstance.SaveModuleValue(this.RowPerPageSettingKey, this.ModuleName, rows);
                OnSaved(new PersonalizedDashboardItemSettingSaveEventArgs(rows));
            };
            this.Controls.Add(save);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            EnsureChildControls();
            Control items = this.template.FindControl("items");
            GridView grid = items as GridView;
            if (grid != null && grid.Columns.Count > this.ProviderColumnIndex)
                grid.Columns[this.ProviderColumnIndex].Visible = this.ShowProviderName;
            items.GetType().GetProperty("DataSource").SetValue(items, this.DataSource, null);
            items.DataBind();
        }

        protected virtual void OnSaved(PersonalizedDashboardItemSettingSaveEventArgs e)
        {
            if (this.Saved != null)
                this.Saved(this, e);
        }
    }

    /// <summary>Base of a panel on the user's personal settings page.</summary>
    public class PersonalizationSettingPanel : CompositeControl, IPersonalizationSetting
    {
        public string SettingText { get; set; }
        public string TemplatePath { get; set; }
        public int SettingOrder { get; set; }

        public virtual bool CanBecomeVisible
        {
            get { return true; }
        }

        public PersonalizationManager SettingManager
        {
            get { return PersonalizationManager.DefaultInstance; }
        }

        /// <summary>Raised when the panel has saved its settings; the argument is the message to show.</summary>
        public event EventHandler<CommandEventArgs> SaveClicked;

        protected void RaiseSaveClicked(bool failed, string message)
        {
            if (this.SaveClicked != null)
                this.SaveClicked(this, new CommandEventArgs(failed ? "Failed" : "Saved", message));
        }
    }
}

namespace Telerik.Personalization.Configuration
{
    /// <summary>The personalization section: which dashboard boxes show before a user chooses.</summary>
    public static class ConfigHelper
    {
        public static readonly PersonalizationSection Handler = new PersonalizationSection();
    }

    public class PersonalizationSection
    {
        public readonly DashboardVisibility DashboardVisibilitySettings = new DashboardVisibility();
    }

    public class DashboardVisibility
    {
        /// <summary>Every dashboard box shows by default.</summary>
        public bool IsVisible(string key)
        {
            return true;
        }
    }
}
