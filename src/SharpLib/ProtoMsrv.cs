/*
 * Implements a framed request and acknowledge protocol on top of another link set as Channel. An
 * outgoing packet gets a 14-byte header and a body, each with its own CRC; the body from offset 14
 * is encoded with the session key, then everything from offset 4 with the fixed MSRV_KEY_1, and
 * the MSRV sign is put in front. Incoming bytes go through Receive, a byte-by-byte state machine
 * that finds the sign and the length, and then OnPacket, which decodes and checks the packet,
 * answers auth, sync and config requests itself, passes other requests and async packets to
 * PacketReceived, or matches an acknowledge to the pending request. Blocking calls such as Auth,
 * Sync and Config send a request, note its subpacket in _sendSubpacket and wait on _eventRead
 * until OnPacket delivers the matching acknowledge or the timeout runs out. Opening runs Auth,
 * Sync and Config in that order.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace SharpLib
{
    public class ProtoMsrv : LinkBase
    {
        public const string MSRV_SIGN = "MSRV";
        public const string MSRV_SIGN_SMS = "MSRS";
        public const string MSRV_PASS_DEFAULT = "11111   ";
        public const int MSRV_SIGN_LEN = 4;
        public const int MSRV_HLEN = 14;
        public const int MSRV_KEY_1 = 1403142540;
        public const int MSRV_TLEN = 23;
        public const int MSRV_BUF_SIZE = 8192;
        public const int MSRV_MAX_TRY_AUTH = 3;
        public const int MSRV_MAX_TRY_SYNC = 3;
        public const int MSRV_MAX_TRY_CFG = 1;
        public const int MSRV_DEFAULT_TIME_OUT = 5000;
        public const int MSRV_MI_TIME_OUT = 10000;
        public const int MSRV_DATA_TIME_OUT = 5000;
        public const int MSRV_ETH_TIME_OUT = 3000;
        public const int MSRV_USB_TIME_OUT = 3000;
        public const int MSRV_HOST_ADDR = 0;

        private LinkBase _channel;
        private int _timeOut;

        /// <summary>
        /// Receive's state: stages 0-3 match the sign letters, stage 4 waits for the length field
        /// and stage 5 collects the rest of the packet; _countIn counts bytes stored in _bufIn and
        /// _countExpect holds the length read from its first two bytes.
        /// </summary>
        private int _parserStage;
        private byte[] _bufIn;
        private int _countIn;
        private int _countExpect;

        /// <summary>
        /// OnPacket sets _eventRead when the awaited acknowledge arrives and leaves it in
        /// _readPacket; _sendSubpacket names the subpacket of the request still waiting, and goes
        /// back to Unknow after a match, a timeout or a cancel.
        /// </summary>
        private AutoResetEvent _eventRead;
        private AutoResetEvent _eventCancel;
        private MsrvPacket _readPacket;
        private MsrvSubpacket _sendSubpacket;

        private MsrvVersion _version;
        /// <summary>
        /// Session key for the packet body: random at construction, then replaced by SendAuthReq
        /// with its own random value or by OnPacket with the key carried in a received auth
        /// request.
        /// </summary>
        private uint _key;
        private uint _localId;
        private uint _remoteId;
        private string _pass;
        private MsrvConfigIdClient _configClient;
        private MsrvConfigIdNetwork _configNetwork;
        private MsrvConfigIdChannel _configChannel;

        public LinkBase Channel
        {
            get { return _channel; }
            // Chooses the USB timeout for USB channels and the default one otherwise, then
            // subscribes to the channel's events so received bytes reach Receive and a break
            // closes this link.
            set
            {
                _channel = value;

                if (_channel.ModTyp == ModuleTyp.ChannelUsb)
                    TimeOut = MSRV_USB_TIME_OUT;
                else
                    TimeOut = MSRV_DEFAULT_TIME_OUT;

                _channel.DataReceived += EventDataReceived;
                _channel.Break += EventDataBreak;
                return;
            }
        }

        public MsrvVersion Version
        {
            get { return _version; }
            set { _version = value; return; }
        }

        public uint LocalId
        {
            get { return _localId; }
            set { _localId = value; return; }
        }

        public uint RemoteId
        {
            get { return _remoteId; }
            set { _remoteId = value; return; }
        }

        public string Pass
        {
            get { return _pass; }
            set { _pass = value; return; }
        }

        public int TimeOut
        {
            get { return _timeOut; }
            set { _timeOut = value; return; }
        }

        public uint Key
        {
            get { return _key; }
        }

        public MsrvConfigIdClient ConfigClient
        {
            get { return _configClient; }
            set { _configClient = value; return; }
        }

        public MsrvConfigIdNetwork ConfigNetwork
        {
            get { return _configNetwork; }
            set { _configNetwork = value; return; }
        }

        public MsrvConfigIdChannel ConfigChannel
        {
            get { return _configChannel; }
            set { _configChannel = value; return; }
        }

        public event MsrvPacketReveivedHandler PacketReceived;

        public ProtoMsrv()
            : base(ModuleTyp.ProtoMsrv, "Msrv")
        {
            _channel = null;
            // Holds one packet without its sign; Receive starts over when the count reaches
            // MSRV_BUF_SIZE.
            _bufIn = new byte[MSRV_BUF_SIZE];
            ResetParser();

            _eventRead = new AutoResetEvent(false);
            _eventCancel = new AutoResetEvent(false);

            _version = MsrvVersion.Ver_11;
            _key = Rand.Get();
            _localId = 0;
            _remoteId = 0;
            _pass = MSRV_PASS_DEFAULT;

            _configClient = MsrvConfigIdClient.Unknow;
            _configNetwork = MsrvConfigIdNetwork.Network_1;
            _configChannel = MsrvConfigIdChannel.Unknow;
        }

        protected override string GetLinkName()
        {
            // Combines the module name with the local and remote ids, separated by dots.
            return string.Format("{0}.{1}.{2}", ModName, LocalId, RemoteId);
        }

        protected override bool OnOpen()
        {
            // Drops any partial input first; the && chain stops at the first step that fails, so
            // Sync is only sent after a successful Auth and Config only after Sync.
            ResetParser();

            if (Auth() == ProtoError.Ok && Sync() == ProtoError.Ok && Config() == ProtoError.Ok)
                return true;

            return false;
        }

        protected override bool OnClose()
        {
            return true;
        }

        protected override bool OnSend(byte[] buffer)
        {
            return _channel.SendBytes(buffer);
        }

        private void ResetParser()
        {
            _parserStage = 0;
            _countIn = 0;
            _countExpect = 0;
            return;
        }

        private void ResetProto()
        {
            // Called on a channel break, after the break event has been raised.
            State = LinkState.Closed;
            return;
        }

        /// <summary>
        /// The key is passed by value and then by ref to SKey, so any change SKey makes to it stays
        /// inside this call.
        /// </summary>
        public static byte[] Encode(byte[] buffer, int index, int size, uint key)
        {
            return SKey.Encode(buffer, index, size, ref key);
        }

        public static byte[] Decode(byte[] buffer, int index, int size, uint key)
        {
            return SKey.Decode(buffer, index, size, ref key);
        }

        public static uint GetKey1()
        {
            return MSRV_KEY_1;
        }

        /// <summary>
        /// Builds the auth key by cutting or padding the password with spaces to 8 characters,
        /// reading them as two little-endian 32-bit words and XOR-ing both with id. For pass "ab",
        /// the bytes are 61 62 20 20 20 20 20 20, so u = 0x20206261, u1 = 0x20202020 and the result
        /// is 0x00004241 ^ id.
        /// </summary>
        public uint GetKey2(string pass, uint id)
        {
            uint u;
            uint u1;
            byte[] bp = new byte[] { 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20 };

            if (pass.Length > 8)
                pass = pass.Substring(0, 8);
            else if (pass.Length < 8)
                pass = pass.PadRight(8, ' ');

            for (int i = 0; i < pass.Length; i++)
            {
                // Each character is cast to byte, which keeps only its low 8 bits.
                bp[i] = (byte)pass[i];
            }

            u = ExtensionBuffer.GetByte32Ex(bp, 0, Endianess.Little);
            u1 = ExtensionBuffer.GetByte32Ex(bp, 4, Endianess.Little);
            return u ^ u1 ^ id;
        }

        public static uint GetKey3()
        {
            return Rand.Get();
        }

        /// <summary>
        /// The new key is the first four bytes of the packet data, read little-endian; the random
        /// array only supplies four bytes to copy over.
        /// </summary>
        public uint ExtractKey(MsrvPacket packet)
        {
            byte[] bp = Rand.GetBuffer(4);
            Mem.Copy(bp, packet.Data, 4);
            return ExtensionBuffer.GetByte32Ex(bp, 0, Endianess.Little);
        }

        /// <summary>
        /// Returns a new array with one byte per sign character followed by buffer, so "MSRV" plus
        /// a 19-byte packet gives 23 bytes; an empty sign returns buffer itself.
        /// </summary>
        public static byte[] AddSign(string sign, byte[] buffer)
        {
            byte[] bp;
            int i;

            if (sign != string.Empty)
            {
                bp = new byte[buffer.Length + sign.Length];

                for (i = 0; i < sign.Length; i++)
                {
                    bp[i] = (byte)sign[i];
                }

                Array.Copy(buffer, 0, bp, sign.Length, buffer.Length);

                return bp;
            }

            return buffer;
        }

        /// <summary>
        /// Builds the packet: length 0-1, version 2, type 3, destination id 4-7, source id 8-11,
        /// header CRC 12-13, two random bytes 14-15, subpacket 16, data from 17, and two bytes for
        /// the body CRC at the end.
        /// </summary>
        public static byte[] PreparePacket(
            MsrvVersion version,
            MsrvTyp typ,
            uint destId,
            uint sourceId,
            uint key,
            MsrvSubpacket sp,
            byte[] buffer)
        {
            int size;
            byte[] bp;

            if (buffer != null)
            {
                size = buffer.Length;
                // MSRV_HLEN plus 5 adds the random bytes, the subpacket byte and the body CRC, so
                // a packet without data is 19 bytes long.
                bp = new byte[buffer.Length + MSRV_HLEN + 5];
            }
            else
            {
                size = 0;
                bp = new byte[MSRV_HLEN + 5];
            }

            // The length counts the whole packet without the sign, the length field included.
            Mem.PutByte16(bp, 0, (ushort)(size + MSRV_HLEN + 5), Endianess.Little);
            Mem.PutByte8(bp, 2, (byte)version);
            Mem.PutByte8(bp, 3, (byte)typ);
            Mem.PutByte32(bp, 4, destId, Endianess.Little);
            Mem.PutByte32(bp, 8, sourceId, Endianess.Little);
            // The header CRC covers only the two ids at bytes 4-11.
            Mem.PutByte16(bp, 12, Crc16.Get(bp, 4, 8), Endianess.Little);
            Mem.PutByte16(bp, 14, (ushort)Rand.Get(), Endianess.Little);
            Mem.PutByte8(bp, 16, (byte)sp);
            Mem.Copy(bp, 17, buffer);
            // The body CRC covers bytes 14 through 16+size, the random bytes, subpacket and data;
            // the two bytes after that range end the packet.
            Crc16.Check(bp, 14, (size + 3), true);
            // The body is encoded with the session key first, then bytes 4 to the end with
            // MSRV_KEY_1, so a receiver must undo the layers in reverse order; bytes 0-3 stay
            // plain so length, version and type are readable before any decoding. With no data,
            // the body layer covers 5 bytes and the outer one 15.
            bp = Encode(bp, 14, (size + 5), key);
            bp = Encode(bp, 4, (size + 5 + 14 - 4), MSRV_KEY_1);
            return bp;
        }

        /// <summary>
        /// Fills packet step by step and returns at the first failed check, so after a body CRC
        /// error Ver, Typ, DestId and SourceId are already set; OnPacket relies on that to choose a
        /// second key.
        /// </summary>
        public ProtoError CheckPacket(byte[] buffer, uint key, ref MsrvPacket packet)
        {
            int l;

            if (buffer == null || buffer.Length < 2)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, ProtoError.LenWrong.ToText());
                return ProtoError.LenWrong;
            }

            l = ExtensionBuffer.GetByte16Ex(buffer, 0, Endianess.Little);

            // The length field must equal the array length and be at least the 19 bytes of an
            // empty packet.
            if (buffer.Length != l || buffer.Length < 19)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, ProtoError.LenWrong.ToText());
                return ProtoError.LenWrong;
            }

            packet.Ver = (MsrvVersion)buffer[2];
            packet.Typ = (MsrvTyp)buffer[3];
            // Version and type are read before decoding because they sit in the plain first four
            // bytes.
            buffer = Decode(buffer, 4, buffer.Length - 4, MSRV_KEY_1);

            if (!Crc16.Check(buffer, 4, 8, false))
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, ProtoError.CrcHeader.ToText());
                return ProtoError.CrcHeader;
            }

            packet.DestId = ExtensionBuffer.GetByte32Ex(buffer, 4, Endianess.Little);
            packet.SourceId = ExtensionBuffer.GetByte32Ex(buffer, 8, Endianess.Little);
            // The body is decoded only after the outer layer is removed and the header CRC has
            // passed.
            buffer = Decode(buffer, 14, buffer.Length - 14, key);

            if (!Crc16.Check(buffer, 14, buffer.Length - 16, false))
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, ProtoError.CrcBody.ToText());
                return ProtoError.CrcBody;
            }

            packet.Sp = (MsrvSubpacket)buffer[16];
            // Data is everything between the subpacket byte and the trailing CRC, buffer.Length -
            // 19 bytes.
            packet.Data = Mem.Clone(buffer, 17, buffer.Length - 19);
            return ProtoError.Ok;
        }

        private void RaisePacketReceived(MsrvPacket packet)
        {
            if (PacketReceived != null)
                PacketReceived(this, packet);

            return;
        }

        private void EventDataBreak(object sender, ModuleEventArgs args)
        {
            RaiseBreak();
            ResetProto();
            return;
        }

        private void EventDataReceived(object sender, byte[] buffer)
        {
            Receive(buffer);
            return;
        }

        /// <summary>
        /// Feeds bytes one at a time, so a packet may arrive split over several calls or several
        /// packets may arrive in one. For "MSRV" followed by a 19-byte packet, the sign moves the
        /// stage from 0 to 4, the two length bytes give _countExpect 19, and the 19th stored byte
        /// hands the packet to OnPacket.
        /// </summary>
        public void Receive(byte[] buffer)
        {
            byte c;
            byte[] bs;

            for (int i = 0; i < buffer.Length; i++)
            {
                c = buffer[i];
                _bufIn[_countIn++] = c;

                switch (_parserStage)
                {
                    case 0:
                        // A byte that does not continue the sign sends the parser back to stage 0
                        // and discards what was stored.
                        if (c == (byte)'M')
                            _parserStage = 1;
                        else
                            _countIn = 0;

                        break;

                    case 1:
                        if (c == (byte)'S')
                            _parserStage = 2;
                        else
                        {
                            _parserStage = 0;
                            _countIn = 0;
                        }

                        break;

                    case 2:
                        if (c == (byte)'R')
                            _parserStage = 3;
                        else
                        {
                            _parserStage = 0;
                            _countIn = 0;
                        }

                        break;

                    case 3:
                        if (c == (byte)'V')
                        {
                            _parserStage = 4;
                            // The count is reset here so the sign is not kept, and _bufIn[0]
                            // becomes the first length byte.
                            _countIn = 0;
                        }
                        else
                        {
                            _parserStage = 0;
                            _countIn = 0;
                        }

                        break;

                    case 4:
                        // Two bytes are needed before the little-endian length can be read.
                        if (_countIn > 1)
                        {
                            _countExpect = ExtensionBuffer.GetByte16Ex(_bufIn, 0, Endianess.Little);
                            _parserStage = 5;
                        }

                        break;

                    case 5:
                        if (_countIn >= _countExpect)
                        {
                            // Exactly _countExpect bytes are passed on; the remaining bytes of
                            // this call are parsed from stage 0 again.
                            bs = Mem.Clone(_bufIn, 0, _countExpect);
                            OnPacket(bs);
                            ResetParser();
                        }

                        break;
                }

                // Drops the collected input once the buffer is full.
                if (_countIn >= MSRV_BUF_SIZE)
                    ResetParser();
            }

            return;
        }

        private void OnPacket(byte[] buffer)
        {
            MsrvPacket packet = new MsrvPacket();
            // The session key is tried first; only if that fails is the password-derived auth key
            // tried.
            ProtoError res = CheckPacket(buffer, Key, ref packet);
            uint k = 0;

            if (res != ProtoError.Ok)
            {
                if (packet.Ver == MsrvVersion.Ver_11) // для версии 11 всегда считаем ключ от paddingID = 0
                    k = GetKey2(Pass, 0);
                else // для версий 20+ ключ всегда считаем от paddingID
                    k = GetKey2(Pass, packet.DestId);

                res = CheckPacket(buffer, k, ref packet);

                if (res != ProtoError.Ok)
                    return; // пакет должен быть зашифрован либо на ключе обмена, либо на ключе авторизации

                // A packet that decodes only with the auth key is accepted just when it is an auth
                // packet.
                if (packet.Sp != MsrvSubpacket.Auth)
                    return; // но только авторизация должна быть шифрована ключем авторизации
            }

            // Only packets that passed both CRCs are traced and dispatched.
            TracePacket(false, packet.Typ, packet.Sp, packet.Data);

            switch (packet.Typ)
            {
                case MsrvTyp.Req:
                    switch (packet.Sp)
                    {
                        case MsrvSubpacket.Auth:
                            // An auth request is accepted only while the link is opened, opening
                            // or listening; the key from the request becomes the session key
                            // before the acknowledge is sent, so the acknowledge is encoded with
                            // that key.
                            if (State == LinkState.Opened || (State == LinkState.Opening) || (State == LinkState.Listen))
                            {
                                _key = ExtractKey(packet);
                                SendAuthAck();
                                State = LinkState.Opened;
                            }
                            else
                            {
                                TraceWarn("Соединение не установлено");
                            }
                            break;
                        case MsrvSubpacket.Sync:
                            // Sync and config requests are answered here and never reach
                            // PacketReceived.
                            SendSyncAck();
                            break;
                        case MsrvSubpacket.Config:
                            SendCfgAck();
                            break;
                        default:
                            RaisePacketReceived(packet);
                            break;
                    }
                    break;
                case MsrvTyp.Ack:
                    // An acknowledge counts only when it answers the pending request's subpacket;
                    // clearing _sendSubpacket before signalling makes a repeated acknowledge show
                    // up as unsolicited.
                    if (_sendSubpacket != MsrvSubpacket.Unknow && packet.Sp == _sendSubpacket)
                    {
                        _sendSubpacket = MsrvSubpacket.Unknow;
                        _readPacket = packet;
                        _eventRead.Set();
                    }
                    else
                    {
                        TraceWarn("Незапрашиваемый ответ");
                    }
                    break;
                case MsrvTyp.Async:
                    RaisePacketReceived(packet);
                    break;
                default:
                    break;
            }

            return;
        }

        /// <summary>
        /// Logs a line such as the direction word, then NAME_STACK, then the decoded details in
        /// brackets; an unknown type or subpacket is shown by its number and logged as a warning
        /// instead of info.
        /// </summary>
        private void TracePacket(bool output, MsrvTyp typ, MsrvSubpacket sp, byte[] data)
        {
            string stack;
            string info = "";
            string msg;
            bool err = false;
            int level;
            byte code;
            string title;

            if (output)
                title = "Передан";
            else
                title = "Принят";

            switch (typ)
            {
                case MsrvTyp.Req:
                    stack = "REQ";
                    break;
                case MsrvTyp.Ack:
                    stack = "ACK";
                    break;
                case MsrvTyp.Async:
                    stack = "ASYNC";
                    break;
                default:
                    stack = string.Format("TYP={0}", (byte)typ);
                    err = true;
                    break;
            }

            switch (sp)
            {
                case MsrvSubpacket.Test:
                    msg = "TEST";
                    break;
                case MsrvSubpacket.Auth:
                    msg = "AUTH";
                    break;
                case MsrvSubpacket.Config:
                    msg = "CFG";
                    break;
                case MsrvSubpacket.Diag:
                    msg = "DIAG";
                    break;
                case MsrvSubpacket.Service:
                    msg = "SERVICE";
                    break;
                case MsrvSubpacket.Record:
                    msg = "RECORD";
                    break;
                case MsrvSubpacket.Gps:
                    msg = "GPS";
                    break;
                case MsrvSubpacket.Event:
                    msg = "EVENT";
                    break;
                case MsrvSubpacket.Command:
                    msg = "CMD";
                    break;
                case MsrvSubpacket.Mftp:
                    msg = "MFTP";
                    break;
                case MsrvSubpacket.Info:
                    msg = "INFO";
                    break;
                case MsrvSubpacket.Sync:
                    msg = "SYNC";
                    break;
                case MsrvSubpacket.Rmi:
                    msg = "RMI";
                    break;
                case MsrvSubpacket.PostgreSql:
                    msg = "POSTGRE";
                    break;
                case MsrvSubpacket.Close:
                    msg = "CLOSE";
                    break;
                default:
                    msg = string.Format("SP={0}", (byte)sp);
                    err = true;
                    break;
            }

            switch (sp)
            {
                case MsrvSubpacket.Sync:
                    if (data != null && data.Length >= 4)
                        info = TimePacked.Extract(data, 0).ToDateTime().ToStringEx(TimeStampFormat.DateTime);
                    break;
                case MsrvSubpacket.Config:
                    if (typ == MsrvTyp.Req)
                    {
                        MsrvConfigIdClient client = MsrvConfigIdClient.Unknow;
                        MsrvConfigIdNetwork network = MsrvConfigIdNetwork.Unknow;
                        ByteList bl = new ByteList(data);

                        // Config payload is a run of id and value byte pairs; only the client type
                        // and network number are shown, other ids are read and skipped.
                        while (bl.Offset < bl.Count)
                        {
                            byte id = bl.GetByte8();
                            byte value = bl.GetByte8();

                            if (id == (byte)MsrvConfigId.TypClient)
                            {
                                client = (MsrvConfigIdClient)value;
                                info += "Client=" + client.ToString();
                            }
                            else if (id == (byte)MsrvConfigId.NumNetwork)
                            {
                                network = (MsrvConfigIdNetwork)value;
                                info += ", Network=" + network.ToString();
                            }
                        }
                    }

                    break;
                case MsrvSubpacket.Test:
                    if (typ == MsrvTyp.Req && data != null && data.Length >= 3)
                    {
                        // The high nibble of data[1] is the modem and the low nibble the network,
                        // each shown plus 1; modem 2 and net 3 sent by SendTestReq give 0x23,
                        // shown as modem 3 and network 4.
                        level = data[1];
                        level = level >> 4;
                        level += 1;
                        info = string.Format("Модем={0}, Сеть={1}, Уровень={2}", level, (data[1] & 0x0f) + 1, data[2]);
                    }

                    break;
                case MsrvSubpacket.Command:
                    if (data != null && data.Length >= 2)
                    {
                        // Command data begins with address and command number; an acknowledge adds
                        // a result byte at index 2.
                        code = data[0];
                        MsrvCommandCode com = (MsrvCommandCode)data[1];
                        info = string.Format("Адрес: {0}, Команда: {1}", code, com);

                        if (typ == MsrvTyp.Ack && data.Length >= 3)
                        {
                            MsrvCommandResult res = (MsrvCommandResult)data[2];
                            info += ", Результат: " + res.ToString();
                        }
                    }

                    break;
            }

            msg = string.Format("{0} {1}_{2}", title, msg, stack);

            if (info.IsValid())
                msg += string.Format(" ({0})", info);

            if (err)
                TraceWarn(msg);
            else
                TraceInfo(msg);

            return;
        }

        public bool SendPacket(
            MsrvVersion version,
            MsrvTyp typ,
            uint destId,
            uint sourceId,
            uint key,
            MsrvSubpacket sp,
            byte[] buffer)
        {
            // Traces the plain payload before it is encoded.
            TracePacket(true, typ, sp, buffer);
            buffer = PreparePacket(version, typ, destId, sourceId, key, sp, buffer);
            buffer = AddSign(MSRV_SIGN, buffer);

            // Only requests are recorded as pending, and this happens before the bytes go out so a
            // fast acknowledge can already be matched.
            if (typ == MsrvTyp.Req)
                _sendSubpacket = sp;

            return OnSend(buffer);
        }

        /// <summary>
        /// Uses the current version, sends to the remote id and gives the local id as source.
        /// </summary>
        public bool SendPacket(MsrvTyp typ, uint key, MsrvSubpacket sp, byte[] data)
        {
            return SendPacket(_version, typ, _remoteId, _localId, key, sp, data);
        }

        public bool SendAuthReq()
        {
            uint k = GetKey3();
            uint p;
            byte[] bp;

            // Version 11 always derives the auth key from id 0; later versions use the client's
            // id, which is the remote id on the server side and the local id on the client side,
            // matching OnPacket's use of the destination id.
            if (Server)
            {
                if (_version == MsrvVersion.Ver_11)
                    p = GetKey2(Pass, 0);
                else
                    p = GetKey2(Pass, _remoteId);
            }
            else
            {
                if (_version == MsrvVersion.Ver_11)
                    p = GetKey2(Pass, 0);
                else
                    p = GetKey2(Pass, _localId);
            }

            bp = new byte[4];
            Mem.PutByte32(bp, 0, k, Endianess.Little);
            // The new session key is stored before sending because the peer's acknowledge comes
            // back encoded with it.
            _key = k;
            return SendPacket(MsrvTyp.Req, p, MsrvSubpacket.Auth, bp);
        }

        public void SendAuthAck()
        {
            byte[] bp = new byte[4];
            // The acknowledge carries four random bytes, not a key.
            Mem.PutByte32(bp, 0, Rand.Get(), Endianess.Little);
            SendPacket(MsrvTyp.Ack, _key, MsrvSubpacket.Auth, bp);
            return;
        }

        public void SendSyncReq()
        {
            // Sync requests and acknowledges both carry the current packed time as a little-endian
            // 32-bit value.
            TimePacked cp = TimePacked.Now();
            byte[] bp = new byte[4];
            Mem.PutByte32(bp, 0, cp.Data32, Endianess.Little);
            SendPacket(MsrvTyp.Req, _key, MsrvSubpacket.Sync, bp);
            return;
        }

        public void SendSyncAck()
        {
            TimePacked cp = TimePacked.Now();
            byte[] bp = new byte[4];
            Mem.PutByte32(bp, 0, cp.Data32, Endianess.Little);
            SendPacket(MsrvTyp.Ack, _key, MsrvSubpacket.Sync, bp);
            return;
        }

        public void SendCfgReq()
        {
            ByteList cfg = new ByteList();

            cfg.AddByte8((byte)MsrvConfigId.TypClient);
            cfg.AddByte8((byte)_configClient);

            // The client type is always sent; the network number only when it is known.
            if (_configNetwork != MsrvConfigIdNetwork.Unknow)
            {
                cfg.AddByte8((byte)MsrvConfigId.NumNetwork);
                cfg.AddByte8((byte)_configNetwork);
            }

            byte[] bl = cfg.ToBuffer();
            SendPacket(MsrvTyp.Req, _key, MsrvSubpacket.Config, bl);
            return;
        }

        public void SendCfgAck()
        {
            SendPacket(MsrvTyp.Ack, _key, MsrvSubpacket.Config, null);
            return;
        }

        public void SendTestReq(int modem, int net, int level)
        {
            byte[] bp = null;

            // A modem of -1 sends a test request with no data, which is what the parameterless
            // SendTest uses.
            if (modem != -1)
            {
                bp = new byte[] { 0x12, (byte)((modem << 4) | (net & 0x0f)), (byte)level };
            }

            SendPacket(MsrvTyp.Req, _key, MsrvSubpacket.Test, bp);
            return;
        }

        public void SendTestAck()
        {
            SendPacket(MsrvTyp.Ack, _key, MsrvSubpacket.Test, null);
            return;
        }

        public void SendRecordReq(byte[] data)
        {
            SendPacket(MsrvTyp.Req, _key, MsrvSubpacket.Record, data);
            return;
        }

        public void SendRecordAck(byte[] data)
        {
            SendPacket(MsrvTyp.Ack, _key, MsrvSubpacket.Record, data);
            return;
        }

        public void SendCommandReq(byte adr, byte cmd, byte[] data)
        {
            byte[] buffer = null;

            if (data != null)
            {
                // The payload always starts with the address and command byte, followed by data
                // when there is any.
                buffer = new byte[data.Length + 2];
                buffer[0] = adr;
                buffer[1] = cmd;
                Mem.Copy(buffer, 2, data);
            }
            else
            {
                buffer = new byte[2];
                buffer[0] = adr;
                buffer[1] = cmd;
            }

            SendPacket(MsrvTyp.Req, _key, MsrvSubpacket.Command, buffer);
            return;
        }

        public void SendCommandAck(byte[] data)
        {
            SendPacket(MsrvTyp.Ack, _key, MsrvSubpacket.Command, data);
            return;
        }

        public void SendMftpReq(byte[] data)
        {
            SendPacket(MsrvTyp.Req, _key, MsrvSubpacket.Mftp, data);
            return;
        }

        public void SendMftpAck(byte[] data)
        {
            SendPacket(MsrvTyp.Ack, _key, MsrvSubpacket.Mftp, data);
            return;
        }

        public MsrvPacket WaitPacket(int timeout)
        {
            MsrvPacket res = null;

            // WaitAny returns the index of the signalled event, 0 for a received acknowledge and 1
            // for cancel, or WaitTimeout, handled by default; an AutoResetEvent resets itself when
            // it releases the wait.
            switch (WaitHandle.WaitAny(new WaitHandle[] { _eventRead, _eventCancel }, timeout))
            {
                case 0:
                    LastError = new ModuleError(ModuleErrorCode.Exception, SharpLib.ProtoError.Ok.ToText());
                    res = _readPacket;
                    break;

                case 1:
                    LastError = new ModuleError(ModuleErrorCode.Exception, SharpLib.ProtoError.Interrupted.ToText());
                    // Clearing the pending subpacket makes a late acknowledge show up as
                    // unsolicited instead of answering a later request.
                    _sendSubpacket = MsrvSubpacket.Unknow;
                    break;

                default:
                    LastError = new ModuleError(ModuleErrorCode.Exception, SharpLib.ProtoError.Timeout.ToText());
                    _sendSubpacket = MsrvSubpacket.Unknow;
                    break;
            }

            return res;
        }

        public ProtoError Auth()
        {
            MsrvPacket p;
            SendAuthReq();
            p = WaitPacket(TimeOut);
            // Any non-null packet counts as success; a cancel is also reported as Timeout, with
            // the real reason left in LastError.
            if (p != null) return ProtoError.Ok;
            TraceWarn(LastError.Message);
            return ProtoError.Timeout;
        }

        public ProtoError Sync()
        {
            MsrvPacket p;
            SendSyncReq();
            p = WaitPacket(TimeOut);
            if (p != null) return ProtoError.Ok;
            return ProtoError.Timeout;
        }

        public ProtoError Config()
        {
            MsrvPacket p;
            SendCfgReq();
            p = WaitPacket(TimeOut);
            if (p != null) return ProtoError.Ok;
            return ProtoError.Timeout;
        }

        public ProtoError SendTest(int modem, int net, int level)
        {
            MsrvPacket p;
            SendTestReq(modem, net, level);
            p = WaitPacket(TimeOut);
            if (p != null) return ProtoError.Ok;
            return ProtoError.Timeout;
        }

        public ProtoError SendTest()
        {
            return SendTest(-1, -1, -1);
        }

        /// <summary>
        /// Concatenates the buffers of all records into one record request and waits for its
        /// acknowledge; an empty list sends an empty payload.
        /// </summary>
        public ProtoError SendRecords(List<MsrvRecord> records)
        {
            ByteList bl = new ByteList();
            foreach (MsrvRecord r in records)
            {
                byte[] rb = r.Buffer;
                bl.AddBuffer(rb);
            }

            byte[] b = bl.ToBuffer();
            SendRecordReq(b);
            MsrvPacket p = WaitPacket(TimeOut);
            if (p != null) return ProtoError.Ok;
            return ProtoError.Timeout;
        }

        public ProtoError SendRecord(MsrvRecord record)
        {
            List<MsrvRecord> records = new List<MsrvRecord> { record };
            return SendRecords(records);
        }

        //Отправка пакета, требующего обязательного ответа
        //Если не дождался ответа или ответ неверный - возвращает null,
        //иначе возвращается ответ в виде бинарного массива
        public byte[] SendPacketGetAnswer(MsrvSubpacket subPacket, byte cmdAdr, int cmdNumber, byte[] cmdData)
        {
            // Only command packets get the address and number prefix; cmdNumber is cut to its low
            // byte.
            List<byte> buffer = new List<byte>();
            if (subPacket == MsrvSubpacket.Command)
            {
                buffer.Add(cmdAdr);
                buffer.Add((byte)cmdNumber);
            }
            if (cmdData != null) buffer.AddRange(cmdData);

            //Пытаемся отправить пакет
            if (!SendPacket(MsrvTyp.Req, Key, subPacket, buffer.ToArray()))
            {
                // On a send failure the channel's error is copied so the caller sees why.
                LastError = Channel.LastError;
                return null;
            }
            //Ждем ответа
            MsrvPacket pk = WaitPacket(TimeOut);
            if (pk != null)
            {
                //Если это ответ на команду ожидаем в ответе адрес и номер
                if (subPacket == MsrvSubpacket.Command)
                {
                    // A command reply is at least address, number and result; on success the whole
                    // data array is returned, those three bytes included.
                    if (pk.Data.Length >= 3)
                    {
                        //Проверяем правильность команды и адреса
                        if ((pk.Data[0] == cmdAdr) && (pk.Data[1] == (byte)cmdNumber))
                        {
                            //Проверяем результат выполнения команды
                            if (pk.Data[2] != (int)MsrvCommandResult.Ok)
                            {
                                //Если ошибка - сохраняем её
                                LastError = new ModuleError(ModuleErrorCode.Exception, MsrvCommand.GetText((MsrvCommandResult)pk.Data[2]));
                                return null;
                            }
                            else
                            {
                                //Все нормально - возвращаем массив данных
                                return pk.Data;
                            }
                        }
                        else
                        {
                            //Не совпал номер команды и адрес
                            LastError = new ModuleError(ModuleErrorCode.Exception, ProtoError.WrongParam.ToText());
                            return null;
                        }
                    }
                    else
                    {
                        //Ошибка длины принятого пакета
                        LastError = new ModuleError(ModuleErrorCode.Exception, "ошибка длины принятого пакета");
                        return null;
                    }
                }
                else
                {
                    // Replies to other subpackets are returned without any content check.
                    return pk.Data;
                }
            }
            else
            {
                //Таймаут
                return null;
            }
        }
    }
}
