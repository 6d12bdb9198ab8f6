// A plain stand-in for XNA 4.0's Graphics and Content namespaces, which cannot be had here: only
// the members that the editor calls, drawn with System.Drawing.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;
using D = System.Drawing;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// The back buffer and Viewport take the client size of the control that the frames are
    /// copied to.
    /// </summary>
    public class GraphicsDevice
    {
        Control target;
        internal D.Bitmap backBuffer;
        public Viewport Viewport { get; private set; }

        internal GraphicsDevice(Control target)
        {
            this.target = target;
            backBuffer = new D.Bitmap(Math.Max(1, target.ClientSize.Width), Math.Max(1, target.ClientSize.Height), PixelFormat.Format32bppPArgb);
            Viewport = new Viewport { Width = backBuffer.Width, Height = backBuffer.Height };
        }

        public void Clear(Color color)
        {
            using (D.Graphics g = D.Graphics.FromImage(backBuffer))
            {
                g.Clear(color.value);
            }
        }

        internal void Present()
        {
            if (!target.IsDisposed)
            {
                using (D.Graphics g = target.CreateGraphics())
                {
                    g.DrawImageUnscaled(backBuffer, 0, 0);
                }
            }
        }
    }

    public struct Viewport
    {
        public int Width, Height;
    }

    public class PresentationParameters
    {
        public IntPtr DeviceWindowHandle;
    }

    public enum SpriteSortMode { BackToFront }
    public enum SpriteEffects { None }

    public class BlendState
    {
        public static readonly BlendState AlphaBlend = new BlendState();
    }

    public class Texture2D
    {
        internal D.Bitmap bitmap;
        public int Width { get { return bitmap.Width; } }
        public int Height { get { return bitmap.Height; } }

        internal Texture2D(D.Bitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        public void SaveAsPng(Stream stream, int width, int height)
        {
            using (D.Bitmap scaled = new D.Bitmap(bitmap, width, height))
            {
                scaled.Save(stream, ImageFormat.Png);
            }
        }
    }

    public class SpriteFont
    {
        internal D.Font font;
        internal SpriteFont(D.Font font)
        {
            this.font = font;
        }
    }

    /// <summary>
    /// Collects the sprites of a batch and draws them into the back buffer at End, greater
    /// layerDepth first (BackToFront). Sprites wholly outside the back buffer are left out.
    /// </summary>
    public class SpriteBatch
    {
        GraphicsDevice device;
        List<KeyValuePair<float, Action<D.Graphics>>> sprites = new List<KeyValuePair<float, Action<D.Graphics>>>();

        public SpriteBatch(GraphicsDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// Begin ignores both arguments in this stub, so End always draws by layerDepth, greater
        /// first, whatever sort mode was asked for; in XNA the sort mode and blend state given to
        /// Begin take effect.
        /// </summary>
        public void Begin(SpriteSortMode sortMode, BlendState blendState) { }

        /// <summary>
        /// Color, rotation, origin and effects are ignored here: each sprite is drawn untinted,
        /// unturned and unflipped, unlike XNA, which applies all four.
        /// </summary>
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            D.Rectangle to = new D.Rectangle(destinationRectangle.X, destinationRectangle.Y, destinationRectangle.Width, destinationRectangle.Height);
            Rectangle from = sourceRectangle ?? new Rectangle(0, 0, texture.Width, texture.Height);
            if (to.IntersectsWith(new D.Rectangle(0, 0, device.backBuffer.Width, device.backBuffer.Height)))
            {
                sprites.Add(new KeyValuePair<float, Action<D.Graphics>>(layerDepth,
                    g => g.DrawImage(texture.bitmap, to, new D.Rectangle(from.X, from.Y, from.Width, from.Height), D.GraphicsUnit.Pixel)));
            }
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            sprites.Add(new KeyValuePair<float, Action<D.Graphics>>(0f, g =>
            {
                using (D.Brush brush = new D.SolidBrush(color.value))
                {
                    g.DrawString(text, spriteFont.font, brush, position.X, position.Y);
                }
            }));
        }

        public void End()
        {
            using (D.Graphics g = D.Graphics.FromImage(device.backBuffer))
            {
                foreach (KeyValuePair<float, Action<D.Graphics>> sprite in sprites.OrderByDescending(s => s.Key))
                {
                    sprite.Value(g);
                }
            }
            sprites.Clear();
        }
    }
}

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Loads RootDirectory/name.png as a Texture2D and RootDirectory/name.spritefont (XNA's font
    /// description: FontName and Size) as a SpriteFont, beside the program. A backslash in the name
    /// is a folder separator; a missing file is an error.
    /// </summary>
    public class ContentManager
    {
        public string RootDirectory { get; set; }

        internal ContentManager() { }

        /// <summary>
        /// Each call reads the file again and returns a new object, unlike XNA, whose
        /// ContentManager loads compiled assets and hands back the same instance for a name it has
        /// already loaded.
        /// </summary>
        public T Load<T>(string assetName)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RootDirectory, assetName.Replace('\\', Path.DirectorySeparatorChar));
            if (typeof(T) == typeof(SpriteFont))
            {
                XmlDocument description = new XmlDocument();
                description.Load(path + ".spritefont");
                string name = description.SelectSingleNode("//FontName").InnerText;
                float size = float.Parse(description.SelectSingleNode("//Size").InnerText, System.Globalization.CultureInfo.InvariantCulture);
                return (T)(object)new SpriteFont(new D.Font(name, size));
            }
            if (!File.Exists(path + ".png"))
            {
                throw new FileNotFoundException("Content file not found", path + ".png");
            }
            return (T)(object)new Texture2D(new D.Bitmap(path + ".png"));
        }
    }
}
