/*
 * Abstracts a grouped list control and a tree control so callers can fill and rename entries
 * without a concrete UI type. A list holds a group collection and an item collection, and each
 * item points back at a group. Tree nodes nest through their own ITreeList. Every group, item and
 * tree node carries an image index and a Tag through the small shared interfaces, and rename
 * notifications travel through the two delegates declared here.
 */
namespace Client
{
    using System.Collections;
    using System.Collections.Generic;

    public delegate void RenameListItemEventHandler(object source, RenameListItemEventArgs args);

    /// <summary>
    /// Inside namespace Client this name resolves to this interface, not to
    /// System.Collections.IList brought in by the using directive.
    /// </summary>
    public interface IList
    {
        event RenameListItemEventHandler ListItemRenamed;

        IListGroupCollection Groups { get; }

        IListItemCollection Items { get; }

        IListGroup FindListGroup(string groupName);
    }

    public interface IListGroup : IImageNode, ITagNode
    {
        string HeaderText { get; }

        string Name { get; }

        void AddItem(IListItem item);
    }

    public interface IListGroupCollection : IEnumerable
    {
        int Count { get; }

        IListGroup Add(string key, string headerText);

        IListGroup Insert(int index, string key, string headerText);

        void Clear();

        IListGroup Find(string name);

        void SendChangeNotification();
    }

    public interface IListItem : IImageNode, ITagNode
    {
        event RenameListItemEventHandler OnChangedName;

        bool Bold { get; set; }

        IListGroup Group { get; set; }

        /// <summary>
        /// Sub-item values sit in a non-generic dictionary, so keys and values are untyped.
        /// </summary>
        IDictionary SubItems { get; }
    }

    public interface IListItemCollection : IEnumerable
    {
        event RenameListItemEventHandler ListItemRenamed;

        int Count { get; }

        IListItem this[int index] { get; }

        void AddRange(IEnumerable<IListItem> items);

        void Clear();
    }

    public interface ITagNode
    {
        object Tag { get; set; }
    }

    public delegate void RenameNodeEventHandler(object source, RenameNodeEventArgs args);

    public interface ITreeList : IEnumerable
    {
        event RenameNodeEventHandler NodeRenamed;

        ITreeListNode[] Nodes { get; }

        /// <summary>
        /// Values are given by position, matching the indexes later read with GetValue and written
        /// with SetValue; parent defaults to null.
        /// </summary>
        ITreeListNode AppendNode(object[] values, ITreeListNode parent = null);

        void Clear(ITreeListNode parent = null);

        void Refresh();

        void Refresh(bool recalcNodeHeights);

        void RemoveNode(ITreeListNode node, ITreeListNode parent = null);

        void RemoveNodeAt(int index, ITreeListNode parent = null);

        void SetNodeIndex(ITreeListNode node, int index);
    }

    public interface ITreeListNode : IImageNode, ITagNode
    {
        event RenameNodeEventHandler OnChangedName;

        bool Bold { get; set; }

        string FullPath { get; }

        ITreeList Nodes { get; }

        ITreeListNode ParentNode { get; }

        ITreeListNode RootNode { get; }

        int SelectImageIndex { get; set; }

        string ToolTip { get; set; }

        ITreeList TreeList { get; }

        object GetValue(int index);

        void SetValue(int index, object value);
    }
}
