// Stand-in for Excel: the Application object the add-ins get, with its cells, worksheet functions
// (automation add-in functions called by name from a formula) and the RTD client of their RTD servers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    public class Cell
    {
        public string Formula;
        public object Value;
        public int Topic;
    }

    public class CellRange : Range
    {
        private readonly ExcelApplication application;
        private readonly int row, column;

        public CellRange(ExcelApplication applicationParam, int rowParam, int columnParam)
        {
            application = applicationParam;
            row = rowParam;
            column = columnParam;
        }

        public int Row { get { return row; } }
        public int Column { get { return column; } }

        /// <summary>
        /// A cell relative to this one (Cells[1, 1] is this cell); setting it enters a value or a formula.
        /// </summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            // Reading gives the cell's value here, where Excel's Range.Item gives a Range.
            get { return application.GetCell(row + Convert.ToInt32(RowIndex) - 1, column + Convert.ToInt32(ColumnIndex) - 1).Value; }
            set { application.SetCell(row + Convert.ToInt32(RowIndex) - 1, column + Convert.ToInt32(ColumnIndex) - 1, Convert.ToString(value, CultureInfo.InvariantCulture)); }
        }
    }

    /// <summary>
    /// The callback an RTD server is started with: UpdateNotify asks the host to call its RefreshData.
    /// </summary>
    public class RtdCallback : IRTDUpdateEvent
    {
        private readonly ExcelApplication application;
        private readonly IRtdServer server;
        private bool pending;

        public RtdCallback(ExcelApplication applicationParam, IRtdServer serverParam)
        {
            application = applicationParam;
            server = serverParam;
        }

        public int HeartbeatInterval { get; set; }

        public void UpdateNotify()
        {
            lock (this)
            {
                if (pending) return;
                pending = true;
            }
            application.Ui.BeginInvoke(new MethodInvoker(delegate
            {
                lock (this) pending = false;
                application.Refresh(server);
            }));
        }

        public void Disconnect()
        {
        }
    }

    public class ExcelApplication : Microsoft.Office.Interop.Excel.Application, WorksheetFunction, LanguageSettings
    {
        public readonly Control Ui;
        public readonly List<object> AddIns = new List<object>();
        public readonly SortedDictionary<string, Cell> Cells = new SortedDictionary<string, Cell>(new AddressComparer());
        private readonly Dictionary<string, IRtdServer> servers = new Dictionary<string, IRtdServer>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, int> topics = new Dictionary<string, int>();
        private readonly Dictionary<int, IRtdServer> topicServers = new Dictionary<int, IRtdServer>();
        private Cell evaluating;
        private int nextTopic;
        private int activeRow = 1, activeColumn = 1;
        public readonly HostCommandBars HostCommandBars = new HostCommandBars();

        public ExcelApplication(Control ui)
        {
            Ui = ui;
        }

        public WorksheetFunction WorksheetFunction { get { return this; } }
        public LanguageSettings LanguageSettings { get { return this; } }
        public CommandBars CommandBars { get { return HostCommandBars; } }
        public Range ActiveCell { get { return new CellRange(this, activeRow, activeColumn); } }
        Range _Application.Cells { get { return new CellRange(this, 1, 1); } }

        /// <summary>
        /// The language of the host is the culture it runs in.
        /// </summary>
        public int this[MsoAppLanguageID Id]
        {
            // Every Id gives the current culture's LCID; Office answers each kind of language
            // (install, user interface, help) on its own.
            get { return CultureInfo.CurrentCulture.LCID; }
        }

        public static string Address(int row, int column)
        {
            string letters = "";
            for (int c = column; c > 0; c = (c - 1) / 26) letters = (char)('A' + (c - 1) % 26) + letters;
            return letters + row;
        }

        public static void ParseAddress(string address, out int row, out int column)
        {
            int i = 0;
            column = 0;
            address = address.ToUpperInvariant();
            while (i < address.Length && char.IsLetter(address[i])) column = column * 26 + (address[i++] - 'A' + 1);
            row = int.Parse(address.Substring(i));
        }

        public void Select(string address)
        {
            ParseAddress(address, out activeRow, out activeColumn);
        }

        public Cell GetCell(int row, int column)
        {
            Cell cell;
            return Cells.TryGetValue(Address(row, column), out cell) ? cell : new Cell();
        }

        /// <summary>
        /// Enters a value or, starting with '=', a formula; a topic no cell uses any more is disconnected.
        /// </summary>
        public void SetCell(int row, int column, string text)
        {
            string address = Address(row, column);
            Cell cell;
            if (!Cells.TryGetValue(address, out cell)) Cells[address] = cell = new Cell();
            int oldTopic = cell.Topic;
            cell.Topic = 0;
            cell.Formula = text;
            if (string.IsNullOrEmpty(text))
                Cells.Remove(address);
            else if (text.StartsWith("="))
            {
                evaluating = cell;
                try { cell.Value = Evaluate(text); }
                finally { evaluating = null; }
            }
            else
                cell.Value = text;
            if (oldTopic != 0 && !Cells.Values.Any(c => c.Topic == oldTopic))
                Disconnect(oldTopic);
        }

        /// <summary>
        /// Evaluates =NAME(arguments) by calling the automation add-in method of that name.
        /// </summary>
        public object Evaluate(object Name)
        {
            // Only =NAME(arguments) naming a public add-in method is evaluated; Excel's Evaluate
            // also handles built-in functions, references and operators, which give "#NAME?" here,
            // and errors come back as text rather than as Excel error values.
            string formula = Convert.ToString(Name).Trim().TrimStart('=');
            int open = formula.IndexOf('(');
            if (open < 0 || !formula.EndsWith(")")) return "#NAME?";
            string name = formula.Substring(0, open).Trim();
            List<string> arguments = SplitArguments(formula.Substring(open + 1, formula.Length - open - 2));
            foreach (object addIn in AddIns)
                foreach (MethodInfo method in addIn.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                    if (string.Equals(method.Name, name, StringComparison.OrdinalIgnoreCase) && method.GetParameters().Length == arguments.Count)
                    {
                        object[] values = new object[arguments.Count];
                        for (int i = 0; i < values.Length; i++)
                            values[i] = method.GetParameters()[i].ParameterType == typeof(object) ? arguments[i]
                                : Convert.ChangeType(arguments[i], method.GetParameters()[i].ParameterType, CultureInfo.InvariantCulture);
                        try { return method.Invoke(addIn, values) ?? "#N/A"; }
                        catch (TargetInvocationException) { return "#VALUE!"; }
                    }
            return "#NAME?";
        }

        private static List<string> SplitArguments(string text)
        {
            List<string> arguments = new List<string>();
            StringBuilder current = new StringBuilder();
            bool quoted = false;
            foreach (char c in text)
            {
                if (c == '"') quoted = !quoted;
                else if (!quoted && (c == ',' || c == ';'))
                {
                    arguments.Add(current.ToString().Trim());
                    current.Clear();
                }
                else current.Append(c);
            }
            if (arguments.Count > 0 || current.ToString().Trim().Length > 0) arguments.Add(current.ToString().Trim());
            return arguments;
        }

        /// <summary>
        /// The RTD server of the ProgId: the class whose ProgId or full name matches, in the add-ins' assemblies first.
        /// </summary>
        private IRtdServer Server(string progId)
        {
            IRtdServer server;
            if (servers.TryGetValue(progId, out server)) return server;
            // The ProgId is matched against types in loaded assemblies, where Excel looks it up in
            // the COM registration.
            foreach (Assembly assembly in AddIns.Select(a => a.GetType().Assembly).Concat(AppDomain.CurrentDomain.GetAssemblies()))
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException) { continue; }
                foreach (Type type in types)
                {
                    System.Runtime.InteropServices.ProgIdAttribute attribute = (System.Runtime.InteropServices.ProgIdAttribute)Attribute.GetCustomAttribute(type, typeof(System.Runtime.InteropServices.ProgIdAttribute));
                    if (typeof(IRtdServer).IsAssignableFrom(type) && (string.Equals(type.FullName, progId, StringComparison.OrdinalIgnoreCase)
                        || attribute != null && string.Equals(attribute.Value, progId, StringComparison.OrdinalIgnoreCase)))
                    {
                        server = (IRtdServer)Activator.CreateInstance(type);
                        server.ServerStart(new RtdCallback(this, server));
                        servers[progId] = server;
                        return server;
                    }
                }
            }
            throw new ArgumentException("RTD server not found: " + progId);
        }

        /// <summary>
        /// RTD(progID, server, topics...): one topic id for each set of topic strings, connected on first use.
        /// </summary>
        public object RTD(object progID, object server, object topic1, object topic2, object topic3, object topic4, object topic5, object topic6, object topic7, object topic8, object topic9, object topic10, object topic11, object topic12, object topic13, object topic14, object topic15, object topic16, object topic17, object topic18, object topic19, object topic20, object topic21, object topic22, object topic23, object topic24, object topic25, object topic26, object topic27, object topic28)
        {
            List<object> strings = new List<object>();
            foreach (object topic in new[] { topic1, topic2, topic3, topic4, topic5, topic6, topic7, topic8, topic9, topic10, topic11, topic12, topic13, topic14,
                topic15, topic16, topic17, topic18, topic19, topic20, topic21, topic22, topic23, topic24, topic25, topic26, topic27, topic28 })
                if (topic != null) strings.Add(topic);
            // The server argument is ignored, so every topic is served in this process; Excel uses
            // it to reach an RTD server on another computer.
            IRtdServer rtd = Server(Convert.ToString(progID));
            string key = progID + "|" + string.Join("|", strings);
            int id;
            object value = null;
            if (!topics.TryGetValue(key, out id))
            {
                id = ++nextTopic;
                topics[key] = id;
                topicServers[id] = rtd;
                Array array = strings.ToArray();
                bool getNewValues = true;
                value = rtd.ConnectData(id, ref array, ref getNewValues);
            }
            else
                foreach (Cell cell in Cells.Values)
                    if (cell.Topic == id) value = cell.Value;
            if (evaluating != null) evaluating.Topic = id;
            return value;
        }

        private void Disconnect(int topic)
        {
            string key = null;
            foreach (KeyValuePair<string, int> entry in topics)
                if (entry.Value == topic) key = entry.Key;
            topics.Remove(key);
            topicServers[topic].DisconnectData(topic);
            topicServers.Remove(topic);
        }

        /// <summary>
        /// Takes the new values of the server's topics (RefreshData: topic ids in row 0, values in row 1) into their cells.
        /// </summary>
        public void Refresh(IRtdServer server)
        {
            int count = 0;
            Array data = server.RefreshData(ref count);
            if (data == null) return;
            for (int i = 0; i < count; i++)
                foreach (Cell cell in Cells.Values)
                    if (cell.Topic != 0 && cell.Topic == Convert.ToInt32(data.GetValue(0, i)))
                        cell.Value = data.GetValue(1, i);
        }

        public void Quit()
        {
            foreach (IRtdServer server in servers.Values) server.ServerTerminate();
        }

        private class AddressComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                int rx, cx, ry, cy;
                ParseAddress(x, out rx, out cx);
                ParseAddress(y, out ry, out cy);
                return rx != ry ? rx.CompareTo(ry) : cx.CompareTo(cy);
            }
        }
    }
}
