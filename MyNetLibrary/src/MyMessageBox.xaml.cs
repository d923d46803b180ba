/*
 * Gives callers the window's OK and Cancel buttons and its message text block. Each button's click
 * handler stores the matching MessageBoxResult in Result and then closes the window, so callers
 * read Result once the window has closed.
 */
using System.Windows;

namespace MyNetLibrary
{
    /// <summary>
    /// MyMessageBox.xaml 的互動邏輯
    /// </summary>
    public partial class MyMessageBox : Window
    {
        public MyMessageBox()
        {
            InitializeComponent();
        }

        #region Properties
        /// <summary>
        /// Stays at its default, MessageBoxResult.None, if the window closes without either button
        /// being clicked.
        /// </summary>
        public MessageBoxResult Result { get; set; }

        /// <summary>
        /// The as cast yields null rather than throwing if the named element is not a Button.
        /// </summary>
        public System.Windows.Controls.Button BtnOK
        {
            get
            {
                return this.btnOk as System.Windows.Controls.Button;
            }
        }
        public System.Windows.Controls.Button BtnCancel
        {
            get
            {
                return this.btnCancel as System.Windows.Controls.Button;
            }
        }
        public System.Windows.Controls.TextBlock Message
        {
            get
            {
                return this.tbkMessage;
            }
        }
        #endregion Properties

        #region Events
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Result is set before Close so that it is already in place while closing events run.
            this.Result = MessageBoxResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.Cancel;
            this.Close();
        }
        #endregion Events
    }
}
