/*
 * Lets a user record a keyboard shortcut by pressing it in a text box. The preview key handler
 * swallows each key, reads the held modifiers, and writes a new HotKey into the Hotkey dependency
 * property, or null to clear it. The property binds two-way by default, so each change flows back
 * to the bound source.
 */
using ELeetX.Core.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Keyboard = System.Windows.Input.Keyboard;

namespace Z790Lib.Views.Mains
{
    /// <summary>
    /// HotkeyEditorUC.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class HotkeyEditorUC : UserControl
    {
        public static readonly DependencyProperty HotkeyProperty = DependencyProperty.Register("Hotkey",
       typeof(HotKey), typeof(HotkeyEditorUC),
       new FrameworkPropertyMetadata(defaultValue: null,
           flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public HotkeyEditorUC() {
            InitializeComponent();
        }

        private void HotkeyTextBox_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Marking every key handled keeps the pressed keys from being typed into the box as
            // text.
            e.Handled = true;

            var modifiers = Keyboard.Modifiers;
            var key = e.Key;
            // With Alt held the event reports Key.System and the real key sits in SystemKey, so
            // Alt+F arrives as Key.System and is read here as Key.F.
            if (key == Key.System) {
                key = e.SystemKey;
            }

            // clear hotkey when Delete, Backspace or Escape key is pressed without any modifier
            if (modifiers == ModifierKeys.None &&
                (key == Key.Delete || key == Key.Back || key == Key.Escape)) {
                Hotkey = null;
                return;
            }

            // ignore modifier-only key presses
            switch (key) {
                case Key.LeftCtrl:
                case Key.RightCtrl:
                case Key.LeftAlt:
                case Key.RightAlt:
                case Key.LeftShift:
                case Key.RightShift:
                case Key.LWin:
                case Key.RWin:
                case Key.Clear:
                case Key.OemClear:
                case Key.Apps:
                    // Returning leaves the current hotkey untouched, so pressing Ctrl and then S
                    // records Ctrl+S only once S arrives.
                    return;
            }

            // set new hotkey
            Hotkey = new HotKey(key, modifiers, null, false);
        }

        public HotKey Hotkey {
            get => (HotKey)GetValue(HotkeyProperty);
            set => SetValue(HotkeyProperty, value);
        }
    }
}
