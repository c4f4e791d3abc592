using Microsoft.Win32.SafeHandles;

namespace UsbLibrary
{
	/// <summary>
	/// Callback signatures for received and sent HID data events.
	/// </summary>
	public delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);
	public delegate void DataSendEventHandler(object sender, DataSendEventArgs args);
}
