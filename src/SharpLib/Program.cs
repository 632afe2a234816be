using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace SharpLib
{
    public static class Program
    {
        public static string ExeName { get; private set; }

        public static ProgramVersion Version { get; private set; }

        /// <summary>
        /// Folder of the executable, without a trailing separator. Needs no InitFields.
        /// </summary>
        public static string DirName
        {
            get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar); }
        }

        public static void InitFields()
        {
            // Кодовая страница 1251 для текста сервера
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            ExeName = assembly.GetName().Name;
            Version = new ProgramVersion(assembly);
        }
    }

    public class ProgramVersion
    {
        private readonly Version _version;

        /// <summary>
        /// Build date and time, taken from the assembly file's write time.
        /// </summary>
        public string DateTimeText { get; }

        public ProgramVersion(Assembly assembly)
        {
            _version = assembly.GetName().Version;
            string location = assembly.Location;
            DateTimeText = (location.Length > 0) ? File.GetLastWriteTime(location).ToString("dd.MM.yyyy HH:mm:ss") : "";
        }

        public override string ToString()
        {
            return _version.ToString();
        }
    }
}
