using System;
using System.IO;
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
    }
}
