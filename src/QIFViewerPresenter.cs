/*
 * Sits between the view and QIFParser: it parses a chosen file and pushes the resulting table, or
 * the exception text, back into the view.
 */
using System;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    public class QIFViewerPresenter
    {
        private IQIFViewerView _view;

        public IQIFViewerView View
        {
            private get { return _view; }
            set
            {
                _view = value;
                onViewSet();
            }
        }

        public void OnViewReady()
        {
            View.SetData(null);
        }

        /// <summary>
        /// If parsing throws, SetData is never reached, so the view keeps whatever it showed before
        /// and only the message is shown.
        /// </summary>
        public void LoadFile(string filename)
        {
 			try
			{
				System.Data.DataTable qifFile = QIFParser.ParseFile(filename);
				View.SetData(qifFile);
			}
			catch (Exception x)
			{
				View.ShowMessage(x.Message);
			}
        }

        private void onViewSet()
        {
        }
    }
}
