using System;
using System.Collections.Generic;
using Gtk;

namespace Client.Views.Controls.Editor
{
    /// <summary>
    /// A text view that remembers the edits of its buffer (insertions and deletions) so they can be undone and redone.
    /// Text set as a whole (Buffer.Text) starts a new history.
    /// </summary>
    public class UndoRedoTextView : TextView
    {
        private readonly Stack<Edit> redoStack = new Stack<Edit>();
        private readonly Stack<Edit> undoStack = new Stack<Edit>();
        /// <summary>
        /// Set while Apply changes the buffer, so that the handlers do not record the replayed
        /// change as a new edit.
        /// </summary>
        private bool replaying;
        /// <summary>
        /// Set by a whole-buffer delete and cleared on the next idle pass, so that the insertion
        /// following it in the same Buffer.Text assignment is ignored.
        /// </summary>
        private bool replacing;
        /// <summary>
        /// Depth of nested user actions; nonzero means the change happens inside a user action.
        /// </summary>
        private int userActions;

        public UndoRedoTextView(IntPtr raw)
            : base(raw)
        {
            this.Buffer.InsertText += this.OnInsertText;
            this.Buffer.DeleteRange += this.OnDeleteRange;
            this.Buffer.UserActionBegun += (sender, args) => this.userActions++;
            this.Buffer.UserActionEnded += (sender, args) => this.userActions--;
        }

        public void Redo()
        {
            if (this.redoStack.Count > 0)
            {
                Edit edit = this.redoStack.Pop();
                this.Apply(edit, false);
                this.undoStack.Push(edit);
            }
        }

        public void Undo()
        {
            if (this.undoStack.Count > 0)
            {
                Edit edit = this.undoStack.Pop();
                this.Apply(edit, true);
                this.redoStack.Push(edit);
            }
        }

        private void Apply(Edit edit, bool reverse)
        {
            this.replaying = true;
            try
            {
                TextBuffer buffer = this.Buffer;
                TextIter start = buffer.GetIterAtOffset(edit.Offset);
                // Undoing an insertion deletes its text and redoing it inserts the text again; a
                // deletion works the opposite way.
                if (edit.Inserted != reverse)
                {
                    buffer.Insert(ref start, edit.Text);
                    buffer.PlaceCursor(buffer.GetIterAtOffset(edit.Offset + edit.Text.Length));
                }
                else
                {
                    TextIter end = buffer.GetIterAtOffset(edit.Offset + edit.Text.Length);
                    buffer.Delete(ref start, ref end);
                    buffer.PlaceCursor(buffer.GetIterAtOffset(edit.Offset));
                }
            }
            finally
            {
                this.replaying = false;
            }
        }

        /// <summary>
        /// ConnectBefore runs this before the default handler, so the text about to go can still be
        /// read and the offsets are those from before the change.
        /// </summary>
        [GLib.ConnectBefore]
        private void OnDeleteRange(object sender, DeleteRangeArgs args)
        {
            if (this.replaying)
            {
                return;
            }

            // Only a delete of the whole text outside any user action counts as a replacement;
            // deleting everything by selecting it inside a user action is still recorded.
            if (this.userActions == 0 && args.Start.Offset == 0 && args.End.Offset == this.Buffer.CharCount)
            {
                // The whole text goes: the buffer is being replaced (Buffer.Text), the history starts again and the
                // text put in its place in the same go is not an edit.
                this.undoStack.Clear();
                this.redoStack.Clear();
                this.replacing = true;
                // Idle runs after the current call, so it comes after the insertion that follows
                // the delete.
                GLib.Idle.Add(() => this.replacing = false);
                return;
            }

            this.Record(new Edit(false, args.Start.Offset, this.Buffer.GetText(args.Start, args.End, true)));
        }

        [GLib.ConnectBefore]
        private void OnInsertText(object sender, InsertTextArgs args)
        {
            if (this.replaying || this.replacing)
            {
                return;
            }

            // An empty buffer with no history that takes more than one character is loading, not
            // typing. For example, typing "a" there is recorded, but inserting "ab" is not.
            if (this.undoStack.Count == 0 && this.Buffer.CharCount == 0 && (args.NewText ?? string.Empty).Length > 1)
            {
                // Text loaded into the empty view is where the history starts, not an edit.
                return;
            }

            this.Record(new Edit(true, args.Pos.Offset, args.NewText));
        }

        private void Record(Edit edit)
        {
            this.undoStack.Push(edit);
            // A new edit drops the redo history, so Redo can never replay text written over by a
            // later edit.
            this.redoStack.Clear();
        }

        /// <summary>
        /// One insertion or deletion: where it starts and the text inserted or removed; null text
        /// is stored as empty.
        /// </summary>
        private sealed class Edit
        {
            public Edit(bool inserted, int offset, string text)
            {
                this.Inserted = inserted;
                this.Offset = offset;
                this.Text = text ?? string.Empty;
            }

            public bool Inserted { get; }

            public int Offset { get; }

            public string Text { get; }
        }
    }
}
