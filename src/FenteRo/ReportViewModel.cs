/*
 * Builds and runs FastReport tabular reports, and keeps per-report settings templates as XML
 * files. A concrete subclass supplies the rows through OnDoReport. DoReport loads the .frx layout
 * and creates one DataTable column per field, named "Field" plus its id. It then lets the subclass
 * fill the table and possibly alter the report, and sorts the rows by the page's sort list.
 * Outside preview it also generates group, field-header and data cells, then exports to PDF or
 * shows the preview window. Templates capture the selection of fields, events, parameters, objects
 * and users; SaveTemplate writes them, LoadTemplateList lists them from the working directory at
 * construction, and LoadTemplate applies them back.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows.Media;

using FastReport;
using FastReport.Export.Pdf;
using FastReport.Data;
using FastReport.Format;
using FastReport.Utils;
using SharpUtils;
using System.Windows.Forms;

using System.Drawing;



namespace FenteRo
{


/// <summary>
/// Holds one header group cell computed in DoReport: the group caption, its bounds in the page
/// header (X offset and width in report units, height one centimetre) and its fill color.
/// </summary>
public class HederGroupItem
{
	public string _name;
	public RectangleF _rect;
	public System.Drawing.Color _color;
}


/// <summary>
/// Base for one report kind: it holds the field, event and parameter definitions plus report flags,
/// and a subclass implements OnDoReport to produce the data.
/// </summary>
public abstract class ReportViewModel : ViewModelBase
{
	public string _id;
	public String _name;

	public int _filterType = -1;

	/// <summary>
	/// Each field maps to a DataTable column named "Field" plus its _id; fields with _selected set
	/// become visible columns and header cells.
	/// </summary>
	public ObservableCollection<ReportFieldViewModel>							_fields;
	public ObservableCollection<ReportEventViewModel>							_events;
	public ObservableCollection<ReportParameterViewModel>						_parameters;
	/// <summary>
	/// Each entry holds the template display text in Text, the template file path in Guid and the
	/// saved-objects flag in IsChecked.
	/// </summary>
	public ObservableCollection<ListNode>										_templates;

	public bool											_isEventList;
	public bool											_isObjectMultiSelection;
	/// <summary>
	/// Path of the .frx layout handed to Report.Load; a relative name resolves against the working
	/// directory.
	/// </summary>
	public String										_reportTemplate;
	public bool											_isOnlyMobileObjects;
	public bool											_isPeriod;
	public bool											_isSortable;
	public bool											_isCurrentState;
	public String										_comment;
	/// <summary>
	/// Starts at -1 in the constructor, outside the range of _templates indexes.
	/// </summary>
	public int											_templateIndex;
	/// <summary>
	/// When set, DoReport builds no columns, header cells or sort, and leaves the layout to the
	/// template and the subclass.
	/// </summary>
	public bool											_isCustomTemplate;
	public int											_parameterMode;


	public int FilterType
	{
		get { return _filterType; }
		set
		{
		}
	}

	public String Name
	{
		get { return _name; }
		set
		{
		}
	}

	public ObservableCollection<ListNode> TemplateList
	{
		get { return _templates; }
		set
		{
		}
	}

	public String Id
	{
		get { return _id; }
		set
		{
		}
	}

	public bool IsCustomTemplate
	{
		get
		{
			return _isCustomTemplate;
		}
		set
		{
		}
	}

	public bool IsEventList
	{
		get
		{
			return _isEventList;
		}
		set
		{
		}
	}

	public bool IsSortable
	{
		get
		{
			return _isSortable;
		}
		set
		{
		}
	}

	public bool IsPeriod
	{
		get
		{
			return _isPeriod;
		}
		set
		{
		}
	}
	public bool IsCurrentState
	{
		get
		{
			return _isCurrentState;
		}
		set
		{
		}
	}
	public bool IsOnlyMobileObjects
	{
		get
		{
			return _isOnlyMobileObjects;
		}
		set
		{
		}
	}
	public bool IsObjectMultiSelection
	{
		get
		{
			return _isObjectMultiSelection;
		}
		set
		{
		}
	}

	public String Comment
	{
		get { return _comment; }
		set
		{
			_comment = value;
		}
	}

	public int TemplateIndex
	{
		get { return _templateIndex; }
		set
		{
			_templateIndex = value;
		}
	}


	public int ParameterMode
	{
		get { return _parameterMode; }
		set
		{
			_parameterMode = value;
		}
	}


	/// <summary>
	/// The collections must exist and _id must be set before LoadTemplateList runs, because it
	/// fills _templates with files named after _id; that is why it is the last step.
	/// </summary>
	public ReportViewModel(String id, String name,
		bool isEventList = false, bool isObjectMultiSelection = true,
		bool isOnlyMobileObjects = false, bool isPeriod = true, bool isSortable = true,
		bool isCurrentState = false, string reportTemplate = "main_templ.frx", bool isCustomTemplate = false)
	{
		_id			= id;
		_name		= name;

		_isCustomTemplate = isCustomTemplate;

		_fields = new ObservableCollection<ReportFieldViewModel>();
		_events = new ObservableCollection<ReportEventViewModel>();
		_templates = new ObservableCollection<ListNode>();
		_parameters = new ObservableCollection<ReportParameterViewModel>();

		_isEventList = isEventList;
		_isObjectMultiSelection = isObjectMultiSelection;
		_reportTemplate = reportTemplate;
		_isOnlyMobileObjects = isOnlyMobileObjects;
		_isPeriod = isPeriod;
		_isSortable = isSortable;
		_isCurrentState = isCurrentState;
		_templateIndex = -1;
		_parameterMode = 0;
		LoadTemplateList();
	}

	/// <summary>
	/// DoReport calls this after adding the columns for every field (unless _isCustomTemplate). The
	/// implementation fills the dataTable rows and may change or replace the report through the ref
	/// arguments. Returning false aborts DoReport.
	/// </summary>
	public abstract bool OnDoReport(ReportPageViewModel propertyObject, bool bPreview, ref Report fastReport, ref DataTable dataTable);

	/// <summary>
	/// Looks up an event by id in _events. First throws when nothing matches; the exception is
	/// swallowed, so strType and strSubType keep whatever values the caller passed in.
	/// </summary>
	public void GetEventName(int nID, ref string strType, ref string strSubType	)
	{
		ReportEventViewModel eventViewModel = null;

		try
		{
			eventViewModel = _events.Where(x => x._id == nID).First();
		}
		catch (System.Exception)
		{
		}

		if (eventViewModel == null) return;
		strType = eventViewModel._type;
		strSubType = eventViewModel._subtype;
	}


	/// <summary>
	/// Same lookup over a caller-supplied list instead of _events; a null list also ends in the
	/// caught exception and leaves both outputs unchanged.
	/// </summary>
	public void GetEventName(ObservableCollection<ReportEventViewModel> eventTypes, int nID, ref string strType, ref string strSubType	)
	{
		ReportEventViewModel eventViewModel = null;

		try
		{
			eventViewModel = eventTypes.Where(x => x._id == nID).First();
		}
		catch (System.Exception)
		{
		}

		if (eventViewModel == null) return;
		strType = eventViewModel._type;
		strSubType = eventViewModel._subtype;
	}


	/// <summary>
	/// Returns the _value of the first parameter whose _name matches. No match makes First throw,
	/// and strDefaultValue is returned instead: with parameters "a" and "b", GetParameterValue("c",
	/// "0") gives "0".
	/// </summary>
	public string GetParameterValue(string strName, string strDefaultValue = "")
	{
		try
		{
			return _parameters.Where(x => x._name == strName).First()._value;
		}
		catch (System.Exception)
		{
			return strDefaultValue;
		}
	}


	/// <summary>
	/// Returns false only when OnDoReport fails. On success dataTable may be a new sorted copy, and
	/// for generated layouts it keeps only the selected field columns, captioned with the field
	/// names.
	/// </summary>
	public bool DoReport(ReportPageViewModel propertyObject, bool bPreview, string strOutFileName, ref DataTable dataTable)
	{
		// Name under which the table is registered; data cells refer to it as [MainTable.FieldN],
		// so the two must match.
		string strTableName = "MainTable";
		Report fastReport = new Report();

		{
			// The template must contain objects named PageHeader1, Data1 and Page1, which are
			// looked up by name below.
			fastReport.Load(_reportTemplate);
			var env = new global::FastReport.EnvironmentSettings();
			env.PreviewSettings.Buttons = PreviewButtons.Print		|
											PreviewButtons.Save		|
											PreviewButtons.Email	|
											PreviewButtons.Find		|
											PreviewButtons.Zoom		|
											PreviewButtons.PageSetup	|
											PreviewButtons.Close;

			env.ReportSettings.ShowProgress = false;
			env.PreviewSettings.ShowInTaskbar = true;

			env.PreviewSettings.Text = _name;
			

			fastReport.SetParent(null);
			fastReport.ConvertNulls = false;
		}

		// Clears rows and columns so a table reused from an earlier run gets the current field
		// set.
		dataTable.Clear();
		dataTable.Columns.Clear();

		PageHeaderBand header = fastReport.FindObject("PageHeader1") as PageHeaderBand;
		DataBand dataBand = fastReport.FindObject("Data1") as DataBand;
		
		bool				anglePresent = false;
		List<HederGroupItem> groupItems = new List<HederGroupItem>();

		if (!_isCustomTemplate)
		{

			// Добавили в ReportConfigData признак печати только на первую страницу
			if (propertyObject.GetConfig()._headerOnFirstPage)
				header.PrintOn = PrintOn.FirstPage;

			string		strGroup = "";
			// Running rectangle for the group being collected. X is where the group starts, Width
			// grows by each selected field's width, and the height is one centimetre.
			RectangleF	groupRect = new RectangleF(0, 0, 0, Units.Centimeters * 1);
			System.Drawing.Color groupColor = ColorConstans.ColorHeader;
			// Every field gets a column, selected or not, so OnDoReport can fill all of them;
			// unselected columns are removed at the end.
			foreach (ReportFieldViewModel field in _fields)
			{
				string fieldName = "Field" + field._id.ToString();

				switch (field._fieldType)
				{
					case ReportFieldViewModel.FieldType.Integer:
						dataTable.Columns.Add(new DataColumn(fieldName, typeof(Int32)));
						break;
					case ReportFieldViewModel.FieldType.DateTime:
						dataTable.Columns.Add(new DataColumn(fieldName, typeof(DateTime)));
						break;
					case ReportFieldViewModel.FieldType.ObjectNumber:
						dataTable.Columns.Add(new DataColumn(fieldName, typeof(ObjectNumberType)));
						break;
					default:
						dataTable.Columns.Add(new DataColumn(fieldName));
						break;
				}

				// Example: selected fields A and B in group "G1" with widths 2 and 3, then C with
				// no group and width 1.5. A closes the initial empty group at X 0 with width 0,
				// and B widens G1 to 5 cm. C closes G1 at X 0 with width 5 and starts an empty
				// group at X 5. After the loop that group of width 1.5 is added.
				if (field._selected)
				{
					if (field._angle > 0) anglePresent = true;
					// Добавляем заголовок группы в таблицу
					if (strGroup != field._group)
					{
						// The stored item takes groupColor, which here is the color of the
						// finished group's last field, since groupColor is updated only after this
						// check.
						groupItems.Add(new HederGroupItem() { _name = strGroup, _rect = groupRect, _color = groupColor });
						groupRect.X = groupRect.X + groupRect.Width;
						groupRect.Width = 0;
						strGroup = field._group;
					}
					// Расширяем группу
					groupRect.Width += Units.Centimeters * field._width;
					groupColor = field._fieldColor;
				}
			}

			// Добавим заголовок последней группы
			if (groupRect.Width > 0)
			{
				// A trailing group of zero width, for instance when no field is selected, is not
				// added.
				groupItems.Add(new HederGroupItem() { _name = strGroup, _rect = groupRect, _color = groupColor });
			}
		}

		// The subclass fills the rows and may change the report; on failure the columns built
		// above are removed so a half-built table is not returned, the saved sort that names them
		// is dropped and the report is released.
		if (OnDoReport(propertyObject, bPreview, ref fastReport, ref dataTable) == false)
		{
			dataTable.Columns.Clear();
			propertyObject._sortList.Clear();
			fastReport.Dispose();
			return false;
		}

		// Сортируем
		if (!_isCustomTemplate)
		{
			string sortDescription = "";
			// i advances only when an item is kept; a removed item shifts the next one into
			// position i.
			for (int i = 0; i < propertyObject._sortList.Count; )
			{
				var sortItem = propertyObject._sortList[i];

				bool findSortField = false;
				foreach (ReportFieldViewModel field in _fields)
				{
					if ("Field" + field._id.ToString() == sortItem.PropertyName)
					{
						if (!field._selected)
							break;
						else
						{
							findSortField = true;
							break;
						}
					}
				}

				// Drops sort items whose column is unknown or unselected, or whose direction is
				// neither value. Example: Field3 Descending plus Field9, with field 9 unselected,
				// gives "Field3 DESC", and Field9 is removed from the saved list.
				if (!findSortField || (sortItem.Direction != ListSortDirection.Ascending && sortItem.Direction != ListSortDirection.Descending))
				{
					propertyObject._sortList.RemoveAt(i);
					continue;
				}

				if (sortDescription.Length > 0) sortDescription += ",";
				sortDescription += sortItem.PropertyName;
				sortDescription += sortItem.Direction == ListSortDirection.Descending ? " DESC" : " ASC";

				++i;
			}
			// ToTable returns a new sorted table and the caller's reference is replaced through
			// ref; anything still holding the old table keeps the unsorted rows.
			if (sortDescription.Length > 0)
			{
				DataView dv = dataTable.DefaultView;
				dv.Sort = sortDescription;
				dataTable = dv.ToTable();
			}

			// With bPreview the report is neither shown nor exported and only dataTable is
			// produced, so the layout work is skipped.
			if (!bPreview)
			{
				fastReport.RegisterData(dataTable, strTableName);
				fastReport.GetDataSource(strTableName).Enabled = true;
				dataBand.DataSource = fastReport.GetDataSource(strTableName);

				// headerRect.Height is the height of the group row: one centimetre when a group
				// cell exists, zero otherwise.
				RectangleF headerRect = new RectangleF(0, 0, 0, Units.Centimeters * 1);

				int				groupCount = 0;
				foreach (HederGroupItem item in groupItems)
				{
					// Items for ungrouped stretches have empty names and produce no cell, leaving
					// those fields to span the full header height.
					if (item._name.Length > 0)
					{
						ReportComponentCollection curComponents = header.Objects;
						TextObject groupObj = new TextObject();
	
						// Создаем заголовок группы
						groupObj.Name = "GroupHeader" + groupCount.ToString();
						groupObj.Bounds = item._rect;
						groupObj.Text = item._name;
						groupObj.HorzAlign = HorzAlign.Center;
						groupObj.VertAlign = VertAlign.Center;
						groupObj.Font = new System.Drawing.Font("Arial", 10, System.Drawing.FontStyle.Bold);
						groupObj.Border = new Border();
						groupObj.Border.Lines = BorderLines.Left | BorderLines.Right | BorderLines.Top | BorderLines.Bottom;
						groupObj.FillColor = item._color;
						curComponents.Add(groupObj);

						++groupCount;
					}
				}

				// Rotated captions need a taller header: 4 cm replaces the template height, and a
				// group row adds 1 cm on top.
				if (anglePresent)
					header.Height = Units.Centimeters * 4;

				if (groupCount > 0)
					header.Height += Units.Centimeters * 1;
				else
					headerRect.Height = 0;

				// X advances by the previous cell's width before each cell, so starting with width
				// 0 places the first cell at X 0.
				RectangleF fieldRect = new RectangleF(0, 0, 0, anglePresent ? Units.Centimeters * 4 : Units.Centimeters * 1);
				RectangleF valueRect = new RectangleF(0, 0, 0, Units.Centimeters * 0.5f);
				double fullWidth = 0;
				foreach (ReportFieldViewModel field in _fields)
				{
					string fieldName = "Field" + field._id.ToString();

					if (field._selected)
					{
						// Создаем заголовок
						fieldRect.X = fieldRect.X + fieldRect.Width;
						fieldRect.Y = field._group.Length > 0 ? headerRect.Height : 0;
						fieldRect.Width = Units.Centimeters * field._width;
						// Grouped fields sit under the group row, while ungrouped fields start at
						// the top and also cover it. Example without angles and with groups: a
						// grouped cell is at Y 1 cm with height 1 cm, and an ungrouped cell is at
						// Y 0 with height 2 cm.
						fieldRect.Height = field._group.Length > 0 ? (anglePresent ? Units.Centimeters * 4 : Units.Centimeters * 1) : headerRect.Height + (anglePresent ? Units.Centimeters * 4 : Units.Centimeters * 1);

						valueRect.X = valueRect.X + valueRect.Width;
						valueRect.Width = Units.Centimeters * field._width;

						ReportComponentCollection curComponents = header.Objects;
						TextObject fieldObj = new TextObject();

						fieldObj.Name = fieldName + "Header";
						fieldObj.Bounds = fieldRect;
						fieldObj.Text = field._name;
						fieldObj.HorzAlign = HorzAlign.Center;
						fieldObj.VertAlign = VertAlign.Center;
						fieldObj.Font = new System.Drawing.Font("Arial", 10, field._angle > 0 ? System.Drawing.FontStyle.Regular : System.Drawing.FontStyle.Bold);
						fieldObj.Angle = field._angle;
						fieldObj.Border = new Border();
						fieldObj.Border.Lines = BorderLines.Left | BorderLines.Right | BorderLines.Top | BorderLines.Bottom;
						fieldObj.FillColor = field._fieldColor;
						curComponents.Add(fieldObj);

						// DateTime values are printed day first with seconds; other cells get no
						// format set here.
						DateFormat formatTime = new FastReport.Format.DateFormat();
						formatTime.Format = "dd.MM.yyyy HH:mm:ss";
						if (field._fieldType == ReportFieldViewModel.FieldType.DateTime)
						{
							curComponents = dataBand.Objects;
							TextObject textObj = new TextObject();
							textObj.Name = fieldName;
							textObj.Bounds = valueRect;
							// The expression binds the cell to the registered table column, for
							// example [MainTable.Field5].
							textObj.Text = "[" + strTableName + "." + fieldName + "]";
							textObj.HorzAlign = HorzAlign.Center;
							textObj.VertAlign = VertAlign.Center;
							textObj.Font = new System.Drawing.Font("Arial", 10);
							textObj.Border = new Border();
							textObj.Border.Lines = BorderLines.Left | BorderLines.Right | BorderLines.Top | BorderLines.Bottom;
							textObj.CanGrow = true;
							textObj.CanShrink = true;
							textObj.GrowToBottom = true;
							textObj.Format = formatTime;
							curComponents.Add(textObj);
						}
						else
						{
							curComponents = dataBand.Objects;
							TextObject textObj = new TextObject();
							textObj.Name = fieldName;
							textObj.Bounds = valueRect;
							textObj.Text = "[" + strTableName + "." + fieldName + "]";
							textObj.HorzAlign = HorzAlign.Center;
							textObj.VertAlign = VertAlign.Center;
							textObj.Font = new System.Drawing.Font("Arial", 10);
							textObj.Border = new Border();
							textObj.Border.Lines = BorderLines.Left | BorderLines.Right | BorderLines.Top | BorderLines.Bottom;
							textObj.CanGrow = true;
							textObj.CanShrink = true;
							textObj.GrowToBottom = true;
							curComponents.Add(textObj);
						}

						// Accumulated in centimetres, unlike the rectangles, which are in report
						// units.
						fullWidth += field._width;
					}
				}


				// PaperWidth and margins are in millimetres, hence the factor 10. Selected widths
				// summing to 30 cm need 300 mm plus margins, and a narrower layout keeps the
				// template width.
				ReportPage page1 = fastReport.FindObject("Page1") as ReportPage;
				// Специально для изменения ширины бланка
				if (fullWidth * 10 > page1.PaperWidth - page1.LeftMargin - page1.RightMargin)
					page1.PaperWidth = (float)(fullWidth * 10) + page1.LeftMargin + page1.RightMargin;
			}
		}
		else
		{
			// A custom template fills no Field columns, so a sort kept from another report is
			// dropped.
			propertyObject._sortList.Clear();
		}

		// Values are set before preparation so that template expressions can show the report name,
		// comment, period, user and shift.
		if (!bPreview)
		{
			fastReport.SetParameterValue("ReportName", _name);
			fastReport.SetParameterValue("ReportComment", _comment);
			fastReport.SetParameterValue("StartTime", propertyObject.GetStartTime());
			fastReport.SetParameterValue("EndTime", propertyObject.GetEndTime());
			fastReport.SetParameterValue("UserName", propertyObject.GetConfig()._user);
			fastReport.SetParameterValue("UserType", propertyObject.GetCurrentUserType());
			fastReport.SetParameterValue("Shift", propertyObject.GetCurrentShift());
			
			var wnd = new WindowWrapper(IntPtr.Zero);

			// A non-empty output name means a PDF export without a window; otherwise the preview
			// is shown, modal or not as the page requests.
			if (strOutFileName.Length > 0)
			{
				fastReport.Prepare();

				PDFExport pdfExport = new PDFExport();

				fastReport.Export(pdfExport, strOutFileName);

				fastReport.Dispose();
			}
			else if (propertyObject.IsModalMode)
			{
				fastReport.Show(true, wnd);
			}
			else
			{
				fastReport.Show(false, wnd);

				var previewForm = fastReport.Preview.FindForm();

				// The non-modal preview returns at once, so its form already exists here and can
				// be maximized.
				previewForm.WindowState = previewForm.WindowState | FormWindowState.Maximized;
			}
		}
		else
		{
			// In preview mode the report object is not needed past this point.
			fastReport.Dispose();
		}


		// Если генерировались столбцы по полям то их убираем
		if (!_isCustomTemplate)
		{
			// Runs after the report is built, so the columns stay available to the data band until
			// then.
			foreach (ReportFieldViewModel field in _fields)
			{
				string fieldName = "Field" + field._id.ToString();

				if (!field._selected)
				{
					dataTable.Columns.Remove(fieldName);
				}
				else
				{
					dataTable.Columns[fieldName].Caption = field._name;
				}
			}
		}

		return true;
	}


	/// <summary>
	/// Creates a template entry named after the report id and the current time to the millisecond,
	/// appends it and writes the file at once, then returns its index. With bSaveObjects the list
	/// text gets the saved-objects tag and IsChecked keeps the flag.
	/// </summary>
	public int InsertTemplate(ReportPageViewModel propertyObject, string templateName, bool bSaveObjects )
	{
		int				selectedIndex = -1;
		String			strFileName = _id + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".ptpl";

		_templates.Add(new ListNode() { Text = templateName + (bSaveObjects ? " [+ выбранные объекты]" : ""), Id = 0, Guid = strFileName, IsChecked = bSaveObjects });
		selectedIndex = _templates.Count - 1;

		SaveTemplate(propertyObject, selectedIndex);

		return selectedIndex;
	}

	/// <summary>
	/// Returns false for an index outside the list; otherwise the entry is removed, then the file
	/// at its stored path is deleted.
	/// </summary>
	public bool DeleteTemplate(int nIndex)
	{
		if (nIndex < 0 || _templates.Count <= nIndex) return false;

		string strFileName = _templates[nIndex].Guid;

		_templates.RemoveAt(nIndex);
		
		File.Delete(strFileName);

		return true;
	}

	/// <summary>
	/// Writes template nIndex as XML from the current selections, to fname when given instead of
	/// the entry's stored path; fname does not change that stored path.
	/// </summary>
	public bool SaveTemplate(ReportPageViewModel propertyObject, int nIndex, string fname = null)
	{
		if (nIndex < 0 || nIndex >= _templates.Count) return false;

		string localName = _templates[nIndex].Guid;
		bool localSaveObjects = _templates[nIndex].IsChecked;
		if (fname != null)
			localName = fname;
		// Для того чтобы не конфликтовалось с фаст репортом
		localName = Path.GetFullPath(localName);

		ObservableCollection<TreeNode> objects = new ObservableCollection<TreeNode>();
		propertyObject.GetObjectNodes(null, ref objects);

		// Создание документа
		XDocument doc = new XDocument(
			new XElement("template",
				// The list text carries the saved-objects tag, which LoadTemplateList adds again.
				new XAttribute("name", _templates[nIndex].Text.Replace(" [+ выбранные объекты]", "")),
				new XAttribute("saveobjects", localSaveObjects),
				new XElement("comment", _comment),

				new XElement("fields",
					from field in _fields
					select new XElement("field",
						new XAttribute("id", field._id),
						new XAttribute("name", field._name),
						new XAttribute("selected", field._selected)
					)
				),
				new XElement("events",
					from field in _events
					select new XElement("event",
						new XAttribute("id", field._id),
						new XAttribute("name", field._type + "-" + field._subtype),
						new XAttribute("selected", field._selected)
					)
				),
				new XElement("parameters",
					from parameter in _parameters
					select new XElement("parameter",
						new XAttribute("name", parameter._name),
						new XAttribute("title", parameter._title),
						new XAttribute("type", parameter._type),
						new XAttribute("value", parameter._value)
					)
				),
				new XElement("objects",
					from obj in objects
					select new XElement("object",
						new XAttribute("id", obj.Id),
						new XAttribute("name", UtilsHelper.RemoveInvalidXmlChars(obj.Text)),
						new XAttribute("selected", obj.IsChecked)
					)
				),
				new XElement("users",
					from user in propertyObject._userList
					select new XElement("user",
						new XAttribute("id", user._id),
						new XAttribute("name", UtilsHelper.RemoveInvalidXmlChars(user._name)),
						new XAttribute("type", user._type),
						new XAttribute("selected", user._selected)
					)
				)

			)
		);
		// XDocument.Save overwrites an existing file of the same name.
		doc.Save(localName);

		return true;
	}

	/// <summary>
	/// Matches against the list text, which includes the saved-objects tag, so a name must be given
	/// as it appears in the list.
	/// </summary>
	public bool LoadTemplateByName(ReportPageViewModel propertyObject, string strName)
	{
		if (strName == null || strName == "") return false;

		int				index = 0;
		foreach (ListNode node in _templates)
		{
			if (node.Text == strName)
				return LoadTemplate(propertyObject, index);

			++index;
		}

		return false;
	}

	/// <summary>
	/// Applies a saved template over the current state. Fields, events and users are matched by id
	/// and parameters by name, and items absent from the file keep their current selection or
	/// value.
	/// </summary>
	public bool LoadTemplate(ReportPageViewModel propertyObject, int nIndex)
	{
		if (nIndex < 0 || nIndex >= _templates.Count) return false;

		string localName = _templates[nIndex].Guid;
		bool localSaveObjects = _templates[nIndex].IsChecked;

		// Для того чтобы не конфликтовалось с фаст репортом
		localName = Path.GetFullPath(localName);

		XDocument doc = XDocument.Load(localName);


		// Загружаем выбор полей
		var fieldTargetDevices =
		from tagrgetDevice in _fields
		let firstOrDefaultKey = doc.Element("template").Element("fields").Elements("field").Where(x => x.Attribute("id").Value == tagrgetDevice._id.ToString()).FirstOrDefault()
		where firstOrDefaultKey != null
		select new { TargetDevice = tagrgetDevice, Definition = firstOrDefaultKey };

		foreach (var fieldTargetDevice in fieldTargetDevices)
			fieldTargetDevice.TargetDevice.IsSelected = Convert.ToBoolean(fieldTargetDevice.Definition.Attribute("selected").Value);


		// Загружаем выбор событий
		var eventsTargetDevices =
		from eventsTargetDevice in _events
		let firstOrDefaultKey = doc.Element("template").Element("events").Elements("event").Where(x => x.Attribute("id").Value == eventsTargetDevice._id.ToString()).FirstOrDefault()
		where firstOrDefaultKey != null
		select new { TargetDevice = eventsTargetDevice, Definition = firstOrDefaultKey };

		foreach (var eventTargetDevice in eventsTargetDevices)
			eventTargetDevice.TargetDevice.IsSelected = Convert.ToBoolean(eventTargetDevice.Definition.Attribute("selected").Value);


		// Загружаем значения параметров
		var parametersTargetDevices =
		from parametersTargetDevice in _parameters
		let firstOrDefaultKey = doc.Element("template").Element("parameters").Elements("parameter").Where(x => x.Attribute("name").Value == parametersTargetDevice._name).FirstOrDefault()
		where firstOrDefaultKey != null
		select new { TargetDevice = parametersTargetDevice, Definition = firstOrDefaultKey };

		// Parameter values are restored as the stored strings.
		foreach (var parameterTargetDevice in parametersTargetDevices)
			parameterTargetDevice.TargetDevice.Value = parameterTargetDevice.Definition.Attribute("value").Value;


		// Загружаем выбор объектов
		if (localSaveObjects)
		{
			// Every object in the file is applied by id through the page, unselected ones
			// included, so their checked state matches the file.
			var objectTargetDevices =
				from objDevices in doc.Element("template").Element("objects").Elements("object")
				select objDevices;
			foreach (var objectTargetDevice in objectTargetDevices)
				propertyObject.SelectObjectNodeByID(null, int.Parse(objectTargetDevice.Attribute("id").Value), Convert.ToBoolean(objectTargetDevice.Attribute("selected").Value));
		}

		// Загружаем выбор пользователей
		var usersTargetDevices =
		from usersTargetDevice in propertyObject._userList
		let firstOrDefaultKey = doc.Element("template").Element("users").Elements("user").Where(x => x.Attribute("id").Value == usersTargetDevice._id.ToString()).FirstOrDefault()
		where firstOrDefaultKey != null
		select new { TargetDevice = usersTargetDevice, Definition = firstOrDefaultKey };

		foreach (var userTargetDevice in usersTargetDevices)
			userTargetDevice.TargetDevice.IsSelected = Convert.ToBoolean(userTargetDevice.Definition.Attribute("selected").Value);


		// считываем комментарий
		XElement el = doc.Element("template").Element("comment");
		// A file without a comment element clears the current comment instead of keeping it.
		_comment = el!=null? el.Value : "";

		return true;
	}

	/// <summary>
	/// Rebuilds the list from scratch from the files in the working directory that match the report
	/// id.
	/// </summary>
	bool LoadTemplateList()
	{
		_templates.Clear();

		// Example: with _id "R1", files named R1_ followed by a timestamp and .ptpl match; the
		// names come back with the ".\" directory prefix and are stored as the entry path.
		string[] tpls = Directory.GetFiles(".", _id + "_*.ptpl");
		foreach (string filename in tpls)
		{
			// A malformed or half-written template file is skipped, so the remaining ones are
			// still listed.
			XDocument doc;
			try
			{
				doc = XDocument.Load(filename);
			}
			catch (System.Exception)
			{
				continue;
			}
			bool localSaveObjects = false;
			try
			{
				// A missing or unparsable saveobjects attribute leaves the flag false.
				localSaveObjects = Convert.ToBoolean(doc.Element("template").Attribute("saveobjects").Value);
			}
			catch (System.Exception)
			{
			}
			_templates.Add(new ListNode() 
				{ 
					Text = doc.Element("template").Attribute("name").Value + (localSaveObjects ? " [+ выбранные объекты]" : ""),
					Id = 0, 
					Guid = filename, 
					IsChecked = localSaveObjects
				});
		}

		return true;
	}

}

}
