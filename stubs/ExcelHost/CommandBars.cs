// Stand-in for Excel's command bars: the menus an Excel 2003 add-in adds, whose buttons the host lists and clicks.
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace ExcelHost
{
    public class HostCommandBars : CommandBars
    {
        private readonly Dictionary<string, HostCommandBar> bars = new Dictionary<string, HostCommandBar>();

        public CommandBar this[object Index]
        {
            get
            {
                string name = Index.ToString();
                // A name not yet used makes a new empty bar here, where Office raises an error for
                // a bar that does not exist.
                if (!bars.ContainsKey(name)) bars[name] = new HostCommandBar(name);
                return bars[name];
            }
        }

        /// <summary>
        /// Every button of every menu, with the captions of the menus it is in.
        /// </summary>
        public IEnumerable<KeyValuePair<string, HostMenuButton>> Buttons()
        {
            foreach (HostCommandBar bar in bars.Values)
                foreach (KeyValuePair<string, HostMenuButton> button in bar.HostControls.Buttons(bar.Name))
                    yield return button;
        }
    }

    public class HostCommandBar : CommandBar
    {
        public readonly HostControls HostControls = new HostControls();
        private readonly string name;

        public HostCommandBar(string nameParam)
        {
            name = nameParam;
        }

        public string Name { get { return name; } }
        public CommandBarControls Controls { get { return HostControls; } }
    }

    public class HostControls : CommandBarControls
    {
        private readonly List<CommandBarControl> controls = new List<CommandBarControl>();

        public int Count { get { return controls.Count; } }

        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            // Id, Parameter, Before and Temporary are ignored, so each control is appended at the
            // end, unlike Office, which places it before Before.
            CommandBarControl control = (MsoControlType)Type == MsoControlType.msoControlPopup ? (CommandBarControl)new HostPopup() : new HostMenuButton();
            controls.Add(control);
            return control;
        }

        public IEnumerable<KeyValuePair<string, HostMenuButton>> Buttons(string path)
        {
            foreach (CommandBarControl control in controls)
            {
                if (control is HostMenuButton)
                    yield return new KeyValuePair<string, HostMenuButton>(path + "/" + control.Caption, (HostMenuButton)control);
                else
                    foreach (KeyValuePair<string, HostMenuButton> inner in ((HostPopup)control).HostControls.Buttons(path + "/" + control.Caption))
                        yield return inner;
            }
        }
    }

    public class HostControl
    {
        public string Caption { get; set; }
        public string Tag { get; set; }
        public bool Visible { get; set; } = true;
        public bool BeginGroup { get; set; }
        /// <summary>
        /// Delete only hides the control, which stays in its list; Office removes it.
        /// </summary>
        public void Delete(object Temporary) { Visible = false; }
    }

    public class HostPopup : HostControl, CommandBarPopup
    {
        public readonly HostControls HostControls = new HostControls();
        public CommandBarControls Controls { get { return HostControls; } }
    }

    public class HostMenuButton : HostControl, CommandBarButton
    {
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public void PerformClick()
        {
            bool cancel = false;
            if (Click != null) Click(this, ref cancel);
        }
    }
}
