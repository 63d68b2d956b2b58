/*
 * Builds the add-in's popup menu on Excel's worksheet menu bar and wires its four buttons to
 * Connect's click handlers, keeping the popup and each button in Connect fields.
 */
using System.Reflection;
using Microsoft.Office.Core;

namespace XRemotingPlugIn2003
{
    public partial class Connect
    {
        /// <summary>
        /// Aggiunge alla barra dei menu di Excel il menu a tendina del plug-in, con le voci
        /// Login, Sottoscrizioni, Monitor e Versione collegate ai rispettivi handler.
        /// </summary>
        private void AddMenuBar()
        {
            // Missing.Value leaves the optional COM arguments of Add unset.
            object missing = Missing.Value;
            MainMenuBar = xlApp.CommandBars["Worksheet Menu Bar"];
            // The last argument, Temporary, is true, so Office drops the menu when Excel closes
            // instead of saving it.
            MenuBarItem = (CommandBarPopup)MainMenuBar.Controls.Add(MsoControlType.msoControlPopup, missing, missing, missing, true);
            MenuBarItem.Caption = "Zenvirel Trading Bridge";

            LoginMenuItem = AddMenuItem("Login", new _CommandBarButtonEvents_ClickEventHandler(Login_Handler));
            SubscribeMenuItem = AddMenuItem("Sottoscrizioni", new _CommandBarButtonEvents_ClickEventHandler(Subscribe_Handler));
            MonitorMenuItem = AddMenuItem("Monitor", new _CommandBarButtonEvents_ClickEventHandler(Monitor_Handler));
            VersionMenuItem = AddMenuItem("Versione", new _CommandBarButtonEvents_ClickEventHandler(Version_Handler));
        }

        private CommandBarButton AddMenuItem(string caption, _CommandBarButtonEvents_ClickEventHandler handler)
        {
            object missing = Missing.Value;
            // Buttons go into MenuBarItem, so AddMenuBar must have set it before calling this.
            CommandBarButton item = (CommandBarButton)MenuBarItem.Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, true);
            item.Caption = caption;
            item.Click += handler;
            return item;
        }
    }
}
