/*
 * COM event source for hosts. Late-bound clients bind to the fixed Guid and to DispIds 1 to 4, so
 * changing either breaks them. Parameters match the public delegates with the same names, and the
 * template bytes are marshaled as a SafeArray.
 */
using System;
using System.Runtime.InteropServices;

namespace Brarerix.Comunicador.ActiveX
{
    [Guid("0BC8293F-AC0E-422F-8CA9-8D06E753C00A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IComunicadorEvents
    {
        [DispId(1)]
        void OnDesconecta(string numeroEquipamento, int indiceEquipamento);

        [DispId(2)]
        void OnExcecao(string classeExcecao, string msgExcecao);

        [DispId(3)]
        void OnSolicitarAcesso(string numeroEquipamento, int indiceEquipamento, 
                               string numeroCracha, int periferico, int operacao,
                               string dataHora, string crachaMestre, [MarshalAs(UnmanagedType.SafeArray)] byte[] template);

        [DispId(4)]
        void OnStatusAcesso(string numeroEquipamento, int indiceEquipamento, int status);

    }

}
