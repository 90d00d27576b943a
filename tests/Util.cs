using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Testes
{
    /// <summary>Helpers shared by the tests.</summary>
    static class Util
    {
        public static string PastaTemporaria()
        {
            string pasta = Path.Combine(Path.GetTempPath(), "brarerix-testes", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            return pasta;
        }

        /// <summary>Waits up to ms milliseconds for the condition, pumping Windows Forms messages.</summary>
        public static bool Aguardar(Func<bool> condicao, int ms = 5000)
        {
            DateTime fim = DateTime.Now.AddMilliseconds(ms);
            while (!condicao())
            {
                if (DateTime.Now > fim) return false;
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        public static byte[] Ler(NetworkStream stream, int quantidade)
        {
            byte[] dados = new byte[quantidade];
            stream.ReadTimeout = 5000;
            for (int lidos = 0; lidos < quantidade;)
                lidos += stream.Read(dados, lidos, quantidade - lidos);
            return dados;
        }

        public static string LerCompartilhado(string arquivo, Encoding codificacao)
        {
            if (!File.Exists(arquivo)) return "";
            using (FileStream fs = new FileStream(arquivo, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader leitor = new StreamReader(fs, codificacao))
                return leitor.ReadToEnd();
        }
    
        /// <summary>Calls a method of a form or object by name (the programs keep their handlers private).</summary>
        public static object Chamar(object alvo, string metodo, params object[] argumentos)
        {
            MethodInfo m = alvo.GetType().GetMethod(metodo, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            try
            {
                return m.Invoke(alvo, argumentos);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public static T Campo<T>(object alvo, string campo)
        {
            return (T)alvo.GetType().GetField(campo, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(alvo);
        }

        public static void Sqlite(string banco, string sql)
        {
            Process p = Process.Start(new ProcessStartInfo("sqlite3", "\"" + banco + "\" \"" + sql + "\"") { UseShellExecute = false });
            p.WaitForExit();
        }
    }

    /// <summary>
    /// Keeps bin/BancoDigitais.mdb, the database the programs use, as the tests found it: copied
    /// aside when a test class that enrols fingers starts and put back when the class ends.
    /// </summary>
    public sealed class BancoDigitaisOriginal : IDisposable
    {
        private readonly string banco = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "BancoDigitais.mdb");
        private readonly string copia = Path.Combine(Util.PastaTemporaria(), "BancoDigitais.mdb");

        public BancoDigitaisOriginal()
        {
            File.Copy(banco, copia, true);
        }

        public void Dispose()
        {
            File.Copy(copia, banco, true);
        }
    }

    /// <summary>
    /// Answers every message box the program opens while it lives (with the given button) and keeps
    /// their texts.
    /// </summary>
    sealed class Mensagens : IDisposable
    {
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
        public readonly List<string> Textos = new List<string>();
        public DialogResult Resposta = DialogResult.OK;

        public Mensagens()
        {
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                {
                    Textos.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f));
                    f.DialogResult = Resposta;
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
