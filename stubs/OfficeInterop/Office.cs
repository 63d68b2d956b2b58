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

    public interface CommandBars
    {
    }
}
