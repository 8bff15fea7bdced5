using System.Configuration;

namespace Telerik.Lists.Configuration
{
    /// <summary>
    /// Represents a helper class which simplifies the manners of accessing the configuration settings for the module.
    /// </summary>
    public class ConfigHelper
    {
		#region Members
		/// <summary>
		/// The section is read once, when the type is first used, and cached for the process
		/// lifetime; it is null when the site configuration has no "telerik/lists" section.
		/// </summary>
		private static SectionHandler handler = (SectionHandler)ConfigurationManager.GetSection("telerik/lists");
		#endregion

		#region Properties
		
		/// <summary>
		/// Gets an instance of the <see cref="SectionHandler"/> class.
		/// </summary>
		public static SectionHandler Handler
		{
			get
			{
				return handler;
			}
		}
		#endregion
    }
}
