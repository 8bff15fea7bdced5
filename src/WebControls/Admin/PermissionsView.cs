using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.ComponentModel;
using Telerik.Cms.Web.UI;

using Telerik.Security.WebControls;
using Telerik.Security.Permissions;
using Telerik.Personalization;
using Telerik.Lists.Security;

namespace Telerik.Lists.WebControls.Admin
{
	/// <summary>
	/// This view edits the global permissions of the host panel's current provider.
	/// </summary>
	public class PermissionsView<THost> : ViewModeControl<THost> where THost : ListsControlPanel
    {
        #region Constants

		public const string PERMISSIONS_TEMPLATE_NAME = "Telerik.Lists.Resources.ControlTemplates.Backend.PermissionsView.ascx";

        #endregion

        #region Fields

    	private string layoutTemplatePath;
        private string message;
        private MessageMode messageMode;

        #endregion
        #region Properties

        /// <value>The name of the layout template.</value>
        protected override string LayoutTemplateName
        {
			get { return PERMISSIONS_TEMPLATE_NAME; }
        }

        /// <summary>
        /// Gets or sets the layout template path.
        /// </summary>
        /// <value>The layout template path.</value>
        [WebSysTemplate(PERMISSIONS_TEMPLATE_NAME, "PermissionsView_Template_Desc", "/Lists/", false, "2009-01-16")]
        public override string LayoutTemplatePath
        {
        	get { return layoutTemplatePath; }
        	set { layoutTemplatePath = value; }
        }

        /// <summary>
        /// Gets the PermissionSet.
        /// </summary>
        protected PermissionSet PermSet
        {
            get
            {
                return Container.GetControl<PermissionSet>("PermissionSet1", true);
            }
        }

        /// <summary>
        /// Gets the MessageControl.
        /// </summary>
        protected MessageControl MessageControl
        {
            get 
            { 
                return Container.GetControl<MessageControl>("message", true); 
            }
        }

        /// <summary>
        /// Gets an <see cref="HtmlGenericControl"/> representing the VF "Faq Information" section
        /// </summary>
        /// <value>The Faq Information HtmlGenericControl.</value>
        protected HtmlGenericControl FaqSection
        {
            get
            {
                return Container.GetControl<HtmlGenericControl>("divFaq", false);
            }
        }

        /// <summary>
        /// Gets an <see cref="HtmlGenericControl"/> representing the VF "Work Area" section
        /// </summary>
        /// <value>The Work Area HtmlGenericControl.</value>
        protected HtmlGenericControl WorkAreaSection
        {
            get
            {
                return Container.GetControl<HtmlGenericControl>("divWorkArea", false);
            }
        }
        #endregion Properties


        /// <summary>
        /// Gets the additional template key.
        /// </summary>
        /// <value>The additional template key.</value>
        protected override string AdditionalTemplateKey
        {
            get { return Host.Manager.Provider.Name; }
        }

        #region Methods
        
        /// <summary>
        /// Initializes the controls.
        /// </summary>
        /// <param name="viewContainer">The view container.</param>
		protected override void InitializeControls(Control viewContainer)
        {
            base.InitializeControls(viewContainer);

            // The ChangePermissions right decides whether the permission set can be edited. Users
            // without it see it read-only.
            GlobalPermission changePermission = GetPermission(CrudRights.ChangePermissions);

            // The handler is attached on every initialization so that postbacks from the
            // permission set reach it.
            PermSet.Updating += PermSet_Updating;

            if (FaqSection != null)
            {
                bool showFaq = PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showFaq", true);
                FaqSection.Visible = showFaq;
                if (!showFaq && WorkAreaSection != null)
                {
                    string cssClass = WorkAreaSection.Attributes["class"];
                    if (!cssClass.Contains("noInfoColumn"))
                    {
                        cssClass += " noInfoColumn";
                    }
                    WorkAreaSection.Attributes["class"] = cssClass;
                }
            }

            // The permission item is assigned before Enabled is set, so the control shows the
            // current provider's permissions even when it is disabled.
            PermSet.Item = GetPermissions();
            PermSet.Enabled = changePermission.CheckDemand();
        }
        
        protected override void OnPreRender(EventArgs e)
        {
            // The message is set by the Updating handler during the postback. It is applied here,
            // late in the page cycle, so it shows in the same response.
            if (!string.IsNullOrEmpty(this.message) && Container != null)
            {
                this.MessageControl.Message = this.message;
                this.MessageControl.Mode = this.messageMode;
            }
            base.OnPreRender(e);
        }
        
       
        #region Security

        /// <summary>
        /// Gets the GlobalPermissions instance of the current provider.
        /// </summary>
        /// <returns></returns>
        protected virtual GlobalPermissions GetPermissions()
        {
            return Host.Manager.Permissions;
        }
        
        /// <summary>
        /// Gets the global permission of the current provider.
        /// </summary>
        /// <returns></returns>
        protected virtual GlobalPermission GetPermission()
        {
            return Host.Manager.GetPermission();
        }


        /// <summary>
        /// Gets the global permission of the current provider for the requested rights.
        /// </summary>
        /// <param name="requestRights">The requested rights.</param>
        /// <returns></returns>
        protected virtual GlobalPermission GetPermission(int requestRights)
        {
            return Host.Manager.GetPermission(requestRights);
        }


        #endregion Security
        
        
		#region Old Events
        
        /// <summary>
        /// Handles the Updating event of the PermSet control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        protected void PermSet_Updating(object sender, CancelEventArgs e)
        {
            // Demand is used here instead of CheckDemand so that a user lacking ChangePermissions
            // is stopped by an exception before the update goes ahead. The success message is only
            // set when the demand passes.
            GlobalPermission gp = new GlobalPermission((GlobalPermissions)PermSet.Item, CrudRights.ChangePermissions);
            gp.Demand();

            message = Resources.Messages.PermissionsChanged_Message;
        }
        
        #endregion//Old Events

        #endregion Methods
    }
}
