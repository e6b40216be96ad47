/*
 * Collects the window's settings into a new objSettingInfo, stores it on the shared
 * libSingletonData instance and runs a WorkerThreadSub's threadProc on a thread of its own. The
 * worker's info, error and end events arrive off the UI thread and are passed back to it with
 * BeginInvoke. Start's Enabled state doubles as the "not running" flag: it is cleared when a run
 * starts and set again only when the end event arrives. Stop and closing reach the running worker
 * only through flags on the singleton, never through the thread itself.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace PhotoCompressor
{
    /// <summary>
    /// Main window: fills an objSettingInfo from its controls, runs WorkerThreadSub on a thread of
    /// its own and shows in the log what the worker reports.
    /// </summary>
    public partial class FormMain : Form
    {
        // 透かしのフォントと色(ダイアログで選ぶまではフォームのフォントと白)
        private Font watermarkFont;
        private Color watermarkColor = Color.White;

        #region コンストラクタ
        public FormMain()
        {
            InitializeComponent();

            watermarkFont = this.Font;
            // The items are the enum values themselves, so makeSettingInfo can cast SelectedItem
            // straight back to compressionMethod; selecting index 0 gives that cast a value before
            // the user picks one.
            foreach (compressionMethod item in Enum.GetValues(typeof(compressionMethod)))
            {
                comboCompression.Items.Add(item);
            }
            comboCompression.SelectedIndex = 0;
            // Restores the list that buttonStart_Click saved on the previous run.
            textExtensions.Text = Properties.Settings.Default.extensions;
        }
        #endregion

        #region 設定
        /// <summary>
        /// Reads every control into a new objSettingInfo. The extensions are split at the commas
        /// into lower-case items without the dot, as the folder scan compares them.
        /// </summary>
        private objSettingInfo makeSettingInfo()
        {
            objSettingInfo config = new objSettingInfo();

            config.compressAllFolder = radioFolder.Checked;
            config.ScanSubfolders = checkSubfolders.Checked;
            config.originalFolderName = textFolder.Text;
            config.fileSearchString = textSearch.Text;
            // The list box items are copied into a new ArrayList, so clearing the list later does
            // not change the config a run already holds.
            config.targetFiles = new ArrayList(listFiles.Items);
            // Example: "JPG, .png" becomes "jpg" and "png"; empty pieces such as the one between
            // ",," are dropped by the split.
            foreach (string item in textExtensions.Text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                config.photoFileExtensions.Add(item.Trim().TrimStart('.').ToLower());
            }
            config.compressSaveFolder = textSaveFolder.Text;
            config.changeCompressFileName = textRename.Text;
            config.compression = (compressionMethod)comboCompression.SelectedItem;
            // Any state with neither the percentage nor the pixel radio checked is treated as the
            // one-side mode.
            if (radioPercentage.Checked)
            {
                config.compParam = compressionParams.Percentage;
            }
            else if (radioPixel.Checked)
            {
                config.compParam = compressionParams.SpecifyPixel;
            }
            else
            {
                config.compParam = compressionParams.SpecifyOne;
            }
            // All five parameters are copied whichever mode is chosen.
            config.compParamP1 = (int)numericPercent.Value;
            config.compParamP2 = (int)numericWidth.Value;
            config.compParamP3 = (int)numericHeight.Value;
            config.compParamP4 = (int)numericSide.Value;
            // True means the single side is the height: from 40x20 with side 10 this gives 20x10,
            // and with width checked 10x5.
            config.compParamP5 = radioSideHeight.Checked;
            config.copyexif = checkExif.Checked;
            config.journalfile = textJournal.Text;
            config.setWatermark = checkWatermark.Checked;
            config.watermarkText = textWatermark.Text;
            config.watermarkFont = watermarkFont;
            config.watermarkColor = watermarkColor;
            config.watermarkAlpha = (int)numericAlpha.Value;
            config.watermarkX = (int)numericX.Value;
            config.watermarkY = (int)numericY.Value;

            return config;
        }
        #endregion

        #region 実行
        private void buttonStart_Click(object sender, EventArgs e)
        {
            // Values are read out of the controls now, so edits made while the run is going do not
            // reach it.
            objSettingInfo config = makeSettingInfo();

            // 拡張子は次回の起動でも使えるよう保存する
            Properties.Settings.Default.extensions = textExtensions.Text;
            Properties.Settings.Default.Save();

            // The shared instance is reset and given the new config before the thread starts, so
            // the worker reads this run's settings.
            libSingletonData.getInstance().resetInfo();
            libSingletonData.getInstance().config = config;

            WorkerThreadSub worker = new WorkerThreadSub();
            // Information and errors share one handler, so an error shows as an ordinary log line.
            worker.processInfos += worker_addLog;
            worker.errorOcuured += worker_addLog;
            worker.processEnded += worker_processEnded;

            // Start is disabled before the thread starts, so FormMain_FormClosing already sees a
            // run in progress.
            setRunning(true);
            // No reference to the thread is kept; stopping works only through the singleton's
            // flags.
            new Thread(worker.threadProc).Start();
        }

        private void buttonStop_Click(object sender, EventArgs e)
        {
            // 処理中のファイルが終わったところで止まる
            libSingletonData.getInstance().requestStop = true;
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // 実行中に閉じられたら緊急停止(processEndedは呼ばれない)
            if (!buttonStart.Enabled)
            {
                libSingletonData.getInstance().emergencyStop = true;
            }
        }

        private void setRunning(bool running)
        {
            buttonStart.Enabled = !running;
            buttonStop.Enabled = running;
        }
        #endregion

        #region ワーカーからのイベント
        // The worker calls these on its own thread, so they hand the work to the UI thread.
        private void worker_addLog(string txt)
        {
            // After an emergency stop the window is closing and shows nothing more.
            if (libSingletonData.getInstance().emergencyStop)
            {
                return;
            }
            // BeginInvoke queues the update on the UI thread without making the worker wait; the
            // list is then scrolled so the newest line is visible.
            BeginInvoke(new MethodInvoker(delegate
            {
                listLog.Items.Add(txt);
                listLog.TopIndex = listLog.Items.Count - 1;
            }));
        }

        private void worker_processEnded(IAsyncResult ar)
        {
            // This is the only place that re-enables Start after a run.
            BeginInvoke(new MethodInvoker(delegate
            {
                listLog.Items.Add("Finished");
                setRunning(false);
            }));
        }
        #endregion

        #region ダイアログ
        private void buttonFiles_Click(object sender, EventArgs e)
        {
            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                // A new selection replaces the earlier list rather than adding to it.
                listFiles.Items.Clear();
                listFiles.Items.AddRange(openFileDialog.FileNames);
            }
        }

        private void buttonFolder_Click(object sender, EventArgs e)
        {
            // The dialog opens at the folder already typed in.
            folderBrowserDialog.SelectedPath = textFolder.Text;
            if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
            {
                textFolder.Text = folderBrowserDialog.SelectedPath;
            }
        }

        private void buttonJournal_Click(object sender, EventArgs e)
        {
            if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                textJournal.Text = saveFileDialog.FileName;
            }
        }

        private void buttonFont_Click(object sender, EventArgs e)
        {
            // The dialog starts at the current font; cancelling keeps it.
            fontDialog.Font = watermarkFont;
            if (fontDialog.ShowDialog(this) == DialogResult.OK)
            {
                watermarkFont = fontDialog.Font;
            }
        }

        private void buttonColor_Click(object sender, EventArgs e)
        {
            colorDialog.Color = watermarkColor;
            if (colorDialog.ShowDialog(this) == DialogResult.OK)
            {
                watermarkColor = colorDialog.Color;
            }
        }
        #endregion
    }
}
