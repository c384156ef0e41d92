using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

// Convert an Lantedor binary file to XTF binary files

namespace GarriRa
{
    /// <summary>
    /// Pack = 1 keeps the fields byte-adjacent with no padding, so the struct maps onto the file
    /// record byte for byte. With one byte per char the fields add up to 128 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CHANINFO 
    {
        public byte TypeOfChannel;					// * R = Used when creating the file
        public byte SubChannelNumber;				// * RW= Used to decode pings
        public ushort CorrectionFlags;				// * RW= Used to tell if slant, draft, tide
                                                    //	      or sensor pitch & roll is applied
        public ushort UniPolar;						// * R = Used when computing slant
        public ushort BytesPerSample;				// * R = Used to decode raw data
        public uint SamplesPerChannel;	   		    // * R = Used to decode ping
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] ChannelName;					// * R = Used to replay data
        public float VoltScale;						// * R = Used to compute beam intensity
        public float Frequency;						// * R = Used toggle slant range
        public float HorizBeamAngle;				// * R = Used to compute slant range
        public float TiltAngle;						// * R = Used to compute slant range
        public float BeamWidth;						// * R = Used to compute slant range
        public float OffsetX;						// * R = KISS sonar location offsets 
        public float OffsetY;
        public float OffsetZ;
        public float OffsetYaw;
        public float OffsetPitch;
        public float OffsetRoll;		            // * R = Sensor to sonar mounting bias
        public ushort BeamsPerArray;				// * R = Forward look beams per array
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 54)]
        public char[] ReservedArea2;                // * R = not used at this time
    }

    /// <summary>
    /// Pack = 1 with one byte per char gives 256 bytes in all: 184 up to NavigationLatency, then 8
    /// for the origin, 16 for the nav offsets and 24 for the MRU offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct XTFFILEHEADER
    {
        public byte FileFormat;						// * R = Must be 1Ah  (26 decimal)
        public byte SystemType;						// * RW= Must be 02h for Geo Swath
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public char[] RecordingProgramName;			// * R = Most be "XTF"
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public char[] RecordingProgramVersion;		// * R = 0 to 7 ascii
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] SonarName;					// * R = Zero terminated ascii string
        public ushort SonarType;					// * RW= 16 bit type code
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public char[] NoteString;					// * R = Up to 63 ascii string notes
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public char[] ThisFileName;					// * R = Up to 63 ascii filesname
        public ushort NavUnits;						// * R = 0=meters, 1=feet, 2=Arc seconds
        public ushort NumberOfSonarChannels;		// * RW= 1 for for mono, 2 for for sidescan
        public ushort NumberOfBathymetryChannels;	// * R = 1 for Echosounder, 2 for Bothymetry
        public byte NumberOfSnippetChannels;		// * R = 0: No sub-bottom recording
                                                    // * = 1: Pings contain 241 byte snippets
        public byte NumberOfForwardLookArrays;		// * R = 0 for none, 1 for 1-dim, 2 for 2-dim
        public ushort NumberOfEchoStrengthChannels;	// * R = 0 for none, 1 for EchoStrength
        public byte NumberOfInterferometryChannels;	// * R = 0 for none, 2 for phase1 and phase2
        public byte Reserved1;
        public ushort Reserved2;
        public float ReferencePointHeight;			// * R = Water line height above water surface
        public ushort SystemSerialNumber;			// * R =  Vendors version number
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] ProjectionType;				// * R =  Always zero for now
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] SpheriodType;					// * R =  Always zero for now
        public uint NavigationLatency;				// = Seconds to add to NAV fixes to correct for
                                                    //   serial data latency

        // = The following geographic reference information provides a geographic
        //   reference for converting local X and Y coordinates into world coordinates.
        public float OriginY;							// * X/Y are in same units as nav.
        public float OriginX;

        public float NavOffsetY;						// * R = IMU relative to towpoint
        public float NavOffsetX;
        public float NavOffsetZ;    //= Towfish depth or height, depending
                                    //  on whether the sonar measures depth
                                    //  or height
        public float NavOffsetYaw;

        public float MRUOffsetY;						// = MRU relative to transducers
        public float MRUOffsetX;
        public float MRUOffsetZ;
        public float MRUOffsetYaw;
        public float MRUOffsetPitch;
        public float MRUOffsetRoll;

    }

    /// <summary>
    /// Pack = 1 with no padding gives 256 bytes, ending on the 11 reserved bytes after
    /// FishPositionErrorCode.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct XTFPINGHEADER
    {
        public ushort MagicNumber;
        public byte HeaderType;
        public byte SubChannelNumber;
        public ushort NumChansToFollow;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public ushort[] Reserved1;
        public uint NumBytesThisRecord;
        public ushort Year;
        public byte Month;
        public byte Day;
        public byte Hour;
        public byte Minute;
        public byte Second;
        public byte HSeconds;
        public ushort JulianDay;
        public uint EventNumber;
        public uint PingNumber;
        public float SoundVelocity;
        public float OceanTide;
        public uint Reserved2;
        public float ConductivityFreq;
        public float TemperatureFreq;
        public float PressureFreq;
        public float PressureTemp;
        public float Conductivity;
        public float WaterTemperature;
        public float Pressure;
        public float ComputedSoundVelocity;
        public float MagX;
        public float MagY;
        public float MagZ;
        public float AuxVal1;
        public float AuxVal2;
        public float AuxVal3;
        public float AuxVal4;
        public float AuxVal5;
        public float AuxVal6;
        public float SpeedLog;
        public float Turbidity;
        public float ShipSpeed;
        public float ShipGyro;
        public double ShipYcoordinate;
        public double ShipXcoordinate;
        public ushort ShipAltitude;
        public ushort ShipDepth;
        public byte FixTimeHour;
        public byte FixTimeMinute;
        public byte FixTimeSecond;
        public byte FixTimeHsecond;
        public float FishSpeed;
        public float KP;
        public double FishYcoordinate;
        public double FishXcoordinate;
        public ushort SonarStatus;
        public ushort RangeToFish;
        public ushort BearingToFish;
        public ushort CableOut;
        public float Layback;
        public float CableTension;
        public float FishDepth;
        public float FishAltitude;
        public float FishAuxAltitude;
        public float FishPitch;
        public float FishRoll;
        public float FishHeading;
        public float Heave;
        public float Yaw;
        public uint AttitudeTimeTag;
        public float DOT;
        public uint NavFixMilliseconds;
        public byte ComputerClockHour;
        public byte ComputerClockMinute;
        public byte ComputerClockSecond;
        public byte ComputerClockHsec;
        public short FishPositionDeltaX;
        public short FishPositionDeltaY;
        public byte FishPositionErrorCode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
        public byte[] ReservedSpace2;
    }




    public partial class Form1 : Form
    {
        /// <summary>
        /// The file is picked, read and logged inside the constructor, so all of this runs before
        /// the form first appears.
        /// </summary>
        public Form1()
        {
            OpenFileDialog FDialog = new OpenFileDialog();
            // This must run before the first Log call, because Log writes to tbLogs and
            // InitializeComponent is what creates it.
            InitializeComponent();

            if (FDialog.ShowDialog() == DialogResult.OK)
            {
                Log("Loading file: " + FDialog.FileName);

                BinaryReader LantedorFile = null;
                // Every SystemException ends up in the one message box below, whatever its cause.
                // That includes IOException from opening, ArgumentException from a short read and
                // OverflowException from a negative beam count. The finally block still closes the
                // reader after that return.
                try
                {
                    int X = 0;
                    RI_THETA_DATA2 RI_DATA;
                    LantedorHeader HEADER;
                    
                    // FileMode.Open throws if the file does not exist, and the catch below handles
                    // that. FileAccess.Read leaves the source file unmodified.
                    LantedorFile = new BinaryReader(File.Open(FDialog.FileName, FileMode.Open, FileAccess.Read));

                    // The header is read from offset 0. Its marshalled size decides how many bytes
                    // are taken before the 184-byte block.
                    int headersize = Marshal.SizeOf(typeof(LantedorHeader));

                    // On a file shorter than headersize, ReadBytes returns fewer bytes and the
                    // Marshal.Copy below throws.
                    byte[] bytes = LantedorFile.ReadBytes(headersize);
                    IntPtr ptr = Marshal.AllocHGlobal(headersize);
                    Marshal.Copy(bytes, 0, ptr, headersize);
                    HEADER = (LantedorHeader)Marshal.PtrToStructure(ptr, typeof(LantedorHeader));
                    // Freeing here is fine because PtrToStructure has already copied the data,
                    // arrays included, into managed memory.
                    Marshal.FreeHGlobal(ptr);


                  
                        // The stream moves on by exactly 184 bytes, so the beam reads below start
                        // right after this block.
                        bytes = LantedorFile.ReadBytes(184); //reads the 184 byte R_I header

                        IntPtr ptr2 = Marshal.AllocHGlobal(184);
                        Marshal.Copy(bytes, 0, ptr2, 184);
                        RI_DATA = (RI_THETA_DATA2)Marshal.PtrToStructure(ptr2, typeof(RI_THETA_DATA2));
                        Marshal.FreeHGlobal(ptr2);

                        Log("Metadata:");
                        Log("variable Latency: " + RI_DATA.latency.ToString());
                        Log("Ping Number: " + RI_DATA.ping_number.ToString());
                        Log("Sonar Id: " + RI_DATA.sonar_id.ToString());
                        Log("Sonar Model: " + RI_DATA.sonar_model.ToString());
                        Log("Ping Rate: " + RI_DATA.ping_rate.ToString());
                        // Multiplying by the double 0.1 gives a double, so a range_set of 250 logs
                        // as 25.
                        Log("Range Set (* 0.1): " + (RI_DATA.range_set*0.1).ToString());                        
                        Log("Profile Tilt Angle: " + HEADER.ProfileTiltAngle.ToString());
                        Log("Number of Beams: " + HEADER.numBeams.ToString());
                        Log("Samples: " + HEADER.SamplesPerBeam.ToString());
                        Log("Intensity Values Per Byte: " + HEADER.IntensityBytes.ToString());


                    //Create array using allocated length of each file pointer
                    int intensityValue = 0;
                    // totalBytes is a UInt16, so the buffer never exceeds 65535 bytes. Any write
                    // past its end throws and is caught.
                    byte[] ping = new byte[HEADER.totalBytes];
                        // beam_count is an Int16, so a zero or negative count skips the loop
                        // entirely.
                        for (X = 0; X < RI_DATA.beam_count; X++)
                        {
                            // With IntensityBytes at 0 or 1, nothing is read and the stream does
                            // not move for that beam.
                            if (HEADER.IntensityBytes > 1)
                            {
                                // Integer division drops an odd last sample: a SamplesPerBeam of
                                // 501 reads 250 bytes.
                                bytes = LantedorFile.ReadBytes(HEADER.SamplesPerBeam / 2);
                                int offset = 0;

                                for (int i= HEADER.SamplesPerBeam/2; i > 0;i--)
                                {
                                    // intensityValue is never reset between beams, so each source
                                    // byte lands 8 bytes after the previous one across the whole
                                    // ping. With 250 bytes per beam, each beam moves it on by
                                    // 2000.
                                    Array.Copy(bytes, offset,ping, intensityValue, 1);
                                    intensityValue += 8;
                                    offset += 1;
                                }
                            }
                        }

                        XTFFILEHEADER xtfHeader = new XTFFILEHEADER();

                        // 0x1A is 26, the value the FileFormat field comment requires.
                        xtfHeader.FileFormat = 0x1A;
                        xtfHeader.SonarName = RI_DATA.sonar_model.ToString().ToCharArray();
                        xtfHeader.SonarType = 20;
                        xtfHeader.NoteString = ("Lantedor " + RI_DATA.sonar_id + " file # " + RI_DATA.ping_number).ToCharArray();
                        xtfHeader.RecordingProgramName = ("GarriRa").ToCharArray();
                        xtfHeader.RecordingProgramVersion = Application.ProductVersion.ToCharArray();
                        // The 0.02 scale turns a max_depth of 500 into 10.0.
                        xtfHeader.ReferencePointHeight = RI_DATA.max_depth * 0.02f;
                        // The cast keeps only the low 16 bits, so a sonar_id of 70000 becomes
                        // 4464.
                        xtfHeader.SystemSerialNumber = (ushort)RI_DATA.sonar_id;
                        xtfHeader.NumberOfSonarChannels = 1;
                        xtfHeader.NumberOfSnippetChannels = 0;
                        // Per the field comment, 1 means a single one-dimensional forward-look
                        // array.
                        xtfHeader.NumberOfForwardLookArrays = 1;
                        xtfHeader.NumberOfEchoStrengthChannels = 0;
                         xtfHeader.NumberOfInterferometryChannels = 0;
                        xtfHeader.NumberOfBathymetryChannels = 0;
                        // Per the field comment, 1 selects feet.
                        xtfHeader.NavUnits = 1;

                        // A negative beam_count makes this allocation throw OverflowException,
                        // which the catch above handles.
                        LantedorHeader[] phHeader = new LantedorHeader[RI_DATA.beam_count];

                }                    

                 catch (SystemException) { MessageBox.Show("Error! The source file is too large for sonar file format."); return; }
                 finally { if (LantedorFile != null) LantedorFile.Close(); }
            } 
            else
            {
                MessageBox.Show("No file selected");
            }
        }

        #region Logging

        /// <summary>
        /// AppendText keeps earlier lines and adds one line per call.
        /// </summary>
        private void Log(string Message)
        {
            // A call from a non-UI thread is routed through Invoke, which blocks until the text is
            // appended on the UI thread.
            if (tbLogs.InvokeRequired)
                tbLogs.Invoke(new MethodInvoker(delegate { tbLogs.AppendText(Message + Environment.NewLine); }));
            else
                tbLogs.AppendText(Message + Environment.NewLine);
        }

        #endregion
    }
}
