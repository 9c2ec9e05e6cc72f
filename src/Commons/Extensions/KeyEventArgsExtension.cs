/*
 * Extension tests that key handlers call on a KeyEventArgs to recognize a key. The Ctrl letter
 * tests go through IsCtrl, which checks both the key and the whole modifier set. The other tests
 * check only Key, so they also match while modifiers are held. IsArrows is built from the four
 * arrow tests.
 */
using System.Windows.Input;

namespace Messenger.Commons.Extensions
{
    /// <summary>
    /// Key tests for key handlers. A Ctrl combination requires exactly the modifiers named, so
    /// CtrlZ is false for Ctrl+Shift+Z.
    /// </summary>
    public static class KeyEventArgsExtension
    {
        public static bool CtrlC(this KeyEventArgs e)
        {
            return IsCtrl(e, Key.C);
        }

        public static bool CtrlE(this KeyEventArgs e)
        {
            return IsCtrl(e, Key.E);
        }

        public static bool CtrlY(this KeyEventArgs e)
        {
            return IsCtrl(e, Key.Y);
        }

        public static bool CtrlZ(this KeyEventArgs e)
        {
            return IsCtrl(e, Key.Z);
        }

        public static bool CtrlShiftZ(this KeyEventArgs e)
        {
            // The modifier set must equal Control plus Shift exactly, so Ctrl+Alt+Shift+Z is
            // false.
            return e.Key == Key.Z && e.KeyboardDevice.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift);
        }

        public static bool Delete(this KeyEventArgs e)
        {
            return e.Key == Key.Delete;
        }

        public static bool Enter(this KeyEventArgs e)
        {
            // Modifiers are not checked, so Shift+Enter and Ctrl+Enter are also true; a handler
            // that needs plain Enter must test e.KeyboardDevice.Modifiers itself.
            return e.Key == Key.Enter;
        }

        public static bool ESC(this KeyEventArgs e)
        {
            return e.Key == Key.Escape;
        }

        public static bool F2(this KeyEventArgs e)
        {
            return e.Key == Key.F2;
        }

        /// <summary>
        /// The '-' key of the main keyboard or the keypad.
        /// </summary>
        public static bool Minus(this KeyEventArgs e)
        {
            return e.Key == Key.OemMinus || e.Key == Key.Subtract;
        }

        /// <summary>
        /// The '+' ('=') key of the main keyboard or the keypad '+'.
        /// </summary>
        public static bool Plus(this KeyEventArgs e)
        {
            return e.Key == Key.OemPlus || e.Key == Key.Add;
        }

        public static bool IsArrows(this KeyEventArgs e)
        {
            return e.LeftKey() || e.RightKey() || e.UpKey() || e.DownKey();
        }

        public static bool LeftKey(this KeyEventArgs e)
        {
            return e.Key == Key.Left;
        }

        public static bool RightKey(this KeyEventArgs e)
        {
            return e.Key == Key.Right;
        }

        public static bool UpKey(this KeyEventArgs e)
        {
            return e.Key == Key.Up;
        }

        public static bool DownKey(this KeyEventArgs e)
        {
            return e.Key == Key.Down;
        }

        private static bool IsCtrl(KeyEventArgs e, Key key)
        {
            // Equality rather than a flag test: Ctrl+Win+C sets Control|Windows, which is not
            // equal to Control, so CtrlC is false.
            return e.Key == key && e.KeyboardDevice.Modifiers == ModifierKeys.Control;
        }
    }
}
