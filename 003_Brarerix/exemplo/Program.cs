/*
 * Runs the library against the first module that answers the discovery and prints each result to
 * the console. First it queries and logs in to the network module. Then it opens a packet link
 * watched by a monitor, writes and reads back an event log, and calls the conversion helpers.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using Brarerix.LogEventos;
using Brarerix.Net;
using Brarerix.Net.Protocolo;
using Brarerix.Util;

namespace ExemploBrarerix
{
    /// <summary>
    /// Uses each part of the Brarerix library against the turnstiles found on the network.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            // Network module: discovery, status, connected IP, login, logout, reboot.
            ProtocoloDados dados = new ProtocoloDados();
            TibboInfo[] modulos = dados.ListarEquipamentos();
            foreach (TibboInfo m in modulos)
                Console.WriteLine("Módulo {0} em {1}:{2} ({3}, {4}, conexão {5})", m.NumeroEquipamento, m.IP, m.Porta, m.ModoOperacao, m.StatusIP, m.StatusConexao);
            // With no module answering there is nothing to exercise, so the example stops here.
            if (modulos.Length == 0)
                return;

            // ListarEquipamentos returns the modules ordered by IP, so this is the one with the
            // lowest address.
            TibboInfo modulo = modulos[0];
            Tibbo tibbo = dados.Tibbo;
            // The second argument is a timeout in milliseconds, as ProtocoloDados also passes its
            // TIMEOUT there.
            Console.WriteLine("Status da conexão: {0}", tibbo.ObterStatusConexaoModulo(modulo.IP, 2000));
            Console.WriteLine("Login com senha errada: {0}", tibbo.Login(modulo.IP, "0000", 2000));
            Console.WriteLine("Login com a senha 1234: {0}", tibbo.Login(modulo.IP, "1234", 2000));
            Console.WriteLine("Logout: {0}", tibbo.Logout(modulo.IP, 2000));

            // Packet link with a monitor: the monitor reports each packet and connection event.
            string pasta = Path.Combine(Path.GetTempPath(), "ExemploBrarerix");
            Directory.CreateDirectory(pasta);
            ProtocoloPacotes protocolo = new ProtocoloPacotes();
            // The monitor's handlers print each packet sent (>>) and received (<<), with its id,
            // plus the connect and disconnect events.
            Brarerix.Net.Monitor monitor = new Brarerix.Net.Monitor();
            monitor.CaminhoNomeLog = Path.Combine(pasta, "monitor.log");
            monitor.OnConexaoEstabelecida += (data, host, porta) => Console.WriteLine("Monitor: conectado em {0}:{1}", host, porta);
            monitor.OnEnviaDados += (id, data, pacote) => Console.WriteLine("Monitor: {0} >> {1}", id, pacote);
            monitor.OnRecebeDados += (id, data, pacote) => Console.WriteLine("Monitor: {0} << {1}", id, pacote);
            monitor.OnConexaoEncerrada += data => Console.WriteLine("Monitor: desconectado");
            // The monitor and the packet handler are attached before connecting, so events raised
            // while the link opens reach them.
            protocolo.Monitor = monitor;
            protocolo.OnRecebePacote += (proto, pacote) => Console.WriteLine("Pacote 0x{0:X2} recebido: {1}", proto, Conversor.ByteArrayToHexStr(pacote));
            protocolo.Conectar(modulo.IP, modulo.Porta, 3000);
            Console.WriteLine("IP conectado ao módulo: {0}", tibbo.ObterIPModuloConectado(modulo.IP, 2000));
            // EnviarPacote does not wait for the answer; the pause lets the OnRecebePacote handler
            // print it before the link is closed.
            protocolo.EnviarPacote(ProtocoloDados.PROTO_INFO, null);
            Thread.Sleep(500);
            protocolo.Desconectar();
            Thread.Sleep(500);

            // The earlier Logout ended the session, so a new login comes before the reboot.
            Console.WriteLine("Login para reiniciar: {0}", tibbo.Login(modulo.IP, "1234", 2000));
            Console.WriteLine("Reboot: {0}", tibbo.Reboot(modulo.IP, 1000));

            // Event log: write and read back.
            Log log = new Log();
            log.ConfigurarLog(Path.Combine(pasta, "exemplo.log"), 1);
            log.AdicionarInformacao("Exemplo iniciado");
            log.AdicionarAlerta("Um alerta");
            ArrayList linhas = new ArrayList();
            // The file's lines are loaded into the ArrayList, which the loop then reads back as
            // strings.
            log.RetornarConteudoArquivo(linhas);
            foreach (string linha in linhas)
                Console.WriteLine("Log: {0}", linha);

            // Conversions.
            Console.WriteLine("BCD de 123456: {0}", Conversor.ByteArrayToHexStr(Conversor.InttoBcd(123456, 3)));
            Console.WriteLine("BCD invertido de 123456: {0}", Conversor.ByteArrayToHexStr(Conversor.InttoBcd(123456, 3, true)));
            Console.WriteLine("De BCD 12.34.56: {0}", Conversor.BcdToInt(new byte[] { 0x12, 0x34, 0x56 }));
            Console.WriteLine("Hex de 255: {0}", Conversor.ConvertToHex(255));
        }
    }
}
