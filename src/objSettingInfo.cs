/*
 * Defines everything a compression run reads. Two enums choose the interpolation mode and how the
 * output size is worked out, and objSettingInfo carries every option from file selection through
 * watermark and journal. The constructor calls resetSettings, so lists start empty but non-null,
 * strings empty, numbers zero and the font null. dumpData turns the values into text lines that
 * the worker writes to the journal before any file is processed.
 */
using System;
using System.Text;
using System.Collections;
using System.Drawing;

namespace PhotoCompressor
{
    /// <summary>
    /// Each member maps one-to-one onto an InterpolationMode in WorkerThreadSub; none keeps the
    /// default mode.
    /// </summary>
    public enum compressionMethod {
        none,
        bibubic,
        bilinear,
        high,
        hibibubic,
        hibilinear,
        low,
        nearestneighbor
    }
    /// <summary>
    /// Selects which size parameters are read: Percentage reads P1, SpecifyOne reads P4 with P5
    /// choosing the side, and every other value reads P2 × P3.
    /// </summary>
    public enum compressionParams
    {
        None,
        Percentage,
        SpecifyPixel,
        SpecifyOne
    }
    public class objSettingInfo
    {
        #region プロパティ
        public bool compressAllFolder { get; set; }
        public bool ScanSubfolders { get; set; }
        public string originalFolderName { get; set; }
        public string fileSearchString {get;set;}
        public ArrayList targetFiles { get; set; }
        public string originalSaveFolder { get; set; }
        public string compressSaveFolder { get; set; }
        /// <summary>
        /// Format pattern for output names: {0} is the name without extension, {1} the extension
        /// without its dot, {2} the zero-based file index.
        /// </summary>
        public string changeCompressFileName { get; set; }
        /// <summary>
        /// Entries are compared with lowercase extensions without a dot, such as jpg.
        /// </summary>
        public ArrayList photoFileExtensions { get; set; }
        public compressionMethod compression { get; set; }
        public compressionParams compParam { get; set; }
        /// <summary>
        /// Percent of the original size; 100 keeps it unchanged.
        /// </summary>
        public int compParamP1 { get; set; }
        public int compParamP2 { get; set; }
        public int compParamP3 { get; set; }
        public int compParamP4 { get; set; }
        /// <summary>
        /// True fixes the height at compParamP4, false fixes the width.
        /// </summary>
        public bool compParamP5 { get; set; }
        public bool copyexif { get; set; }
        /// <summary>
        /// When empty, libJournal writes nothing at all.
        /// </summary>
        public string journalfile { get; set; }
        public bool setWatermark { get; set; }
        public Font watermarkFont { get; set; }
        public Color watermarkColor { get; set; }
        /// <summary>
        /// Opacity for the watermark brush, 0 (invisible) to 255 (solid).
        /// </summary>
        public int watermarkAlpha { get; set; }
        public int watermarkX { get; set; }
        public int watermarkY { get; set; }
        public string watermarkText { get; set; }
        #endregion
        #region データポイント

        /// <summary>
        /// Produces one name=[value] line per setting, in the order the journal shows them.
        /// </summary>
        public ArrayList dumpData()
        {
            ArrayList dumpList = new ArrayList();

            dumpList.Add(string.Format("compressAllFolder=[{0}]", compressAllFolder.ToString()));
            dumpList.Add(string.Format("ScanSubfolders=[{0}]", ScanSubfolders.ToString()));
            dumpList.Add(string.Format("originalFolderName=[{0}]", originalFolderName));
            dumpList.Add(string.Format("fileSearchString=[{0}]", fileSearchString));
            // Requires targetFiles and photoFileExtensions to be non-null, which resetSettings
            // ensures.
            dumpList.Add(string.Format("targetFiles=Count[{0}]:{1}", targetFiles.Count, getStrings(targetFiles)));
            dumpList.Add(string.Format("photoFileExtensions=Count[{0}]:{1}", photoFileExtensions.Count, getStrings(photoFileExtensions)));
            dumpList.Add(string.Format("compressSaveFolder=[{0}]", compressSaveFolder));
            dumpList.Add(string.Format("changeCompressFileName=[{0}]", changeCompressFileName));
            dumpList.Add(string.Format("compression=[{0}]", compression.ToString()));
            dumpList.Add(string.Format("compParam=[{0}]", compParam.ToString()));
            dumpList.Add(string.Format("compParamP1=[{0}]", compParamP1));
            dumpList.Add(string.Format("compParamP2=[{0}]", compParamP2));
            dumpList.Add(string.Format("compParamP3=[{0}]", compParamP3));
            dumpList.Add(string.Format("compParamP4=[{0}]", compParamP4));
            dumpList.Add(string.Format("compParamP5=[{0}]", compParamP5.ToString()));
            dumpList.Add(string.Format("copyexif=[{0}]", copyexif.ToString()));
            dumpList.Add(string.Format("journalfile=[{0}]", journalfile));
            dumpList.Add(string.Format("setWatermark=[{0}]", setWatermark.ToString()));
            dumpList.Add(string.Format("watermarkFont=[{0}]", (watermarkFont == null) ? "null" : watermarkFont.ToString()));
            dumpList.Add(string.Format("watermarkColor=[{0}]", watermarkColor.ToString()));
            dumpList.Add(string.Format("watermarkAlpha=[{0}]", watermarkAlpha.ToString()));
            dumpList.Add(string.Format("watermarkX=[{0}]", watermarkX.ToString()));
            dumpList.Add(string.Format("watermarkY=[{0}]", watermarkY.ToString()));
            dumpList.Add(string.Format("watermarkText=[{0}]", watermarkText));

            return dumpList;
        }

        /// <summary>
        /// Joins items with a slash: jpg and png give jpg/png, and an empty list gives an empty
        /// string. Every item must be a string or the foreach cast throws.
        /// </summary>
        private string getStrings(ArrayList src)
        {
            StringBuilder strings = new StringBuilder();

            foreach (string item in src)
            {
                if (strings.Length > 0)
                {
                    strings.Append("/");
                }
                strings.Append(item);
            }
            return strings.ToString();
        }
        #endregion

        #region コンストラクタ
        public objSettingInfo()
        {
            resetSettings();
        }
        /// <summary>
        /// Assigns new empty lists instead of clearing the old ones, so a list reference taken
        /// earlier keeps its items.
        /// </summary>
        public void resetSettings()
        {
            compression = compressionMethod.none;
            compressAllFolder = false;
            ScanSubfolders = false;
            originalFolderName = string.Empty;
            fileSearchString = string.Empty;
            targetFiles = new ArrayList();
            compressSaveFolder = string.Empty;
            photoFileExtensions = new ArrayList();
            compParam = compressionParams.None;
            compParamP1 = 0;
            compParamP2 = 0;
            compParamP3 = 0;
            compParamP4 = 0;
            compParamP5 = false;
            changeCompressFileName = string.Empty;
            copyexif = false;
            journalfile = string.Empty;
            setWatermark = false;
            watermarkFont = null;
            watermarkColor = Color.Empty;
            watermarkAlpha = 0;
            watermarkX = 0;
            watermarkY = 0;
            watermarkText = string.Empty;
        }
        #endregion
    }
}
