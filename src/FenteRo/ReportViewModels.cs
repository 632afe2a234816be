/*
 * Bindable models for the report parameter forms. ListNode is a flat checkable list item. TreeNode
 * is a checkable tree node whose three-state IsChecked spreads down to its descendants and up to
 * its ancestors. The remaining view models wrap a report field, event type, named parameter and
 * user, each with change notification on its editable property. TreeNode links come from Children
 * and Parent collections that callers fill, and a static flag keeps one check change from starting
 * nested propagation.
 */
using System;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;

using SharpUtils;

using System.Drawing;
using FastReport;
using FastReport.Export.Pdf;
using FastReport.Export.Image;
using FastReport.Export.Html;
using System.Windows.Forms.DataVisualization.Charting;

using System.Windows;

namespace FenteRo
{
    //
    // Класс хранения значения узла в дереве выбора объектов в форме параметров отчета
    //
    public class ListNode : INotifyPropertyChanged
    {
        private string _text;
        private int _id;
        private string _guid;
        private Boolean _isChecked;
        private XDocument _info;

        public ListNode()
        {
        }

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                // Each setter stores the value before raising PropertyChanged, so handlers read
                // the new value.
                RaisePropertyChanged("Text");
            }
        }

        public string Guid
        {
            get
            {
                return _guid;
            }
            set
            {
                _guid = value;
                RaisePropertyChanged("Guid");
            }
        }


        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }
        //нужно для XML

        public XDocument Info
        {
            get
            {
                return _info;
            }
            set
            {
                _info = value;
                RaisePropertyChanged("Info");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        //событие обновление checkbox в TreeView
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        //hide
        public int Id
        {
            get
            {
                return _id;
            }
            // Unlike the other setters, this one raises no PropertyChanged, so a binding on Id is
            // not refreshed when it changes.
            set
            {
                _id = value;
            }
        }

    }

    //
    // Класс хранения значения узла в дереве значений объекта
    //
    public class TreeNode : INotifyPropertyChanged, IComparable
    {
        
        private string _text;
        /// <summary>
        /// Nodes start checked. Null is the indeterminate state a parent gets when only some of its
        /// children are checked.
        /// </summary>
        private Boolean? _isChecked = true;
        private int _id;
        private int _code;
        private string _number;
        private Boolean _isExpanded;
        private Boolean _isObject;
        
        private XDocument _info;

        //здесь хранятся все дочерние элементы для узлов дерева

        private ObservableCollection<TreeNode> _children = new ObservableCollection<TreeNode>();

        //здесь хранятся родительский узел для узлов дерева
        private ObservableCollection<TreeNode> _parent = new ObservableCollection<TreeNode>();

        public ObservableCollection<TreeNode> Children
        {
            get
            {
                return this._children;
            }
        }

        /// <summary>
        /// A root node has an empty Parent collection. IsChecked uses the counts of Parent and
        /// Children to tell a root, an inner node and a leaf apart.
        /// </summary>
        public ObservableCollection<TreeNode> Parent
        {
            get
            {
                return this._parent;
            }
        }

        public Boolean? IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;               
                RaisePropertyChanged("IsChecked");
                // Only the outermost IsChecked set propagates. The sets made by CheckChildNodes
                // and CheckParentNodes find _isProcess true and only store and notify. The flag is
                // static, so this holds across every TreeNode.
                if (!CheckBoxSelectMarker._isProcess)
                {
                    CheckBoxSelectMarker._isProcess = true;
                    // Root with children: push the state down to the whole subtree. A root without
                    // children changes only itself.
                    if (this.Parent.Count == 0 && this.Children.Count != 0)
                    {
                        this.CheckChildNodes(this.Children, this.IsChecked);
                    }
                    // Inner node: push the state down, then recompute the ancestors from their
                    // children.
                    if (this.Parent.Count > 0 && this.Children.Count > 0)
                    {
                        this.CheckChildAndParent(this.Parent, this.Children, this.IsChecked);
                    }
                    // Leaf: nothing below it, so only the ancestors are recomputed.
                    if (this.Parent.Count > 0 && this.Children.Count == 0)
                    {
                        this.CheckParentNodes(this.Parent);
                    }
                    CheckBoxSelectMarker._isProcess = false;
                }                                   
           }
        }

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                RaisePropertyChanged("Text");
            }
        }

        //new BindingField RUS: свойство нужно для выбора только объектов 
        public Boolean IsObject
        {
            get
            {
                return _isObject;
            }
            set
            {
                _isObject = value;
                RaisePropertyChanged("IsObject");
            }
        }

        public XDocument Info
        {
            get
            {
                return _info;
            }
            set
            {
                _info = value;
                RaisePropertyChanged("Info");
            }
        }

        //свойство нужно для выделения определенного узла в коллекции TreeNode при построении дерева
        public Boolean IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                _isExpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }

        //hide
        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        //hide
        public int Code
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;
            }
        }


        //hide
        public string Number
        {
            get
            {
                return _number;
            }
            set
            {
                _number = value;
            }
        }


        public int CompareTo(object obj)
        {
            // Orders nodes by Text with string.CompareTo, which is culture-sensitive, so sorting
            // TreeNode lists sorts by display text.
            return this.Text.CompareTo((obj as TreeNode).Text);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        //событие обновление checkbox в TreeView
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        //метод позволяет сохранять состояние родительских и дочерних элементов

        private void CheckChildAndParent(ObservableCollection<TreeNode> itemsParent, ObservableCollection<TreeNode> itemsChild, Boolean? isChecked)
        {
            // Applies this node's state to its subtree, then recomputes its ancestors from their
            // children.
            this.CheckChildNodes(itemsChild, isChecked);
            this.CheckParentNodes(itemsParent);
        }

        //метод позволяет сохранить состояние дочерних элементов

        private void CheckChildNodes(ObservableCollection<TreeNode> itemsChild, Boolean? isChecked)
        {

            foreach (TreeNode item in itemsChild)
            {
                // This set runs with _isProcess true and does not propagate by itself. The
                // explicit recursion below is what reaches grandchildren and deeper levels.
                item.IsChecked = isChecked;
                if (item.Children.Count != 0)
                {
                    CheckChildNodes(item.Children,isChecked);
                }               
            }
        }

        //метод позволяет сохранить состояние родительского элемента

        private void CheckParentNodes(ObservableCollection<TreeNode> itemsParent)
        {
            // n counts children that are checked or indeterminate; undefinedFlag records whether
            // any of them is indeterminate.
            int n = 0;
            Boolean undefinedFlag = false;
            foreach (var item in itemsParent)
            {
                foreach (var child in item.Children)
                {
                    if (child.IsChecked == true || child.IsChecked == null)
                    {
                        n++;
                        if (child.IsChecked == null)
                        {
                            undefinedFlag = true;
                        }
                    }
                }
                // Example with three children: two true and one false give n = 2, so the parent
                // becomes null. All three false give n = 0, so false. All three true give true.
                // Three counted with one null give null.
                if (n != item.Children.Count && n != 0)
                {
                    item.IsChecked = null;
                }
                else if (n == 0)
                {
                    item.IsChecked = false;
                }
                else if (n == item.Children.Count && undefinedFlag)
                {
                    item.IsChecked = null;
                }
                else if (n == item.Children.Count && !undefinedFlag)
                {
                    item.IsChecked = true;
                }
                // Recurses upward so each grandparent is recomputed from its freshly updated
                // child.
                if (item.Parent.Count != 0)
                {
                    CheckParentNodes(item.Parent);
                }              
            }
        }

        /// <summary>
        /// Holds the static _isProcess flag shared by every TreeNode in every tree. It is true only
        /// while an outermost IsChecked set is propagating.
        /// </summary>
        public struct CheckBoxSelectMarker
        {
            public static bool _isProcess = false;
        }

    }


    //
    // Класс описывает поле объекта вида
    //
    public class ReportFieldViewModel : ViewModelBase
    {
        public int _id;
        public string _name;
        public string _group;
        public float _width;
        public int _angle;
        public Boolean _selected;
        public FieldType _fieldType;
        public Color _fieldColor;

        public string Name
        {
            // Appends the group in parentheses when it is non-empty. For example, name "Date" with
            // group "Event" gives "Date (Event)". The empty setter discards anything assigned.
            get { return _name + ( ((_group.Length > 0) ? (" (" + _group + ")"):(""))); }
            set { }
       }

        public Boolean IsSelected
        {
            get
            {
                return _selected;
            }
            set
            {
                // Notifies only on a real change, so re-assigning the same value raises no event.
                if (_selected != value)
                {
                    _selected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Explicit values 0 to 3 fix each type's integer value.
        /// </summary>
        public enum FieldType
        {
            String = 0,
            Integer = 1,
            DateTime = 2,
            ObjectNumber = 3
        }

        /// <summary>
        /// Constructor without a group. The group becomes "" so Name can test its Length. The field
        /// starts selected, and the colour is ColorConstans.ColorHeader unless fieldColor is given.
        /// </summary>
        public ReportFieldViewModel(int id, string name, float width, FieldType fieldType = FieldType.String, int angle = 0, Color? fieldColor = null)
        {
            _id = id;
            _name = name;
            _group = "";
            _width = width;
            _selected = true;
            _angle = angle;
            _fieldType = fieldType;

            _fieldColor = ColorConstans.ColorHeader;
            if (fieldColor != null)
                _fieldColor = (Color)fieldColor;
        }

        /// <summary>
        /// Same as the other constructor, but it takes the group that Name shows in parentheses.
        /// </summary>
        public ReportFieldViewModel(int id, string name, string group, float width, FieldType fieldType = FieldType.String, int angle = 0, Color? fieldColor = null)
        {
            _id = id;
            _name = name;
            _group = group;
            _width = width;
            _selected = true;
            _angle = angle;
            _fieldType = fieldType;

            _fieldColor = ColorConstans.ColorHeader;
            if (fieldColor != null)
                _fieldColor = (Color)fieldColor;
        }

    }


    //
    // Класс описывает событие
    //
    public class ReportEventViewModel : ViewModelBase
    {
        public int _id;
        public string _type;
        public string _subtype;

        public Boolean _selected;

        public string FullType
        {
            get
            {
                // Joins type and subtype with " - ". For example, "Alarm" and "Tamper" give "Alarm
                // - Tamper"; an empty subtype gives the type alone.
                String result = _type;
                if (_subtype.Length > 0)
                {
                    result += " - ";
                    result += _subtype;
                }
                return result;
            }
            // The display properties of this class have empty setters, so bound edits are
            // discarded.
            set { }
        }

        public string Type
        {
            get { return _type; }
            set { }
        }

        public string SubType
        {
            get { return _subtype; }
            set { }
        }

        public Boolean IsSelected
        {
            get
            {
                return _selected;
            }
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Subtype defaults to "" so FullType can test its Length. Events start selected.
        /// </summary>
        public ReportEventViewModel(int id, string type, string subtype = "")
        {
            _id = id;
            _type = type;
            _subtype = subtype;
            _selected = true;
        }
    }

    //
    // Класс описывает параметр
    //
    public class ReportParameterViewModel : ViewModelBase
    {
        public string _name;
        public string _title;
        public int _type;
        public string _comment;
        public string _value;

        public string Name
        {
            get { return _name; }
            set { }
        }

        public string Title
        {
            get { return _title; }
            set { }
        }

        public string Comment
        {
            get { return _comment; }
            set { }
        }

        /// <summary>
        /// Value is the only property here whose setter stores anything. It notifies only when the
        /// text actually changes.
        /// </summary>
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }


        /// <summary>
        /// Value and comment default to empty strings when not given.
        /// </summary>
        public ReportParameterViewModel(string name, string title, string value = "", string comment = "")
        {
            _name = name;
            _title = title;
            _value = value;
            _comment = comment;
        }
    }


    //
    // Класс описывает пользователя
    //
    public class ReportUserViewModel : ViewModelBase
    {
        public int _id;
        public string _name;
        public string _type;
        public Boolean _selected;

        public string Type
        {
            get { return _type; }
            set { }
        }

        public string Name
        {
            get { return _name; }
            set { }
        }

        public Boolean IsSelected
        {
            get
            {
                return _selected;
            }
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Unlike the field and event view models, the caller decides whether the user starts
        /// selected.
        /// </summary>
        public ReportUserViewModel(int id, string name, string type, Boolean selected)
        {
            _id = id;
            _type = type;
            _name = name;
            _selected = selected;
        }
    }

}
