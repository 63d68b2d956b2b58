// Stand-in for the Excel interop types the add-ins use (members used only); the Excel host stand-in
// (stubs/ExcelHost) implements them.
using System;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Plain interfaces without the ComImport and GUID attributes of the real Excel interop types,
    /// so they bind to no COM object.
    /// </summary>
    public interface _Application
    {
        WorksheetFunction WorksheetFunction { get; }
        Microsoft.Office.Core.LanguageSettings LanguageSettings { get; }
        Microsoft.Office.Core.CommandBars CommandBars { get; }
        Range ActiveCell { get; }
        Range Cells { get; }
        object Evaluate(object Name);
    }

    public interface Application : _Application
    {
    }

    public interface Range
    {
        int Row { get; }
        int Column { get; }
        object this[object RowIndex, object ColumnIndex] { get; set; }
    }

    public interface IRTDUpdateEvent
    {
        void UpdateNotify();
        int HeartbeatInterval { get; set; }
        void Disconnect();
    }

    public interface IRtdServer
    {
        int ServerStart(IRTDUpdateEvent CallbackObject);
        object ConnectData(int TopicID, ref Array Strings, ref bool GetNewValues);
        Array RefreshData(ref int TopicCount);
        void DisconnectData(int TopicID);
        int Heartbeat();
        void ServerTerminate();
    }
}
