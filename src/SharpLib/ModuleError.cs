/*
 * Pairs a ModuleErrorCode with a message text. The text is either given by the caller or, with the
 * one-argument constructor, chosen from a fixed table of Russian texts, one per known code. Both
 * values are fixed at construction and exposed read-only.
 */
using System;

namespace SharpLib
{
    public class ModuleError
    {
        private ModuleErrorCode _code;
        private string _message;

        public ModuleErrorCode Code
        {
            get { return _code; }
        }

        public string Message
        {
            get { return _message; }
        }

        public ModuleError(ModuleErrorCode code, string message)
        {
            _code = code;
            _message = message;
        }

        public ModuleError(ModuleErrorCode code)
        {
            _code = code;
            switch (code)
            {
                // None maps to an empty message rather than null.
                case ModuleErrorCode.None: _message = ""; break;
                case ModuleErrorCode.Exception: _message = "Исключение"; break;
                case ModuleErrorCode.AccessDenied: _message = "Доступ запрещен"; break;
                case ModuleErrorCode.WrongParam: _message = "Неверные параметры"; break;
                case ModuleErrorCode.WrongPortName: _message = "Неверное имя порта"; break;
                case ModuleErrorCode.NotOpened: _message = "Не открыт"; break;
                case ModuleErrorCode.AlreadyOpen: _message = "Уже открыт"; break;
                case ModuleErrorCode.PortNotPresent: _message = "Порт не существует"; break;
                case ModuleErrorCode.SendToClosed: _message = "Передача данных в закрытый порт"; break;
                case ModuleErrorCode.BufferIsNull: _message = "Буфер равен null"; break;
                case ModuleErrorCode.Timeout: _message = "Время выполнения операции истекло"; break;
                case ModuleErrorCode.Interrupted: _message = "Операция отменена"; break;

                // A code with no case here makes the constructor throw, so every new
                // ModuleErrorCode value needs its own line in this switch.
                default: throw new Exception("Не определен текст ошибки");
            }
        }
    }

}
