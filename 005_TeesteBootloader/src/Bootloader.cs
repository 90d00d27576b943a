using System;
using System.Linq;

namespace TeesteBootloader
{
    /// <summary>
    /// <para>Gerencia o processo de gravação de firmware no PIC</para>
    /// </summary>
    internal class Bootloader
    {
        /// <summary>
        /// Canal de comunicação
        /// </summary>
        private readonly CanalComunicacao canalCom;
        
        /// <summary>
        /// Propriedades do dispositivo
        /// </summary>
        private PropBootloader propriedades;

        /// <summary>
        /// Ocorre quando o Status do objeto é alterado
        /// </summary>
        public event MsgStatusDelegate OnStatus;

        /// <summary>
        /// Ocorre quando o progresso do processo de atualização é alterado
        /// </summary>
        public event ProgressoDelegate OnProgresso;

        /// <summary>
        /// Obtém as propriedades capturadas do dispositivo através do comando ReadVersion.
        /// </summary>
        public PropBootloader Propriedades
        {
            get { return this.propriedades; }
        }

        /// <summary>
        /// Construtor: Bootloader: Inicializa uma nova instância da classe <see cref="Bootloader" />.
        /// </summary>
        /// <param name="canalCom">Canal de comunicação</param>
        public Bootloader(CanalComunicacao canalCom)
        {
            this.canalCom = canalCom;
        }

        /// <summary>
        /// Executa a rotina de conexão
        /// </summary>
        public void ConectarPIC()
        {
            this.canalCom.Conectar();
        }

        /// <summary>
        /// Executa a rotina de desconexão
        /// </summary>
        public void DesconectarPIC()
        {
            this.canalCom.Desconectar();
        }
        
        /// <summary>
        /// Executa o comando EraseFlash
        /// </summary>
        /// <returns>Retorno do comando EraseFlash</returns>
        public RetornoBootloader ApagarFlash()
        {
            RetornoBootloader retorno = RetornoBootloader.Sucesso;
            byte[] pacoteEnvio = new byte[4];

            //Bytes: {Nr Paginas esquerda(byte menos significativo), Nr paginas direita, Endereço pagina menos significativo, Endereço página mais significativo}
            pacoteEnvio[0] = this.propriedades.PagErase;

            retorno = this.canalCom.EnviarPacoteSincrono(ProtocoloBootloader.BOOT_CMD_APAGA_FLASH, pacoteEnvio, null, 30000);
            if (retorno != RetornoBootloader.Sucesso)
            {
                return retorno;
            }

            return RetornoBootloader.Sucesso;
        }

        /// <summary>
        /// Executa o comando ProgramFlash
        /// </summary>
        /// <param name="endereco">Struct com a instrução dos endereços do bloco a ser gravado.</param>
        /// <param name="bloco">bloco de dados a ser gravado na flash do microcontrolador.</param>
        /// <returns>Retorno do comando ProgramFlash</returns>
        public RetornoBootloader GravarBloco(EnderecamentoMCUPic endereco, byte[] bloco)
        {
            RetornoBootloader retorno = RetornoBootloader.Sucesso;
            byte[] recPacket;

            //Comando ProgramFlash
            byte[] pacoteEnvio = new byte[4];
            pacoteEnvio[0] = 0x01; //NOFLAC
            pacoteEnvio[1] = endereco.LSWl; //Endereco Lsb (12 à 19) (Low Significant Word, Low part)
            pacoteEnvio[2] = endereco.LSWh; //Endereco LSb (4 à 11) (Low Significant Word, High part)
            pacoteEnvio[3] = endereco.MSWl; //Endereco MSb/Padding (0 à 3)(Most Significant Word, Low part)

            retorno = this.canalCom.EnviarPacoteSincrono(ProtocoloBootloader.BOOT_CMD_ESCREVE_FLASH, pacoteEnvio, bloco, 3);

            if (retorno != RetornoBootloader.Sucesso)
            {
                return retorno;
            }

            //Comando ReadConfigVerify
            pacoteEnvio = new byte[4];
            pacoteEnvio[0] = 0x40; //NOFLAC
            pacoteEnvio[1] = endereco.LSWl; //Endereco Lsb (12 à 19) (Low Significant Word, Low part)
            pacoteEnvio[2] = endereco.LSWh; //Endereco LSb (4 à 11) (Low Significant Word, High part)
            pacoteEnvio[3] = endereco.MSWl; //Endereco MSb/Padding (0 à 3)(Most Significant Word, Low part)

            retorno = this.canalCom.EnviarPacoteSincrono(ProtocoloBootloader.BOOT_CMD_LE_FLASH, pacoteEnvio, null, 3);

            if (retorno != RetornoBootloader.Sucesso)
            {
                return retorno;
            }

            //Verifica se a informação recebida está igual ao bloco enviado
            recPacket = new byte[this.canalCom.PacoteRecebido.Length - 4];
            Array.Copy(this.canalCom.PacoteRecebido, 4, recPacket, 0, recPacket.Length);

            if (!recPacket.SequenceEqual(bloco))
            {
                return RetornoBootloader.FalhaVerificacao;
            }

            return RetornoBootloader.Sucesso;
        }

