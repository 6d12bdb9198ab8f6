// A plain stand-in for XNA 4.0 (Microsoft.Xna.Framework), which cannot be had here: only the
// members that the editor calls. Game shows a form of its own and runs the frame loop; the frames
// are drawn with System.Drawing into the control that DeviceWindowHandle names.
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        Form form = new Form();
        bool exiting;
        internal GraphicsDeviceManager graphicsDeviceManager;

        public GameWindow Window { get; private set; }
        public ContentManager Content { get; private set; }
        public GraphicsDevice GraphicsDevice { get { return graphicsDeviceManager.GraphicsDevice; } }

        public Game()
        {
            Window = new GameWindow(form.Handle);
            Content = new ContentManager();
        }

        /// <summary>
        /// Makes the device, shows the game's form, initializes, then runs Update, Draw and the
        /// copy of the frame at about 60 frames a second until Exit.
        /// </summary>
        public void Run()
        {
            graphicsDeviceManager.CreateDevice(form);
            form.Show();
            if (!form.Visible)
            {
                // Mono maps a form after the VisibleChanged handlers that Show raises, so a form
                // that one of them hid stays on screen: take it off, as Windows does.
                typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI")?.GetMethod("SetVisible", BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, new object[] { form.Handle, false, false });
            }
            Initialize();
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan last = TimeSpan.Zero;
            while (!exiting)
            {
                TimeSpan now = clock.Elapsed;
                // ElapsedGameTime here is the wall time since the last frame, unlike XNA, whose
                // default fixed time step gives every Update the same 1/60 second.
                GameTime time = new GameTime(now - last);
                last = now;
                Update(time);
                Draw(time);
                GraphicsDevice.Present();
                Application.DoEvents();
                int rest = 16 - (int)(clock.Elapsed - now).TotalMilliseconds;
                if (rest > 0)
                {
                    Thread.Sleep(rest);
                }
            }
            UnloadContent();
        }

        public void Exit()
        {
            exiting = true;
        }

        public void Dispose()
        {
            form.Dispose();
        }

        protected virtual void Initialize()
        {
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        protected virtual void Update(GameTime gameTime) { }
        protected virtual void Draw(GameTime gameTime) { }
    }

    public class GameWindow
    {
        public IntPtr Handle { get; private set; }
        internal GameWindow(IntPtr handle)
        {
            Handle = handle;
        }
    }

    public class GameTime
    {
        public TimeSpan ElapsedGameTime { get; private set; }
        internal GameTime(TimeSpan elapsed)
        {
            ElapsedGameTime = elapsed;
        }
    }

    public class GraphicsDeviceManager
    {
        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;
        public GraphicsDevice GraphicsDevice { get; private set; }

        public GraphicsDeviceManager(Game game)
        {
            game.graphicsDeviceManager = this;
        }

        internal void CreateDevice(Control window)
        {
            GraphicsDeviceInformation information = new GraphicsDeviceInformation();
            information.PresentationParameters.DeviceWindowHandle = window.Handle;
            if (PreparingDeviceSettings != null)
            {
                PreparingDeviceSettings(this, new PreparingDeviceSettingsEventArgs(information));
            }
            GraphicsDevice = new GraphicsDevice(Control.FromHandle(information.PresentationParameters.DeviceWindowHandle));
        }
    }

    public class GraphicsDeviceInformation
    {
        public PresentationParameters PresentationParameters = new PresentationParameters();
    }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        public GraphicsDeviceInformation GraphicsDeviceInformation { get; private set; }
        public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation information)
        {
            GraphicsDeviceInformation = information;
        }
    }

    /// <summary>
    /// Only One is defined in this stub; XNA's PlayerIndex also has Two, Three and Four.
    /// </summary>
    public enum PlayerIndex { One }

    public struct Vector2
    {
        public float X, Y;
        public static readonly Vector2 Zero = new Vector2(0, 0);
        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
        public Vector3(Vector2 value, float z) : this(value.X, value.Y, z) { }
    }

    public struct Rectangle
    {
        public int X, Y, Width, Height;
        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    public struct Color
    {
        internal System.Drawing.Color value;
        public static readonly Color White = new Color { value = System.Drawing.Color.White };
        public static readonly Color Black = new Color { value = System.Drawing.Color.Black };
    }
}
