/*
 * Keeps images in a list, with a parallel list of optional transformations at the same indexes
 * that are applied lazily. Reading by number runs a pending transformation once and stores its
 * result. Lookups by name compare ImageName on the stored images without running any
 * transformation.
 */
namespace Core.Graphics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ImageCollection
    {
        /// <summary>
        /// Holds null where an image has no pending transformation; its length must match the
        /// images list.
        /// </summary>
        private readonly List<Func<IImage, IImage>> deferredTransformations = new List<Func<IImage, IImage>>();

        private readonly List<IImage> images = new List<IImage>();

        // Returns the transformed image
        public IImage this[int index]
        {
            get
            {
                if (deferredTransformations[index] != null)
                {
                    // Transforms the image by invoking the function provided in the Add method
                    images[index] = deferredTransformations[index].Invoke(images[index]);
                    // Clearing the slot makes later reads return the stored result without
                    // transforming again.
                    deferredTransformations[index] = null;
                }
                return images[index];
            }
            set
            {
                // Replacing an image leaves any pending transformation in place, so it runs on the
                // new image at the next numeric read.
                images[index] = value;
            }
        }

        public int Count => images.Count;

        /// <summary>
        /// Returns the first name match, or null if there is none, possibly before its
        /// transformation has run.
        /// </summary>
        public IImage this[string key] => images.Where(x => x.ImageName == key).FirstOrDefault();

        public void Add(IImage image, Func<IImage, IImage> deferredTransformation = null)
        {
            images.Add(image);
            deferredTransformations.Add(deferredTransformation);
        }

        public void AddRange(IImage[] images, Func<IImage, IImage>[] deferredTransformations = null)
        {
            for (int i = 0; i < images.Length; i++)
            {
                this.images.Add(images[i]);
                // A missing or short transformation array is padded with null so both lists stay
                // aligned.
                if (deferredTransformations != null && i < deferredTransformations.Length)
                {
                    this.deferredTransformations.Add(deferredTransformations[i]);
                }
                else
                {
                    this.deferredTransformations.Add(null);
                }
            }
        }

        public void Clear()
        {
            this.images.Clear();
            this.deferredTransformations.Clear();
        }

        public bool ContainsKey(string key)
        {
            foreach (IImage result in images)
            {
                if (result.ImageName == key)
                {
                    return true;
                }
            }
            return false;
        }

        public int IndexOf(IImage image)
        {
            return images.IndexOf(image);
        }

        public int IndexOfKey(string key)
        {
            for (int i = 0; i < images.Count; i++)
            {
                if (images[i].ImageName == key)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
