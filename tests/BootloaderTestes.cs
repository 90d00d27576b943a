/*
 * Tests firmware loading over the network against simulator processes. Registros and LinhaHex
 * build an Intel HEX file and record the byte each address should hold. The main test logs in
 * through ProtocoloDados, switches the device to bootloader mode, writes the file through
 * Bootloader over CanalNT, and reads the written flash back from the simulator's state with Flash.
 * Other tests cover device listing, detection of a link held by another client, and rejection of
 * bad or absent HEX files, both directly and in the FBootloader window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Brarerix.Net;
using TeesteBootloader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Testes
{
    public class BootloaderTestes
    {
        /// <summary>Intel HEX lines: data records of tamanho bytes from byte address inicio, under the given upper address.</summary>
        static void Registros(StringBuilder hex, Dictionary<int, byte> esperado, int superior, int inicio, int quantidade, int tamanho, int semente)
        {
            // This is the extended linear address record (type 4). Its two data bytes carry
            // superior, which becomes the upper 16 bits of every following record's address.
            byte[] ext = { 2, 0, 0, 4, (byte)(superior >> 8), (byte)superior };
            hex.AppendLine(LinhaHex(ext));
            for (int r = 0; r < quantidade; r++)
            {
                int endereco = inicio + r * tamanho;
                byte[] linha = new byte[4 + tamanho];
                // The record holds the byte count, the 16-bit address high byte first, and record
                // type 0 for data.
                linha[0] = (byte)tamanho; linha[1] = (byte)(endereco >> 8); linha[2] = (byte)endereco; linha[3] = 0;
                for (int i = 0; i < tamanho; i++)
                {
                    linha[4 + i] = (byte)(semente + r * tamanho + i);
                    // Keys are full byte addresses, so superior 0x0001 with endereco 0x0100 gives
                    // 0x10100 for the first byte.
                    esperado[(superior << 16) + endereco + i] = linha[4 + i];
                }
                hex.AppendLine(LinhaHex(linha));
            }
        }

        static string LinhaHex(byte[] semSoma)
        {
            // The checksum is the two's complement of the sum of all other bytes, truncated to a
            // byte. For 02 00 00 04 00 01 the sum is 7, so the checksum is 0xF9.
            byte soma = (byte)-semSoma.Aggregate(0, (t, b) => t + b);
            return ":" + BitConverter.ToString(semSoma.Concat(new[] { soma }).ToArray()).Replace("-", "");
        }

        [Fact]
        public void ListaEquipamentosComNumeroEPorta()
        {
            using (new SimuladorProcesso("--ip 127.0.0.21 --numero 0021 --porta 3001"))
            using (new SimuladorProcesso("--ip 127.0.0.22 --numero 0022 --porta 3002"))
            {
                TibboInfo[] equipamentos = new ProtocoloDados().ListarEquipamentos();
                TibboInfo a = equipamentos.Single(e => e.IP == "127.0.0.21");
                TibboInfo b = equipamentos.Single(e => e.IP == "127.0.0.22");
                Assert.Equal("0021", a.NumeroEquipamento);
                Assert.Equal(3001, a.Porta);
                Assert.Equal("0022", b.NumeroEquipamento);
                Assert.Equal(3002, b.Porta);
                // No client holds the link yet, so the listing reports the status as Fechada.
                Assert.Equal("Fechada", a.StatusConexao);
            }
        }

        [Fact]
        public void ConexaoAtivaEnquantoOutroClienteSeguraOLink()
        {
            using (SimuladorProcesso simulador = new SimuladorProcesso("--ip 127.0.0.23 --numero 0023"))
            {
                ProtocoloDados verificador = new ProtocoloDados();
                Assert.False(verificador.VerificarConexaoAtiva("127.0.0.23"));
                ProtocoloDados outro = new ProtocoloDados();
                Assert.True(outro.Conectar("127.0.0.23"));
                // Waiting for the simulator's log line ensures it has registered the connection
                // before the check.
                Assert.True(Util.Aguardar(() => simulador.Contem("TCP conectado")));
                Assert.True(verificador.VerificarConexaoAtiva("127.0.0.23"));
                outro.Desconectar();
            }
        }

        /// <summary>The simulator's flash, from the "flash <byte address> <bytes>" lines of its state.</summary>
        static Dictionary<int, byte> Flash(SimuladorProcesso simulador)
        {
            Dictionary<int, byte> flash = new Dictionary<int, byte>();
            // Only state lines containing "] flash " count. The third space-separated field is the
            // start address in hex and the fourth is the bytes as hex pairs, so "0800" with "C8C9"
            // fills 0x0800 with 0xC8 and 0x0801 with 0xC9. A later line overwrites an earlier one
            // at the same address.
            foreach (string linha in simulador.Estado().Where(l => l.Contains("] flash ")))
            {
                string[] campos = linha.Split(' ');
                int endereco = Convert.ToInt32(campos[2], 16);
                for (int i = 0; i < campos[3].Length / 2; i++)
                    flash[endereco + i] = Convert.ToByte(campos[3].Substring(2 * i, 2), 16);
            }
            return flash;
        }

        [Fact]
        public void GravaHexPeloBootloaderEAFlashGuardaSeusBytes()
        {
            // A whole row at 0x0000, one record after a gap at 0x0800, and 32-byte records after the
            // extended-address jump: three rows, each written whole at its own address.
            StringBuilder hex = new StringBuilder();
            Dictionary<int, byte> esperado = new Dictionary<int, byte>();
            // 16 records of 16 bytes from 0x0000 fill 0x0000 to 0x00FF exactly. With seed 1 the
            // last byte is 1 + 15*16 + 15 = 256, which truncates to 0.
            Registros(hex, esperado, 0x0000, 0x0000, 16, 16, 1);
            Registros(hex, esperado, 0x0000, 0x0800, 1, 16, 200);
            Registros(hex, esperado, 0x0001, 0x0100, 3, 32, 77);
            hex.AppendLine(":00000001FF");
            string arquivo = Path.Combine(Util.PastaTemporaria(), "firmware.hex");
            File.WriteAllText(arquivo, hex.ToString());

            using (SimuladorProcesso simulador = new SimuladorProcesso("--ip 127.0.0.24 --numero 0024 --pic 0x19"))
            {
                // The whole sequence runs twice against one simulator. The second pass shows that
                // connecting, logging in and writing still work after the restart the first pass
                // caused.
                for (int vez = 1; vez <= 2; vez++)
                {
                    // As FBootloader connects: no other link, maintenance login, bootloader mode.
                    ProtocoloDados dados = new ProtocoloDados();
                    Assert.False(dados.VerificarConexaoAtiva("127.0.0.24"));
                    Assert.True(dados.Conectar("127.0.0.24"));
                    // Bootloader mode is refused until the maintenance login succeeds, so this
                    // order of calls is required.
                    Assert.False(dados.HabilitarBootloader());
                    Assert.True(dados.LogarManutencao());
                    Assert.True(dados.HabilitarBootloader());

                    Bootloader bootloader = new Bootloader(new CanalNT("127.0.0.24", 5151));
                    bootloader.ConectarPIC();
                    Assert.Equal(RetornoBootloader.Sucesso, bootloader.ObterPropriedades());
                    Assert.Equal("PIC24FJ256GB106", bootloader.Propriedades.DeviceID);
                    Assert.Equal(170, bootloader.Propriedades.PagErase);
                    List<int> progresso = new List<int>();
                    bootloader.OnProgresso += (atual, total) => progresso.Add(atual * 10 + total);
                    Assert.Equal(RetornoBootloader.Sucesso, bootloader.GravarFirmware(arquivo));
                    // Each entry is atual*10+total, so 3, 13, 23 and 33 read as 0, 1, 2 and 3 of a
                    // total of 3.
                    Assert.Equal(new[] { 3, 13, 23, 33 }, progresso);
                    bootloader.DesconectarPIC();
                    // The PIC restarts: the turnstile drops the data link and the login.
                    Assert.True(Util.Aguardar(() => simulador.Linhas.Count(l => l.Contains("TCP desconectado")) == vez));
                }

                Dictionary<int, byte> flash = Flash(simulador);
                // Masking the low 8 bits groups addresses into 256-byte rows. 0x0000 and 0x0800
                // come from the first two calls and 0x10100 from the extended-address records.
                // Each row is reported whole, which gives 3 * 256 bytes.
                Assert.Equal(new[] { 0x0000, 0x0800, 0x10100 }, flash.Keys.Select(k => k & ~0xFF).Distinct().OrderBy(k => k));
                Assert.Equal(3 * 256, flash.Count);
                foreach (KeyValuePair<int, byte> par in flash)
                {
                    byte valor;
                    // Addresses the HEX file did not cover must read 0xFF, so the 16 bytes at
                    // 0x0800 sit in a row that is otherwise 0xFF.
                    Assert.Equal(esperado.TryGetValue(par.Key, out valor) ? valor : (byte)0xFF, par.Value);
                }
                Assert.True(simulador.Contem("bootloader: gravacao confirmada"));
            }
        }

        [Fact]
        public void HexInvalidoOuAusenteERecusadoAntesDeGravar()
        {
            string pasta = Util.PastaTemporaria();
            string ruim = Path.Combine(pasta, "ruim.hex");
            // The first line's checksum matches, since 2 + 4 = 6 and 0xFA completes it. The data
            // record's bytes sum to 0x88, so its 00 checksum does not match the 0x78 that sum
            // calls for. semfim.hex has no end-of-file record.
            File.WriteAllText(ruim, ":020000040000FA\n:10000000000102030405060708090A0B0C0D0E0F00\n:00000001FF\n");
            string semFim = Path.Combine(pasta, "semfim.hex");
            File.WriteAllText(semFim, ":020000040000FA\n");

            // The test expects these return codes even with a null channel.
            Bootloader bootloader = new Bootloader(null);
            Assert.Equal(RetornoBootloader.ArquivoHexInvalido, bootloader.GravarFirmware(ruim));
            Assert.Equal(RetornoBootloader.ArquivoHexInvalido, bootloader.GravarFirmware(semFim));
            Assert.Equal(RetornoBootloader.ErroAberturaArquivo, bootloader.GravarFirmware(Path.Combine(pasta, "naoexiste.hex")));

            // In the window, the file can be chosen again after the error, still connected.
            using (new SimuladorProcesso("--ip 127.0.0.26 --numero 0026 --pic 0x1B"))
            using (Mensagens mensagens = new Mensagens())
            using (FBootloader janela = new FBootloader())
            {
                // Util.Campo and Util.Chamar reach private controls and handlers, so the window is
                // driven without calling Show.
                Util.Campo<ComboBox>(janela, "cmbIP").Text = "127.0.0.26";
                Util.Chamar(janela, "btnConectar_Click", null, EventArgs.Empty);
                Util.Campo<TextBox>(janela, "edtArquivo").Text = ruim;
                Util.Chamar(janela, "btnGravarFirmware_Click", null, EventArgs.Empty);
                // The test expects exactly one message, the invalid-file text.
                Assert.Equal(new[] { "O arquivo selecionado é inválido." }, mensagens.Textos);
                Assert.True(Util.Campo<Button>(janela, "btnSelArquivo").Enabled);
            }
        }
    }
}
