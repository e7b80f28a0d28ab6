namespace Core.Graphics
{
    /// <summary>
    /// An image known by name, whatever its platform form.
    /// </summary>
    public interface IImage
    {
        string ImageName { get; set; }

        /// <summary>
        /// A copy that owns its own pixels, so that disposing one leaves the other usable.
        /// </summary>
        IImage Copy();
    }
}
