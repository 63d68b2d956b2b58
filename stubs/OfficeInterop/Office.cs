// Stand-in for the Office core interop types the add-ins use (members used only); the Excel host
// stand-in (stubs/ExcelHost) implements them.
namespace Microsoft.Office.Core
{
    public enum MsoAppLanguageID
    {
        msoLanguageIDInstall = 1,
        msoLanguageIDUI = 2,
        msoLanguageIDHelp = 3,
        msoLanguageIDExeMode = 4,
        msoLanguageIDUIPrevious = 5
    }

    public interface LanguageSettings
    {
        int this[MsoAppLanguageID Id] { get; }
    }

    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
        string Tag { get; }
    }

    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public enum MsoControlType
    {
        msoControlButton = 1,
        msoControlPopup = 10
    }

    public interface CommandBars
    {
        CommandBar this[object Index] { get; }
    }

    public interface CommandBar
    {
        string Name { get; }
        CommandBarControls Controls { get; }
    }

    public interface CommandBarControls
    {
        int Count { get; }
        /// <summary>
        /// All five arguments must be given here, whereas the Office interop declares each of them
        /// optional.
        /// </summary>
        CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary);
    }

    public interface CommandBarControl
    {
        string Caption { get; set; }
        string Tag { get; set; }
        bool Visible { get; set; }
        bool BeginGroup { get; set; }
        void Delete(object Temporary);
    }

    public interface CommandBarPopup : CommandBarControl
    {
        CommandBarControls Controls { get; }
    }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public interface CommandBarButton : CommandBarControl
    {
        event _CommandBarButtonEvents_ClickEventHandler Click;
    }
}
