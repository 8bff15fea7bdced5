/*
 * A back-office view that shows all lists in a paged, sortable GridView with per-row delete and
 * links into each list's items. InitializeControls first handles query-string routing
 * ("Param=insert" opens the list insert view, and "Id" without "route" opens that list's items),
 * then shows or disables the new-list links according to create permission. It builds an
 * ObjectDataSource that pages, counts and deletes through the host's manager and binds the grid to
 * it. Row binding adds delete confirmations and applies per-row permissions, and PreRender shows
 * the empty-state panel when there are no lists.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Web.UI;
using Telerik.Security.Permissions;
using Telerik.Lists.Extensibility;
using Telerik.Web;
namespace Telerik.Lists.WebControls.Admin
{

    public class ListsAll<THost> : ViewModeControl<THost> where THost : AllListsView
    {
        /// <summary>
        /// Serves as the default layout template and as the key in the WebSysTemplate attribute.
        /// </summary>
        public const string AllListsTemplateName = "Telerik.Lists.Resources.ControlTemplates.Backend.ListsAll.ascx";
        private string message = string.Empty;
        private string layoutTemplatePath;
        private MessageMode messageMode;

        protected override string LayoutTemplateName
        {
            get
            {
                return AllListsTemplateName;
            }
        }

        #region IConsoleControl Members

        [WebSysTemplate(ListsAll<AllListsView>.AllListsTemplateName, "ListsAll_Template_Desc", "/Lists/", false, "2009-01-15")]
        public override string LayoutTemplatePath
        {
            get
            {
                return layoutTemplatePath;
            }
            set
            {
                layoutTemplatePath = value;
            }
        }

        #endregion IConsoleControl Members
        protected GridView Grid
        {
            get
            {
				return Container.GetControl<GridView>("allLists", true);
            }
        }

        protected HyperLink NewListButton
        {
            get
            {
                return (HyperLink)Container.GetControl<Control>("newListButton", true);
            }
        }

        protected MessageControl Message1
        {
            get
            {
                return Container.GetControl<MessageControl>("messageControl");
            }
        }

        protected PlaceHolder EmptyWindow
        {
            get
            {
                return Container.GetControl<PlaceHolder>("emptyWindow", true);
            }
        }

        protected HyperLink CreateNewEmpty
        {
            get
            {
                return (HyperLink)Container.GetControl<Control>("createNewEmpty", true);
            }
        }
        protected override string AdditionalTemplateKey
        {
            get
            {
                return Host.Manager.Provider.Name;
            }
        }
        protected override void InitializeControls(Control viewContainer)
        {
            base.InitializeControls(viewContainer);
            // Both query-string checks run in turn; the second one needs "Id" to be present and
            // "route" to be absent.
            if (Page.Request.QueryString["Param"] == "insert")
            {
                this.NavigateHostCommand<ListInsert<AllListsView>>();
            }

            if (Page.Request.QueryString["Id"] != null && Page.Request.QueryString["route"] == null)
            {
                this.NavigateHostCommand<ListItemsAll<AllListsView>>(Page.Request.QueryString["Id"].ToString());
            }

            // Global create permission decides whether the new-list button is shown; without it
            // the empty-state create link is disabled and shows a no-permission text.
            if (Host.Manager.GetPermission(CrudRights.Create).CheckDemand())
            {
                NewListButton.Visible = true;
                NewListButton.NavigateUrl = this.CreateHostViewCommand<ListInsert<AllListsView>>();
            }
            else
            {
                NewListButton.Visible = false;
                if (this.CreateNewEmpty != null)
                {
                    this.CreateNewEmpty.Enabled = false;
                    this.CreateNewEmpty.Text = Resources.Messages.NoCreatePermissions;
                }
            }
            ////////////////////////////////////////dataSource begin
            ObjectDataSource dataSource = new ObjectDataSource();
            dataSource.ID = "ContentDataSource";
            dataSource.TypeName = "Telerik.Lists.ListManager";
            dataSource.SelectMethod = "GetLists";
            dataSource.MaximumRowsParameterName = "max";
            dataSource.StartRowIndexParameterName = "from";
            dataSource.SortParameterName = "sortExp";
            dataSource.SelectCountMethod = "SelectCount";
            dataSource.EnablePaging = true;
            // Deleting calls DeleteList with an "id" parameter whose default value is the string
            // of Guid.Empty.
            dataSource.DeleteMethod = "DeleteList";
            dataSource.DeleteParameters.Add("id", TypeCode.Empty, Guid.Empty.ToString());
            dataSource.ObjectCreating += new ObjectDataSourceObjectEventHandler(dataSource_ObjectCreating);
            dataSource.Deleted += new ObjectDataSourceStatusEventHandler(dataSource_Deleted);
            // The data source is added to the container, the same control tree as the grid it
            // feeds.
            Container.Controls.Add(dataSource);
            ////////////////////////////////////////dataSource end	  
            Grid.DataKeyNames = new string[] { "ID" };
            Grid.DataSourceID = dataSource.ID;
            Grid.RowDataBound += new GridViewRowEventHandler(Grid_RowDataBound);
            if (!String.IsNullOrEmpty(message) && Message1 != null)
            {
                Message1.Message = message;
            }

            if (CreateNewEmpty != null)
            {
                // The empty-state link opens the list insert view regardless of the permission
                // branch above; only its Enabled state differs.
                CreateNewEmpty.NavigateUrl = this.CreateHostViewCommand<ListInsert<AllListsView>>();
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // A pending message and its mode are applied only at PreRender and only when the
            // message is non-empty.
            if (message.Length > 0 && Container != null)
            {
                Message1.Message = message;
                Message1.Mode = messageMode;
            }
            if (EmptyWindow != null)
            {
                // Shown only when GetLists returns no lists; this call is separate from the grid's
                // paged select.
                EmptyWindow.Visible = Host.Manager.GetLists().Count > 0 ? false : true;
            }

        }

        private void dataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
        {
            // Gives the data source the host's manager as the object instance.
            e.ObjectInstance = Host.Manager;
        }
        private void dataSource_Deleted(object sender, ObjectDataSourceStatusEventArgs e)
        {
            // After a delete through the data source, a deleted-list message is shown.
            Message1.Message = Resources.Messages.ListDeleted_Message;
        }
        private void Grid_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // Every button in the first cell of a row with at least four cells gets a confirm
            // prompt; this runs before the row-type check, so non-data rows are treated the same
            // way.
            if (e.Row.Cells.Count >= 4)
            {
                if (e.Row.Cells[0].Controls.Count > 0)
                {

                    foreach (Control c in e.Row.Cells[0].Controls)
                    {
                        if (c is IButtonControl && c as WebControl != null)
                        {
                            (c as WebControl).Attributes["onclick"] = "return confirm('" + Resources.Messages.AreYouSure + "');";
                        }
                    }
                }
            }
            Guid id;
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // The row's list ID comes from the grid's data keys by row index.
                id = new Guid(Grid.DataKeys[e.Row.RowIndex].Value.ToString());
                // The first cell stays enabled for global delete or create rights on this
                // particular list.
                e.Row.Cells[0].Enabled = Host.Manager.GetPermission(CrudRights.Delete).CheckDemand() ||
                    Host.Manager.GetPermission(id, CrudRights.Create).CheckDemand() ;
				HyperLink Name = e.Row.FindControl("listName") as HyperLink;
				if (Name != null && e.Row.DataItem != null)
				{
                    // The name link goes to the list's items only with global view permission;
                    // otherwise its URL is left as the template gives it.
                    if (Host.Manager.GetPermission(CrudRights.View).CheckDemand())
                    {
                        Name.NavigateUrl = this.CreateHostViewCommand<ListItemsAll<AllListsView>>(id.ToString());
                    }
				}
            }
        }
    }
    
}
