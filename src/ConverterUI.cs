/*
 * Drives a Windows Forms front end that converts the selected Lantedor .83p files into .XTF files
 * in the same folder. btnFileOpen_Click stores the chosen paths in filenames and shows their
 * folder in lblPath. btnConvert_Click totals the file sizes, copies that folder into _path and
 * starts ConvertThread on a background thread. ConvertThread calls DoConvert once per file, which
 * reads a header and then alternates pings and headers through DeltaTConverterUtils while writing
 * the output. The worker changes controls only through the Update methods and TerminateConvert,
 * which marshal to the UI thread with Invoke, and it stops early once btnCancel_Click sets
 * _bCancel.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using GarriRa.Properties;


namespace GarriRa
{
    public partial class ConverterUI : Form
    {
        #region Private members

        /// <summary>
        /// Full paths chosen in the dialog; set by btnFileOpen_Click and read by btnConvert_Click
        /// and by the worker thread.
        /// </summary>
        private String[] filenames;
        private char[] _charSeparators = { Path.DirectorySeparatorChar };           
        private Thread _t;
        /// <summary>
        /// Sum of the byte lengths of all selected files, used as the denominator for the overall
        /// progress bar.
        /// </summary>
        private double _lfTotalLength;
        /// <summary>
        /// Folder of the input files, ending in a directory separator; the output .XTF files are
        /// written there as well.
        /// </summary>
        private String _path;
        /// <summary>
        /// Set on the UI thread by Cancel and polled by the worker before each file and before each
        /// ping.
        /// </summary>
        private bool _bCancel;
        /// <summary>
        /// Each header in a file is read into this one instance, which is then passed to the ping
        /// reader and to the file header writer.
        /// </summary>
        private LantedorHeader _hdr;

        #endregion

        #region Methods

        public ConverterUI()
        {
            InitializeComponent();
        }

        private void btnFileOpen_Click(object sender, EventArgs e)
        {
            openFileDialog1.Multiselect = true;
            openFileDialog1.CheckFileExists = true;
            openFileDialog1.Filter = "Lantedor Delta T (.83p)|*.83p||";
            openFileDialog1.FileName = "*.83p";   // Display all files
            if (DialogResult.OK != openFileDialog1.ShowDialog())
            {
                return;
            }
                // A multi-select dialog returns files from one folder, so the folder of FileName
                // serves for all selected files.
                filenames = openFileDialog1.FileNames;

                // Load list of filenames
                String[] pathParts = openFileDialog1.FileName.Split(_charSeparators);
                String file, filename;
                String strPath = "";
                // Rebuilds the folder from every segment except the file name, ending in a
                // directory separator. DoConvert appends file names directly to this path.
                for (int i = 0; i < pathParts.Length - 1; i++)
                {
                    file = pathParts[i];
                    strPath += file;
                    strPath += Path.DirectorySeparatorChar;
                }
                lblPath.Text = strPath;         // Display path

                listBoxResult.Items.Clear();
                foreach (String fname in filenames)
                {
                    // Only the last path segment is listed, so C:\data\a.83p shows as a.83p.
                    pathParts = fname.Split(_charSeparators);
                    filename = pathParts[pathParts.Length - 1];
                    listBoxResult.Items.Add(filename);

                }

                // Resets both bars for the new selection; this runs on the UI thread, so no Invoke
                // takes place.
                UpdateTotalStatusBar(0);
                UpdateCurrentStatusBar(0);

                // Activate convert button
                btnConvert.Enabled = true;
        }

        /// <summary>
        /// Runs on the UI thread: sets both bars to a 0 to 100 percentage range, opens each
        /// selected file once to add its length into _lfTotalLength, then locks the file buttons,
        /// enables Cancel and starts ConvertThread.
        /// </summary>
        private void btnConvert_Click(object sender, EventArgs e)
        {
            // Calculate total length to read in all selected files
            _lfTotalLength = 0;
            progressBarCurrentFile.Minimum = 0;
            progressBarCurrentFile.Maximum = 100;
            progressBarAllFiles.Minimum = 0;
            progressBarAllFiles.Maximum = 100;
            progressBarAllFiles.Value = 0;         
            listBoxResult.Items.Clear();

            StreamReader input;
            BinaryReader br;
            foreach (String path in filenames)
            {
                input = new StreamReader(path);
                br = new BinaryReader(input.BaseStream);
                _lfTotalLength += br.BaseStream.Length;
                br.Close();
                input.Close();
            }

            // Convert
            _path = lblPath.Text;
            // The buttons stay locked until TerminateConvert unlocks them after the worker
            // finishes.
            btnConvert.Enabled = false;
            btnFileOpen.Enabled = false;
            btnCancel.Enabled = true;
            _bCancel = false;

            // The conversion runs on its own thread so the form keeps handling Cancel clicks while
            // files convert.
            _t = new Thread(new ThreadStart(ConvertThread));
            _t.Start();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            _bCancel = true;
        }

        private delegate void TerminateConvertDelegate(String status);

        /// <summary>
        /// Called once by the worker at the end; on the worker thread it re-runs itself on the UI
        /// thread and waits, then unlocks the buttons, shows the final status and fills the overall
        /// bar only when the run was not cancelled.
        /// </summary>
        private void TerminateConvert(String status)
        {
            if (this.InvokeRequired)
            {
                TerminateConvertDelegate d = new TerminateConvertDelegate(TerminateConvert);
                object[] p = new object[] { status };
                this.Invoke(d, p);
            }
            else
            {
                btnConvert.Enabled = true;
                btnFileOpen.Enabled = true;
                btnCancel.Enabled = false;
                if (!_bCancel)
                {
                    UpdateTotalStatusBar(100);
                }
                listBoxResult.Items.Add(status);              // Update listbox
                listBoxResult.Refresh();
            }

        }

        private delegate void UpdateListboxDelegate(String status);

        /// <summary>
        /// Invoke runs the method again on the UI thread and blocks the worker until the item is
        /// added, so list entries keep the order in which they were posted.
        /// </summary>
        private void UpdateListbox(String status)
        {
            if (this.InvokeRequired)
            {
                UpdateListboxDelegate d = new UpdateListboxDelegate(UpdateListbox);
                object[] p = new object[] { status };
                this.Invoke(d, p);
            }
            else
            {
                listBoxResult.Items.Add(status);              // Update listbox
                listBoxResult.Refresh();
            }

        }

        private delegate void UpdateCurrentFileTextDelegate(String filename);

        private void UpdateCurrentFileText(String filename)
        {
            if (this.InvokeRequired)
            {
                UpdateCurrentFileTextDelegate d = new UpdateCurrentFileTextDelegate(UpdateCurrentFileText);
                object[] p = new object[] { filename };
                this.Invoke(d, p);
            }
            else
            {
                lblCurrentFile.Text = filename;
                lblCurrentFile.Refresh();
            }

        }

        private delegate void UpdateCurrentStatusBarDelegate(int iValue);

        private void UpdateCurrentStatusBar(int iValue)
        {
            if (this.InvokeRequired)
            {
                UpdateCurrentStatusBarDelegate d = new UpdateCurrentStatusBarDelegate(UpdateCurrentStatusBar);
                object[] p = new object[] { iValue };
                this.Invoke(d, p);
            }
            else
            {
                // ProgressBar rejects values outside Minimum to Maximum, so callers pass
                // percentages truncated to int.
                progressBarCurrentFile.Value = iValue;
            }

        }

        private delegate void UpdateTotalStatusBarDelegate(int iValue);

        private void UpdateTotalStatusBar(int iValue)
        {
            if (this.InvokeRequired)
            {
                UpdateTotalStatusBarDelegate d = new UpdateTotalStatusBarDelegate(UpdateTotalStatusBar);
                object[] p = new object[] { iValue };
                this.Invoke(d, p);
            }
            else
            {
                progressBarAllFiles.Value = iValue;
            }
        }


        /// <summary>
        /// For each selected path the worker shows the bare file name, derives the output name,
        /// runs DoConvert and posts one summary line with the bathy and intensity counts; the final
        /// "Done" goes through TerminateConvert even after a cancel.
        /// </summary>
        private void ConvertThread()
        {
            double lfSoFarLength = 0;
            char[] charSeparatorsLocal = new char[] { '.' };
            String[] split;

            foreach (String path in filenames)
             {
                if (_bCancel) break;      // Check for cancel

                String[] pathParts = path.Split(_charSeparators);
                String filename = pathParts[pathParts.Length - 1];
                 UpdateCurrentFileText(filename);

                //
                // Produce XTF filename
                //
                split = filename.Split(charSeparatorsLocal);
                // Everything from the first dot onward is dropped, so run.1.83p becomes run.XTF.
                String filenameXtf = split[0] + '.' + "XTF";

 
                //
                // READ in .83p file
                // Convert to .XTF DoConvert
                int numBathy=0, numIntensity= 0;
                bool eof = DoConvert(filename, filenameXtf, ref lfSoFarLength, ref numBathy, ref numIntensity);
                String strOut = filename;
                strOut +="  Bathy: ";
                strOut += numBathy.ToString();
                strOut +="  Intensity: ";
                strOut += numIntensity.ToString();
                // DoConvert returns false when the files could not be opened, when the first
                // header was invalid, or when data remained after the last readable ping.
                if (!eof)
                {
                    strOut += "  ** Failed to read file completely. **";
                }
 
                UpdateListbox(strOut);
         }

            TerminateConvert("Done");        // Final status

        } // ConvertThread()


        /// <summary>
        /// Returns true when no bytes remain: PeekChar yields -1 at the end of the stream, and an
        /// EndOfStreamException is also taken as the end.
        /// </summary>
        private bool TestEOF(BinaryReader br)
        {
            try
            {
                int i = br.PeekChar();
                if (-1 == i) return true;
            }
            catch (EndOfStreamException)
            {
                return true;
            }

            return false;
        }



        /// <summary>
        /// Converts one file: opens the input and a new output, reads and checks the first header,
        /// writes the XTF file header, then loops reading a ping and the next header until a read
        /// fails or cancel is set. lfSoFarLength carries the running byte count across files for
        /// the overall bar, and the counts are copied from converterUtils after the streams are
        /// closed.
        /// </summary>
        private bool DoConvert(String filename, String filenameXtf, ref double lfSoFarLength, ref int iNumBathy, ref int iNumIntensity)
        {

            //
            // READ .83p file
            //
            StreamReader input = null;
            BinaryReader br;
            FileStream fs;
            BinaryWriter bw;
            try
            {
                // _path already ends in a directory separator, so plain concatenation gives the full path.
                input = new StreamReader(_path + filename);
                br = new BinaryReader(input.BaseStream);
                if (System.IO.File.Exists(_path + filenameXtf))
                {
                    System.IO.File.Delete(_path + filenameXtf);
                }
                // CreateNew throws if the file already exists, which is why any earlier output of
                // that name is deleted just above.
                fs = new FileStream(_path + filenameXtf, FileMode.CreateNew, FileAccess.Write, FileShare.None);              
                bw = new BinaryWriter(fs);
            }

            catch (SystemException e)
            {       
                // Any failure to open or create is shown to the user and reported as an incomplete
                // read; the worker then moves on to the next file.
                MessageBox.Show(e.ToString());
                if (input != null) input.Close();
                return false;
            }

            double lfTotalLengthLocal = br.BaseStream.Length;
            double lfProgressPercent = 0;
            bool eof = false;
            uint bytesRead = 0;
            uint fileSeekPosn = 0;

            DeltaTConverterUtils converterUtils = new DeltaTConverterUtils();
            // A new converterUtils is made per file, so NumBathy and NumIntensity count this file
            // only.
            converterUtils.Initialize();

            UpdateCurrentStatusBar(0);

            // READ Delta T Header
            _hdr = new LantedorHeader();
            fileSeekPosn = converterUtils.ReadHeader(br, ref _hdr);
            // The first header must be full length and its p83 bytes must start with '8', '3',
            // 'P'; otherwise nothing is converted and false is returned.
            if ((fileSeekPosn != converterUtils.HeaderSize) || (_hdr.p83[0] != (byte)('8')) || (_hdr.p83[1] != (byte)('3')) || (_hdr.p83[2] != (byte)('P')))
            {
                br.Close();
                input.Close();
                bw.Close();
                fs.Close();
                return false;
            }

            // Write XTF file header
            converterUtils.WriteFileHeader(bw, _hdr, filenameXtf);  


            while (!_bCancel)
            {

                // READ 83p ping
                if (!converterUtils.Read83pPing(br, bw, _hdr, ref bytesRead))
                {
                    // Check for EOF?
                    eof = TestEOF(br);
                    // A false return from Read83pPing ends the loop, and TestEOF decides whether
                    // the file was read to its end.
                    break;
                }
                fileSeekPosn += bytesRead;

                // Total progress %
                lfProgressPercent = fileSeekPosn / lfTotalLengthLocal;
                lfProgressPercent *= 100;
                UpdateCurrentStatusBar((int)lfProgressPercent);
                lfSoFarLength += bytesRead;
                // The same ratio taken over all selected files, so 3000 of 12000 bytes in total
                // shows as 25.
                double lfTotalProgress = lfSoFarLength / _lfTotalLength;
                lfTotalProgress *= 100;
                UpdateTotalStatusBar((int)lfTotalProgress);

                // READ Delta T Header
                try
                {
                    bytesRead = converterUtils.ReadHeader(br, ref _hdr);
                }

                catch (EndOfStreamException)
                {
                    // Running out of bytes while reading the next header is how a complete file
                    // normally ends.
                    eof = true;
                    break;
                }

                // A short or unmarked header after a ping ends the loop, and TestEOF again decides
                // whether the file counts as complete.
                if ((bytesRead != converterUtils.HeaderSize) || (_hdr.p83[0] != (byte)('8')) || (_hdr.p83[1] != (byte)('3')) || (_hdr.p83[2] != (byte)('P')))
                {
                    eof = TestEOF(br);
                    break;
                }
                fileSeekPosn += bytesRead;
                lfSoFarLength += bytesRead;

            } // while()

            br.Close();
            input.Close();

            bw.Close();
            fs.Close();

            iNumBathy = converterUtils.NumBathy;
            iNumIntensity = converterUtils.NumIntensity;

            // A cancelled file also counts as complete, so ConvertThread adds the failure note
            // only when reading stopped with data left.
            return eof || _bCancel;
            } // DoConvert()


        #endregion   // Methods

    }
}
