/*
 * Opens the watch named in configuration and turns each incoming report into
 * spiFlash.receiverPacket before setting spiFlash.waitHandle. The buttons choose a file, then run
 * a SpiFlash job as an Action on backgroundWorker1. The worker's progress reports set either the
 * bar's maximum or its value, and on completion the label shows flashReadWriteStatus. Settings are
 * read and written by reflection over the SETTING_DATA fields.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CourseMate
{
	/// <summary>
	/// The main window. It opens the watch named by the WatchDevice setting, hands each input
	/// report to spiFlash, and runs the long jobs in backgroundWorker1.
	/// </summary>
	public partial class Sniffer : Form
	{
		public SpiFlash spiFlash;

		public Sniffer()
		{
			InitializeComponent();
			spiFlash = new SpiFlash(this);
			// An IOException from opening or querying the device sets the label to "No watch
			// connected"; any other exception is not caught here.
			try
			{
				UsbLibrary.HIDDevice device = new UsbLibrary.HIDDevice(ConfigurationManager.AppSettings["WatchDevice"]);
				// Reports from the device reach receiverPacket through this handler, so it is
				// attached before the queries on the next line.
				device.DataRecieved += new UsbLibrary.DataRecievedEventHandler(device_DataRecieved);
				labelDevice.Text = spiFlash.GetModelName() + " " + spiFlash.GetFirmwareVersion();
			}
			catch (IOException)
			{
				labelDevice.Text = "No watch connected";
			}
		}

		/// <summary>
		/// The Pack = 1 byte image of a struct; arrays left unset come out as zeros.
		/// </summary>
		public static byte[] RawSerialize(object anything)
		{
			// The buffer is sized by the marshalled layout, not by the managed object's size.
			byte[] rawData = new byte[Marshal.SizeOf(anything)];
			GCHandle handle = GCHandle.Alloc(rawData, GCHandleType.Pinned);
			// false is passed because the buffer is new and holds no old structure to free.
			Marshal.StructureToPtr(anything, handle.AddrOfPinnedObject(), false);
			handle.Free();
			return rawData;
		}

		private void device_DataRecieved(object sender, UsbLibrary.DataRecievedEventArgs args)
		{
			// Pinning gives PtrToStructure a fixed address to read the raw report from.
			GCHandle handle = GCHandle.Alloc(args.data, GCHandleType.Pinned);
			spiFlash.receiverPacket = (SpiFlash.GET_FLASH_RESPONSE)Marshal.PtrToStructure(
				handle.AddrOfPinnedObject(), typeof(SpiFlash.GET_FLASH_RESPONSE));
			handle.Free();
			// The handle is set only after receiverPacket is fully written.
			spiFlash.waitHandle.Set();
		}

		private void buttonCourse_Click(object sender, EventArgs e)
		{
			if (openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				labelDate.Text = spiFlash.GetCourseDate(openFileDialog1.FileName).ToShortDateString();
				// The date label is set on the UI thread before the job starts; RunWorkerAsync
				// throws InvalidOperationException if a job is still running.
				backgroundWorker1.RunWorkerAsync(new Action(spiFlash.UpdateGolfCourse));
			}
		}

		private void buttonFirmware_Click(object sender, EventArgs e)
		{
			if (openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				backgroundWorker1.RunWorkerAsync(new Action(spiFlash.updateFirmware));
			}
		}

		private void buttonMarkedPoint_Click(object sender, EventArgs e)
		{
			if (saveFileDialog1.ShowDialog() == DialogResult.OK)
			{
				backgroundWorker1.RunWorkerAsync(new Action(spiFlash.DumpMarkedPoint));
			}
		}

		private void buttonReset_Click(object sender, EventArgs e)
		{
			spiFlash.ResetDevice();
		}

		/// <summary>
		/// Shows settingData's public number fields; the arrays and the private field are not shown.
		/// </summary>
		private void buttonRead_Click(object sender, EventArgs e)
		{
			spiFlash.readSetting();
			dataGridView1.Rows.Clear();
			foreach (FieldInfo field in typeof(SpiFlash.SETTING_DATA).GetFields())
			{
				if (!field.FieldType.IsArray)
				{
					dataGridView1.Rows.Add(field.Name, field.GetValue(spiFlash.settingData));
				}
			}
		}

		private void buttonSave_Click(object sender, EventArgs e)
		{
			// Every field is set on this single boxed object, which is then cast back once at the
			// end.
			object setting = spiFlash.settingData;
			foreach (DataGridViewRow row in dataGridView1.Rows)
			{
				FieldInfo field = typeof(SpiFlash.SETTING_DATA).GetField((string)row.Cells[0].Value);
				// Cell text such as "12" becomes the field's type, for example int 12; text that
				// cannot be converted throws.
				field.SetValue(setting, Convert.ChangeType(row.Cells[1].Value, field.FieldType));
			}
			spiFlash.settingData = (SpiFlash.SETTING_DATA)setting;
			labelStatus.Text = spiFlash.saveSetting() ? "Saved" : "Failed";
		}

		/// <summary>
		/// The job runs off the UI thread, so it reports through ReportProgress rather than
		/// touching controls.
		/// </summary>
		private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
			((Action)e.Argument)();
		}

		/// <summary>
		/// A negative value is the job's total, any other value its position.
		/// </summary>
		private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// For example, ReportProgress(-512) sets Maximum to 512, and a later
			// ReportProgress(100) moves the bar to 100.
			if (e.ProgressPercentage < 0)
			{
				progressBar1.Maximum = -e.ProgressPercentage;
			}
			else
			{
				progressBar1.Value = e.ProgressPercentage;
			}
		}

		private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// This runs on the UI thread after the job, and reads the flag that the job leaves.
			labelStatus.Text = spiFlash.flashReadWriteStatus ? "Done" : "Failed";
		}
	}
}
