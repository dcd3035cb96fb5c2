// Stands in for the SSH terminal of the Daldevel.Protocols library (not served by NuGet): the system's OpenSSH client
// (ssh) runs in a VTE terminal (stubs/Vte), and the password or key passphrase is typed when ssh asks for it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Daldevel.Protocols
{
    public class SshTerminal : Gtk.Box
    {
        private readonly Vte.Terminal terminal = new Vte.Terminal();
        private bool passwordSent;
        private bool passphraseSent;
        private string temporaryKeyFile;

        public SshTerminal() : base(Gtk.Orientation.Horizontal, 0)
        {
            this.terminal.ScrollbackLines = 10000;
            this.terminal.ContentsChanged += this.OnContentsChanged;
            this.terminal.ChildExited += this.OnChildExited;
            this.PackStart(this.terminal, true, true, 0);
            this.PackStart(new Gtk.VScrollbar(this.terminal.Vadjustment), false, false, 0);
        }

        public event EventHandler Disconnected;

        public string Host { get; set; }

        public int Port { get; set; } = 22;

        public string UserName { get; set; }

        public string Password { get; set; }

        public string PrivateKeyFileName { get; set; }

        // A private key given as text (written to a file readable by the user only while the session runs).
        public string PrivateKeyData { get; set; }

        public string PrivateKeyPassphrase { get; set; }

        // An SSH server to go through (user@host:port).
        public string JumpHost { get; set; }

        public List<string> LocalForwards { get; } = new List<string>();

        public List<string> RemoteForwards { get; } = new List<string>();

        public bool IsConnected { get; private set; }

        // The text the terminal shows.
        public string ScreenText => this.terminal.Text;

        public Vte.Terminal Terminal => this.terminal;

        // The ssh command line for the settings.
        public string[] Arguments
        {
            get
            {
                var args = new List<string> { "ssh", "-o", "ServerAliveInterval=30" };
                if (this.Port > 0)
                    args.AddRange(new[] { "-p", this.Port.ToString(CultureInfo.InvariantCulture) });

                string keyFile = this.temporaryKeyFile ?? this.PrivateKeyFileName;
                if (!string.IsNullOrEmpty(keyFile))
                    args.AddRange(new[] { "-i", keyFile });

                if (!string.IsNullOrEmpty(this.JumpHost))
                    args.AddRange(new[] { "-J", this.JumpHost });

                foreach (string forward in this.LocalForwards)
                    args.AddRange(new[] { "-L", forward });

                foreach (string forward in this.RemoteForwards)
                    args.AddRange(new[] { "-R", forward });

                args.Add(string.IsNullOrEmpty(this.UserName) ? this.Host : this.UserName + "@" + this.Host);
                return args.ToArray();
            }
        }

        public void Connect()
        {
            if (string.IsNullOrEmpty(this.Host))
                throw new InvalidOperationException("No host to connect to.");

            this.passwordSent = false;
            this.passphraseSent = false;
            if (string.IsNullOrEmpty(this.PrivateKeyFileName) && !string.IsNullOrEmpty(this.PrivateKeyData))
                this.temporaryKeyFile = WritePrivateKey(this.PrivateKeyData);

            this.terminal.Spawn(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), this.Arguments, new[] { "TERM=xterm-256color" });
            this.IsConnected = true;
        }

        // Ends the session by ending the ssh process started in the terminal (ssh reads its escape sequence ~. only once
        // logged in: at a password or host key prompt it went on waiting).
        public void Disconnect()
        {
            if (!this.IsConnected || this.terminal.ChildPid <= 0)
                return;

            try
            {
                using (var process = System.Diagnostics.Process.GetProcessById(this.terminal.ChildPid))
                    process.Kill();
            }
            catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException)
            {
                // Already ended.
            }
        }

        // Types text in the session.
        public void SendText(string text) => this.terminal.FeedChild(text);

        public void Copy() => this.terminal.CopyClipboard();

        public void Paste() => this.terminal.PasteClipboard();

        protected override void OnDestroyed()
        {
            this.DeleteTemporaryKey();
            base.OnDestroyed();
        }

        private void OnContentsChanged(object sender, EventArgs args)
        {
            string line = this.ScreenText.Split('\n').Select(l => l.Trim()).LastOrDefault(l => l.Length > 0) ?? string.Empty;

            if (!this.passphraseSent && !string.IsNullOrEmpty(this.PrivateKeyPassphrase) && line.StartsWith("Enter passphrase for key", StringComparison.OrdinalIgnoreCase))
            {
                this.passphraseSent = true;
                this.terminal.FeedChild(this.PrivateKeyPassphrase + "\n");
            }
            else if (!this.passwordSent && !string.IsNullOrEmpty(this.Password) && line.EndsWith("password:", StringComparison.OrdinalIgnoreCase))
            {
                this.passwordSent = true;
                this.terminal.FeedChild(this.Password + "\n");
            }
        }

        private void OnChildExited(object sender, EventArgs args)
        {
            this.IsConnected = false;
            this.DeleteTemporaryKey();
            this.Disconnected?.Invoke(this, EventArgs.Empty);
        }

        private static string WritePrivateKey(string data)
        {
            string fileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rdm-key-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(fileName, data.Replace("\r\n", "\n").TrimEnd('\n') + "\n");
            using (var chmod = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("chmod", "600 \"" + fileName + "\"") { UseShellExecute = false }))
                chmod?.WaitForExit(2000);
            return fileName;
        }

        private void DeleteTemporaryKey()
        {
            if (this.temporaryKeyFile == null)
                return;

            try
            {
                File.Delete(this.temporaryKeyFile);
            }
            catch (IOException)
            {
                // Already gone, or still held by ssh: the temporary folder is cleaned by the system.
            }

            this.temporaryKeyFile = null;
        }
    }

    // The protocols of a PuTTY entry (Connection.SubMode).
    public static class SubModeType
    {
        public const int Ssh = 0;
    }
}
