/*
 * Connection dialog that works on a shared OBDEngine. The engine becomes the DataContext, so the
 * XAML bindings read its state. Search and Connect both call Connect, Disconnect calls Stop, and
 * Close only shuts the window.
 */
using VALNEBEX.Common;
using System.Windows;
using System.Windows.Controls;

namespace VALNEBEX.Forms
{
    /// <summary>
    /// Logique d'interaction pour ConnectionWindow.xaml
    /// </summary>
    public partial class ConnectionWindow : Window
    {
        private OBDEngine engine;


        public ConnectionWindow(OBDEngine engine)
        {
            this.engine = engine;
            // InitializeComponent must run before InitBinding and the TextChanged hookup, because
            // it creates connectionWindow and tbStatus.
            InitializeComponent();
            InitBinding();

            tbStatus.TextChanged += tbStatus_TextChanged;
        }

        private void tbStatus_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Scrolls to the end after every change to the status text, so the latest line stays
            // in view.
            scrollStatus.ScrollToEnd();
        }

        private void InitBinding()
        {
            connectionWindow.DataContext = engine;
        }




        private void butSearch_Click(object sender, RoutedEventArgs e)
        {
            engine.Connect();
        }

        private void butConnect_Click(object sender, RoutedEventArgs e)
        {
            // The chosen port becomes the saved one, which loadPortNames lists first.
            if (cbCOMList.SelectedItem != null)
                engine.main.getSettings().comName = (string)cbCOMList.SelectedItem;
            engine.Connect();
        }

        private void butDisconnect_Click(object sender, RoutedEventArgs e)
        {
            engine.Stop();
        }

        private void butClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
