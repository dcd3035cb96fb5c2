using System;
using System.Diagnostics;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Starts an outside program, optionally waits for it to end (up to <see cref="WaitForExit"/> ms) and keeps what
    /// it wrote (standard output and error) as <see cref="Message"/> when <see cref="RedirectOutput"/> is set.
    /// </summary>
    public class StartProcessHelper
    {
        private readonly StringBuilder output = new StringBuilder();

        public StartProcessHelper(ProcessStartInfo processStartInfo)
        {
            this.ProcessStartInfo = processStartInfo ?? throw new ArgumentNullException(nameof(processStartInfo));
        }

        /// <summary>What the program wrote, once it ended (empty when the output was not redirected).</summary>
        public string Message
        {
            get
            {
                lock (this.output)
                {
                    return this.output.ToString().Trim();
                }
            }
        }

        public Process Process { get; private set; }

        public ProcessStartInfo ProcessStartInfo { get; }

        public bool RedirectOutput { get; set; }

        /// <summary>Milliseconds to wait for the program to end; 0 to return as soon as it started.</summary>
        public int WaitForExit { get; set; }

        public Process Start()
        {
            if (this.RedirectOutput)
            {
                this.ProcessStartInfo.UseShellExecute = false;
                this.ProcessStartInfo.RedirectStandardOutput = true;
                this.ProcessStartInfo.RedirectStandardError = true;
                this.ProcessStartInfo.CreateNoWindow = true;
            }

            var process = new Process { StartInfo = this.ProcessStartInfo };
            if (this.RedirectOutput)
            {
                process.OutputDataReceived += this.OnData;
                process.ErrorDataReceived += this.OnData;
            }

            process.Start();
            this.Process = process;
            if (this.RedirectOutput)
            {
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }

            if (this.WaitForExit > 0 && process.WaitForExit(this.WaitForExit) && this.RedirectOutput)
            {
                // Lets the asynchronous readers hand over the last lines.
                process.WaitForExit();
            }

            return process;
        }

        private void OnData(object sender, DataReceivedEventArgs e)
        {
            if (e.Data == null)
            {
                return;
            }

            lock (this.output)
            {
                this.output.AppendLine(e.Data);
            }
        }
    }
}
