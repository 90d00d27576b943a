/*
 * Identifies a fingerprint against the templates stored in a Jet OLE DB database and turns the
 * match into a card number. The constructor builds the SDK objects. InicializaRRD then starts the
 * fast-search engine and loads every CadastroDigitais row into it, and IdentificarTemplate refuses
 * calls until that load succeeds. A successful search looks up NumCartao through the same
 * OleDbConnection the load created. The public methods return 0 on success and nonzero on failure.
 */
using UNIONCOMM.SDK.UCBioBSP;
using System.Data.OleDb;
using System.Windows.Forms;

namespace Teste_Comunicador
{

    /// <summary>
    /// Holds one fast-search engine loaded from the CadastroDigitais table; IdentificarTemplate
    /// refuses work until InicializaRRD has fully succeeded.
    /// </summary>
    public class ReconhecimentoRemoto {

        UCBioAPI m_UCBioAPI;
        UCBioAPI.Export exportFIR;
        UCBioAPI.FastSearch fastSearch;
        UCBioAPI.Type.HFIR m_hEnrolledFIR = null; //FIR handle
        OleDbConnection connection;
        private bool inicializado = false;
        private string caminhoBD = "";
        /// <summary>
        /// Fixed 400-byte buffer reused for every call; a longer incoming template makes CopyTo
        /// throw, and a shorter one is padded with zeros.
        /// </summary>
        private byte[] templateArray = new byte[400];

        public ReconhecimentoRemoto() {
            m_UCBioAPI = new UCBioAPI();
            exportFIR = new UCBioAPI.Export(m_UCBioAPI);
            fastSearch = new UCBioAPI.FastSearch(m_UCBioAPI);
        }

        /// <summary>
        /// Runs on the finalizer thread. The engine is terminated here only when InicializaRRD
        /// completed, because a failed load has already terminated it.
        /// </summary>
        ~ReconhecimentoRemoto() { //destrutor
            if (inicializado) {
                fastSearch.TerminateEngine();
            }
        }

        
        /// <summary>
        /// Returns the SDK error code when InitEngine fails, 1 when loading the templates fails,
        /// and 0 on success.
        /// </summary>
        public int InicializaRRD(string caminhoBD) {

            uint Ret = fastSearch.InitEngine();

            if (Ret != (uint)UCBioAPI.Error.NONE) {
                return (int)Ret;
            }
            this.caminhoBD = caminhoBD;
            if (LoadBDTemplatesToListSearch(caminhoBD) != 0)
            {
                // Undoes InitEngine, so a failed load leaves the engine stopped and inicializado
                // false.
                fastSearch.TerminateEngine();
                return 1;
            }
            inicializado = true;
            return 0;
        }

        private int LoadBDTemplatesToListSearch(string caminhoBD) {


            // The path is concatenated into a Jet OLE DB connection string. This connection object
            // is kept in a field and reused later by RetornaNumCartao.
            connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + caminhoBD);
            OleDbCommand command = new OleDbCommand("select * from CadastroDigitais", connection);
            try {
                connection.Open();
                command.CommandType = System.Data.CommandType.Text;
                OleDbDataReader reader = command.ExecuteReader();
                UCBioAPI.Type.FIR_TEXTENCODE TextFIR = new UCBioAPI.Type.FIR_TEXTENCODE();

                // Empties the engine first, so a repeated load does not keep templates from the
                // previous one.
                fastSearch.ClearDB(); //começa limpando a lista

                while (reader.Read()) {           

                    TextFIR.IsWideChar = true;
                    // Column 1 is read as the text-encoded FIR and column 0 as its integer ID, so
                    // the table's column order matters.
                    TextFIR.TextFIR = reader.GetString(1);

                    UCBioAPI.FastSearch.FP_INFO[] FPInfo;
                    uint Ret = fastSearch.AddFIR(TextFIR, (uint)reader.GetInt32(0), out FPInfo);
                    if (Ret != (uint)UCBioAPI.Error.NONE) {
                        // Returning here skips reader.Close; the finally below closes the
                        // connection.
                        return 1;
                    }
                }
                reader.Close();
            }
            catch (OleDbException e) {
                MessageBox.Show(e.Message);
                return 1;
            }
            finally {
                // Closes the connection on every path, leaving it closed for RetornaNumCartao to
                // reopen.
                connection.Close();
            }
            return 0;
        }

