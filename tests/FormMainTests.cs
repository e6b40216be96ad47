/*
 * Runs FormMain end to end: each test gets a fresh temporary folder and a shown window, draws
 * plain navy images there, sets controls by name and presses Start. waitEnd pumps the message loop
 * until the worker's end event has re-enabled Start, and the tests then check output files, image
 * sizes, log lines and the journal. Dispose removes the folder and puts back the saved extension
 * list, since every Start writes it to the settings.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// libSingletonData and libJournal are one per process, so no two runs may overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhotoCompressor.Tests
{
    /// <summary>
    /// Drives FormMain as a user would: fills its controls, presses Start and pumps the message
    /// loop until the worker's end has re-enabled Start. Needs a display (xvfb-run).
    /// </summary>
    public class FormMainTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "pctest" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured before the test changes it, because pressing Start saves the extensions to the
        /// settings.
        /// </summary>
        private readonly string savedExtensions = Properties.Settings.Default.extensions;
        private readonly FormMain form = new FormMain();

        public FormMainTests()
        {
            Directory.CreateDirectory(dir);
            // Showing the form creates its window handle, which the form's BeginInvoke calls need.
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
            Directory.Delete(dir, true);
            Properties.Settings.Default.extensions = savedExtensions;
            Properties.Settings.Default.Save();
        }

        #region 補助
        private T find<T>(string name) where T : Control
        {
            // Searches nested containers too; a name that matches nothing throws on the [0].
            return (T)form.Controls.Find(name, true)[0];
        }

        private void check(string name, bool value = true)
        {
            // Only radio buttons and check boxes are expected here; any other control fails the
            // cast.
            Control control = find<Control>(name);
            if (control is RadioButton)
            {
                ((RadioButton)control).Checked = value;
            }
            else
            {
                ((CheckBox)control).Checked = value;
            }
        }

        private string image(string name, int width, int height)
        {
            string path = Path.Combine(dir, name);
            // Names such as "sub/a2.png" need their subfolder made first.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Bitmap bmp = new Bitmap(width, height))
            {
                using (Graphics grp = Graphics.FromImage(bmp))
                {
                    grp.Clear(Color.Navy);
                }
                // The file format follows the name: ".png" gives PNG, anything else JPEG.
                bmp.Save(path, name.EndsWith(".png") ? ImageFormat.Png : ImageFormat.Jpeg);
            }
            return path;
        }

        private Size sizeOf(string path)
        {
            // Disposing the image releases the file, so later runs can overwrite it.
            using (Image img = Image.FromFile(path))
            {
                return img.Size;
            }
        }

        private string[] run()
        {
            find<Button>("buttonStart").PerformClick();
            return waitEnd();
        }

        // Starts a run of five files p0.jpg to p4.jpg whose output goes to the "out" subfolder.
        private void startFiveFiles()
        {
            for (int i = 0; i < 5; i++)
            {
                find<ListBox>("listFiles").Items.Add(image("p" + i + ".jpg", 2000, 1500));
            }
            find<TextBox>("textSaveFolder").Text = "out";
            // Returns without waiting, so the caller can act while the run is going.
            find<Button>("buttonStart").PerformClick();
        }

        private string[] waitEnd()
        {
            Button start = find<Button>("buttonStart");
            DateTime limit = DateTime.Now.AddSeconds(60);
            // Pumping messages is needed because the worker's events reach the form through
            // BeginInvoke, which runs only while the UI thread processes its queue; sleeping alone
            // would never see Start come back.
            while (!start.Enabled && DateTime.Now < limit)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(start.Enabled, "the run did not end");
            return find<ListBox>("listLog").Items.Cast<string>().ToArray();
        }
        #endregion

        [Fact]
        public void MainWindowOpens()
        {
            Assert.True(form.Visible);
            // The constructor fills the extensions box from the settings.
            Assert.Equal(Properties.Settings.Default.extensions, find<TextBox>("textExtensions").Text);
        }

        [Fact]
        public void ChosenFilesArePercentageResizedInPlace()
        {
            find<ListBox>("listFiles").Items.AddRange(new object[] { image("a.jpg", 40, 20), image("b.png", 40, 20) });
            // 50% of 40x20 gives 20x10; with no save folder the results are checked at the
            // original paths, and the log holds one line per file followed by "Finished".
            find<NumericUpDown>("numericPercent").Value = 50;

            string[] log = run();

            Assert.Equal(new[] { "a.jpg", "b.png", "Finished" }, log);
            Assert.Equal(new Size(20, 10), sizeOf(Path.Combine(dir, "a.jpg")));
            Assert.Equal(new Size(20, 10), sizeOf(Path.Combine(dir, "b.png")));
        }

        [Fact]
        public void FolderScanFollowsSubfoldersPatternAndExtensions()
        {
            // Of these, a1.jpg matches "a*" and the extension "JPG" once lower-cased, sub/a2.png
            // is reached through the subfolder scan and written to its own "out", b.jpg fails the
            // pattern and a3.tif fails the extensions.
            image("a1.jpg", 40, 20);
            image(Path.Combine("sub", "a2.png"), 40, 20);
            image("b.jpg", 40, 20);
            image("a3.tif", 40, 20);
            check("radioFolder");
            find<TextBox>("textFolder").Text = dir;
            check("checkSubfolders");
            find<TextBox>("textSearch").Text = "a*";
            find<TextBox>("textExtensions").Text = "JPG, .png";
            find<TextBox>("textSaveFolder").Text = "out";

            run();

            Assert.True(File.Exists(Path.Combine(dir, "out", "a1.jpg")));
            Assert.True(File.Exists(Path.Combine(dir, "sub", "out", "a2.png")));
            Assert.False(File.Exists(Path.Combine(dir, "out", "b.jpg")));
            Assert.False(File.Exists(Path.Combine(dir, "out", "a3.tif")));
        }

        [Fact]
        public void WidthHeightAndOneSideSizes()
        {
            find<ListBox>("listFiles").Items.Add(image("a.png", 40, 20));
            check("radioPixel");
            // Width and height are applied as given: 40x20 becomes 10x30.
            find<NumericUpDown>("numericWidth").Value = 10;
            find<NumericUpDown>("numericHeight").Value = 30;
            find<TextBox>("textSaveFolder").Text = "pixel";
            run();
            // The same source is resized three times into different folders, so each run starts
            // again from 40x20.
            check("radioOne");
            find<NumericUpDown>("numericSide").Value = 10;
            check("radioSideHeight");
            find<TextBox>("textSaveFolder").Text = "height";
            run();
            check("radioSideWidth");
            find<TextBox>("textSaveFolder").Text = "width";
            run();

            Assert.Equal(new Size(10, 30), sizeOf(Path.Combine(dir, "pixel", "a.png")));
            Assert.Equal(new Size(20, 10), sizeOf(Path.Combine(dir, "height", "a.png")));
            Assert.Equal(new Size(10, 5), sizeOf(Path.Combine(dir, "width", "a.png")));
        }

        [Fact]
        public void RenamePatternInSubfolderChangesFormat()
        {
            find<ListBox>("listFiles").Items.Add(image("a.jpg", 40, 20));
            find<TextBox>("textSaveFolder").Text = "out";
            // "{0}_s.png" turns a.jpg into a_s.png, saved as PNG, while the original keeps its
            // 40x20 size.
            find<TextBox>("textRename").Text = "{0}_s.png";

            run();

            using (Image img = Image.FromFile(Path.Combine(dir, "out", "a_s.png")))
            {
                Assert.Equal(ImageFormat.Png, img.RawFormat);
            }
            Assert.Equal(new Size(40, 20), sizeOf(Path.Combine(dir, "a.jpg")));
        }

        [Fact]
        public void WatermarkChangesPixels()
        {
            find<ListBox>("listFiles").Items.Add(image("a.png", 60, 30));
            // At 100% the size does not change, so a difference between the two PNG outputs comes
            // from the watermark drawn at full alpha; all 60x30 = 1800 pixels are compared.
            find<NumericUpDown>("numericPercent").Value = 100;
            find<TextBox>("textSaveFolder").Text = "plain";
            run();
            check("checkWatermark");
            find<TextBox>("textWatermark").Text = "WWW";
            find<NumericUpDown>("numericAlpha").Value = 255;
            find<TextBox>("textSaveFolder").Text = "mark";
            run();

            using (Bitmap plain = new Bitmap(Path.Combine(dir, "plain", "a.png")))
            using (Bitmap mark = new Bitmap(Path.Combine(dir, "mark", "a.png")))
            {
                int changed = 0;
                for (int x = 0; x < 60; x++)
                {
                    for (int y = 0; y < 30; y++)
                    {
                        changed += (plain.GetPixel(x, y) != mark.GetPixel(x, y)) ? 1 : 0;
                    }
                }
                Assert.True(changed > 0);
            }
        }

        [Fact]
        public void JournalHoldsSettingsAndEachFile()
        {
            string a = image("a.jpg", 40, 20);
            string b = image("b.jpg", 40, 20);
            find<ListBox>("listFiles").Items.AddRange(new object[] { a, b });
            string journal = Path.Combine(dir, "journal.txt");
            find<TextBox>("textJournal").Text = journal;
            find<TextBox>("textSaveFolder").Text = "out";

            run();

            string text = File.ReadAllText(journal);
            // The journal must hold the settings, each source path and the final count.
            Assert.Contains("compressSaveFolder=[out]", text);
            Assert.Contains("Original File=" + a, text);
            Assert.Contains("Original File=" + b, text);
            Assert.Contains(" 2 Files Processed", text);
        }

        [Fact]
        public void ErrorShowsInLog()
        {
            check("radioFolder");
            // A folder that does not exist must give exactly one error line naming it, then
            // "Finished".
            find<TextBox>("textFolder").Text = Path.Combine(dir, "missing");

            string[] log = run();

            Assert.Equal(2, log.Length);
            Assert.Contains("missing", log[0]);
            Assert.Equal("Finished", log[1]);
        }

        [Fact]
        public void StopFinishesTheCurrentFileOnly()
        {
            startFiveFiles();
            Assert.False(find<Button>("buttonStart").Enabled);
            // Stop is pressed right after the start; the test expects the first file written and
            // the last not.
            find<Button>("buttonStop").PerformClick();

            waitEnd();

            Assert.True(File.Exists(Path.Combine(dir, "out", "p0.jpg")));
            Assert.False(File.Exists(Path.Combine(dir, "out", "p4.jpg")));
        }

        [Fact]
        public void ClosingDuringARunStopsTheWorker()
        {
            startFiveFiles();

            form.Close();
            // Close disposes this modeless form, so waitEnd cannot be used and the test waits a
            // fixed second instead.
            Thread.Sleep(1000);

            Assert.True(libSingletonData.getInstance().emergencyStop);
            Assert.False(File.Exists(Path.Combine(dir, "out", "p4.jpg")));
        }

        [Fact]
        public void ExtensionsAreSavedToSettings()
        {
            // This run has no files to work on; it is pressed only so the extensions get saved.
            find<TextBox>("textExtensions").Text = "jpg,tif";

            run();

            // Reload reads the stored value back, so the test checks what was saved rather than
            // the copy in memory.
            Properties.Settings.Default.Reload();
            Assert.Equal("jpg,tif", Properties.Settings.Default.extensions);
            using (FormMain next = new FormMain())
            {
                Assert.Equal("jpg,tif", ((TextBox)next.Controls.Find("textExtensions", true)[0]).Text);
            }
        }
    }
}
