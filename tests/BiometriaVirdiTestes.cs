/*
 * Tests the Virdi fingerprint reader paths of Equipamento against a simulator started with that
 * reader and a fingerprint file. Each test runs its functions in order through
 * BiometriaTestes.NoGerenciador, which gives one bool per function, then checks the backup file or
 * the simulator's log.
 */
using System;
using System.IO;
using System.Linq;
using Brarerix.Comunicador;
using Xunit;

namespace Testes
{
    public class BiometriaVirdiTestes
    {
        /// <summary>
        /// The path is built from the test binaries folder, goes one folder up, then into
        /// tests/atualizacao. Both simulators load this file, and the second test also tries to
        /// restore it.
        /// </summary>
        static readonly string digitais = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "tests", "atualizacao", "Digitais.bin");

        [Fact]
        public void VirdiBackupNoFormatoVirdiApagarERestaurar()
        {
            using (SimuladorProcesso simulador = new SimuladorProcesso("--ip 127.0.0.91 --numero 0091 --senha 1234 --leitor virdi --digitais " + digitais))
            {
                Equipamento equipamento = BiometriaTestes.Conectado(simulador, "0091", "127.0.0.91");
                string[] antes = BiometriaTestes.Leitor(simulador);
                string backup = Path.Combine(Util.PastaTemporaria(), "virdi.bkp");
                Assert.Equal(new[] { true, true, true }, BiometriaTestes.NoGerenciador(equipamento,
                    t => t.ExecutarFuncao(TipoFuncao.BACKUP, backup, false),
                    t => t.ExecutarFuncao(TipoFuncao.APAGARDIGITAIS, null, false),
                    t => t.ExecutarFuncao(TipoFuncao.RESTORE, backup, false)));
                // The reader's contents after backup, erase and restore must equal the snapshot
                // taken before, so the restore put back everything the erase removed.
                Assert.Equal(antes, BiometriaTestes.Leitor(simulador));

                byte[] arquivo = File.ReadAllBytes(backup);
                Assert.Equal(new byte[] { 0x6F, 0x5F, 0x4F, 0x2F, 3, 0, 0, 0, 0x80, 1, 0, 0 }, arquivo.Take(12));
                // The offset skips the 12-byte header, then an 8-byte block and two 384-byte
                // blocks, then an 8-byte block and one 384-byte block, and lands on the third
                // 8-byte block. Together with the length check below, the file holds three 8-byte
                // blocks and five 384-byte blocks.
                Assert.Equal(new byte[] { 7, 0, 0, 0, 0, 0, 2, 0 }, arquivo.Skip(12 + 8 + 2 * 384 + 8 + 384).Take(8));
                Assert.Equal(12 + 3 * 8 + 5 * 384, arquivo.Length);
                Assert.True(simulador.Contem("VIRDI modo automatico ligado"));
            }
        }

        [Fact]
        public void VirdiPadraoResolucaoFirmwareEBackupDeOutroLeitorRecusado()
        {
            using (SimuladorProcesso simulador = new SimuladorProcesso("--ip 127.0.0.92 --numero 0092 --senha 1234 --leitor virdi --digitais " + digitais))
            {
                Equipamento equipamento = BiometriaTestes.Conectado(simulador, "0092", "127.0.0.92");
                string firmware = Path.Combine(Util.PastaTemporaria(), "virdi.fw");
                // Byte i is i*3 truncated to a byte, so i = 86 gives 258, which is stored as 2.
                // The log check below sums these truncated values as ints.
                File.WriteAllBytes(firmware, Enumerable.Range(0, 950).Select(i => (byte)(i * 3)).ToArray());
                Assert.Equal(new[] { true, false, true, true, true }, BiometriaTestes.NoGerenciador(equipamento,
                    t => t.ExecutarFuncao(TipoFuncao.RESTPADRAO, null, false),
                    t => t.ExecutarFuncao(TipoFuncao.RESTORE, digitais, false),
                    t => t.ExecutarFuncao(TipoFuncao.APAGARDIGITAIS, null, false),
                    t => t.ExecutarFuncao(TipoFuncao.ALTERARRESOLUCAO, null, true),
                    t => t.ExecutarFuncao(TipoFuncao.ATUALIZAFW, firmware, false)));
                Assert.True(simulador.Contem("VIRDI parametro 0x02 = 4"));
                Assert.True(simulador.Contem("VIRDI parametro 0x08 = 5"));
                Assert.True(simulador.Contem("VIRDI parametro 0x1A = 1"));
                Assert.True(simulador.Contem("VIRDI templates por usuario = 1"));
                Assert.True(simulador.Contem("VIRDI firmware do leitor recebido: 950 bytes, soma " + Enumerable.Range(0, 950).Sum(i => (byte)(i * 3))));
            }
        }
    }
}
