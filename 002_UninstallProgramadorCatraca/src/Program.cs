/*
 * Starts Windows Installer (MsiExec.exe) on one fixed product code and exits without waiting for
 * it to finish.
 */
using System.Diagnostics;

namespace UninstallProgramadorCatraca
{
    class Program
    {
        static void Main(string[] args)
        {
            Process processo = new Process();
            processo.StartInfo.FileName = "MsiExec.exe";
            // The braced product code directly follows /I with no space.
            processo.StartInfo.Arguments = "/I{6F952644-372C-452C-BCBA-19F8EFE1D0C4}";
            processo.StartInfo.UseShellExecute = false;
            processo.Start();
        }
    }
}
