/*
 * Each test starts a device simulator process at its own loopback address with a device number and
 * password, connects a Comunicador to it, drives the simulator with text commands and checks both
 * the library's events and return codes and the simulator's own log. The fingerprint test works
 * without the simulator, against the BancoDigitais.mdb file beside the executable, filling it
 * through GerenciadorDigitaisTestes before identifying.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Brarerix.Comunicador;
using Teste_Comunicador;
using Xunit;

namespace Testes
{
    public class AcessoColetaTestes : IClassFixture<BancoDigitaisOriginal>
    {
        [Fact]
        public void SolicitacaoDeAcessoERespostaEStatus()
        {
            using (SimuladorProcesso simulador = new SimuladorProcesso("--ip 127.0.0.61 --numero 0061 --senha 1234"))
            {
                Comunicador com = ComunicadorTestes.NovoComunicador();
                ConcurrentQueue<string> solicitacoes = new ConcurrentQueue<string>();
                ConcurrentQueue<string> status = new ConcurrentQueue<string>();
                com.OnSolicitarAcesso += (numero, indice, cracha, periferico, operacao, dataHora, mestre, template) =>
                {
                    // The year is parsed from dataHora with the exact dd/MM/yyyy HH:mm:ss format,
                    // so a date in any other layout throws inside the handler. For the first card,
                    // mestre is empty and template.Length is 0, giving "0061|0|555|1|2||0|year".
                    solicitacoes.Enqueue(string.Join("|", numero, indice, cracha, periferico, operacao, mestre, template.Length, DateTime.ParseExact(dataHora, "dd/MM/yyyy HH:mm:ss", null).Year));
                    // Peripheral 1 is answered with action 2 and any other peripheral with action
                    // 0. The asserts below show the first access then reporting status 2 and the
                    // second access, on peripheral 4, reporting status 3.
                    com.ListaEquipamentos[indice].ResponderSolicitacaoAcesso(periferico == 1 ? 2 : 0, 1, "BOA VIAGEM", "SAIDA", 7);
                };
                com.OnStatusAcesso += (numero, indice, s) => status.Enqueue(numero + "|" + s);
                ComunicadorTestes.Conectado(com, "0061", "127.0.0.61");

                simulador.Comando("cartao 555 1 2");
                // Waiting on status rather than on the request queue makes sure both the request
                // and its answer have gone through before the asserts.
                Assert.True(Util.Aguardar(() => status.Count == 1));
                Assert.Equal("0061|0|555|1|2||0|" + DateTime.Now.Year, solicitacoes.Single());
                Assert.Equal("0061|2", status.Single());
                // Both texts reach the device padded with spaces to 16 characters: "BOA VIAGEM"
                // has 10 characters plus 6 spaces, and "SAIDA" has 5 plus 11.
                Assert.True(simulador.Contem("ACCESS_ANSWER acao 2, biometria 1, textos \"BOA VIAGEM      \" \"SAIDA           \", tempo 7s"));

                string template = Path.Combine(Util.PastaTemporaria(), "template.bin");
                // (byte)i wraps, so the 400 bytes run 0 to 255 and then 0 to 143. Only the length,
                // 400, is checked after delivery.
                File.WriteAllBytes(template, Enumerable.Range(0, 400).Select(i => (byte)i).ToArray());
                simulador.Comando("cartao 98765432109 4 1 " + template + " 4321");
                Assert.True(Util.Aguardar(() => status.Count == 2));
                Assert.Equal("0061|0|98765432109|4|1|4321|400|" + DateTime.Now.Year, solicitacoes.Last());
                Assert.Equal("0061|3", status.Last());
            }
        }

        [Fact]
        public void ReconhecimentoRemotoLocalizaDigitalCadastrada()
        {
            GerenciadorDigitaisTestes.LimparBanco();
            string conhecido = GerenciadorDigitaisTestes.Dedo(7);
            Assert.True(GerenciadorDigitaisTestes.Cadastrar("9001", conhecido));

            ReconhecimentoRemoto rrd = new ReconhecimentoRemoto();
            string banco = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "BancoDigitais.mdb");
            int usuario;
            // Identifying before InicializaRRD returns 1. After initialising, the known finger
            // returns 0 with user 9001, while finger 8, never registered, returns 1 and sets the
            // user to 0.
            Assert.Equal(1, rrd.IdentificarTemplate(File.ReadAllBytes(conhecido), out usuario));
            Assert.Equal(0, rrd.InicializaRRD(banco));
            Assert.Equal(0, rrd.IdentificarTemplate(File.ReadAllBytes(conhecido), out usuario));
            Assert.Equal(9001, usuario);
            Assert.Equal(1, rrd.IdentificarTemplate(File.ReadAllBytes(GerenciadorDigitaisTestes.Dedo(8)), out usuario));
            Assert.Equal(0, usuario);

            // A card lookup that fails (the table briefly missing) does not spoil the next ones.
            Util.Sqlite(banco, "alter table CadastroDigitais rename to CadastroDigitaisAusente");
            using (new Mensagens())
                rrd.IdentificarTemplate(File.ReadAllBytes(conhecido), out usuario);
            Util.Sqlite(banco, "alter table CadastroDigitaisAusente rename to CadastroDigitais");
            using (new Mensagens())
                Assert.Equal(0, rrd.IdentificarTemplate(File.ReadAllBytes(conhecido), out usuario));
            Assert.Equal(9001, usuario);
        }

        [Fact]
        public void LiberacaoGiraERegistra()
        {
            using (SimuladorProcesso simulador = new SimuladorProcesso("--ip 127.0.0.62 --numero 0062 --senha 1234"))
            {
                Comunicador com = ComunicadorTestes.NovoComunicador();
                ConcurrentQueue<int> status = new ConcurrentQueue<int>();
                com.OnStatusAcesso += (numero, indice, s) => status.Enqueue(s);
                Equipamento equipamento = ComunicadorTestes.Conectado(com, "0062", "127.0.0.62");
                Assert.Equal(0, equipamento.LiberarAcesso(1, "LIBERADO", "", 10));
                Assert.True(Util.Aguardar(() => status.Count == 1));
                Assert.Equal(1, status.Single());
                // The empty second text is still sent as 16 spaces.
                Assert.True(simulador.Contem("RELEASE acao 1, textos \"LIBERADO        \" \"                \", tempo 10s"));
                Assert.True(simulador.Contem("cracha 0 E giro 1"));
            }
        }

        [Fact]
        public void ColetaParcialRecuperacaoEspelhoEFormatacao()
        {
            using (SimuladorProcesso simulador = new SimuladorProcesso("--ip 127.0.0.63 --numero 0063 --senha 1234"))
            {
                Comunicador com = ComunicadorTestes.NovoComunicador();
                Equipamento equipamento = ComunicadorTestes.Conectado(com, "0063", "127.0.0.63");
                string pasta = Util.PastaTemporaria();
                simulador.Comando("registro 01/03/2026 08:00:00 111 E");
                simulador.Comando("registro 02/03/2026 17:30:15 222 S");
                for (int i = 0; i < 23; i++)
                    simulador.Comando(string.Format("registro 10/03/2026 09:{0:00}:00 3{0:00} E", i));
                // Records 1 and 2 plus 23 more make 25, so the test waits until the simulator logs
                // record 25 before collecting.
                Assert.True(Util.Aguardar(() => simulador.Contem("registro 25:")));

                // Each line reads NSR;date;time;badge;1;1;direction;1. The second collection, with
                // no new records, returns 144, and the third returns only record 26, so collection
                // resumes after the last record already fetched.
                Assert.Equal(0, equipamento.ColetarRegistros(pasta, "parcial1.txt", false));
                string[] linhas = File.ReadAllLines(Path.Combine(pasta, "parcial1.txt"));
                Assert.Equal(25, linhas.Length);
                Assert.Equal("1;01/03/2026;08:00:00;111;1;1;E;1", linhas[0]);
                Assert.Equal("2;02/03/2026;17:30:15;222;1;1;S;1", linhas[1]);
                Assert.Equal(144, equipamento.ColetarRegistros(pasta, "parcial2.txt", false));
                simulador.Comando("registro 05/03/2026 12:00:00 333 E");
                Assert.True(Util.Aguardar(() => simulador.Contem("registro 26:")));
                Assert.Equal(0, equipamento.ColetarRegistros(pasta, "parcial3.txt", false));
                Assert.Equal(new[] { "26;05/03/2026;12:00:00;333;1;1;E;1" }, File.ReadAllLines(Path.Combine(pasta, "parcial3.txt")));

                // The range is inclusive and picks records by date, not by NSR. From 02/03 to
                // 05/03 it yields record 2 and record 26 (dated 05/03), but not record 1 (01/03)
                // or the 23 records of 10/03.
                Assert.Equal(0, equipamento.RecuperarRegistros(pasta, "periodo.txt", 2026, 3, 2, 2026, 3, 5, false));
                Assert.Equal(new[] { "2;02/03/2026;17:30:15;222;1;1;S;1", "26;05/03/2026;12:00:00;333;1;1;E;1" }, File.ReadAllLines(Path.Combine(pasta, "periodo.txt")));
                Assert.Equal(0, equipamento.RecuperarRegistros(pasta, "dia10.txt", 2026, 3, 10, 2026, 3, 10, true));
                Assert.Equal(23, File.ReadAllLines(Path.Combine(pasta, "dia10.txt")).Length);
                // The return codes cover these cases: 144 for an empty range, 145 for an invalid
                // date such as 30 February, 146 for month 13 or an end before the start, 100 for a
                // missing folder, and 147 for a file name that contains a subfolder.
                Assert.Equal(144, equipamento.RecuperarRegistros(pasta, "vazio.txt", 2026, 4, 1, 2026, 4, 30, false));
                Assert.Equal(145, equipamento.RecuperarRegistros(pasta, "x.txt", 2026, 2, 30, 2026, 3, 5, false));
                Assert.Equal(146, equipamento.RecuperarRegistros(pasta, "x.txt", 2026, 3, 5, 2026, 13, 1, false));
                Assert.Equal(146, equipamento.RecuperarRegistros(pasta, "x.txt", 2026, 3, 5, 2026, 3, 4, false));
                Assert.Equal(100, equipamento.RecuperarRegistros(Path.Combine(pasta, "nao"), "x.txt", 2026, 3, 1, 2026, 3, 5, false));
                Assert.Equal(147, equipamento.RecuperarRegistros(pasta, "sub/x.txt", 2026, 3, 1, 2026, 3, 5, false));

                Assert.Equal(0, equipamento.GerarEspelhoMT(pasta, false));
                string[] espelho = File.ReadAllLines(Path.Combine(pasta, "EspelhoMT_0063.txt"));
                Assert.Equal(26, espelho.Length);
                // The mirror file has one 34-character line per record, 26 in all, and index 1
                // holds record 2. It splits as 000000002 (NSR), 3, 02032026, 1730 (seconds dropped
                // from 17:30:15) and 000000000222 (badge zero-padded to 12 digits).
                Assert.Equal("0000000023020320261730000000000222", espelho[1]);

                Assert.Equal(0, equipamento.FormatarEquipamento());
                // After formatting, a full-year range finds nothing (144). Formatting again once
                // disconnected returns 36.
                Assert.Equal(144, equipamento.RecuperarRegistros(pasta, "apos.txt", 2026, 1, 1, 2026, 12, 31, false));
                Assert.Equal(0, equipamento.Desconectar());
                Assert.Equal(36, equipamento.FormatarEquipamento());
            }
        }
    }
}
