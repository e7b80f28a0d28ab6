/*
 * Turns a single key name into one simulated key press. Send removes every brace and uppercases
 * the rest. It then looks the result up in a fixed table of names and aliases and passes a matched
 * code to the shared keyboard simulator. An unmatched name is only written to the debug log. Each
 * call handles one key, not a sequence.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;

namespace System.Windows.Forms
{
    public class SendKeys
    {
        public static void Send(string keys)
        {
            // Braces are removed anywhere in the string, not only at its ends, so "{Enter}" and
            // "En{ter}" both become ENTER.
            char[] chars = { '{', '}' };
            // A null keys argument throws ArgumentNullException from Where before any lookup.
            string processedKeys = new string(keys.Where(c => !chars.Contains(c)).ToArray()).ToUpper();
            // NOOP marks "no match" and stays set when no case below applies.
            VirtualKeyCode key = VirtualKeyCode.NOOP;

            // Several names share a code: BACKSPACE, BS and BKSP all give BACK, and ~ gives RETURN
            // like ENTER. Strings such as "a", "^C" or "{TAB}{TAB}", which becomes TABTAB, match
            // no case and leave NOOP.
            switch (processedKeys)
            {
                case "BACKSPACE":
                case "BS":
                case "BKSP":
                    key = VirtualKeyCode.BACK;
                    break;
                case "CAPSLOCK":
                    key = VirtualKeyCode.CAPITAL;
                    break;
                case "DELETE":
                case "DEL":
                    key = VirtualKeyCode.DELETE;
                    break;
                case "DOWN":
                    key = VirtualKeyCode.DOWN;
                    break;
                case "END":
                    key = VirtualKeyCode.END;
                    break;
                case "ENTER":
                case "~":
                    key = VirtualKeyCode.RETURN;
                    break;
                case "ESC":
                    key = VirtualKeyCode.ESCAPE;
                    break;
                case "HOME":
                    key = VirtualKeyCode.HOME;
                    break;
                case "INS":
                case "INSERT":
                    key = VirtualKeyCode.INSERT;
                    break;
                case "LEFT":
                    key = VirtualKeyCode.LEFT;
                    break;
                case "RIGHT":
                    key = VirtualKeyCode.RIGHT;
                    break;
                case "TAB":
                    key = VirtualKeyCode.TAB;
                    break;
                case "UP":
                    key = VirtualKeyCode.UP;
                    break;
                case "F1":
                    key = VirtualKeyCode.F1;
                    break;
                case "F2":
                    key = VirtualKeyCode.F2;
                    break;
                case "F3":
                    key = VirtualKeyCode.F3;
                    break;
                case "F4":
                    key = VirtualKeyCode.F4;
                    break;
                case "F5":
                    key = VirtualKeyCode.F5;
                    break;
                case "F6":
                    key = VirtualKeyCode.F6;
                    break;
                case "F7":
                    key = VirtualKeyCode.F7;
                    break;
                case "F8":
                    key = VirtualKeyCode.F8;
                    break;
                case "F9":
                    key = VirtualKeyCode.F9;
                    break;
                case "F10":
                    key = VirtualKeyCode.F10;
                    break;
                case "F11":
                    key = VirtualKeyCode.F11;
                    break;
                case "F12":
                    key = VirtualKeyCode.F12;
                    break;
                case "F13":
                    key = VirtualKeyCode.F13;
                    break;
                case "F14":
                    key = VirtualKeyCode.F14;
                    break;
                case "F15":
                    key = VirtualKeyCode.F15;
                    break;
                case "F16":
                    key = VirtualKeyCode.F16;
                    break;
                // The names ADD, SUBTRACT, MULTIPLY and DIVIDE have their own codes; the
                // characters + - * / have no case here.
                case "ADD":
                    key = VirtualKeyCode.ADD;
                    break;
                case "SUBTRACT":
                    key = VirtualKeyCode.SUBTRACT;
                    break;
                case "MULTIPLY":
                    key = VirtualKeyCode.MULTIPLY;
                    break;
                case "DIVIDE":
                    key = VirtualKeyCode.DIVIDE;
                    break;
            }

            // Only matched keys reach SendKeyManager.KeyboardSimulator.
            if (key != VirtualKeyCode.NOOP)
            {
                // A key press sends the key down and its matching key up.
                SendKeyManager.KeyboardSimulator.KeyPress(key);
            }
            else
            {
                // The log shows the caller's original string, with braces and case intact.
                LogManager.LogDebug($"Unsupported key code: {keys}");
            }
        }
    }
}
