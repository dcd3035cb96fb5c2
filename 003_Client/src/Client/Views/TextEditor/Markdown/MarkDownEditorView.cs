/*
 * Markdown editor that pairs an undoable text view with a WebView preview rendered through
 * MarkdownHelper and the handbook style sheet. Toolbar handlers insert or wrap Markdown markers in
 * the buffer. A text change refreshes the preview at once and again 500 ms after typing stops.
 * Preview and editor either share a Stack with a switcher or sit side by side in a Paned, and the
 * editor box can move into a modal dialog to maximize it.
 */
using Client.Controls;
using Client.Helpers;
using Client.Views.Controls.Editor;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Client.Views.TextEditor.Markdown
{
    public class MarkDownEditorView : Frame
    {
#pragma warning disable CS0649, CS0169
        [Builder.Object] private readonly Alignment alignment;
        [Builder.Object] private readonly Box boxEditor;
        [Builder.Object] private readonly Button butUndo;
        [Builder.Object] private readonly Grid gridEditor;
        [Builder.Object] private readonly Paned splitContainer;
        [Builder.Object] private readonly Stack stackView;
        [Builder.Object] private readonly StackSwitcher switcher;
#pragma warning restore CS0649, CS0169
        private readonly UndoRedoTextView txtView;
        private readonly WebView webView;
        /// <summary>
        /// Background debounce task; it is non-null while waiting, which keeps OnTextChanged from
        /// starting a second one.
        /// </summary>
        private Task refreshTask;
        private bool split;
        private string textValue;
        private bool isFullScreen = false;
        private Dialog window;
        /// <summary>
        /// Restarted on every text change; the debounce task waits until it reaches 500 ms.
        /// </summary>
        private readonly Stopwatch stopwatch = new Stopwatch();

        public MarkDownEditorView() : this(BuilderHelper.CreateBuilder("Views.TextEditor.Markdown.MarkDownEditorView"))
        {
        }

        private MarkDownEditorView(Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);
            BuilderHelper.Translate(gridEditor);

            txtView = new UndoRedoTextView(builder.GetObject("txtView").Handle);

            var handle = WebView.NewWebView();
            webView = new WebView(handle, WebView.webview_get_view(handle));
            // The preview is rendered once before it joins the stack. Stack page names reuse the
            // localized titles, so SetVisibleChildFull and OnButSplit refer to pages by those
            // strings.
            RefreshWebView();

            stackView.AddTitled(webView, UIResources.gbView, UIResources.gbView);
            stackView.AddTitled(gridEditor, UIResources.gbEditor, UIResources.gbEditor);
            stackView.SetVisibleChildFull(UIResources.gbView, StackTransitionType.None);
        }

        public string Text
        {
            // Reading also refreshes the textValue cache from the buffer.
            get => textValue = txtView.Buffer.Text;
            set => txtView.Buffer.Text = textValue = value;
        }

        public void ShowAllCheckSwitcher()
        {
            ShowAll();
            // ShowAll also reveals the switcher, so it is hidden again in split mode, when the
            // stack holds only the editor.
            switcher.Visible = !split;
        }

        private string GetStyle()
        {
            string style;

            // Uses the first handbook style sheet of the root connection when any exist; otherwise
            // it concatenates the two embedded CSS resources.
            if (RootConnectionManager.RootConnection.Root.HandbookStyleSheets == null ||
                RootConnectionManager.RootConnection.Root.HandbookStyleSheets.Length == 0)
            {
                style = MarkdownHelper.GetResourceContent(
                    "Daldevel.RemoteDesktopManager.Resources.CSS.prism-okaidia.css");
                style += MarkdownHelper.GetResourceContent(
                    "Daldevel.RemoteDesktopManager.Resources.CSS.markdown-styles.css");
            }
            else
            {
                style = RootConnectionManager.RootConnection.Root.HandbookStyleSheets[0].Data;
            }

            return style;
        }

        private void InsertAtBeginningOfMultipleLines(string text)
        {
            var textBuffer = txtView.Buffer;
            var numberOfLines = 0;
            var lineCursorPosition = 0;

            if (textBuffer.HasSelection)
            {
                textBuffer.GetSelectionBounds(out var startIter, out var endIter);
                numberOfLines = endIter.Line - startIter.Line;
                lineCursorPosition = startIter.Line;

                for (int i = 0; i <= numberOfLines; i++)
                {
                    var currentLineIter = textBuffer.GetIterAtLine(lineCursorPosition + i);
                    currentLineIter.BackwardChars(currentLineIter.LineOffset);
                    textBuffer.InsertMarkup(ref currentLineIter, text);
                }
            }
            else
            {
                InsertTextAtBeginningOfLine(text);
            }
        }

        private void InsertTextAtBeginningOfLine(string text)
        {
            var currentCursorIter = txtView.Buffer.GetIterAtOffset(txtView.Buffer.CursorPosition);
            // Example: with the cursor at column 6 the iter moves back 6 characters, so the prefix
            // goes before the line's first character.
            currentCursorIter.BackwardChars(currentCursorIter.LineOffset);
            txtView.Buffer.InsertMarkup(ref currentCursorIter, text);
        }

        private void InsertTextAtCursor(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;

            var currentCursorIter = txtView.Buffer.GetIterAtOffset(txtView.Buffer.CursorPosition);
            txtView.Buffer.InsertMarkup(ref currentCursorIter, text);
        }

        private void OnButBold(object sender, EventArgs e)
        {
            SurroundSelectedText("**", "**");
        }

        private void OnButBulletedList(object sender, EventArgs e)
        {
            InsertAtBeginningOfMultipleLines("* ");
        }

        private void OnButCode(object sender, EventArgs e)
        {
            using (var langForm = new MarkdownLanguageSelectionView())
            {
                var result = langForm.Run();
                if (result == (int)ResponseType.Ok)
                {
                    // The fence opens with the chosen language and a CRLF; only an Ok response
                    // changes the buffer.
                    SurroundSelectedText("```" + langForm.SelectedLanguage + "\r\n", "```");
                }

                // The dialog is destroyed explicitly before the using block disposes the wrapper.
                langForm.Destroy();
            }
        }

        private void OnButHeader(object sender, EventArgs e)
        {
            InsertTextAtBeginningOfLine("# ");
        }

        private void OnButHorizontalLine(object sender, EventArgs e)
        {
            InsertTextAtCursor("---");
        }

        private void OnButItalic(object sender, EventArgs e)
        {
            SurroundSelectedText("*", "*");
        }

        private void OnButLink(object sender, EventArgs e)
        {
            // The selection becomes the link label, followed by a placeholder URL to be edited.
            SurroundSelectedText("[", "](http://)");
        }

        private void OnButMaximize(object sender, DestroyEventArgs args)
        {
            // Lets the dialog's DeleteEvent subscription, added when maximizing, run the same
            // toggle, so closing the dialog puts the editor back.
            OnButMaximize(sender, EventArgs.Empty);
        }

        private void OnButMaximize(object sender, EventArgs e)
        {
            if (!isFullScreen)
            {
                window = new Dialog(string.Empty, UIManager.GetCurrentModalWindow(), DialogFlags.Modal)
                {
                    TransientFor = UIManager.GetCurrentModalWindow()
                };
                // A GTK widget has one parent, so boxEditor leaves alignment before joining the
                // dialog's content box; restoring reverses this order.
                alignment.Remove(boxEditor);
                ((Box)window.Child).Add(boxEditor);
                window.ShowAll();
                isFullScreen = true;
                // The dialog is kept in window so the restore branch can detach the editor and
                // destroy the dialog.
                window.DeleteEvent += OnButMaximize;
            }
            else
            {
                isFullScreen = false;
                ((Box)window.Child).Remove(boxEditor);
                window.Hide();
                alignment.Add(boxEditor);
                window.Destroy();
            }
        }

        private void OnButNumberedList(object sender, EventArgs e)
        {
            InsertAtBeginningOfMultipleLines("1. ");
        }

        private void OnButQuote(object sender, EventArgs e)
        {
            InsertAtBeginningOfMultipleLines("> ");
        }

        private void OnButSplit(object sender, EventArgs e)
        {
            // Only a ToggleButton sender is handled; this local shadows the field, which takes the
            // button's Active state.
            var split = sender as ToggleButton;
            if (split == null)
            {
                return;
            }

            this.split = split.Active;
            if (this.split)
            {
                stackView.Remove(webView);
                // In split mode the preview moves into the second pane, and the editor stays as
                // the only stack page.
                splitContainer.Add2(webView);
                splitContainer.Child2.Visible = true;
            }
            else
            {
                splitContainer.Remove(webView);
                // The editor is removed and re-added after the preview so the stack order, View
                // then Editor, matches the constructor; the Editor page is then shown.
                stackView.Remove(gridEditor);
                stackView.AddTitled(webView, UIResources.gbView, UIResources.gbView);
                stackView.AddTitled(gridEditor, UIResources.gbEditor, UIResources.gbEditor);
                stackView.SetVisibleChildFull(UIResources.gbEditor, StackTransitionType.None);
            }

            switcher.Visible = (!this.split);

            RefreshWebView();
        }

        private void OnButUnderline(object sender, EventArgs e)
        {
            SurroundSelectedText("<u>", "</u>");
        }

        private void OnButUndo(object sender, EventArgs e)
        {
            txtView.Undo();
        }

        private void OnTextChanged(object sender, EventArgs args)
        {
            // Refreshes immediately, then restarts the stopwatch so the pending task waits for a
            // 500 ms quiet period.
            RefreshWebView();

            stopwatch.Reset();
            stopwatch.Start();

            if (refreshTask != null)
            {
                return;
            }

            // Example: edits at 0, 200 and 400 ms give one trailing refresh at about 900 ms. The
            // loop polls every 10 ms off the UI thread and hands RefreshWebView to
            // ThreadManager.Invoke. Clearing refreshTask afterwards lets the next change start a
            // new task.
            refreshTask = Task.Run(() =>
            {
                while (stopwatch.ElapsedMilliseconds < 500)
                {
                    Task.Delay(10).Wait();
                }

                ThreadManager.Invoke(RefreshWebView, false, false);
                stopwatch.Stop();
                refreshTask = null;
            });
        }

        private void RefreshWebView()
        {
            // A missing text view renders as empty Markdown, still wrapped with the current style.
            webView.LoadHtml(MarkdownHelper.GenerateMarkdown(txtView?.Buffer.Text ?? string.Empty, GetStyle()));
            webView.ShowAll();
        }

        private void SurroundSelectedText(string val1, string val2)
        {
            if (!txtView.Buffer.HasSelection)
            {
                // no text is selected, just insert both markers
                txtView.Buffer.InsertAtCursor(val1 + val2);
            }
            else
            {
                txtView.Buffer.GetSelectionBounds(out var start, out var end);
                // Example: selecting abc and pressing Bold deletes it and inserts **abc** at the
                // selection start.
                var text = txtView.Buffer.GetText(start, end, true);
                txtView.Buffer.Delete(ref start, ref end);
                txtView.Buffer.Insert(ref start, val1 + text + val2);
            }
        }
    }
}
