namespace Autodesk.Aec.Ifc.Interop.Views
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Threading;
    using Autodesk.Aec.Ifc.Common;
    using Autodesk.Aec.Ifc.Interop.Controls.Helpers;
    using Autodesk.Aec.Ifc.Interop.res;
    using System.Windows.Forms;

    public partial class AecIfcProgressDialog : AecIfcDialogBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        private IProgressReport m_progressReporter;
        private ProgressBar progressBarMain;
        private BackgroundWorker backgroundWorker;
        private Label lblProgressMain;
        private Button btnCancel;
        private Label lblProgressDetail;
        private ProgressBar progressBarDetail;
        private BackgroundWorker backgroundWorkerDetail;
        private string m_acaProjectFolder = string.Empty;
        private const int c_workerPollDelayMs = 100;
        private bool m_mainWorkerRunning = false;
        private Label lblFolderOrFile;
        private Label lblFolderOrFileInfo;
        public event EventHandler ButtonCancelPressed;

        public AecIfcProgressDialog(IProgressReport progressReport)
        {
            m_progressReporter = progressReport;
            m_progressReporter.PropertyChanged += new PropertyChangedEventHandler(OnProgressReporterChanged);
            InitializeComponent();
            InitLocalization();
        }

        public AecIfcProgressDialog(IProgressReport progressReport, string acaProjectFolder)
        {
            m_progressReporter = progressReport;
            m_acaProjectFolder = acaProjectFolder;
            InitializeComponent();
            InitLocalization();
        }

        protected override void InitLocalization()
        {
            this.lblProgressMain.Text = res.AecIfcProgressDialog.lblProgress;
            this.btnCancel.Text = res.AecIfcProgressDialog.btnCancel;
            if (string.IsNullOrEmpty(m_acaProjectFolder))
            {
                this.lblFolderOrFile.Visible = false;
                this.lblFolderOrFileInfo.Visible = false;
            }
            else
            {
                this.lblFolderOrFile.Visible = true;
                this.lblFolderOrFileInfo.Visible = true;
                this.lblFolderOrFileInfo.Text = m_acaProjectFolder;
            }
        }

        public void Start()
        {
            backgroundWorker.RunWorkerAsync(300);
            this.m_mainWorkerRunning = true;
            backgroundWorkerDetail.RunWorkerAsync(c_workerPollDelayMs);
        }

        public void CloseMe()
        {
            try
            {
                Thread thread = new Thread(ThreadProcSafeCloseMe);
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();

            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.WriteLine(x.Message);
            }
        }

        delegate void CloseMeCallBack();

        private void ThreadProcSafeCloseMe()
        {
            try
            {
                if (this.Disposing || this.IsDisposed)
                {
                    return;
                }
                else if (this.InvokeRequired)
                {
                    CloseMeCallBack d = new CloseMeCallBack(ThreadProcSafeCloseMe);
                    this.Invoke(d, new object[] { });
                }
                else
                {
                    this.Close();
                }
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.WriteLine(x.Message);
            }
        }

        /// <summary>
        /// backgroundWorker_DoWork, main worker function, polls the progress reporter and reports the
        /// main progress until it completes or the task is canceled.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                //Get the BackgroundWorker that raised this event.
                BackgroundWorker worker = sender as BackgroundWorker;
                int delay = (int)e.Argument;
                if (delay < 0 || delay > 1000)
                {
                    throw new ArgumentOutOfRangeException("delay", delay, "Delay should be between 0 and 1000 ms");
                }

                int progress = 0;
                string description = string.Empty;
                do
                {
                    Thread.Sleep(delay);
                    if (progress >= c_workerPollDelayMs)
                    {
                        //final condition
                        m_mainWorkerRunning = false;
                        return;
                    }
                    progress = m_progressReporter.GetMainProgressPercent();
                    description = m_progressReporter.GetMainProgressDescription();
                    worker.ReportProgress(progress, description);
                }
                while (!worker.CancellationPending);
                e.Cancel = true;
                worker.ReportProgress(0, res.AecIfcProgressDialog.LABEL_PROCESSING_CANCEL_REQUEST);

                m_mainWorkerRunning = false;
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.WriteLine(x.Message);
            }
        }

        /// <summary>
        /// A handler to update the main progress bar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (this.Disposing || this.IsDisposed)
            {
                return;
            }

            try
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new RefreshFormDelegate(RefreshForm), new object[] { e });
                }
                else
                {
                    progressBarMain.Value = e.ProgressPercentage;
                    lblProgressMain.Text = e.UserState as string;
                }
            }
            catch (ObjectDisposedException ody)
            {
                System.Diagnostics.Trace.WriteLine(ody.Message);
            }
            catch (Exception x)
            {
                AppLogger.LogException(x);
            }
        }

        delegate void RefreshFormDelegate(ProgressChangedEventArgs e);

        private void RefreshForm(ProgressChangedEventArgs e)
        {
            try
            {
                this.progressBarMain.Value = e.ProgressPercentage;
                this.lblProgressMain.Text = e.UserState as string;
            }
            catch (ObjectDisposedException ody)
            {
                System.Diagnostics.Trace.WriteLine(ody.Message);
            }
            catch (Exception x)
            {
                AppLogger.LogException(x);
            }
        }

        //Add another RunWorkerCompleted event to handle the results of execution and finishing the backgroundworker.
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    MessageBox.Show(e.Error.Message, "Test", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.WriteLine(x.Message);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                this.backgroundWorker.CancelAsync();
                this.backgroundWorkerDetail.CancelAsync();
                this.btnCancel.Enabled = false;
                // path up callback to other listeners to process the cancel operation
                if (this.ButtonCancelPressed != null)
                {
                    ButtonCancelPressed(this, new EventArgs());
                }
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.WriteLine(x.Message);
            }
        }

        public void SetMainProgressBar(ProgressBarStyle style)
        {
            if (this.Disposing || this.IsDisposed)
            {
                return;
            }

            try
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new SetMainProgressBarDelegate(SetMainProgressBarDelegated), new object[] { style });
                }
                else
                {
                    this.progressBarMain.Style = style;
                }
            }
            catch (ObjectDisposedException ody)
            {
                System.Diagnostics.Trace.WriteLine(ody.Message);
            }
            catch (Exception x)
            {
                AppLogger.LogException(x);
            }
        }

        delegate void SetMainProgressBarDelegate(ProgressBarStyle style);

        private void SetMainProgressBarDelegated(ProgressBarStyle style)
        {
            try
            {
                this.progressBarMain.Style = style;
            }
            catch (ObjectDisposedException ody)
            {
                System.Diagnostics.Trace.WriteLine(ody.Message);
            }
            catch (Exception x)
            {
                AppLogger.LogException(x);
            }
        }

        public void SetProjectFolder(string acaProjectFolder)
        {
            if (this.Disposing || this.IsDisposed)
            {
                return;
            }

            try
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new SetProjectFolderDelegate(SetProjectFolderDelegated), new object[] { acaProjectFolder });
                }
                else if (string.IsNullOrEmpty(acaProjectFolder))
                {
                    this.lblFolderOrFile.Visible = false;
                    this.lblFolderOrFileInfo.Visible = false;
                }
                else
                {
                    this.InternalSetProjectFolder(acaProjectFolder);
                }
            }
            catch (ObjectDisposedException ody)
            {
                System.Diagnostics.Trace.WriteLine(ody.Message);
            }
            catch (Exception x)
            {
                AppLogger.LogException(x);
            }
        }

        private void InternalSetProjectFolder(string acaProjectFolder)
        {
            m_acaProjectFolder = acaProjectFolder.TrimEnd(System.IO.Path.DirectorySeparatorChar);
            this.lblFolderOrFile.Text = res.AecIfcProgressDialog.LABEL_CREATING_PROJECT_IN;
            this.lblFolderOrFile.Visible = true;
            this.lblFolderOrFileInfo.Visible = false;
            Graphics g = this.CreateGraphics();
            SizeF sz = StringTools.MeasureDisplayString(g, m_acaProjectFolder, lblFolderOrFileInfo.Font);
            if (sz.Width > this.lblFolderOrFileInfo.Width)
            {
                FileInfo fi = new FileInfo(m_acaProjectFolder);
                String folderOnly = fi.DirectoryName;
                String fileOnly = fi.Name;
                sz = StringTools.MeasureDisplayString(g, fileOnly, lblFolderOrFile.Font);
                float fileWidth = sz.Width;
                int displayWidth = lblFolderOrFileInfo.Width - (int)fileWidth;

                String truncFolderOnly = TruncateString(folderOnly, displayWidth, 1, g);
                if (!truncFolderOnly.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                {
                    truncFolderOnly += System.IO.Path.DirectorySeparatorChar;
                }
                String truncatedString = truncFolderOnly + fileOnly;
                this.lblFolderOrFileInfo.Text = truncatedString;
            }
            else
            {
                this.lblFolderOrFileInfo.Text = (string)m_acaProjectFolder;
            }
            this.lblFolderOrFileInfo.Visible = true;
        }

        delegate void SetProjectFolderDelegate(string acaProjectFolder);

        private void SetProjectFolderDelegated(string acaProjectFolder)
        {
            try
            {
                if (string.IsNullOrEmpty(acaProjectFolder))
                {
                    this.lblFolderOrFile.Visible = false;
                    this.lblFolderOrFileInfo.Visible = false;
                }
                else
                {
                    this.InternalSetProjectFolder(acaProjectFolder);
                }
            }
            catch (ObjectDisposedException ody)
            {
                System.Diagnostics.Trace.WriteLine(ody.Message);
            }
            catch (Exception x)
            {
                AppLogger.LogException(x);
            }
        }

        public void SetFolderFileInfo(string folderFileInfo)
        {
            if (this.Disposing || this.IsDisposed)
            {
                return;
            }

            try
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new SetProjectFolderDelegate(SetFolderFileInfoDelegated), new object[] { folderFileInfo });
                }
                else if (string.IsNullOrEmpty(folderFileInfo))
                {
                    this.lblFolderOrFile.Visible = false;
                    this.lblFolderOrFileInfo.Visible = false;
                }
                else
                {
                    this.InternalSetFolderFileInfo(folderFileInfo);
                }
            }
            catch (ObjectDisposedException ody)
            {
                System.Diagnostics.Trace.WriteLine(ody.Message);
            }
            catch (Exception x)
            {
                AppLogger.LogException(x);
            }
        }

        private void InternalSetFolderFileInfo(string folderFileInfo)
        {
            this.lblFolderOrFile.Visible = false;
            Graphics g = this.CreateGraphics();

            float pbWidth = this.progressBarMain.Width;
            SizeF sz = StringTools.MeasureDisplayString(g, folderFileInfo, lblFolderOrFile.Font);
            lblFolderOrFile.Width = (int)pbWidth;
            if (sz.Width > pbWidth)
            {
                FileInfo fi = new FileInfo(folderFileInfo);
                String folderOnly = fi.DirectoryName;
                String fileOnly = fi.Name;
                sz = StringTools.MeasureDisplayString(g, fileOnly, lblFolderOrFile.Font);
                float fileWidth = sz.Width;
                float displayWidth = pbWidth - fileWidth;

                String truncFolderOnly = TruncateString(folderOnly, (int)displayWidth, 0, g);
                if (!truncFolderOnly.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                {
                    truncFolderOnly += System.IO.Path.DirectorySeparatorChar;
                }
                String truncatedString = truncFolderOnly + fileOnly;
                this.lblFolderOrFile.Text = truncatedString;
            }
            else
            {
                this.lblFolderOrFile.Text = (string)folderFileInfo;
            }
            this.lblFolderOrFile.Visible = true;
            this.lblFolderOrFileInfo.Visible = false;
        }

        delegate void SetFolderFileInfoDelegate(string folderFileInfo);

        private void SetFolderFileInfoDelegated(string folderFileInfo)
        {
            try
            {
                if (string.IsNullOrEmpty(folderFileInfo))
                {
                    this.lblFolderOrFile.Visible = false;
                    this.lblFolderOrFileInfo.Visible = false;
                }
                else
                {
                    this.InternalSetFolderFileInfo(folderFileInfo);
                }
            }
            catch (ObjectDisposedException ody)
            {
                System.Diagnostics.Trace.WriteLine(ody.Message);
            }
            catch (Exception x)
            {
                AppLogger.LogException(x);
            }
        }

        public void RaiseMainProgressChangedEvent()
        {
            ProgressChangedEventArgs pg = new ProgressChangedEventArgs(m_progressReporter.GetMainProgressPercent(), m_progressReporter.GetMainProgressDescription());
            this.backgroundWorker_ProgressChanged(this, pg);
        }

        public void RaiseDetailProgressChangedEvent()
        {
            ProgressChangedEventArgs pg = new ProgressChangedEventArgs(m_progressReporter.GetDetailProgressPercent(), m_progressReporter.GetDetailProgressDescription());
            this.backgroundWorkerDetail_ProgressChanged(this, pg);
        }

        private void OnProgressReporterChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "MainProgressDesc":
                case "MainElementCount":
                case "MainElementTotal":
                    RaiseMainProgressChangedEvent();
                    break;
                case "DetailElementCount":
                case "DetailElementTotal":
                case "DetailProgressDesc":
                    RaiseDetailProgressChangedEvent();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// backgroundWorkerDetail_DoWork, detail worker function, polls the progress reporter and reports the
        /// detail progress while the main worker runs, until the task is canceled.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorkerDetail_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                //Get the BackgroundWorker that raised this event.
                BackgroundWorker worker = sender as BackgroundWorker;
                int delay = (int)e.Argument;
                if (delay < 0 || delay > 1000)
                {
                    throw new ArgumentOutOfRangeException("delay", delay, "Delay should be between 0 and 1000 ms");
                }

                int progress = 0;
                string description = string.Empty;
                while (this.m_mainWorkerRunning)
                {
                    Thread.Sleep(delay);

                    progress = m_progressReporter.GetDetailProgressPercent();
                    description = m_progressReporter.GetDetailProgressDescription();
                    worker.ReportProgress(progress, description);

                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        worker.ReportProgress(0, res.AecIfcProgressDialog.LABEL_PROCESSING_CANCEL_REQUEST);
                        break;
                    }
                }
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.WriteLine(x.Message);
            }
        }

        /// <summary>
        /// A handler to update the detail progress bar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorkerDetail_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (this.Disposing || this.IsDisposed)
            {
                return;
            }

            try
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new RefreshFormDetailDelegate(RefreshFormDetail), new object[] { e });
                }
                else
                {
                    progressBarDetail.Value = e.ProgressPercentage;
                    lblProgressDetail.Text = e.UserState as string;
                }
            }
            catch (ObjectDisposedException ody)
            {
                System.Diagnostics.Trace.WriteLine(ody.Message);
            }
            catch (Exception x)
            {
                AppLogger.LogException(x);
            }
        }
        //Add another RunWorkerCompleted event to handle the results of execution and finishing the backgroundworker.
        private void backgroundWorkerDetail_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    MessageBox.Show(e.Error.Message, "Test", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.WriteLine(x.Message);
            }
        }
        
        delegate void RefreshFormDetailDelegate(ProgressChangedEventArgs e);

        private void RefreshFormDetail(ProgressChangedEventArgs e)
        {
            try
            {
                this.progressBarDetail.Value = e.ProgressPercentage;
                this.lblProgressDetail.Text = e.UserState as string;
            }
            catch (ObjectDisposedException ody)
            {
                System.Diagnostics.Trace.WriteLine(ody.Message);
            }
            catch (Exception x)
            {
                AppLogger.LogException(x);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AecIfcProgressDialog));
            this.progressBarMain = new System.Windows.Forms.ProgressBar();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.lblProgressMain = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblProgressDetail = new System.Windows.Forms.Label();
            this.progressBarDetail = new System.Windows.Forms.ProgressBar();
            this.backgroundWorkerDetail = new System.ComponentModel.BackgroundWorker();
            this.lblFolderOrFile = new System.Windows.Forms.Label();
            this.lblFolderOrFileInfo = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressBarMain
            // 
            resources.ApplyResources(this.progressBarMain, "progressBarMain");
            this.progressBarMain.ForeColor = System.Drawing.Color.Green;
            this.progressBarMain.Name = "progressBarMain";
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
            this.backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged);
            // 
            // lblProgressMain
            // 
            resources.ApplyResources(this.lblProgressMain, "lblProgressMain");
            this.lblProgressMain.Name = "lblProgressMain";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblProgressDetail
            // 
            resources.ApplyResources(this.lblProgressDetail, "lblProgressDetail");
            this.lblProgressDetail.Name = "lblProgressDetail";
            // 
            // progressBarDetail
            // 
            resources.ApplyResources(this.progressBarDetail, "progressBarDetail");
            this.progressBarDetail.ForeColor = System.Drawing.Color.Green;
            this.progressBarDetail.Name = "progressBarDetail";
            // 
            // backgroundWorkerDetail
            // 
            this.backgroundWorkerDetail.WorkerReportsProgress = true;
            this.backgroundWorkerDetail.WorkerSupportsCancellation = true;
            this.backgroundWorkerDetail.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerDetail_DoWork);
            this.backgroundWorkerDetail.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorkerDetail_RunWorkerCompleted);
            this.backgroundWorkerDetail.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorkerDetail_ProgressChanged);
            // 
            // lblFolderOrFile
            // 
            this.lblFolderOrFile.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.lblFolderOrFile, "lblFolderOrFile");
            this.lblFolderOrFile.Name = "lblFolderOrFile";
            // 
            // lblFolderOrFileInfo
            // 
            this.lblFolderOrFileInfo.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.lblFolderOrFileInfo, "lblFolderOrFileInfo");
            this.lblFolderOrFileInfo.Name = "lblFolderOrFileInfo";
            // 
            // AecIfcProgressDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.lblFolderOrFileInfo);
            this.Controls.Add(this.lblFolderOrFile);
            this.Controls.Add(this.progressBarDetail);
            this.Controls.Add(this.lblProgressDetail);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblProgressMain);
            this.Controls.Add(this.progressBarMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "AecIfcProgressDialog";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
