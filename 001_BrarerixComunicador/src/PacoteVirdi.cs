/*
 * Stores one packet's fields as plain get/set properties with no validation on assignment. The
 * constructor calls Limpar, so a new instance starts with every numeric field at zero and Dados
 * null, and Limpar can be called again to reuse an instance.
 */
namespace Brarerix.Comunicador
{
    /// <summary>
    /// Mutable holder for one Virdi reader packet; it does no checksum calculation or length
    /// checking itself, so callers must keep ExDatalen, ExCheckSum and Dados consistent.
    /// </summary>
    class PacoteVirdi
    {
        private byte comando;
        private int wparametro;
        private int param1;
        private int param2;
        private int exDatalen;
        private int erroCode;
        private byte checkSum;
        private byte exCheckSum;
        /// <summary>
        /// Null until assigned and again after Limpar, so readers must check for null before using
        /// its length.
        /// </summary>
        private byte[] dados;

        internal byte Comando
        {
            get { return comando; }
            set { comando = value; }
        }

        internal int Wparametro
        {
            get { return wparametro; }
            set { wparametro = value; }
        }

        internal int Param1
        {
            get { return param1; }
            set { param1 = value; }
        }

        internal int Param2
        {
            get { return param2; }
            set { param2 = value; }
        }

        internal int ExDatalen
        {
            get { return exDatalen; }
            set { exDatalen = value; }
        }

        internal int ErroCode
        {
            get { return erroCode; }
            set { erroCode = value; }
        }

        internal byte CheckSum
        {
            get { return checkSum; }
            set { checkSum = value; }
        }

        internal byte ExCheckSum
        {
            get { return exCheckSum; }
            set { exCheckSum = value; }
        }

        internal byte[] Dados
        {
            // Returns the stored array reference itself, so a caller writing into it changes this
            // packet's data.
            get { return dados; }
            set { dados = value; }
        }

        public PacoteVirdi()
        {
            Limpar();
        }

        internal void Limpar()
        {
            comando = 0;
            wparametro = 0;
            param1 = 0;
            param2 = 0;
            exDatalen = 0;
            erroCode = 0;
            checkSum = 0;
            exCheckSum = 0;
            // Only drops the reference; the previous array is not zeroed, so anyone still holding
            // it keeps its bytes.
            dados = null;
        }
    }
}
