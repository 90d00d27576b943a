/*
 * Tests library parts in isolation. Log writes each level and reads it back, Conversor handles BCD
 * and hex text, ProtocoloPacotes frames packets and raises events over a real loopback socket,
 * Tibbo logs in, searches and queries a simulator, and the uninstaller runs as a child process.
 * Where events are tested, there are two subscribers, so each count is doubled.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Brarerix.LogEventos;
using Brarerix.Net;
using Brarerix.Net.Protocolo;
using Brarerix.Util;
using Xunit;

namespace Testes
{
    public class BrarerixTestes
    {
        [Fact]
        public void LogGravaCadaNivelELeDeVolta()
        {
            string pasta = Util.PastaTemporaria();
            Log log = new Log();
            // The log file name needs an extension; the same call with "semextensao" throws
            // ArgumentException below.
            log.ConfigurarLog(Path.Combine(pasta, "teste.log"), 1);
            log.AdicionarInformacao("info1");
            log.AdicionarAlerta("alerta1");
            log.AdicionarErro("erro1");
            log.AdicionarExcecao("excecao1", new InvalidOperationException("falhou"));
            log.AdicionarMensagem("mensagem1");

            ArrayList linhas = new ArrayList();
            log.RetornarConteudoArquivo(linhas);
            // RetornarConteudoArquivo fills the given list with the file's lines. The lines are
            // joined so each label can be searched across the whole text.
            string texto = string.Join("\n", linhas.ToArray());

            Assert.Contains("INFO - info1", texto);
            Assert.Contains("ALERTA - alerta1", texto);
            Assert.Contains("ERRO - erro1", texto);
            Assert.Contains("EXCEÇÃO - excecao1", texto);
            // The exception entry includes the exception's type name, not only the message passed
            // in.
            Assert.Contains("System.InvalidOperationException", texto);
            Assert.Contains(" - mensagem1", texto);
            Assert.Throws<ArgumentException>(() => log.ConfigurarLog(Path.Combine(pasta, "semextensao"), 1));

            // Reading a log that was never configured fails without keeping the log locked.
            Log semArquivo = new Log();
            Assert.ThrowsAny<Exception>(() => semArquivo.RetornarConteudoArquivo(new ArrayList()));
            // Wait(5000) turns a lock left held by the failed read into a failed assertion instead
            // of a hung test.
            Assert.True(System.Threading.Tasks.Task.Run(() => semArquivo.AdicionarInformacao("depois")).Wait(5000));
        }

        [Fact]
        public void ConversorBcdNasDuasOrdensEHex()
        {
            Assert.Equal(new byte[] { 0x12, 0x34 }, Conversor.InttoBcd(1234, 2));
            // The true argument reverses the byte order: 1234 in two BCD bytes is 0x12 0x34, or
            // 0x34 0x12 reversed. BcdToInt takes the same flag.
            Assert.Equal(new byte[] { 0x34, 0x12 }, Conversor.InttoBcd(1234, 2, true));
            Assert.Equal(1234, Conversor.BcdToInt(new byte[] { 0x12, 0x34 }));
            Assert.Equal(1234, Conversor.BcdToInt(new byte[] { 0x34, 0x12 }, true));
            Assert.Equal(45, Conversor.BcdToInt((byte)0x45));
            // The output is uppercase hex pairs joined by dots, and an empty string for no bytes.
            Assert.Equal("00.01.0F.F1", Conversor.ByteArrayToHexStr(new byte[] { 0x00, 0x01, 0x0F, 0xF1 }));
            Assert.Equal("", Conversor.ByteArrayToHexStr(new byte[0]));
        }

        [Fact]
        public void ProtocoloPacotesEnviaRecebeEMonitora()
        {
            // Port 0 lets the system pick a free port, which is then read back from LocalEndpoint.
            TcpListener servidor = new TcpListener(IPAddress.Loopback, 0);
            servidor.Start();
            int porta = ((IPEndPoint)servidor.LocalEndpoint).Port;
            string arquivoMonitor = Path.Combine(Util.PastaTemporaria(), "monitor.log");

            ProtocoloPacotes protocolo = new ProtocoloPacotes();
            protocolo.Monitor = new Brarerix.Net.Monitor { CaminhoNomeLog = arquivoMonitor };
            var retornos = new System.Collections.Concurrent.ConcurrentQueue<PacoteRetornos>();
            byte[] dadosRecebidos = null;
            short protoRecebido = 0;
            protocolo.OnRecebeRetorno += r => retornos.Enqueue(r);
            protocolo.OnRecebePacote += (p, d) => { protoRecebido = p; dadosRecebidos = d; };
            // Two subscribers of each monitor event both hear of every packet.
            int enviados = 0, recebidos = 0;
            for (int i = 0; i < 2; i++)
            {
                protocolo.Monitor.OnEnviaDados += (id, data, pacote) => Interlocked.Increment(ref enviados);
                protocolo.Monitor.OnRecebeDados += (id, data, pacote) => Interlocked.Increment(ref recebidos);
            }

            protocolo.Conectar("127.0.0.1", porta, 3000);
            using (TcpClient par = servidor.AcceptTcpClient())
            {
                NetworkStream stream = par.GetStream();
                protocolo.EnviarPacote(0x03, new byte[] { 0x01, 0x02 });
                // The frame is '{', the protocol byte, 0x00 0x02 for the two data bytes, the data,
                // then '}'.
                Assert.Equal(new byte[] { (byte)'{', 0x03, 0x00, 0x02, 0x01, 0x02, (byte)'}' }, Util.Ler(stream, 7));

                // This is a framed packet with protocol 0x15 and one data byte, followed by four
                // bare bytes. 0x15 appears both inside the frame and as a bare byte, and only the
                // bare one may count as a return.
                byte[] resposta = { (byte)'{', 0x15, 0x00, 0x01, 0x09, (byte)'}', 0x06, 0x15, 0x1A, 0x1C };
                stream.Write(resposta, 0, resposta.Length);
                Assert.True(Util.Aguardar(() => retornos.Count == 4 && dadosRecebidos != null));
                Assert.Equal(0x15, protoRecebido);
                Assert.Equal(new byte[] { 0x09 }, dadosRecebidos);
                // The returns are sorted before comparing, so the test checks which four kinds
                // arrived but not their order.
                Assert.Equal(new[] { PacoteRetornos.ACK, PacoteRetornos.NAK, PacoteRetornos.BSY, PacoteRetornos.DNY }, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderBy(retornos, r => r)));
                // One sent packet heard by two subscribers gives 2. Five received items (the
                // packet and four returns) heard by two subscribers give 10.
                Assert.True(Util.Aguardar(() => enviados == 2 && recebidos == 10));
            }
            protocolo.Desconectar();
            servidor.Stop();

            string log = "";
            // The monitor writes in UTF-16 and may still hold the file open, so the read is shared
            // and retried until the disconnect entry appears.
            Assert.True(Util.Aguardar(() => (log = Util.LerCompartilhado(arquivoMonitor, Encoding.Unicode)).Contains("Desconectado")));
            Assert.Contains("Conectado em 127.0.0.1:" + porta, log);
            // Sent data is logged after ">>" and received data after "<<", as dotted hex; returns
            // are logged by name.
            Assert.Contains(">>01.02", log);
            Assert.Contains("<<09", log);
            Assert.Contains("<<ACK", log);
            Assert.Contains("<<DNY", log);
        }

        [Fact]
        public void TibboRecusaSenhaErradaAceitaACertaERecusaRebootSemLogin()
        {
            using (new SimuladorProcesso("--ip 127.0.0.25 --numero 0025 --senha 1234"))
            {
                Tibbo tibbo = new Tibbo(0);
                // A wrong password is refused first, then the right one succeeds on the same
                // module.
                Assert.Equal(RetornoLoginTibbo.SenhaInvalida, tibbo.Login("127.0.0.25", "0000", 2000));
                Assert.Equal(RetornoLoginTibbo.OK, tibbo.Login("127.0.0.25", "1234", 2000));
                Assert.Equal(RetornoLogoutTibbo.OK, tibbo.Logout("127.0.0.25", 2000));
                // Reboot runs after Logout, with no login active, and is expected to be rejected.
                Assert.Equal(RetornoRebootTibbo.Rejeitado, tibbo.Reboot("127.0.0.25", 2000));

                // Two subscribers each hear of the module, in both searches.
                int localizados = 0;
                for (int i = 0; i < 2; i++)
                    tibbo.OnModuloLocalizado += info => { if (info.IP == "127.0.0.25") Interlocked.Increment(ref localizados); };
                tibbo.ListarModulos(500, null);
                tibbo.ListarModulos(500, null, "0025");
                // Two searches, the second filtered by number 0025, each heard by two subscribers,
                // give 4.
                Assert.True(Util.Aguardar(() => localizados == 4));

                // A reply that comes after its call gave up is not taken for another host's.
                Assert.Equal(StatusConexaoTibbo.SemResposta, tibbo.ObterStatusConexaoModulo("127.0.0.25", 0));
                Thread.Sleep(300);
                Assert.Equal(StatusConexaoTibbo.SemResposta, tibbo.ObterStatusConexaoModulo("127.0.0.26", 500));
                TibboInfo modulo;
                Assert.Equal(StatusConexaoTibbo.SemResposta, tibbo.ObterStatusConexaoModulo("127.0.0.25", 0));
                Thread.Sleep(300);
                // BuscaModulo faces the same late reply and is expected to return 1.
                Assert.Equal(1, tibbo.BuscaModulo("127.0.0.26", 500, out modulo));
            }
        }

        [Fact]
        public void DesinstaladorAbreAManutencaoDoProdutoNoWindowsInstaller()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "UninstallProgramadorCatraca.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // The bin/../stubs folder goes ahead of the inherited PATH, so a program the
            // uninstaller starts by name is found there first. The line it prints is then checked
            // in the output.
            info.EnvironmentVariables["PATH"] = Path.Combine(bin, "..", "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using (Process desinstalador = Process.Start(info))
            {
                // The output is read to the end before WaitForExit so a full pipe cannot block the
                // child process.
                string saida = desinstalador.StandardOutput.ReadToEnd();
                desinstalador.WaitForExit();
                Assert.Contains("MsiExec (stand-in): Windows Installer would open maintenance for the product: /I{6F952644-372C-452C-BCBA-19F8EFE1D0C4}", saida);
            }
        }
    }
}
