/*
 * Tests Comunicador and its equipment list against simulator processes. It covers startup and the
 * log path, registering devices from FCadastroEquipamento or directly with checks on number, IP
 * and duplicates, removal, connecting with a password, notice of a dropped link, and setting and
 * reading the clock. NovoComunicador and Conectado are helpers that start a Comunicador and
 * connect a device. The tests check the integer codes the calls return, with 0 for success.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Brarerix.Comunicador;
using Xunit;

namespace Testes
{
    public class ComunicadorTestes
    {
        /// <summary>A started Comunicador logging to a temporary file.</summary>
        public static Comunicador NovoComunicador()
        {
            Comunicador com = new Comunicador();
            string log = Path.Combine(Util.PastaTemporaria(), "comunicador.log");
            // Passing a path puts the log in a temporary folder instead of the default that an
            // empty path gets.
            Assert.Equal(0, com.Inicializar(ref log));
            return com;
        }

        /// <summary>Adds and connects the simulated device at ip (password 1234).</summary>
        public static Equipamento Conectado(Comunicador com, string numero, string ip)
        {
            int indice;
            // Every device here uses port 3001, and the index it was stored at comes back through
            // indice.
            Assert.Equal(0, com.ListaEquipamentos.AdicionarEquipamento(numero, ip, 3001, out indice));
            Assert.Equal(0, com.ListaEquipamentos[indice].Conectar("1234"));
            return com.ListaEquipamentos[indice];
        }

        [Fact]
        public void InicializarDevolveLogPadraoERecusaSegundaChamada()
        {
            Comunicador com = new Comunicador();
            string caminho = "";
            // An empty path is replaced through ref with BrarerixComunicador.log beside the
            // executable, and that file is created.
            Assert.Equal(0, com.Inicializar(ref caminho));
            Assert.Equal(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "BrarerixComunicador.log"), caminho);
            Assert.True(File.Exists(caminho));
            // A second Inicializar on the same instance returns 4.
            Assert.Equal(4, com.Inicializar(ref caminho));

            string invalido = Path.Combine(Util.PastaTemporaria(), "naoexiste", "log.txt");
            // A fresh instance given a path in a folder that does not exist returns 18.
            Assert.Equal(18, new Comunicador().Inicializar(ref invalido));
        }

        [Fact]
        public void CadastroLocalizaEAdicionaEListaValidaNumeroIpEDuplicado()
        {
            using (new Mensagens())
            using (new SimuladorProcesso("--ip 127.0.0.31 --numero 0031 --senha 1234"))
            {
                Comunicador com = NovoComunicador();
                using (Teste_Comunicador.FCadastroEquipamento tela = new Teste_Comunicador.FCadastroEquipamento())
                {
                    tela.Show();
                    // The window's private com field is set by reflection after Show, so Localizar
                    // and Adicionar act on this test's Comunicador.
                    tela.GetType().GetField("com", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(tela, com);
                    Util.Chamar(tela, "Localizar");
                    ListView lista = Util.Campo<ListView>(tela, "lvwEquipamentos");
                    // Rows show number, IP and port, and the row is found by IP.
                    ListViewItem linha = lista.Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == "127.0.0.31");
                    Assert.Equal("0031", linha.Text);
                    Assert.Equal("3001", linha.SubItems[2].Text);
                    linha.Selected = true;
                    Util.Chamar(tela, "lvwEquipamentos_SelectedIndexChanged", null, EventArgs.Empty);
                    // The selection handler is called directly after selecting the row, and
                    // Adicionar must then return true.
                    Assert.True((bool)Util.Chamar(tela, "Adicionar"));
                }
                Assert.Equal(1, com.ListaEquipamentos.QuantidadeEquipamentos);
                Assert.Equal("127.0.0.31", com.ListaEquipamentos[0].Ip);

                int indice;
                // The duplicate number 0031 is refused with 22 even with a new IP. A number with a
                // letter or with five digits gives 19. An IP with three parts or a non-numeric
                // part gives 20. 0041 with a valid IP is then added at index 1, even though no
                // simulator answers at that address.
                Assert.Equal(22, com.ListaEquipamentos.AdicionarEquipamento("0031", "127.0.0.41", 3001, out indice));
                Assert.Equal(19, com.ListaEquipamentos.AdicionarEquipamento("12A", "127.0.0.41", 3001, out indice));
                Assert.Equal(19, com.ListaEquipamentos.AdicionarEquipamento("12345", "127.0.0.41", 3001, out indice));
                Assert.Equal(20, com.ListaEquipamentos.AdicionarEquipamento("0041", "127.0.41", 3001, out indice));
                Assert.Equal(20, com.ListaEquipamentos.AdicionarEquipamento("0041", "127.0.0.x", 3001, out indice));
                Assert.Equal(0, com.ListaEquipamentos.AdicionarEquipamento("0041", "127.0.0.41", 3001, out indice));
                Assert.Equal(1, com.ListaEquipamentos.IndiceEquipamento("0041"));
            }
        }

        [Fact]
        public void RemoveEquipamentoDaLista()
        {
            Comunicador com = NovoComunicador();
            int indice;
            com.ListaEquipamentos.AdicionarEquipamento("0001", "127.0.0.51", 3001, out indice);
            com.ListaEquipamentos.AdicionarEquipamento("0002", "127.0.0.52", 3001, out indice);
            // With two devices, index 2 is past the end and returns 24. Removing index 0 moves
            // 0002 down to index 0.
            Assert.Equal(24, com.ListaEquipamentos.RemoverEquipamento(2));
            Assert.Equal(0, com.ListaEquipamentos.RemoverEquipamento(0));
            Assert.Equal(1, com.ListaEquipamentos.QuantidadeEquipamentos);
            Assert.Equal(0, com.ListaEquipamentos.IndiceEquipamento("0002"));
            Assert.Equal(-1, com.ListaEquipamentos.IndiceEquipamento("0001"));
        }

        [Fact]
        public void ConectaComSenhaEDesconecta()
        {
            using (new SimuladorProcesso("--ip 127.0.0.32 --numero 0032 --senha 1234 --leitor virdi"))
            {
                Comunicador com = NovoComunicador();
                int indice;
                com.ListaEquipamentos.AdicionarEquipamento("0032", "127.0.0.32", 3001, out indice);
                Equipamento equipamento = com.ListaEquipamentos[indice];
                // Disconnecting before any connection returns 36.
                Assert.Equal(36, equipamento.Desconectar());
                // A wrong password returns 39 and leaves the status at Desconectado.
                Assert.Equal(39, equipamento.Conectar("9999"));
                Assert.Equal(StatusEquipamento.Desconectado, equipamento.Status);
                Assert.Equal(0, equipamento.Conectar("1234"));
                Assert.Equal(StatusEquipamento.Conectado, equipamento.Status);
                // Connecting again while already connected returns 32.
                Assert.Equal(32, equipamento.Conectar("1234"));

                Comunicador outro = NovoComunicador();
                outro.ListaEquipamentos.AdicionarEquipamento("0032", "127.0.0.32", 3001, out indice);
                // A second Comunicador gets 34 while the first one holds the device.
                Assert.Equal(34, outro.ListaEquipamentos[indice].Conectar("1234"));

                Assert.Equal(0, equipamento.Desconectar());
                Assert.Equal(StatusEquipamento.Desconectado, equipamento.Status);
                Assert.Equal(36, equipamento.Desconectar());

                com.ListaEquipamentos.AdicionarEquipamento("0099", "127.0.0.99", 3001, out indice);
                Assert.Equal(25, com.ListaEquipamentos[indice].Conectar("1234"));
            }
        }

        [Fact]
        public void QuedaDoLinkAvisaDesconexao()
        {
            using (SimuladorProcesso simulador = new SimuladorProcesso("--ip 127.0.0.33 --numero 0033 --senha 1234"))
            {
                Comunicador com = NovoComunicador();
                ConcurrentQueue<string> avisos = new ConcurrentQueue<string>();
                com.OnDesconecta += (numero, indice) => avisos.Enqueue(numero + "/" + indice);
                Equipamento equipamento = Conectado(com, "0033", "127.0.0.33");
                // The "cair" command drops the link from the simulator's side. OnDesconecta then
                // reports number 0033 and list index 0.
                simulador.Comando("cair");
                Assert.True(Util.Aguardar(() => avisos.Count == 1));
                Assert.Equal("0033/0", avisos.Single());
                Assert.Equal(StatusEquipamento.Desconectado, equipamento.Status);
                Assert.True(Util.Aguardar(() => simulador.Contem("TCP desconectado")));
                // Once the simulator logs the drop, the same Equipamento can connect again.
                Assert.Equal(0, equipamento.Conectar("1234"));
            }
        }

        [Fact]
        public void AjustaEObtemDataHora()
        {
            using (new SimuladorProcesso("--ip 127.0.0.34 --numero 0034 --senha 1234"))
            {
                Comunicador com = NovoComunicador();
                Equipamento equipamento = Conectado(com, "0034", "127.0.0.34");
                // 31 February 2031 is not a valid date and returns 64.
                Assert.Equal(64, equipamento.AjustarDataHora(31, 2, 2031, 10, 0, 0));
                Assert.Equal(0, equipamento.AjustarDataHora(28, 2, 2031, 23, 59, 30));

                int dia, mes, ano, hora, minuto, segundo;
                Assert.Equal(0, equipamento.ObterDataHora(out dia, out mes, out ano, out hora, out minuto, out segundo));
                // The year comes back as two digits, 31, so 2000 is added to build the DateTime.
                DateTime lida = new DateTime(2000 + ano, mes, dia, hora, minuto, segundo);
                Assert.Equal(31, ano);
                // The device clock keeps running after it is set, so a reading up to 5 seconds
                // later is accepted.
                Assert.InRange((lida - new DateTime(2031, 2, 28, 23, 59, 30)).TotalSeconds, 0, 5);
            }
        }
    }
}
