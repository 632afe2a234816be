/*
 * Gathers machine details for reporting and gives low-level device access through one static entry
 * point, Hardware. Its static constructor builds one OperatingSystemInfo, FrameworkInfo,
 * ProcessorInfo, MemoryInfo, MonitorInfo and HardwareFolders, which callers then read through
 * static properties. Hardware also lists attached USB interface paths for one vendor/product
 * through the setup API and lists serial ports from the registry. A path from that USB list can be
 * opened with OpenDevice, and the caller then owns the returned handle until it is passed to
 * CloseDevice.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;
using Microsoft.Win32;

namespace SharpLib
{
  /// <summary>
  /// Holds the installed state of one .NET Framework release and formats it for display; nothing
  /// here detects installation, so callers fill in the properties.
  /// </summary>
  public class FrameworkVersionInfo
  {
    #region Declaration
    private bool _isInstalled;
    private string _title;
    private string _version;
    private string _servicePack;
    #endregion

    #region Properties
    public bool IsInstalled
    {
      get { return _isInstalled; }
      set { _isInstalled = value; }
    }
    public string Title
    {
      get { return _title; }
      set { _title = value; }
    }
    public string Version
    {
      get { return _version; }
      set { _version = value; }
    }
    public string ServicePack
    {
      get { return _servicePack; }
      set { _servicePack = value; }
    }

    #endregion
    #region Constructor

    public FrameworkVersionInfo(string title)
    {
      this.Title = title;
    }
    #endregion
    #region Public Properties
    /// <summary>
    /// String.Format prints null as empty, so the space is always present: Version "4.0.30319" with
    /// a null ServicePack gives "4.0.30319 ".
    /// </summary>
    public string VersionString
    {
      get
      {
        return String.Format("{0} {1}", 
            this.Version, this.ServicePack);
      }
    }
    /// <summary>
    /// For example, Title "v4.0" installed with Version "4.0.30319" and ServicePack "SP1" gives
    /// "v4.0 - yes, (4.0.30319 SP1)"; uninstalled gives "v4.0 - no".
    /// </summary>
    public string InstalledString
    {
      get
      {
        string ret;
        if (this.IsInstalled)
        {
          ret = String.Format("{0} - yes, ({1})",
            this.Title, this.VersionString);
        }
        else
        {
          ret = String.Format("{0} - no", this.Title);
        }
        return ret;
      }
    }
    #endregion
  }

  /// <summary>
  /// Width and Height are captured once at construction, so later resolution changes are not seen;
  /// Scale is recomputed on each read.
  /// </summary>
  public class MonitorInfo
  {
    #region Declarations
    private int _width;
    private int _height;
    #endregion
    #region Properties
    public int Width
    {
      get { return _width; }
    }
    public int Height
    {
      get { return _height; }
    }
    public double Scale
    {
      get { return GetScale(); }
    }
    #endregion

    public MonitorInfo()
    {
      NativeMethods.RECT size;
      // The desktop window rectangle covers the primary screen in physical pixels.
      NativeMethods.GetWindowRect(NativeMethods.GetDesktopWindow(), out size);
      _width = size.Width;
      _height = size.Height;
    }

    /// <summary>
    /// Divides physical pixels by WPF's device-independent width, so 1920 pixels over 1536 units
    /// gives 1.25. The int Width is promoted to double, so no integer truncation occurs.
    /// </summary>
    private double GetScale()
    {
      double screenWidth = SystemParameters.FullPrimaryScreenWidth;
      return this.Width / screenWidth;
    }
  }

  /// <summary>
  /// Each folder path is looked up on first read and cached; a null field means "not read yet".
  /// </summary>
  public class HardwareFolders
  {
    #region Declarations
    private string _programFiles;
    private string _system32;
    private string _desktop;
    #endregion

    #region Properties
    public string ProgramFiles
    {
      get
      {
        if (_programFiles == null)
        {
          _programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        }
        return _programFiles;
      }
    }

    public string System32
    {
      get
      {
        if (_system32 == null)
        {
          _system32 = Environment.GetFolderPath(Environment.SpecialFolder.System);
        }
        return _system32;
      }
    }

    public string Desktop
    {
      get
      {
        if (_desktop == null)
        {
          _desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        }
        return _desktop;
      }
    }
    #endregion

    #region Constructor/Destructor
    public HardwareFolders()
    {
      _programFiles = null;
      _system32 = null;
      _desktop = null;
    }
    #endregion
  }

  #region Hardware Class

  /// <summary>
  /// <para>
  /// This is the entry class to this helper project. A simple class with
  /// static properties and methods that are used globally. Those that
  /// wish to use the .NET/OS/Processor info would use this class
  /// </para>
  /// </summary>
  public class Hardware
  {
    #region Declaraations
    static OperatingSystemInfo _oSInfo;
    static FrameworkInfo _dotNetInfo;
    static ProcessorInfo _procInfo;
    static MemoryInfo _memoryInfo;
    static MonitorInfo _monitorInfo;
    static HardwareFolders _folders;
    #endregion

    #region Properties
    public static OperatingSystemInfo OsInfo
    {
      get { return _oSInfo; }
      set { _oSInfo = value; }
    }
    public static FrameworkInfo DotNetInfo
    {
      get { return _dotNetInfo; }
      set { _dotNetInfo = value; }
    }
    public static ProcessorInfo ProcInfo
    {
      get { return _procInfo; }
      set { _procInfo = value; }
    }
    public static MemoryInfo MemoryInfo
    {
      get { return _memoryInfo; }
      set { _memoryInfo = value; }
    }
    public static MonitorInfo MonitorInfo
    {
      get { return _monitorInfo; }
      set { _monitorInfo = value; }
    }
    public static HardwareFolders Folders
    {
      get { return _folders; }
      set { _folders = value; }
    }
    public static string MachineName
    {
      get { return Environment.MachineName; }
    }
    #endregion
    /// <summary>
    /// Runs once, before the first use of any static member. If any of these constructors throws,
    /// every later use of Hardware fails with a TypeInitializationException.
    /// </summary>
    static Hardware()
    {
      OsInfo = new OperatingSystemInfo();
      DotNetInfo = new FrameworkInfo();
      ProcInfo = new ProcessorInfo();
      MemoryInfo = new MemoryInfo();
      MonitorInfo = new MonitorInfo();
      Folders = new HardwareFolders();

    }
    /// <summary>
    /// Returns device interface paths of attached devices whose path contains the fixed
    /// vendor/product substring; returns an empty list if the device set cannot be opened.
    /// </summary>
    public static List<string> GetListMirevelUsb()
    {
      List<string> allDevice = new List<string>();
       Guid guid = new Guid("{a5dcbf10-6530-11d2-901f-00c04fb951ed}");
       // PRESENT limits the set to devices currently attached, and DEVICEINTERFACE makes the GUID
       // an interface class.
       IntPtr handle = NativeMethods.SetupDiGetClassDevs(ref guid, null, IntPtr.Zero, NativeMethods.DIGCF.DEVICEINTERFACE | NativeMethods.DIGCF.PRESENT);
      if (handle == NativeMethods.InvalidHandle)
      {
        return allDevice;
      }

      NativeMethods.SpDeviInfoData devInfo = new NativeMethods.SpDeviInfoData();
      devInfo.Size = Marshal.SizeOf(devInfo);

      NativeMethods.SpDeviceInterfaceData devInterface = new NativeMethods.SpDeviceInterfaceData();
      devInterface.Size = Marshal.SizeOf(devInterface);

      NativeMethods.SpDeviceInterfaceDetailData devDetail = new NativeMethods.SpDeviceInterfaceDetailData();
      NativeMethods.SpDeviceInterfaceDetailDataWithPath devDetailWP = new NativeMethods.SpDeviceInterfaceDetailDataWithPath();
      // cbSize must be the fixed header size of the detail structure, not the size of the larger
      // buffer with the path. The buffer size is passed separately in the call below.
      devDetailWP.Size = Marshal.SizeOf(devDetail);

      int index = 0;
      while (NativeMethods.SetupDiEnumDeviceInfo(handle, index, ref devInfo))
      {
        ++index;
        uint idx = 0;
        // idx restarts at zero for each device, so the interfaces of every device are enumerated
        // from the first one.
        while (NativeMethods.SetupDiEnumDeviceInterfaces(handle, ref devInfo, ref guid, idx, ref devInterface))
        {
          ++idx;
            // Only the first interface whose detail can be read is examined for each device. Both
            // branches leave the inner loop afterwards.
            if (NativeMethods.SetupDiGetDeviceInterfaceDetail(handle, ref devInterface, ref devDetailWP, (uint)Marshal.SizeOf(devDetailWP), IntPtr.Zero, IntPtr.Zero))
            {
                string devicePath = devDetailWP.DevicePath;
                // The match is case-sensitive, so a path with the same IDs in other letter case is
                // skipped.
                if (devicePath.IndexOf("vid_face&pid_0333") < 0)
                {
                    break;
                }
                else
                {
                    allDevice.Add(devicePath);
                }
              break;
            }
        }
      }

      // The device information set is freed once all devices have been walked.
      NativeMethods.SetupDiDestroyDeviceInfoList(handle);
        return allDevice;
    }

    /// <summary>
    /// Reads HKLM\HARDWARE\DEVICEMAP\SERIALCOMM. Each value name there is a driver device name, and
    /// its data is the port name such as "COM3". If the SERIALCOMM key is absent, the result is an
    /// empty list.
    /// </summary>
    public static List<SerialDeviceInfo> EnumSerial()
    {
      List<SerialDeviceInfo> allDevice = new List<SerialDeviceInfo>();

      RegistryKey rSrcRoot = Registry.LocalMachine; // root registry

      string[] asSubKeyNames1 = rSrcRoot.GetSubKeyNames();
      RegistryKey rKey = rSrcRoot.OpenSubKey("HARDWARE");
      asSubKeyNames1 = rKey.GetSubKeyNames(); ;
      rKey = rKey.OpenSubKey("DEVICEMAP");
      asSubKeyNames1 = rKey.GetSubKeyNames();
      rKey = rKey.OpenSubKey("SERIALCOMM");
      if (rKey != null)
      {
        string[] asKeyValueNames = rKey.GetValueNames();
        foreach (string keyValueName in asKeyValueNames)
        {
          SerialDeviceInfo infoDevice = new SerialDeviceInfo();
          infoDevice.Name = keyValueName;
          // Name receives the registry value name, and Desc receives the value data as text.
          infoDevice.Desc = rKey.GetValue(keyValueName).ToString();
          allDevice.Add(infoDevice);
        }
      }

      return allDevice;
    }

    /// <summary>
    /// Opens an existing device path for read and write with share mode 0, so other opens of the
    /// device fail while this handle is held.
    /// </summary>
    public static unsafe IntPtr OpenDevice(string name)
    {
      {
        // FILE_FLAG_OVERLAPPED means reads and writes on this handle must use overlapped I/O.
        IntPtr handle = NativeMethods.CreateFile(name, NativeMethods.File.GENERIC_READ | NativeMethods.File.GENERIC_WRITE, 0, (IntPtr)NativeMethods.File.NULL, NativeMethods.File.OPEN_EXISTING, NativeMethods.File.FILE_FLAG_OVERLAPPED | NativeMethods.File.FILE_ATTRIBUTE_NORMAL, null);
        NativeMethods.Check(handle);
        return handle;
      }
    }

    /// <summary>
    /// Releases a handle from OpenDevice; each handle should be closed exactly once.
    /// </summary>
    public static void CloseDevice(IntPtr handle)
    {
      NativeMethods.CloseHandle(handle);
    }
  }
  #endregion
}
