/*
 * Describes Mirevel device versions, sends device commands through a native client library loaded
 * at run time, and provides a base for commands along with the text for their result codes.
 * MirevelDeviceVersion holds a serial, a device type and a version made of Hi, Lo, a letter or
 * number Lit and a base, and converts them to and from a 9-byte record. ProtoMscLib's Open loads
 * the library from DllPath, binds its exports, initializes it, creates a client handle and
 * connects with the Auth settings; Close disconnects and frees it. Between those two calls,
 * SendPacketGetAnswer builds a request for the device chosen by DestinationSerial and sends it
 * through MscIoCtrl, which turns library results into LastError. MsrvCommand leaves building
 * request data and reading replies to subclasses, and its GetText supplies the wording for failed
 * command results.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Diagnostics;
using System.Windows;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace SharpLib
{
    //-=-=-=-=-=-=-=-=-=-=-=
    //Версия устройства: тип, версия прошивки, база
    //-=-=-=-=-=-=-=-=-=-=-=
    #region MirevelDeviceVersion
    public class MirevelDeviceVersion : IMarshalBuffer
    {
        /// <summary>
        /// Not part of any version text; it is only carried through copies and the binary record,
        /// where it takes the first four bytes.
        /// </summary>
        private UInt32 _serial;
        private MirevelDeviceTyp _typ;
        /// <summary>
        /// Hi and Lo are printed as Hi.Lo; UpgradeToRelease raises Lo, or makes the version 1.0
        /// when Hi is 0.
        /// </summary>
        private byte _hi;
        private byte _lo;
        /// <summary>
        /// A value of 0 or a space means release; any other value marks a beta and is shown as a
        /// suffix after a third dot.
        /// </summary>
        private byte _lit;
        /// <summary>
        /// Printed after the version by ToString and left unchanged by UpgradeToRelease.
        /// </summary>
        private byte _base;

        public UInt32 Serial
        {
            get { return _serial; }
            set { _serial = value; }
        }

        public MirevelDeviceTyp Typ
        {
            get { return _typ; }
            set { _typ = value; }
        }

        public byte Hi
        {
            get { return _hi; }
            set { _hi = value; }
        }

        public byte Lo
        {
            get { return _lo; }
            set { _lo = value; }
        }

        public byte Lit
        {
            get { return _lit; }
            set { _lit = value; }
        }

        public byte Base
        {
            get { return _base; }
            set { _base = value; }
        }

        /// <summary>
        /// Combines the type description from MirevelDevices.GetDesc with ToString, so Hi 1, Lo 2,
        /// a release Lit and Base 3 give the description followed by "(1.2 база: 3)".
        /// </summary>
        public string Title
        {
            get { return String.Format("{0} ({1})", MirevelDevices.GetDesc(Typ), ToString()); }
        }

        public bool IsBeta
        {
            // A Lit of 0 or a space (0x20) marks a release; any other byte, such as 'b' or 3,
            // marks a beta.
            get { return (Lit != 0 && Lit != ' '); }
        }

        /// <summary>
        /// The other constructors chain here, so Typ starts as Unknow and every number as zero
        /// unless they set it.
        /// </summary>
        public MirevelDeviceVersion()
        {
            Typ = MirevelDeviceTyp.Unknow;
        }

        /// <summary>
        /// Fills every field from a buffer laid out as ToBuffer writes it; see FromBuffer.
        /// </summary>
        public MirevelDeviceVersion(byte[] buffer)
            : this()
        {
            FromBuffer(buffer);
        }

        /// <summary>
        /// With this form Serial stays 0 and Typ stays Unknow.
        /// </summary>
        public MirevelDeviceVersion(byte hi, byte lo, byte lit, byte verBase)
            : this()
        {
            _hi = hi;
            _lo = lo;
            _lit = lit;
            _base = verBase;
        }

        /// <summary>
        /// Same as the four-byte form but also sets the type, which Title turns into a description.
        /// </summary>
        public MirevelDeviceVersion(MirevelDeviceTyp typ, byte hi, byte lo, byte lit, byte verBase)
            : this(hi, lo, lit, verBase)
        {
            _typ = typ;
        }

        /// <summary>
        /// Builds Hi.Lo, then for a beta adds a dot and Lit: a lowercase letter is shown as that
        /// letter, any other value as its decimal number. Hi 1, Lo 2, Lit 'b' gives "1.2.b"; Lit 5
        /// gives "1.2.5"; Lit 0 or a space gives "1.2".
        /// </summary>
        public string ToStringCompact()
        {
            string value = Hi + "." + Lo;
            if (IsBeta)
            {
                value += ".";
                if (Lit >= 'a' && Lit <= 'z')
                {
                    value += Conv.ByteToChar(Lit);
                }
                else
                {
                    value += Lit;
                }
            }
            return value;
        }

        /// <summary>
        /// Adds the base to the compact form, for example "1.2.b база: 7".
        /// </summary>
        public override string ToString()
        {
            return ToStringCompact() + " база: " + Base;
        }

        /// <summary>
        /// Returns a new object and never changes this one; a release version comes back as an
        /// unchanged copy with the same serial and type.
        /// </summary>
        public MirevelDeviceVersion UpgradeToRelease()
        {
            var ver = new MirevelDeviceVersion();
            ver.Serial = Serial;
            ver.Typ = Typ;
            ver.Hi = Hi;
            ver.Lo = Lo;
            ver.Lit = Lit;
            ver.Base = Base;

            if (IsBeta)
            {
                // A beta is promoted to the next release. With Hi 0 the result is 1.0 (0.9.a
                // becomes 1.0); otherwise Lo goes up by one (2.4.3 becomes 2.5). Lo is a byte, so
                // in an unchecked context 255 wraps to 0 and Hi stays as it is.
                if (ver.Hi == 0) { ver.Hi += 1; ver.Lo = 0; }
                else { ver.Lo += 1; }

                // A letter suffix is replaced by a space and a numeric suffix by 0; both make
                // IsBeta false on the result.
                if (ver.Lit >= 'a' && ver.Lit <= 'z')
                {
                    ver.Lit = (byte)' ';
                }
                else
                {
                    ver.Lit = 0;
                }
            }

            return ver;
        }

        /// <summary>
        /// Record layout is 9 bytes: the serial as 4 little-endian bytes, then one byte each for
        /// type, Hi, Lo, Lit and Base. FromBuffer reads the fields back in the same order, so the
        /// two must change together.
        /// </summary>
        public byte[] ToBuffer()
        {
            var buffer = new ByteList();
            buffer.AddByte32(Serial, Endianess.Little);
            // The type is stored as a single byte, so only the low 8 bits of its value survive the
            // cast.
            buffer.AddByte8((byte)Typ);
            buffer.AddByte8(Hi);
            buffer.AddByte8(Lo);
            buffer.AddByte8(Lit);
            buffer.AddByte8(Base);
            return buffer.Buffer;
        }

        /// <summary>
        /// Reads from the start of the buffer in ToBuffer's order, so a ToBuffer then FromBuffer
        /// round trip restores all six fields.
        /// </summary>
        public void FromBuffer(byte[] buffer)
        {
            var bl = new ByteList(buffer);
            Serial = bl.GetByte32(Endianess.Little);
            Typ = (MirevelDeviceTyp)bl.GetByte8();
            Hi = bl.GetByte8();
            Lo = bl.GetByte8();
            Lit = bl.GetByte8();
            Base = bl.GetByte8();
        }
    }
    #endregion

    //-=-=-=-=-=-=-=-=-=-=-=
    //Другие классы для связи
    //-=-=-=-=-=-=-=-=-=-=-=
    #region ProtoMscLib
    /// <summary>
    /// Реализация протокола пакетной связи обработкой в библиотеке связи с ПЦН (MscLib)
    /// </summary>
    public class ProtoMscLib : LinkBase
    {
        // Название модуля
        private const string LIB_NAME = "MS_ServerClientLib.dll";

        // Есть отдельный клиент для той же библиотеки для проекта SIBIR
        private bool _isSibir;

        // Текущий серийник назначения
        private uint _destinationSerial;

        // Блокировка ввода вывода
        private object _ioLocker;

        /// <summary>
        /// Host, port, login and password that OnOpen hands to the library's open call; they must
        /// be set before Open.
        /// </summary>
        private string _authIp;
        private ushort _authPort;
        private string _authName;
        private string _authPass;
        /// <summary>
        /// Path passed to LoadLibraryEx by MscLoad.
        /// </summary>
        private string _dllPath;
        /// <summary>
        /// Passed to the library at initialization. Holding it in a field keeps the delegate
        /// reachable for the garbage collector while the native side may call it.
        /// </summary>
        private ClientLibCallbackDelegate _clientLibCallback;

        // Доп. инфа
        private string _info;

        // Текущий идентификатор соединения
        private int _hClient;

        // Идентификатор модуля
        private IntPtr _hDll;

        // Признак включения модуля
        private bool _isDllInitialized;

        // Буфер событий
        private byte[] _eventBuffer;

        #region Свойства

        /// <summary>
        /// destinationSerial: Сделать выбранным текущее соединение в серийником от которого будем слать и принимать данные
        /// </summary>
        public uint DestinationSerial
        {
            // Устанавливается
            set
            {
                // Only ever written; SendPacketGetAnswer refuses to send while it is 0, which is
                // its value after construction.
                _destinationSerial = value;
            }
        }

        public string AuthIp
        {
            get { return _authIp; }
            set { _authIp = value; }
        }

        public ushort AuthPort
        {
            get { return _authPort; }
            set { _authPort = value; }
        }

        public string AuthName
        {
            get { return _authName; }
            set { _authName = value; }
        }

        public string AuthPass
        {
            get { return _authPass; }
            set { _authPass = value; }
        }

        /// <summary>
        /// Text from the library's info query. MscLoad sets it, MscUnload clears it to empty, and
        /// it holds a placeholder when the library returned empty text.
        /// </summary>
        public string LibInfo
        {
            get { return _info; }
        }

        public string DllPath
        {
            get { return _dllPath; }
            set { _dllPath = value; }
        }

        /// <summary>
        /// Client type sent through SET_CLI_TYPE before connecting; -1, the constructor's value,
        /// skips that step.
        /// </summary>
        public int CliTyp { get; set; }
        #endregion

        #region Конструктор
        ////////////////////////////////////////////////////////////
        // ПРОТОКОЛА, Конструктор класса - инициализация класса ПРОТОКОЛА
        public ProtoMscLib(bool isSibir)
            : base(ModuleTyp.ProtMscLib, "MscLib")
        {
            // Если клиент использует в качестве источника данных SIBIR
            _isSibir = isSibir;

            // Параметры прибора
            _destinationSerial = 0;

            // Параметры логина и пароля
            AuthIp = "";
            AuthPort = 0;
            AuthName = "";
            AuthPass = "";
            CliTyp = -1;

            // Блокировка ввода вывода
            _ioLocker = new System.Object();

            // Инфа по библиотеке
            _info = "";

            // Флаг работы
            _hClient = -1;

            // Коллбэк
            _clientLibCallback = ClientLibCallbackHandler;

            // Модуль и подключение
            _hDll = IntPtr.Zero;
            // Together with _hClient at -1, these describe the state before MscLoad: nothing
            // loaded and nothing initialized.
            _isDllInitialized = false;

            ////////////////
            // Буфер событий
            _eventBuffer = new byte[10000];

            // Функции библиотеки
            dll_Initialize = null;
            // The delegates stay null until MscLoad binds them, so none of them can be called
            // before Open succeeds.
            dll_GetInfo = null;
            dll_Create = null;
            dll_Finalize = null;
            dll_Open = null;
            dll_Close = null;
            dll_IsConnected = null;
            dll_IOCtrl = null;
            dll_GetLastError = null;
            dll_ReadEvent = null;
        }
        #endregion
        /////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Выдать имя соединения
        /// </summary>
        protected override string GetLinkName()
        {
            return String.Format("{0}", ModName);
        }

        /// <summary>
        /// Открыть соединение
        /// </summary>
        protected override bool OnOpen()
        {
            // Загружаем библиотеку и подключаемся к ПЦН 
            if (!MscLoad()) { return false; }
            // When loading works but connecting fails, the library is unloaded at once, so a
            // failed Open leaves no handle or module behind; LastError keeps the connect error
            // unless the unload itself fails.
            if (!MscConnect(AuthIp, AuthPort, AuthName, AuthPass, CliTyp)) { MscUnload(); return false; }
            return true;
        }

        /// <summary>
        /// Закрыть соединение
        /// </summary>
        protected override bool OnClose()
        {
            // Отключаемся от ПЦН и выгружаем библиотеку
            bool ret = true;
            // Both steps run even when disconnecting fails, so the module is freed anyway. The
            // result is false if either step failed, and LastError holds the error from the later
            // step.
            if (!MscDisconnect()) { ret = false; }
            if (!MscUnload()) { ret = false; }

            return ret;
        }

        /// <summary>
        /// Отправить буфер
        /// </summary>
        protected override bool OnSend(byte[] buffer)
        {
            return true;
        }

        /// <summary>
        /// Обработчик ответов от библиотеки Msc
        /// </summary>
        private int ClientLibCallbackHandler(IntPtr parameter, int eventCode, IntPtr pInBuffer, int pInBufferSize, IntPtr pOutBuffer, int pOutBufferSize, IntPtr returnBytes)
        {
            return 0;
        }
        #region Функции импорта
        
        // MsrvChannel
        private delegate ClientLibResult dll_InitializeDelegate(ClientLibCallbackDelegate callback);
        private delegate ClientLibResult dll_FinalizeDelegate();
        private delegate ClientLibResult dll_GetInfoDelegate(byte[] buffer, int size);
        
        // msc
        private delegate ClientLibResult dll_CreateDelegate(IntPtr callbackParam, out int hClient);
        /// <summary>
        /// Each delegate must match the parameters of its native export, since a mismatch is not
        /// detected when the pointer is wrapped.
        /// </summary>
        private delegate ClientLibResult dll_OpenDelegate(int hClient, string host, int port, string login, string pass);
        private delegate ClientLibResult dll_CloseDelegate(int hClient);
        private delegate ClientLibResult dll_IsConnectedDelegate(int hClient);
        /// <summary>
        /// IOCtrl takes raw pointers for both buffers and reports through pnReturnBytes how many
        /// bytes it wrote to the output.
        /// </summary>
        private delegate ClientLibResult dll_IOCtrlDelegate(int hClient, int nCode, IntPtr pInBuffer, int nInBufferSize, IntPtr pOutBuffer, int nOutBufferSize, out uint pnReturnBytes);
        private delegate ClientLibResult dll_GetLastErrorDelegate(int hClient, byte[] buffer, int size);
        private delegate ClientLibResult dll_ReadEventDelegate(int hClient, byte[] szBuffer, int nBufferSize);
        
        // Создаем экземпляры делегатов
        private dll_InitializeDelegate dll_Initialize = null;
        private dll_GetInfoDelegate dll_GetInfo = null;
        private dll_CreateDelegate dll_Create = null;
        private dll_FinalizeDelegate dll_Finalize = null;
        private dll_OpenDelegate dll_Open = null;
        private dll_CloseDelegate dll_Close = null;
        private dll_IsConnectedDelegate dll_IsConnected = null;
        private dll_IOCtrlDelegate dll_IOCtrl = null;
        private dll_GetLastErrorDelegate dll_GetLastError = null;

        // Чтение событий
        private dll_ReadEventDelegate dll_ReadEvent = null;
        #endregion
        
        #region Библиотека Msc

        // Отправка пакета и прием ответа через библиотеку
        public override byte[] SendPacketGetAnswer(MsrvSubpacket subPacket, byte cmdAdr, int cmdNumber, byte[] cmdData, int timeoutMsOverride = 0)
        {
            // Holds the lock for the whole exchange so that calls from several threads can't
            // interleave. The request is the serial and the subpacket code as 4 bytes each in
            // BitConverter's machine order, then, for a simple command, the address and the
            // command number, then cmdData. On a little-endian machine, serial 0x01020304,
            // Command, address 5, number 7 and data {9} give 04 03 02 01, the four code bytes,
            // then 05 07 09: 11 bytes in all.
            lock (_ioLocker)
            {
                ///////////////////////////////////////////////////////
                // Проверки
                if (_destinationSerial == 0)
                {
                    LastError = new ModuleError(ModuleErrorCode.Exception, "активное устройство не выбрано");
                    return null;
                }

                //////////////////////////////////////////
                // Формируем буфер для отправки в ПЦН

                List<byte> out_data = new List<byte>();

                //////////////
                // Активный серийник
                out_data.AddRange(BitConverter.GetBytes(_destinationSerial));

                //////////////
                // Код команды
                out_data.AddRange(BitConverter.GetBytes((int)subPacket));

                //////////////
                // Если используется простая команда то накидываем её код
                if (subPacket == MsrvSubpacket.Command)
                {
                    // Команда и адрес
                    out_data.Add(cmdAdr);
                    // Only the low byte of cmdNumber is sent, so 300 goes out as 44.
                    out_data.Add((byte)cmdNumber);
                }

                //////////////
                // Копируем данные
                if (cmdData != null)
                {
                    // With null data only the header is sent.
                    out_data.AddRange(cmdData);
                }

                /////////////////////////////////////////////////////////////////////////////////////
                // Вызываем функцию ПЦН для записи данных в канал + принимает ответ
                byte[] in_data = null;
                // The reply buffer is 4096 bytes, and MscIoCtrl treats a reply that fills it
                // completely as overflow, so the longest reply accepted is 4095 bytes.
                if (MscIoCtrl((int)ClientLibIoctrl.CLIENT_LIB_IOCTRL_SEND_DEVICE_COMMAND, out_data.ToArray(), out in_data, 4096))
                {
                    //////////////
                    // Делаем безопасное снятие байта кода результата
                    if (in_data.Length < 3)
                    {
                        // A reply shorter than 3 bytes is rejected for every subpacket type, not
                        // only for commands.
                        LastError = new ModuleError(ModuleErrorCode.Exception, "ошибка длины принятого пакета");
                        return null;
                    }
                }
                else
                {
                    // Ошибка выставляется внутри MscIoCtrl()
                    return null;
                }

                /////////////////////////////////////////////////////////////////////////////////////
                // Проверяем код ответа, если это ошибка то выдаем ошибку
                if (subPacket == MsrvSubpacket.Command)
                {
                    int result_code = 0;

                    // 2 - это смещение кода результата для простых команд
                    if (in_data.Length > 2)
                    {
                        // For a simple command, byte 2 of the reply is the result code. Any value
                        // other than Ok becomes LastError with GetText's wording and the reply is
                        // dropped. Other subpacket types get the whole reply back without this
                        // check.
                        result_code = in_data[2];
                    }

                    if (result_code != (int)MsrvCommandResult.Ok)
                    {
                        string errorText = MsrvCommand.GetText((MsrvCommandResult)result_code);
                        LastError = new ModuleError(ModuleErrorCode.Exception, "код ошибки от устройства: " + errorText);
                        return null;
                    }
                }

                ///////////////////////////////////////////////////////
                return in_data;
            }
        }

        // Загрузить библиотеку Msc
        private bool MscLoad()
        {
            // Refuses to load twice: a live client handle or a module that is still held means
            // MscUnload has not run since the last load.
            if (_hClient != -1)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Повторная загрузка модуля связи с ПЦН отменена");
                return false;
            }

            if (_hDll != IntPtr.Zero)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Предыдущий модуль связи с ПЦН не выгружен, загрузка отменена");
                return false;
            }

            // Сброс текста версии
            _info = "";

            //////////////////////
            // Подгружаем библиотеку
            try
            {
                // A failed load normally shows up as a null handle, which is handled below; the
                // catch covers an exception from the call itself.
                _hDll = NativeMethods.LoadLibraryEx(DllPath, IntPtr.Zero, 0);
            }
            catch
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Исключение загрузки модуля связи с ПЦН: " + DllPath);
                return false;
            }

            if (_hDll == IntPtr.Zero)
            {
                uint error_code = NativeMethods.GetLastError();
                LastError = new ModuleError(ModuleErrorCode.Exception, "Модуль связи с ПЦН не загружен: " + DllPath);
                return false;
            }

            // Получаем функции
            dll_Initialize = (dll_InitializeDelegate)Marshal.GetDelegateForFunctionPointer(NativeMethods.GetProcAddress(_hDll, "msc_Initialize"), typeof(dll_InitializeDelegate));
            // Each export is looked up by its msc_ name and wrapped in the matching delegate type;
            // every later call into the library goes through these bindings.
            dll_GetInfo = (dll_GetInfoDelegate)Marshal.GetDelegateForFunctionPointer(NativeMethods.GetProcAddress(_hDll, "msc_GetInfo"), typeof(dll_GetInfoDelegate));
            dll_Create = (dll_CreateDelegate)Marshal.GetDelegateForFunctionPointer(NativeMethods.GetProcAddress(_hDll, "msc_Create"), typeof(dll_CreateDelegate));
            dll_Finalize = (dll_FinalizeDelegate)Marshal.GetDelegateForFunctionPointer(NativeMethods.GetProcAddress(_hDll, "msc_Finalize"), typeof(dll_FinalizeDelegate));
            dll_Open = (dll_OpenDelegate)Marshal.GetDelegateForFunctionPointer(NativeMethods.GetProcAddress(_hDll, "msc_Open"), typeof(dll_OpenDelegate));
            dll_Close = (dll_CloseDelegate)Marshal.GetDelegateForFunctionPointer(NativeMethods.GetProcAddress(_hDll, "msc_Close"), typeof(dll_CloseDelegate));
            
            dll_IsConnected = (dll_IsConnectedDelegate)Marshal.GetDelegateForFunctionPointer(NativeMethods.GetProcAddress(_hDll, "msc_IsConnected"), typeof(dll_IsConnectedDelegate));
            
            dll_IOCtrl = (dll_IOCtrlDelegate)Marshal.GetDelegateForFunctionPointer(NativeMethods.GetProcAddress(_hDll, "msc_IOCtrl"), typeof(dll_IOCtrlDelegate));
            dll_GetLastError = (dll_GetLastErrorDelegate)Marshal.GetDelegateForFunctionPointer(NativeMethods.GetProcAddress(_hDll, "msc_GetLastError"), typeof(dll_GetLastErrorDelegate));

            // Чтение событий
            dll_ReadEvent = (dll_ReadEventDelegate)Marshal.GetDelegateForFunctionPointer(NativeMethods.GetProcAddress(_hDll, "msc_ReadEvent"), typeof(dll_ReadEventDelegate));

            // Инициадизируем сетевую подсистему Win32
            ClientLibResult result = dll_Initialize(_clientLibCallback);
            // From here each step runs only if the previous one returned Ok, and any failure
            // unloads the module and leaves _hClient at -1. The message is set after unloading, so
            // LastError keeps it.
            if (result != ClientLibResult.Ok)
            {
                MscUnload();
                LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка загрузки модуля связи с ПЦН при инициализации сетевой подсистемы");
            }

            // Загружаем информацию о модуле
            byte[] info = new byte[4096];
            int hClient = -1;
            if (result == ClientLibResult.Ok)
            {
                // Set before the info query so that if a later step fails, MscUnload also calls
                // the library's finalize.
                _isDllInitialized = true;
                result = dll_GetInfo(info, info.Length);
                if (result != ClientLibResult.Ok)
                {
                    MscUnload();
                    LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка загрузки модуля связи с ПЦН при запросе версии");
                }
            }

            // Сохраняем информацию о модуле
            if (result == ClientLibResult.Ok)
            {
                // The text ends at the first zero byte. If there is none, all 4096 bytes are used.
                // Bytes are decoded with the system ANSI code page (code page 0).
                int index;
                for (index = 0; index < info.Length; index++)
                {
                    if (info[index] == 0) { break; }
                }
                if (index > 0)
                {
                    _info = System.Text.Encoding.GetEncoding(0).GetString(info, 0, index);
                }
                else
                {
                    _info = "Нет информации о модуле";
                }
            }

            // Создаем модуль передачи данных для клиента ПЦН
            if (result == ClientLibResult.Ok)
            {
                // Passes IntPtr.Zero as the callback parameter. The new handle is stored only on
                // success; until then _hClient stays -1.
                result = dll_Create(IntPtr.Zero, out hClient);
                if (result != ClientLibResult.Ok)
                {
                    MscUnload();
                    LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка загрузки модуля связи с ПЦН при инициализации клиента");
                }
            }

            if (result != ClientLibResult.Ok)
            {
                return false;
            }

            // Storing the handle is the last step, and it is the flag that MscConnect, MscIoCtrl,
            // MscIsConnected and MscReadEvent test to see that the module is ready.
            _hClient = hClient;

            return true;
        }

        // Выгрузить библиотеку Msc
        private bool MscUnload()
        {
            // Clears the info and the handle, finalizes the library only if initialization
            // succeeded, then frees the module. Each step checks its own flag, so it works at any
            // stage of a partial load, and a second call does nothing and returns true.
            bool ret = true;

            ////////////////
            // Сбрасываем версию модуля
            _info = "";

            ////////////////
            // Чистим переменные
            _hClient = -1;

            ////////////////
            // Выключаем сетевую систему
            if (_isDllInitialized)
            {
                // Finalize runs before FreeLibrary, while the export is still loaded.
                dll_Finalize();
                _isDllInitialized = false;
            }

            ////////////////
            // Выгружаем модуль
            if (_hDll != IntPtr.Zero)
            {
                // A FreeLibrary failure is reported, but the handle is cleared anyway, so a later
                // MscLoad is not blocked by it.
                if (!NativeMethods.FreeLibrary(_hDll))
                {
                    if (ret)
                    {
                        LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка выгрузки модуля связи с ПЦН");
                        ret = false;
                    }
                }
                _hDll = IntPtr.Zero;
            }

            return ret;
        }

        // Подключиться к ПЦН
        private bool MscConnect(string host, int port, string login, string pass, int cliTyp)
        {
            // Requires a loaded client and no existing connection; both refusals set LastError and
            // leave the state unchanged.
            if (_hClient == -1)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка подключения к ПЦН, модуль связи не загружен");
                return false;
            }

            if (MscIsConnected())
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Повторное подключение к ПЦН отменено");
                return false;
            }

            // Определяем протокол для обмена пакетами при коннекте
            if (cliTyp != -1)
            {
                // The client type is sent as 4 bytes, its low byte followed by three zeros, so
                // cliTyp 2 gives 02 00 00 00. An output size of 0 means no reply is expected, and
                // the connect continues whatever this call returns.
                List<byte> buffer = new List<byte>();
                buffer.Add((byte)cliTyp);
                buffer.Add((byte)0);
                buffer.Add((byte)0);
                buffer.Add((byte)0);
                byte[] dummy = null;
                MscIoCtrl((int)ClientLibIoctrl.CLIENT_LIB_IOCTRL_SET_CLI_TYPE, buffer.ToArray(), out dummy, 0);
            }

            // Соединяемся с ПЦН
            ClientLibResult result = dll_Open(_hClient, host, port, login, pass);
            // Each library result maps to its own message, and only Ok returns true.
            switch (result)
            {
                case ClientLibResult.Ok:
                    return true;
                case ClientLibResult.InvalidHandle:
                    LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка подключения к ПЦН, клиент не найден");
                    return false;
                case ClientLibResult.InvalidParam:
                    LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка подключения к ПЦН, проверьте параметры");
                    return false;
                case ClientLibResult.ConnectFailed:
                    // Выдаем причину ошибки
                    byte[] error = new byte[4096];
                    // For a refused connection the library's own error text is fetched. It is read
                    // up to the first zero byte in the system ANSI code page and becomes
                    // LastError; fixed messages are used when the text can't be read or is empty.
                    result = dll_GetLastError(_hClient, error, error.Length);
                    if (result != ClientLibResult.Ok)
                    {
                        LastError = new ModuleError(ModuleErrorCode.Exception, "Не удалось подключиться к ПЦН, при подключении не удалось получить детали ошибки");
                        return false;
                    }
                    int index;
                    for (index = 0; index < error.Length; index++)
                    {
                        if (error[index] == 0) { break; }
                    }
                    if (index > 0)
                    {
                        string errorText = System.Text.Encoding.GetEncoding(0).GetString(error, 0, index);
                        LastError = new ModuleError(ModuleErrorCode.Exception, errorText);
                    }
                    else
                    {
                        LastError = new ModuleError(ModuleErrorCode.Exception, "Не удалось подключиться к ПЦН, нет информации об ошибке");
                    }
                    return false;
                default:
                    LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка подключения к ПЦН, не известная");
                    return false;
            }
        }

        // Отключиться от ПЦН
        private bool MscDisconnect()
        {
            // Needs a loaded client. Any non-Ok result from the close call is reported with the
            // same client-not-found message.
            if (_hClient == -1)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка отключения ПЦН, модуль связи не загружен");
                return false;
            }

            if (dll_Close(_hClient) != ClientLibResult.Ok)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка отключения ПЦН, клиент не найден");
                return false;
            }

            return true;
        }

        // Выдать статус подключения
        public bool MscIsConnected()
        {
            // Returns false without calling the library when no client exists, so it can be polled
            // before Open or after Close.
            return (_hClient != -1) && (dll_IsConnected(_hClient) == ClientLibResult.Ok);
        }

        // Управление через DLL
        public bool MscIoCtrl(int nCode, byte[] pInBuffer, out byte[] pOutBuffer, int outBufferSize)
        {
            // Проверки
            pOutBuffer = null;

            ///////////////////////////////////////////////////////
            if (_hClient == -1)
            {
                // pOutBuffer is already null at this point, so every false return leaves it null
                // and callers get a buffer only on Ok.
                LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка работы с ПЦН, модуль связи не загружен");
                return false;
            }

            ///////////////////////////////////////////////////////
            // Выполняем операцию записи чтения
            uint outBytes = 0;
            ClientLibResult result = ClientLibResult.Error;
            // The reply buffer is exactly outBufferSize bytes; with 0 the library receives an
            // empty output buffer.
            byte[] out_data = new byte[outBufferSize];

            // Замер времени выполнения
            Stopwatch time = Stopwatch.StartNew();

            // Вызываем msc
            unsafe
            {
                // Both arrays are pinned only for the length of the call, and a zero-length array
                // pins to a null pointer. pInBuffer must not be null, because its Length is read.
                fixed (byte* pb = pInBuffer, p = out_data)
                {
                    result = dll_IOCtrl(_hClient, nCode, (System.IntPtr)pb, pInBuffer.Length, (System.IntPtr)p, out_data.Length, out outBytes);
                }
            }

            // Every call, whether it succeeds or fails, is traced with its duration and byte
            // counts, for example "-> CLIENT_LIB_IOCTRL_SEND_DEVICE_COMMAND within 12 ms, 11 sent,
            // 40 rcv".
            time.Stop();
            ClientLibIoctrl code = (ClientLibIoctrl)nCode;
            string traceText = string.Format("-> {0} within {1} ms, {2} sent, {3} rcv", code.ToString(), time.ElapsedMilliseconds.ToString(), pInBuffer.Length.ToString(), outBytes.ToString());
            Tracer.TraceMod(DebugLevel.Info, "App", 0, traceText);

            switch (result)
            {
                case ClientLibResult.Ok:
                    // A reply that exactly fills the buffer may have been cut off, so it is
                    // treated as an error rather than returned. A call with no output buffer
                    // expects no reply.
                    if (outBytes == out_data.Length && out_data.Length > 0)
                    {
                        LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка работы с ПЦН, переполнение выходного буфера");
                        return false;
                    }
                    // The returned array is sized to outBytes, so a 40-byte reply in a 4096-byte
                    // buffer comes back as a 40-byte array.
                    pOutBuffer = new byte[(int)outBytes];
                    Mem.Copy(pOutBuffer, out_data, (int)outBytes);
                    return true;
                case ClientLibResult.InvalidHandle:
                    LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка работы с ПЦН, клиент не найден");
                    return false;
                case ClientLibResult.Error:
                    // Выдаем причину ошибки
                    byte[] error = new byte[4096];
                    // Same error-text handling as in MscConnect: the library's text up to the
                    // first zero byte, or a fixed message.
                    result = dll_GetLastError(_hClient, error, error.Length);
                    if (result != ClientLibResult.Ok)
                    {
                        LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка работы с ПЦН, при выполнении команды не удалось получить детали ошибки");
                        return false;
                    }
                    int index;
                    for (index = 0; index < error.Length; index++)
                    {
                        if (error[index] == 0) { break; }
                    }
                    if (index > 0)
                    {
                        string errorText = System.Text.Encoding.GetEncoding(0).GetString(error, 0, index);
                        LastError = new ModuleError(ModuleErrorCode.Exception, errorText);
                    }
                    else
                    {
                        LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка работы с ПЦН, при выполнении команды, нет информации об ошибке");
                    }
                    return false;
                default:
                    LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка работы с ПЦН, не известная");
                    return false;
            }
        }

        // Прочитать событие
        public string MscReadEvent()
        {
            // Returns an empty string while the library is not loaded, also after Close has
            // freed it.
            if (_hClient == -1)
            {
                return ("");
            }

            // Any result other than Ok also gives an empty string, so the return value does not
            // tell "no event" apart from a failed read. The event text runs to the first zero byte
            // of the shared 10000-byte buffer and is decoded with the system ANSI code page.
            ClientLibResult result = dll_ReadEvent(_hClient, _eventBuffer, _eventBuffer.Length);
            if (result != ClientLibResult.Ok)
            {
                return ("");
            }

            int index;
            for (index = 0; index < _eventBuffer.Length; index++)
            {
                if (_eventBuffer[index] == 0) { break; }
            }
            if (index > 0)
            {
                return System.Text.Encoding.GetEncoding(0).GetString(_eventBuffer, 0, index);
            }

            return ("");
        }
        #endregion
        /////////////////////////////////////////////////////////////////////////////////////
    }
    #endregion
    /////////////////////////////////////////////////////////////////////////////////////

    ////////////////////////////////////////////////////////////
    // Базовый класс для работы с командами
    public abstract class MsrvCommand
    {
        // Конструктор
        public MsrvCommand(int addr, MsrvCommandCode cmdCode)
        {
            // Starts with the result Unknow and no data. FillSend fills Data for sending, and
            // Result must then be set from the reply before FillAnswer, which acts only on Ok.
            Addr = addr;
            Code = cmdCode;
            Result = MsrvCommandResult.Unknow;
            Data = null;
        }

        // Адрес записи, в котоуру производим изменение или принятие/запрос данных
        private int _addrRecord;
        public int Addr
        {
            get { return _addrRecord; }
            set { _addrRecord = value; }
        }

        // Код команды
        private MsrvCommandCode _code;
        public MsrvCommandCode Code
        {
            get { return _code; }
            set { _code = value; }
        }

        ////////////////////////////////////////////////////////////
        // Результат
        private MsrvCommandResult _result;
        /// <summary>
        /// Ok is the only value for which FillAnswer passes Data to the subclass.
        /// </summary>
        public MsrvCommandResult Result
        {
            get { return _result; }
            set { _result = value; }
        }

        // Тело пакетов и ответов
        private byte[] _data;
        /// <summary>
        /// Holds the request body after FillSend and is what FillAnswer passes on, so it must hold
        /// the reply by the time FillAnswer is called.
        /// </summary>
        public byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// Заполнение буфера для передачи
        /// </summary>
        public void FillSend()
        {
            // Replaces Data with what the subclass builds, discarding any earlier reply.
            Data = OnFillSend();
        }

        /// <summary>
        /// Чтение данных из ответа
        /// </summary>
        public void FillAnswer()
        {
            // Если код результата успешен - обробатываем ответ
            if (Result == MsrvCommandResult.Ok)
            {
                // Генерим событие заполнения
                OnFillAnswer(Data);
            }
        }

        // OnFillSend - заполняет буфер данных для отправки
        protected abstract byte[] OnFillSend();

        // OnFillAnswer - вытаскивает данные из буфера после ответа
        protected abstract void OnFillAnswer(byte[] data);

        /// <summary>
        /// Выдать текст по коду результата
        /// </summary>
        public static string GetText(MsrvCommandResult result)
        {
            // Maps each known result to Russian text; SendPacketGetAnswer uses it for failed
            // command results.
            string rest;

            switch (result)
            {
                case MsrvCommandResult.Ok: rest = "Операция успешна"; break; // Операция успешна
                case MsrvCommandResult.CmdUnknow: rest = "Неизвестная команда"; break; // Неизвестная команда
                case MsrvCommandResult.DevNoAnswer: rest = "Интерфейсное устройство не отвечает"; break;
                case MsrvCommandResult.DevNotPresent: rest = "Интерфейсное устройство не записано в конфигурации"; break; // Интерфейсное устройство не записано в конфигурации
                case MsrvCommandResult.ReleNotPresent: rest = "Реле не записано в конфигурации"; break; // Реле не записано в конфигурации
                case MsrvCommandResult.ReleWrongNum: rest = "Номер реле вне допустимого диапазона"; break; // Номер реле вне допустимого диапазона
                case MsrvCommandResult.ReleNotRemote: rest = "Реле не сконфирурировано для удаленного управления"; break; // Реле не сконфирурировано для удаленного управления
                case MsrvCommandResult.CmdExecute: rest = "Команда выполняется"; break; // Команда выполняется
                case MsrvCommandResult.RazdelNotPresent: rest = "Раздел не существует"; break; // Раздел не существует
                case MsrvCommandResult.NotDiagnostic: rest = "Прибор не в режиме диагностики"; break; // Прибор не в режиме диагностики
                case MsrvCommandResult.DataLarger: rest = "Данных в команде больше, чем требуется"; break; // Данных в команде больше, чем требуется
                case MsrvCommandResult.DataSmaller: rest = "Данных в команде меньше, чем требуется"; break; // Данных в команде меньше, чем требуется
                case MsrvCommandResult.DataWrong: rest = "Неверный формат данных"; break; // Неверный формат данных
                case MsrvCommandResult.PumpAlreadyOn: rest = "Насос уже включен"; break; // Насос уже включен
                case MsrvCommandResult.PumpAlreadyOff: rest = "Насос уже выключен"; break; // Насос уже выключен
                case MsrvCommandResult.PhaseNotPresent: rest = "Отстутствует фаза"; break; // Отстутствует фаза
                case MsrvCommandResult.PressureNotPresent: rest = "Отстутствует давление"; break; // Отстутствует давление
                case MsrvCommandResult.NotSupport: rest = "Команда не поддерживается"; break; // Команда не поддерживается
                case MsrvCommandResult.DestAdrWrong: rest = "Адрес назначения не совпадает с локальным адресом"; break; // Адрес назначения не совпадает с локальным адресом
                case MsrvCommandResult.ChannelOpen: rest = "Невозможно открыть канал"; break; // Невозможно открыть канал
                case MsrvCommandResult.ChannelClose: rest = "Невозможно закрыть канал"; break; // Невозможно закрыть канал
                case MsrvCommandResult.ChannelSend: rest = "Невозможно передать данные в канал"; break; // Невозможно передать данные в канал
                case MsrvCommandResult.NetworkInit: rest = "Ошибка инициализации сети"; break; // Ошибка инициализации сети
                case MsrvCommandResult.InterfaceNotPresent: rest = "Отсутствует интерфейс"; break; // Отсутствует интерфейс
                case MsrvCommandResult.InterfaceIdWrong: rest = "Неверный идентификатор интерфейса"; break; // Неверный идентификатор интерфейса
                case MsrvCommandResult.OperationNotSupport: rest = "Операция не поддерживается"; break; // Операция не поддерживается
                case MsrvCommandResult.HeapEof: rest = "Нехватка динамической памяти"; break; // Нехватка динамической памяти
                case MsrvCommandResult.BankTypWrong: rest = "Неверный идентификатор банка"; break; // Неверный идентификатор банка
                case MsrvCommandResult.UnknowParam: rest = "Неизвестный параметр"; break; // Неизвестный параметр
                case MsrvCommandResult.UnknowPowerNode: rest = "Неизвестный режим энергопотребления"; break; // Неизвестный режим энергопотребления
                case MsrvCommandResult.Error: rest = "Ошибка выполнения"; break; // Ошибка выполнения
                case MsrvCommandResult.UnknowConfig: rest = "Неизвестная конфигурация"; break; // Неизвестная конфигурация
                case MsrvCommandResult.UnknowDiagOperation: rest = "Неизвестная операция"; break; // Неизвестная операция
                case MsrvCommandResult.TypMemNotSupport: rest = "Неподдерживаемый тип памяти"; break; // Неподдерживаемый тип памяти
                case MsrvCommandResult.IdWrong: rest = "Неверный идентификатор"; break; // Неверный идентификатор
                case MsrvCommandResult.DevBusy: rest = "Устройство занято"; break;

                case MsrvCommandResult.DevNoAnswerBoot: rest = "Устройство не отвечает (для boot-загрузки)"; break;
                case MsrvCommandResult.Unknow: rest = "Результат выполнения команды неопределен"; break;
                
                // Values with no case of their own, such as a raw reply byte cast to the enum, get
                // this generic text, so a new enum member needs its own line above.
                default: rest = "Не определен текст ошибки"; break;
            }

            return rest;
        }
    }
}
