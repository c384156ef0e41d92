using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;


namespace GarriRa
{
	public class DeltaTConverterUtils
	{
		private char[] sDateSeps = new char[]{'-'};
		private char[] sTimeSeps = new char[]{':'};
		private char[] sNavSeps = new char[]{' ', '.'};
		private string[] sMonths = new string[12];

		private UInt16[] NormalYear = new UInt16[12];
		private UInt16[] LeapYear = new UInt16[12];

		private int _iNumBytesPingHeader;
		private int _iRiThetaSize;
		private int _iNumBathy;
		private int _iNumIntensity;
		private int _iHeaderSize;
		private UInt16 _uHeaderSize;

		//----------------------------------------------------------
		// RawSerialize
		//
		//  iSerialize utilities
		//
		public static byte[] RawSerialize(object anything, int rawsize)
		{
			IntPtr buffer = Marshal.AllocHGlobal(rawsize);
			Marshal.Copy(new byte[rawsize], 0, buffer, rawsize);
			Marshal.StructureToPtr(anything, buffer, false);
			byte[] rawdatas = new byte [rawsize];
			Marshal.Copy(buffer, rawdatas, 0, rawsize);
			Marshal.FreeHGlobal(buffer);
			return rawdatas;
		}
		//----------------------------------------------------------
		// RawDeserialize
		//
		//  
		public static object RawDeserialize(byte[] rawdatas, 
											Type anytype,
											int start)
		{
			int rawsize = Marshal.SizeOf(anytype);
			// This checks only the array length, not start plus size. A start that leaves too few
			// bytes makes Marshal.Copy throw.
			if(rawsize > rawdatas.Length)
			{
				throw new System.Exception("Error, serialized type to small.");
			}
			IntPtr buffer = Marshal.AllocHGlobal(rawsize);
			Marshal.Copy(rawdatas, start, buffer, rawsize);
			object retobj = Marshal.PtrToStructure(buffer, anytype);
			Marshal.FreeHGlobal(buffer);
			return retobj;
		}
		//----------------------------------------------------------
		// Initialize
		//
		//  Perform initial calculations for subsequent calls to
		//   conversion routines.
		//
		public void Initialize()
		{
			_iHeaderSize = Marshal.SizeOf(typeof(LantedorHeader));
			_uHeaderSize = (UInt16)_iHeaderSize;
			_iNumBytesPingHeader = Marshal.SizeOf(typeof(XTFPINGHEADER));
			_iNumBathy = _iNumIntensity = 0;
			_iRiThetaSize = Marshal.SizeOf(typeof(RI_THETA_DATA2));

			sMonths[0] = "JAN";
			sMonths[1] = "FEB";
			sMonths[2] = "MAR";
			sMonths[3] = "APR";
			sMonths[4] = "MAY";
			sMonths[5] = "JUN";
			sMonths[6] = "JUL";
			sMonths[7] = "AUG";
			sMonths[8] = "SEP";
			sMonths[9] = "OCT";
			sMonths[10] = "NOV";
			sMonths[11] = "DEC";

			NormalYear[0] = 0;
			NormalYear[1] = 31;
			NormalYear[2] = 59;
			NormalYear[3] = 90;
			NormalYear[4] = 120;
			NormalYear[5] = 151;
			NormalYear[6] = 181;
			NormalYear[7] = 212;
			NormalYear[8] = 243;
			NormalYear[9] = 273;
			NormalYear[10] = 304;
			NormalYear[11] = 334;

			LeapYear[0] = 0;
			LeapYear[1] = 31;
			LeapYear[2] = 60;
			LeapYear[3] = 91;
			LeapYear[4] = 121;
			LeapYear[5] = 152;
			LeapYear[6] = 182;
			LeapYear[7] = 213;
			LeapYear[8] = 244;
			LeapYear[9] = 274;
			LeapYear[10] = 305;
			LeapYear[11] = 335;
		}
		public int HeaderSize
		{ 
			get 
			{ 
				return _iHeaderSize; 
			} 
		}
		public int NumBathy
		{
			get
			{
				return _iNumBathy;
			}
		}
		public int NumIntensity
		{
			get
			{
				return _iNumIntensity;
			}
		}

