/*
 * Main window of a report client: it loads its configuration, reads an XML fragment from the
 * command line, then writes a catalogue of reports to a file, runs one named report while hidden,
 * or connects interactively and shows each report page as a tab. Pages get the window at
 * construction and call back into it for server data, sent as numbered control requests through
 * _mscService and returned as XML, JSON or a raw stream. Lookup results are cached in fields after
 * their first successful fetch, and OpenConnection empties these caches first. Dispatcher timers
 * refresh the toolbar clock each second and check the link every ten seconds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Mirevel.Pcn;
using SharpLib;
using SharpUtils;
using System.Reflection;

namespace FenteRo
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, ILorrelorServiceHelper, INotifyPropertyChanged
    {
        /// <summary>
        /// Pages in the same order as the tabs built from them; button and selection handlers index
        /// this list with tabControl.SelectedIndex, so a page whose tab is not created must be
        /// removed from it as well.
        /// </summary>
        private List<IReportPageBase> _pageList;
        /// <summary>
        /// Server link created in InitConfiguration; every data request in this window goes through
        /// its MscIoCtrl, and its LastError supplies the text of the error messages.
        /// </summary>
        public ProtoMscLib _mscService;
        /// <summary>
        /// Settings loaded in the constructor and changed by the command line, the connect dialog
        /// and the settings dialog; it is written back by Store both in window_Closing and after
        /// the settings dialog is accepted.
        /// </summary>
        Config _config;
        /// <summary>
        /// When true, window_Closing asks the user to confirm; unattended runs (reportlist, a
        /// report named on the command line, no client library) clear it so the window closes
        /// without a question.
        /// </summary>
        private bool _isAskForClose;

        public string _toolbarinfo;
        /// <summary>
        /// Chooses one of the four formats in UpdateToolBarInfo (0 to 3); any other value leaves
        /// ToolBarInfo as it was.
        /// </summary>
        public int _toolbarInfoMode;

        /// <summary>
        /// Selection memory keyed by user id that outlives each rebuild of the displayed user list
        /// in BuildUserList; CacheReset does not clear it, so selections survive a reconnect.
        /// </summary>
        public List<ReportUserViewModel> _userList;

        /// <summary>
        /// Lazily filled replies: null means not fetched yet or the last fetch failed, so the next
        /// Build call for that list asks the server again; CacheReset sets all of them back to
        /// null.
        /// </summary>
        private XDocument _cacheUsers;
        private XDocument _cacheObjectTypes;
        private XDocument _cacheSensorTypes;
        private XDocument _cacheSensorStates;
        private XDocument _cacheScheduleTypes;
        private XDocument _casheShifts;
        private XDocument _cacheDeviceTypes;
        private XDocument _cacheUserTypes;
        private XDocument _cacheEventTypes;

        /// <summary>
        /// One XML document per object group, filled together with _cacheListObj in BuildObjectTree
        /// and reused by later tree builds until CacheReset.
        /// </summary>
        private List<XDocument> _cacheListGroup = new List<XDocument>();
        private List<XDocument> _cacheListObj = new List<XDocument>();
        /// <summary>
        /// One XML document per device, filled on the first BuildDeviceTree call that finds it
        /// empty.
        /// </summary>
        private List<XDocument> _cacheListDev = new List<XDocument>();

        /// <summary>
        /// Per-object lists of sensors, clients and schedules; each list stays null until its own
        /// request has succeeded, so the three can be filled independently.
        /// </summary>
        private class CacheObjectThings
        {
            public int _nObjectID;
            public ObservableCollection<ListNode> _sensorList;
            public ObservableCollection<ListNode> _cliList;
            public ObservableCollection<ListNode> _schedList;
        }
        /// <summary>
        /// Count of failed id requests since the last reset; GetXmlByIOCtrlByID raises it and
        /// NumOfIOErrorsReport shows and clears it.
        /// </summary>
        public int _numOfErrors;
        /// <summary>
        /// Number of error message boxes shown before the rest are folded into one summary; with 5
        /// failures in a row the user sees 3 boxes and then a summary that says 5.
        /// </summary>
        public const int ERROR_LIMIT_SAME = 3;
        /// <summary>
        /// Holds at most one entry per object id, because entries are added only when the
        /// SingleOrDefault lookup found none.
        /// </summary>
        private List<CacheObjectThings> _cacheListObjThings = new List<CacheObjectThings>();

        /// <summary>
        /// Text shown in the toolbar; the setter raises PropertyChanged so the binding refreshes on
        /// every clock tick.
        /// </summary>
        public string ToolBarInfo
        {
            get
            {
                return _toolbarinfo;
            }
            set
            {
                _toolbarinfo = value;
                this.OnPropertyChanged("ToolBarInfo");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local before the null test, so an unsubscribe between the
        /// test and the call cannot leave a null delegate to invoke.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Reads and writes the skin number straight in _config; the setter also announces all four
        /// brush properties, since each of them is computed from that number and bindings would
        /// otherwise keep the old colours.
        /// </summary>
        public int SkinType
        {
            get
            {
                return _config._skin;
            }
            set
            {
                _config._skin = value;
                this.OnPropertyChanged("SkinType");
                this.OnPropertyChanged("SkinBackground");
                this.OnPropertyChanged("SkinText");
                this.OnPropertyChanged("SkinBackgroundDark");
                this.OnPropertyChanged("SkinTextInvers");

            }
        }

        /// <summary>
        /// Maps a colour role to the matching skin property; a role outside the four cases returns
        /// null.
        /// </summary>
        public Brush GetSkinColor(SkinColorType c)
        {
            Brush brush = null;

            switch (c)
            {
                case SkinColorType.SkinColorTypeBackground:
                    {
                        brush = SkinBackground;
                    }
                    break;
                case SkinColorType.SkinColorTypeBackgroundDark:
                    {
                        brush = SkinBackgroundDark;
                    }
                    break;
                case SkinColorType.SkinColorTypeText:
                    {
                        brush = SkinText;
                    }
                    break;
                case SkinColorType.SkinColorTypeTextInvers:
                    {
                        brush = SkinTextInvers;
                    }
                    break;
            }

            return brush;
        }

        /// <summary>
        /// Builds a new brush on each read from the configured skin; a skin number that matches
        /// none of the three SKIN_TYPE cases gives null. Assignments are ignored, so the colour can
        /// only be changed through SkinType.
        /// </summary>
        public Brush SkinBackground
        {
            get
            {
                Brush brush = null;
                switch ((SKIN_TYPE)_config._skin)
                {
                    case SKIN_TYPE.SKIN_TYPE_MAIN:
                        {
                            brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF738DB0"));
                        }
                        break;
                    case SKIN_TYPE.SKIN_TYPE_GRAY:
                        {
                            brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFCBCBCB"));
                        }
                        break;
                    case SKIN_TYPE.SKIN_TYPE_OLD:
                        {
                            brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFC0C0C0"));
                        }
                        break;
                }

                return brush;
            }
            set
            {
            }
        }

        /// <summary>
        /// Darker counterpart of SkinBackground for the same skin number, again a new brush per
        /// read and null for an unknown skin.
        /// </summary>
        public Brush SkinBackgroundDark
        {
            get
            {
                Brush brush = null;
                switch ((SKIN_TYPE)_config._skin)
                {
                    case SKIN_TYPE.SKIN_TYPE_MAIN:
                        {
                            brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF476182"));
                        }
                        break;
                    case SKIN_TYPE.SKIN_TYPE_GRAY:
                        {
                            brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF8B8B8B"));
                        }
                        break;
                    case SKIN_TYPE.SKIN_TYPE_OLD:
                        {
                            brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF808080"));
                        }
                        break;
                }

                return brush;
            }
            set
            {
            }
        }

        /// <summary>
        /// Main text colour: white for SKIN_TYPE_MAIN, black for the gray and old skins.
        /// </summary>
        public Brush SkinText
        {
            get
            {
                Brush brush = null;
                switch ((SKIN_TYPE)_config._skin)
                {
                    case SKIN_TYPE.SKIN_TYPE_MAIN:
                        {
                            brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
                        }
                        break;
                    case SKIN_TYPE.SKIN_TYPE_GRAY:
                        {
                            brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF000000"));
                        }
                        break;
                    case SKIN_TYPE.SKIN_TYPE_OLD:
                        {
                            brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF000000"));
                        }
                        break;
                }

                return brush;
            }
            set
            {
            }
        }

        /// <summary>
        /// Opposite of SkinText for each skin, so main gives black and the gray and old skins give
        /// white; used where text sits on the contrasting background.
        /// </summary>
        public Brush SkinTextInvers
        {
            get
            {
                Brush brush = null;
                switch ((SKIN_TYPE)_config._skin)
                {
                    case SKIN_TYPE.SKIN_TYPE_MAIN:
                        {
                            brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF000000"));
                        }
                        break;
                    case SKIN_TYPE.SKIN_TYPE_GRAY:
                        {
                            brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
                        }
                        break;
                    case SKIN_TYPE.SKIN_TYPE_OLD:
                        {
                            brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
                        }
                        break;
                }

                return brush;
            }
            set
            {
            }
        }

        /// <summary>
        /// Returns the live configuration object, so changes made through it are saved the next
        /// time Store runs.
        /// </summary>
        public Config GetConfig()
        {
            return _config;
        }

        /// <summary>
        /// Parses a reply string into a document; an empty string has no root element, so the XML
        /// reader throws and the exception reaches the caller.
        /// </summary>
        public XDocument XDocumentFromString(string strXml)
        {
            XDocument xdoc = null;
            // With character checking off, the reader accepts characters that XML does not allow,
            // instead of failing on them.
            var settings = new XmlReaderSettings() { CheckCharacters = false };
            using (XmlReader xr = XmlReader.Create(new System.IO.StringReader(strXml), settings))
            {
                // Skips the declaration, comments and leading whitespace so the load starts at the
                // root element; whitespace inside it is kept.
                xr.MoveToContent();
                xdoc = XDocument.Load(xr, LoadOptions.PreserveWhitespace);
            }
            return xdoc;
        }

        /// <summary>
        /// Sends one integer id as the request body and parses the reply as XML; on failure it
        /// shows at most ERROR_LIMIT_SAME message boxes per counting run and returns null, so bulk
        /// loops stay usable when many ids fail.
        /// </summary>
        public XDocument GetXmlByIOCtrlByID(ClientLibIoctrl ioCtrlID, int nID)
        {
            string strXml = "";
            byte[] outData = null;
            // The id travels as 4 bytes in the machine's byte order.
            byte[] In = BitConverter.GetBytes(nID);
            // The last argument is 50 * 1024 * 1024 bytes, the size passed for the reply.
            if (_mscService.MscIoCtrl((int)ioCtrlID, In, out outData, 50 * 1024 * 1024) == false)
            {
                // Counting starts at 0, so messages appear for the first, second and third
                // failure; the fourth and later only raise the counter that NumOfIOErrorsReport
                // shows.
                if (_numOfErrors < ERROR_LIMIT_SAME)
                {
                    MessageBox.Show(this, "На команду " + ioCtrlID.ToString () + " возникла ошибка " + _mscService.LastError.Message + ", id = " + nID.ToString(), "Ошибка взаимодействия с сервером");
                }
                _numOfErrors++;
                return null;
            }

            // An empty reply leaves strXml empty, which then makes the parse throw.
            if (outData.Length > 0)
            {
                strXml = outData.ToStringEx();
            }
            // Trailing NUL bytes from the reply buffer are removed before parsing.
            strXml = strXml.TrimEnd('\0');
            return XDocumentFromString(strXml);
        }
        /// <summary>
        /// Sends a text request, such as a filter, and parses the reply as XML; oversized results
        /// are turned into a warning and a null result rather than a document.
        /// </summary>
        public XDocument GetXmlByIOCtrlByString(ClientLibIoctrl ioCtrlID, string inStr)
        {
            string strXml = "";
            byte[] outData = null;

            List<byte> In = new List<byte>();
            // The text bytes are followed by a single 0 byte as terminator.
            In.AddRange(inStr.ToBufferEx());
            In.Add(0);
            if (_mscService.MscIoCtrl((int)ioCtrlID, In.ToArray(), out outData, 100 * 1024 * 1024) == false)
            {
                // Only the failure whose message contains the "output buffer overflow" text gets a
                // warning; other failures return null silently.
                if (_mscService.LastError.Message.IndexOf("переполнение выходного буфера") != -1)
                {
                    MessageBox.Show(this, "Слишком много данных для отображения.\r\nСократите запрашиваемый период или количество выбранных объектов", "Внимание!!!");
                }
                    
                return null;
            }
            // The request allows 100 MB, but any reply above 50 MB is refused with the same
            // warning, so the accepted range is 0 to 50 MB.
            if (outData.Length > 50 * 1024 * 1024)
            {
                MessageBox.Show(this, "Слишком много данных для отображения.\r\nСократите запрашиваемый период или количество выбранных объектов", "Внимание!!!");
                return null;
            }

            if (outData.Length > 0)
            {
                strXml = outData.ToStringEx();
            }
            strXml = strXml.TrimEnd('\0');
            return XDocumentFromString(strXml);
        }
        /// <summary>
        /// Sends caller-built bytes and parses the XML reply; unlike the other variants it shows no
        /// message on failure and simply returns null.
        /// </summary>
        public XDocument GetXmlByIOCtrl(ClientLibIoctrl ioCtrlID, List<byte> inData)
        {
            string strXml = "";
            byte[] outData = null;

            if (_mscService.MscIoCtrl((int)ioCtrlID, inData.ToArray(), out outData, 50 * 1024 * 1024) == false)
            {
                return null;
            }

            if (outData.Length > 0)
            {
                strXml = outData.ToStringEx();
            }
            strXml = strXml.TrimEnd('\0');
            return XDocumentFromString(strXml);
        }
        /// <summary>
        /// Same request shape as GetXmlByIOCtrlByString, but the reply is wrapped unparsed in an
        /// MsrjDataStream and the size allowed is 200 MB for both the request and the check.
        /// </summary>
        public MsrjDataStream GetStreamByIOCtrlByString(ClientLibIoctrl ioCtrlID, string inStr)
        {
            byte[] outData = null;

            List<byte> In = new List<byte>();
            In.AddRange(inStr.ToBufferEx());
            In.Add(0);
            if (_mscService.MscIoCtrl((int)ioCtrlID, In.ToArray(), out outData, 200 * 1024 * 1024) == false)
            {
                if (_mscService.LastError.Message.IndexOf("переполнение выходного буфера") != -1)
                {
                    MessageBox.Show(this, "Слишком много данных для отображения.\r\nСократите запрашиваемый период или количество выбранных объектов", "Внимание!!!");
                }
                
                return null;
            }
            if (outData.Length > 200 * 1024 * 1024)
            {
                MessageBox.Show(this, "Слишком много данных для отображения.\r\nСократите запрашиваемый период или количество выбранных объектов", "Внимание!!!");
                return null;
            }
            return new MsrjDataStream(outData);
        }
        /// <summary>
        /// Requests the ids of all object groups with an empty body; the reply is decoded with
        /// BitConverter.ToInt32 into a list, and null means the request failed.
        /// </summary>
        public List<int> GetGroupList()
        {
            List<byte> In = new List<byte>();
            byte[] outData = null;
            if (_mscService.MscIoCtrl((int)ClientLibIoctrl.CLIENT_LIB_IOCTRL_GET_OBJECT_GROUP_LIST, In.ToArray(), out outData, 1024 * 1024) == false)
            {
                return null;
            }
            return outData.ToListOf<int>(BitConverter.ToInt32);
        }
        /// <summary>
        /// Same pattern as GetGroupList for the object id list.
        /// </summary>
        public List<int> GetObjectList()
        {
            List<byte> In = new List<byte>();
            byte[] outData = null;
            if (_mscService.MscIoCtrl((int)ClientLibIoctrl.CLIENT_LIB_IOCTRL_GET_OBJECT_LIST, In.ToArray(), out outData, 1024 * 1024) == false)
            {
                return null;
            }
            return outData.ToListOf<int>(BitConverter.ToInt32);
        }

        /// <summary>
        /// Same pattern as GetGroupList for the device id list.
        /// </summary>
        public List<int> GetDeviceList()
        {
            List<byte> In = new List<byte>();
            byte[] outData = null;
            if (_mscService.MscIoCtrl((int)ClientLibIoctrl.CLIENT_LIB_IOCTRL_GET_DEVICE_LIST, In.ToArray(), out outData, 1024 * 1024) == false)
            {
                return null;
            }
            return outData.ToListOf<int>(BitConverter.ToInt32);
        }
        /// <summary>
        /// Selects rows of a named database object on the server: the object name, field list and
        /// where clause are sent as UTF-8 JSON and the reply is parsed as a JSON array of row
        /// objects; null means the request failed.
        /// </summary>
        public JArray GetDBObject(string strObjectName, string strFieldList, string strWhere)
        {
        
            string strParam = JsonConvert.SerializeObject(new SelectDBParameters { objectname = strObjectName, fieldlist = strFieldList, where = strWhere });

            byte[] outData = null;

            if (_mscService.MscIoCtrl((int)ClientLibIoctrl.CLIENT_LIB_IOCTRL_SELECT_DB_OBJECT, Encoding.UTF8.GetBytes(strParam), out outData, 1024 * 1024) == false)
            {
                return null;
            }
            // The reply is read as UTF-8 and trailing NULs are removed; a reply that is not a JSON
            // array makes JArray.Parse throw to the caller.
            string strResult = Encoding.UTF8.GetString(outData).TrimEnd("\0");
            return JArray.Parse(strResult);
        }
        /// <summary>
        /// Starts a new counting run, so the next failures again get their own message boxes.
        /// </summary>
        public void NumOfIOErrorsReset()
        {
            _numOfErrors = 0;
        }
        /// <summary>
        /// Shows a summary only when more than ERROR_LIMIT_SAME failures occurred, i.e. when some
        /// were not shown one by one, then resets the counter.
        /// </summary>
        public void NumOfIOErrorsReport()
        {
            if (_numOfErrors > ERROR_LIMIT_SAME)
            {
                MessageBox.Show(this, "Общее количество однотипных ошибок " + _numOfErrors.ToString (), "Ошибка взаимодействия с сервером");
            }
            _numOfErrors = 0;
        }

        /// <summary>
        /// Drops every cached server reply so the next Build calls fetch fresh data; the user
        /// selection memory in _userList is kept.
        /// </summary>
        public void CacheReset()
        {
            _cacheUsers = null;
            _cacheObjectTypes = null;
            _cacheSensorTypes = null;
            _cacheSensorStates = null;
            _cacheScheduleTypes = null;
            _casheShifts = null;
            _cacheDeviceTypes = null;
            _cacheUserTypes = null;
            _cacheEventTypes = null;
            _cacheListGroup.Clear();
            _cacheListObj.Clear();
            _cacheListDev.Clear();
            _cacheListObjThings.Clear();
        }
        /// <summary>
        /// Single requests by id; their failures are counted by the caller's reset and report pair.
        /// </summary>
        public XDocument GetXmlGroup(int nID)
        {
            return GetXmlByIOCtrlByID(ClientLibIoctrl.CLIENT_LIB_IOCTRL_GET_OBJECT_GROUP_BY_ID, nID);
        }
        public XDocument GetXmlObject(int nID)
        {
            return GetXmlByIOCtrlByID(ClientLibIoctrl.CLIENT_LIB_IOCTRL_GET_OBJECT_BY_ID, nID);
        }

        /// <summary>
        /// Resets the error counter before this single request so an earlier run's count cannot
        /// suppress its message.
        /// </summary>
        public XDocument GetXmlUserList()
        {
            NumOfIOErrorsReset();
            return GetXmlByIOCtrlByID(ClientLibIoctrl.CLIENT_LIB_IOCTRL_GET_USER_LIST, 0);
        }
        public XDocument GetXmlDeviceTypeList()
        {
            NumOfIOErrorsReset();
            return GetXmlByIOCtrlByID(ClientLibIoctrl.CLIENT_LIB_IOCTRL_GET_DICTIONARY_DEVICES, 0);
        }
        public XDocument GetXmlShiftList()
        {
            NumOfIOErrorsReset();
            return GetXmlByIOCtrlByID(ClientLibIoctrl.CLIENT_LIB_IOCTRL_GET_SHIFT_LIST, 0);
        }
        public XDocument GetXmlDevice(int nID)
        {
            return GetXmlByIOCtrlByID(ClientLibIoctrl.CLIENT_LIB_IOCTRL_GET_DEVICE_BY_ID, nID);
        }
        public XDocument GetObjectClientList(int nObjectID)
        {
            return GetXmlByIOCtrlByID(ClientLibIoctrl.CLIENT_LIB_IOCTRL_GET_OBJECT_CLIENTS, nObjectID);
        }
        public XDocument GetObjectSensorList(int nObjectID)
        {
            return GetXmlByIOCtrlByID(ClientLibIoctrl.CLIENT_LIB_IOCTRL_GET_OBJECT_SENSORS, nObjectID);
        }
        public XDocument GetObjectScheduleList(int nObjectID)
        {
            return GetXmlByIOCtrlByID(ClientLibIoctrl.CLIENT_LIB_IOCTRL_GET_OBJECT_SCHEDULES, nObjectID);
        }
        public XDocument GetObjectImageList(int nObjectID)
        {
            return GetXmlByIOCtrlByID(ClientLibIoctrl.CLIENT_LIB_IOCTRL_GET_OBJECT_IMAGES, nObjectID);
        }

        /// <summary>
        /// The number picks which server dictionary is returned; the Build*List methods each pass
        /// their own.
        /// </summary>
        public XDocument GetXmlDictionary(int nID)
        {
            NumOfIOErrorsReset();
            return GetXmlByIOCtrlByID(ClientLibIoctrl.CLIENT_LIB_IOCTRL_GET_DICTIONARY, nID);
        }

        /// <summary>
        /// Walks from the top-level group with nGroupID down a comma-separated path of subgroup
        /// names, creating missing subgroup nodes, and returns the deepest node; null when no
        /// top-level group has that id. For "A,,B" the result is the node B under A under the
        /// group, because empty parts are skipped.
        /// </summary>
        public TreeNode GetNodeBySubGroups(ObservableCollection<TreeNode> objectGroupList, int nGroupID, string strSubGroupList, bool bSelected)
        {
            TreeNode node = null;
            string[] stringSeparators = new string[] { "," };

            node = objectGroupList.Where(x => x.Id == nGroupID).FirstOrDefault();
            if (node == null)
                return null;

            // StringSplitOptions.None keeps empty parts, so ",A" or "A," still work; they are
            // dropped by the length test below.
            string[] subGroupList = strSubGroupList.Split(stringSeparators, StringSplitOptions.None);
            for (int i = 0; i < subGroupList.Length; i++ )
            {
                string strSubGroup = subGroupList[i];
                if (strSubGroup.Length == 0)
                    continue;
                TreeNode newNode = null;
                // Subgroups are matched by their exact text, so two objects with the same path
                // share one subgroup node.
                newNode = node.Children.Where(x => x.Text == strSubGroup).FirstOrDefault();
                if (newNode != null)
                { 
                    node = newNode;
                }
                else
                {
                    // A created subgroup has id 0 and code 0 and takes the caller's checked state,
                    // marking it as a folder rather than a server group or object.
                    TreeNode tn = new TreeNode();
                    tn.Text = strSubGroup;
                    tn.Id = 0;
                    tn.Code = 0;
                    tn.Number = "";
                    tn.Info = null;
                    tn.IsChecked = bSelected;
                    tn.Parent.Add(node);

                    node.Children.Add(tn);
                    node = tn;
                }
            }
            return node;
        }

        /// <summary>
        /// Fills objectGroupList with top-level group nodes, subgroup folders taken from object
        /// settings, and object leaves, filtered by object type, a mobility flag and a search text.
        /// Group and object documents are fetched once and then reused from the cache; false means
        /// the id lists could not be read, and a bad document only shows a message and is skipped.
        /// </summary>
        public bool BuildObjectTree(ObservableCollection<ListNode> filterType, bool bOnlyMobileObject, bool bSelected, string objectFilter, ref  ObservableCollection<TreeNode> objectGroupList)
        {
            // Both caches are refilled when either is empty, so groups and objects always come
            // from the same fetch.
            if (_cacheListGroup.Count == 0 || _cacheListObj.Count == 0)
            {
                _cacheListGroup.Clear();
                _cacheListObj.Clear();

                List<int> idList = GetGroupList();
                if (idList == null)
                    return false;

                List<int> idObjList = GetObjectList();
                if (idObjList == null)
                    return false;

                // Each of the two bulk loops is its own error run, so a failing group list and a
                // failing object list are reported separately.
                NumOfIOErrorsReset();

                foreach (int id in idList)
                {
                    XDocument xdoc = GetXmlGroup(id);
                    if (xdoc != null)
                    {
                        _cacheListGroup.Add(xdoc);
                    }
                }
                NumOfIOErrorsReport();

                foreach (int id in idObjList)
                {
                    XDocument xdoc = GetXmlObject(id);
                    if (xdoc != null)
                    {
                        _cacheListObj.Add(xdoc);
                    }
                }
                NumOfIOErrorsReport();
            }

            objectGroupList.Clear();
            foreach(XDocument xdoc in _cacheListGroup)
            {
                try
                {
                    TreeNode node = new TreeNode();
                    // Name, id and number of the group come from named elements; a missing element
                    // or a non-numeric id makes this entry fail, show the exception with the
                    // document and be left out.
                    node.Text = xdoc.Element("objectgrouplist").Element("objectgroup").ElementValueByNameAttribute("Name");
                    node.Id = Convert.ToInt32(xdoc.Element("objectgrouplist").Element("objectgroup").ElementValueByNameAttribute("ID"));
                    node.Code = Convert.ToInt32(xdoc.Element("objectgrouplist").Element("objectgroup").ElementValueByNameAttribute("Number"));
                    node.Info = xdoc;
                    node.IsChecked = bSelected;
                    objectGroupList.Add(node);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("ОШИБКА:" + "\r\n" + ex.Message + xdoc.ToString());
                }
            }
            objectGroupList.Sort();

            foreach (XDocument xdoc in _cacheListObj)
            {
                // The object's settings, number and group are all read from this one element of
                // the cached document.
                XElement objXml = xdoc.Element("objectlist").Element("object");
                try
                {
                    int grpId = Convert.ToInt32(objXml.ElementValueByNameAttribute("Group"));

                    // Parsed as unsigned and cast, so in the default unchecked context a value
                    // above int.MaxValue becomes a negative type id.
                    int nType = (int)Convert.ToUInt32(objXml.ElementValueByNameAttribute("Type"));

                    string strName = objXml.ElementValueByNameAttribute("Name");

                    string strNumber = objXml.ElementValueByNameAttribute("Number");

                    string strObjectNumber = strNumber;

                    string strPartition = objXml.ElementValueByNameAttribute("Partition");

                    int nID = Convert.ToInt32(objXml.ElementValueByNameAttribute("ID"));

                    // An empty filter list lets every type through; otherwise the object's type
                    // must be in the list and checked.
                    if (filterType.Count > 0 && filterType.Where(x => x.Id == nType && x.IsChecked == true).Count() == 0)
                    {
                        continue;
                    }
                    string strSettings = objXml.ElementValueByNameAttribute("Settings");
                    string[] stringStrSeparators = new string[] { "\r\n" };
                    // Settings are lines of key=value separated by CRLF; lines without '=' are
                    // dropped, one entry per key is kept, and a value containing '=' keeps only
                    // the text before its second '='.
                    Dictionary<string, string> dictSettings = strSettings.Split(stringStrSeparators, StringSplitOptions.None)
                        .Select(value => value.Split('='))
                        .Where(pair => pair.Length > 1)
                        .DistinctByEx(seq => seq[0])
                        .ToDictionary(pair => pair[0], pair => pair[1]);
                    string strPath = dictSettings.GetDictionaryValue("SubLabel");
                    string strPath2 = dictSettings.GetDictionaryValue("SubPath");
                    string strAddress = dictSettings.GetDictionaryValue("Address");

                    // -1 means SubLabel is empty or not an integer; only an integer SubLabel
                    // changes the displayed number and the subgroup path.
                    int nNumber = -1;
                    if (strPath.Length > 0)
                    {
                        try
                        {
                            nNumber = int.Parse(strPath);
                        }
                        catch
                        {
                            nNumber = -1;
                        }
                    }

                    // With SubLabel "12" and Partition "3" the object number becomes "12.3";
                    // otherwise it stays the plain Number value.
                    if (nNumber != -1)
                    {
                        strObjectNumber = strPath + "." + strPartition;
                    }

                    // Without its own SubPath, an object with a numeric SubLabel is placed in a
                    // subgroup named after that label, e.g. folder "12".
                    if (strPath2.Length == 0 && nNumber != -1)
                    {
                        strPath2 = strPath;
                    }
                    // With bOnlyMobileObject set, only objects whose CanMove setting reads as 1
                    // are kept.
                    if (bOnlyMobileObject && dictSettings.GetDictionaryValueAsInt("CanMove") != 1)
                    {
                        continue;
                    }
                    // The search text matches when it is part of the name or address, ignoring
                    // case in the current culture, or when it equals the object number exactly,
                    // such as "12.3".
                    if (objectFilter.Length > 0 &&
                        strName.IndexOf(objectFilter, StringComparison.CurrentCultureIgnoreCase) < 0 && 
                        strAddress.IndexOf(objectFilter, StringComparison.CurrentCultureIgnoreCase) < 0 &&
                        strObjectNumber != objectFilter)
                    {
                        continue;
                    }

                    // Objects of a group that is not in the group list are skipped.
                    TreeNode parentNode = GetNodeBySubGroups(objectGroupList, grpId, strPath2, bSelected);
                    if (parentNode == null)
                        continue;

                    // The number prefix goes into the node text, so the search above still
                    // compares against the bare name.
                    if (_config._showObjectNumber == true)
                    {
                        strName = "[" + strObjectNumber + "]" + " - " + strName;
                    }
                    TreeNode node = new TreeNode();
                    node.Text = strName;
                    node.Id = nID;
                    // Code takes the raw Number, while Number holds the possibly extended form; a
                    // non-numeric Number makes the object fail and be reported.
                    node.Code = Convert.ToInt32(strNumber);
                    node.Number = strObjectNumber;
                    node.Info = xdoc;
                    node.IsChecked = bSelected;
                    node.IsObject = true;
                    node.Parent.Add(parentNode);

                    parentNode.Children.Add(node);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("ОШИБКА:" + "\r\n" + ex.Message + xdoc.ToString());
                }
            }
            // The index is advanced only when a group is kept, because RemoveAt shifts the next
            // group into the current slot.
            for (int i = 0; i < objectGroupList.Count; )
            {
                TreeNode tngrp = objectGroupList[i];
                // Empty top-level groups are dropped only when some filter narrows the tree: an
                // unchecked type, a search text or the mobile flag. Without a filter, empty groups
                // stay visible; subgroup folders are not checked here.
                if (((filterType.Count > 0 && filterType.Where(x => x.IsChecked == true).Count() != filterType.Count) ||
                    objectFilter.Length > 0 ||
                    bOnlyMobileObject) && tngrp.Children.Count == 0
                    )
                {
                    objectGroupList.RemoveAt(i);
                    continue;
                }
                // Only the direct children of each top-level group are sorted; subgroup contents
                // keep their insertion order.
                tngrp.Children.Sort();
                i++;
            }
            return true;
        }
        /// <summary>
        /// Builds a one-level tree: a single "Devices" root holding the devices that pass the type
        /// and text filters. Device documents are fetched once per cache; false only when the id
        /// list cannot be read.
        /// </summary>
        public bool BuildDeviceTree(ObservableCollection<ListNode> filterType, bool bSelected, string objectFilter, ref ObservableCollection<TreeNode> deviceGroupList)
        {
            if (_cacheListDev.Count == 0)
            {
                List<int> idList = GetDeviceList();
                if (idList == null)
                    return false;

                NumOfIOErrorsReset();
                foreach (int id in idList)
                {
                    XDocument xdoc = GetXmlDevice(id);
                    if (xdoc != null)
                    {
                        _cacheListDev.Add(xdoc);
                    }
                }
                NumOfIOErrorsReport();
            }

            deviceGroupList.Clear();

            // The root is added to the result only if at least one device passed, so a filter with
            // no matches leaves deviceGroupList empty.
            TreeNode devNode = new TreeNode();
            devNode.Text = "Устройства";
            devNode.Id = 0;
            devNode.IsChecked = bSelected;

            foreach (XDocument xdoc in _cacheListDev)
            {
                XElement devXml = xdoc.Element("devicelist").Element("device");

                int nType = Convert.ToInt32(devXml.ElementValueByNameAttribute("Type"));

                string strName = devXml.ElementValueByNameAttribute("Name");

                string strNumber = devXml.ElementValueByNameAttribute("Number");

                if (filterType.Count > 0 && filterType.Where(x => x.Id == nType && x.IsChecked == true).Count() == 0)
                {
                    continue;
                }
                // A device matches when its name contains the text, ignoring case, or its number
                // equals it exactly.
                if (objectFilter.Length > 0 &&
                    strName.IndexOf(objectFilter, StringComparison.CurrentCultureIgnoreCase) < 0 &&
                    strNumber != objectFilter)
                {
                    continue;
                }
                TreeNode node = new TreeNode();
                node.Text = strName;
                node.Id = Convert.ToInt32(devXml.ElementValueByNameAttribute("ID"));
                node.Info = xdoc;
                node.IsChecked = bSelected;
                node.IsObject = true;
                node.Parent.Add(devNode);

                devNode.Children.Add(node);
            }
            if (devNode.Children.Count > 0)
            {
                deviceGroupList.Add(devNode);
                deviceGroupList.Sort();
            }
            return true;
        }
        /// <summary>
        /// Builds a single "Contractors" root from the Contractor rows selected through
        /// GetDBObject, filtered by name text; false when the query failed, in which case the
        /// caller's list is left unchanged.
        /// </summary>
        public bool BuildContractorTree(ObservableCollection<ListNode> filterType, bool bSelected, string objectFilter, ref ObservableCollection<TreeNode> contractorGroupList)
        {
            JArray jContractors = GetDBObject("Contractor", "contractor_id,id,name", "");
 
            if (jContractors == null)
                return false;

            contractorGroupList.Clear();

            TreeNode objNode = new TreeNode();
            objNode.Text = "Контрагенты";
            objNode.Id = 0;
            objNode.IsChecked = bSelected;

            foreach (JToken jItem in jContractors)
            { 
                JObject jobject = (JObject)jItem;
                string strName = jobject["name"].ToString();

                if (objectFilter.Length > 0 &&
                    strName.IndexOf(objectFilter, StringComparison.CurrentCultureIgnoreCase) < 0)
                {
                    continue;
                }

                TreeNode node = new TreeNode();
                node.Text = strName;
                // The node id comes from contractor_id, and the id column is kept as text in
                // Number.
                node.Id = (int)jobject["contractor_id"];
                node.Number = jobject["id"].ToString();
                node.Info = null;
                node.IsChecked = bSelected;
                node.IsObject = true;
                node.Parent.Add(objNode);
                objNode.Children.Add(node);

            }

            if (objNode.Children.Count > 0)
            {
                contractorGroupList.Add(objNode);
                contractorGroupList.Sort();
            }
            return true;
        }
        /// <summary>
        /// Same shape as BuildContractorTree for Person rows, with the id taken from person_id; the
        /// result is still passed back through the parameter named contractorGroupList.
        /// </summary>
        public bool BuildPersonTree(ObservableCollection<ListNode> filterType, bool bSelected, string objectFilter, ref ObservableCollection<TreeNode> contractorGroupList)
        {
            JArray jPersons = GetDBObject("Person", "person_id,id,name", "");

            if (jPersons == null)
                return false;

            contractorGroupList.Clear();

            TreeNode objNode = new TreeNode();
            objNode.Text = "Обслуживающий персонал";
            objNode.Id = 0;
            objNode.IsChecked = bSelected;

            foreach (JToken jItem in jPersons)
            {
                JObject jobject = (JObject)jItem;
                string strName = jobject["name"].ToString();

                if (objectFilter.Length > 0 &&
                    strName.IndexOf(objectFilter, StringComparison.CurrentCultureIgnoreCase) < 0)
                {
                    continue;
                }

                TreeNode node = new TreeNode();
                node.Text = strName;
                node.Id = (int)jobject["person_id"];
                node.Number = jobject["id"].ToString();
                node.Info = null;
                node.IsChecked = bSelected;
                node.IsObject = true;
                node.Parent.Add(objNode);
                objNode.Children.Add(node);

            }

            if (objNode.Children.Count > 0)
            {
                contractorGroupList.Add(objNode);
                contractorGroupList.Sort();
            }
            return true;
        }
        /// <summary>
        /// Rebuilds the displayed user list from the cached user document, keeping each user's
        /// selection across rebuilds. nTypeFilter -1 shows all roles; any other value keeps only
        /// that role. The result is never false.
        /// </summary>
        public bool BuildUserList(int nTypeFilter, ObservableCollection<ListNode> userTypeList, string objectFilter, ref ObservableCollection<ReportUserViewModel> userList)
        {
            // First copies the current selections into _userList, adding unseen ids with empty
            // names, so they can be restored after the list is rebuilt below.
            foreach (ReportUserViewModel u in userList)
            {
                ReportUserViewModel cache = null;
                try
                {
                    // First throws when no entry matches; the empty catch turns that into a null
                    // result.
                    cache = _userList.Where(x => x._id == u._id).First();
                }
                catch
                {
                }
                if (cache == null)
                {
                    ReportUserViewModel cache1 = new ReportUserViewModel(u._id, "", "", u._selected);
                    _userList.Add(cache1);
                }
                else
                {
                    cache._selected = u._selected;
                }
            }
            // The list is emptied only after its selections have been saved above.
            userList.Clear();

            // CLIENT_LIB_IOCTRL_GET_USER_LIST 
            if (_cacheUsers == null)
            {
                _cacheUsers = GetXmlUserList();
            }
            
            // Without a user document, the list holds one selected entry with id 0 and the
            // configured user name.
            if (_cacheUsers == null)
            {
                ReportUserViewModel u = new ReportUserViewModel(0, _config._user, "", true);
                userList.Add(u);
                return true;
            }
            IEnumerable<XElement> userNodes = _cacheUsers.Element("userlist").Elements();
            // When the configured user is not among the server's users, an extra id 0
            // administrator entry is added at the end.
            bool bNeedInsertAdmin = true;
            foreach (var el in userNodes)
            {
                int nType =  (int)Convert.ToUInt32(el.ElementValueByNameAttribute("Role"));
                string strName = el.ElementValueByNameAttribute("Name");
                // This check runs before the role and text filters, so a filtered-out configured
                // user still prevents the extra administrator entry.
                if (strName == GetConfig()._user)
                {
                    bNeedInsertAdmin = false;
                }
                // Negative filters, such as the -1 "All" entry built by BuildUserTypeList, let
                // every role through.
                if (nTypeFilter >= 0 && nTypeFilter != nType)
                    continue;

                string strRoleDesc = "";
                ListNode typeNode = null;
                try
                {
                    // The role description comes from the caller's user type list; an unknown role
                    // gives an empty description.
                    typeNode = userTypeList.Where(x => x.Id == nType).First();
                }
                catch
                {
                }
                if (typeNode != null)
                {
                    strRoleDesc = typeNode.Text;
                }

                if (objectFilter.Length > 0 &&
                    strName.IndexOf(objectFilter, StringComparison.CurrentCultureIgnoreCase) < 0)
                {
                    continue;
                }
                int nID = Convert.ToInt32(el.ElementValueByNameAttribute("ID"));
                ReportUserViewModel cache = null;
                try
                {
                    cache = _userList.Where(x => x._id == nID).First();
                }
                catch
                {
                }
                // Users never seen before start unselected.
                bool bCachedValue = cache != null ? cache._selected : false;
                ReportUserViewModel u = new ReportUserViewModel(nID, strName, strRoleDesc, bCachedValue);
                userList.Add(u);
            }
            // This entry ignores the role and text filters and takes its selection from the id 0
            // memory.
            if (bNeedInsertAdmin)
            {
                ReportUserViewModel cache = null;
                try
                {
                    cache = _userList.Where(x => x._id == 0).First();
                }
                catch
                {
                }
                bool bCachedValue = cache != null ? cache._selected : false;
                ReportUserViewModel u = new ReportUserViewModel(0, "::Администратор", "Суперадминистратор", bCachedValue);
                userList.Add(u);
            }
            return true;
        }

        /// <summary>
        /// Object types come from dictionary 14, read from the child elements of Root/Template with
        /// their text and id attributes; every type starts checked, so an unchanged list lets every
        /// object through the BuildObjectTree filter.
        /// </summary>
        public bool BuildObjectTypeList(ref ObservableCollection<ListNode> objectTypeList)
        {
            if (_cacheObjectTypes == null)
            {
                _cacheObjectTypes = GetXmlDictionary(14);
            }
            // The caller's list is cleared before the null test, so a failed fetch leaves it empty
            // and returns false.
            objectTypeList.Clear();
            if (_cacheObjectTypes == null)
                return false;
            IEnumerable<XElement> typeNodes = _cacheObjectTypes.Element("Root").Element("Template").Elements();
            foreach (var el in typeNodes)
            {
                ListNode node = new ListNode();
                node.Text = el.Attribute("text").Value;
                node.Id = Convert.ToInt32(el.Attribute("id").Value);
                node.IsChecked = true;

                objectTypeList.Add(node);
            }
            return true;
        }
        /// <summary>
        /// Same dictionary pattern as BuildObjectTypeList, using dictionary 7.
        /// </summary>
        public bool BuildSensorTypeList(ref ObservableCollection<ListNode> sensorTypeList)
        {
            if (_cacheSensorTypes == null)
            {
                _cacheSensorTypes = GetXmlDictionary(7);
            }
            sensorTypeList.Clear();
            if (_cacheSensorTypes == null)
                return false;

            IEnumerable<XElement> typeNodes = _cacheSensorTypes.Element("Root").Element("Template").Elements();
            foreach (var el in typeNodes)
            {
                ListNode node = new ListNode();
                node.Text = el.Attribute("text").Value;
                node.Id = Convert.ToInt32(el.Attribute("id").Value);
                node.IsChecked = true;

                sensorTypeList.Add(node);
            }
            return true;
        }
        /// <summary>
        /// Same dictionary pattern, using dictionary 8.
        /// </summary>
        public bool BuildSensorStateList(ref ObservableCollection<ListNode> sensorStateList)
        {
            if (_cacheSensorStates == null)
            {
                _cacheSensorStates = GetXmlDictionary(8);
            }
            sensorStateList.Clear();
            if (_cacheSensorStates == null)
                return false;
            IEnumerable<XElement> typeNodes = _cacheSensorStates.Element("Root").Element("Template").Elements();
            foreach (var el in typeNodes)
            {
                ListNode node = new ListNode();
                node.Text = el.Attribute("text").Value;
                node.Id = Convert.ToInt32(el.Attribute("id").Value);
                node.IsChecked = true;

                sensorStateList.Add(node);
            }
            return true;
        }
        /// <summary>
        /// Same dictionary pattern, using dictionary 12.
        /// </summary>
        public bool BuildScheduleTypeList(ref ObservableCollection<ListNode> scheduleTypeList)
        {
            if (_cacheScheduleTypes == null)
            {
                _cacheScheduleTypes = GetXmlDictionary(12);
            }
            scheduleTypeList.Clear();
            if (_cacheScheduleTypes == null)
                return false;
            IEnumerable<XElement> typeNodes = _cacheScheduleTypes.Element("Root").Element("Template").Elements();
            foreach (var el in typeNodes)
            {
                ListNode node = new ListNode();
                node.Text = el.Attribute("text").Value;
                node.Id = Convert.ToInt32(el.Attribute("id").Value);
                node.IsChecked = true;

                scheduleTypeList.Add(node);
            }
            return true;
        }

        /// <summary>
        /// Lists shifts from the cached shift document; nUserID -1 returns every shift, any other
        /// value only that user's shifts.
        /// </summary>
        public bool BuildShiftList(int nUserID, ref ObservableCollection<ListNode> shiftList)
        {
            if (_casheShifts == null)
            {
                _casheShifts = GetXmlShiftList();
            }
            shiftList.Clear();
            if (_casheShifts == null)
                return false;

            IEnumerable<XElement> nodes = _casheShifts.Element("shiftlist").Elements();
            if (nodes == null)
                return false;

            foreach (var el in nodes)
            {
                int nUID = Convert.ToInt32(el.ElementValueByNameAttribute("UserID"));
                if (nUserID != -1 && nUserID != nUID)
                    continue;
                // Each item shows the shift number as text and carries the owning user id, as
                // text, in Guid.
                ListNode node = new ListNode();
                node.Text = el.ElementValueByNameAttribute("Number");
                node.Guid = el.ElementValueByNameAttribute("UserID");
                node.Id = Convert.ToInt32(el.ElementValueByNameAttribute("ID"));

                shiftList.Add(node);
            }
            return true;
        }

        /// <summary>
        /// Device types come from devtypelist, using General/Name as text and General/Typ as id;
        /// Int32.Parse throws on a non-numeric type and the exception reaches the caller.
        /// </summary>
        public bool BuildDeviceTypeList(ref ObservableCollection<ListNode> deviceTypeList)
        {
            if (_cacheDeviceTypes == null)
            {
                _cacheDeviceTypes = GetXmlDeviceTypeList();
            }
            deviceTypeList.Clear();
            if (_cacheDeviceTypes == null)
                return false;

            IEnumerable<XElement> nodes = _cacheDeviceTypes.Element("devtypelist").Elements();
            if (nodes == null)
                return false;

            foreach (var el in nodes)
            {
                ListNode node = new ListNode();
                node.Text = el.Element("General").Element("Name").Value;
                node.Id = Int32.Parse(el.Element("General").Element("Typ").Value);
                node.IsChecked = true;

                deviceTypeList.Add(node);
            }
            return true;
        }



        /// <summary>
        /// Builds the role list used by BuildUserList: an "All" entry with id -1 first, then the
        /// roles from dictionary 5 except ids 6 and 7. No entry sets IsChecked.
        /// </summary>
        public bool BuildUserTypeList(ref ObservableCollection<ListNode> objectTypeList)
        {
            if (_cacheUserTypes == null)
            {
                _cacheUserTypes = GetXmlDictionary(5);
            }
            objectTypeList.Clear();
            if (_cacheUserTypes == null)
                return false;
            IEnumerable<XElement> typeNodes = _cacheUserTypes.Element("Root").Element("Template").Elements();
            ListNode node = new ListNode();
            // Id -1 is the value BuildUserList reads as no role filter.
            node.Text = "Все";
            node.Id = -1;

            objectTypeList.Add(node);

            foreach (var el in typeNodes)
            {
                if (Convert.ToInt32(el.Attribute("id").Value) == 7 ||
                    Convert.ToInt32(el.Attribute("id").Value) == 6)
                        continue;

                node = new ListNode();
                node.Text = el.Attribute("text").Value;
                node.Id = Convert.ToInt32(el.Attribute("id").Value);

                objectTypeList.Add(node);
            }
            return true;
        }

        /// <summary>
        /// True when the event code is in the list below, either exactly or through a wildcard
        /// entry.
        /// </summary>
        public bool IsUnusedEvent(int eventCode)
        { 
            int [] unusedEventCode =
            {
                65538, 65539,
                131072, 131073, 131074, 131075, 131076, 131077, 131087,
                196608, 196626, 196628, 196629, 196630, 196631, 196632, 196641, 196642, 196696, 196697, 196698,
                262144, 262145, 262146, 262147, 262150,
                524287 };

            // An entry whose low 16 bits are all ones matches every code that agrees with it under
            // the second mask, which leaves out those low 16 bits; e.g. 524287 matches any group 7
            // code such as 7 * 65536 + 5. FirstOrDefault gives 0 when nothing matches, and every
            // entry is positive, so > 0 means found.
            if (unusedEventCode.FirstOrDefault(x => ((x & 65535) == 65535 && (x & 68719411200) == (eventCode & 68719411200) ) || x == eventCode) > 0)
                return true;

            return false;
        }


        /// <summary>
        /// Flattens the event dictionary into one item per sub-event, coding each as group id *
        /// 65536 + sub id and leaving out the codes IsUnusedEvent lists; each item keeps the group
        /// text and sub-event text.
        /// </summary>
        public bool BuildEventTypeList(ref ObservableCollection<ReportEventViewModel> eventTypeList)
        {
            if (_cacheEventTypes == null)
            {
                _cacheEventTypes = GetXmlDictionary(4);
            }
            eventTypeList.Clear();
            if (_cacheEventTypes == null)
                return false;
            IEnumerable<XElement> typeGlobal = _cacheEventTypes.Element("Root").Element("Template").Elements();
            foreach (var el in typeGlobal)
            {
                var subEvents = el.Elements();

                foreach (var sub in subEvents)
                {
                    string strName = sub.Attribute("text").Value;
                    // Group 3 with sub-event 18 gives 3 * 65536 + 18 = 196626, which is in the
                    // list and is skipped.
                    int code = Convert.ToInt32(el.Attribute("id").Value) * 65536 + Convert.ToInt32(sub.Attribute("id").Value);
                    if (IsUnusedEvent(code))
                        continue;

                    ReportEventViewModel node = new ReportEventViewModel(code, el.Attribute("text").Value, strName);
                    eventTypeList.Add(node);
                }
            }
            return true;
        }
        /// <summary>
        /// Returns the client list of one object, fetched once and then served from
        /// _cacheListObjThings; false when the fetch fails, with nothing cached, so the next call
        /// tries again.
        /// </summary>
        public bool BuildObjectClientList(int nObjectID, ref ObservableCollection<ListNode> clientList)
        {
            CacheObjectThings thing = _cacheListObjThings.Where(x => x._nObjectID == nObjectID).SingleOrDefault();
            if (thing != null && thing._cliList != null)
            {
                // The cached collection instance itself is handed out, so every caller for this
                // object shares it and sees any change made to it.
                clientList = thing._cliList;
                return true;
            }
            XDocument cliListXml = GetObjectClientList(nObjectID);
            // A new collection is filled, so the one cached for another object is left as it is.
            clientList = new ObservableCollection<ListNode>();
            if (cliListXml == null)
                return false;

            IEnumerable<XElement> cliXmlNodes = cliListXml.Element("clientlist").Elements();
            if (cliXmlNodes == null)
                return false;

            foreach (var cliXml in cliXmlNodes)
            {
                XDocument cliXdoc = new XDocument();
                XElement root = new XElement("clientlist");
                root.Add(cliXml);
                cliXdoc.Add(root);

                ListNode node = new ListNode();

                node.Text = cliXml.ElementValueByNameAttribute("Name");
                // The client's Number, not its ID, becomes the node id; a non-numeric value throws
                // to the caller before anything is cached.
                node.Id = Convert.ToInt32(cliXml.ElementValueByNameAttribute("Number"));
                node.Info = cliXdoc;
                clientList.Add(node);
            }
            if (thing == null)
            {
                thing = new CacheObjectThings();
                thing._nObjectID = nObjectID;
                _cacheListObjThings.Add(thing);
            }
            // Only this object's client slot is set; its sensor and schedule slots keep whatever
            // they already held.
            if (thing != null)
                thing._cliList = clientList;
            return true;
        }
        /// <summary>
        /// Same caching scheme as BuildObjectClientList for the object's schedules, each wrapped
        /// under a schedulelist root and identified by its Number.
        /// </summary>
        public bool BuildObjectScheduleList(int nObjectID, ref ObservableCollection<ListNode> scheduleList)
        {
            CacheObjectThings thing = _cacheListObjThings.Where(x => x._nObjectID == nObjectID).SingleOrDefault();
            if (thing != null && thing._schedList != null)
            {
                scheduleList = thing._schedList;
                return true;
            }
            XDocument schedListXml = GetObjectScheduleList(nObjectID);
            scheduleList = new ObservableCollection<ListNode>();
            if (schedListXml == null)
                return false;

            IEnumerable<XElement> schedListNodes = schedListXml.Element("schedulelist").Elements();
            if (schedListNodes == null)
                return false;

            foreach (var el in schedListNodes)
            {
                XDocument schXdoc = new XDocument();
                XElement root = new XElement("schedulelist");
                root.Add(el);
                schXdoc.Add(root);

                ListNode node = new ListNode();

                node.Text = el.ElementValueByNameAttribute("Name");
                node.Id = Convert.ToInt32(el.ElementValueByNameAttribute("Number"));
                node.Info = schXdoc;

                scheduleList.Add(node);
            }
            if (thing == null)
            {
                thing = new CacheObjectThings();
                thing._nObjectID = nObjectID;
                _cacheListObjThings.Add(thing);
            }
            if (thing != null)
                thing._schedList = scheduleList;
            return true;
        }
        /// <summary>
        /// Image lists are not cached: every call fetches again and refills the caller's own
        /// collection in place after clearing it.
        /// </summary>
        public bool BuildObjectImageList(int nObjectID, ref ObservableCollection<ListNode> imageList)
        {
            XDocument imageListXml = GetObjectImageList(nObjectID);
            imageList.Clear();
            if (imageListXml == null)
                return false;

            IEnumerable<XElement> imageListNodes = imageListXml.Element("imagelist").Elements();
            if (imageListNodes == null)
                return false;

            foreach (var imgXml in imageListNodes)
            {
                XDocument imgXdoc = new XDocument();
                XElement root = new XElement("imagelist");
                root.Add(imgXml);
                imgXdoc.Add(root);

                ListNode node = new ListNode();

                node.Text = imgXml.ElementValueByNameAttribute("Name");
                node.Id = Convert.ToInt32(imgXml.ElementValueByNameAttribute("Number"));
                node.Info = imgXdoc;

                imageList.Add(node);
            }
            return true;
        }
        /// <summary>
        /// Same caching scheme as BuildObjectClientList for the object's sensors, each wrapped
        /// under a sensorlist root.
        /// </summary>
        public bool BuildObjectSensorList(int nObjectID, ref ObservableCollection<ListNode> sensorList)
        {
            CacheObjectThings thing = _cacheListObjThings.Where(x => x._nObjectID == nObjectID).SingleOrDefault();
            if (thing != null && thing._sensorList != null)
            {
                sensorList = thing._sensorList;
                return true;
            }
            XDocument sensorListXml = GetObjectSensorList(nObjectID);
            // Unlike the client and schedule lists, a failed sensor request returns before
            // taking a new list, so the caller's previous items stay in place.
            if (sensorListXml == null)
                return false;

            sensorList = new ObservableCollection<ListNode>();

            IEnumerable<XElement> sensorXmlNodes = sensorListXml.Element("sensorlist").Elements();
            if (sensorXmlNodes == null)
                return false;

            foreach (var sensorXml in sensorXmlNodes)
            {
                XDocument sensorXdoc = new XDocument();
                XElement root = new XElement("sensorlist");
                root.Add(sensorXml);
                sensorXdoc.Add(root);

                ListNode node = new ListNode();

                node.Text = sensorXml.ElementValueByNameAttribute("Name");
                node.Id = Convert.ToInt32(sensorXml.ElementValueByNameAttribute("Number"));
                node.Info = sensorXdoc;
                sensorList.Add(node);
            }
            if (thing == null)
            {
                thing = new CacheObjectThings();
                thing._nObjectID = nObjectID;
                _cacheListObjThings.Add(thing);
            }
            if (thing != null)
                thing._sensorList = sensorList;
            return true;
        }

        /// <summary>
        /// Event rows for a filter come back as a raw stream rather than XML, with the 200 MB size
        /// limit of GetStreamByIOCtrlByString.
        /// </summary>
        public MsrjDataStream GetEventsByFilter(string strWhere)
        {
            return GetStreamByIOCtrlByString(ClientLibIoctrl.CLIENT_LIB_IOCTRL_GET_EVENT_LIST_RAW, strWhere);
        }
        /// <summary>
        /// Device signal records for a filter come back as XML, with the 50 MB acceptance limit of
        /// GetXmlByIOCtrlByString.
        /// </summary>
        public XDocument GetDeviceSignalByFilter(string strWhere)
        {
            return GetXmlByIOCtrlByString(ClientLibIoctrl.CLIENT_LIB_IOCTRL_GET_DEVICE_TEST_LIST, strWhere);
        }

        /// <summary>
        /// Points the link object at the client library next to the executable; false when none is
        /// found, which Window_Loaded turns into an exit unless the run only writes the report
        /// list.
        /// </summary>
        public bool InitConfiguration()
        {
            string exeDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // With several matching files, the first one returned by GetFiles is used.
            string[] opcDllFiles = System.IO.Directory.GetFiles(exeDir, "MS_ServerClientLib*.dll");
            // Created first, so that without a library the watchdog and the exit find a closed link.
            _mscService = new ProtoMscLib(false);
            if (opcDllFiles.Length == 0)
            {
                System.Windows.MessageBox.Show("Файл клиентской библиотеки не обнаружен", "Ошибка");
                return false;
            }
            _mscService.DllPath = opcDllFiles[0];
            _mscService.CliTyp = 12;
            return true;
        }

        /// <summary>
        /// Opens the server link with the configured host, port, user and password. With bDialog
        /// the user is asked again after every failed attempt until it succeeds or the dialog is
        /// cancelled, which closes the window; without it, exactly one attempt is made.
        /// </summary>
        public bool CreateConnection(bool bDialog = true)
        {
            bool bResult = false;

            do
            {
                if (bDialog)
                {
                    ConnectDialog dlg = new ConnectDialog();
                    dlg._view.Host = this._config._host;
                    dlg._view.Port = this._config._port;
                    dlg._view.User = this._config._user;
                    // Cancelling closes the window and returns false, so the caller must not go on
                    // with the connection.
                    if (dlg.ShowDialog() != true)
                    {
                        this.Close();
                        return false;
                    }
                    this._config._host = dlg._view.Host;
                    this._config._port = dlg._view.Port;
                    this._config._user = dlg._view.User;
                    // The password is taken only from the dialog here; other values come from the
                    // configuration or the command line.
                    this._config._password = dlg.GetPassword();
                }
                _mscService.AuthIp = this._config._host;
                _mscService.AuthPort = (ushort)this._config._port;
                _mscService.AuthName = this._config._user;
                _mscService.AuthPass = this._config._password;
                bResult = _mscService.Open();
                // A failed attempt always shows the library's error text; in dialog mode the loop
                // then asks again.
                if (bResult == false)
                {
                    MessageBox.Show("Неудалось выполнить подключение к серверу ПЦН [" + _mscService.LastError.Message + "]", "Ошибка");
                }
            }
            while (bDialog && bResult == false);

            return bResult;
        }

        /// <summary>
        /// Loads MS_Report.xml, enables file tracing from its debug flag, writes the start banner
        /// and starts the timers; connecting waits until Window_Loaded.
        /// </summary>
        public MainWindow()
        {
            _isAskForClose = true;
            _toolbarInfoMode = 0;
            _config = Config.LoadConfig("MS_Report.xml");

            // Tracing to file follows the loaded configuration, so it is set before the start
            // lines below are written.
            Tracer.EnableFile = _config._debug;

            Program.InitFields();

            Tracer.TraceMod(DebugLevel.Info, "App", 0, "===============================================================================");
            string strInfo = string.Format("Запуск приложения {0} (v{1}) {2}", Program.ExeName, Program.Version, Program.Version.DateTimeText);
            Tracer.TraceMod(DebugLevel.Info, "App", 0, strInfo);
            Tracer.TraceMod(DebugLevel.Info, "App", 0, "===============================================================================");

            _pageList = new List<IReportPageBase>();
            _userList = new List<ReportUserViewModel>();

            InitializeComponent();

            // display the current time
            DispatcherTimer clockTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 1) };
            // Dispatcher timer ticks run on the UI thread, so the handler can set the bound
            // toolbar text directly.
            clockTimer.Tick += dtClockTime_Tick;
            clockTimer.Start();

            // connection monitor
            dtConnection = new DispatcherTimer();
            // The link check runs every ten seconds from the moment the window is created, and
            // does nothing while the link is closed.
            dtConnection.Interval = new TimeSpan(0, 0, 10);
            dtConnection.Tick += dtConnection_Tick;
            dtConnection.Start();
        }
        /// <summary>
        /// Runs after the window has gone, whatever path led to the close.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            // window_Closing has already stored the configuration.
            if (_mscService.IsOpened)
                _mscService.Close();
        }
        /// <summary>
        /// Writes the clock text in the format chosen by _toolbarInfoMode: 0 gives full date, time
        /// and weekday; 1 two-digit year; 2 time and weekday; 3 time only. The weekday name of the
        /// current culture gets a capital first letter.
        /// </summary>
        public void UpdateToolBarInfo()
        {
            string strDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(DateTime.Now.DayOfWeek);
            if (strDayOfWeek.Length > 0)
                strDayOfWeek = strDayOfWeek.First().ToString().ToUpper() + strDayOfWeek.Substring(1);
            
            switch (_toolbarInfoMode)
            { 
            case 0:
                    ToolBarInfo = System.DateTime.Now.ToString("dd.MM.yyyy - HH:mm") + " - " + strDayOfWeek;
                    break;
            case 1:
                    ToolBarInfo = System.DateTime.Now.ToString("dd.MM.yy - HH:mm") + " - " + strDayOfWeek;
                    break;
            case 2:
                    ToolBarInfo = System.DateTime.Now.ToString("HH:mm") + " - " + strDayOfWeek;
                    break;
            case 3:
                    ToolBarInfo = System.DateTime.Now.ToString("HH:mm");
                    break;       
                    
            }

        }
        private void dtClockTime_Tick(object sender, EventArgs e)
        {
            UpdateToolBarInfo();
        }
        /// <summary>
        /// When the link is marked open but the server no longer answers, the window closes it,
        /// tells the user and reconnects through the dialog, which rebuilds every page.
        /// </summary>
        private void dtConnection_Tick(object sender, EventArgs e)
        {
            if (_mscService.IsOpened)
                if (_mscService.MscIsConnected() == false) 
                {
                    // The timer is stopped first because the message box and the dialog keep the
                    // dispatcher running, and further ticks would otherwise start more reconnects.
                    dtConnection.Stop();
                    CloseConnection();  
                    MessageBox.Show("Потеряно соединение с сервером", "Внимание");
                    // An empty report name makes CreateConnection show the connect dialog.
                    OpenConnection("", "", "", "", "");
                    dtConnection.Start();   
                }
        }
        /// <summary>
        /// Kept as a field so the tick handler can stop and restart it around a reconnect.
        /// </summary>
        public DispatcherTimer dtConnection;


        /// <summary>
        /// Recreates the six report pages in tab order, each given this window to fetch its data
        /// through.
        /// </summary>
        public void CreatePageList()
        {
            _pageList.Clear();
            PageObject pageObject = new PageObject(this);
            PageDevice pageDevice = new PageDevice(this);
            PageUser pageUser = new PageUser(this);
            PageGBR pageGBR = new PageGBR(this);
            PageEvent pageEvent = new PageEvent(this);
            PageTechCentre pageTechCentr = new PageTechCentre(this);

            _pageList.Add(pageObject);
            _pageList.Add(pageDevice);
            _pageList.Add(pageUser);
            _pageList.Add(pageGBR);
            _pageList.Add(pageEvent);
            _pageList.Add(pageTechCentr);        
        }
        /// <summary>
        /// Starts a session: clears caches, creates the pages and connects. With a report name of
        /// the form "PageId.ReportId" it runs that one report with the given template, times and
        /// output file and then closes the window; otherwise it builds a tab for each page and
        /// shows the window.
        /// </summary>
        public void OpenConnection(string strReport, string strTemplate = "", string strStartTime = "", string strEndTime = "", string strOutFileName = "")
        {
            CacheReset();

            CreatePageList();
            
            // The connect dialog is shown only when no report is named; a named report uses the
            // command-line credentials once, and any failure closes the window.
            if (!CreateConnection (strReport == ""))
            {
                this.Close(); 
                return;
            }

            // The splash screen is created here but shown only on the interactive path below.
            SplashScreen splash = new SplashScreen("SplashScreen.png");

            // "MS_Report" as the report name is treated like no report, so the interactive window
            // opens.
            if (strReport.Length > 0 && strReport != "MS_Report")
            {
                // "PageObject.5" splits into a page id and a report id; a name without '.' closes
                // the window without running anything.
                string[] reportNodes = strReport.Split(new char[] { '.' });
                if (reportNodes.Length < 2)
                {
                    this.Close();
                    return;
                }

                // Only the page whose id equals the first part is initialised; if none matches,
                // nothing runs and the window still closes.
                foreach (IReportPageBase p in _pageList)
                {
                    if (p.GetId() == reportNodes[0])
                    {
                        p.Initialize();
                        p.GetViewModel().IsModalMode = true;
                        // The report is selected first: selecting it rebuilds the period list,
                        // which would replace the times given below.
                        p.GetViewModel().SelectReportById(reportNodes[1], "");
                        if (strStartTime.Length > 0)
                        {
                            // Times must be written exactly as "yyyy-MM-dd HH:mm:ss"; any other
                            // format makes ParseExact throw.
                            p.GetViewModel().StartTime = DateTime.ParseExact(strStartTime, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                        }
                        if (strEndTime.Length > 0)
                        {
                            p.GetViewModel().EndTime = DateTime.ParseExact(strEndTime, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                        }
                        p.GetViewModel().OutFileName = strOutFileName;
                        // Runs the report by its id with the template file name, which may be
                        // empty.
                        p.DoReport(reportNodes[1], strTemplate);
                        break;

                    }
                }

                // A named report always ends the program here, whatever the result.
                this.Close();
                return;
            }            

            splash.Show(true);

            // A page that fails to initialise is reported, gets no tab and leaves the page list,
            // so tab indices stay aligned with _pageList. Later pages are still added.
            foreach (var p in _pageList.ToArray())
            {
                try
                {
                    p.Initialize();
                    TabItem item = new TabItem();
                    item.Header = p.GetName();
                    UserControl user = p as UserControl;
                    item.Content = user;
                    tabControl.Items.Add(item);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Source + " - " + ex.Message + " [" + ex.StackTrace + "]", "Ошибка");
                    _pageList.Remove(p);
                }

            }

            // The window is made visible because Window_Loaded hides it whenever any command-line
            // arguments were given.
            this.Visibility = System.Windows.Visibility.Visible;  
            tabControl.SelectedIndex = 0;
        }
        /// <summary>
        /// Closes the link if open and removes all tabs and pages together, so the page list and
        /// the tabs stay aligned; caches stay until the next OpenConnection.
        /// </summary>
        public void CloseConnection()
        {
            if (_mscService.IsOpened)
                _mscService.Close();

            tabControl.Items.Clear();
            _pageList.Clear();
        }


        /// <summary>
        /// Startup path: loads the client library, adjusts the toolbar template, reads the command
        /// line and then writes the report list, exits, or opens a connection.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            bool bLibrary = InitConfiguration();

            // The toolbar's overflow area is hidden and its inner margin removed; both parts are
            // looked up by name in its template, and a missing part is skipped.
            FrameworkElement dpOverflowGrid = this.toolBar.Template.FindName("OverflowGrid", this.toolBar) as FrameworkElement;
            if (dpOverflowGrid != null)
            {
                dpOverflowGrid.Visibility = Visibility.Collapsed;
            }
            FrameworkElement dpMainPanelBorder = this.toolBar.Template.FindName("MainPanelBorder", this.toolBar) as FrameworkElement;
            if (dpMainPanelBorder != null)
            {
                dpMainPanelBorder.Margin = new Thickness(0);
            }

            // process the command line
            string[] theArgs = Environment.GetCommandLineArgs();
            string strCommand = "";
            string strReport = "";
            string strStartTime = "";
            string strEndTime = "";
            string strTemplate = "";
            string strOutFile = "";

            // The stored password is cleared, so only the command line or the connect dialog can
            // supply one.
            _config._password = "";

            // The first argument is an XML fragment: a command element carries its name in
            // attribute n, and each other element, such as host, port, user or report, carries its
            // value in attribute v.
            if (theArgs.Length > 1)
            {
                this.Visibility = System.Windows.Visibility.Hidden;
                // Each start element is read separately, so the fragment may hold several
                // top-level elements.
                var reader = new XmlTextReader(new System.IO.StringReader(theArgs[1]));
                reader.WhitespaceHandling = WhitespaceHandling.None;
                // With no resolver, external entities and DTD references are not fetched.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    if (reader.IsStartElement())
                    {
                        if (reader.Name == "command")
                        {
                            strCommand = reader.GetAttribute("n");
                        }
                        else 
                        {
                            string val = reader.GetAttribute("v");

                            switch (reader.Name)
                            {
                                case "host":
                                    {
                                        _config._host = val;
                                    }
                                    break;
                                case "port":
                                    {
                                        // A port or skin value that is not an integer makes
                                        // Int32.Parse throw during loading.
                                        _config._port = Int32.Parse (val);
                                    }
                                    break;
                                case "user":
                                    {
                                        _config._user = val;
                                    }
                                    break;
                                case "password":
                                    {
                                        _config._password = val;
                                    }
                                    break;
                                case "report":
                                    {
                                        strReport = val;
                                    }
                                    break;
                                case "skin":
                                    {
                                        _config._skin = Int32.Parse(val);
                                    }
                                    break;
                                case "starttime":
                                    {
                                        strStartTime = val;
                                    }
                                    break;
                                case "endtime":
                                    {
                                        strEndTime = val;
                                    }
                                    break;
                                case "template":
                                    {
                                        strTemplate = val;
                                    }
                                    break;
                                case "outfile":
                                    {
                                        strOutFile = val;
                                    }
                                    break;

                            }
                        }
                    }
                }
                // bDone means the command is finished and the window closes; only "report" leaves
                // it false and goes on to connect.
                bool bDone = false;
                switch (strCommand)
                {
                    case "report":
                        {
                        }
                        break;
                    // Writes a catalogue of every page's reports to MS_Report.out and exits
                    // without connecting.
                    case "reportlist":
                        {
                            // The declaration names windows-1251, so the file is saved in that
                            // encoding.
                            XDocument xdoc = new XDocument(new XDeclaration("1.0", "windows-1251", "yes"));
                            XElement xel = new XElement("reportlist");

                            // The catalogue is read from pages that were only constructed, not
                            // initialised, so only what their view models hold after construction
                            // is listed.
                            CreatePageList();

                            foreach (IReportPageBase p in _pageList)
                            {
                                XElement xelGroup = new XElement("reportgroup");
                                xelGroup.SetAttributeValue("n", p.GetId());
                                xelGroup.SetAttributeValue("t", p.GetName());


                                // Each report is listed as "PageId.ReportId", the same form
                                // OpenConnection accepts, with its parameters and its templates as
                                // name and file pairs.
                                foreach (ReportViewModel m in p.GetViewModel()._reports)
                                {
                                    string name = p.GetId();
                                    name += ".";
                                    name += m.Id.ToString();
                                    XElement xelReport = new XElement("report");
                                    xelReport.SetAttributeValue("n", name);
                                    xelReport.SetAttributeValue("t", m.Name);


                                    XElement xelParameters = new XElement("parameters");
                                    foreach (ReportParameterViewModel n2 in m._parameters)
                                    {
                                        XElement xelParameter = new XElement("parameter");
                                        xelParameter.SetAttributeValue("name", n2.Name);
                                        xelParameter.SetAttributeValue("value", n2.Value);

                                        xelParameters.Add(xelParameter);
                                    }
                                    xelReport.Add(xelParameters);

                                    XElement xelTemplates = new XElement("templates");
                                    foreach (ListNode n2 in m._templates)
                                    {
                                        XElement xelTemplate = new XElement("template");
                                        xelTemplate.SetAttributeValue("name", n2.Text);
                                        xelTemplate.SetAttributeValue("file", n2.Guid);
                                        xelTemplates.Add(xelTemplate);
                                    }
                                    xelReport.Add(xelTemplates);

                                    xelGroup.Add(xelReport);
                                }
                                xel.Add(xelGroup);
                            }
                            xdoc.Add(xel);
                            xdoc.Save("MS_Report.out");
                            this._isAskForClose = false;
                            bDone = true;
                        }
                        break;
                    // Any other command, including no command element at all, closes the window
                    // without connecting.
                    default:
                        bDone = true;
                        break;                    
                    
                }
                if (bDone)
                {   
                    this.Close();                
                    return;
                }
            }


            // Without the client library only reportlist can run; the program ends.
            if (!bLibrary)
            {
                this._isAskForClose = false;
                this.Close();
                return;
            }

            if (strReport.Length > 0)
            {
                // A named report runs unattended, so the close that ends it must not ask for
                // confirmation.
                this._isAskForClose = false;            
            }
            // Cached data is cleared and the pages are created inside OpenConnection, after the
            // link object exists.
            OpenConnection (strReport, strTemplate, strStartTime, strEndTime, strOutFile);
        }

        #region Controls events


        /// <summary>
        /// Prepares the current page's report and runs it with false; nothing happens when no tab
        /// is selected or preparation refuses.
        /// </summary>
        private void buttonDoReport_Click(object sender, RoutedEventArgs e)
        {
            if (tabControl.SelectedIndex < 0)
                return;

            if (_pageList[tabControl.SelectedIndex].GetViewModel().PrepareReport() == false)
                return;

            _pageList[tabControl.SelectedIndex].DoReport(false);
        }

        /// <summary>
        /// Same as buttonDoReport_Click, but calls DoReport with true.
        /// </summary>
        private void buttonPreview_Click(object sender, RoutedEventArgs e)
        {
            if (tabControl.SelectedIndex < 0)
                return;

            if (_pageList[tabControl.SelectedIndex].GetViewModel().PrepareReport () == false)
                return;

            _pageList[tabControl.SelectedIndex].DoReport(true);
        }

        private void buttonExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// SelectionChanged also bubbles up from lists and combo boxes inside the pages; the Source
        /// test keeps only changes of the tab itself.
        /// </summary>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source is TabControl)
            {
                if (tabControl.SelectedIndex >= 0)
                {
                    // The tab index maps straight to _pageList because both are built and cleared
                    // together.
                    _pageList[tabControl.SelectedIndex].OnSelected();
                }
            }
        }
        #endregion

        #region Toolbar events
        /// <summary>
        /// Opens a new interactive session only when the link is closed, so an open session is not
        /// rebuilt.
        /// </summary>
        private void ToolbarConnect_Click(object sender, RoutedEventArgs e)
        {
            if (!_mscService.IsOpened)
                OpenConnection("", "", "", "", "");
        }

        private void ToolbarDisconnect_Click(object sender, RoutedEventArgs e)
        {
            if (_mscService.IsOpened)
                CloseConnection();
        }

        /// <summary>
        /// Closes an open session first, so the reconnect always runs the dialog and rebuilds the
        /// pages.
        /// </summary>
        private void ToolbarReconnect_Click(object sender, RoutedEventArgs e)
        {
            if (_mscService.IsOpened)
                CloseConnection();
            if (!_mscService.IsOpened)
                OpenConnection("", "", "", "", "");
        }

        private void ToolbarExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Shows the settings dialog with the current skin and flags; on OK the values are written
        /// to the configuration, saved, and each page is told to update its skin.
        /// </summary>
        private void ToolbarSettings_Click(object sender, RoutedEventArgs e)
        {
            SettingsDialog settingsDlg = new SettingsDialog (_config._skin, _config._showObjectNumber, _config._headerOnFirstPage);

            if (settingsDlg.ShowDialog() != true)
                return;

            _config._skin = settingsDlg._skin;
            _config._showObjectNumber = settingsDlg._showNumber;
            _config._headerOnFirstPage = settingsDlg._headerOnFirstPage;

            // Assigning SkinType raises the change notifications for all skin brushes; the value
            // is already in _config from the line above.
            SkinType = settingsDlg._skin;

            _config.Store();

            // The object number flag takes effect only when an object tree is next built, because
            // BuildObjectTree reads it then.
            foreach (IReportPageBase p in _pageList)
            {
                p.GetViewModel().OnUpdateSkin();
            }
        }

        private void ToolbarHelp_Click(object sender, RoutedEventArgs e)
        {
            AboutDialog dlg = new AboutDialog();

            if (dlg.ShowDialog() != true)
                return;
        }

        private void Toolbar_Loaded(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        /// <summary>
        /// The configuration is saved on every close attempt, including one the user cancels.
        /// </summary>
        private void window_Closing(object sender, CancelEventArgs e)
        {
            _config.Store();

            // Cancel is set when the user answers No, keeping the window open.
            if (_isAskForClose)
                e.Cancel = !EnableClosing();
        }

        private bool EnableClosing()
        {
            return MessageBox.Show("Вы действительно хотите закрыть приложение?", "Завершение работы", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// These four handlers pick a toolbar time format and redraw at once instead of waiting up
        /// to a second for the next tick.
        /// </summary>
        private void ToolbarInfoClick_Mode1(object sender, RoutedEventArgs e)
        {
            _toolbarInfoMode = 0;
            UpdateToolBarInfo();
        }
        private void ToolbarInfoClick_Mode2(object sender, RoutedEventArgs e)
        {
            _toolbarInfoMode = 1;
            UpdateToolBarInfo();
        }
        private void ToolbarInfoClick_Mode3(object sender, RoutedEventArgs e)
        {
            _toolbarInfoMode = 2;
            UpdateToolBarInfo();
        }
        private void ToolbarInfoClick_Mode4(object sender, RoutedEventArgs e)
        {
            _toolbarInfoMode = 3;
            UpdateToolBarInfo();
        }
    }
}
