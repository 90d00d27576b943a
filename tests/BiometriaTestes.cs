using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Brarerix.Comunicador;
using Brarerix.Controles;
using GerenciadorDigitais;
using Xunit;

namespace Testes
{
    /// <summary>Biometric manager tests (the reader strategy is chosen by the simulator's --leitor).</summary>
    public class BiometriaTestes
    {
        static readonly string digitais = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "tests", "atualizacao", "Digitais.bin");

        /// <summary>
        /// Opens the manager window as "Gerenciador Biométrico" does and, once it is loaded, runs the
        /// steps on it (each step's result is kept), then closes it.
        /// </summary>
        internal static List<bool> NoGerenciador(Equipamento equipamento, params Func<FGerenciadorBiometrico, bool>[] passos)
        {
            List<bool> resultados = new List<bool>();
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                FGerenciadorBiometrico tela = Application.OpenForms.OfType<FGerenciadorBiometrico>().FirstOrDefault(f => f.Visible);
                Form progresso = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "FProgressoAtualizacao");
                if (tela == null || progresso == null || !Util.Campo<Button>(progresso, "btnFechar").Enabled)
                    return;
                timer.Stop();
                foreach (var passo in passos)
                    resultados.Add(passo(tela));
                progresso.Close();
            };
            timer.Start();
            using (new Mensagens { Resposta = DialogResult.Yes })
                Assert.Equal(0, equipamento.GerenciadorBiometrico());
            timer.Dispose();
            Assert.Equal(passos.Length, resultados.Count);
            return resultados;
        }

        /// <summary>The simulator's reader as "usuario id: n templates, soma s" lines.</summary>
        internal static string[] Leitor(SimuladorProcesso simulador)
        {
            return simulador.Estado().Where(l => l.Contains("] leitor ") || l.Contains("]   usuario ")).Select(l => l.Substring(l.IndexOf(']') + 2)).ToArray();
        }

        internal static Equipamento Conectado(SimuladorProcesso simulador, string numero, string ip)
        {
            return ComunicadorTestes.Conectado(ComunicadorTestes.NovoComunicador(), numero, ip);
        }

        /// <summary>A backup file with the users (id, templates) of 384-byte templates.</summary>
        public static string Backup(string pasta, params int[][] usuarios)
        {
            UsuariosBio lista = new UsuariosBio { TamanhoTemplate = 384 };
            foreach (int[] u in usuarios)
                lista.AdicionaUsuario(u[0], u[1], Enumerable.Range(0, u[1] * 384).Select(i => (byte)(i / 384 * 31 + u[0])).ToArray());
            string arquivo = Path.Combine(pasta, "backup.bkp");
            using (FileStream f = new FileStream(arquivo, FileMode.Create))
                Assert.True(new GerenciadorDigitaisUtil().GravarArquivoUsuarios(f, lista));
            return arquivo;
        }

        [Fact]
        public void SupremaBackupApagarERestaurarDevolvemOsMesmosUsuarios()
        {
            using (SimuladorProcesso simulador = new SimuladorProcesso("--ip 127.0.0.81 --numero 0081 --senha 1234 --leitor suprema --digitais " + digitais))
            {
                Equipamento equipamento = Conectado(simulador, "0081", "127.0.0.81");
                string[] antes = Leitor(simulador);
                string backup = Path.Combine(Util.PastaTemporaria(), "backup.bkp");
                List<bool> r = NoGerenciador(equipamento,
                    t => t.ExecutarFuncao(TipoFuncao.BACKUP, backup, false),
                    t => t.ExecutarFuncao(TipoFuncao.APAGARDIGITAIS, null, false),
                    t => Leitor(simulador)[0].Contains(": 0 usuarios"),
                    t => t.ExecutarFuncao(TipoFuncao.RESTORE, backup, false),
                    t => Util.Campo<ListView>(t, "lvwUsuarios").Items.Count == 3);
                Assert.Equal(new[] { true, true, true, true, true }, r);
                Assert.Equal(File.ReadAllBytes(digitais), File.ReadAllBytes(backup));
                Assert.Equal(antes, Leitor(simulador));
                Assert.True(simulador.Contem("SUPREMA SW 0x84 = 49 (leitor ligado)"));
            }
        }

        [Fact]
        public void SupremaConverteBackupParaBaixaResolucaoEDeVolta()
        {
            using (SimuladorProcesso simulador = new SimuladorProcesso("--ip 127.0.0.82 --numero 0082 --senha 1234 --leitor suprema"))
            {
                Equipamento equipamento = Conectado(simulador, "0082", "127.0.0.82");
                string backup = Backup(Util.PastaTemporaria(), new[] { 1, 2 }, new[] { 5, 4 }, new[] { 7, 1 });
                List<bool> r = NoGerenciador(equipamento,
                    t => t.ExecutarFuncao(TipoFuncao.CONVERTERRESOLUCAO, backup, true),
                    t => t.ExecutarFuncao(TipoFuncao.CONVERTERRESOLUCAO, backup + "br", false),
                    t => t.ExecutarFuncao(TipoFuncao.RESTORE, backup + "br", false));
                Assert.Equal(new[] { true, true, true }, r);
                string[] leitor = Leitor(simulador);
                Assert.Contains("  usuario 5: 2 templates, soma " + (384 * 5 + 384 * (2 * 31 + 5)), leitor);
                Assert.Contains("  usuario 7: 1 templates, soma " + 384 * 7, leitor);
                byte[] convertido = File.ReadAllBytes(backup);
                Assert.Equal(8, BitConverter.ToInt32(convertido, 8));
                // Back in high resolution, user 5 (after user 1's two templates) holds A A C C.
                Assert.Equal(384 * (5 + 5 + 67 + 67), BitConverter.ToInt32(convertido, 20 + 16 + 2 * 384 + 12));
            }
        }

        [Fact]
        public void SupremaRestaurarPadraoResolucaoEFirmware()
        {
            using (SimuladorProcesso simulador = new SimuladorProcesso("--ip 127.0.0.83 --numero 0083 --senha 1234 --leitor suprema --digitais " + digitais))
            {
                Equipamento equipamento = Conectado(simulador, "0083", "127.0.0.83");
                string firmware = Path.Combine(Util.PastaTemporaria(), "leitor.bin");
                File.WriteAllBytes(firmware, Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray());
                List<bool> r = NoGerenciador(equipamento,
                    t => t.ExecutarFuncao(TipoFuncao.RESTPADRAO, null, false),
                    t => t.ExecutarFuncao(TipoFuncao.ALTERARRESOLUCAO, null, true),
                    t => t.ExecutarFuncao(TipoFuncao.APAGARDIGITAIS, null, false),
                    t => t.ExecutarFuncao(TipoFuncao.ALTERARRESOLUCAO, null, true),
                    t => Util.Campo<Label>(t, "lblInformacoes").Text.Contains("Resolução: baixa (1 digital(is) por usuário"),
                    t => t.ExecutarFuncao(TipoFuncao.ATUALIZAFW, firmware, false));
                Assert.Equal(new[] { true, false, true, true, true, true }, r);
                Assert.True(simulador.Contem("SUPREMA SW 0x62 = 10"));
                Assert.True(simulador.Contem("SUPREMA SW 0x66 = 50"));
                Assert.False(simulador.Contem("SUPREMA SW 0x65 = 2"));
                Assert.True(simulador.Contem("SUPREMA SW 0x65 = 1"));
                Assert.True(simulador.Contem("SUPREMA firmware do leitor recebido: 1000 bytes, soma " + Enumerable.Range(0, 1000).Sum(i => (byte)i)));
            }
        }

        [Fact]
        public void SupremaExportaSemJanelaEComJanelaEEsvaziaOLeitor()
        {
            using (SimuladorProcesso simulador = new SimuladorProcesso("--ip 127.0.0.84 --numero 0084 --senha 1234 --leitor suprema --digitais " + digitais))
            {
                Equipamento equipamento = Conectado(simulador, "0084", "127.0.0.84");
                string exportado = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DigitaisExportadas.bin");
                File.Delete(exportado);
                Assert.Equal(0, equipamento.ExportarDigitais(false));
                Assert.Equal(File.ReadAllBytes(digitais), File.ReadAllBytes(exportado));
                Assert.Contains(": 0 usuarios", Leitor(simulador)[0]);
                Assert.Equal(134, equipamento.ExportarDigitais(false));

                string backup = Backup(Util.PastaTemporaria(), new[] { 3, 2 });
                Assert.Equal(new[] { true }, NoGerenciador(equipamento, t => t.ExecutarFuncao(TipoFuncao.RESTORE, backup, false)));
                File.Delete(exportado);
                Assert.Equal(0, equipamento.ExportarDigitais(true));
                Assert.Equal(File.ReadAllBytes(backup), File.ReadAllBytes(exportado));
                Assert.Contains(": 0 usuarios", Leitor(simulador)[0]);
            }
        }

        [Fact]
        public void BackupComAssinaturaErradaERecusadoESemLeitorOuJaAberto()
        {
            using (SimuladorProcesso simulador = new SimuladorProcesso("--ip 127.0.0.85 --numero 0085 --senha 1234 --leitor suprema --digitais " + digitais))
            using (new SimuladorProcesso("--ip 127.0.0.86 --numero 0086 --senha 1234 --leitor nenhum"))
            {
                Equipamento equipamento = Conectado(simulador, "0085", "127.0.0.85");
                string ruim = Path.Combine(Util.PastaTemporaria(), "ruim.bkp");
                byte[] bytes = File.ReadAllBytes(digitais);
                bytes[0] = 0x4E;
                File.WriteAllBytes(ruim, bytes);
                string[] antes = Leitor(simulador);
                Assert.Equal(new[] { false, true, true }, NoGerenciador(equipamento,
                    t => t.ExecutarFuncao(TipoFuncao.RESTORE, ruim, false),
                    // The reason stays in view after the window reloads the reader.
                    t => Util.Campo<Label>(t.ParentForm, "lblInfo").Text == "Erro ao ler os dados do arquivo." && Util.Campo<Label>(t, "lblStatus").Text == "RESTORE: falhou",
                    t => equipamento.GerenciadorBiometrico() == 128 && equipamento.ExportarDigitais(false) == 128));
                Assert.Equal(antes, Leitor(simulador));

                Equipamento semLeitor = Conectado(simulador, "0086", "127.0.0.86");
                Assert.Equal(133, semLeitor.GerenciadorBiometrico());
                Assert.Equal(133, semLeitor.ExportarDigitais(false));
            }
        }

        [Fact]
        public void GravarRegistroUsuarioBDGravaUmUsuarioNoLeitor()
        {
            using (SimuladorProcesso simulador = new SimuladorProcesso("--ip 127.0.0.87 --numero 0087 --senha 1234 --leitor suprema"))
            {
                Equipamento equipamento = Conectado(simulador, "0087", "127.0.0.87");
                byte[] backup = File.ReadAllBytes(Backup(Util.PastaTemporaria(), new[] { 9, 2 }));
                byte[] registro = backup.Skip(20).ToArray();
                using (GerenciadorBiometrico gb = equipamento.CriarGerenciadorBiometrico())
                {
                    Assert.Equal(0, gb.GravarRegistroUsuarioBD(registro));
                    registro[20]++;
                    Assert.Equal(129, gb.GravarRegistroUsuarioBD(registro));
                }
                Assert.Contains("  usuario 9: 2 templates, soma " + (384 * 9 + 384 * 40), Leitor(simulador));
            }
        }
    }
}
