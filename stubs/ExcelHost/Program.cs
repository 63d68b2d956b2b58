// Stand-in for Excel as the host of the add-ins: a console program that loads the add-in assemblies
// named on its command line, connects their IDTExtensibility2 classes, and takes commands one per line
// on standard input (see Help). Forms run on its Windows Forms message loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Extensibility;
using Microsoft.Office.Core;

namespace ExcelHost
{
    public class RibbonControl : IRibbonControl
    {
        public string Id { get; set; }
        /// <summary>
        /// Context is always null in this stub, unlike Office, which gives the window the control
        /// is shown in.
        /// </summary>
        public object Context { get { return null; } }
        /// <summary>
        /// Tag is always empty here, whereas Office gives the tag attribute that the ribbon XML
        /// sets on the control.
        /// </summary>
        public string Tag { get { return ""; } }
    }

    /// <summary>
    /// A button the host shows: a ribbon button (onAction on its add-in) or a menu item (its Click).
    /// </summary>
    public class HostButton
    {
        public string Id, Label;
        public Action Click;
    }

    public static class Program
    {
        private const string Help = "commands: buttons | click ID|LABEL | select A1 | set A1 VALUE|=FORMULA | clear A1 | print | "
            + "forms | fill FORM CONTROL TEXT | press FORM BUTTON | check FORM LIST ITEM | row FORM GRID INDEX | wait SECONDS | quit";

        public static ExcelApplication Excel;
        public static readonly List<HostButton> Buttons = new List<HostButton>();
        private static readonly List<IDTExtensibility2> connected = new List<IDTExtensibility2>();

        [STAThread]
        public static int Main(string[] args)
        {
            Control ui = new Control();
            ui.CreateControl();
            Excel = new ExcelApplication(ui);
            foreach (string path in args)
                Load(Assembly.LoadFrom(path));
            Console.WriteLine(Help);
            Thread input = new Thread(ReadCommands) { IsBackground = true };
            input.Start();
            Application.Run();
            return 0;
        }

        /// <summary>
        /// Creates the add-in classes of the assembly, calls OnConnection and OnStartupComplete, and takes their ribbon buttons.
        /// </summary>
        public static void Load(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                if (!typeof(IDTExtensibility2).IsAssignableFrom(type) || type.IsAbstract) continue;
                IDTExtensibility2 addIn = (IDTExtensibility2)Activator.CreateInstance(type);
                Array custom = new object[0];
                Excel.AddIns.Add(addIn);
                // AddInInst is null in this stub, whereas Office passes the add-in's COMAddIn
                // object.
                addIn.OnConnection(Excel, ext_ConnectMode.ext_cm_Startup, null, ref custom);
                addIn.OnStartupComplete(ref custom);
                connected.Add(addIn);
                IRibbonExtensibility ribbon = addIn as IRibbonExtensibility;
                if (ribbon == null) continue;
                // Only button elements become host buttons, and only their onAction callback is
                // ever invoked; Office also shows other ribbon controls and calls callbacks such
                // as onLoad, getLabel or getEnabled, which this host ignores.
                foreach (XElement button in XDocument.Parse(ribbon.GetCustomUI("Microsoft.Excel.Workbook")).Descendants().Where(e => e.Name.LocalName == "button"))
                {
                    string id = (string)button.Attribute("id"), action = (string)button.Attribute("onAction");
                    Buttons.Add(new HostButton { Id = id, Label = (string)button.Attribute("label"), Click = delegate
                    {
                        type.GetMethod(action, new[] { typeof(IRibbonControl) }).Invoke(addIn, new object[] { new RibbonControl { Id = id } });
                    } });
                }
            }
        }