        /// <summary>
        /// Maps a matched user code to its card number; returns 0 when no row matches or on a
        /// database error, which IdentificarTemplate reports as no match.
        /// </summary>
        private int RetornaNumCartao(int codigoUsuario, string caminhoBD) {
 
            // Needs the connection field to exist. That holds because IdentificarTemplate calls
            // this method only after InicializaRRD succeeded.
            OleDbCommand command = connection.CreateCommand();
            command.CommandText = "select NumCartao from CadastroDigitais where Código = ?";
            command.Parameters.Add("Código", OleDbType.Integer).Value = codigoUsuario;
            try
            {
                connection.Open();
                command.CommandType = System.Data.CommandType.Text;
                OleDbDataReader reader = command.ExecuteReader();
                try
                {
                    while (reader.Read())
                    {
                        // Returns the card from the first matching row; the finally blocks still
                        // close the reader and then the connection.
                        return reader.GetInt32(0);
                    }
                }
                finally
                {
                    reader.Close();
                }
            }
            catch (OleDbException e)
            {
                MessageBox.Show(string.Format("Error: {0}", e.Errors[0].Message));
                return 0;
            }
            finally
            {
                connection.Close();
            }
            return 0;
        }
        /// <summary>
        /// Returns NONE for every progress callback and ignores its arguments.
        /// </summary>
        private uint WINDOWCALLBACK(ref UCBioAPI.FastSearch.CALLBACK_PARAM_0 pParam0, System.IntPtr pUserParam) {
            return (uint)UCBioAPI.Error.NONE;
        }

        public int IdentificarTemplate(byte[] template, out int idUsuario) {
            idUsuario = 0;

            if (!inicializado)
                return 1;

            try {
                uint ret;
                UCBioAPI.FastSearch.FP_INFO FPInfo = new UCBioAPI.FastSearch.FP_INFO();

                // Zeroes the shared buffer so that bytes from a longer earlier template do not
                // survive into a shorter one.
                System.Array.Clear(templateArray, 0, templateArray.Length);
                // A null template, or one longer than 400 bytes, throws here; the catch below
                // reports it as failure 1.
                template.CopyTo(templateArray, 0);

                ret = exportFIR.TemplateToFIR(templateArray,
                    UCBioAPI.Type.TEMPLATE_TYPE.SUPREMA,
                    UCBioAPI.Type.FIR_PURPOSE.IDENTIFY,
                    out m_hEnrolledFIR);		//Convert Suprema template to FIR

                if (ret != (uint)UCBioAPI.Error.NONE) {
                    return 1;
                }

                UCBioAPI.FastSearch.CALLBACK_INFO_0 cbInfo = new UCBioAPI.FastSearch.CALLBACK_INFO_0();
                cbInfo.CallBackFunction = new UCBioAPI.FastSearch.FASTSEARCH_CALLBACK(WINDOWCALLBACK);

                //Try to identify
                ret = fastSearch.Identify(m_hEnrolledFIR, 5, out FPInfo, cbInfo);
                // FPInfo.ID is the ID added from column 0 at load time, and RetornaNumCartao
                // matches it against Código.
                if (ret == (uint)UCBioAPI.Error.NONE)
                {
                    idUsuario = RetornaNumCartao((int)FPInfo.ID, caminhoBD);
                    // Card 0 means the card lookup found no row or failed.
                    return idUsuario != 0 ? 0 : 1;
                }
                return 1;
            }
            catch (System.Exception e) {
                MessageBox.Show(e.Message);
                return 1;
            }
        }
    }
}
