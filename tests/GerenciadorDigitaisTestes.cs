/*
 * Drives the fingerprint manager's forms end to end. Each test empties the program's database,
 * enrols finger files through FCadastroDigital, and then checks what frmPrincipal lists and
 * deletes, or what FReconhecimentoDigital identifies and exports. Before each enrolment or
 * recognition call, the path of the finger to use is put in the UCBIOBSP_DEDO environment
 * variable. Private handlers and controls are reached by name through Util.Chamar and Util.Campo,
 * and Mensagens answers and records the message boxes. The class fixture puts the database file
 * back once the class's tests have run.
 */
extern alias gd;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using gd::GerenciadorDigitais;
using Xunit;

namespace Testes
{
    public class GerenciadorDigitaisTestes : IClassFixture<BancoDigitaisOriginal>
    {
        /// <summary>
        /// A fresh folder per run, named by a new GUID, so finger files from different runs never
        /// collide.
        /// </summary>
        static readonly string pasta = Util.PastaTemporaria();

        /// <summary>A finger file: 400 bytes that stand for one finger on the sensor.</summary>
        public static string Dedo(int semente)
        {
            string arquivo = Path.Combine(pasta, "dedo" + semente + ".bin");
            // Byte i is i * semente + semente wrapped to 0–255. Seed 1 gives 1, 2, …, 255, 0, 1, …
            // and seed 2 gives 2, 4, …, 254, 0, 2, …, so different seeds give different fingers.
            File.WriteAllBytes(arquivo, Enumerable.Range(0, 400).Select(i => (byte)(i * semente + semente)).ToArray());
            return arquivo;
        }

        /// <summary>Empties the program's BancoDigitais.mdb (beside the running executable).</summary>
        public static void LimparBanco()
        {
            Util.Sqlite(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "BancoDigitais.mdb"), "delete from CadastroDigitais");
        }

        /// <summary>Enrols the finger in the file for the card, as a person does in FCadastroDigital.</summary>
        public static bool Cadastrar(string cartao, string dedo)
        {
            // The variable stays set for the rest of the process, so every later capture must
            // overwrite it first.
            Environment.SetEnvironmentVariable("UCBIOBSP_DEDO", dedo);
            using (FCadastroDigital f = new FCadastroDigital())
            {
                Util.Campo<TextBox>(f, "edtNumCartao").Text = cartao;
                // Returns CadastrarDigital's own result; an exception inside it surfaces unwrapped
                // through Util.Chamar.
                return (bool)Util.Chamar(f, "CadastrarDigital");
            }
        }

        /// <summary>
        /// Reloads the list with CarregaBD and returns the bound DataTable, so each call shows the
        /// database as it is now.
        /// </summary>
        static DataTable Grade(frmPrincipal principal)
        {
            Util.Chamar(principal, "CarregaBD");
            return (DataTable)Util.Campo<DataGridView>(principal, "gdvDigitais").DataSource;
        }

