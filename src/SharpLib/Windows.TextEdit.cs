/*
 * Declares shared enums for text-edit input filters, balloon icons, timestamp formats and sort
 * direction, plus the text-changed event delegate.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SharpLib
{
    public enum TextEditFilter
    {
        None,

        Digits,

        Letters,

        DigitsAndLetter,

        Hex,

        Mask,

        Password
    }

    public delegate void TextEditChangedEventHandler(object sender, TextEditChangeEventArg e);

    public enum NotifyBalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// Each flag value is a distinct power of two, so formats can be combined with | and tested
    /// with HasFlag. None is zero.
    /// </summary>
    [Flags]
    public enum TimeStampFormat
    {
        None = 0x00,
        DateTimeMsec = 0x01,
        DateTime = 0x02,
        Time = 0x04,
        Date = 0x08,
        TimeMSec = 0x10,
        YYYYMMDD = 0x20,
        AsText = 0x40,
        Backup = 0x80,
    }

    public enum SortDirection
    {
        None = 0,
        Inc = 1,
        Dec = -1,
    }
} // SharpLib
