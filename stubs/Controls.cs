// Stand-ins for the host's web controls: RadEditor (a textarea), RadRotator (shows its items one
// after another, without client-side rotation), CssFileLink and JsFileLink (render nothing), and
// PermissionSet, the editor of the rights that roles have on a secured object.
using System;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Security;
using Telerik.Security.Permissions;

namespace Telerik.Web.UI
{
    /// <summary>A rich text editor; this stand-in is a plain textarea.</summary>
    [ValidationProperty("Content")]
    public class RadEditor : WebControl, IPostBackDataHandler
    {
        public string Content
        {
            get { return (string)ViewState["Content"] ?? string.Empty; }
            set { ViewState["Content"] = value; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Textarea; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.WriteEncodedText(this.Content);
        }

        public bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            this.Content = postCollection[postDataKey];
            // Returning false tells the page that nothing changed, so RaisePostDataChangedEvent,
            // which is empty here, is never called for posted content.
            return false;
        }

        public void RaisePostDataChangedEvent()
        {
        }
    }

    public class RadRotatorItem : Control, INamingContainer, IDataItemContainer
    {
        public RadRotatorItem(object dataItem, int index)
        {
            this.DataItem = dataItem;
            this.DataItemIndex = index;
        }

        public object DataItem { get; private set; }
        public int DataItemIndex { get; private set; }

        public int DisplayIndex
        {
            get { return this.DataItemIndex; }
        }
    }

    public class RadRotatorEventArgs : EventArgs
    {
        public RadRotatorEventArgs(RadRotatorItem item)
        {
            this.Item = item;
        }

        public RadRotatorItem Item { get; private set; }
    }

    public delegate void RadRotatorEventHandler(object sender, RadRotatorEventArgs e);

    /// <summary>Shows an item of its ItemTemplate for each data item, one after another.</summary>
    public class RadRotator : WebControl, INamingContainer
    {
        public Unit ItemHeight { get; set; }
        public Unit ItemWidth { get; set; }
        public object DataSource { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(RadRotatorItem))]
        public ITemplate ItemTemplate { get; set; }

        public event RadRotatorEventHandler ItemDataBound;

        public override void DataBind()
        {
            this.Controls.Clear();
            int index = 0;
            // A null DataSource binds no items and leaves the rotator empty.
            foreach (object dataItem in (IEnumerable)this.DataSource ?? new object[0])
            {
                RadRotatorItem item = new RadRotatorItem(dataItem, index++);
                if (this.ItemTemplate != null)
                    this.ItemTemplate.InstantiateIn(item);
                this.Controls.Add(item);
                item.DataBind();
                if (this.ItemDataBound != null)
                    this.ItemDataBound(this, new RadRotatorEventArgs(item));
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (Control item in this.Controls)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, this.ItemHeight.ToString());
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, this.ItemWidth.ToString());
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "rotatorItem");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                item.RenderControl(writer);
                writer.RenderEndTag();
            }
        }
    }

    /// <summary>Links a style sheet embedded in AssemblyInfo's assembly; this stand-in links none.</summary>
    public class CssFileLink : Control
    {
        public Type AssemblyInfo { get; set; }
    }

    /// <summary>Links a script embedded in AssemblyInfo's assembly; this stand-in links none.</summary>
    public class JsFileLink : Control
    {
        public Type AssemblyInfo { get; set; }
    }
}

namespace Telerik.Security.WebControls
{
    /// <summary>
    /// Edits the rights that one role, picked from the site's roles, is allowed and denied on
    /// Item. Read-only when disabled. On save it raises Updating, which may cancel, and then
    /// stores the rights.
    /// </summary>
    public class PermissionSet : CompositeControl
    {
        private DropDownList roles;
        private Table table;

        private ISecured item;

        public ISecured Item
        {
            get { return this.item; }
            set { this.item = value; this.ChildControlsCreated = false; }
        }

        public event CancelEventHandler Updating;

        protected override void CreateChildControls()
        {
            this.Controls.Clear();
            this.roles = new DropDownList { ID = "roles", AutoPostBack = true };
            foreach (string role in SecurityManager.GetRoles())
                this.roles.Items.Add(role);
            this.Controls.Add(this.roles);
            this.table = new Table { ID = "rights" };
            this.Controls.Add(this.table);
            if (this.Item == null)
                return;
            TableHeaderRow header = new TableHeaderRow();
            foreach (string text in new[] { "", "Allow", "Deny" })
                header.Cells.Add(new TableHeaderCell { Text = text });
            this.table.Rows.Add(header);
            foreach (string right in this.Item.GetRights().Keys)
            {
                TableRow row = new TableRow();
                row.Cells.Add(new TableCell { Text = right });
                foreach (string kind in new[] { "allow", "deny" })
                {
                    TableCell cell = new TableCell();
                    cell.Controls.Add(new CheckBox { ID = kind + right });
                    row.Cells.Add(cell);
                }
                this.table.Rows.Add(row);
            }
            Button save = new Button { ID = "save", Text = "Save" };
            save.Click += this.Save_Click;
            this.Controls.Add(save);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            EnsureChildControls();
            if (this.Item == null || this.roles.SelectedItem == null)
                return;
            int[] rights = SecurityManager.GetRights(this.Item.ID, this.roles.SelectedValue);
            Rights all = this.Item.GetRights();
            foreach (string right in all.Keys)
            {
                Check("allow", right).Checked = (rights[0] & all[right]) != 0;
                Check("deny", right).Checked = (rights[1] & all[right]) != 0;
                Check("allow", right).Enabled = Check("deny", right).Enabled = this.Enabled;
            }
            FindControl("save").Visible = this.Enabled;
        }

        private CheckBox Check(string kind, string right)
        {
            return (CheckBox)this.table.FindControl(kind + right);
        }

        private void Save_Click(object sender, EventArgs e)
        {
            if (!this.Enabled || this.roles.SelectedItem == null)
                return;
            CancelEventArgs args = new CancelEventArgs();
            if (this.Updating != null)
                this.Updating(this, args);
            if (args.Cancel)
                return;
            int allowed = 0, denied = 0;
            Rights all = this.Item.GetRights();
            foreach (string right in all.Keys)
            {
                if (Check("allow", right).Checked) allowed |= all[right];
                if (Check("deny", right).Checked) denied |= all[right];
            }
            SecurityManager.SetRights(this.Item.ID, this.roles.SelectedValue, allowed, denied);
        }
    }
}
