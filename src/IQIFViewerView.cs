/*
 * Contract the presenter uses to show a parsed table or an error message.
 */
using System.Data;

namespace WindowsFormsApplication1
{
    public interface IQIFViewerView
    {
        void SetData(System.Data.DataTable qifData);
        void ShowMessage(string message);
    }
}
