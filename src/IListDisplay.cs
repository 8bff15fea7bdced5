using System;

namespace Telerik.Lists
{
    /// <summary>
    /// A control that displays lists of one provider.
    /// </summary>
    public interface IListDisplay
    {
        /// <summary>Gets or sets the name of the specific list provider.</summary>
        /// <value>The name of the list provider.</value>
        string ProviderName { get; set;}

        /// <summary>
        /// Gets or sets the lists ids.
        /// </summary>
        /// <value>The lists ids.</value>
        System.Guid[] ListsIds { get; set; }
    }

}
