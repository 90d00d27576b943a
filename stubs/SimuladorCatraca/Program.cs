/*
 * Stand-in for one turnstile of the suite (a device this machine does not have): its network
 * module (UDP 32767), its TCP data port, the PIC bootloader (TCP 5151) and its fingerprint reader.
 * Written from the suite's design notes, independently of the suite's own protocol classes.
 *
 *   mono SimuladorCatraca.exe --ip 127.0.0.2 --numero 0001 --senha 1234 --leitor suprema|virdi|nenhum
 *                             [--porta 3001] [--pic 0x1B] [--broadcast 127.255.255.255] [--digitais <backup>]
 *
 * Prints one line per command it handles. Stdin stands in for people at the turnstile:
 *   cair     drops every TCP link
 *   estado   prints the state (login, clock, records, PIC flash as "flash <byte address> <bytes>" lines)
 *   cartao <numero> [periferico=1] [operacao=0] [arquivoTemplate] [mestre]   someone asks for access
 *   registro <dd/mm/aaaa> <hh:mm:ss> <cracha> <E|S>                          a record stored earlier
 *
 * Byte layouts (data port, frames "{ proto sizeH sizeL data }", replies ACK 06, NAK 15, BSY 1A, DNY 1C):
 *   0x01 LOGIN      mode (0 normal + password ASCII, 1 maintenance) -> ACK / DNY wrong password / BSY other PC
 *   0x02 LOGOUT     -> ACK
 *   0x03 INFO       -> packet 0x03 { fwMajor, fwMinor, layout 1, reader (0 Suprema, 1 Virdi, 2 none) }
 *   0x04 BOOTLOADER -> ACK after a maintenance login (TCP 5151 then answers), else DNY
 *   0x14 SET_CLOCK  BCD dd mm yy hh mi ss -> ACK / NAK invalid
 *   0x15 GET_CLOCK  -> packet 0x15 BCD dd mm yy hh mi ss
 *   0x20 ACCESS_REQUEST (sent) card BCD 8, peripheral, operation, BCD dd mm yy hh mi ss, master BCD 8, template
 *   0x21 ACCESS_ANSWER  action, biometry, text1 16, text2 16, time -> ACK, then 0x22 and a stored record
 *   0x22 ACCESS_STATUS  (sent) status: 1 turned in, 2 turned out, 3 did not turn
 *   0x23 RELEASE        action, text1 16, text2 16, time -> ACK, then as 0x21 (card 0)
 *   0x30 COLLECT    kind (0 not collected, 1 date range), start BCD dd mm yy, end BCD dd mm yy, block (2 BE)
 *                   -> packet 0x30: count (at most 20) + records of 22 bytes: NSR 4 BE, BCD dd mm yy hh mi ss,
 *                   card BCD 8, type, source, direction 'E'/'S', turned 0/1. Kind 0 marks what it sends as
 *                   collected; kind 1 sends block * 20 onwards of the records in the range.
 *   0x31 FORMAT     -> ACK, records erased
 *   0x40/0x41/0x42  WRITE config/users/fingerprints: first-page flag (1 starts the set) + page -> ACK, NAK on a bad page
 *                   0x40 page: entries key id, length, value (ids 1..14 in the order of NOMES_CONFIG)
 *                   0x41 page: card numbers, 8 BCD bytes each
 *                   0x42 pages: a Suprema backup file cut in pages; once whole it replaces the reader's users
 *   0x11 SUPREMA    a reader packet (13 bytes: 40, cmd, param int32 LE, size int32 LE, flag, sum of the first
 *                   11 bytes, 0A; then size data bytes) -> packet 0x11 with the reader's answer, flag 61 = success.
 *                   SR/SW (03/01): flag = parameter, param = value; SF (02) saves; LTX (86) param = users, data
 *                   8 bytes each (id, templates, admin, security, 0); RTX (89) param = id -> its templates;
 *                   ETX (87) param = id, data templates, admin, security, 0, templates; DA (17) deletes all;
 *                   DT (16) deletes param; CT (19) firmware chunk param (flag 1 = last).
 *                   ENROLLMODE is templates per user (1 or 2); AVAILABLEFINGER free users of 500 templates.
 *   0x56 VIRDI      a reader packet (20-byte header: cmd, W, P1, P2, data length int32 LE each, error code,
 *                   sum of the first 18 bytes, sum of the data; then the data) -> packet 0x56, error 0 = success.
 *                   1A on/off (W); 38 -> P1 firmware, P2 build, W template size; 3F -> P1 serial;
 *                   4F -> P1 templates, P2 free templates, W templates per user; 90 W = templates per user;
 *                   7D -> P1 users, data 8 bytes each (id, flag, security, templates, 0); 73 W = id -> its
 *                   templates; 7F W = id, data the 8-byte record then the templates; 76 deletes all;
 *                   20 W = parameter, P1 = value; 82 W = parameter -> P1; F1 firmware chunk W (P1 1 = last).
 * Virdi backup: 6F 5F 4F 2F, users, template size (int32 LE), per user the 8-byte record and its templates.
 * Suprema backup: 4F 3F 2F 1F, users, templates, template size, payload size (int32 LE), then per user
 * id int32, admin int16, security int16, template count byte, 3 zero bytes, checksum int32 (sum of the
 * template bytes), the templates.
 *   Other commands need a login (DNY without one).
 * Bootloader (TCP 5151): frames 55 55 cmd data checksum 04, 05 escapes 55/04/05 in data and checksum,
 * checksum = two's complement of the sum of cmd and data. Addresses are PIC word addresses
 * (lo, hi, upper); flash is kept by .hex byte address (word address * 2), 4 bytes per instruction.
 *   0 {2}             -> 0 {2, versionH, versionL};   0 {other} resets the PIC (no reply): the turnstile
 *                        restarts with its new firmware, so its data-port links close and the login is forgotten
 *   1 {n, lo, hi, up} -> 1 {n, lo, hi, up, n*4 bytes}; word address FF0000 reads the device id
 *   2 {n, lo, hi, up, bytes} -> 2 {n, lo, hi, up} after storing the bytes
 *   3 {pages, 0, 0, 0} -> 3 {...} after erasing the flash;  8 -> 8 {} (write confirmed)
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SimuladorCatraca
{
    class Simulador
    {
        const int PORTA_UDP = 32767;
        const int PORTA_BOOT = 5151;
        const byte ACK = 0x06, NAK = 0x15, BSY = 0x1A, DNY = 0x1C;

        readonly object trava = new object();
        string ip = "127.0.0.2", numero = "0001", senha = "1234", leitor = "nenhum", broadcast = "127.255.255.255";
        int porta = 3001;
        byte pic = 0x1B;

        UdpClient udpProprio;
        readonly List<Conexao> conexoes = new List<Conexao>();
        Conexao logado;
        bool loginManutencao, loginUdp;
        TimeSpan desvioRelogio = TimeSpan.Zero;
        TcpListener bootListener;
        readonly SortedDictionary<int, byte> flash = new SortedDictionary<int, byte>();
        const int REGISTROS_POR_BLOCO = 20;

        class Registro
        {
            public uint Nsr;
            public DateTime DataHora;
            public long Cracha;
            public byte Tipo, Fonte, Giro;
            public char Sentido;
            public bool Coletado;
        }

        readonly List<Registro> registros = new List<Registro>();

        static readonly string[] NOMES_CONFIG = { "EXIGEBIOMETRIA", "SENTIDOENTRADA", "LIBERARUSUARIOCADASTRADOS", "GRAVARREGISTRO",
            "MANTERBRACOLIBERADO", "MEMORIACHEIA", "APOSTIMEOUT", "TIPOLEITOR", "TIPOCODIGOCRACHA", "DIGITOVERIFICADOR", "PERIFERICO",
            "TEMPOLIBERACAO", "MENSAGEM1", "MENSAGEM2" };
        readonly SortedDictionary<string, string> configuracao = new SortedDictionary<string, string>();
        readonly List<long> cartoes = new List<long>();
        readonly List<byte> paginasDigitais = new List<byte>();

        class UsuarioLeitor
        {
            public int Id;
            public int Admin, Seguranca;
            public List<byte[]> Templates = new List<byte[]>();
        }

        /// <summary>The fingerprint reader's users by id.</summary>
        readonly SortedDictionary<int, UsuarioLeitor> usuariosLeitor = new SortedDictionary<int, UsuarioLeitor>();
        int tamanhoTemplate = 384;
        string digitaisIniciais;
        const int CAPACIDADE_TEMPLATES = 500;
        readonly Dictionary<int, int> parametrosSuprema = new Dictionary<int, int>
        {
            { 0x6E, 0x13 }, { 0x6F, 0 }, { 0x89, 0x0201 }, { 0x64, 384 }, { 0x65, 2 }, { 0x96, 0 }, { 0x87, 0 },
            { 0x84, 0x31 }, { 0x62, 10 }, { 0x66, 0x32 }
        };
        readonly List<byte> firmwareLeitor = new List<byte>();
        readonly Dictionary<int, int> parametrosVirdi = new Dictionary<int, int> { { 0x02, 3 }, { 0x08, 3 } };
        int templatesPorUsuarioVirdi = 2;
        uint ultimoNsr;
        long crachaPendente;
        byte perifericoPendente, operacaoPendente;

        static void Main(string[] args)
        {
            new Simulador().Executar(args);
        }

        void Executar(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string v = args[i + 1];
                switch (args[i])
                {
                    case "--ip": ip = v; break;
                    case "--numero": numero = v; break;
                    case "--senha": senha = v; break;
                    case "--leitor": leitor = v; break;
                    case "--porta": porta = int.Parse(v); break;
                    case "--broadcast": broadcast = v; break;
                    case "--digitais": digitaisIniciais = v; break;
                    case "--pic": pic = (byte)(v.StartsWith("0x") ? Convert.ToInt32(v.Substring(2), 16) : int.Parse(v)); break;
                }
            }

            parametrosSuprema[0x6F] = 1000 + int.Parse(numero);
            if (leitor == "virdi") tamanhoTemplate = 400;
            if (digitaisIniciais != null && !CarregarBackup(File.ReadAllBytes(digitaisIniciais)))
                throw new InvalidDataException("backup invalido: " + digitaisIniciais);
            udpProprio = NovoUdp(ip);
            UdpClient udpBroadcast = NovoUdp(broadcast);
            Iniciar(() => OuvirUdp(udpProprio));
            Iniciar(() => OuvirUdp(udpBroadcast));

            TcpListener dados = new TcpListener(IPAddress.Parse(ip), porta);
            dados.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            dados.Start();
            Iniciar(() => Aceitar(dados, c => TratarDados(c)));

            Imprimir("pronto em {0} (UDP {1}, TCP {2}), leitor {3}", ip, PORTA_UDP, porta, leitor);

            string linha;
            while ((linha = Console.ReadLine()) != null)
            {
                try
                {
                    ComandoTeclado(linha.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception ex)
                {
                    Imprimir("erro: {0}", ex.Message);
                }
            }
            // Without stdin (started in the background) the device keeps running.
            Thread.Sleep(Timeout.Infinite);
        }

        void ComandoTeclado(string[] p)
        {
            if (p.Length == 0) return;
            switch (p[0])
            {
                case "cair":
                    lock (trava)
                    {
                        foreach (Conexao c in conexoes.ToArray()) c.Fechar();
                    }
                    Imprimir("links TCP derrubados");
                    break;
                case "estado":
                    lock (trava)
                    {
                        Imprimir("estado: numero {0}, conexoes {1}, logado {2}, relogio {3:dd/MM/yyyy HH:mm:ss}",
                            numero, conexoes.Count, logado != null ? (loginManutencao ? "manutencao" : "normal") : "nao", Agora());
                        Imprimir("registros: {0} ({1} nao coletados)", registros.Count, registros.Count(r => !r.Coletado));
                        Imprimir("configuracao: {0}", string.Join(" ", configuracao.Select(c => c.Key + "=" + c.Value)));
                        Imprimir("cartoes: {0} ({1})", cartoes.Count, string.Join(" ", cartoes));
                        ImprimirLeitor();
                        byte[] linha = new byte[0];
                        int inicio = -1;
                        foreach (var par in flash)
                        {
                            if (inicio >= 0 && (par.Key != inicio + linha.Length || linha.Length == 16))
                            {
                                Imprimir("flash {0:X6} {1}", inicio, Hex(linha));
                                linha = new byte[0];
                            }
                            if (linha.Length == 0) inicio = par.Key;
                            Array.Resize(ref linha, linha.Length + 1);
                            linha[linha.Length - 1] = par.Value;
                        }
                        if (linha.Length > 0) Imprimir("flash {0:X6} {1}", inicio, Hex(linha));
                        Imprimir("fim do estado");
                    }
                    break;
                case "cartao":
                    lock (trava)
                    {
                        Conexao destino = logado ?? conexoes.FirstOrDefault();
                        if (destino == null) { Imprimir("nenhum PC conectado"); return; }
                        crachaPendente = long.Parse(p[1]);
                        perifericoPendente = p.Length > 2 ? byte.Parse(p[2]) : (byte)1;
                        operacaoPendente = p.Length > 3 ? byte.Parse(p[3]) : (byte)0;
                        byte[] template = p.Length > 4 && p[4] != "-" ? File.ReadAllBytes(p[4]).Take(400).ToArray() : new byte[0];
                        long mestre = p.Length > 5 ? long.Parse(p[5]) : 0;
                        byte[] pedido = BcdNumero(crachaPendente).Concat(new[] { perifericoPendente, operacaoPendente })
                            .Concat(DataBcd(Agora(), true)).Concat(BcdNumero(mestre)).Concat(template).ToArray();
                        ResponderPacote(destino, 0x20, pedido);
                        Imprimir("ACCESS_REQUEST cracha {0}, periferico {1}, operacao {2}, mestre {3}, template {4} bytes", crachaPendente, perifericoPendente, operacaoPendente, mestre, template.Length);
                    }
                    break;
                case "registro":
                    lock (trava)
                    {
                        DateTime data = DateTime.ParseExact(p[1] + " " + p[2], "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                        Registrar(data, long.Parse(p[3]), 1, 1, p[4][0], 1);
                    }
                    break;
                default:
                    Imprimir("comando desconhecido: {0}", p[0]);
                    break;
            }
        }

        #region Network module (UDP)

        UdpClient NovoUdp(string endereco)
        {
            UdpClient u = new UdpClient();
            u.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            u.Client.Bind(new IPEndPoint(IPAddress.Parse(endereco), PORTA_UDP));
            return u;
        }

        void OuvirUdp(UdpClient u)
        {
            while (true)
            {
                IPEndPoint remoto = new IPEndPoint(IPAddress.Any, 0);
                byte[] pedido = u.Receive(ref remoto);
                if (pedido.Length == 0) continue;
                string texto = Encoding.ASCII.GetString(pedido);
                string resposta = null;
                lock (trava)
                {
                    bool conectado = conexoes.Count > 0;
                    switch (texto[0])
                    {
                        case 'X':
                            resposta = string.Format("00-24-77-00-00-{0:X2}/{1}/N*-M{2}/{3}/{4}/{5}", IPAddress.Parse(ip).GetAddressBytes()[3],
                                porta, conectado ? 'C' : '-', ip, numero.Substring(0, 2), numero.Substring(2));
                            break;
                        case 'U':
                            resposta = "U" + (conectado ? conexoes[0].IpRemoto : "") + "/";
                            break;
                        case 'L':
                            resposta = texto.Substring(1) != senha ? "D" : conectado ? "R" : "A";
                            loginUdp = resposta == "A";
                            break;
                        case 'O':
                            loginUdp = false;
                            resposta = "A";
                            break;
                        case 'E':
                            if (!loginUdp)
                                resposta = "D";
                            else
                            {
                                foreach (Conexao c in conexoes.ToArray()) c.Fechar();
                                loginUdp = false;
                            }
                            break;
                    }
                }
                Imprimir("UDP '{0}' de {1} -> {2}", texto[0], remoto, resposta ?? "(reinicia o modulo)");
                if (resposta != null)
                {
                    byte[] r = Encoding.ASCII.GetBytes(resposta);
                    udpProprio.Send(r, r.Length, remoto);
                }
            }
        }

        #endregion

        #region Data port (TCP)

        class Conexao
        {
            public TcpClient Cliente;
            public NetworkStream Stream;
            public string IpRemoto;
            readonly object travaEnvio = new object();

            public void Enviar(byte[] bytes)
            {
                lock (travaEnvio) Stream.Write(bytes, 0, bytes.Length);
            }

            public void Fechar()
            {
                Cliente.Close();
            }
        }

        void Aceitar(TcpListener listener, Action<TcpClient> tratar)
        {
            while (true)
            {
                TcpClient c = listener.AcceptTcpClient();
                Iniciar(() => tratar(c));
            }
        }

        void TratarDados(TcpClient cliente)
        {
            Conexao con = new Conexao { Cliente = cliente, Stream = cliente.GetStream(), IpRemoto = ((IPEndPoint)cliente.Client.RemoteEndPoint).Address.ToString() };
            lock (trava) conexoes.Add(con);
            Imprimir("TCP conectado: {0}", cliente.Client.RemoteEndPoint);
            try
            {
                while (true)
                {
                    int b = con.Stream.ReadByte();
                    if (b < 0) break;
                    if (b != '{') continue;
                    int proto = LerByte(con.Stream);
                    int tamanho = (LerByte(con.Stream) << 8) | LerByte(con.Stream);
                    byte[] dados = new byte[tamanho];
                    for (int i = 0; i < tamanho; i++) dados[i] = (byte)LerByte(con.Stream);
                    if (LerByte(con.Stream) != '}') { con.Enviar(new[] { NAK }); continue; }
                    TratarPacote(con, (byte)proto, dados);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                lock (trava)
                {
                    conexoes.Remove(con);
                    if (logado == con) logado = null;
                }
                cliente.Close();
                Imprimir("TCP desconectado");
            }
        }

        static int LerByte(Stream s)
        {
            int b = s.ReadByte();
            if (b < 0) throw new EndOfStreamException();
            return b;
        }

        void Responder(Conexao con, byte retorno)
        {
            con.Enviar(new[] { retorno });
        }

        void ResponderPacote(Conexao con, byte proto, byte[] dados)
        {
            byte[] p = new byte[dados.Length + 5];
            p[0] = (byte)'{';
            p[1] = proto;
            p[2] = (byte)(dados.Length >> 8);
            p[3] = (byte)dados.Length;
            Array.Copy(dados, 0, p, 4, dados.Length);
            p[p.Length - 1] = (byte)'}';
            con.Enviar(p);
        }

        void TratarPacote(Conexao con, byte proto, byte[] dados)
        {
            string nomeRetorno;
            lock (trava)
            {
                switch (proto)
                {
                    case 0x01:
                        if (logado != null && logado != con)
                            nomeRetorno = "BSY";
                        else if (dados.Length > 0 && dados[0] == 1)
                        {
                            logado = con;
                            loginManutencao = true;
                            nomeRetorno = "ACK (manutencao)";
                        }
                        else if (dados.Length > 0 && Encoding.ASCII.GetString(dados, 1, dados.Length - 1) == senha)
                        {
                            logado = con;
                            loginManutencao = false;
                            nomeRetorno = "ACK";
                        }
                        else
                            nomeRetorno = "DNY";
                        Responder(con, nomeRetorno == "BSY" ? BSY : nomeRetorno == "DNY" ? DNY : ACK);
                        Imprimir("LOGIN -> {0}", nomeRetorno);
                        return;
                    case 0x02:
                        if (logado == con) logado = null;
                        Responder(con, ACK);
                        Imprimir("LOGOUT -> ACK");
                        return;
                    case 0x03:
                        ResponderPacote(con, 0x03, new byte[] { 1, 0, 1, (byte)(leitor == "suprema" ? 0 : leitor == "virdi" ? 1 : 2) });
                        Imprimir("INFO -> firmware 1.0, layout 1, leitor {0}", leitor);
                        return;
                }

                if (logado != con)
                {
                    Responder(con, DNY);
                    Imprimir("comando 0x{0:X2} sem login -> DNY", proto);
                    return;
                }

                switch (proto)
                {
                    case 0x04:
                        if (!loginManutencao)
                        {
                            Responder(con, DNY);
                            Imprimir("BOOTLOADER sem login de manutencao -> DNY");
                            return;
                        }
                        if (bootListener == null)
                        {
                            bootListener = new TcpListener(IPAddress.Parse(ip), PORTA_BOOT);
                            bootListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                            bootListener.Start();
                            Iniciar(() => Aceitar(bootListener, TratarBootloader));
                        }
                        Responder(con, ACK);
                        Imprimir("BOOTLOADER -> ACK (TCP {0})", PORTA_BOOT);
                        return;
                    case 0x14:
                        DateTime? data = LerDataBcd(dados, 0, true);
                        if (dados.Length < 6 || data == null)
                        {
                            Responder(con, NAK);
                            Imprimir("SET_CLOCK {0} -> NAK", Hex(dados));
                            return;
                        }
                        desvioRelogio = data.Value - DateTime.Now;
                        Responder(con, ACK);
                        Imprimir("SET_CLOCK {0:dd/MM/yyyy HH:mm:ss} -> ACK", data.Value);
                        return;
                    case 0x15:
                        ResponderPacote(con, 0x15, DataBcd(Agora(), true));
                        Imprimir("GET_CLOCK -> {0:dd/MM/yyyy HH:mm:ss}", Agora());
                        return;
                }

                switch (proto)
                {
                    case 0x21:
                    case 0x23:
                        bool resposta = proto == 0x21;
                        int t = resposta ? 2 : 1;
                        if (dados.Length < t + 33) { Responder(con, NAK); return; }
                        Responder(con, ACK);
                        Imprimir("{0} acao {1}{2}, textos \"{3}\" \"{4}\", tempo {5}s", resposta ? "ACCESS_ANSWER" : "RELEASE", dados[0],
                            resposta ? ", biometria " + dados[1] : "", Encoding.ASCII.GetString(dados, t, 16), Encoding.ASCII.GetString(dados, t + 16, 16), dados[t + 32]);
                        byte acao = dados[0];
                        byte operacao = resposta ? operacaoPendente : (byte)0;
                        char sentido = acao == 2 || (acao == 3 && operacao == 2) ? 'S' : 'E';
                        byte status = acao == 0 ? (byte)3 : sentido == 'S' ? (byte)2 : (byte)1;
                        Registrar(Agora(), resposta ? crachaPendente : 0, (byte)(acao == 0 ? 2 : 1), resposta ? perifericoPendente : (byte)0, sentido, (byte)(acao == 0 ? 0 : 1));
                        ResponderPacote(con, 0x22, new[] { status });
                        Imprimir("ACCESS_STATUS {0}", status == 3 ? "nao girou" : status == 1 ? "girou entrada" : "girou saida");
                        return;
                    case 0x30:
                        if (dados.Length < 9) { Responder(con, NAK); return; }
                        DateTime inicio = LerDataBcd(dados, 1, false) ?? DateTime.MinValue, fim = LerDataBcd(dados, 4, false) ?? DateTime.MaxValue.Date;
                        int bloco = (dados[7] << 8) | dados[8];
                        List<Registro> lote = dados[0] == 0
                            ? registros.Where(r => !r.Coletado).Take(REGISTROS_POR_BLOCO).ToList()
                            : registros.Where(r => r.DataHora.Date >= inicio && r.DataHora.Date <= fim).Skip(bloco * REGISTROS_POR_BLOCO).Take(REGISTROS_POR_BLOCO).ToList();
                        List<byte> saida = new List<byte> { (byte)lote.Count };
                        foreach (Registro r in lote)
                        {
                            if (dados[0] == 0) r.Coletado = true;
                            saida.AddRange(new[] { (byte)(r.Nsr >> 24), (byte)(r.Nsr >> 16), (byte)(r.Nsr >> 8), (byte)r.Nsr });
                            saida.AddRange(DataBcd(r.DataHora, true));
                            saida.AddRange(BcdNumero(r.Cracha));
                            saida.AddRange(new[] { r.Tipo, r.Fonte, (byte)r.Sentido, r.Giro });
                        }
                        ResponderPacote(con, 0x30, saida.ToArray());
                        Imprimir("COLLECT {0} bloco {1} -> {2} registros", dados[0] == 0 ? "nao coletados" : string.Format("{0:dd/MM/yyyy} a {1:dd/MM/yyyy}", inicio, fim), bloco, lote.Count);
                        return;
                    case 0x40:
                    case 0x41:
                    case 0x42:
                        if (dados.Length < 1 || !GravarPagina(proto, dados[0] == 1, dados.Skip(1).ToArray()))
                        {
                            Responder(con, NAK);
                            Imprimir("WRITE 0x{0:X2} pagina invalida -> NAK", proto);
                            return;
                        }
                        Responder(con, ACK);
                        return;
                    case 0x11:
                        if (leitor != "suprema") break;
                        byte[] respostaLeitor = ComandoSuprema(dados);
                        if (respostaLeitor == null) { Responder(con, NAK); Imprimir("SUPREMA pacote invalido -> NAK"); return; }
                        ResponderPacote(con, 0x11, respostaLeitor);
                        return;
                    case 0x56:
                        if (leitor != "virdi") break;
                        byte[] respostaVirdi = ComandoVirdi(dados);
                        if (respostaVirdi == null) { Responder(con, NAK); Imprimir("VIRDI pacote invalido -> NAK"); return; }
                        ResponderPacote(con, 0x56, respostaVirdi);
                        return;
                    case 0x31:
                        registros.Clear();
                        Responder(con, ACK);
                        Imprimir("FORMAT -> ACK (registros apagados)");
                        return;
                }
                Responder(con, NAK);
                Imprimir("comando 0x{0:X2} desconhecido -> NAK", proto);
            }
        }

        #endregion

        #region PIC bootloader (TCP 5151)

        void TratarBootloader(TcpClient cliente)
        {
            Imprimir("bootloader conectado");
            NetworkStream s = cliente.GetStream();
            List<byte> quadro = null;
            bool escape = false;
            try
            {
                int anterior = -1, b;
                while ((b = s.ReadByte()) >= 0)
                {
                    if (escape) { quadro.Add((byte)b); escape = false; }
                    else if (b == 0x55 && anterior == 0x55 && (quadro == null || quadro.Count == 0)) quadro = new List<byte>();
                    else if (quadro == null) { }
                    else if (b == 0x05) escape = true;
                    else if (b == 0x04)
                    {
                        byte[] q = quadro.ToArray();
                        quadro = null;
                        b = -1;
                        if (q.Length >= 2 && q.Aggregate(0, (t, x) => t + x) % 256 == 0)
                            TratarComandoBoot(s, q[0], q.Skip(1).Take(q.Length - 2).ToArray());
                        else
                            Imprimir("bootloader: quadro invalido descartado");
                    }
                    else if (b != 0x55) quadro.Add((byte)b);
                    anterior = b;
                }
            }
            catch (Exception)
            {
            }
            cliente.Close();
            Imprimir("bootloader desconectado");
        }

        void TratarComandoBoot(Stream s, byte cmd, byte[] d)
        {
            byte[] resposta;
            lock (trava)
            {
                int palavra = d.Length >= 4 ? d[1] | (d[2] << 8) | (d[3] << 16) : 0;
                switch (cmd)
                {
                    case 0:
                        if (d.Length == 0 || d[0] != 2)
                        {
                            Imprimir("bootloader: PIC reiniciado");
                            foreach (Conexao c in conexoes) c.Fechar();
                            logado = null;
                            return;
                        }
                        resposta = new byte[] { 2, 1, 2 };
                        Imprimir("bootloader: versao 1.2");
                        break;
                    case 1:
                        resposta = new byte[4 + d[0] * 4];
                        Array.Copy(d, resposta, 4);
                        for (int i = 0; i < d[0] * 4; i++)
                        {
                            byte v;
                            resposta[4 + i] = palavra == 0xFF0000 ? (i == 0 ? pic : (byte)0) : flash.TryGetValue(palavra * 2 + i, out v) ? v : (byte)0xFF;
                        }
                        Imprimir("bootloader: leitura de {0} instrucoes em {1:X6}", d[0], palavra);
                        break;
                    case 2:
                        for (int i = 4; i < d.Length; i++) flash[palavra * 2 + i - 4] = d[i];
                        resposta = d.Take(4).ToArray();
                        Imprimir("bootloader: {0} bytes gravados em {1:X6}", d.Length - 4, palavra);
                        break;
                    case 3:
                        flash.Clear();
                        resposta = d;
                        Imprimir("bootloader: flash apagada ({0} paginas)", d.Length > 0 ? d[0] : 0);
                        break;
                    case 8:
                        resposta = new byte[0];
                        Imprimir("bootloader: gravacao confirmada");
                        break;
                    default:
                        Imprimir("bootloader: comando {0} desconhecido", cmd);
                        return;
                }
            }

            List<byte> saida = new List<byte> { 0x55, 0x55, cmd };
            int soma = cmd;
            foreach (byte x in resposta) { Escapar(saida, x); soma += x; }
            Escapar(saida, (byte)(-soma));
            saida.Add(0x04);
            s.Write(saida.ToArray(), 0, saida.Count);
        }

        static void Escapar(List<byte> saida, byte x)
        {
            if (x == 0x55 || x == 0x04 || x == 0x05) saida.Add(0x05);
            saida.Add(x);
        }

        #endregion

        #region Update pages and reader

        bool GravarPagina(byte proto, bool inicio, byte[] pagina)
        {
            if (proto == 0x40)
            {
                if (inicio) configuracao.Clear();
                for (int i = 0; i < pagina.Length; i += 2 + pagina[i + 1])
                {
                    if (i + 1 >= pagina.Length || pagina[i] < 1 || pagina[i] > NOMES_CONFIG.Length || i + 2 + pagina[i + 1] > pagina.Length) return false;
                    string nome = NOMES_CONFIG[pagina[i] - 1];
                    configuracao[nome] = nome.StartsWith("MENSAGEM") ? "\"" + Encoding.ASCII.GetString(pagina, i + 2, pagina[i + 1]) + "\"" : pagina[i + 2].ToString();
                }
                Imprimir("CONFIGURACAO gravada: {0}", string.Join(" ", configuracao.Select(c => c.Key + "=" + c.Value)));
                return true;
            }
            if (proto == 0x41)
            {
                if (pagina.Length % 8 != 0) return false;
                if (inicio) cartoes.Clear();
                for (int i = 0; i < pagina.Length; i += 8)
                    cartoes.Add(long.Parse(Hex(pagina.Skip(i).Take(8).ToArray())));
                Imprimir("USUARIOS gravados: {0} cartoes ({1})", cartoes.Count, string.Join(" ", cartoes));
                return true;
            }
            if (inicio) paginasDigitais.Clear();
            paginasDigitais.AddRange(pagina);
            byte[] backup = paginasDigitais.ToArray();
            if (backup.Length < 20 || backup.Length < 20 + BitConverter.ToInt32(backup, 16)) return true;
            paginasDigitais.Clear();
            if (!CarregarBackup(backup)) return false;
            Imprimir("DIGITAIS gravadas no leitor:");
            ImprimirLeitor();
            return true;
        }

        /// <summary>Replaces the reader's users with those of a Suprema backup; false when it is malformed.</summary>
        bool CarregarBackup(byte[] b)
        {
            if (b.Length >= 12 && BitConverter.ToUInt32(b, 0) == 0x2F4F5F6F) return CarregarBackupVirdi(b);
            if (b.Length < 20 || BitConverter.ToUInt32(b, 0) != 0x1F2F3F4F) return false;
            int usuarios = BitConverter.ToInt32(b, 4), tamanho = BitConverter.ToInt32(b, 12);
            SortedDictionary<int, UsuarioLeitor> lidos = new SortedDictionary<int, UsuarioLeitor>();
            int p = 20;
            for (int u = 0; u < usuarios; u++)
            {
                if (p + 16 > b.Length) return false;
                UsuarioLeitor usuario = new UsuarioLeitor { Id = BitConverter.ToInt32(b, p), Admin = BitConverter.ToInt16(b, p + 4), Seguranca = BitConverter.ToInt16(b, p + 6) };
                int quantidade = b[p + 8], soma = BitConverter.ToInt32(b, p + 12);
                p += 16;
                if (p + quantidade * tamanho > b.Length || b.Skip(p).Take(quantidade * tamanho).Sum(x => (int)x) != soma) return false;
                for (int t = 0; t < quantidade; t++, p += tamanho)
                    usuario.Templates.Add(b.Skip(p).Take(tamanho).ToArray());
                lidos[usuario.Id] = usuario;
            }
            usuariosLeitor.Clear();
            foreach (var par in lidos) usuariosLeitor[par.Key] = par.Value;
            tamanhoTemplate = tamanho;
            return true;
        }

        bool CarregarBackupVirdi(byte[] b)
        {
            int usuarios = BitConverter.ToInt32(b, 4), tamanho = BitConverter.ToInt32(b, 8), p = 12;
            SortedDictionary<int, UsuarioLeitor> lidos = new SortedDictionary<int, UsuarioLeitor>();
            for (int u = 0; u < usuarios; u++)
            {
                if (p + 8 > b.Length || p + 8 + b[p + 6] * tamanho > b.Length) return false;
                UsuarioLeitor usuario = new UsuarioLeitor { Id = BitConverter.ToInt32(b, p), Admin = b[p + 4], Seguranca = b[p + 5] };
                int quantidade = b[p + 6];
                p += 8;
                for (int t = 0; t < quantidade; t++, p += tamanho) usuario.Templates.Add(b.Skip(p).Take(tamanho).ToArray());
                lidos[usuario.Id] = usuario;
            }
            usuariosLeitor.Clear();
            foreach (var par in lidos) usuariosLeitor[par.Key] = par.Value;
            tamanhoTemplate = tamanho;
            return p == b.Length;
        }

        /// <summary>Runs one Virdi packet on the reader; null when the packet is malformed.</summary>
        byte[] ComandoVirdi(byte[] p)
        {
            if (p.Length < 20 || BitConverter.ToInt32(p, 13) != p.Length - 20 || (byte)p.Take(18).Sum(x => x) != p[18] || (byte)p.Skip(20).Sum(x => x) != p[19]) return null;
            byte cmd = p[0];
            int w = BitConverter.ToInt32(p, 1), p1 = BitConverter.ToInt32(p, 5);
            byte[] dados = p.Skip(20).ToArray();
            int rw = w, r1 = 0, r2 = 0;
            byte erro = 0;
            byte[] resposta = new byte[0];
            int templates = usuariosLeitor.Values.Sum(u => u.Templates.Count);
            switch (cmd)
            {
                case 0x1A: Imprimir("VIRDI modo automatico {0}", w == 1 ? "ligado (leitor ligado)" : "desligado (leitor em manutencao)"); break;
                case 0x38: r1 = 0x0105; r2 = 0x0302; rw = tamanhoTemplate; Imprimir("VIRDI versao"); break;
                case 0x3F: r1 = 2000 + int.Parse(numero); Imprimir("VIRDI id do modulo"); break;
                case 0x4F: r1 = templates; r2 = CAPACIDADE_TEMPLATES - templates; rw = templatesPorUsuarioVirdi; Imprimir("VIRDI contagem -> {0} templates", templates); break;
                case 0x90: templatesPorUsuarioVirdi = w; Imprimir("VIRDI templates por usuario = {0}", w); break;
                case 0x7D:
                    r1 = usuariosLeitor.Count;
                    resposta = usuariosLeitor.Values.SelectMany(u => BitConverter.GetBytes(u.Id).Concat(new[] { (byte)u.Admin, (byte)u.Seguranca, (byte)u.Templates.Count, (byte)0 })).ToArray();
                    Imprimir("VIRDI lista -> {0} usuarios", r1);
                    break;
                case 0x73:
                    UsuarioLeitor lido;
                    if (usuariosLeitor.TryGetValue(w, out lido)) resposta = lido.Templates.SelectMany(t => t).ToArray(); else erro = 1;
                    Imprimir("VIRDI registro {0} -> {1} bytes", w, resposta.Length);
                    break;
                case 0x7F:
                    if (dados.Length < 8 || dados.Length != 8 + dados[6] * tamanhoTemplate) { erro = 2; break; }
                    if (templates + dados[6] > CAPACIDADE_TEMPLATES) { erro = 3; break; }
                    UsuarioLeitor novo = new UsuarioLeitor { Id = w, Admin = dados[4], Seguranca = dados[5] };
                    for (int t = 0; t < dados[6]; t++) novo.Templates.Add(dados.Skip(8 + t * tamanhoTemplate).Take(tamanhoTemplate).ToArray());
                    usuariosLeitor[w] = novo;
                    Imprimir("VIRDI usuario {0} gravado: {1} templates", w, dados[6]);
                    break;
                case 0x76: usuariosLeitor.Clear(); Imprimir("VIRDI todas as digitais apagadas"); break;
                case 0x20: parametrosVirdi[w] = p1; Imprimir("VIRDI parametro 0x{0:X2} = {1}", w, p1); break;
                case 0x82: if (!parametrosVirdi.TryGetValue(w, out r1)) erro = 1; break;
                case 0xF1:
                    if (w == 0) firmwareLeitor.Clear();
                    firmwareLeitor.AddRange(dados);
                    if (p1 == 1) Imprimir("VIRDI firmware do leitor recebido: {0} bytes, soma {1}", firmwareLeitor.Count, firmwareLeitor.Sum(x => (int)x));
                    break;
                default: erro = 0xFF; break;
            }
            byte[] r = new byte[20 + resposta.Length];
            r[0] = cmd;
            BitConverter.GetBytes(rw).CopyTo(r, 1);
            BitConverter.GetBytes(r1).CopyTo(r, 5);
            BitConverter.GetBytes(r2).CopyTo(r, 9);
            BitConverter.GetBytes(resposta.Length).CopyTo(r, 13);
            r[17] = erro;
            r[18] = (byte)r.Take(18).Sum(x => x);
            r[19] = (byte)resposta.Sum(x => x);
            resposta.CopyTo(r, 20);
            return r;
        }

        /// <summary>Runs one Suprema packet on the reader; null when the packet is malformed.</summary>
        byte[] ComandoSuprema(byte[] p)
        {
            if (p.Length < 13 || p[0] != 0x40 || p[12] != 0x0A || (byte)p.Take(11).Sum(x => x) != p[11] || BitConverter.ToInt32(p, 6) != p.Length - 13) return null;
            byte cmd = p[1], flag = p[10];
            int param = BitConverter.ToInt32(p, 2);
            byte[] dados = p.Skip(13).ToArray();
            int paramResposta = param;
            byte status = 0x61;
            byte[] dadosResposta = new byte[0];
            int templates = usuariosLeitor.Values.Sum(u => u.Templates.Count);
            switch (cmd)
            {
                case 0x03:
                    if (flag == 0x73) paramResposta = templates;
                    else if (flag == 0x74) paramResposta = (CAPACIDADE_TEMPLATES - templates) / Math.Max(1, parametrosSuprema[0x65]);
                    else if (flag == 0x64) paramResposta = tamanhoTemplate;
                    else if (!parametrosSuprema.TryGetValue(flag, out paramResposta)) status = 0x69;
                    Imprimir("SUPREMA SR 0x{0:X2} -> {1}", flag, paramResposta);
                    break;
                case 0x01:
                    parametrosSuprema[flag] = param;
                    if (flag == 0x64) tamanhoTemplate = param;
                    Imprimir("SUPREMA SW 0x{0:X2} = {1}{2}", flag, param, flag == 0x84 ? (param == 0x31 ? " (leitor ligado)" : " (leitor em manutencao)") : "");
                    break;
                case 0x02:
                    Imprimir("SUPREMA SF parametros salvos: {0}", string.Join(" ", parametrosSuprema.OrderBy(x => x.Key).Select(x => string.Format("{0:X2}={1}", x.Key, x.Value))));
                    break;
                case 0x86:
                    paramResposta = usuariosLeitor.Count;
                    dadosResposta = usuariosLeitor.Values.SelectMany(u => BitConverter.GetBytes(u.Id).Concat(new[] { (byte)u.Templates.Count, (byte)u.Admin, (byte)u.Seguranca, (byte)0 })).ToArray();
                    Imprimir("SUPREMA LTX -> {0} usuarios", usuariosLeitor.Count);
                    break;
                case 0x89:
                    UsuarioLeitor lido;
                    if (usuariosLeitor.TryGetValue(param, out lido)) dadosResposta = lido.Templates.SelectMany(t => t).ToArray(); else status = 0x69;
                    Imprimir("SUPREMA RTX {0} -> {1} bytes", param, dadosResposta.Length);
                    break;
                case 0x87:
                    if (dados.Length < 4 || dados.Length != 4 + dados[0] * tamanhoTemplate) { status = 0x82; break; }
                    if (templates + dados[0] > CAPACIDADE_TEMPLATES) { status = 0x6D; break; }
                    UsuarioLeitor novo = new UsuarioLeitor { Id = param, Admin = dados[1], Seguranca = dados[2] };
                    for (int t = 0; t < dados[0]; t++) novo.Templates.Add(dados.Skip(4 + t * tamanhoTemplate).Take(tamanhoTemplate).ToArray());
                    usuariosLeitor[param] = novo;
                    Imprimir("SUPREMA ETX usuario {0}: {1} templates", param, dados[0]);
                    break;
                case 0x17:
                    usuariosLeitor.Clear();
                    Imprimir("SUPREMA DA: todas as digitais apagadas");
                    break;
                case 0x16:
                    if (!usuariosLeitor.Remove(param)) status = 0x69;
                    Imprimir("SUPREMA DT {0}", param);
                    break;
                case 0x19:
                    if (param == 0) firmwareLeitor.Clear();
                    firmwareLeitor.AddRange(dados);
                    if (flag == 1) Imprimir("SUPREMA firmware do leitor recebido: {0} bytes, soma {1}", firmwareLeitor.Count, firmwareLeitor.Sum(x => (int)x));
                    break;
                default:
                    status = 0x75;
                    break;
            }
            byte[] r = new byte[13 + dadosResposta.Length];
            r[0] = 0x40; r[1] = cmd;
            BitConverter.GetBytes(paramResposta).CopyTo(r, 2);
            BitConverter.GetBytes(dadosResposta.Length).CopyTo(r, 6);
            r[10] = status;
            r[11] = (byte)r.Take(11).Sum(x => x);
            r[12] = 0x0A;
            dadosResposta.CopyTo(r, 13);
            return r;
        }

        void ImprimirLeitor()
        {
            Imprimir("leitor {0}: {1} usuarios, {2} templates de {3} bytes", leitor, usuariosLeitor.Count, usuariosLeitor.Values.Sum(u => u.Templates.Count), tamanhoTemplate);
            foreach (UsuarioLeitor u in usuariosLeitor.Values)
                Imprimir("  usuario {0}: {1} templates, soma {2}", u.Id, u.Templates.Count, u.Templates.Sum(t => t.Sum(x => (int)x)));
        }

        #endregion

        #region Helpers

        void Registrar(DateTime data, long cracha, byte tipo, byte fonte, char sentido, byte giro)
        {
            Registro r = new Registro { Nsr = ++ultimoNsr, DataHora = data, Cracha = cracha, Tipo = tipo, Fonte = fonte, Sentido = sentido, Giro = giro };
            registros.Add(r);
            Imprimir("registro {0}: {1:dd/MM/yyyy HH:mm:ss} cracha {2} {3} giro {4}", r.Nsr, r.DataHora, r.Cracha, r.Sentido, r.Giro);
        }

        /// <summary>A number as 8 BCD bytes, most significant first.</summary>
        static byte[] BcdNumero(long v)
        {
            byte[] r = new byte[8];
            for (int i = 7; i >= 0; i--, v /= 100) r[i] = Bcd((int)(v % 100));
            return r;
        }

        DateTime Agora()
        {
            return DateTime.Now + desvioRelogio;
        }

        static byte Bcd(int v) { return (byte)((v / 10) * 16 + v % 10); }
        static int DeBcd(byte b) { return (b >> 4) * 10 + (b & 0x0F); }

        static byte[] DataBcd(DateTime d, bool comHora)
        {
            byte[] r = { Bcd(d.Day), Bcd(d.Month), Bcd(d.Year % 100), Bcd(d.Hour), Bcd(d.Minute), Bcd(d.Second) };
            return comHora ? r : r.Take(3).ToArray();
        }

        static DateTime? LerDataBcd(byte[] d, int pos, bool comHora)
        {
            if (d.Length < pos + (comHora ? 6 : 3)) return null;
            try
            {
                return new DateTime(2000 + DeBcd(d[pos + 2]), DeBcd(d[pos + 1]), DeBcd(d[pos]),
                    comHora ? DeBcd(d[pos + 3]) : 0, comHora ? DeBcd(d[pos + 4]) : 0, comHora ? DeBcd(d[pos + 5]) : 0);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        static string Hex(byte[] b)
        {
            return BitConverter.ToString(b).Replace("-", "");
        }

        void Imprimir(string formato, params object[] args)
        {
            lock (Console.Out) Console.WriteLine("[" + numero + "] " + string.Format(CultureInfo.InvariantCulture, formato, args));
        }

        static void Iniciar(ThreadStart t)
        {
            new Thread(t) { IsBackground = true }.Start();
        }

        #endregion
    }
}
