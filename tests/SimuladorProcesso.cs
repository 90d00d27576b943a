/*
 * Runs the simulator executable under mono as a child process, keeps each line it prints and lets
 * tests send it commands on standard input. The constructor blocks until the ready line appears,
 * so a constructed instance can take commands. Output arrives on another thread into a list shared
 * under a lock. Dispose kills the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Testes
{
    /// <summary>Runs stubs/SimuladorCatraca (built into bin/) as a child process and reads its lines.</summary>
    sealed class SimuladorProcesso : IDisposable
    {
        private readonly Process processo;
        private readonly List<string> linhas = new List<string>();

        /// <summary>
        /// Points discovery at the loopback broadcast address, as the programs' .config does (mono does
        /// not read the test assembly's .config inside the runner's AppDomain).
        /// </summary>
        static SimuladorProcesso()
        {
            // Finds the Settings type by name in the assembly that holds Brarerix.Net.Tibbo and
            // sets the value on its shared Default instance, once, before the first simulator is
            // created.
            Type settings = typeof(Brarerix.Net.Tibbo).Assembly.GetType("RalvoRix.Properties.Settings");
            ((System.Configuration.ApplicationSettingsBase)settings.GetProperty("Default").GetValue(null))["EnderecoBroadcast"] = "127.255.255.255";
        }

        public SimuladorProcesso(string argumentos)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimuladorCatraca.exe");
            processo = new Process();
            processo.StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + argumentos)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // Runs on a reader thread, hence the lock; a null Data marks the end of the output and
            // is dropped.
            processo.OutputDataReceived += (s, e) => { if (e.Data != null) lock (linhas) linhas.Add(e.Data); };
            processo.Start();
            processo.BeginOutputReadLine();
            // A simulator that does not print the ready line within 10 s makes the constructor
            // throw.
            if (!Util.Aguardar(() => Contem("pronto em"), 10000))
                throw new InvalidOperationException("simulador não iniciou: " + argumentos);
        }

        public string[] Linhas
        {
            get { lock (linhas) return linhas.ToArray(); }
        }

        public bool Contem(string texto)
        {
            return Linhas.Any(l => l.Contains(texto));
        }

        public void Comando(string linha)
        {
            processo.StandardInput.WriteLine(linha);
            processo.StandardInput.Flush();
        }

        /// <summary>The lines the simulator prints for "estado".</summary>
        public string[] Estado()
        {
            // Counting the lines before sending means only this command's answer is returned. If
            // "fim do estado" does not arrive within 5 s, whatever did arrive is returned.
            int inicio = Linhas.Length;
            Comando("estado");
            Util.Aguardar(() => Linhas.Skip(inicio).Any(l => l.Contains("fim do estado")));
            return Linhas.Skip(inicio).ToArray();
        }

        public void Dispose()
        {
            // Kill throws if the process has already exited, so errors are ignored.
            try { processo.Kill(); processo.WaitForExit(5000); } catch (Exception) { }
        }
    }
}
