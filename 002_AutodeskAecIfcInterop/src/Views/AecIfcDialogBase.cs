using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices ;

namespace Autodesk.Aec.Ifc.Interop.Views {
	/// <summary>
	/// AecDialogBase is used as the base class for all dialogs.  The AecDialogBase
    /// centralizes dialog support for all AecDialogs.  Some features
    /// currently implemented and used are context sensitive help, localized dialog clipping
    /// help and adjustments for image resolution.
	/// </summary>
	public class AecIfcDialogBase : System.Windows.Forms.Form {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        protected enum OpFileAction
        {
            kOverwrite,
            kSelectNewFile,
            kNoAction,
            kCancel
        };

        /// <summary>
		/// AecDialogBase contructor will scale dialog resources for correct look based on
		/// screen resolution.
		/// </summary>
		public AecIfcDialogBase()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            //
            // Since these dialogs get launched without an Owner, the taskbar incorrectly shows
            // the AutoCAD2000x icon.  The following grabs the correct icon from AutoCAD and gives
            // them to our dialog.
            //
            if (this.Owner!=null && this.Owner.Icon!=null)
                this.Icon = this.Owner.Icon;          


		}

        /// <summary>
        /// InitLocalization used to initialize localized text on controls, during a call to set the
        /// locale it is important that this virtual method is called to reset the localized text on
        /// the control.
        /// </summary>
        protected virtual void InitLocalization()
        {
        }

        /// <summary>
        /// Extern method that allows us to pop up the wizard based help from
        /// the ?MiniHelp button. 
        /// </summary>
        /// <param name="strFilename">Where we are in the current drawing.</param>
        /// <param name="strTopic">Some sort of context id.</param>
        /// <param name="topicID">What topic to show.</param>
        /// <returns></returns>
        [DllImport("accore.dll", CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern bool acedHelp(string strFilename, string strTopic, int topicID);

        protected string TruncateString(string s, int width, int offset, System.Drawing.Graphics g)
        {
            string s2 = "";
            try
            {
                int measuredWidthOfS = (int)g.MeasureString(s, this.Font).Width;
                int lenOfS = s.Length;
                int k = lenOfS;
                for (k = lenOfS; k > 0 && (measuredWidthOfS > (width - offset)); k--)
                    measuredWidthOfS = (int)g.MeasureString(s.Substring(0, k), this.Font).Width;

                if (k < lenOfS)
                    if (k - 3 <= 0)
                        s2 = s.Substring(0, 1) + "...";
                    else
                        s2 = s.Substring(0, k - 3) + "...";
                else
                    s2 = s.Substring(0, k);
            }
            catch
            {
            }
            return s2;
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( this.components != null) 
					this.components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AecIfcDialogBase));
            this.SuspendLayout();
            // 
            // AecIfcDialogBase
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AecIfcDialogBase";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);

		}
		#endregion
	}
}
