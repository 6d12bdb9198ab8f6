#region Using Directives
using System;
using System.Windows.Forms;
#endregion

namespace TileEngine
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Survivalcraft Chunk Files|*.dat";
            ofd.FileName = "Chunks.dat";
            ofd.Title = "Please select location of Chunks.dat file";
            ofd.RestoreDirectory = true;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                using (MainWindow main = new MainWindow())
                {
                    using (Game1 game = new Game1(ofd.FileName, main.getDrawSurface()))
                    {
                        main.game = game;
                        game.frm = main;
                        main.Show();
                        main.BringToFront();
                        game.Run();
                    }
                }
            }
        }
    }

#endif
}
