/*
 * Drives flash transfers and control queries on a USB HID device for the Sniffer form. Every
 * request is a 65-byte GET_FLASH_REQUEST report whose checksum byte is fixed up before it is
 * written to HIDDevice.m_oFile. Bulk jobs (course upload, firmware write and verify, settings,
 * marked-point export) cut their data into 32-byte packets through WritePacket and ReadPacket and
 * report progress through main.backgroundWorker1. Writes do not wait for an answer. Reads and
 * queries reset waitHandle, send, then wait up to one second for receiverPacket to hold a reply
 * with the same m_command. Long jobs clear flashReadWriteStatus first and set it only on
 * finishing.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.Linq;

namespace CourseMate
{
	public class SpiFlash
	{
		/// <summary>
		/// Values sent in m_command; a reply counts only when its m_command equals the value sent.
		/// </summary>
		public const UInt32 USB_COMMAND_ENTER_TEST_MODE = 0x65AA5000;
		public const UInt32 USB_COMMAND_GET_MODEL_NAME = 0x65AA5001;
		public const UInt32 USB_COMMAND_GET_FIRMWARE_VERSION = 0x65AA5002;
		public const UInt32 USB_COMMAND_DEVICE_RESET = 0x65AA5003;
		public const UInt32 USB_COMMAND_EXIT_TEST_MODE = 0x65AA50FF;
		public const UInt32 USB_COMMAND_XXXX = 0x65AA5570;
		public const UInt32 FLASH_COMMAND_WRITE = 0x65AA5571;
		public const UInt32 FLASH_COMMAND_READ = 0x65AA5572;
		public const UInt32 USB_COMMAND_GPRMC_SIMULATION = 0x65AA5573;

		/// <summary>
		/// The course area ends at the address where the marked-point records begin.
		/// </summary>
		public const UInt32 FLASH_ADDRESS_SETTING = 0x000FD000;  // _SETTING_DATA
		public const UInt32 MARK_POINT_START_ADDRESS = 0x00EC7000;
		public const UInt32 FLASH_ADDRESS_GOLF_START = 0x00100000;
		public const UInt32 FLASH_ADDRESS_GOLF_END   = 0x00EC7000;
		public static UInt32 FLASH_ADDRESS_FIRMWARE = 0x00080000;
		public const UInt32 PACKET_M_DATA_SIZE = 32;

		/// <summary>
		/// Packed request report: Report_id at offset 0, m_command 1, m_address 5, m_checksum 9,
		/// m_length 13, m_data 17, Reserved 49, 65 bytes in all, matching
		/// HIDDevice.m_nOutputReportLength.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		[Serializable()]
		public struct GET_FLASH_REQUEST
		{
			public byte Report_id;			
			public UInt32 m_command;
			public UInt32 m_address;
			public UInt32 m_checksum;
			public UInt32 m_length;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)PACKET_M_DATA_SIZE)]
			public byte[] m_data;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public byte[] Reserved;
		}
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		[Serializable()]
		public struct GET_FLASH_RESPONSE
		{
			public byte Report_id;
			public UInt32 m_command;
			public UInt32 m_address;
			public UInt32 m_checksum;
			public UInt32 m_length;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)PACKET_M_DATA_SIZE)]
			public byte[] m_data;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public byte[] Reserved;
			public void ClearCommand()
			{
				m_command = 0;
			}

		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		[Serializable()]
		public struct UPDATE_GOLF_COURSE_ITEM
		{
			public bool isExist;
			public UInt32 downloadGolfCourseAddressItem;
			public UInt32 flashCoverGolfCourseAddressItem;
		}

		/// <summary>
		/// Settings block copied whole by readSetting and saveSetting; packed, it is 168 bytes.
		/// Adding, removing or reordering any field, the private m_FlashSize included, shifts every
		/// later field against the stored bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		[Serializable()]
		public struct SETTING_DATA
		{
			public uint m_iden;
			public int m_Language;
			public int m_Buzzer;
			public int m_PowerSave;
			public int m_TimeFormat;
			public int m_DaylightSaving;
			public int m_Unit;
			public double m_TimeZoneOffset;
			public int m_Time2UTCOffset;
			public int m_Backlight;
			public int m_Disp;

			public int m_TimeAuto;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
			public ALARA_ITEM[] m_alarms;
			
			public int m_CNSec;
			public int m_CNValue;
			public double m_BatteryValue;
			public int m_LCMTest;
			public int m_BacklightTest;
			public int m_ButtonTest;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public Byte[] m_FWVersion;
			int m_FlashSize;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
			public Byte[] m_ModelName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
			public Byte[] m_PCBA_SerialNumber;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
			public Byte[] m_CourseVersion;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
			public Byte[] m_ShipmentSerialNumber;
			public int m_BuzzerTest;
			public int m_DateFormat;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		[Serializable()]
		public struct ALARA_ITEM
		{
			public UInt16 m_alarm;
			public Byte m_hour;
			public Byte m_min;

		}


		public GET_FLASH_RESPONSE receiverPacket;
		public FileStream readStream;
		public BinaryReader binaryReader;
		/// <summary>
		/// Manual reset: it stays set until Reset, so each request resets it before writing, or an
		/// earlier reply would end the wait at once.
		/// </summary>
		public EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
		public SETTING_DATA settingData = new SETTING_DATA();
		/// <summary>
		/// Cleared when a long job starts and set only when it completes; an early return or caught
		/// exception leaves it false.
		/// </summary>
		public bool flashReadWriteStatus = false;
		public static bool DFU_Mode = false;

		private Sniffer main;
		public SpiFlash(Sniffer data)
		{
			main = data;
		}

		/// <summary>
		/// Sends one write packet of up to 32 bytes taken from writeData at index and does not wait
		/// for a reply. False means the length was too large, or building or sending the report
		/// threw. With length 0 only the address goes out.
		/// </summary>
		private bool WritePacket(UInt32 address, byte[] writeData, UInt32 index, UInt32 length)
		{
			if (length > PACKET_M_DATA_SIZE)
			{
				return false;
			}
			try
			{
				GET_FLASH_REQUEST packet = new GET_FLASH_REQUEST();
				UInt32 checksum = 0;
				packet.Report_id = 0;
				packet.m_command = SpiFlash.FLASH_COMMAND_WRITE;
				packet.m_address = address;
				packet.m_checksum = 0;
				packet.m_length = length;
				packet.m_data = new byte[PACKET_M_DATA_SIZE];
				Array.Copy(writeData, index, packet.m_data, 0, length);
				byte[] buf = Sniffer.RawSerialize(packet);

				// m_checksum is still 0 here, so the sum covers everything else. buf[9], the first
				// byte of m_checksum, then makes all 65 bytes sum to 0xFF modulo 256. Example: a
				// sum of 0x1234 gives buf[9] = 0xCB, and 0x34 + 0xCB = 0xFF.
				for (int i = 0; i < buf.Length; ++i)
				{
					checksum += buf[i];
				}
				buf[9] = (byte)(0xff - checksum);

				UsbLibrary.HIDDevice.m_oFile.Write(buf, 0, UsbLibrary.HIDDevice.m_nOutputReportLength);
			}
			catch (Exception ex)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Stops at the first failed packet. Example: length 70 sends 32, 32 and 6 bytes at
		/// startAddress, +32 and +64; length 0 sends nothing and returns true.
		/// </summary>
		private bool WriteFlashData(UInt32 startAddress, byte[] writeData, UInt32 length)
		{
			UInt32 writeLength;
			for (UInt32 index = 0; index < length; index += PACKET_M_DATA_SIZE)
			{
				writeLength = length - index;
				if (writeLength < PACKET_M_DATA_SIZE)
				{
					if (!WritePacket(startAddress + index, writeData, index, writeLength))
					{
						return false;
					}
				}
				else
				{
					if (!WritePacket(startAddress + index, writeData, index, PACKET_M_DATA_SIZE))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Waits up to 1 second for the receive side to set waitHandle, and gives false without a
		/// reply. The copy uses the length from the reply, not the requested length, so data must
		/// have room for it at index.
		/// </summary>
		private bool ReadPacket(UInt32 address, ref byte[] data, UInt32 index, UInt32 length)
		{
			if (length > PACKET_M_DATA_SIZE)
			{
				return false;
			}
			try
			{
				byte[] buf = Sniffer.RawSerialize(new GET_FLASH_REQUEST
				{
					Report_id = 0,
					m_command = SpiFlash.FLASH_COMMAND_READ,
					m_address = address,
					m_checksum = 0,
					m_length = length
				});

				UInt32 checksum = 0;
				for (int i = 0; i < buf.Length; ++i)
				{
					checksum += buf[i];
				}
				buf[9] = (byte)(0xff - checksum); //command execute 
				waitHandle.Reset();
				UsbLibrary.HIDDevice.m_oFile.Write(buf, 0, UsbLibrary.HIDDevice.m_nOutputReportLength);

				if (waitHandle.WaitOne(1000, false) && (receiverPacket.m_command == SpiFlash.FLASH_COMMAND_READ))
				{
					Array.Copy(receiverPacket.m_data, 0, data, index, receiverPacket.m_length);
				}
				else
				{
					//error
					return false;
				}
			}
			catch (Exception ex)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// readData is allocated up front and handed back even on failure, partly filled. For the
		/// 168-byte settings block this makes five 32-byte reads and one of 8.
		/// </summary>
		private bool ReadFlashData(UInt32 startAddress, out byte[] readData, UInt32 length)
		{
			UInt32 readLength;
			readData = new byte[length];
			for (UInt32 index = 0; index < length; index += PACKET_M_DATA_SIZE)
			{
				readLength = length - index;
				if (readLength < PACKET_M_DATA_SIZE)
				{
					if (!ReadPacket(startAddress + index, ref readData, index, readLength))
					{
						return false;
					}
				}
				else
				{
					if (!ReadPacket(startAddress + index,ref readData, index, PACKET_M_DATA_SIZE))
					{
						return false;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Writes marked-point records as Shift-JIS CSV lines to the file from saveFileDialog1,
		/// overwriting it. Records sit every 256 bytes from MARK_POINT_START_ADDRESS, up to 5000 of
		/// them; the first byte of each gives the length of the text after it.
		/// </summary>
		public void DumpMarkedPoint()
		{
			flashReadWriteStatus = false;
			byte[] buf = new byte[256];
			Encoding enc = Encoding.GetEncoding("shift-jis");
			using (StreamWriter writer = new StreamWriter(main.saveFileDialog1.FileName, false, enc))
			{
				//Header
				writer.Write("GCID,Golf Course name,CID,Course name,Hole No,Date,time,Shot (s) or Putt (p),Additional No,Longitude,Latitude\r\n");

				// A negative value carries the total, 5000 records, before the per-record indexes,
				// as the write jobs do with byte counts.
				main.backgroundWorker1.ReportProgress(-5000);
				for (int index=0;index<5000;index++)
				{
					UInt32 address = MARK_POINT_START_ADDRESS + (UInt32)(index * 256);
					// On a failed read the export stops with the status false; lines already
					// written stay in the file, which the using block closes.
					if (!ReadPacket(address, ref buf, 0, PACKET_M_DATA_SIZE))
					{
						return;
					}
					if (buf[0] == 0xFF)
					{
						break;
					}
					// Up to 0x1F, the record and its length byte fit in the 32 bytes already read.
					// Example: length 0x50 gives j = 81; loop 32 reads 32 bytes into buf[32..63],
					// loop 64 reads 17 into buf[64..80], and loop 96 stops. The largest length
					// reaching here, 0xFE, needs 255 bytes, inside the 256-byte buffer.
					if(buf[0]>0x1f)
					{
						UInt32 loop,j,readLength;
						for (j = buf[0] + 1u, loop = PACKET_M_DATA_SIZE; loop < j; loop = loop + PACKET_M_DATA_SIZE)
						{
							if ((j - loop) < PACKET_M_DATA_SIZE)
							{
								readLength = j - loop;
							}
							else
							{
								readLength = PACKET_M_DATA_SIZE;
							}
							if (!ReadPacket(address + loop, ref buf, loop, readLength))
							{
								return;
							}
						}
					}
					
					// Only buf[1..buf[0]] is decoded, so leftovers in buf from a longer earlier
					// record are ignored.
					writer.Write(enc.GetString(buf, 1, buf[0]) + "\r\n");

					main.backgroundWorker1.ReportProgress(index);
				}
				flashReadWriteStatus = true;
			}
		}
		/// <summary>
		/// Uploads the whole file from openFileDialog1 to flash from FLASH_ADDRESS_GOLF_START in
		/// 32-byte packets, reporting the byte offset after each. Example: a 100-byte file goes out
		/// as 32, 32, 32 and 4 bytes at offsets 0, 32, 64 and 96. The finally block closes the file
		/// on the early returns too.
		/// </summary>
		public void UpdateGolfCourse()
		{
			flashReadWriteStatus = false;
			try
			{
				readStream = new FileStream(main.openFileDialog1.FileName, FileMode.Open);
				binaryReader = new BinaryReader(readStream);
				UInt32 golfSize = (UInt32)binaryReader.BaseStream.Length;

				main.backgroundWorker1.ReportProgress(-(int)golfSize);
				byte[] writeData = binaryReader.ReadBytes((int)golfSize);
				{
					UInt32 startAddress = FLASH_ADDRESS_GOLF_START;
					UInt32 writeLength;
					for (UInt32 firstAddress = 0; firstAddress < golfSize; firstAddress += PACKET_M_DATA_SIZE)
					{
						writeLength = golfSize - firstAddress;
						if (writeLength < PACKET_M_DATA_SIZE)
						{
							if (!WritePacket(startAddress + firstAddress, writeData, firstAddress, writeLength))
							{
								return;
							}
						}
						else
						{
							if (!WritePacket(startAddress + firstAddress, writeData, firstAddress, PACKET_M_DATA_SIZE))
							{
								return;
							}
						}
						main.backgroundWorker1.ReportProgress((int)firstAddress);
					}

				}

				flashReadWriteStatus = true;
				main.backgroundWorker1.ReportProgress((int)golfSize);
			}
			catch (EndOfStreamException ex)
			{
				MessageBox.Show(string.Format("Error writing the data.\n{0}", ex.GetType().Name));
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}
			finally
			{
				if (binaryReader != null) binaryReader.Close();
				if (readStream != null) readStream.Close();
			}
		}
		/// <summary>
		/// Verification runs even if the write stopped early. The status left afterwards is
		/// verifyFirmware's, since it clears the flag when it starts.
		/// </summary>
		public void updateFirmware()
		{
			writeFirmware();
			verifyFirmware();
		}
		public void writeFirmware()
		{
			flashReadWriteStatus = false;
			try
			{
				readStream = new FileStream(main.openFileDialog1.FileName, FileMode.Open);
				binaryReader = new BinaryReader(readStream);
				UInt32 filesz = (UInt32)binaryReader.BaseStream.Length;

				main.backgroundWorker1.ReportProgress(-(int)filesz);
				byte[] writeData = binaryReader.ReadBytes((int)filesz);
				UInt32 currentAddress = FLASH_ADDRESS_FIRMWARE;

				// ファイルのチェック
				if (((BitConverter.ToInt32(writeData, 0x00) & 0x2FFE0000) != 0x20000000) || (filesz > 0x0003C000)) {
					MessageBox.Show(@"選択したファイルが正しくありません");
					return;
				}

				// update完了ステータス上書き
				byte[] buf = new byte[65];
				// Length 0 copies nothing from buf, so only the command and this address reach the
				// device, before any firmware data.
				if (!WritePacket(0x000BC000, buf, 0, 0))
				{
					return;
				}

				UInt32 writeLength;
				for (UInt32 firstAddress = 0; firstAddress < filesz; firstAddress += PACKET_M_DATA_SIZE)
				{
					writeLength = filesz - firstAddress;
					if (writeLength < PACKET_M_DATA_SIZE)
					{
						if (!WritePacket(currentAddress + firstAddress, writeData, firstAddress, writeLength))
						{
							return;
						}
					}
					else
					{
						if (!WritePacket(currentAddress + firstAddress, writeData, firstAddress, PACKET_M_DATA_SIZE))
						{
							return;
						}
					}
					main.backgroundWorker1.ReportProgress((int)firstAddress);
				}
				flashReadWriteStatus = true;
				main.backgroundWorker1.ReportProgress((int)filesz);
			}
			catch (EndOfStreamException ex)
			{
				MessageBox.Show(string.Format("Error writing the data.\n{0}", ex.GetType().Name));
				return;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString());
				return;
			}
			finally
			{
				if (binaryReader != null) binaryReader.Close();
				if (readStream != null) readStream.Close();
			}
		}
		/// <summary>
		/// Reads the firmware area back and compares it with the file from openFileDialog1,
		/// stopping at the first mismatch with a console message. check_sum adds every byte read as
		/// a uint. Only after every byte matches, and when DFU_Mode is false, is a 16-byte record
		/// written to 0x000BCFF0; in DFU_Mode the final progress report is skipped too.
		/// </summary>
		public void verifyFirmware()
		{
			flashReadWriteStatus = false;
			byte[] buf = new byte[16];
			uint check_sum = 0;
			try
			{
				readStream = new FileStream(main.openFileDialog1.FileName, FileMode.Open);
				binaryReader = new BinaryReader(readStream);
				UInt32 filesz = (UInt32)binaryReader.BaseStream.Length;

				main.backgroundWorker1.ReportProgress(-(int)filesz);
				byte[] writeData = binaryReader.ReadBytes((int)filesz);
				UInt32 currentAddress = FLASH_ADDRESS_FIRMWARE;

				UInt32 readLength;
				// One 32-byte buffer is reused for every packet; for the last, shorter packet only
				// the first readLength bytes are compared.
				byte[] readData = new byte[PACKET_M_DATA_SIZE];
				for (UInt32 firstAddress = 0; firstAddress < filesz; firstAddress += PACKET_M_DATA_SIZE)
				{
					readLength = filesz - firstAddress;
					if (readLength < PACKET_M_DATA_SIZE)
					{
						if (!ReadPacket(currentAddress + firstAddress, ref readData, 0, readLength))
						{
							return;
						}

						for (UInt32 i = 0; i < readLength; ++i)
						{
							check_sum += readData[i];

							if (readData[i] != writeData[firstAddress + i])
							{
								System.Console.WriteLine("verify fail flash[0x" + (FLASH_ADDRESS_FIRMWARE + firstAddress + i).ToString("X8") + "] " + readData[i] + "!= " + writeData[firstAddress + i]);
								return;
							}
						}
					}
					else
					{
						if (!ReadPacket(currentAddress + firstAddress, ref readData, 0, PACKET_M_DATA_SIZE))
						{
							return;
						}
						for (UInt32 i = 0; i < PACKET_M_DATA_SIZE; ++i)
						{
							check_sum += readData[i];

							if (readData[i] != writeData[firstAddress + i])
							{
								System.Console.WriteLine("verify fail flash[0x" + (FLASH_ADDRESS_FIRMWARE + firstAddress + i).ToString("X8") + "] " + readData[i] + "!= " + writeData[firstAddress + i]);
								return;
							}
						}
					}
					main.backgroundWorker1.ReportProgress((int)firstAddress);
				}
				if (!DFU_Mode) {
					// フラッシュ更新完了ステータス
					Array.Copy(BitConverter.GetBytes(0xAAFF1155), 0, buf, 0, 4);	// 固定値
					Array.Copy(BitConverter.GetBytes(check_sum), 0, buf, 4, 4);		// サムチェック
					Array.Copy(BitConverter.GetBytes(filesz), 0, buf, 8, 4);		// ファイル長
					Array.Copy(BitConverter.GetBytes(0xFFFFFFFF), 0, buf, 12, 4);		// (空き)
					if (!WritePacket(0x000BCFF0, buf, 0, 16))         // ハードコード、更新完了フラグのアドレス
					{
						return;
					}
					main.backgroundWorker1.ReportProgress((int)filesz);
				}
				flashReadWriteStatus = true;
			}
			catch (EndOfStreamException ex)
			{
				MessageBox.Show(string.Format("Error writing the data.\n{0}", ex.GetType().Name));
				return;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
				return;
			}
			finally
			{
				if (binaryReader != null) binaryReader.Close();
				if (readStream != null) readStream.Close();
			}
		}
		/// <summary>
		/// Joins the first six ASCII bytes of the file as three slash-separated pairs, so bytes
		/// "123456" give "12/34/56", and parses that with the current culture's rules. Any failure,
		/// such as a missing or short file or an unparsable string, returns new DateTime(), that is
		/// DateTime.MinValue.
		/// </summary>
		public DateTime GetCourseDate(string FileName)
		{
			try
			{
				readStream = new FileStream(FileName, FileMode.Open);
				binaryReader = new BinaryReader(readStream);
				byte[] MyBytes = binaryReader.ReadBytes(6);
				String date_Time = Encoding.ASCII.GetString(MyBytes, 0, 2) + "/";
				date_Time = date_Time + Encoding.ASCII.GetString(MyBytes, 2, 2) + "/";
				date_Time = date_Time + Encoding.ASCII.GetString(MyBytes, 4, 2);
				return DateTime.Parse(date_Time);
			}
			catch
			{
				return new DateTime();
			}
			finally
			{
				if (binaryReader != null) binaryReader.Close();
				if (readStream != null) readStream.Close();
			}
		}
		/// <summary>
		/// Reads the 168-byte block from FLASH_ADDRESS_SETTING and overlays it onto SETTING_DATA
		/// through a pinned pointer. If any packet fails, settingData keeps its old value and
		/// nothing is shown.
		/// </summary>
		public void readSetting()
		{
			byte[] data;
			UInt32 length = (uint)Marshal.SizeOf(settingData);
			if (ReadFlashData(FLASH_ADDRESS_SETTING, out data,length))
			{
				try
				{
					GCHandle gcHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
					settingData = (SETTING_DATA)Marshal.PtrToStructure(
						gcHandle.AddrOfPinnedObject(), typeof(SETTING_DATA));
					gcHandle.Free();
				}
				catch (InvalidOperationException ex)
				{
					MessageBox.Show(ex.Message);

				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message);

				}
			}
		}

		/// <summary>
		/// Writes settingData back in the same packed layout, 32 bytes per packet; true means every
		/// packet was sent, with no read-back of the flash.
		/// </summary>
		public bool  saveSetting()
		{

			byte[] writeData = Sniffer.RawSerialize(settingData);
			UInt32 length = (uint)Marshal.SizeOf(settingData);
			if (!WriteFlashData(FLASH_ADDRESS_SETTING, writeData, length))
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Returns the reply's 4 ASCII bytes. No reply within one second, a different command or
		/// any length but 4 gives String.Empty.
		/// </summary>
		public string GetFirmwareVersion()
		{
			byte[] buf = Sniffer.RawSerialize(new GET_FLASH_REQUEST
			{
				Report_id = 0,
				m_command = SpiFlash.USB_COMMAND_GET_FIRMWARE_VERSION,
				m_address = 0,
				m_checksum = 0,
				m_length = 0
			});
			buf[9] = (byte)(0xff - buf.Sum(b => b));
			// Clearing m_command first keeps a reply left from an earlier request from passing the
			// command check below.
			receiverPacket.m_command = 0;
			waitHandle.Reset();

			UsbLibrary.HIDDevice.m_oFile.Write(buf, 0, UsbLibrary.HIDDevice.m_nOutputReportLength);

			if (waitHandle.WaitOne(1000, false))
			{
				if ((receiverPacket.m_command == SpiFlash.USB_COMMAND_GET_FIRMWARE_VERSION)
					&&(receiverPacket.m_length==4))
				{
					return Encoding.ASCII.GetString(receiverPacket.m_data, 0, (int)receiverPacket.m_length);
				}
			}
			return String.Empty;
		}

		/// <summary>
		/// Same exchange as GetFirmwareVersion, but it accepts up to 10 bytes and cuts at the first
		/// NUL, so a reply "AB\0\0" gives "AB".
		/// </summary>
		public string GetModelName()
		{
			byte[] buf = Sniffer.RawSerialize(new GET_FLASH_REQUEST
			{
				Report_id = 0,
				m_command = SpiFlash.USB_COMMAND_GET_MODEL_NAME,
				m_address = 0,
				m_checksum = 0,
				m_length = 0
			});
			buf[9] = (byte)(0xff - buf.Sum(b => b));
			receiverPacket.m_command = 0;
			waitHandle.Reset();

			UsbLibrary.HIDDevice.m_oFile.Write(buf, 0, UsbLibrary.HIDDevice.m_nOutputReportLength);

			if (waitHandle.WaitOne(1000, false))
			{
				if ((receiverPacket.m_command == SpiFlash.USB_COMMAND_GET_MODEL_NAME) && (receiverPacket.m_length <= 10))
				{
					return Encoding.ASCII.GetString(receiverPacket.m_data, 0, (int)receiverPacket.m_length).Split('\0')[0];
				}
			}
			return String.Empty;
		}
		/// <summary>
		/// Sends the reset command and returns at once, without waiting for a reply; a failed write
		/// throws to the caller, as there is no try block.
		/// </summary>
		public void ResetDevice()
		{
			byte[] buf = Sniffer.RawSerialize(new GET_FLASH_REQUEST
			{
				Report_id = 0,
				m_command = SpiFlash.USB_COMMAND_DEVICE_RESET,
				m_address = 0,
				m_checksum = 0,
				m_length = 0
			});
			buf[9] = (byte)(0xff - buf.Sum(b => b));
			receiverPacket.m_command = 0;
			waitHandle.Reset();
			UsbLibrary.HIDDevice.m_oFile.Write(buf, 0, UsbLibrary.HIDDevice.m_nOutputReportLength);
		}
		
		
	}
}
