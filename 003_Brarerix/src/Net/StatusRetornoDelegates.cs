/*
 * Declares status and result codes for connection, login, logout and reboot, each with explicit
 * numeric values, and callback signatures that report connection and packet events with a
 * timestamp.
 */
using System;
using Brarerix.Net.Protocolo;

namespace Brarerix.Net
{
    public enum StatusConexaoTibbo
    {
        Aberta = 0,
        Fechada = 1,
        SemResposta = 2
    }

    public enum RetornoLoginTibbo
    {
        OK = 0,
        Ocupado = 1,
        SenhaInvalida = 2,
        SemResposta = 3
    }

    public enum RetornoLogoutTibbo
    {
        OK = 0,
        Rejeitado = 1,
        SemResposta = 2
    }

    public enum RetornoRebootTibbo
    {
        /// <summary>
        /// Reboot has no success value, only Rejeitado (0) and SemResposta (1).
        /// </summary>
        Rejeitado = 0,
        SemResposta = 1
    }

    public delegate void MonitorConexaoEstabelecidaDelegate(DateTime dataHora, string host, int porta);
    public delegate void MonitorConexaoEncerradaDelegate(DateTime dataHora);
    public delegate void MonitorPacoteDelegate(uint idPacote, DateTime dataHora, string dados);
    public delegate void MonitorFechaFormulario();
    public delegate void ModuloLocalizadoDelegate(TibboInfo modulo);
}
