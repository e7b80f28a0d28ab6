/*
 * A flow box tile for a directory or a file. The constructor picks a folder or document icon and
 * shows the name as both text and tooltip. The mouse and drag handlers republish left clicks,
 * right clicks and drops as events that carry this tile. An object that is neither a DirectoryInfo
 * nor a FileInfo leaves File null and the tile without a name or icon.
 */
using Client.Helpers;
using System;
using System.IO;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Views.Controls
{
	public class FileEntry : FlowBoxChild
	{
		[Builder.Object] private readonly Image imgFile;
		[Builder.Object] private readonly Label lblName;
		[Builder.Object] private readonly EventBox eventBox;

		public FileEntry(object file) :
			this(file, BuilderHelper.CreateBuilder())
		{	
		}

		private FileEntry(object file, Builder builder) : base(builder.GetRawOwnedObject("MainView"))
		{
			builder.Autoconnect(this);

			switch (file)
			{
				case DirectoryInfo directory:
					File = directory;
					imgFile.Pixbuf = ImageResources.GroupFolderLarge.ToPixbuf();
					lblName.Text = directory.Name;
					lblName.TooltipText = directory.Name;
					break;

				case FileInfo fi:
					File = fi;
					imgFile.Pixbuf = ImageResources.RibbonDocumentLarge.ToPixbuf();
					lblName.Text = fi.Name;
					lblName.TooltipText = fi.Name;
					break;
			}
		}

		public event Action<FileEntry, ButtonReleaseEventArgs> RightClicked;
		public event Action<FileEntry, ButtonPressEventArgs> LeftClicked;
		public event Action<FileEntry, DragDropArgs> DragReceived;
		
		public EventBox EventBox => eventBox;

		public object File { get;}

		/// <summary>
		/// ConnectBefore runs this ahead of the default handlers, and only button 3 (the right
		/// button in GDK numbering) raises RightClicked.
		/// </summary>
		[GLib.ConnectBefore]
		void OnButtonReleased(object sender, ButtonReleaseEventArgs args)
		{
			if (args.Event.Button != 3)
			{
				return;
			}

			RightClicked?.Invoke(this, args);
		}

		/// <summary>
		/// Only button 1, the left button, raises LeftClicked.
		/// </summary>
		[GLib.ConnectBefore]
		void OnButtonPressed(object sender, ButtonPressEventArgs args)
		{
			if (args.Event.Button != 1)
			{
				return;
			}

			LeftClicked?.Invoke(this, args);
		}

		[GLib.ConnectBefore]
		void OnDragDrop(object sender, DragDropArgs args) 
		{ 
			DragReceived?.Invoke(this, args);
		}
	}
}
