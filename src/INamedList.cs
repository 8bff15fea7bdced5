using System;
using System.Collections;

namespace Telerik.Lists
{
    /// <summary>
    /// INamedList is the reference class for providers implementation.
    /// </summary>
    public interface INamedList
    {
        System.Guid ID {get; set; }
        string Name {get; set; }
        System.DateTime Created {get; set; }
        string Owner {get; set; }
        /// <summary>
        /// Items has only a getter; callers change the returned list itself, not replace it.
        /// </summary>
        IList Items {get; }
    }

    /// <summary>
    /// SecurityRootID is 0, the first enum value, so it is also the default for this type.
    /// </summary>
    public enum Variables
    {
        /// <summary>
        /// Defines the security root node id
        /// </summary>
        SecurityRootID = 0
    }
}
