/*
 * Resizes one batch of images on a worker thread. threadProc reads the shared settings from
 * libSingletonData and hands them to doThreadProcess. doThreadProcess writes the configuration to
 * the journal and builds the file list, either by searching originalFolderName or by copying
 * targetFiles. It then resizes each file in turn with doProcessPhotoCompressionEach, polling the
 * requestStop and emergencyStop flags on the same singleton after every file and during the
 * search. Progress, errors and completion reach the caller only through the three events, and an
 * exception from any single file ends the whole batch.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace PhotoCompressor
{
    public class WorkerThreadSub
    {
        /// <summary>
        /// Carries one text: a bare file name for processInfos, or an exception message for
        /// errorOcuured.
        /// </summary>
        public delegate void processInfoDelegate(string txt);

        // 処理の進捗度を指定するイベントハンドラ
        public event AsyncCallback processEnded;
        /// <summary>
        /// Receives the Message of any exception that escapes doThreadProcess; the batch has
        /// stopped by the time it fires.
        /// </summary>
        public event processInfoDelegate errorOcuured;
        public event processInfoDelegate processInfos;

        /// <summary>
        /// Entry point for the worker thread, and every event handler runs on this same thread.
        /// config must already be set on libSingletonData; if it is null, the dereference in
        /// doThreadProcess throws and the message goes out through errorOcuured.
        /// </summary>
        public void threadProc()
        {
            // 非同期で実行したメソッドから
            // コールバックによって呼ばれた時点では、
            // まだ終了処理(EndXxx)を呼んでいないので
            // 処理が終了していない。よって、コールバックを呼ぶ必要がある。
            try
            {
                // スレッド処理内容
                objSettingInfo config = libSingletonData.getInstance().config;

                doThreadProcess(config);
            }
            catch (Exception e)
            {
                // エラー発生
                fireEventError(e.Message);
            }
            finally
            {
                // Runs after success and after an error alike, so processEnded fires in both cases
                // with a null IAsyncResult; only an emergency stop suppresses it.
                if (!libSingletonData.getInstance().emergencyStop)
                {
                    // 正常終了
                    if (processEnded != null)
                    {
                        // コールバック実行
                        processEnded(null);
                    }
                }
            }
        }

        private void doThreadProcess(objSettingInfo config)
        {
            ArrayList configInfo = config.dumpData();

            // 開始ジャーナル
            libJournal.getInstance().writeJournal("Photo Compressor Start");
            libJournal.getInstance().writeJournal(" ");

            //コンフィグ情報をジャーナルに書き込む
            libJournal.getInstance().writeJournal("*Configuration information");
            foreach (string item in configInfo)
            {
                libJournal.getInstance().writeJournal(" " + item);
            }
            libJournal.getInstance().writeJournal(" ");

            libJournal.getInstance().writeJournal("*Photo Processing Start");

            // 対象フォルダ探索
            ArrayList processPaths = null;
            // compressAllFolder picks the source: true searches the folder tree, false takes the
            // explicit targetFiles list.
            if (config.compressAllFolder)
            {
                processPaths = doProcessFolder(config);
            }
            else
            {
                processPaths = doProcessFiles(config);

            }
            // Counts files that finished. Because an exception leaves the loop and the method, the
            // result lines below are written only when no file threw.
            int counter = 0;
            // 対象フォルダに対して圧縮処理を実行
            for (int i = 0; i < processPaths.Count; i++)
            {
                string item = (string)processPaths[i];

                // i becomes the zero-based index used by the {2} placeholder in the output name
                // pattern.
                doProcessPhotoCompressionEach(config, i, item);
                counter++;

                // Checked only after a file is saved, so a stop request never leaves a file half
                // written.
                if (libSingletonData.getInstance().requestStop || libSingletonData.getInstance().emergencyStop)
                {
                    break;
                }
            }
            libJournal.getInstance().writeJournal(" ");
            libJournal.getInstance().writeJournal("*Result");
            libJournal.getInstance().writeJournal(" " + counter.ToString() + " Files Processed");

        }

        /// <summary>
        /// Copies targetFiles into a new list. An empty selection yields no work, and the result
        /// line then reports 0 Files Processed.
        /// </summary>
        private ArrayList doProcessFiles(objSettingInfo config)
        {
            ArrayList processList = new ArrayList();


            if (config.targetFiles.Count == 0)
            {
                return processList;
            }

            foreach (string item in config.targetFiles)
            {
                processList.Add(item);
            }
            return processList;
        }

        private ArrayList doProcessFolder(objSettingInfo config)
        {
            // With ScanSubfolders set, GetFiles itself descends into every subfolder; otherwise
            // only the top folder is listed.
            SearchOption opt = (config.ScanSubfolders) ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

            ArrayList fileArray = new ArrayList();

            doProcessRecursiveSearch(config, opt, fileArray, config.originalFolderName, config.fileSearchString);

            if (fileArray.Count == 0)
            {
                return fileArray;
            }

            return fileArray;
        }

        private void doProcessRecursiveSearch(objSettingInfo config, SearchOption opt, ArrayList fileArray, string folder, string needle)
        {
            // Names are matched against fileSearchString first; the extension test below narrows
            // the result further.
            string[] fileResult = Directory.GetFiles(folder, needle, opt);

            foreach (string result in fileResult)
            {
                if (Directory.Exists(result))
                {
                    doProcessRecursiveSearch(config, opt, fileArray, result, needle);
                }
                else
                {
                    // Compares the lowercase extension without its dot, so Photo.JPG yields jpg.
                    // Entries in photoFileExtensions must be in that form, as in the default
                    // jpg,png,gif,jpeg,bmp setting.
                    if (config.photoFileExtensions.Contains(Path.GetExtension(result).TrimStart('.').ToLower()))
                    {
                        fileArray.Add(result);
                    }
                }
                // requestStop ends the scan but keeps the files found so far; the main loop then
                // stops after the first of them. emergencyStop returns at once.
                if (libSingletonData.getInstance().requestStop)
                {
                    break;
                }
                if (libSingletonData.getInstance().emergencyStop)
                {
                    //中止
                    return;
                }
            }
        }

        private void doProcessPhotoCompressionEach(objSettingInfo config, int index, string srcFileName)
        {
            // Reports only the file name, not the full path, before any work on the file starts.
            fireEventMessage(Path.GetFileName(srcFileName));

            //圧縮先フォルダ/ファイル名生成
            StringBuilder newFile = new StringBuilder();
            // Output path is the source folder, then optional compressSaveFolder, then either the
            // source name or the pattern. Example: C:\p\a.jpg with folder small, pattern
            // {0}_{2}.{1} and index 3 gives C:\p\small\a_3.jpg. With both settings empty, the
            // output path equals the source path.
            newFile.Append(Path.GetDirectoryName(srcFileName));
            if (config.compressSaveFolder.Length > 0)
            {

                newFile.Append(Path.DirectorySeparatorChar);
                newFile.Append(config.compressSaveFolder);
            }
            if (config.changeCompressFileName.Length > 0)
            {
                newFile.Append(Path.DirectorySeparatorChar);
                // Substring(1) strips the dot, so a source file without an extension throws here
                // whenever a pattern is set.
                newFile.Append(string.Format(config.changeCompressFileName,
                    Path.GetFileNameWithoutExtension(srcFileName),
                    Path.GetExtension(srcFileName).Substring(1),
                    index));

            }
            else
            {
                newFile.Append(Path.DirectorySeparatorChar);
                newFile.Append(Path.GetFileName(srcFileName));
            }

            string compressFile = newFile.ToString();

            libJournal.getInstance().writeJournal(string.Format("Original File={0}: Compressed File={1}", srcFileName, compressFile));

            //ディレクトリ作成が必要ならする
            if (!Directory.Exists(Path.GetDirectoryName(compressFile)))
            {
                // CreateDirectory makes every missing level of the path.
                Directory.CreateDirectory(Path.GetDirectoryName(compressFile));
            }

            //圧縮方法をセットする
            InterpolationMode imode = InterpolationMode.Default;
            // A value with no case here, such as compressionMethod.none, keeps
            // InterpolationMode.Default.
            switch (config.compression) {
                case compressionMethod.bibubic:
                    imode = InterpolationMode.Bicubic;
                    break;
                case compressionMethod.bilinear:
                    imode = InterpolationMode.Bilinear;
                    break;
                case compressionMethod.hibibubic:
                    imode = InterpolationMode.HighQualityBicubic;
                    break;
                case compressionMethod.hibilinear:
                    imode = InterpolationMode.HighQualityBilinear;
                    break;
                case compressionMethod.high:
                    imode = InterpolationMode.High;
                    break;
                case compressionMethod.low:
                    imode = InterpolationMode.Low;
                    break;
                case compressionMethod.nearestneighbor:
                    imode = InterpolationMode.NearestNeighbor;
                    break;
            }
            
            //ファイルを開いて縮小する
            //圧縮先
            Bitmap targetimg = null;
            //グラフィックオブジェクト
            Graphics grp = null;

            //画像ファイルの読み込み
            Bitmap srcimg = new Bitmap(srcFileName);
            try
            {
                // These starting values are always overwritten. None and SpecifyPixel both fall to
                // the last branch and use compParamP2 × compParamP3 directly.
                int realwidth = 100;
                int realheight = 100;
                //圧縮率取得
            
                if (config.compParam == compressionParams.Percentage)
                {
                    // Percentage scales both sides by compParamP1; 50 on a 4000×3000 image gives
                    // 2000×1500.
                    realwidth=calcRatio(config.compParamP1, srcimg.Width);
                    realheight=calcRatio(config.compParamP1, srcimg.Height);

                }else if(config.compParam== compressionParams.SpecifyOne){
                    // compParamP5 true fixes the height at compParamP4 and derives the width in
                    // proportion; false fixes the width instead.
                    if(config.compParamP5){
                        //高さ指定
                        realwidth = calcfixsize(srcimg.Height, config.compParamP4, srcimg.Width);
                        realheight = config.compParamP4;
                    }else{
                        //幅指定
                        realwidth = config.compParamP4;
                        realheight = calcfixsize(srcimg.Width, config.compParamP4, srcimg.Height);
                    }
                }else{
                    realwidth = config.compParamP2;
                    realheight = config.compParamP3;
                }
            
            
                // Both sides must be positive. A zero, from the default settings or from 1 percent
                // of a 40-pixel side, makes the Bitmap constructor throw ArgumentException and
                // ends the batch.
                targetimg = new Bitmap(realwidth, realheight);

                //グラフィックオブジェクトの作成 
                grp = Graphics.FromImage(targetimg);

                //写像モード設定
                grp.InterpolationMode = imode;

                //コピー、リサイズ、接点指定

                grp.DrawImage(srcimg, 0, 0, realwidth, realheight);

                //透かし/日付挿入
                if (config.setWatermark)
                {
                    // watermarkAlpha must lie in 0–255 or FromArgb throws, and watermarkFont must
                    // be set because DrawString rejects a null font.
                    using (SolidBrush brush = new SolidBrush(Color.FromArgb(config.watermarkAlpha, config.watermarkColor)))
                    {
                        // Drawn after scaling, so the position is in pixels of the resized image
                        // and does not scale with the photo.
                        grp.DrawString(
                            config.watermarkText,
                            config.watermarkFont,
                            brush,
                            config.watermarkX,
                            config.watermarkY);
                    }
                }



                grp.Dispose();


                //EXIFの引き継ぎ
                if (config.copyexif)
                {
                    // Copies every property item unchanged onto the new bitmap; no value is
                    // adjusted to the new size.
                    foreach (int propertyid in srcimg.PropertyIdList)
                    {
                        targetimg.SetPropertyItem(srcimg.GetPropertyItem(propertyid));
                    }
                }

                //拡張子を見て画像形式決定
                ImageFormat imgFormat = null;
                // The format follows the output name, not the source, so a pattern such as {0}.png
                // saves a JPEG source as PNG.
                if (Path.GetExtension(compressFile).Substring(1).ToLower().Equals("jpg"))
                {
                    imgFormat = ImageFormat.Jpeg;
                }
                else if (Path.GetExtension(compressFile).Substring(1).ToLower().Equals("jpeg"))
                {
                    imgFormat = ImageFormat.Jpeg;
                }
                else if (Path.GetExtension(compressFile).Substring(1).ToLower().Equals("png"))
                {
                    imgFormat = ImageFormat.Png;
                }
                else if (Path.GetExtension(compressFile).Substring(1).ToLower().Equals("bmp"))
                {
                    imgFormat = ImageFormat.Bmp;
                }
                else if (Path.GetExtension(compressFile).Substring(1).ToLower().Equals("emf"))
                {
                    imgFormat = ImageFormat.Emf;
                }
                else if (Path.GetExtension(compressFile).Substring(1).ToLower().Equals("gif"))
                {
                    imgFormat = ImageFormat.Gif;
                }
                else if (Path.GetExtension(compressFile).Substring(1).ToLower().Equals("tiff"))
                {
                    imgFormat = ImageFormat.Tiff;
                }
                else if (Path.GetExtension(compressFile).Substring(1).ToLower().Equals("wmf"))
                {
                    imgFormat = ImageFormat.Wmf;
                }

                // The source is released before saving because GDI+ keeps the file locked while
                // the Bitmap is open. This lets the output overwrite the source when neither
                // folder nor pattern is set.
                srcimg.Dispose();

                if (imgFormat != null)
                {
                    targetimg.Save(compressFile, imgFormat);
                }
                else
                {
                    // For an extension not listed above, Save without a format falls back to the
                    // PNG encoder, because a newly created Bitmap has no encoder of its own.
                    targetimg.Save(compressFile);
                }

                targetimg.Dispose();
            }
            finally
            {
                // After an error the graphics and both bitmaps are released here as well; on success
                // they are already released above, and a second Dispose does nothing.
                if (grp != null)
                {
                    grp.Dispose();
                }
                if (targetimg != null)
                {
                    targetimg.Dispose();
                }
                srcimg.Dispose();
            }

        }

        //指定縦幅と元画像の幅から横幅の長さを求める
        private int calcfixsize(int srcFixedSide, int fixedSize, int srcOtherSide)
        {
            double baseHeight = srcFixedSide;//8
            double targetHeight = fixedSize;//4

            double srcWidth = srcOtherSide;//6

            double targetWidth = (targetHeight / baseHeight) * srcWidth;//3

            // The cast truncates: a fixed height of 5 on an 8-tall, 6-wide source gives 3.75,
            // stored as 3.
            return (int)targetWidth;

        
        }

        private int calcRatio(int compres, int imgsize)
        {
            double ratio = compres / 100.0;

            // Convert.ToInt32 rounds half to even, unlike the truncation in calcfixsize. 50
            // percent of 101 gives 50.5, rounded to 50, while 50 percent of 103 gives 51.5,
            // rounded to 52.
            return System.Convert.ToInt32(imgsize * ratio);

        }

        /// <summary>
        /// Handlers run synchronously on the worker thread, so work on the file waits until they
        /// return.
        /// </summary>
        private void fireEventMessage(string txt)
        {
            // イベントハンドラーが登録されている場合
            if (processInfos != null)
            {
                // イベントハンドラーを実行
                this.processInfos(txt);
            }
        }

        private void fireEventError(string txt)
        {
            // イベントハンドラーが登録されている場合
            if (errorOcuured != null)
            {
                // イベントハンドラーを実行
                this.errorOcuured(txt);
            }
        }

    }
}
