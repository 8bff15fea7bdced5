/*
 * Describes one entry of a named list: its id, headline, content, ordinal and parent list.
 */
using System;

namespace Telerik.Lists
{
    public interface IListItem
    {
        System.Guid ID {get; set;}
        string Headline {get; set;}
        string Content {get; set;}
        int Ordinal {get; set;}
        INamedList Parent {get; set;}
        bool HasDynamicLinks { get; }
    }
}
