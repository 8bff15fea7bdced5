// Stand-in for the host CMS's page designer (Telerik.Framework.Web.Design, Telerik.Cms.Web.UI):
// a control designer edits the properties of the control it designs, and opens the property
// editor named by a property's WebEditor attribute in a PropertyEditorDialog.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Web.UI;
using Telerik.Web;

namespace Telerik.Framework.Web.Design
{
    /// <summary>Names the designer of a control.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ControlDesignerAttribute : Attribute
    {
        public ControlDesignerAttribute(string designerTypeName)
        {
            this.DesignerTypeName = designerTypeName;
        }

        public string DesignerTypeName { get; private set; }
    }

    public class PropertyValueChangedEventArgs : EventArgs
    {
        public PropertyValueChangedEventArgs(string propertyName, object propertyValue)
        {
            this.PropertyName = propertyName;
            this.PropertyValue = propertyValue;
        }

        public string PropertyName { get; private set; }
        public object PropertyValue { get; private set; }
    }

    /// <summary>
    /// Shows the editor of one property: Show creates the editor from its type name; its OK
    /// button raises PropertyChanged with the editor's value, and Cancel closes it.
    /// </summary>
    public class PropertyEditorDialog : CompositeControl
    {
        public object TypeContainer { get; set; }

        public event EventHandler<PropertyValueChangedEventArgs> PropertyChanged;

        private string PropertyName
        {
            get { return (string)ViewState["PropertyName"]; }
            set { ViewState["PropertyName"] = value; }
        }

        private string EditorTypeName
        {
            get { return (string)ViewState["EditorTypeName"]; }
            set { ViewState["EditorTypeName"] = value; }
        }

        public void Show(string propertyName, string editorTypeName, object value, object typeContainer)
        {
            this.PropertyName = propertyName;
            this.EditorTypeName = editorTypeName;
            this.TypeContainer = typeContainer;
            this.ChildControlsCreated = false;
            EnsureChildControls();
            Control editor = FindControl("editor");
            editor.GetType().GetProperty("Value").SetValue(editor, value, null);
        }

        protected override void CreateChildControls()
        {
            this.Controls.Clear();
            if (string.IsNullOrEmpty(this.EditorTypeName))
                return;
            Control editor = (Control)Activator.CreateInstance(Type.GetType(this.EditorTypeName, true));
            editor.ID = "editor";
            editor.GetType().GetProperty("TypeContainer").SetValue(editor, this.TypeContainer, null);
            Panel panel = new Panel { ID = "dialog", CssClass = "propertyEditorDialog" };
            panel.Controls.Add(editor);
            Button ok = new Button { ID = "ok", Text = "OK" };
            ok.Click += delegate
            {
                object value = editor.GetType().GetProperty("Value").GetValue(editor, null);
                IControlPropertyEditor dependent = editor as IControlPropertyEditor;
                if (dependent != null)
                {
                    foreach (KeyValuePair<string, object> property in dependent.DependentProperties)
                        TypeDescriptor.GetProperties(this.TypeContainer)[property.Key].SetValue(this.TypeContainer, property.Value);
                }
                Close();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyValueChangedEventArgs(this.PropertyName, value));
            };
            Button cancel = new Button { ID = "cancel", Text = "Cancel" };
            cancel.Click += delegate { Close(); };
            panel.Controls.Add(ok);
            panel.Controls.Add(cancel);
            this.Controls.Add(panel);
        }

        private void Close()
        {
            this.EditorTypeName = null;
            this.ChildControlsCreated = false;
        }
    }
}

namespace Telerik.Framework.Web
{
    /// <summary>The designer of a control on the page designer.</summary>
    public abstract class ControlDesigner : CompositeControl
    {
        /// <summary>Where the CMS shows the module control panels.</summary>
        public static string ModulesPage = "~/Sitefinity/Admin/Modules.aspx";

        public Control DesignedControl { get; set; }

        public event EventHandler PropertyChanged;
        public event EventHandler CloseWindow;

        /// <summary>The assembly-qualified name of the editor named by the property's WebEditor attribute.</summary>
        protected string GetEditorType(PropertyDescriptor property)
        {
            WebEditorAttribute editor = property.Attributes.OfType<WebEditorAttribute>().FirstOrDefault();
            return editor == null ? null : editor.EditorTypeName;
        }

        /// <summary>The URL of the module page that shows the view at the end of path.</summary>
        protected string CreateRootViewCommand(string param, Type[] path)
        {
            string url = ResolveUrl(ModulesPage) + "?module=Lists&route=" + string.Join(".", path.Select(t => t.Name).ToArray());
            return string.IsNullOrEmpty(param) ? url : url + "&Param=" + param;
        }

        protected virtual void OnPropertyChanged(EventArgs e)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, e);
        }

        protected virtual void OnCloseWindow(EventArgs e)
        {
            if (this.CloseWindow != null)
                this.CloseWindow(this, e);
        }

        public virtual void UpdateProperty(object ctrl, object component)
        {
        }
    }
}

namespace Telerik.Cms.Web.UI
{
    /// <summary>An editor of a property value of type T, shown in a PropertyEditorDialog.</summary>
    public abstract class WebUITypeEditor<T> : CompositeControl
    {
        public abstract T Value { get; set; }

        /// <summary>The control whose property is edited.</summary>
        public object TypeContainer { get; set; }
    }

    /// <summary>An editor that also sets other properties of the edited control.</summary>
    public interface IControlPropertyEditor
    {
        IDictionary<string, object> DependentProperties { get; }
    }
}