        /// <summary>
        /// Executa o comando EndProgramSpecificFlash
        /// </summary>
        /// <returns>Retorno do comando EndProgramSpecificFlash</returns>
        private RetornoBootloader ConfirmaGravacao()
        {

            RetornoBootloader retorno = this.canalCom.EnviarPacoteSincrono(ProtocoloBootloader.BOOT_CMD_VALIDA_FLASH, null, null, 3);
            if (retorno != RetornoBootloader.Sucesso)
            {
                return retorno;
            }

            return RetornoBootloader.Sucesso;
        }

        /// <summary>
        /// Executa o comando ResetDevice
        /// </summary>
        private void ReiniciarDispositivo()
        {
            byte[] pacoteEnvio = new byte[1];
            this.canalCom.EnviarPacoteAssincrono(ProtocoloBootloader.BOOT_CMD_REINICIA, pacoteEnvio, null);
        }

        /// <summary>
        /// Executa o comando ReadVersion e atualiza o campo de propriedades do PIC
        /// </summary>
        public RetornoBootloader ObterPropriedades()
        {
            RetornoBootloader retorno;

            //// Le a versão do Bootloader ////
            retorno = this.canalCom.EnviarPacoteSincrono(ProtocoloBootloader.BOOT_CMD_VERSAO, new byte[] {2}, null, 3);

            if (retorno != RetornoBootloader.Sucesso)
            {
                return retorno;
            }

            //Atualiza a versão
            this.propriedades.VersaoH = this.canalCom.PacoteRecebido[1];
            this.propriedades.VersaoL = this.canalCom.PacoteRecebido[2];


            //// Le o ID do dispositivo PIC ////
            byte[] pacoteEnvio = new byte[4];
            //Bytes: {Configuração 0x01, NotUsed, NotUsed, Endereço}
            pacoteEnvio[0] = 0x01;
            pacoteEnvio[3] = 0xFF;

            retorno = this.canalCom.EnviarPacoteSincrono(ProtocoloBootloader.BOOT_CMD_LE_FLASH, pacoteEnvio, null, 3);

            if (retorno != RetornoBootloader.Sucesso)
            {
                return retorno;
            }

            DeviceIdDic modelosPIC = new DeviceIdDic();
            this.propriedades.DeviceID = modelosPIC.ObterNomeDispositivo(this.canalCom.PacoteRecebido[4]);
            this.propriedades.PagErase = modelosPIC.ObterPaginasExclusao(this.canalCom.PacoteRecebido[4]);

            return RetornoBootloader.Sucesso;
        }

        /// <summary>
        /// Executa a rotina de gravação do firmware
        /// </summary>
        /// <param name="nomeArquivoHex">Nome do arquivo (hex) a ser gravado</param>
        /// <returns>Retorno do comando ProgramFlash</returns>
        public RetornoBootloader GravarFirmware(string nomeArquivoHex)
        {
            MemoriaFlashPIC flashPIC = new MemoriaFlashPIC();
            RetornoBootloader retorno = flashPIC.Importar(nomeArquivoHex);

            if (retorno != RetornoBootloader.Sucesso)
            {
                return retorno;
            }

            //Apagando Flash
            if (this.OnStatus != null) this.OnStatus("Apagando Flash...");
            retorno = this.ApagarFlash();

            if (retorno != RetornoBootloader.Sucesso)
            {
                return retorno;
            }

            ////Gravar imagem na Flash
            int qtdMaxPac = flashPIC.ObterQtdRegistros() / 0x10; // 16
            qtdMaxPac += flashPIC.ObterQtdRegistros() % 0x10 > 0 ? 1 : 0; // 16

            if (this.OnStatus != null) this.OnStatus("Gravando Firmware...");
            if (this.OnProgresso != null) this.OnProgresso(0, qtdMaxPac);

            int nrPacGrav = 0;
            int primReg = 0;

            while (nrPacGrav < qtdMaxPac && retorno == RetornoBootloader.Sucesso && primReg < flashPIC.ObterQtdRegistros())
            {
                EnderecamentoMCUPic endereco = flashPIC.ObterEndereco(primReg);
                int nrRegGrav = 0;
                byte[] bloco = new byte[0];

                while (primReg < flashPIC.ObterQtdRegistros() && nrRegGrav < 0x10) // 16
                {
                    byte[] registro = flashPIC.ObterRegistro(primReg);
                    int indice = bloco.Length;
                    Array.Resize(ref bloco, indice + registro.Length);
                    Array.Copy(registro, 0, bloco, indice, registro.Length);
                    nrRegGrav++;
                    primReg++;
                }

                retorno = this.GravarBloco(endereco, bloco);

                nrPacGrav++;

                if (this.OnProgresso != null) this.OnProgresso(nrPacGrav, qtdMaxPac);
            }

            if (retorno != RetornoBootloader.Sucesso)
            {
                return retorno;
            }

            retorno = this.ConfirmaGravacao();

            if (retorno != RetornoBootloader.Sucesso)
            {
                return retorno;
            }

            this.ReiniciarDispositivo();

            return retorno;
        }
    }
}
