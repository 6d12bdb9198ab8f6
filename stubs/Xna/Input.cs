// A plain stand-in for XNA 4.0's Input namespace, which cannot be had here: only the members that
// the editor calls. Keys held in this program's windows are read from their WM_KEYDOWN and WM_KEYUP
// messages; there is no game pad here, so GamePad gives one with nothing pressed.
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>XNA's key values are the Windows key codes.</summary>
    public enum Keys { Left = 37, Up = 38, Right = 39, Down = 40, NumPad2 = 98, NumPad8 = 104 }

    public struct KeyboardState
    {
        HashSet<int> down;
        internal KeyboardState(HashSet<int> down)
        {
            this.down = down;
        }
        public bool IsKeyDown(Keys key)
        {
            return down.Contains((int)key);
        }
    }

    public static class Keyboard
    {
        static HashSet<int> down = new HashSet<int>();

        static Keyboard()
        {
            Application.AddMessageFilter(new KeyFilter());
        }

        public static KeyboardState GetState()
        {
            return new KeyboardState(new HashSet<int>(down));
        }

        class KeyFilter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg == 0x100)
                {
                    down.Add((int)m.WParam);
                }
                else if (m.Msg == 0x101)
                {
                    down.Remove((int)m.WParam);
                }
                return false;
            }
        }
    }

    public enum ButtonState { Released, Pressed }

    public struct GamePadButtons
    {
        public ButtonState Back { get { return ButtonState.Released; } }
    }

    public struct GamePadState
    {
        public GamePadButtons Buttons { get { return new GamePadButtons(); } }
    }

    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return new GamePadState();
        }
    }
}
