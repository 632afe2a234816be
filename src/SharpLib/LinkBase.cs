namespace SharpLib
{
    public abstract class LinkBase
    {
        private readonly string _modName;
        private LinkState _state;

        public string ModName
        {
            get { return _modName; }
        }

        public ModuleError LastError { get; set; }

        public bool IsOpened
        {
            get { return _state == LinkState.Opened; }
        }

        protected LinkBase(ModuleTyp typ, string modName)
        {
            _modName = modName;
            _state = LinkState.Closed;
            LastError = new ModuleError(ModuleErrorCode.None);
        }

        /// <summary>
        /// On failure the link stays closed and LastError says why.
        /// </summary>
        public bool Open()
        {
            LastError = new ModuleError(ModuleErrorCode.None);
            _state = LinkState.Opening;
            _state = OnOpen() ? LinkState.Opened : LinkState.Closed;
            return IsOpened;
        }

        /// <summary>
        /// The link is closed afterwards even when OnClose fails.
        /// </summary>
        public bool Close()
        {
            _state = LinkState.Closing;
            bool ret = OnClose();
            _state = LinkState.Closed;
            return ret;
        }

        // Отправка пакета и прием ответа, null при ошибке (в LastError)
        public abstract byte[] SendPacketGetAnswer(MsrvSubpacket subPacket, byte cmdAdr, int cmdNumber, byte[] cmdData, int timeoutMsOverride = 0);

        protected abstract string GetLinkName();

        protected abstract bool OnOpen();

        protected abstract bool OnClose();

        protected abstract bool OnSend(byte[] buffer);
    }
}
