/***************************************************************************/
/*                  Usuarios dentro do equipamento                         */
/***************************************************************************/
using System;
using System.Collections.Generic;

namespace GerenciadorDigitais
{
    /// <summary>
    /// Keeps the device's users in an ordered list, alongside device-wide values such as firmware,
    /// serial and template size. The file writer reads users by position through the indexer and
    /// QuantidadeUsuarios, and uses TamanhoTemplate both for the header and to derive the template
    /// count.
    /// </summary>
    public class UsuariosBio
    {
        public UsuariosBio()
        {
            usuario = new List<GerenciadorDigitais.UsuarioBio>();
        }

        /// <summary>
        /// Derives the template count from the stored bytes, not from NumOfTemplates. It sums every
        /// user's TemplatesData length and divides by TamanhoTemplate with integer division: users
        /// holding 800, 400 and 0 bytes with size 400 give 1200 / 400 = 3. Every user needs
        /// non-null TemplatesData here.
        /// </summary>
        public int QuantidadeTemplatesListaUsr
        {
            get
            {
                int acumulador = 0;
                for (int i = 0; i < usuario.Count; i++)
                {
                    acumulador += usuario[i].TemplatesData.Length;
                }
                // Returning 0 when there are no bytes also keeps an empty list from dividing by a
                // zero template size.
                if (acumulador > 0)
                    return acumulador / tamanhoTemplate;
                return 0;
            }
        }

        public int QuantidadeDigitaisDisponiveis
        {
            get { return quantidadeDigitaisDisponiveis; }
            set { quantidadeDigitaisDisponiveis = value; }
        }
        public int Firmware
        {
            get { return firmware; }
            set { firmware = value; }
        }

        public int BuildNumber
        {
            get { return buildNumber; }
            set { buildNumber = value; }
        }

        public int Serial
        {
            get { return serial; }
            set { serial = value; }
        }

        public int EnrollMode
        {
            get { return enrollMode; }
            set { enrollMode = value; }
        }

        public int ResponseDelay
        {
            get { return responseDelay; }
            set { responseDelay = value; }
        }

        public int TipoTemplate
        {
            get { return tipoTemplate; }
            set { tipoTemplate = value; }
        }

        public int TamanhoTemplate
        {
            get { return tamanhoTemplate; }
            set { tamanhoTemplate = value; }
        }

        public int QuantidadeTemplateUsr
        {
            get { return quantidadeTemplateUsr; }
            set { quantidadeTemplateUsr = value; }
        }

        public int QuantidadeTemplatesCadastardas
        {
            get { return quantidadeTemplatesCadastardas; }
            set { quantidadeTemplatesCadastardas = value; }
        }

        public int TotalDigitaisCadastradas
        {
            get { return totalDigitais; }
            set { totalDigitais = value; }
        }

        /// <summary>
        /// Read-only access by position. Positions come from AdicionaUsuario or IndexOf, and an
        /// out-of-range index throws from the List.
        /// </summary>
        public UsuarioBio this[int indice]
        {
            get
            {
                return usuario[indice];
            }
        }

        public int QuantidadeUsuarios
        {
            get
            {
                return usuario.Count;
            }
        }

        /// <summary>
        /// Função que adiciona um usuário.
        /// </summary>
        /// <param name="idUsuario">ID</param>
        /// <param name="numeroTemplates">Número de templates do usuário.</param>
        /// <param name="templatesData">Array dos dados do template.</param>
        /// <returns>Posição do usuário na lista.</returns>
        public int AdicionaUsuario(int idUsuario, int numeroTemplates, byte[] templatesData)
        {
            // This overload always appends, even when the ID already exists. Admin and security
            // levels stay at 0 for the caller to set afterwards, as CopyTo does.
            UsuarioBio usr = new UsuarioBio();

            usr.UserID = idUsuario;
            usr.NumOfTemplates = numeroTemplates;

            if (templatesData != null)
            {
                // The bytes go into a fresh array, so later changes to the caller's buffer do not
                // reach the stored user. With null input, TemplatesData stays null.
                usr.TemplatesData = new byte[templatesData.Length];
                templatesData.CopyTo(usr.TemplatesData, 0);
            }
            usuario.Add(usr);

            // The new user is always last, so its position is Count - 1.
            return usuario.Count - 1;
        }
        /// <summary>
        /// Função que recebe o ID, número de templates e o nivel de segurança e administração para adicionar um usuário.
        /// </summary>
        /// <param name="idUsuario">ID do usuário</param>
        /// <param name="numeroTemplates">Número de templates registrados para o usuário.</param>
        /// <param name="adminLevel">Nível de administração do usuário.</param>
        /// <param name="securityLevel">Nível de segurança do usuário.</param>
        /// <returns>Posição do usuário na lista.</returns>
        public int AdicionaUsuario(int idUsuario, int numeroTemplates, byte adminLevel, byte securityLevel)
        {
            int indice;
            // This overload merges by ID: it searches first and creates a user only when the ID is
            // absent.
            indice = IndexOf(idUsuario);

            if (indice == -1)
            {
                UsuarioBio usr;

                usr = new UsuarioBio();
                usr.UserID = idUsuario;
                usr.NumOfTemplates = numeroTemplates;
                usr.AdminLevel = adminLevel;
                usr.SecurityLevel = securityLevel;

                usuario.Add(usr);

                return usuario.Count - 1;
            }
            else
            {
                // For an existing ID the template count is added to, not replaced, and the admin
                // and security levels passed in are ignored. ID 7 added with 2 and then 1 template
                // ends with NumOfTemplates 3. This overload never sets TemplatesData.
                usuario[indice].NumOfTemplates += numeroTemplates;
                return indice;
            }
        }

