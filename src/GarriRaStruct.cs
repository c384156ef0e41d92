/*
 * Declares the byte layouts Form1 uses to decode a Lantedor file: its opening bytes are copied to
 * unmanaged memory and marshalled into LantedorHeader, then the next block is marshalled into
 * RI_THETA_DATA2. Both use sequential layout with Pack = 1, so each field starts where the
 * previous one ends and field order must match the bytes on disk.
 */
using System;
using System.Runtime.InteropServices;

namespace GarriRa
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RI_THETA_DATA2
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public char[] synch_header;
        public char packet_type;
        public char packet_subtype;
        public UInt16 latency;
        public UInt32 Seconds;
        public UInt32 Millisecs;
        public UInt32 ping_number;
        /// <summary>
        /// Form1 casts this to ushort for the XTF SystemSerialNumber, so only the low 16 bits
        /// survive.
        /// </summary>
        public UInt32 sonar_id;
        public UInt16 sonar_model;
        public UInt16 frequency;
        public UInt16 velocity;
        public UInt16 sample_rate;
        public UInt16 ping_rate;
        /// <summary>
        /// Form1 logs this multiplied by 0.1, so a raw 250 shows as 25.
        /// </summary>
        public UInt16 range_set;
        public UInt16 power;
        public UInt16 gain;
        public UInt16 pulse_width;
        public byte tvg_spread;
        public byte tvg_absorp;
        public byte projector_type;
        public byte projector_beam_width;
        public UInt16 beam_width_num;
        public UInt16 beam_width_denom;
        public Int16 projector_angle;
        public UInt16 min_range;
        public UInt16 max_range;
        public UInt16 min_depth;
        /// <summary>
        /// Scaled by 0.02 into the XTF ReferencePointHeight; a raw 500 gives 10.
        /// </summary>
        public UInt16 max_depth;
        public byte filters_active;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] spare;
        public Int16 temperature;
        /// <summary>
        /// Sets how many beams Form1 reads intensity bytes for and the length of its per-beam
        /// array.
        /// </summary>
        public Int16 beam_count;
    }

 

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LantedorHeader
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] p83;
        public byte version;
        /// <summary>
        /// Starts at byte offset 4, after the three p83 bytes and version; Form1 sizes its ping
        /// buffer with it.
        /// </summary>
        public UInt16 totalBytes;
        public UInt16 Reserved1;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public char[] szDate;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public char[] szTime;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public char[] szHundreds;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
        public char[] szLatitude;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
        public char[] szLongitude;

        public byte Speed;
        public Int16 ShipHeading;
        public Int16 PitchAngle;
        public Int16 RollAngle;
        public Int16 HeadingAngle;
        public UInt16 numBeams;
        /// <summary>
        /// When IntensityBytes exceeds 1, Form1 reads SamplesPerBeam / 2 bytes per beam, so 100
        /// samples give 50 bytes.
        /// </summary>
        public UInt16 SamplesPerBeam;
        public Int16 SectorSize;
        public Int16 StartAngle;
        public byte AngleIncrement;
        public Int16 AcousticRange;
        public Int16 AcousticFrequency;
        public Int16 SoundVelocity;
        public Int16 RangeResolution;
        public UInt16 Reserved2;
        public Int16 ProfileTiltAngle;
        public Int16 RepRate;
        public UInt32 PingNumber;
        public UInt16 Reserved3; //NULL
        public byte Reserved4;  //NULL

        public float SonarXOffset;
        public float SonarYOffset;
        public float SonarZOffset;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public char[] sysTime;
        public byte IntensityBytes;
        public Int16 PingLatency;
        public Int16 DataLatency;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 134)]
        public char[] Reserved5; //NULL         
    }
}
