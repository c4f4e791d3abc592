/*
 * Each test launches a Python script that plays the watch over a device path taken from app
 * settings, backed by a temporary image file. It then drives the Sniffer's spiFlash methods
 * directly and checks their effect by reading or seeding that image through ReadImage and
 * WriteImage. Dispose stops the script before deleting the image.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using CourseMate;
using Xunit;

namespace CourseMate.Tests
{
	/// <summary>
	/// Each test starts the stand-in watch on a new erased image and creates the Sniffer as
	/// Program does.
	/// </summary>
	public class SnifferTests : IDisposable
	{
		private Process m_oWatch;
		private string m_sImage = Path.GetTempFileName();
		private Sniffer sniffer;

		public SnifferTests()
		{
			string device = ConfigurationManager.AppSettings["WatchDevice"];
			// The path from GetTempFileName already exists as an empty file; deleting it and the
			// device path leaves creating both to the script.
			File.Delete(m_sImage);
			File.Delete(device);
			m_oWatch = Process.Start(new ProcessStartInfo("python3", string.Join(" ", StandIn(), m_sImage, "GW-100", "1.02", device))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true
			});
			// Draining the redirected output keeps the script from blocking on a full pipe.
			m_oWatch.BeginOutputReadLine();
			// Polls up to 100 times at 50 ms, about 5 s, for the device to appear, because the
			// Sniffer constructor already talks to it: labelDevice is checked right after
			// construction.
			for (int i = 0; i < 100 && !File.Exists(device); i++)
			{
				Thread.Sleep(50);
			}
			sniffer = new Sniffer();
		}

		public void Dispose()
		{
			m_oWatch.Kill();
			// Waiting for exit makes sure the process is gone before the image file is deleted.
			m_oWatch.WaitForExit();
			sniffer.Dispose();
			File.Delete(m_sImage);
		}

		private static string StandIn([CallerFilePath] string source = "")
		{
			// Two directory steps climb from this source file to the repository root, so
			// ".../repo/tests/SnifferTests.cs" becomes ".../repo/stubs/watch.py".
			return Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(source)), "stubs", "watch.py");
		}

		/// <summary>
		/// Writes get no reply, so a request that does comes first: the stand-in answers it only
		/// once every earlier write is in the image.
		/// </summary>
		private byte[] ReadImage(long address, int count)
		{
			sniffer.spiFlash.GetFirmwareVersion();
			// FileShare.ReadWrite lets this open succeed while the watch process may still hold
			// the image open.
			using (FileStream image = new FileStream(m_sImage, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				byte[] data = new byte[count];
				image.Seek(address, SeekOrigin.Begin);
				image.Read(data, 0, count);
				return data;
			}
		}

		private void WriteImage(long address, byte[] data)
		{
			using (FileStream image = new FileStream(m_sImage, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
			{
				image.Seek(address, SeekOrigin.Begin);
				image.Write(data, 0, data.Length);
			}
		}

		private string TempFile(byte[] data)
		{
			string path = Path.GetTempFileName();
			File.WriteAllBytes(path, data);
			return path;
		}

		[Fact]
		public void StartShowsModelNameAndFirmwareVersion()
		{
			Assert.Equal("GW-100 1.02", sniffer.labelDevice.Text);
		}

		[Fact]
		public void CourseDataLandsAtGolfStartAndShowsItsDate()
		{
			// A non-Gregorian-default culture checks that parsing "240315" as 2024-03-15 does not
			// depend on the current culture.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("ja-JP");
			byte[] course = Encoding.ASCII.GetBytes("240315").Concat(Enumerable.Range(0, 100).Select(i => (byte)i)).ToArray();
			sniffer.openFileDialog1.FileName = TempFile(course);

			Assert.Equal(new DateTime(2024, 3, 15), sniffer.spiFlash.GetCourseDate(sniffer.openFileDialog1.FileName));
			// A file without a parsable six-digit date yields default(DateTime) instead of
			// throwing.
			Assert.Equal(default(DateTime), sniffer.spiFlash.GetCourseDate(TempFile(Encoding.ASCII.GetBytes("course"))));
			sniffer.spiFlash.UpdateGolfCourse();
			Assert.True(sniffer.spiFlash.flashReadWriteStatus);
			// The whole file, date prefix included, is expected byte for byte at the golf start
			// address.
			Assert.Equal(course, ReadImage(SpiFlash.FLASH_ADDRESS_GOLF_START, course.Length));
		}

		private byte[] Firmware()
		{
			byte[] firmware = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
			// The first four bytes are overwritten little-endian with 0x20001000; the rest stay
			// i*7 truncated to a byte.
			BitConverter.GetBytes(0x20001000).CopyTo(firmware, 0);
			sniffer.openFileDialog1.FileName = TempFile(firmware);
			return firmware;
		}

		[Fact]
		public void FirmwareIsWrittenVerifiedAndRecorded()
		{
			byte[] firmware = Firmware();
			sniffer.spiFlash.updateFirmware();

			Assert.True(sniffer.spiFlash.flashReadWriteStatus);
			Assert.Equal(firmware, ReadImage(SpiFlash.FLASH_ADDRESS_FIRMWARE, firmware.Length));
			// A 16-byte record follows a successful write: magic value, byte sum, length (5000
			// here), then a word left at 0xFFFFFFFF.
			byte[] record = ReadImage(0x000BCFF0, 16);
			Assert.Equal(0xAAFF1155u, BitConverter.ToUInt32(record, 0));
			Assert.Equal((uint)firmware.Sum(b => b), BitConverter.ToUInt32(record, 4));
			Assert.Equal((uint)firmware.Length, BitConverter.ToUInt32(record, 8));
			Assert.Equal(0xFFFFFFFFu, BitConverter.ToUInt32(record, 12));
		}

		[Fact]
		public void FirmwareVerifyFailsOnADifferingByteAndWritesNoRecord()
		{
			byte[] firmware = Firmware();
			byte[] flash = (byte[])firmware.Clone();
			// Flipping the low bit of one byte makes exactly one position differ.
			flash[4321] ^= 1;
			WriteImage(SpiFlash.FLASH_ADDRESS_FIRMWARE, flash);
			sniffer.spiFlash.verifyFirmware();

			Assert.False(sniffer.spiFlash.flashReadWriteStatus);
			// A failed verify leaves the record area erased, all 0xFF.
			Assert.All(ReadImage(0x000BCFF0, 16), b => Assert.Equal(0xFF, b));
		}

		[Fact]
		public void MarkedPointsAreExportedAsShiftJisCsv()
		{
			Encoding shiftJis = Encoding.GetEncoding("shift-jis");
			string[] points = { "1001,Sunny Hills,1,OUT,3,2024/03/15,10:21:05,s,1,139.7670,35.6812", "1002,富士山ゴルフ,2,IN,7,2024/03/16,09:00:00,p,2,138.7274,35.3606" };
			for (int i = 0; i < points.Length; i++)
			{
				byte[] text = shiftJis.GetBytes(points[i]);
				// Each point takes a 256-byte slot holding a length byte then Shift-JIS text, so
				// the second slot starts at offset 256.
				WriteImage(SpiFlash.MARK_POINT_START_ADDRESS + i * 256, new[] { (byte)text.Length }.Concat(text).ToArray());
			}
			sniffer.saveFileDialog1.FileName = Path.GetTempFileName();
			sniffer.spiFlash.DumpMarkedPoint();

			Assert.True(sniffer.spiFlash.flashReadWriteStatus);
			string[] lines = File.ReadAllLines(sniffer.saveFileDialog1.FileName, shiftJis);
			Assert.StartsWith("GCID,", lines[0]);
			Assert.Equal(points, lines.Skip(1));

			// A watch that stops answering ends the dump as failed.
			Process.Start("kill", "-STOP " + m_oWatch.Id).WaitForExit();
			// A background thread keeps a hung dump from holding the test process open, and the 10
			// s Join bounds the wait.
			Thread dump = new Thread(sniffer.spiFlash.DumpMarkedPoint) { IsBackground = true };
			dump.Start();
			Assert.True(dump.Join(10000));
			Assert.False(sniffer.spiFlash.flashReadWriteStatus);
		}

		[Fact]
		public void SettingsAreReadChangedAndSavedBack()
		{
			byte[] block = Enumerable.Range(0, 168).Select(i => (byte)i).ToArray();
			WriteImage(SpiFlash.FLASH_ADDRESS_SETTING, block);
			sniffer.spiFlash.readSetting();
			// Language is read as an Int32 at offset 4, so here bytes 4..7 give 0x07060504.
			Assert.Equal(BitConverter.ToInt32(block, 4), sniffer.spiFlash.settingData.m_Language);

			sniffer.spiFlash.settingData.m_Language = 42;
			sniffer.spiFlash.settingData.m_TimeZoneOffset = 9.5;
			Assert.True(sniffer.spiFlash.saveSetting());
			BitConverter.GetBytes(42).CopyTo(block, 4);
			BitConverter.GetBytes(9.5).CopyTo(block, 28);
			// Only the two changed fields may differ; every other byte of the 168 must be written
			// back unchanged.
			Assert.Equal(block, ReadImage(SpiFlash.FLASH_ADDRESS_SETTING, 168));
			// A fresh SETTING_DATA ensures the reread value comes from flash and not from memory.
			sniffer.spiFlash.settingData = new SpiFlash.SETTING_DATA();
			sniffer.spiFlash.readSetting();
			Assert.Equal(9.5, sniffer.spiFlash.settingData.m_TimeZoneOffset);
		}
	}
}
