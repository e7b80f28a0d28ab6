/*
 * A GTK TextView with undo and redo built from whole-buffer snapshots. Every insert or delete
 * pushes the full text, cursor offset and vertical scroll position onto the undo stack and clears
 * the redo stack. Undo and Redo move snapshots between the two stacks and write the chosen one
 * back into the buffer. Ctrl+Z and Ctrl+Y call them.
 */
using System.Collections.Generic;
using Gdk;
using Gtk;
using EventArgs = System.EventArgs;
using Key = Gdk.Key;

namespace Client.Views.Controls.Editor
{
	public class UndoRedoTextView : TextView
	{
		/// <summary>
		/// One snapshot: the complete buffer text, the cursor's character offset and the vertical
		/// scroll value.
		/// </summary>
		private class Change
		{
			public Change(string text, int offSet, double scrollPosition)
			{
				Text = text;
				OffSet = offSet;
				ScrollPosition = scrollPosition;
			}

			public string Text { get; }
			public int OffSet { get; }
			public double ScrollPosition { get; }
		}

		private readonly Stack<Change> undoPile;
		private readonly Stack<Change> redoPile;
		/// <summary>
		/// Set while Undo or Redo writes Buffer.Text, so that the insert and delete events this
		/// causes are not recorded as new snapshots.
		/// </summary>
		private bool isUndoRedo;

		public UndoRedoTextView(System.IntPtr raw) : base(raw)
		{
			undoPile = new Stack<Change>();
			redoPile = new Stack<Change>();

			Buffer.InsertText += OnChanges;
			Buffer.DeleteRange += OnDeletion;
			this.KeyPressEvent += OnKeyPress;
		}

		/// <summary>
		/// The top of the undo stack is the state now shown. Undo moves it to the redo stack and
		/// restores the entry below it, so it needs at least two entries. With one or zero it does
		/// nothing.
		/// </summary>
		public void Undo ()
		{
			if (undoPile.Count <= 1)
			{
				return;
			}

			isUndoRedo = true;
			// Scroll is zeroed before the text is replaced, and the saved position is applied
			// after the cursor is placed.
			Vadjustment.Value = 0;
			Change change = undoPile.Pop();
			redoPile.Push(change);
			change = undoPile.Peek();
			Buffer.Text = change.Text;
			Buffer.PlaceCursor (Buffer.GetIterAtOffset(change.OffSet));
			Vadjustment.Value = change.ScrollPosition;
			isUndoRedo = false;
		}

		/// <summary>
		/// Redo needs at least one entry in the redo stack; the popped snapshot becomes the
		/// current state again.
		/// </summary>
		public void Redo ()
		{
			if (redoPile.Count == 0)
			{
				return;
			}

			isUndoRedo = true;
			Vadjustment.Value = 0;
			Change change = redoPile.Pop();
			// Pushing the snapshot back keeps the top of the undo stack equal to the displayed
			// state, which the next Undo relies on.
			undoPile.Push(change);
			Buffer.Text = change.Text;
			Buffer.PlaceCursor(Buffer.GetIterAtOffset(change.OffSet));
			Vadjustment.Value = change.ScrollPosition;
			isUndoRedo = false;
		}

		/// <summary>
		/// Any edit made by the user invalidates the redo history, so it is cleared after each
		/// recorded snapshot.
		/// </summary>
		private void OnChanges(object sender, EventArgs args)
		{
			if (isUndoRedo)
			{
				return;
			}

			undoPile.Push(new Change(Buffer.Text, Buffer.CursorPosition, Vadjustment.Value));
			redoPile.Clear();
		}

		private void OnDeletion(object sender, EventArgs args)
		{
			if (isUndoRedo)
			{
				return;
			}

			undoPile.Push(new Change(Buffer.Text, Buffer.CursorPosition, Vadjustment.Value));
			redoPile.Clear();
		}

		private void OnKeyPress (object sender, KeyPressEventArgs args)
		{
			// Reads the Control state from the default keymap rather than from the event. Only the
			// lowercase z and y keyvals are matched.
			if ((Keymap.Default.ModifierState & (uint)ModifierType.ControlMask) != 0)
			{
				if (args.Event.Key == Key.z)
				{
					Undo ();
				}
				else if (args.Event.Key == Key.y)
				{
					Redo ();
				}
			}
		}
	}
}
