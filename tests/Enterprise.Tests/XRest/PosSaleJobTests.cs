using System.IO;
using System.Reflection;
using Enterprise.Tests.Core;
using Gtk;
using RalnoRa.Utils;
using XRest;
using Xunit;
using PosWindow = global::XRest.MainWindow;
using SplashDG = global::XRest.SplashDG;

namespace Enterprise.Tests.XRest
{
    /// <summary>
    /// Sale jobs through the POS's own windows as MainWindow joins them, begun behind the licence
    /// check (MainWindow's panes and configuration, then the order entry screen).
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class PosSaleJobTests : System.IDisposable
    {
        private readonly SalesDatabase _db = new SalesDatabase();
        private readonly string _images = Path.Combine(Path.GetTempPath(), "xrest-pos-" + System.Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        private readonly string[] _paths = { Constant.PathImage, Constant.PathSkinConfigFile };

        public PosSaleJobTests()
        {
            // A copy of the program's images folder (036_XRest/images); the skin writes its skin.cfg there.
            string dir = Path.GetDirectoryName(typeof(PosSaleJobTests).Assembly.Location);
            while (!Directory.Exists(Path.Combine(dir, "036_XRest", "images")))
                dir = Path.GetDirectoryName(dir);
            CopyFolder(Path.Combine(dir, "036_XRest", "images"), _images);
            Constant.PathImage = _images;
            Constant.PathSkinConfigFile = Directory.CreateDirectory(Constant.PathCurrentSkin).FullName + "/skin.cfg";
        }

        public void Dispose()
        {
            Constant.PathImage = _paths[0];
            Constant.PathSkinConfigFile = _paths[1];
            Directory.Delete(_images, true);
            _db.Dispose();
        }

        private PosWindow StartBehindTheLicence()
        {
            Application.Init();
            WidgetUtil.SetUIThread(System.Threading.Thread.CurrentThread);
            global::XRest.SkinBO.GetInstance().LoadSkin();
            var window = new PosWindow(new SplashDG());
            foreach (string step in new[] { "Build", "LoadStyles", "LoadInitialConfigurations" })
                typeof(PosWindow).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, null);
            // Button page 1, with no button on it (the program reads its pages from dbconf/).
            window.LoadPages();
            window.LoadBoards();
            PosWindow.GlobalPages[1] = new Table(6, 6, true);
            return window;
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string folder in Directory.GetDirectories(from))
                CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
        }

        /// <summary>
        /// The order screen opens on button page 1 and MESA_N opens table 1 of the table map as the
        /// current board (the items' part of the job is still to come).
        /// </summary>
        [Fact]
        public void TableOpensFromTheOrderScreen()
        {
            PosWindow window = StartBehindTheLicence();
            window.ShowItemsSelectionWT(1);
            window.itemsSelectionWT.MESA_N("1");
            Assert.Equal(1, GlobalVars.GlobalBoardNumber);
        }
    }
}
