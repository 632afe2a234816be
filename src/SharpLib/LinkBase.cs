// Base of the links (ProtoMscLib); Open/Close keep the LinkState around OnOpen/OnClose.
using System;

namespace SharpLib
{
    public abstract class LinkBase
    {
        private readonly ModuleTyp _typ;
        private readonly string _modName;
        private LinkState _state;

        public ModuleTyp Typ
        {
            get { return _typ; }
        }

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
            _typ = typ;
            _modName = modName;
            _state = LinkState.Closed;
            LastError = new ModuleError(ModuleErrorCode.None);
        }

        /// <summary>
        /// On failure the link stays closed and LastError says why.
        /// </summary>
        public bool Open()
        {
            if (_state != LinkState.Closed)
            {
                LastError = new ModuleError(ModuleErrorCode.AlreadyOpen);
                return false;
            }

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
            if (_state == LinkState.Closed)
            {
                LastError = new ModuleError(ModuleErrorCode.NotOpened);
                return false;
            }

            _state = LinkState.Closing;
            bool ret = OnClose();
            _state = LinkState.Closed;
            return ret;
        }

        // Отправка пакета и прием ответа, null при ошибке (в LastError)
        public virtual byte[] SendPacketGetAnswer(MsrvSubpacket subPacket, byte cmdAdr, int cmdNumber, byte[] cmdData, int timeoutMsOverride = 0)
        {
            LastError = new ModuleError(ModuleErrorCode.Exception, String.Format("{0}: обмен пакетами не поддерживается", GetLinkName()));
            return null;
        }

        protected abstract string GetLinkName();

        protected abstract bool OnOpen();

        protected abstract bool OnClose();

        protected abstract bool OnSend(byte[] buffer);
    }
}
