using Brarerix.LogEventos;
using Brarerix.Net;

namespace Brarerix.Comunicador
{
    /// <summary>
    /// What the operations of one device share: the component's log, the device's link and the
    /// type of its fingerprint reader (from the INFO answer at connection).
    /// </summary>
    class ComunicadorObjetos
    {
        internal ComunicadorObjetos(Log logEventos, ProtocoloDados protocoloDados)
        {
            LogEventos = logEventos;
            ProtocoloDados = protocoloDados;
            TipoLeitorBio = LeitorBio.Nenhum;
        }

        internal Log LogEventos { get; private set; }
        internal ProtocoloDados ProtocoloDados { get; private set; }
        internal LeitorBio TipoLeitorBio { get; set; }
    }
}
