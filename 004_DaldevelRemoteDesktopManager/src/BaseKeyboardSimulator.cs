using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Types keys and text by building keyboard INPUT records and handing them to a dispatcher
    /// (the client sends them to the session in front). A record carries the key code and, in
    /// Scan, the character the session receives: the character itself for text, and for a key
    /// its native code, with Enter sent as a line feed and Delete as the DEL character.
    /// </summary>
    public abstract class BaseKeyboardSimulator
    {
        private const uint InputKeyboard = 1;
        private const uint KeyEventKeyUp = 0x2;
        private const uint KeyEventUnicode = 0x4;

        private readonly IInputMessageDispatcher dispatcher;

        protected BaseKeyboardSimulator(IInputMessageDispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public void KeyDown(VirtualKeyCode keyCode)
        {
            Dispatch(KeyInput(keyCode, false));
        }

        public void KeyPress(VirtualKeyCode keyCode)
        {
            Dispatch(KeyInput(keyCode, false), KeyInput(keyCode, true));
        }

        /// <summary>
        /// Holds the modifiers down, presses the key, then releases the modifiers in reverse
        /// order.
        /// </summary>
        public void ModifiedKeyStroke(VirtualKeyCode[] modifierKeyCodes, VirtualKeyCode keyCode)
        {
            var inputs = new List<INPUT>();
            inputs.AddRange(modifierKeyCodes.Select(modifier => KeyInput(modifier, false)));
            inputs.Add(KeyInput(keyCode, false));
            inputs.Add(KeyInput(keyCode, true));
            inputs.AddRange(modifierKeyCodes.Reverse().Select(modifier => KeyInput(modifier, true)));
            Dispatch(inputs.ToArray());
        }

        /// <summary>
        /// Each character is sent as a key down and a key up of that character.
        /// </summary>
        public void SimulateTextEntry(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            var inputs = new List<INPUT>();
            foreach (char character in text)
            {
                inputs.Add(CharacterInput(character, false));
                inputs.Add(CharacterInput(character, true));
            }

            Dispatch(inputs.ToArray());
        }

        private static INPUT CharacterInput(char character, bool keyUp)
        {
            return new INPUT
            {
                Type = InputKeyboard,
                Data = new MOUSEKEYBDHARDWAREINPUT
                {
                    Keyboard = new KEYBDINPUT
                    {
                        Scan = character,
                        Flags = KeyEventUnicode | (keyUp ? KeyEventKeyUp : 0)
                    }
                }
            };
        }

        private static INPUT KeyInput(VirtualKeyCode keyCode, bool keyUp)
        {
            ushort scan;
            switch (keyCode)
            {
                case VirtualKeyCode.RETURN:
                    scan = '\n';
                    break;
                case VirtualKeyCode.DELETE:
                    scan = 0x7F;
                    break;
                default:
                    scan = (ushort)keyCode;
                    break;
            }

            return new INPUT
            {
                Type = InputKeyboard,
                Data = new MOUSEKEYBDHARDWAREINPUT
                {
                    Keyboard = new KEYBDINPUT
                    {
                        KeyCode = (ushort)keyCode,
                        Scan = scan,
                        Flags = keyUp ? KeyEventKeyUp : 0
                    }
                }
            };
        }

        private void Dispatch(params INPUT[] inputs)
        {
            dispatcher.DispatchInput(inputs);
        }
    }
}
