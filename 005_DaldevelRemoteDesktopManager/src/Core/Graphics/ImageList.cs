/*
 * Wraps an ImageCollection with a numeric indexer that returns null for an index past the end
 * instead of throwing.
 */
namespace Core.Graphics
{
    public class ImageList
    {
        public ImageList()
        {
            Images = new ImageCollection();
        }

        public ImageCollection Images { get; set; }

        public IImage this[int index]
        {
            get
            {
                if (index > Images.Count - 1)
                {
                    return null;
                }
                return Images[index];
            }
        }
    }
}
