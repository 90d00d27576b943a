/*
 * Fills the reader SDK's in-memory fast-search index with every text-encoded fingerprint in
 * CadastroDigitais, then lists the attached readers and opens one. The button captures a finger
 * with no SDK window, converts it to a 400-byte template and writes it to a file, showing progress
 * on two 16-character text lines. One UCBioAPI instance is shared by the Export and FastSearch
 * helpers built on it in the constructor, so it must be set up before them. m_OpenedDeviceID
 * tracks the reader to close before the next one is opened.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Windows.Forms;
using UNIONCOMM.SDK.UCBioBSP;

namespace GerenciadorDigitais
{
    public partial class FReconhecimentoDigital : Form
    {
        #region Attributes
        /// <summary>
        /// Passed as IsWideChar for every text FIR loaded from the database, so it must match how
        /// the stored text was encoded.
        /// </summary>
        private bool wideChar = true;
        GerenciadorDigitaisUtil grdUtil = new GerenciadorDigitaisUtil();
        UCBioAPI m_UCBioAPI;
        UCBioAPI.Export exportFIR;
        /// <summary>
        /// In-memory search index keyed by the table's integer code. It is filled once on load and
        /// never reloaded while the form is open.
        /// </summary>
        UCBioAPI.FastSearch fast;
        /// <summary>
        /// Starts at 0 and is replaced by each device selection. The next selection closes this ID
        /// before opening the new one.
        /// </summary>
        short m_OpenedDeviceID;
        /// <summary>
        /// Filled by EnumerateDevice. Combo item i+1 corresponds to entry i, because item 0 is the
        /// Auto_Detect entry.
        /// </summary>
        UCBioAPI.Type.DEVICE_INFO_EX[] m_DeviceInfoEx;
        /// <summary>
        /// Holds the handle from the latest capture in ExportData. It is overwritten on every
        /// capture.
        /// </summary>
        UCBioAPI.Type.HFIR m_hEnrolledFIR;
        /// <summary>
        /// Receives the per-add info from AddFIR. It is overwritten on each row, so only the last
        /// row's info remains.
        /// </summary>
        UCBioAPI.FastSearch.FP_INFO[] sampleInfo;
        #endregion
        public FReconhecimentoDigital()
        {
            InitializeComponent();

            m_UCBioAPI = new UCBioAPI();
            UCBioAPI.Type.INIT_INFO_0 initInfo = new UCBioAPI.Type.INIT_INFO_0();
            // SetInitInfo is applied before the Export and FastSearch helpers are constructed on
            // the same instance. ExportData applies the same setting again before each capture.
            initInfo.TemplateFormat = 1;
            m_UCBioAPI.SetInitInfo(initInfo);
            exportFIR = new UCBioAPI.Export(m_UCBioAPI);
            fast = new UCBioAPI.FastSearch(m_UCBioAPI);
            m_OpenedDeviceID = 0;
            m_hEnrolledFIR = null;
        }

        #region Métodos Privados
        private void comboDevice_SelectedIndexChanged(object sender, EventArgs e)
        {

            short nDeviceID = 0xFF;

            // Index 0 is Auto_Detect and maps to 0xFF. Other entries pack NameID in the low byte
            // and Instance in the next byte: NameID 2 with Instance 1 gives 2 + (1 << 8) = 258.
            if (comboDevice.SelectedIndex > 0)
                nDeviceID = (short)(m_DeviceInfoEx[comboDevice.SelectedIndex - 1].NameID + (m_DeviceInfoEx[comboDevice.SelectedIndex - 1].Instance << 8));
            else
                nDeviceID = 0xFF;

            // Releases the previously opened reader so that only one stays open. On the first call
            // this is the initial ID 0.
            m_UCBioAPI.CloseDevice(m_OpenedDeviceID);
            m_OpenedDeviceID = 0;
            uint nRet = m_UCBioAPI.OpenDevice(nDeviceID);
            if (nRet == (uint)UCBioAPI.Error.NONE)
                m_OpenedDeviceID = nDeviceID;
        }

        private void GetVersionLeitor()
        {
            UCBioAPI.Type.VERSION sVersion = new UCBioAPI.Type.VERSION();
            m_UCBioAPI.GetVersion(out sVersion);

            // EnumerateDevice
            uint nDeviceCount;
            short[] NameList;

            uint nRet = m_UCBioAPI.EnumerateDevice(out nDeviceCount, out NameList, out m_DeviceInfoEx);

            // Auto_Detect always occupies index 0, so Items.Count is one more than the number of
            // readers found.
            comboDevice.Items.Add("Auto_Detect");
            for (int i = 0; i < nDeviceCount; i++)
            {
                comboDevice.Items.Add(String.Format("{0} - {1}", m_DeviceInfoEx[i].Name, m_DeviceInfoEx[i].Description));
            }

            // A count of 2 means exactly one reader was found. It is selected directly and the
            // chooser and its label are hidden; otherwise Auto_Detect is selected and the chooser
            // stays visible.
            if (comboDevice.Items.Count == 2)
            {
                comboDevice.SelectedIndex = 1;
                comboDevice.Visible = false;
                lblDevice.Visible = false;
            }
            else
            {
                comboDevice.SelectedIndex = 0;
                comboDevice.Visible = true;
                lblDevice.Visible = true;
            }
            // The designer wires no SelectedIndexChanged handler to comboDevice, so this direct
            // call is what opens the chosen device. Changing the selection later opens nothing
            // new.
            comboDevice_SelectedIndexChanged("", new EventArgs());
        }

        //Carrega as digitais no matcher
        private void CarregaBD()
        {
            OleDbConnection lcConexao = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;" + grdUtil.RetornaStringConexao());
            OleDbCommand lcComando = new OleDbCommand("select * from CadastroDigitais", lcConexao);
            UCBioAPI.Type.FIR_TEXTENCODE fir = new UCBioAPI.Type.FIR_TEXTENCODE();

            try
            {
                lcConexao.Open();
                lcComando.CommandType = CommandType.Text;

                OleDbDataReader leitor = lcComando.ExecuteReader();
                // Column 0 must be the integer code used as the index ID, and column 1 must be the
                // text-encoded FIR. The query selects all columns, so it depends on the table's
                // column order.
                while (leitor.Read())
                {
                    fir.IsWideChar = wideChar;
                    fir.TextFIR = leitor.GetString(1);

                    uint ret = fast.AddFIR(fir, (uint)leitor.GetInt32(0), out sampleInfo);
                    // A failed add shows a message for that row only, and the loop continues with
                    // the remaining rows.
                    if (ret != (uint)UCBioAPI.Error.NONE)
                        MessageBox.Show("Usuário já existente");
                }

                leitor.Close();
            }
            catch (OleDbException erro)
            {
                // Only OLE DB errors are caught, and only the first error in the collection is
                // shown.
                MessageBox.Show(String.Format("Error: {0}", erro.Errors[0].Message));
            }
            finally
            {
                lcConexao.Close();
            }
        }

        private int RetornaNumCartao(int codigoUsuario)
        {
            OleDbConnection lcConexao = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;" + grdUtil.RetornaStringConexao());
            OleDbCommand lcComando = new OleDbCommand("select NumCartao from CadastroDigitais where Código = " + codigoUsuario, lcConexao);
            try
            {
                lcConexao.Open();
                lcComando.CommandType = CommandType.Text;

                OleDbDataReader leitor = lcComando.ExecuteReader();
                try
                {
                    while (leitor.Read())
                    {
                        return leitor.GetInt32(0);
                    }
                    return 0;
                }
                finally
                {
                    leitor.Close();
                    lcConexao.Close();
                }
            }
            catch (OleDbException erro)
            {
                MessageBox.Show(String.Format("Error: {0}", erro.Errors[0].Message));
                return 0;
            }
        }

        private uint CapturaTemplate(out UCBioAPI.Type.HFIR hNewFIR, int timeOut, ref UCBioAPI.Type.WINDOW_OPTION winOption)
        {
            // Blocks until the SDK returns. The caller passes -1 as the timeout and an invisible
            // window style, so no SDK capture dialog appears.
            return m_UCBioAPI.Capture(out hNewFIR, timeOut, winOption);
        }

        private uint WINDOWCALLBACK(ref UCBioAPI.FastSearch.CALLBACK_PARAM_0 pParam0, IntPtr pUserParam)
        {
            return (uint)UCBioAPI.Error.NONE;

        }

        private void Enroll()
        {
            UCBioAPI.Type.FIR_PAYLOAD payload = new UCBioAPI.Type.FIR_PAYLOAD();
            try
            {
                UCBioAPI.Type.HFIR hNewFIR;
                UCBioAPI.Type.WINDOW_OPTION winOption = new UCBioAPI.Type.WINDOW_OPTION();
                winOption.WindowStyle = (uint)UCBioAPI.Type.WINDOW_STYLE.INVISIBLE;

                edtLinha1.Text = " COLOQUE O DEDO ";
                edtLinha2.Text = "    NO SENSOR   ";

                Application.DoEvents();

                uint ret = CapturaTemplate(out hNewFIR, -1, ref winOption);

                if (ret == (uint)UCBioAPI.Error.NONE)
                {
                    m_hEnrolledFIR = hNewFIR;

                    UCBioAPI.Type.FIR_TEXTENCODE textFIR = new UCBioAPI.Type.FIR_TEXTENCODE();
                    UCBioAPI.FastSearch.FP_INFO identifyInfo = new UCBioAPI.FastSearch.FP_INFO();
                    UCBioAPI.FastSearch.CALLBACK_INFO_0 callback_info = new UCBioAPI.FastSearch.CALLBACK_INFO_0();
                    callback_info.CallBackFunction = new UCBioAPI.FastSearch.FASTSEARCH_CALLBACK(WINDOWCALLBACK);

                    m_UCBioAPI.GetTextFIRFromHandle(hNewFIR, out textFIR, wideChar);

                    ret = fast.Identify(m_hEnrolledFIR, 5, out identifyInfo, callback_info);

                    if (ret == (uint)UCBioAPI.Error.NONE)
                    {
                        edtLinha1.Text = String.Format("   USUARIO {0}   ", RetornaNumCartao((int)identifyInfo.ID));
                        edtLinha2.Text = "   LOCALIZADO    ";
                    }
                    else
                    {
                        edtLinha1.Text = "  USUARIO NAO   ";
                        edtLinha2.Text = "  LOCALIZADO    ";
                    }
                }
                else
                {
                    edtLinha1.Text = " FALHA NA CAPTURA";
                    edtLinha2.Text = " TENTE NOVAMENTE ";
                }
                Application.DoEvents();
                System.Threading.Thread.Sleep(4000);
                edtLinha1.Text = "   AGUARDANDO   ";
                edtLinha2.Text = "   VERICIACAO   ";
            }
            catch (Exception erro)
            {
                MessageBox.Show(erro.Message);
            }
        }
        #endregion
        #region Eventos
        private void FReconhecimentoDigital_Load(object sender, EventArgs e)
        {
            edtLinha1.Text = "   AGUARDANDO   ";
            edtLinha2.Text = "   VERICIACAO   ";
            // Loads the index before the reader is enumerated and opened.
            CarregaBD();
            GetVersionLeitor();
        }
        #endregion

        private void ExportData()
        {
            UCBioAPI.Export.EXPORT_DATA exportData = new UCBioAPI.Export.EXPORT_DATA();

            UCBioAPI.Type.WINDOW_OPTION winOption = new UCBioAPI.Type.WINDOW_OPTION();
            winOption.WindowStyle = (uint)UCBioAPI.Type.WINDOW_STYLE.INVISIBLE;

            edtLinha1.Text = " COLOQUE O DEDO ";
            edtLinha2.Text = "    NO SENSOR   ";

            // Repaints the prompt before Capture blocks the UI thread. Without this, the text
            // would not appear until the capture finished.
            Application.DoEvents();

            UCBioAPI.Type.INIT_INFO_0 initInfo = new UCBioAPI.Type.INIT_INFO_0();
            initInfo.TemplateFormat = 1;
            m_UCBioAPI.SetInitInfo(initInfo);

            uint ret = CapturaTemplate(out m_hEnrolledFIR, -1, ref winOption);

            if (ret != (uint)UCBioAPI.Error.NONE)
                MessageBox.Show("Não capturou.");
            else
            {
                // Converts only after a successful capture, because m_hEnrolledFIR is not valid
                // when Capture fails.
                ret = exportFIR.FIRToTemplate(m_hEnrolledFIR, out exportData, UCBioAPI.Type.TEMPLATE_TYPE.SIZE400);
                if (ret != (uint)UCBioAPI.Error.NONE)
                    MessageBox.Show("Não Convertido");
                else
                {
                    byte[] template = new byte[400];
                    // Copies only the first template of the first finger. Array.CopyTo throws if
                    // that data is longer than the 400-byte buffer.
                    exportData.FingerInfo[0].Template[0].Data.CopyTo(template, 0);

                    // FileMode.Create overwrites any existing file at this path on every
                    // successful export.
                    System.IO.FileStream arq = new System.IO.FileStream(@"c:\TesteConversao.sifbr",System.IO.FileMode.Create,System.IO.FileAccess.Write);
                    grdUtil.GravarArquivo(arq, template);
                    arq.Close();
                    MessageBox.Show("Sucessos!!!");
                }
            }
        }

        private void btnLocalizar_Click(object sender, EventArgs e)
        {
            // The button is disabled while ExportData runs, so clicks processed by its DoEvents
            // call cannot start a second capture. The finally block re-enables it even if an
            // exception escapes.
            btnLocalizar.Enabled = false;
            try
            {
                ExportData();
            }
            finally
            {
                btnLocalizar.Enabled = true;
            }
        }
    }
}
