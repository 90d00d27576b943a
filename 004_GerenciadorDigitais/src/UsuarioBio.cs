/*
 * Holds one user's biometric data: the ID, the admin and security levels, the template count and
 * the template bytes that follow the user's 16-byte record in the .eng buffer.
 */
namespace GerenciadorDigitais
{
    public class UsuarioBio
    {
        private int userID;
        private byte securityLevel;
        private byte adminLevel;
        /// <summary>
        /// Stores all of the user's templates back to back. Its length, not NumOfTemplates, decides
        /// how many bytes are copied and summed when the file is written.
        /// </summary>
        private byte[] templatesData;
        private int numOfTemplates;
        private byte[] registroUsuario = new byte[51];

        public int UserID
        {
            get { return userID; }
            set { userID = value; }
        }

        public int NumOfTemplates
        {
            get { return numOfTemplates; }
            set { numOfTemplates = value; }
        }

        public byte[] TemplatesData
        {
            get { return templatesData; }
            set { templatesData = value; }
        }

        public byte[] RegistroUsuario
        {
            get { return registroUsuario; }
            set { registroUsuario = value; }
        }

        public byte AdminLevel
        {
            get { return adminLevel; }
            set { adminLevel = value; }
        }

        public byte SecurityLevel
        {
            get { return securityLevel; }
            set { securityLevel = value; }
        }
    }
}
