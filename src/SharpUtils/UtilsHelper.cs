/*
 * Static helpers for the report code: unpacking byte arrays into typed lists, reading named var
 * elements from XML, re-sorting an ObservableCollection in place, parsing hex strings into bytes
 * and dates, dictionary lookups that never throw, and turning an event's Data into display text.
 * The hex date helpers read the eight-byte layout that MsrjDataStream.PushDateTime writes: second,
 * minute, hour, day, month, year low byte, year high byte, padding. GetEventDataAsString either
 * indexes the zone-state table or decodes Data as a NUL-terminated string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Mirevel.Pcn;

namespace SharpUtils
{
  internal static class UtilsHelper
  {
    /// <summary>
    /// Cuts the array into chunks of Marshal.SizeOf(T) bytes and converts each one at its offset.
    /// Trailing bytes that don't fill a chunk are dropped, so 10 bytes read as int give two items,
    /// from offsets 0 and 4.
    /// </summary>
    public static List<T> ToListOf<T>(this byte[] array, Func<byte[], int, T> bitConverter)
    {
      var size = Marshal.SizeOf(typeof(T));
      return (Enumerable.Range(0, array.Length / size).Select(i => bitConverter(array, i * size))).ToList();
    }

    
    public static string ElementValueByNameAttribute(this XContainer container, string name)
    {
      // Throws if no var element has the name. It also throws if a var element without a name
      // attribute comes before the match.
      return (container.Elements("var").First(x => x.Attribute("name").Value == name).Value);
    }

    public static void Sort<T>(this ObservableCollection<T> collection) where T : IComparable
    {
      var sorted = collection.OrderBy(x => x).ToList();
      // Each item is moved into its place rather than cleared and re-added, so the collection
      // instance stays the same and bound views get Move notifications.
      for (var i = 0; i < sorted.Count(); i++)
        collection.Move(collection.IndexOf(sorted[i]), i);
    }

    public static byte[] HexStringToByteArray(string hex)
    {
      // Takes two hex digits for each byte, starting at every even index, so the length must be
      // even: "0A1F" gives {10, 31}.
      return Enumerable.Range(0, hex.Length)
        .Where(x => x % 2 == 0)
        .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
        .ToArray();
    }

    public static string HexStringToDateTimeString(this string hex)
    {
      var val = HexStringToByteArray(hex);
      // Returns an empty string unless exactly eight bytes decode. The year is byte 5 plus 256
      // times byte 6, so bytes 0x01 and 0x02 give 513.
      if ((val == null) || (val.Length != 8)) return "";
      return string.Format("{0:00}.{1:00}.{2:0000} {3:00}:{4:00}:{5:00}", val[3], val[4], val[5] + (val[6] * 256), val[2], val[1], val[0]);
    }

    public static DateTime HexStringToDateTime(this string hex)
    {
      var val = HexStringToByteArray(hex);
      // A wrong length yields the current time instead of failing. Out-of-range fields still make
      // the DateTime constructor throw.
      if ((val == null) || (val.Length != 8)) return DateTime.Now;
      return new DateTime(val[5] + (val[6] * 256), val[4], val[3], val[2], val[1], val[0]);
    }
    

    public static string GetDictionaryValue(this Dictionary<string, string> dict, string name)
    {
      if (!dict.ContainsKey(name))
        return "";
      return dict[name];
    }

    public static int GetDictionaryValueAsInt(this Dictionary<string, string> dict, string name)
    {
      var i = 0;
      // Any failure yields 0. This covers a missing key (which parses an empty string),
      // non-numeric text and a null dictionary.
      try
      {
        i = Int32.Parse(GetDictionaryValue(dict, name), System.Globalization.CultureInfo.InvariantCulture);
      }
      catch
      {
      }
      return i;
    }

    public static string GetEventDataAsString(this AlmeviaDataEvent eventData)
    {
      var s = "";
      if (eventData.Typ == EventTyp.Information)
      {
        switch (eventData.SubTyp)
        {
          // For these information subtypes the first Data byte indexes the zone-state table. An
          // index past the end of the table gives an empty string, and empty Data falls through to
          // the text path.
          case 0x01:
          case 0x02:
          case 0x03:
          case 0x04:
          case 0x05:
          case 0x06:
          case 0x1c:
          case 0x1d:
          case 0x1e:
          case 0x5b:
          case 0x5c:
          case 0x5d:
          case 0x5e:
          case 0x60:
          case 0x61:
            if (eventData.Data.Length >= 1)
            {
              var b = eventData.Data[0];
              string[] lines = { "-----------", "Снят, короткое замыкание", "Снят, обрыв", "Норма", "Тревога", "Тревога, короткое замыкание", "Тревога, обрыв", "Тревога, готов к постановке", "Снят, готов к постановке", "На охране, норма", "Неисправность пожарного ШС", "Внимание пожарного ШС",
              "Пожар", "Неисправность ШС", "Задержка постановки", "Снят с охраны", "Норма, технол. ШС", "Тревога, технол. ШС", "Норма, после Внимание", "Норма, после Пожар", "Тревога проходной зоны", "Тревога, тревожная кнопка", "Норма, тревожная кнопка",
              "Тревога, утечка воды", "Норма, утечка воды", "Тревога, утечка газа", "Норма, утечка газа", "Тихая тревога, короткое замыкание", "Тихая тревога, обрыв", "Тихая тревога", "Пожар 1", "Пожар 2", "Норма, после Пожар 1", "Норма, после Пожар 2",
              "Тихая тревога, тревожная кнопка", "КТС не восстановлена после теста" };
              if (b >= lines.Length) return "";
              return (lines[b]);
            }
            break;
        }
      }
      // Data is shown as text only when its single NUL is the last byte, decoded with code page
      // 1251. {0x41, 0x42, 0x00} becomes "AB", while {0x41, 0x00, 0x42} or {0x41, 0x00, 0x00}
      // gives an empty string.
      if (eventData.Data.Length > 0)
      {
        if (eventData.Data[eventData.Data.Length - 1] != 0)
          return (s);
        for (int i = 0; i < (eventData.Data.Length - 1); ++i)
          if (eventData.Data[i] == 0)
            return (s);
        s = Encoding.GetEncoding(1251).GetString(eventData.Data);
        s = s.TrimEnd('\x0000');
      }
      return s;
    }

    /// <summary>
    /// Keeps the first item for each key, in the original order.
    /// </summary>
    public static IEnumerable<T> DistinctByEx<T, K>(this IEnumerable<T> source, Func<T, K> keySelector)
    {
      return source.DistinctBy(keySelector);
    }

    /// <summary>
    /// Removes every trailing repeat of trimString: "ab\0\0".TrimEnd("\0") gives "ab".
    /// </summary>
    public static string TrimEnd(this string value, string trimString)
    {
      if (string.IsNullOrEmpty(trimString)) return value;
      var end = value.Length;
      while (end >= trimString.Length && string.CompareOrdinal(value, end - trimString.Length, trimString, 0, trimString.Length) == 0)
        end -= trimString.Length;
      return value.Substring(0, end);
    }

    public static string RemoveTroublesomeCharacters(string inString)
    {
      if (inString == null) return null;
      var newString = new StringBuilder();
      foreach (var ch in inString.Where(ch => XmlConvert.IsXmlChar(ch)))
      {
        newString.Append(ch);
      }
      return newString.ToString();
    }

    public static string RemoveInvalidXmlChars(string content)
    {
      // Uses the same filter as RemoveTroublesomeCharacters, but null content throws instead of
      // returning null.
      return new string(content.Where(ch => XmlConvert.IsXmlChar(ch)).ToArray());
    }
  }
}
