/*
 * Opens a device path for shared reading and writing, exposes the stream statically for senders,
 * and runs a background thread that turns incoming bytes into whole input reports.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace UsbLibrary
{
	public delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);
	public delegate void DataSendEventHandler(object sender, DataSendEventArgs args);

	public class DataRecievedEventArgs : EventArgs
	{
		public readonly byte[] data;
		public DataRecievedEventArgs(byte[] data)
		{
			this.data = data;
		}
	}

	public class DataSendEventArgs : EventArgs
	{
		public readonly byte[] data;
		public DataSendEventArgs(byte[] data)
		{
			this.data = data;
		}
	}

	/// <summary>
	/// The watch's device file, opened as an unbuffered read/write stream. A thread of its own
	/// reads whole input reports and raises DataRecieved with each.
	/// </summary>
	public class HIDDevice
	{
		public static FileStream m_oFile;
		public static int m_nOutputReportLength = 65;
		public static int m_nInputReportLength = 65;
		public event DataRecievedEventHandler DataRecieved;

		public HIDDevice(string path)
		{
			// m_oFile is static, so a second instance replaces the stream that senders write to,
			// while each reader thread keeps the stream passed to it.
			m_oFile = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1, false);
			Thread reader = new Thread(ReadReports);
			reader.IsBackground = true;
			reader.Start(m_oFile);
		}

		private void ReadReports(object file)
		{
			FileStream stream = (FileStream)file;
			try
			{
				while (true)
				{
					byte[] report = new byte[m_nInputReportLength];
					// Read may return fewer bytes than asked, so it repeats until the report is
					// full; a return of 0 or an IOException ends the thread quietly.
					for (int n = 0; n < report.Length; )
					{
						int read = stream.Read(report, n, report.Length - n);
						if (read <= 0)
						{
							return;
						}
						n += read;
					}
					if (DataRecieved != null)
					{
						DataRecieved(this, new DataRecievedEventArgs(report));
					}
				}
			}
			catch (IOException)
			{
			}
		}
	}
}
