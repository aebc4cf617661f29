// AjaxControlToolkit stand-in: NOT the real toolkit (the package is not served here). Only the two controls
// UserSignature declares: ToolkitScriptManager is ASP.NET's ScriptManager, and AsyncFileUpload is a plain file
// input whose FileContent is the posted file (the page posts it with the Save button).
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    public class ToolkitScriptManager : ScriptManager
    {
    }

    public class AsyncFileUpload : FileUpload
    {
    }
}
