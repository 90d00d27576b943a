/*
 * Turns a slash-separated status reply and the sender's endpoint into readable device fields. The
 * constructor does all the parsing: part 1 is the port, the characters of part 2 carry IP,
 * connection and mode flags, and parts 4 and 5 form the equipment number. Afterwards only
 * ModoOperacao and MacAddress can change.
 */
#region using

using System;
using System.Net;

#endregion

namespace Brarerix.Net
{
    public class TibboInfo
    {
        private string ip;
        private int porta;
        private string numeroEquipamento;
        private string statusIP;
        private string statusConexao;
        private string modoOperacao;
        private string macAddress;

        /// <summary>
        /// Needs at least six parts and a part 2 of at least five characters, or an
        /// IndexOutOfRangeException is thrown; part 1 must parse as Int32. Example:
        /// "a/1001/N*xIC/b/12/34" gives port 1001, DHCP ativo, Aberta, equipment 1234 and Normal.
        /// </summary>
        public TibboInfo(IPEndPoint remoteEndPoint, string pacote)
        {
            string[] pacoteSeparado;

            pacoteSeparado = pacote.Split('/');
            // The IP comes from the socket's remote endpoint, not from the packet text.
            this.ip = remoteEndPoint.Address.ToString();
            this.porta = Convert.ToInt32(pacoteSeparado[1]);

            switch (pacoteSeparado[2][3])
            {
                case 'I':
                    this.statusIP = "DHCP ativo";
                    break;
                case 'M':
                    this.statusIP = "IP fixo";
                    break;
                default:
                    this.statusIP = "Não obtido";
                    break;
            }

            if (pacoteSeparado[2][4] == 'C')
            {
                this.statusConexao = "Aberta";
            }
            else
            {
                this.statusConexao = "Fechada";
            }

            // String concatenation, not addition: "12" and "34" give "1234".
            this.numeroEquipamento = pacoteSeparado[4] + pacoteSeparado[5];

            // An 'E' at position 2 overrides the other mode flags; only without it do positions 1
            // and 0 choose between normal, update and configuration modes.
            if (pacoteSeparado[2][2] == 'E')
            {
                this.modoOperacao = "Modo de Erro";
            }
            else if (pacoteSeparado[2][1] == '*')
            {
                if (pacoteSeparado[2][0] == 'N')
                {
                    this.modoOperacao = "Normal";
                }
                else
                {
                    this.modoOperacao = "Modo de Atualização";
                }
            }
            else
            {
                this.modoOperacao = "Modo de Configuração";
            }
        }//Fim construtor TibboInfo

        public string IP
        {
            get
            {
                return this.ip;
            }
        }//Fim IP

        public int Porta
        {
            get
            {
                return this.porta;
            }
        }//Fim Porta

        public string NumeroEquipamento
        {
            get
            {
                return this.numeroEquipamento;
            }
        }//Fim NumeroEquipamento

        public string StatusIP
        {
            get
            {
                return this.statusIP;
            }
        }//Fim StatusIP

        public string StatusConexao
        {
            get
            {
                return this.statusConexao;
            }
        }

        public string ModoOperacao
        {
            get
            {
                return this.modoOperacao;
            }
            set
            {
                this.modoOperacao = value;
            }
        }

        /// <summary>
        /// The constructor never sets this, so it stays null until assigned.
        /// </summary>
        public string MacAddress
        {
            get
            {
                return this.macAddress;
            }
            set
            {
                this.macAddress = value;
            }
        }
    }//Fim Class TibboInfo
}