        /// <summary>
        /// Linear scan that returns the first position whose UserID matches, or -1. When IDs
        /// repeat, only the earliest entry is found.
        /// </summary>
        public int IndexOf(int idUsuario)
        {
            for (int i = 0; i < usuario.Count; i++)
            {
                if (usuario[i].UserID == idUsuario)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Removes only the users; device-wide values such as TamanhoTemplate are kept.
        /// </summary>
        public void Clear()
        {
            usuario.Clear();
        }

        /// <summary>
        /// Turns destinationUsr into a copy of this list. Its users are cleared, every device value
        /// is overwritten, and each user is re-added in the same order.
        /// </summary>
        public void CopyTo(UsuariosBio destinationUsr)
        {
            // A null target is silently ignored, so callers get no sign that nothing was copied.
            if (destinationUsr == null)
                return;

            destinationUsr.Clear();

            destinationUsr.quantidadeDigitaisDisponiveis = quantidadeDigitaisDisponiveis;
            destinationUsr.firmware = firmware;
            destinationUsr.buildNumber = buildNumber;
            destinationUsr.serial = serial;
            destinationUsr.enrollMode = enrollMode;
            destinationUsr.responseDelay = responseDelay;
            destinationUsr.tipoTemplate = tipoTemplate;
            destinationUsr.tamanhoTemplate = tamanhoTemplate;
            destinationUsr.quantidadeTemplateUsr = quantidadeTemplateUsr;
            destinationUsr.quantidadeTemplatesCadastardas = quantidadeTemplatesCadastardas;
            destinationUsr.totalDigitais = totalDigitais;

            int novaPos;
            for (int i = 0; i < usuario.Count; i++)
            {
                // The byte[] overload is used because it appends without merging IDs and copies
                // the template bytes. Each source user therefore becomes its own entry at the same
                // position, with its own array.
                novaPos = destinationUsr.AdicionaUsuario(usuario[i].UserID, usuario[i].NumOfTemplates, usuario[i].TemplatesData);
                // That overload leaves both levels at 0, so they are set afterwards through the
                // returned position.
                destinationUsr[novaPos].SecurityLevel = usuario[i].SecurityLevel;
                destinationUsr[novaPos].AdminLevel = usuario[i].AdminLevel;

            }
        }


        /// <summary>
        /// Quantidade digitais disponíveis
        /// </summary>
        private int quantidadeDigitaisDisponiveis;
        /// <summary>
        /// Firmware do equipamento.
        /// </summary>
        private int firmware;
        /// <summary>
        /// Buildano do dispositivo.
        /// </summary>
        private int buildNumber;
        /// <summary>
        /// Serial do dispositivo.
        /// </summary>
        private int serial;
        /// <summary>
        /// Modo
        /// </summary>
        private int enrollMode;
        /// <summary>
        /// Delay de resposta do dispositivo.
        /// </summary>
        private int responseDelay;
        /// <summary>
        /// Tipo do template.
        /// </summary>
        private int tipoTemplate;
        /// <summary>
        /// Tamanho do template.
        /// </summary>
        private int tamanhoTemplate;
        /// <summary>
        /// Quantidade de templates por usuário.
        /// </summary>
        private int quantidadeTemplateUsr;
        /// <summary>
        /// Quantidade de templates cadastrados.
        /// </summary>
        private int quantidadeTemplatesCadastardas;
        /// <summary>
        /// Quantidade total digitais.
        /// </summary>
        private int totalDigitais;
        /// <summary>
        /// Usuários.
        /// </summary>
        private List<UsuarioBio> usuario;


    }
}