        private static void ReadCommands()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                Console.WriteLine("> " + line);
                if (line.StartsWith("wait "))
                {
                    Thread.Sleep((int)(double.Parse(line.Substring(5), CultureInfo.InvariantCulture) * 1000));
                    continue;
                }
                // A command that opens a modal window returns only when it closes: the next commands
                // still run, on the window's message loop.
                ManualResetEvent done = new ManualResetEvent(false);
                string command = line;
                Excel.Ui.BeginInvoke(new MethodInvoker(delegate
                {
                    try { Execute(command); }
                    catch (Exception ex) { Console.WriteLine("error: " + (ex.InnerException ?? ex).Message); }
                    finally { done.Set(); }
                }));
                done.WaitOne(3000);
                if (command == "quit") return;
            }
            Excel.Ui.BeginInvoke(new MethodInvoker(delegate { Execute("quit"); }));
        }

        public static void Execute(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1] : "";
            string[] parts = rest.Split(new[] { ' ' }, 3);
            switch (words[0])
            {
                case "buttons":
                    foreach (HostButton button in Buttons) Console.WriteLine("{0}\t{1}", button.Id, button.Label);
                    foreach (KeyValuePair<string, HostMenuButton> entry in Excel.HostCommandBars.Buttons())
                        if (entry.Value.Visible) Console.WriteLine("menu\t{0}", entry.Key);
                    break;
                case "click":
                    HostButton clicked = Buttons.Find(b => b.Id == rest || b.Label == rest);
                    HostMenuButton menu = Excel.HostCommandBars.Buttons().Where(b => b.Value.Visible && (b.Key == rest || b.Value.Caption == rest)).Select(b => b.Value).FirstOrDefault();
                    if (clicked != null) clicked.Click();
                    else if (menu != null) menu.PerformClick();
                    else Console.WriteLine("no button " + rest);
                    break;
                case "select":
                    Excel.Select(rest);
                    break;
                case "set":
                case "clear":
                    int row, column;
                    ExcelApplication.ParseAddress(parts[0], out row, out column);
                    Excel.SetCell(row, column, words[0] == "set" ? rest.Substring(parts[0].Length).Trim() : "");
                    break;
                case "print":
                    foreach (KeyValuePair<string, Cell> cell in Excel.Cells)
                        Console.WriteLine("{0}\t{1}\t{2}", cell.Key, cell.Value.Formula, Convert.ToString(cell.Value.Value, CultureInfo.InvariantCulture));
                    break;
                case "forms":
                    for (int i = 0; i < Application.OpenForms.Count; i++)
                    {
                        Form form = Application.OpenForms[i];
                        if (!form.Visible) continue;
                        Console.WriteLine("form {0} {1} \"{2}\"", i, form.Name, form.Text);
                        PrintControls(form, "  ");
                    }
                    break;
                case "fill":
                    Control field = FindControl(parts[0], parts[1]);
                    if (field is NumericUpDown) ((NumericUpDown)field).Value = decimal.Parse(parts[2], CultureInfo.InvariantCulture);
                    else if (field is ComboBox) ((ComboBox)field).SelectedItem = ((ComboBox)field).Items.Cast<object>().First(o => o.ToString() == parts[2]);
                    else field.Text = parts.Length > 2 ? parts[2] : "";
                    break;
                case "press":
                    ((Button)FindControl(parts[0], parts[1])).PerformClick();
                    break;
                case "check":
                    CheckedListBox list = (CheckedListBox)FindControl(parts[0], parts[1]);
                    int item = list.Items.IndexOf(parts[2]);
                    list.SetItemChecked(item, true);
                    list.SelectedIndex = item;
                    break;
                case "row":
                    DataGridView grid = (DataGridView)FindControl(parts[0], parts[1]);
                    grid.ClearSelection();
                    grid.Rows[int.Parse(parts[2])].Selected = true;
                    break;
                case "quit":
                    Array custom = new object[0];
                    foreach (IDTExtensibility2 addIn in connected) addIn.OnBeginShutdown(ref custom);
                    foreach (IDTExtensibility2 addIn in connected) addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
                    Excel.Quit();
                    Console.Out.Flush();
                    Environment.Exit(0);
                    break;
                default:
                    Console.WriteLine(Help);
                    break;
            }
        }

        /// <summary>
        /// A control of an open form; the form by its number in "forms", its name or its title, the control by its name or text.
        /// </summary>
        private static Control FindControl(string formKey, string controlKey)
        {
            Form form = null;
            int index;
            for (int i = 0; i < Application.OpenForms.Count; i++)
            {
                Form f = Application.OpenForms[i];
                if (f.Visible && (int.TryParse(formKey, out index) && index == i || f.Name == formKey || f.Text == formKey)) form = f;
            }
            if (form == null) throw new ArgumentException("no form " + formKey);
            Control found = Find(form, controlKey);
            if (found == null) throw new ArgumentException("no control " + controlKey + " in " + form.Name);
            return found;
        }

        private static Control Find(Control parent, string key)
        {
            foreach (Control control in parent.Controls)
            {
                if (control.Name == key || control.Text == key) return control;
                Control inner = Find(control, key);
                if (inner != null) return inner;
            }
            return null;
        }

        private static void PrintControls(Control parent, string indent)
        {
            foreach (Control control in parent.Controls)
            {
                if (!control.Visible) continue;
                string detail = control.Text;
                if (control is ListBox) detail = string.Join(", ", ((ListBox)control).Items.Cast<object>());
                if (control is ComboBox) detail = control.Text + " [" + string.Join(", ", ((ComboBox)control).Items.Cast<object>()) + "]";
                Console.WriteLine("{0}{1} {2} \"{3}\"", indent, control.GetType().Name, control.Name, detail);
                if (control is ListView)
                    foreach (ListViewItem item in ((ListView)control).Items)
                        Console.WriteLine("{0}  {1}", indent, string.Join(" | ", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)));
                if (control is DataGridView)
                    foreach (DataGridViewRow row in ((DataGridView)control).Rows)
                        Console.WriteLine("{0}  row {1}: {2}", indent, row.Index, string.Join(" | ", row.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value))));
                PrintControls(control, indent + "  ");
            }
        }
    }
}
