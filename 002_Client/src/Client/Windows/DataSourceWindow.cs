/*
 * Modal editor for one data source. It shows the type name and ID in the header and hosts the view
 * that DataSourceConnectionFactory builds for that data source. Save responds Accept only after
 * the view validates and saves, while Cancel responds Cancel; either way the dialog is hidden, not
 * destroyed.
 */
using System;
using Client.Helpers;
using Client.Views.DataSources;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Windows
{
	public class DataSourceWindow : BaseModalDialog
	{
		[Builder.Object] private readonly Box boxRoot;
		[Builder.Object] private readonly Label lblID;
		[Builder.Object] private readonly Label lblHeaderTitle;
		[Builder.Object] private readonly Image imgHeaderImage;
		private BaseConnectionDataSource connectionDataSource;
		private readonly BaseDataSourceView view;

		public DataSourceWindow(BaseConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder())
		{
		}

		private DataSourceWindow(BaseConnectionDataSource dataSource, Builder builder) : base(builder.GetRawOwnedObject(nameof(DataSourceWindow)))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			connectionDataSource = dataSource;
			lblHeaderTitle.Text = connectionDataSource.TypeName;
			imgHeaderImage.Pixbuf = ImageResources.RibbonDataSourcesLarge.ToPixbuf();

			view = DataSourceConnectionFactory.CreateView(connectionDataSource, false);
			lblID.Text = connectionDataSource.ID.ToString();

			boxRoot.Add(view);
		}

		private void OnCancel(object sender, EventArgs args)
		{
			Respond(ResponseType.Cancel);
			Hide();
		}

		private void OnSave(object sender, EventArgs args)
		{
			// A failed validation returns with no response, so Run keeps waiting and the dialog
			// stays open.
			if (!view.ValidateDataSource())
				return;

			view.Save();
			
			Respond(ResponseType.Accept);
			Hide();
		}
	}
}
