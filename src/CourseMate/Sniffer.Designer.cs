namespace CourseMate
{
	partial class Sniffer
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.labelDevice = new System.Windows.Forms.Label();
			this.buttonCourse = new System.Windows.Forms.Button();
			this.labelDate = new System.Windows.Forms.Label();
			this.buttonFirmware = new System.Windows.Forms.Button();
			this.buttonMarkedPoint = new System.Windows.Forms.Button();
			this.buttonRead = new System.Windows.Forms.Button();
			this.buttonSave = new System.Windows.Forms.Button();
			this.buttonReset = new System.Windows.Forms.Button();
			this.dataGridView1 = new System.Windows.Forms.DataGridView();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.labelStatus = new System.Windows.Forms.Label();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
			this.SuspendLayout();
			// 
			// labelDevice
			// 
			this.labelDevice.AutoSize = true;
			this.labelDevice.Location = new System.Drawing.Point(12, 12);
			this.labelDevice.Name = "labelDevice";
			// 
			// buttonCourse
			// 
			this.buttonCourse.Location = new System.Drawing.Point(12, 40);
			this.buttonCourse.Name = "buttonCourse";
			this.buttonCourse.Size = new System.Drawing.Size(130, 25);
			this.buttonCourse.Text = "Course data...";
			this.buttonCourse.Click += new System.EventHandler(this.buttonCourse_Click);
			// 
			// labelDate
			// 
			this.labelDate.AutoSize = true;
			this.labelDate.Location = new System.Drawing.Point(12, 70);
			this.labelDate.Name = "labelDate";
			// 
			// buttonFirmware
			// 
			this.buttonFirmware.Location = new System.Drawing.Point(12, 95);
			this.buttonFirmware.Name = "buttonFirmware";
			this.buttonFirmware.Size = new System.Drawing.Size(130, 25);
			this.buttonFirmware.Text = "Firmware...";
			this.buttonFirmware.Click += new System.EventHandler(this.buttonFirmware_Click);
			// 
			// buttonMarkedPoint
			// 
			this.buttonMarkedPoint.Location = new System.Drawing.Point(12, 130);
			this.buttonMarkedPoint.Name = "buttonMarkedPoint";
			this.buttonMarkedPoint.Size = new System.Drawing.Size(130, 25);
			this.buttonMarkedPoint.Text = "Marked points...";
			this.buttonMarkedPoint.Click += new System.EventHandler(this.buttonMarkedPoint_Click);
			// 
			// buttonRead
			// 
			this.buttonRead.Location = new System.Drawing.Point(12, 165);
			this.buttonRead.Name = "buttonRead";
			this.buttonRead.Size = new System.Drawing.Size(130, 25);
			this.buttonRead.Text = "Read settings";
			this.buttonRead.Click += new System.EventHandler(this.buttonRead_Click);
			// 
			// buttonSave
			// 
			this.buttonSave.Location = new System.Drawing.Point(12, 200);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size(130, 25);
			this.buttonSave.Text = "Save settings";
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// buttonReset
			// 
			this.buttonReset.Location = new System.Drawing.Point(12, 235);
			this.buttonReset.Name = "buttonReset";
			this.buttonReset.Size = new System.Drawing.Size(130, 25);
			this.buttonReset.Text = "Reset";
			this.buttonReset.Click += new System.EventHandler(this.buttonReset_Click);
			// 
			// dataGridView1
			// 
			this.dataGridView1.AllowUserToAddRows = false;
			this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.dataGridView1.ColumnCount = 2;
			this.dataGridView1.Columns[0].HeaderText = "Setting";
			this.dataGridView1.Columns[0].ReadOnly = true;
			this.dataGridView1.Columns[1].HeaderText = "Value";
			this.dataGridView1.Location = new System.Drawing.Point(160, 40);
			this.dataGridView1.Name = "dataGridView1";
			this.dataGridView1.Size = new System.Drawing.Size(370, 260);
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(12, 315);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(518, 20);
			// 
			// labelStatus
			// 
			this.labelStatus.AutoSize = true;
			this.labelStatus.Location = new System.Drawing.Point(12, 345);
			this.labelStatus.Name = "labelStatus";
			// 
			// saveFileDialog1
			// 
			this.saveFileDialog1.Filter = "CSV files (*.csv)|*.csv";
			// 
			// backgroundWorker1
			// 
			this.backgroundWorker1.WorkerReportsProgress = true;
			this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
			this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
			this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
			// 
			// Sniffer
			// 
			this.ClientSize = new System.Drawing.Size(544, 375);
			this.Controls.Add(this.labelDevice);
			this.Controls.Add(this.buttonCourse);
			this.Controls.Add(this.labelDate);
			this.Controls.Add(this.buttonFirmware);
			this.Controls.Add(this.buttonMarkedPoint);
			this.Controls.Add(this.buttonRead);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.buttonReset);
			this.Controls.Add(this.dataGridView1);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.labelStatus);
			this.Name = "Sniffer";
			this.Text = "CourseMate";
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		public System.Windows.Forms.Label labelDevice;
		private System.Windows.Forms.Button buttonCourse;
		private System.Windows.Forms.Label labelDate;
		private System.Windows.Forms.Button buttonFirmware;
		private System.Windows.Forms.Button buttonMarkedPoint;
		private System.Windows.Forms.Button buttonRead;
		private System.Windows.Forms.Button buttonSave;
		private System.Windows.Forms.Button buttonReset;
		private System.Windows.Forms.DataGridView dataGridView1;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Label labelStatus;
		public System.Windows.Forms.OpenFileDialog openFileDialog1;
		public System.Windows.Forms.SaveFileDialog saveFileDialog1;
		public System.ComponentModel.BackgroundWorker backgroundWorker1;
	}
}
