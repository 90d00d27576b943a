namespace Brarerix.Comunicador
{
    /// <summary>
    /// Protocol numbers of the turnstile's data port and the component's timing settings.
    /// </summary>
    static class ComunicadorDefs
    {
        internal const short PROTO_SET_CLOCK = 0x14;
        internal const short PROTO_GET_CLOCK = 0x15;
        internal const short PROTO_ACCESS_REQUEST = 0x20;
        internal const short PROTO_ACCESS_ANSWER = 0x21;
        internal const short PROTO_ACCESS_STATUS = 0x22;
        internal const short PROTO_RELEASE = 0x23;
        internal const short PROTO_COLLECT = 0x30;
        internal const short PROTO_FORMAT = 0x31;
        internal const short PROTO_WRITE_CONFIG = 0x40;
        internal const short PROTO_WRITE_USERS = 0x41;
        internal const short PROTO_WRITE_FINGERPRINTS = 0x42;

        internal static class Config
        {
            /// <summary>How long a reader command waits for the reader's answer, in ms.</summary>
            internal const int TempoEsperaRespostaBio = 5000;
        }
    }
}
