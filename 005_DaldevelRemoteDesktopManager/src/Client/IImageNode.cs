/*
 * Declares the settable image index shared by list groups, list items and tree nodes.
 */
namespace Client
{
    public interface IImageNode
    {
        int ImageIndex { get; set; }
    }
}
