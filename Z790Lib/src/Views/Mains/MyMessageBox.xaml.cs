/*
 * Shows a message in a window whose OK and Cancel handlers record a MessageBoxResult and close it;
 * the button and text properties let the caller change captions or the message before showing it.
 */
using System.Windows;

namespace Z790Lib.Views.Mains
{
    /// <summary>
    /// MyMessageBox.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MyMessageBox : Window
    {
        public MyMessageBox()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Stays MessageBoxResult.None if the window closes without either button being clicked.
        /// </summary>
        public MessageBoxResult Result { get; set; }
        public System.Windows.Controls.Button BtnOK { get { return btnOk; } }
        public System.Windows.Controls.Button BtnCancel { get { return btnCancel; } }
        public System.Windows.Controls.TextBlock Message { get { return tbkMessage; } }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            Close();
        }


    }
}
