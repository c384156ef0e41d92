/*
 * Tests the Delta T .83p to XTF converter with synthetic pings that Ping builds byte by byte.
 * Window and Member use reflection to reach the private fields and handlers of ConverterUI and
 * Form1. Convert clicks the convert button, lets Answer handle any window the worker thread opens,
 * and returns the result list. ConvertPing skips the window and feeds one ping straight through
 * DeltaTConverterUtils. The assertions then read XTF fields at fixed byte offsets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GarriRa;
using Xunit;

namespace GarriRa.Tests
{
    public class ConverterTests
    {
        // One Delta T ping: the 256-byte header, big-endian depths, then little-endian intensities.
        static byte[] Ping(string id = "83P", string date = "15-MAR-2024", string lat = " 45.30.25000 N",
            string lon = "122.15.50000 E", byte[] sv = null, byte[] pitch = null, int rr = 10,
            ushort[] depths = null, ushort[] intensities = null)
        {
            // With no depths given there are three beams; the last is zero, so a beam with no
            // return is also covered.
            depths = depths ?? new ushort[] { 2000, 1000, 0 };
            var data = new List<byte>();
            foreach (ushort d in depths) { data.Add((byte)(d >> 8)); data.Add((byte)d); }
            // Intensities go low byte first, the opposite of the depths, so a swapped read in
            // either loop shows up in the tests.
            foreach (ushort v in intensities ?? new ushort[0]) { data.Add((byte)v); data.Add((byte)(v >> 8)); }
            byte[] h = new byte[256];
            Encoding.ASCII.GetBytes(id).CopyTo(h, 0);
            // The total ping length, header included, goes at byte 4; for the default three depths
            // and no intensities that is 256 + 6 = 262.
            BigEndian(h, 4, 256 + data.Count);
            Encoding.ASCII.GetBytes(date).CopyTo(h, 8);
            Encoding.ASCII.GetBytes("10:20:30").CopyTo(h, 20);
            Encoding.ASCII.GetBytes(".45").CopyTo(h, 29);
            Encoding.ASCII.GetBytes(lat).CopyTo(h, 33);
            Encoding.ASCII.GetBytes(lon).CopyTo(h, 47);
            (pitch ?? new byte[] { 0x03, 0x84 }).CopyTo(h, 64);
            // The beam count at byte 70 is big-endian; the metadata test relies on this when Form1
            // reads it unswapped.
            BigEndian(h, 70, depths.Length);
            (sv ?? new byte[] { 0x3A, 0x34 }).CopyTo(h, 83);
            BigEndian(h, 85, rr);
            // Byte 117 marks whether intensities follow, so a null array writes no intensity block
            // at all.
            h[117] = (byte)(intensities == null ? 0 : 1);
            return h.Concat(data).ToArray();
        }

        static void BigEndian(byte[] b, int at, int v) { b[at] = (byte)(v >> 8); b[at + 1] = (byte)v; }

        static string NewFolder()
        {
            // Longer than the 64 characters of the XTF file name field.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "_folder_with_a_long_name_for_xtf");
            Directory.CreateDirectory(dir);
            return dir;
        }

        static object Member(object o, string name, params object[] args)
        {
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            FieldInfo f = o.GetType().GetField(name, flags);
            // Fields are looked up first; only when no field has that name is the name called as a
            // method with args.
            return f != null ? f.GetValue(o) : o.GetType().GetMethod(name, flags).Invoke(o, args);
        }

        // The window as the file dialog leaves it: full paths chosen, the folder in the Path label.
        static ConverterUI Window(string dir, params string[] names)
        {
            var ui = new ConverterUI();
            // These are set directly because the open dialog that would normally fill them is
            // never shown.
            typeof(ConverterUI).GetField("filenames", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(ui, names.Select(n => Path.Combine(dir, n)).ToArray());
            ((Label)Member(ui, "lblPath")).Text = dir + Path.DirectorySeparatorChar;
            return ui;
        }

        static string[] Lines(ConverterUI ui)
        {
            return ((ListBox)Member(ui, "listBoxResult")).Items.Cast<string>().ToArray();
        }

        static string[] Convert(ConverterUI ui)
        {
            Member(ui, "btnConvert_Click", null, EventArgs.Empty);
            // The handler starts the worker and stores it in _t, so waiting on that thread waits
            // for the whole run.
            Answer((Thread)Member(ui, "_t"));
            return Lines(ui);
        }

        // Answers what opens while the thread runs, as a user would: the file dialog gets the file,
        // a message box is closed. Returns the number of message boxes.
        static int Answer(Thread t, string file = null)
        {
            int boxes = 0;
            // This polls every 100 ms for at most 300 rounds, about 30 seconds, before it gives
            // up.
            for (int i = 0; i < 300 && !t.Join(100); i++)
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !(f is ConverterUI || f is Form1)).ToArray())
                    f.Invoke(new Action(() =>
                    {
                        // An editable combo box marks the file dialog's name box; any other
                        // foreign form counts as a message box.
                        ComboBox name = f.Controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                        if (name != null) { name.Text = file; f.AcceptButton.PerformClick(); }
                        else { boxes++; f.Close(); }
                    }));
            // Fails the test if the thread is still running after the timeout, instead of leaving
            // it hung.
            Assert.True(t.Join(0));
            return boxes;
        }

        static byte[] ConvertPing(byte[] input)
        {
            var utils = new DeltaTConverterUtils();
            utils.Initialize();
            var br = new BinaryReader(new MemoryStream(input));
            var hdr = new LantedorHeader();
            utils.ReadHeader(br, ref hdr);
            var output = new MemoryStream();
            uint read = 0;
            Assert.True(utils.Read83pPing(br, new BinaryWriter(output), hdr, ref read));
            return output.ToArray();
        }

        static XTFPINGHEADER Header(byte[] xtf)
        {
            return (XTFPINGHEADER)DeltaTConverterUtils.RawDeserialize(xtf, typeof(XTFPINGHEADER), 0);
        }

        /// <summary>
        /// Byte 324 is where depths begin: the 256-byte ping header plus the 68-byte parameter
        /// block.
        /// </summary>
        static int Depth(byte[] xtf, int beam) { return xtf[324 + 2 * beam] << 8 | xtf[325 + 2 * beam]; }

        [Fact]
        public void ConvertWritesXtfBesideEachInputAndListsEachFile()
        {
            string dir = NewFolder();
            string two = "two_is_a_survey_line_whose_name_is_longer_than_the_64_characters_of_xtf";
            // one.83p holds two plain pings; notes.83p is text with no valid header; busy.83p
            // cannot be written because a folder already has its output name.
            File.WriteAllBytes(Path.Combine(dir, "one.83p"), Ping().Concat(Ping()).ToArray());
            File.WriteAllBytes(Path.Combine(dir, two + ".83p"), Ping(intensities: new ushort[] { 5, 6, 7 }));
            File.WriteAllText(Path.Combine(dir, "notes.83p"), "not a sonar recording");
            File.WriteAllBytes(Path.Combine(dir, "busy.83p"), Ping());
            Directory.CreateDirectory(Path.Combine(dir, "busy.XTF"));
            var ui = Window(dir, "one.83p", two + ".83p", "notes.83p", "busy.83p");

            // Hundredths of a second are written as "45" with a '.' even where the culture uses ','.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(new[] {
                    "one.83p  Bathy: 2  Intensity: 0",
                    two + ".83p  Bathy: 1  Intensity: 1",
                    "notes.83p  Bathy: 0  Intensity: 0  ** Failed to read file completely. **",
                    "busy.83p  Bathy: 0  Intensity: 0  ** Failed to read file completely. **",
                    "Done" }, Convert(ui));
            }
            finally { CultureInfo.DefaultThreadCurrentCulture = null; }
            byte[] xtf = File.ReadAllBytes(Path.Combine(dir, "one.XTF"));
            // A 1024-byte file header, then two 340-byte pings of three beams each, with no
            // intensities.
            Assert.Equal(1024 + 2 * 340, xtf.Length);
            Assert.Equal("DeltaT" + new string('\0', 10), Encoding.ASCII.GetString(xtf, 18, 16));
            // The 64-byte name field is padded with NULs, and it holds only the file name, not the
            // folder path.
            Assert.Equal("one.XTF" + new string('\0', 57), Encoding.ASCII.GetString(xtf, 100, 64));
            foreach (int at in new[] { 1024, 1024 + 340 })
            {
                Assert.Equal(0xFACE, BitConverter.ToUInt16(xtf, at));
                Assert.Equal(2024, BitConverter.ToUInt16(xtf, at + 14));
                Assert.Equal(new byte[] { 3, 15, 10, 20, 30, 45 }, xtf.Skip(at + 16).Take(6).ToArray());
                // Julian day 75 for 15 March 2024 is 31 + 29 + 15, counting the leap day.
                Assert.Equal(75, BitConverter.ToUInt16(xtf, at + 22));
                // The latitude " 45.30.25000" is degrees.minutes, so 45 + 30.25/60 = 45.504167;
                // the longitude is 122 + 15.5/60 = 122.258333.
                Assert.Equal(45.504167, BitConverter.ToDouble(xtf, at + 128), 6);
                Assert.Equal(122.258333, BitConverter.ToDouble(xtf, at + 136), 6);
                Assert.Equal(2000, Depth(xtf.Skip(at).ToArray(), 0));
            }
            // The longer name is cut to the field's 64 bytes, so it has no terminating NUL.
            Assert.Equal((two + ".XTF").Substring(0, 64), Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine(dir, two + ".XTF")), 100, 64));
        }

        [Fact]
        public void CancelledRunConvertsNothingAndEnablesTheButtons()
        {
            string dir = NewFolder();
            File.WriteAllBytes(Path.Combine(dir, "one.83p"), Ping());
            var ui = Window(dir, "one.83p");
            ((Button)Member(ui, "btnFileOpen")).Enabled = false;

            Member(ui, "btnCancel_Click", null, EventArgs.Empty);
            // The worker alone, as it runs once Cancel is pressed before its first file.
            typeof(ConverterUI).GetField("_path", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ui, dir);
            // Runs on the test thread, so nothing returns before the worker has finished.
            Member(ui, "ConvertThread");

            Assert.Equal(new[] { "Done" }, Lines(ui));
            Assert.False(File.Exists(Path.Combine(dir, "one.XTF")));
            Assert.True(((Button)Member(ui, "btnConvert")).Enabled);
            Assert.True(((Button)Member(ui, "btnFileOpen")).Enabled);
        }

        [Fact]
        public void HeaderNotStartingWith83PEndsTheFileAsIncomplete()
        {
            string dir = NewFolder();
            File.WriteAllBytes(Path.Combine(dir, "first.83p"), Ping(id: "83Q"));
            // The bad id in the second ping stops that file after one converted ping; the run
            // still goes on to Done.
            File.WriteAllBytes(Path.Combine(dir, "second.83p"), Ping().Concat(Ping(id: "83Q")).ToArray());

            Assert.Equal(new[] {
                "first.83p  Bathy: 0  Intensity: 0  ** Failed to read file completely. **",
                "second.83p  Bathy: 1  Intensity: 0  ** Failed to read file completely. **",
                "Done" }, Convert(Window(dir, "first.83p", "second.83p")));
        }

        [Fact]
        public void FileCutInsideItsLastPingListsItsCompletePingsAndGoesOn()
        {
            string dir = NewFolder();
            byte[] cut = Ping().Concat(Ping()).Concat(Ping()).ToArray();
            // Cutting 3 bytes leaves the third ping incomplete; it is neither counted nor written,
            // and no failure is listed.
            File.WriteAllBytes(Path.Combine(dir, "cut.83p"), cut.Take(cut.Length - 3).ToArray());
            File.WriteAllBytes(Path.Combine(dir, "next.83p"), Ping());

            Assert.Equal(new[] {
                "cut.83p  Bathy: 2  Intensity: 0",
                "next.83p  Bathy: 1  Intensity: 0",
                "Done" }, Convert(Window(dir, "cut.83p", "next.83p")));
            // Only the two complete pings appear in the output, so no partial ping is written.
            Assert.Equal(1024 + 2 * 340, new FileInfo(Path.Combine(dir, "cut.XTF")).Length);
        }

        [Fact]
        public void FlaggedSoundVelocityAndPitchAreUsedAndDepthsScaled()
        {
            // Flag in bit 7 of the first stored byte: 1490.0 m/s and -5.0 degrees.
            byte[] flagged = ConvertPing(Ping(sv: new byte[] { 0xBA, 0x34 }, pitch: new byte[] { 0x83, 0x52 }));
            // The stored sound velocity is half the speed: 1490 gives 745, and 1500 gives 750.
            Assert.Equal(745f, Header(flagged).SoundVelocity);
            Assert.Equal(-5f, Header(flagged).FishPitch);
            // Depths scale by speed: 2000 × 1490 / 1500 = 1986.67, written as 1987.
            Assert.Equal(1987, Depth(flagged, 0));

            // Unflagged, though the second byte has its top bit set: 1500 m/s is assumed, pitch 0.
            byte[] plain = ConvertPing(Ping(sv: new byte[] { 0x3A, 0xB4 }, pitch: new byte[] { 0x03, 0xD2 }, rr: 20));
            Assert.Equal(750f, Header(plain).SoundVelocity);
            Assert.Equal(0f, Header(plain).FishPitch);
            // rr 20 instead of the default 10 doubles the depth, 2000 to 4000; the zero beam stays
            // 0.
            Assert.Equal(4000, Depth(plain, 0));
            Assert.Equal(0, Depth(plain, 2));
        }

        [Fact]
        public void SouthernAndWesternPositionsAreNegative()
        {
            XTFPINGHEADER south = Header(ConvertPing(Ping(lat: " 45.30.25000 S", lon: "122.15.50000 W")));
            Assert.Equal(-45.504167, south.ShipYcoordinate, 6);
            Assert.Equal(-122.258333, south.FishXcoordinate, 6);
        }

        [Fact]
        public void JulianDayCountsTheLeapDay()
        {
            foreach (var c in new[] { Tuple.Create("2024", 61), Tuple.Create("2023", 60), Tuple.Create("1900", 60), Tuple.Create("2000", 61) })
            {
                // 1 March is day 61 in the leap years 2024 and 2000, and day 60 in 2023 and in
                // 1900, which is not a leap year.
                Assert.Equal(c.Item2, Header(ConvertPing(Ping(date: "01-MAR-" + c.Item1))).JulianDay);
            }
        }

        [Fact]
        public void ChecksumCoversEveryByteWithAnOddBeamCount()
        {
            byte[] xtf = ConvertPing(Ping(depths: new ushort[] { 100, 0, 300, 400, 0, 600, 700 },
                intensities: new ushort[] { 1, 2, 3, 4, 5, 6, 0x1FF }));
            // Parameter block from byte 4, 7 depths, 4 flag bytes and 7 intensities.
            int sum = xtf.Skip(256 + 4).Take(64 + 14 + 4 + 14).Sum(b => b);
            // Ping header, parameter block, 7 depths, 4 flag bytes, 7 intensities and a 2-byte
            // checksum; the odd count of 7 beams leaves no padding.
            Assert.Equal(256 + 68 + 14 + 4 + 14 + 2, xtf.Length);
            // The checksum is stored big-endian in the last two bytes and keeps only the low 16
            // bits of the sum.
            Assert.Equal(sum & 0xFFFF, xtf[xtf.Length - 2] << 8 | xtf[xtf.Length - 1]);
        }

        [Fact]
        public void MetadataWindowLogsTheHeaderOfTheChosenFile()
        {
            string dir = NewFolder(), file = Path.Combine(dir, "meta.83p");
            // IntensityBytes 2 and, as the window reads them unswapped, 4 samples of 3 beams, packed
            // two to a byte after the 184-byte parameter block.
            byte[] ping = Ping(depths: new ushort[3]);
            // Byte 117 set to 2 is read back as two intensity values per byte.
            ping[117] = 2;
            // Byte 72 set to 4 is read back as the sample count.
            ping[72] = 4;
            byte[] block = new byte[184];
            block[6] = 7;
            block[16] = 42;
            block[66] = 3;
            // The data after the block is 4 samples × 3 beams at two values per byte, which is 6
            // bytes.
            File.WriteAllBytes(file, ping.Take(256).Concat(block).Concat(new byte[6]).ToArray());
            Form1 form = null;
            // Form1 shows its file dialog while it is being constructed, so it is built on its own
            // thread for Answer to handle.
            var t = new Thread(() => form = new Form1());
            t.Start();

            // Zero message boxes: the file dialog got the path and the load ran with no error.
            Assert.Equal(0, Answer(t, file));
            Assert.Equal(new[] { "Loading file: " + file, "Metadata:", "variable Latency: 7", "Ping Number: 42",
                "Sonar Id: 0", "Sonar Model: 0", "Ping Rate: 0", "Range Set (* 0.1): 0", "Profile Tilt Angle: 0",
                "Number of Beams: 768", "Samples: 4", "Intensity Values Per Byte: 2", "" },
                ((TextBox)Member(form, "tbLogs")).Lines);

            // A file shorter than its header is reported, not loaded.
            File.WriteAllBytes(file, ping.Take(100).ToArray());
            t = new Thread(() => form = new Form1());
            t.Start();
            // Exactly one message box reports the short file, and the log shows only the loading
            // line.
            Assert.Equal(1, Answer(t, file));
            Assert.Equal(new[] { "Loading file: " + file, "" }, ((TextBox)Member(form, "tbLogs")).Lines);
        }
    }
}
