/*
 * A flow box tile that shows a connection data source's large image, type name and category. All
 * three are copied once when the tile is built, so later changes to the data source don't show.
 */
using Client.Helpers;
using System;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Services;
using Gdk;
using Gtk;

namespace Client.Views.Controls
{
	public class DataSourceEntry : FlowBoxChild
	{
		[Builder.Object] private readonly Image imgDataSource;
		[Builder.Object] private readonly Label lblName;
		[Builder.Object] private readonly Label lblCategory;

		public DataSourceEntry(BaseConnectionDataSource ds) :
			this(ds, BuilderHelper.CreateBuilder())
		{
		}

		private DataSourceEntry(BaseConnectionDataSource ds, Builder builder) : base(builder.GetRawOwnedObject("MainView"))
		{
			// Autoconnect must run first so that the image and label fields are bound before they
			// are set.
			builder.Autoconnect(this);

			DataSource        = ds;
			imgDataSource.Pixbuf = DataSource.ImageLarge.ToPixbuf();
			lblName.Text      = DataSource.TypeName;
			lblCategory.Text  = DataSource.DataSourceCategory.ToString();
		}

		public BaseConnectionDataSource DataSource { get; }
	}
}
