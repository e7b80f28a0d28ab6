using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Business;
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Descriptor for a DataEntry add-on.
    /// </summary>
    public class DataEntryAddOnConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        #region PROPERTIES

        // store only one instance of the image per add-on
        private Daldevel.Drawing.Image largeImage = null;
        /// <summary>
        /// Each image is built on first access and kept for the lifetime of this descriptor.
        /// </summary>
        private Daldevel.Drawing.Image smallImage = null;

        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <value>
        /// The category.
        /// </value>
        public override DataEntryCategory Category
        {
            get
            {
                // Add-on types are always listed under the add-on category, whatever the add-on
                // itself provides.
                return DataEntryCategory.AddOn;
            }
        }

        public override string[] ConnectionSubTypeValues
        {
            // The only sub type is the add-on ID, and each call returns a new array.
            get { return new string[] { SubType }; }
        }

        /// <summary>
        /// Gets the DataEntry add-on.
        /// </summary>
        /// <value>
        /// The DataEntry add-on.
        /// </value>
        public IDataEntryAddOn DataEntryAddOn { get; private set; }

        /// <summary>
        /// Gets the DataEntry add-on (V2)
        /// </summary>
        /// <value>
        /// The DataEntry add-on.
        /// </value>
        public IDataEntryAddOn2 DataEntryAddOn2 { get; private set; }

        /// <summary>
        /// Gets the default large image.
        /// </summary>
        /// <value>
        /// The default large image.
        /// </value>
        public override Daldevel.Drawing.Image DefaultLargeImage
        {
            get
            {
                // The add-on's image is read only once, so an image it changes later is not picked
                // up.
                if (largeImage == null)
                {
                    // An add-on with no large image gets the built-in add-on image.
                    if (DataEntryAddOn.LargeImage == null)
                        largeImage = ImageResources.SessionAddOnLarge;
                    else
                        largeImage = Daldevel.Drawing.Image.FromIImage(DataEntryAddOn.LargeImage);
                }

                return largeImage;
            }
        }

        /// <summary>
        /// Gets the default small image.
        /// </summary>
        /// <value>
        /// The default small image.
        /// </value>
        public override Daldevel.Drawing.Image DefaultSmallImage
        {
            get
            {
                if (smallImage == null)
                {
                    // An add-on with no small image gets the built-in add-on image.
                    if (DataEntryAddOn.SmallImage == null)
                        smallImage = ImageResources.SessionAddOnSmall;
                    else
                        smallImage = Daldevel.Drawing.Image.FromIImage(DataEntryAddOn.SmallImage);
                }

                return smallImage;
            }
        }

        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Initializes a new instance of the <see cref="DataEntryAddOnConnectionTypeDescriptor" /> class.
        /// </summary>
        /// <param name="dataEntryAddOn">The DataEntry add-on.</param>
        public DataEntryAddOnConnectionTypeDescriptor(IDataEntryAddOn dataEntryAddOn) : base(dataEntryAddOn.Name, DataEntryConnectionType.AddOn, dataEntryAddOn.SvgName)
        {
            // dataEntryAddOn must not be null, because the base constructor call reads its Name
            // and SvgName before this body runs.
            this.DataEntryAddOn = dataEntryAddOn;
            // This is null when the add-on implements only the first interface, so users of
            // DataEntryAddOn2 must check for null.
            DataEntryAddOn2 = dataEntryAddOn as IDataEntryAddOn2;
            // The add-on ID in text form is what tells one add-on entry type from another under
            // the shared AddOn connection type.
            SubType = dataEntryAddOn.AddOnID.ToString();
            IsAddOn = true;
        }

        #endregion
    }
}
