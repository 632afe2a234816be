/*
 * Builds the main menu in code after InitializeComponent: a File menu holding Exit, a top-level
 * Config item, and a Help menu with the help topic, a separator and About. Each header goes
 * through Program.BindingLang with a key such as MainMenu/File. Exit, Config and About each carry
 * a MainMenuOperation in Tag, and their clicks reach the owner's MainMenuHandler through
 * item_Click, so the owner decides what each operation does. The item properties expose the
 * created items for later changes.
 */
using SharpLib;
using System.Windows;
using System.Windows.Controls;

namespace SharpLib
{
  public partial class MainMenuControl : Menu
  {
    private MainMenuHandler _handler;
    private MenuItem _fileItem;
    private MenuItem _configItem;
    private MenuItem _helpMainItem;
    private MenuItem _helpItem;
    private MenuItem _aboutItem;
    private MenuItem _exitItem;

    public MainMenuHandler Handler
    {
      get { return (_handler); }
      set { _handler = value; }
    }

    public MenuItem FileItem
    {
      get { return (_fileItem); }
      set { _fileItem = value; }
    }

    public MenuItem ConfigItem
    {
      get { return (_configItem); }
      set { _configItem = value; }
    }

    public MenuItem HelpMainItem
    {
      get { return (_helpMainItem); }
      set { _helpMainItem = value; }
    }

    public MenuItem HelpItem
    {
      get { return (_helpItem); }
      set { _helpItem = value; }
    }

    public MenuItem AboutItem
    {
      get { return (_aboutItem); }
      set { _aboutItem = value; }
    }

    public MenuItem ExitItem
    {
      get { return (_exitItem); }
      set { _exitItem = value; }
    }

    public MainMenuControl() : base()
    {
      InitializeComponent();

      // File 
      _fileItem = new MenuItem();
      Program.BindingLang(_fileItem, MenuItem.HeaderProperty, "MainMenu/File");

      _configItem = new MenuItem();
      _configItem.Tag = MainMenuOperation.Config;
      Program.BindingLang(_configItem, MenuItem.HeaderProperty, "MainMenu/Config");

      _exitItem = new MenuItem();
      _exitItem.Tag = MainMenuOperation.Exit;
      Program.BindingLang(_exitItem, MenuItem.HeaderProperty, "MainMenu/Exit");

      _helpMainItem = new MenuItem();
      Program.BindingLang(_helpMainItem, MenuItem.HeaderProperty, "MainMenu/Help");

      _helpItem = new MenuItem();
      _helpItem.Header = "Справка";
      _helpItem.Command = Program.HelpCommand;
      Program.BindingLang(_helpItem, MenuItem.HeaderProperty, "MainMenu/Context");
      _aboutItem = new MenuItem();
      _aboutItem.Header = "О программе";
      _aboutItem.Tag = MainMenuOperation.About;
      Program.BindingLang(_aboutItem, MenuItem.HeaderProperty, "MainMenu/About");

      _helpMainItem.Items.Add(_helpItem);
      _helpMainItem.Items.Add(new Separator());
      _helpMainItem.Items.Add(_aboutItem);

      _fileItem.Items.Add(_exitItem);
      this.Items.Add(_fileItem);
      this.Items.Add(_configItem);
      this.Items.Add(_helpMainItem);

      // Only items that carry a MainMenuOperation Tag are hooked up, because item_Click unboxes
      // the Tag. The help topic item has no Tag and works through its Command instead.
      _exitItem.Click += item_Click;
      _configItem.Click += item_Click;
      
      _aboutItem.Click += item_Click;
    }

    public void Init(MainMenuHandler handler)
    {
      _handler = handler;
    }

    /// <summary>
    /// Unboxes the clicked item's Tag and passes it to the handler. Init or the Handler setter must
    /// run before the first click, or the null handler throws.
    /// </summary>
    private void item_Click(object sender, RoutedEventArgs e)
    {
      var item = ((MenuItem)sender);
      var op = (MainMenuOperation)item.Tag;
      _handler(op);
    }
  }
}
