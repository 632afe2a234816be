/*
 * Defines the contract that report screens use to reach the monitoring service: filling selection
 * trees and lists, querying events, signals and raw database objects, and resolving skin colours.
 * Every Build method takes its target collection by ref and returns a bool for success, so the
 * implementation may fill the caller's collection or replace it. Tree builders take a type filter
 * list, a selected flag and a text filter. Per-object lists are keyed by an integer object ID.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using System.Windows.Media;
using System.Xml.Linq;
using Mirevel.Pcn;

namespace FenteRo
{
    /// <summary>
    /// GetSkinColor takes one of these roles and returns the Brush to paint with.
    /// </summary>
    public enum SkinColorType
    {
        SkinColorTypeBackground,
        SkinColorTypeBackgroundDark,
        SkinColorTypeText,
        SkinColorTypeTextInvers
    }

    /// <summary>
    /// Internal, so unlike SkinColorType it cannot appear in the public interface below.
    /// </summary>
    internal enum SKIN_TYPE
    {
        SKIN_TYPE_MAIN,
        SKIN_TYPE_GRAY,
        SKIN_TYPE_OLD
    }
    
    public interface ILorrelorServiceHelper
    {
        Config GetConfig();
        bool BuildObjectTree(ObservableCollection<ListNode> filterType, bool bOnlyMobileObject, bool bSelected, string objectFilter, ref ObservableCollection<TreeNode> objectGroupList);
        bool BuildDeviceTree(ObservableCollection<ListNode> filterType, bool bSelected, string objectFilter, ref ObservableCollection<TreeNode> deviceGroupList);
        bool BuildContractorTree(ObservableCollection<ListNode> filterType, bool bSelected, string objectFilter, ref ObservableCollection<TreeNode> deviceGroupList);
        bool BuildPersonTree(ObservableCollection<ListNode> filterType, bool bSelected, string objectFilter, ref ObservableCollection<TreeNode> deviceGroupList);
        bool BuildObjectTypeList(ref ObservableCollection<ListNode> objectTypeList);
        bool BuildUserTypeList(ref ObservableCollection<ListNode> objectTypeList);
        bool BuildDeviceTypeList(ref ObservableCollection<ListNode> deviceTypeList);
        bool BuildEventTypeList(ref ObservableCollection<ReportEventViewModel> eventTypeList);
        bool BuildUserList(int nTypeFilter, ObservableCollection<ListNode> userTypeList, string objectFilter, ref ObservableCollection<ReportUserViewModel> userList);
        bool BuildShiftList(int nUserID, ref ObservableCollection<ListNode> shiftList);
        bool BuildObjectClientList(int nObjectID, ref ObservableCollection<ListNode> clientList);
        bool BuildObjectSensorList(int nObjectID, ref ObservableCollection<ListNode> sensorList);
        bool BuildSensorTypeList(ref ObservableCollection<ListNode> sensorList);
        bool BuildSensorStateList(ref ObservableCollection<ListNode> sensorList);
        bool BuildObjectScheduleList(int nObjectID, ref ObservableCollection<ListNode> scheduleList);
        bool BuildScheduleTypeList(ref ObservableCollection<ListNode> scheduleList);
        bool BuildObjectImageList(int nObjectID, ref ObservableCollection<ListNode> imageList);
        /// <summary>
        /// The filter is passed as a raw where-clause string, and events come back as an
        /// MsrjDataStream rather than the XDocument used for signals.
        /// </summary>
        MsrjDataStream GetEventsByFilter(string strWhere);
        XDocument GetDeviceSignalByFilter(string strWhere);
        XDocument GetXmlDevice(int nID);
        void NumOfIOErrorsReset();
        void NumOfIOErrorsReport();
        JArray GetDBObject(string strObjectName, string strFieldList, string strWhere);
        Brush GetSkinColor(SkinColorType c);
    }
}