		/// <summary>
		/// Returns the byte count read. A short count leaves hdr unchanged and marks end of input.
		/// </summary>
		public UInt32 ReadHeader(BinaryReader br, ref LantedorHeader hdr)
		{
			byte[] p = br.ReadBytes(HeaderSize);
			if(p.Length != HeaderSize)
			{
				return (UInt32)p.Length;
			}
			hdr = (LantedorHeader)RawDeserialize(p, typeof(LantedorHeader), 0);
			return (UInt32)p.Length;
		}
		//----------------------------------------------------------
		// Read83pPing
		//
		//  Read a 83p ping from the input stream and write a XTF ping to the output stream.
		//
		public bool Read83pPing(BinaryReader br, 
			BinaryWriter brXtf, 
			LantedorHeader hdr, 
			ref UInt32 uNumRead)
		{
			UInt16 uNumBeams, uNumBeamsInData ;
			UInt16 iColumn, iBeam, iDepthArray;

			// totalBytes counts the header too, so a value smaller than the header cannot describe
			// a valid ping.
			UInt16 w = ConvertWORD(hdr.totalBytes);
			if(w < _uHeaderSize)
			{
				return false;
			}
			// w is number of bytes in data
			// subtract header
			w -= _uHeaderSize;
			byte[] p1 = br.ReadBytes(w);			// beam array from instrument
			// False when the input ended early, so the beam array is shorter than the header
			// promised; nothing of the ping is written then.
			if(w != p1.Length)
			{
				return false;
			}

			// store time data, and write XTF Headers
			//----------------------------------------
			XTFPINGHEADER xtf = new XTFPINGHEADER();
			xtf.MagicNumber	 = 0xface;
			xtf.NumChansToFollow = 1;
			xtf.HeaderType = 2;
			ConvertTimeOfDay(hdr, ref xtf);
			CalculateJulian(ref xtf);
			xtf.ShipXcoordinate = xtf.FishXcoordinate = ConvertDegrees(new string(hdr.szLongitude));
			xtf.ShipYcoordinate = xtf.FishYcoordinate = ConvertDegrees(new string(hdr.szLatitude));
			xtf.FishPitch =  ConvertMRU(hdr.PitchAngle);
			xtf.FishRoll = ConvertMRU(hdr.RollAngle);
			xtf.FishHeading = xtf.ShipGyro = ConvertShort(hdr.ShipHeading) / 10.0f;
			xtf.ShipSpeed = xtf.FishSpeed = hdr.Speed / 10.0f;
			xtf.PingNumber = ConvertDWORD(hdr.PingNumber);
			float fv = 1500.0f;
			// The logged sound speed is used only when bit 7 of its first stored byte is set;
			// otherwise 1500 m/s is assumed.
			if(0 != (0x0080 & hdr.SoundVelocity))
			{
				fv = ConvertShort(hdr.SoundVelocity) / 10.0f;
			}
			// Half the sound speed is stored in the ping header.
			xtf.SoundVelocity = fv / 2.0f;
			float fr = ConvertShort(hdr.RangeResolution);
			uNumBeams = ConvertWORD(hdr.numBeams);
			// Only as many beams as fit in the data are converted: a 2-byte depth each, and a
			// 2-byte intensity after the depths when the ping has them. This keeps both loops
			// inside w bytes.
			int iBytesPerBeam = (0 != hdr.IntensityBytes ? 4 : 2);
			uNumBeamsInData = (ushort)(uNumBeams < (w / iBytesPerBeam) ? uNumBeams : (w / iBytesPerBeam));
			UInt16 uNumDepthArray = (UInt16)((uNumBeamsInData + 1) / 2);
			// Must match the bytes written below: ping header, parameter block, 2-byte depths, one
			// flag byte per two beams, 2-byte intensities, and the 2-byte checksum.
			xtf.NumBytesThisRecord = (UInt32)(_iNumBytesPingHeader + _iRiThetaSize) + 
						(UInt32)uNumBeamsInData * 2 + (UInt32)uNumDepthArray
						+ (UInt32)uNumBeamsInData * 2 + 2;
			byte[] p = RawSerialize(xtf, _iNumBytesPingHeader);
			brXtf.Write(p);

			// write the RI_Theta parameter block
			//-----------------------------------------
			RI_THETA_DATA2 rid = new RI_THETA_DATA2();
			UInt16 uSum = 0;
			rid.synch_header = new char[4];
			rid.synch_header[0] = (char)(0xff);
			rid.synch_header[1] = (char)(0xff);
			rid.packet_type = (char)(24);
			rid.beam_count = (short)(hdr.numBeams);
			double fa = Math.Abs(hdr.AngleIncrement * 0.01);
			// Beam width is stored as a fraction over 1000. Example: AngleIncrement 150 gives 1.5,
			// stored as 1500/1000.
			UInt16 y = (UInt16)(fa * 1000);
			rid.beam_width_num = ConvertWORD(y);
			rid.beam_width_denom = ConvertWORD(1000);
			short x = ConvertShort(hdr.DataLatency);
			x /= 10;
			rid.latency = ConvertWORD((UInt16)x);
			y = (UInt16)(fv + 0.5f);
			rid.velocity = ConvertWORD(y);
			// Sample rate is half the sound speed, times 100, divided by 4. At the default 1500
			// m/s this gives 750 * 100 / 4 = 18750.
			float fs = fv / 2.0f * 100.0f / 4.0f;
			y = (UInt16)(fs + 0.5f);
			rid.sample_rate = ConvertWORD(y);
			p = RawSerialize(rid, _iRiThetaSize);
			brXtf.Write(p);
			// The checksum covers the parameter block from byte 4, then every depth, flag and
			// intensity byte, wrapping modulo 65536.
			for(int i=4; i<_iRiThetaSize; i++)			// start summing after delimiters
			{
				uSum +=  p[i];
			}

			// read the ping data, scale the depth values
			// using the sound velocity and the range resolution.
			//-------------------------------------------------------------
			byte[] dpa = new byte[uNumDepthArray];				// depth array data
			// Depth scale in metres per raw count, corrected from a 1500 m/s reference to the
			// logged sound speed. Example: fr 10 at 1500 m/s gives 0.01 m per count, so raw 2000
			// becomes 20 m.
			float fx = fv / 1500.0f * fr * 0.001f;
			iBeam = iColumn = iDepthArray = 0;
			while(iBeam < uNumBeamsInData)
			{
				y = ConvertWORD(p1, iColumn);
				float fd = y * fx;
				// Depths are written in centimetres, rounded to nearest; the cast wraps above
				// 655.35 m.
				UInt16 fdepth =  (UInt16)(fd * 100.0f + 0.5f);
				y = ConvertWORD(fdepth);
				brXtf.Write(y);
				uSum += (ushort)(y & 0xff);
				y>>=8;
				uSum += (ushort)(y & 0xff);
				// Each flag is a nibble: 0 for a zero depth, 3 otherwise. Beams 0 and 1 share byte
				// 0, with the odd beam in the high nibble.
				byte c = (byte)(0.0f == fd ? 0 : 3);
				if((iBeam % 2) == 1)
				{
					dpa[iDepthArray] |= (byte)(c << 4);
					// A byte is summed once its high nibble is set; with an odd beam count the
					// last byte is summed after the loop.
					uSum += dpa[iDepthArray];
					iDepthArray++;
				}
				else
				{
					dpa[iDepthArray] = c;
				}
				iBeam++;
				iColumn ++;
				iColumn ++;
			}
			if((uNumBeamsInData % 2) == 1)
			{
				uSum += dpa[iDepthArray];
			}
			brXtf.Write(dpa);
			_iNumBathy++;

			// Depending on intensity data, store it
			//---------------------------------------------
			if(0 != hdr.IntensityBytes)
			{
				iBeam = 0;
				while(iBeam < uNumBeamsInData)
				{
					// iColumn continues from where the depth loop stopped, so intensities are read
					// from the second half of the beam array, low byte first, unlike depths.
					y = GetWORD(p1, iColumn);
					brXtf.Write(y);
					uSum += (ushort)(y & 0xff);
					y >>=8;
					uSum += (ushort)(y & 0xff);
					iBeam++;
					iColumn ++;
					iColumn ++;
				}
				_iNumIntensity ++ ;	// count this ping as having intensity
									// data
			}
			else	// otherwise, make intensity data zero
			{
				for(iBeam=0; iBeam<uNumBeamsInData; iBeam++)
				{
					y = 0;
					brXtf.Write(y);
					uSum += (ushort)(y & 0xff);
					y >>= 8;
					uSum += (ushort)(y & 0xff);
				}
			}
			uSum = ConvertWORD(uSum);
			brXtf.Write(uSum);
			uNumRead = w;
			return true;
		}

