/*
 * Runs one PowerShell script embedded as a manifest resource inside an in-process runspace, and
 * hands it the text of a second embedded script through a session variable. Main calls Kjor, which
 * stops the system from sleeping for the duration of the run. Kjor shows any script errors or
 * exceptions in a message box and returns 0 on success or 1 on failure. Main passes that value to
 * Environment.Exit as the process exit code.
 */
using System;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

internal static class Starter
{
    /// <summary>
    /// These are flags for SetThreadExecutionState. Continuous combined with system-required keeps
    /// the machine awake until continuous alone is set again.
    /// </summary>
    private const uint EsContinuous = 0x80000000;
    private const uint EsSystemRequired = 0x00000001;

    [DllImport("kernel32.dll")]
    private static extern uint SetThreadExecutionState(uint flagg);

    [DllImport("user32.dll")]
    private static extern bool SetProcessDPIAware();

    private static string LesRessurs(string navn)
    {
        // GetManifestResourceStream returns null for an unknown name; the StreamReader constructor
        // then throws, and Kjor's catch reports it.
        using (Stream strøm = Assembly.GetExecutingAssembly().GetManifestResourceStream(navn))
        using (StreamReader leser = new StreamReader(strøm, Encoding.UTF8))
        {
            return leser.ReadToEnd();
        }
    }

    [STAThread]
    private static int Main()
    {
        int kode = Kjor();
        Environment.Exit(kode);
        return kode;
    }

    private static int Kjor()
    {
        SetProcessDPIAware();
        Application.EnableVisualStyles();
        SetThreadExecutionState(EsContinuous | EsSystemRequired);

        try
        {
            InitialSessionState session = InitialSessionState.CreateDefault();
            session.ExecutionPolicy = Microsoft.PowerShell.ExecutionPolicy.Bypass;
            session.ApartmentState = ApartmentState.STA;
            // UseCurrentThread together with the STA apartment state runs the script on this STA
            // thread, so Windows Forms UI that the script creates can work.
            session.ThreadOptions = PSThreadOptions.UseCurrentThread;

            using (Runspace runspace = RunspaceFactory.CreateRunspace(session))
            {
                runspace.Open();
                // The runspace must already be open here; the script can then read the resource
                // text as $MotorSkript.
                runspace.SessionStateProxy.SetVariable("MotorSkript", LesRessurs("BluOS-Diagnose.ps1"));
                using (PowerShell powershell = PowerShell.Create())
                {
                    powershell.Runspace = runspace;
                    powershell.AddScript(LesRessurs("BluOS-Sjekk.ps1"));
                    powershell.Invoke();
                    // Non-terminating script errors do not make Invoke throw, so the error stream
                    // is checked, and any entry counts as failure.
                    if (powershell.Streams.Error.Count > 0)
                    {
                        StringBuilder tekst = new StringBuilder();
                        foreach (ErrorRecord feil in powershell.Streams.Error)
                        {
                            tekst.AppendLine(feil.ToString()).AppendLine(feil.ScriptStackTrace);
                        }
                        Vis(tekst.ToString());
                        return 1;
                    }
                }
            }
            return 0;
        }
        catch (Exception ex)
        {
            Vis(ex.ToString());
            return 1;
        }
        finally
        {
            // Setting continuous without system-required restores normal sleep on every path,
            // including the returns inside the try.
            SetThreadExecutionState(EsContinuous);
        }
    }

    private static void Vis(string feil)
    {
        MessageBox.Show("BluOS-sjekk stoppet med en feil. Ta et skjermbilde og send det til Eksempelfirma." + "\r\n\r\n" + feil, "BluOS-sjekk", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
}
