// Stand-in for what Starter.cs uses of Windows PowerShell's System.Management.Automation.
// Invoke runs the script in pwsh, the runspace's variables set at its top; what pwsh writes to
// stderr, which says where in the script, becomes an ErrorRecord. Off Windows there is no
// execution policy to set.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Threading;

namespace Microsoft.PowerShell
{
    public enum ExecutionPolicy { Bypass }
}

namespace System.Management.Automation.Runspaces
{
    public enum PSThreadOptions { UseCurrentThread }

    public sealed class InitialSessionState
    {
        public Microsoft.PowerShell.ExecutionPolicy ExecutionPolicy { get; set; }
        public ApartmentState ApartmentState { get; set; }
        public PSThreadOptions ThreadOptions { get; set; }
        public static InitialSessionState CreateDefault() { return new InitialSessionState(); }
    }

    public static class RunspaceFactory
    {
        /// <summary>
        /// The session state is ignored in this stub, so its execution policy, apartment state and
        /// thread options have no effect, unlike the real factory.
        /// </summary>
        public static Runspace CreateRunspace(InitialSessionState session) { return new Runspace(); }
    }

    public sealed class Runspace : IDisposable
    {
        public SessionStateProxy SessionStateProxy { get; } = new SessionStateProxy();
        public void Open() { }
        public void Dispose() { }
    }

    public sealed class SessionStateProxy
    {
        internal readonly Dictionary<string, object> Variabler = new Dictionary<string, object>();
        public void SetVariable(string name, object value) { Variabler[name] = value; }
    }
}

namespace System.Management.Automation
{
    public sealed class ErrorRecord
    {
        private readonly string tekst;
        internal ErrorRecord(string tekst) { this.tekst = tekst; }
        /// <summary>
        /// Never set in this stub, so it stays null; the real property holds the script's call
        /// stack.
        /// </summary>
        public string ScriptStackTrace { get; }
        public override string ToString() { return tekst; }
    }

    public sealed class PSDataStreams
    {
        public List<ErrorRecord> Error { get; } = new List<ErrorRecord>();
    }

    public sealed class PowerShell : IDisposable
    {
        private readonly StringBuilder skript = new StringBuilder();
        public Runspace Runspace { get; set; }
        public PSDataStreams Streams { get; } = new PSDataStreams();
        public static PowerShell Create() { return new PowerShell(); }
        public PowerShell AddScript(string script) { skript.AppendLine(script); return this; }
        public void Dispose() { }

        /// <summary>
        /// Returns nothing here, unlike the real Invoke, which returns the pipeline's output
        /// objects.
        /// </summary>
        public void Invoke()
        {
            ProcessStartInfo start = new ProcessStartInfo("pwsh") { UseShellExecute = false, RedirectStandardError = true };
            start.EnvironmentVariables["NO_COLOR"] = "1";
            StringBuilder tekst = new StringBuilder();
            foreach (KeyValuePair<string, object> variabel in Runspace.SessionStateProxy.Variabler)
            {
                // Each variable arrives in the script as the string from ToString, not the
                // original object that the real SetVariable keeps.
                start.EnvironmentVariables[variabel.Key] = variabel.Value.ToString();
                tekst.AppendLine("$" + variabel.Key + " = $env:" + variabel.Key);
            }
            start.Arguments = "-NoProfile -NonInteractive -OutputFormat Text -EncodedCommand " + Convert.ToBase64String(Encoding.Unicode.GetBytes(tekst.Append(skript).ToString()));
            using (Process pwsh = Process.Start(start))
            {
                string feil = pwsh.StandardError.ReadToEnd();
                pwsh.WaitForExit();
                if (feil.Length > 0)
                {
                    Streams.Error.Add(new ErrorRecord(feil));
                }
            }
        }
    }
}
