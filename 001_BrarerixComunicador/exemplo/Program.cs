/*
 * Runs the communicator from start to end against the first turnstile it finds. It initialises,
 * discovers and adds the turnstile, connects with a password, reads the clock, writes the Espelho
 * MT file next to the log, writes one biometric user record and disconnects. Exit code 1 means
 * nothing was found or the connection failed. Otherwise it returns 0, whatever the later calls
 * answered, since their codes are only printed.
 */
using System;
using System.IO;
using System.Linq;
using Brarerix.Comunicador;

namespace ExemploComunicador
{
    /// <summary>
    /// Uses the BrarerixComunicador component as a program does: start, find the turnstiles, add
    /// the first one, connect, read its clock, write its Espelho MT and disconnect.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // The password comes from the first argument and falls back to a fixed default.
            string senha = args.Length > 0 ? args[0] : "1234";
            Comunicador com = new Comunicador();
            com.OnDesconecta += (numero, indice) => Console.WriteLine("Evento: equipamento {0} desconectado.", numero);

            string log = "";
            // Arguments are evaluated left to right, so the log argument is read after Inicializar
            // has filled it. Its folder is reused below for the Espelho MT file.
            Console.WriteLine("Inicializar: {0} (log em {1})", com.Inicializar(ref log), log);

            string lista;
            Console.WriteLine("LocalizarEquipamentos: {0}", com.LocalizarEquipamentos(out lista));
            Console.Write(lista);
            string[] linhas = lista.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (linhas.Length == 0)
                return 1;

            // Each discovered line is split on ';' and read as number, address and port. The port
            // must parse as a short, or Parse throws.
            string[] campos = linhas[0].Split(';');
            int indice;
            Console.WriteLine("AdicionarEquipamento {0} ({1}:{2}): {3}", campos[0], campos[1], campos[2],
                com.ListaEquipamentos.AdicionarEquipamento(campos[0], campos[1], short.Parse(campos[2]), out indice));
            Equipamento equipamento = com.ListaEquipamentos[indice];
            int conectar = equipamento.Conectar(senha);
            Console.WriteLine("Conectar: {0}", conectar);
            if (conectar != 0)
                return 1;

            int dia, mes, ano, hora, minuto, segundo;
            int ret = equipamento.ObterDataHora(out dia, out mes, out ano, out hora, out minuto, out segundo);
            Console.WriteLine("ObterDataHora: {0} -> {1:00}/{2:00}/{3:00} {4:00}:{5:00}:{6:00}", ret, dia, mes, ano, hora, minuto, segundo);

            string pasta = Path.GetDirectoryName(log);
            Console.WriteLine("GerarEspelhoMT: {0} ({1})", equipamento.GerarEspelhoMT(pasta, false), Path.Combine(pasta, "EspelhoMT_" + equipamento.NumeroEquipamento + ".txt"));

            // A user record in the reader's backup layout (16-byte header, then the templates).
            byte[] templates = new byte[384];
            // The byte cast wraps the index, so the 384 bytes run 0..255 and then 0..127. They sum
            // to 32640 + 8128 = 40768, the checksum written at offset 12.
            for (int i = 0; i < templates.Length; i++)
                templates[i] = (byte)i;
            // Record layout: user id 42 at offset 0, template count 1 at offset 8, admin and
            // security bytes at offsets 4 and 6 left 0, checksum at 12, templates from 16.
            byte[] registro = new byte[16 + templates.Length];
            BitConverter.GetBytes(42).CopyTo(registro, 0);
            registro[8] = 1;
            BitConverter.GetBytes(templates.Sum(b => b)).CopyTo(registro, 12);
            templates.CopyTo(registro, 16);
            using (GerenciadorBiometrico gerenciador = equipamento.CriarGerenciadorBiometrico())
                Console.WriteLine("GravarRegistroUsuarioBD (usuário 42): {0}", gerenciador.GravarRegistroUsuarioBD(registro));

            Console.WriteLine("Desconectar: {0}", equipamento.Desconectar());
            return 0;
        }
    }
}