        [Fact]
        public void CadastraListaComContagemEExcluiCartao()
        {
            LimparBanco();
            Assert.True(Cadastrar("111", Dedo(1)));
            Assert.True(Cadastrar("111", Dedo(2)));
            Assert.True(Cadastrar("222", Dedo(3)));

            using (Mensagens mensagens = new Mensagens())
            using (frmPrincipal principal = new frmPrincipal())
            {
                principal.Show();
                DataTable grade = Grade(principal);
                // Three enrolments for two cards must appear as one row per card with its finger
                // count; the rows are sorted because the grid's order is not part of the check.
                Assert.Equal(new[] { "111:2", "222:1" }, grade.Rows.Cast<DataRow>().Select(r => r["Cartao"] + ":" + r["Digitais"]).OrderBy(t => t));

                DataGridView gdv = Util.Campo<DataGridView>(principal, "gdvDigitais");
                // Waits, pumping messages, until the grid has rows, then makes card 111's row the
                // current cell for the delete button.
                Util.Aguardar(() => gdv.Rows.Count > 0);
                int linha = gdv.Rows.Cast<DataGridViewRow>().First(r => r.Cells[0].Value.ToString() == "111").Index;
                gdv.CurrentCell = gdv[0, linha];

                // Answering No to the confirmation must leave both cards in place.
                mensagens.Resposta = DialogResult.No;
                Util.Chamar(principal, "btnExcluir_Click", null, EventArgs.Empty);
                Assert.Equal(2, Grade(principal).Rows.Count);

                mensagens.Resposta = DialogResult.Yes;
                Util.Chamar(principal, "btnExcluir_Click", null, EventArgs.Empty);
                Assert.Equal(new[] { "222:1" }, Grade(principal).Rows.Cast<DataRow>().Select(r => r["Cartao"] + ":" + r["Digitais"]));
                // Both clicks must have asked for confirmation, one message each.
                Assert.Equal(2, mensagens.Textos.Count(t => t.StartsWith("Deseja excluir")));
            }
        }

        [Fact]
        public void CadastroRecusaCartaoInvalidoEFalhaDeCaptura()
        {
            LimparBanco();
            using (Mensagens mensagens = new Mensagens())
            {
                // A card with a letter is refused, and a finger file that was never written makes
                // the capture fail. Only the first case may show the digits message, and neither
                // may leave a row behind.
                Assert.False(Cadastrar("12a", Dedo(1)));
                Assert.False(Cadastrar("333", Path.Combine(pasta, "sem-dedo.bin")));
                Assert.Equal(1, mensagens.Textos.Count(t => t.Contains("somente dígitos")));
                Assert.Contains(mensagens.Textos, t => t.StartsWith("Não foi possível capturar"));
            }
            using (frmPrincipal principal = new frmPrincipal())
                Assert.Equal(0, Grade(principal).Rows.Count);
        }

        [Fact]
        public void ReconhecimentoIdentificaDigitalCadastradaEExportaTemplate()
        {
            LimparBanco();
            string conhecido = Dedo(5);
            Assert.True(Cadastrar("4321", Dedo(4)));
            Assert.True(Cadastrar("4321", conhecido));

            using (Mensagens mensagens = new Mensagens())
            using (FReconhecimentoDigital reconhecimento = new FReconhecimentoDigital())
            {
                reconhecimento.Show();
                Assert.False(Util.Campo<ComboBox>(reconhecimento, "comboDevice").Visible);

                List<string> linhas = new List<string>();
                // Records every text edtLinha1 takes, trimmed, so the result line is still found
                // if Enroll writes other texts after it.
                Util.Campo<TextBox>(reconhecimento, "edtLinha1").TextChanged += (s, e) => linhas.Add(((TextBox)s).Text.Trim());
                Environment.SetEnvironmentVariable("UCBIOBSP_DEDO", conhecido);
                Util.Chamar(reconhecimento, "Enroll");
                Assert.Contains("USUARIO 4321", linhas);
                Environment.SetEnvironmentVariable("UCBIOBSP_DEDO", Dedo(6));
                Util.Chamar(reconhecimento, "Enroll");
                // A finger never enrolled (seed 6) must give the no-user line.
                Assert.Contains("USUARIO NAO", linhas);

                string exportado = Path.Combine("c:", "TesteConversao.sifbr");
                // Deletes the old export first, so a file left by an earlier run cannot pass the
                // comparison.
                File.Delete(exportado);
                Environment.SetEnvironmentVariable("UCBIOBSP_DEDO", conhecido);
                Util.Chamar(reconhecimento, "btnLocalizar_Click", null, EventArgs.Empty);
                // The exported template must match the captured finger file byte for byte.
                Assert.Equal(File.ReadAllBytes(conhecido), File.ReadAllBytes(exportado));
                Assert.Contains("Sucessos!!!", mensagens.Textos);
            }
        }
    }
}
