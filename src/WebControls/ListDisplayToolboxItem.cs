using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms;
using Telerik.Cms.Personalization;
using Telerik.Cms.Security;
using Telerik.Cms.Web.UI;
using Telerik.Cms.Web.UI.Design;
using Telerik.Configuration;
using Telerik.Framework.Security.Permissions;
using Telerik.Framework.Web;
using Telerik.Security;
using Telerik.Security.Permissions;
using Telerik.Web;
using Telerik.Cms.Engine;
using Telerik.Lists.Resources;

namespace Telerik.Lists.WebControls
{
	/// <summary>
	/// Provides toolbox item infomation which is used from Visual Studio 
	/// and Telerik Platform when the control is dropped on the page 
	/// </summary>
	[Serializable]
    public class ListDisplayToolboxItem : ToolboxItem
    {
		/// <summary>
		/// Initializes the toolbox item inforamtion with the control type, display name and description.
		/// </summary>
        public ListDisplayToolboxItem() : base(typeof(ListDisplay))
        {
            // Display name and description come from the resource class, so they follow the
            // current UI culture.
            DisplayName = Messages.ListDisplay_DisplayName;
            Description = Messages.ListDisplay_Description;
        }

    }

}