		public bool WriteFileHeader(BinaryWriter brXtf, LantedorHeader hdr, string filenameXtf)
		{
			XTFFILEHEADER xtfHeader = new XTFFILEHEADER();
			xtfHeader.RecordingProgramName = new char[8];
			xtfHeader.RecordingProgramVersion = new char[8];
			xtfHeader.SonarName = new char[16];
			xtfHeader.ThisFileName = new char[64];
			string tmp = "83p-Xtf";
			xtfHeader.FileFormat = 0x7b;
			xtfHeader.SystemType = 0;
			tmp.CopyTo(0, xtfHeader.RecordingProgramName, 0, tmp.Length);
			tmp = "7.1";
			tmp.CopyTo(0, xtfHeader.RecordingProgramVersion, 0, tmp.Length);
			tmp = "DeltaT";
			tmp.CopyTo(0, xtfHeader.SonarName, 0, tmp.Length);
			filenameXtf.CopyTo(0, xtfHeader.ThisFileName, 0, Math.Min(filenameXtf.Length, xtfHeader.ThisFileName.Length));
			xtfHeader.NavUnits = 3;				// decimal degrees
			xtfHeader.NumberOfBathymetryChannels = 1;

			byte[] p = RawSerialize(xtfHeader, Marshal.SizeOf(typeof(XTFFILEHEADER)));
			brXtf.Write(p);

			// Bathy channel 0
			//----------------
			int iSize = Marshal.SizeOf(typeof(CHANINFO));
			CHANINFO chinfo = new CHANINFO();
			chinfo.TypeOfChannel = 3;
			chinfo.HorizBeamAngle = hdr.AngleIncrement * 0.01f;
			chinfo.BytesPerSample = 2;
			tmp = "BATHY";
			chinfo.ChannelName = new char[16];
			tmp.CopyTo(0, chinfo.ChannelName, 0, tmp.Length);
			chinfo.Frequency = ConvertShort(hdr.AcousticFrequency);
			chinfo.OffsetX = hdr.SonarXOffset;
			chinfo.OffsetY = hdr.SonarYOffset;
			chinfo.OffsetZ = hdr.SonarZOffset;
			chinfo.SamplesPerChannel = ConvertWORD(hdr.numBeams);
			p = RawSerialize(chinfo, iSize);
			brXtf.Write(p);

			// unused channels
			//----------------
			for(int i=1; i<6; i++)
			{
				chinfo = new CHANINFO();
				p = RawSerialize(chinfo, iSize);
				brXtf.Write(p);
			}
			return true;
		}
		private UInt16 GetWORD(byte[] p, UInt16 iAt)
		{
			UInt16 y = (UInt16)(((p[iAt+1] & 0xff) << 8)  | (p[iAt] & 0xff));
			return (y);
		}
		private Int16 GetShort(byte[] p, UInt16 iAt)
		{
			Int16 y = (Int16)(((p[iAt+1] & 0x7f) << 8)  | (p[iAt] & 0xff));
			return ( y);
		}
		private Int16 ConvertShort(short s)
		{
			byte[] p = new byte[2];
			p[0] = (byte)(s & 0xff);
			p[1] = (byte)(s >> 8);
			// Byte-swaps the 16-bit value and clears the sign bit of the new high byte, so the
			// result is always in 0..32767. Example: stored 0x2C81 is read as high byte 0x01, low
			// 0x2C, giving 300.
			Int16 n = (short)(((p[0] & 0x7f) << 8) + (p[1] & 0xff));
			return (n);
		}
		private Int16 ConvertShort(byte[] p, UInt16 iAt)
		{
			Int16 n = (short)(((p[iAt+0] & 0x7f) << 8) + (p[iAt+1] & 0xff));
			return (n);
		}
		private UInt16 ConvertWORD(byte[] p, UInt16 iAt)
		{
			UInt16 n = (ushort)(((p[iAt+0] & 0xff) << 8) + (p[iAt+1] & 0xff));
			return (n);
		}
		private double ConvertFloat(char[] p)
		{
			double f = ((p[0] & 0xffu) << 24) | 
					((p[1] & 0xffu) << 16) |
					((p[2] & 0xffu) <<  8) |
					(p[3] & 0xffu);
			return f;
		}
		private UInt32 ConvertDWORD(UInt32 dw)
		{
			byte[] p = new byte[4];
			p[0] = (byte)(dw & 0xff);
			p[1] = (byte)(dw >> 8);
			p[2] = (byte)(dw >> 16);
			p[3] = (byte)(dw >> 24);

			UInt32 n = (uint)(((p[0] & 0xff) << 24) | ((p[1] & 0xff) << 16) |
								((p[2] & 0xff) << 8) | (p[3] & 0xff));
			return (n);
		}
		private UInt16 ConvertWORD(UInt16 w)
		{
			byte[] p = new byte[2];
			p[0] = (byte)(w & 0xff);
			p[1] = (byte)(w >> 8);

			UInt16 n = (ushort)(((p[0] & 0xff) << 8) | (p[1] & 0xff));
			return (n);
		}
		private bool IsLeapYear(UInt16 Year)
		{
			bool res = false;
			if((Year % 4) == 0)
			{
				res = true;
				if((Year % 100) == 0)
				{
					res = false;
					if((Year % 400) == 0)
					{
						res = true;
					}
				}
			}
			return (res);
		}
		private void CalculateJulian(ref XTFPINGHEADER ping)
		{
			if(IsLeapYear(ping.Year))
			{
				// Day of year is days before the month plus the day, so 1 March is 61 in a leap
				// year and 60 otherwise.
				ping.JulianDay = (UInt16)(LeapYear[ping.Month -1] + ping.Day);
			}
			else
			{
				ping.JulianDay = (UInt16)(NormalYear[ping.Month - 1] + ping.Day);
			}
		}
		private void ConvertTimeOfDay(LantedorHeader hdr, ref XTFPINGHEADER ping)
		{
			string st = new string(hdr.szTime);
			string sh = new string(hdr.szHundreds);
			string sdt = new string(hdr.szDate);
			// The date is expected as day-MON-year and the time as h:m:s. Parts throw on malformed
			// text; the hundredths are parsed with a '.' whatever the current culture.
			string[] sdts = sdt.Split(sDateSeps);
			string[] sts = st.Split(sTimeSeps);
			ping.Month = 0;
			// If no month name matches, Month ends at 12.
			foreach(string s in sMonths)
			{
				ping.Month++;
				if(sdts[1].ToUpper() == s)
				{
					break;
				}
			}
			ping.Day = byte.Parse(sdts[0]);
			ping.Year = ushort.Parse(sdts[2]);
			ping.Hour = byte.Parse(sts[0]);
			ping.Minute = byte.Parse(sts[1]);
			ping.Second = byte.Parse(sts[2]);
			ping.HSeconds = (byte)(double.Parse(sh, CultureInfo.InvariantCulture) * 100);
		}
		private float ConvertMRU(short iValue)
		{
			float fAngle = 0.0f;
			if(0 != (iValue & 0x0080))
			{
				// Only a value with bit 7 of its first stored byte set holds an angle; it is stored
				// in tenths of a degree offset by 900, so 900 gives 0 and 1000 gives +10.0.
				// Otherwise 0 is returned.
				fAngle = (ConvertShort(iValue) - 900.0f) / 10.0f;
			}
			return (fAngle);
		}
		private double ConvertDegrees(string s)
		{
			if(s.Length < 1)
			{
				return (0.0);
			}
			string[] sParts = s.Split(sNavSeps);
			if(sParts.Length < 1)
			{
				return (0.0);
			}
			// A leading separator yields an empty first part, which is skipped.
			int i = ("" == sParts[0] ? 1 : 0);
			if(sParts.Length < (i+4))
			{
				return (0.0);
			}
			double dDegs = double.Parse(sParts[i++]);
			double dMins = double.Parse(sParts[i++]);
			double dMinsP = double.Parse(sParts[i]);
			// The digits after the '.' are a fraction of a minute, scaled by their own count.
			// Example: "45 30.250 N" gives 30.25 minutes, 45.504167 degrees.
			dMins += dMinsP * Math.Pow(10.0, (-sParts[i].Length));
			dDegs += dMins / 60.0;
			i++;
			// Southern and western positions are negative.
			if(sParts[i] == "S" || sParts[i] == "W")
			{
				dDegs = -dDegs;
			}
			return (dDegs);
		}
	}
}
