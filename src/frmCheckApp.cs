/*
 * Lists each configured program with whether a process of its process name runs now, read once
 * when the form loads. The constructor builds the controls and keeps the array it is given, and
 * the Load handler fills one row per entry from it. OK and Cancel set DialogResult and are the
 * form's accept and cancel buttons, so Enter and Esc also close it with that result.
 */
using System;
using System.Windows.Forms;

namespace Troubleshooter
{
    /// <summary>
    /// Shows whether each configured program runs now. OK goes on to the checks, Cancel ends the
    /// program.
    /// </summary>
    public class frmCheckApp : System.Windows.Forms.Form
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.ListView lstApps;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        void InitializeComponent()
        {
            this.lstApps = new System.Windows.Forms.ListView();
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader2 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lstApps
            // 
            this.lstApps.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.lstApps.FullRowSelect = true;
            this.lstApps.Location = new System.Drawing.Point(9, 9);
            this.lstApps.MultiSelect = false;
            this.lstApps.Name = "lstApps";
            this.lstApps.Size = new System.Drawing.Size(366, 150);
            this.lstApps.TabIndex = 0;
            this.lstApps.UseCompatibleStateImageBehavior = false;
            this.lstApps.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Program";
            this.columnHeader1.Width = 250;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "State";
            this.columnHeader2.Width = 110;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(219, 167);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(300, 167);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmCheckApp
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(384, 199);
            this.Controls.Add(this.lstApps);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCheckApp";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = Properties.Resources.strAppName;
            this.Load += new System.EventHandler(this.frmCheckApp_Load);
            this.ResumeLayout(false);

        }
        #endregion

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private CheckAppRuns[] arrCheckAppRuns; //Programs to look for
        #region Constructors
        //Constructor
        public frmCheckApp(CheckAppRuns[] arrApps)
        {
            InitializeComponent();
            // The array must be set here, before Show raises Load, which reads it.
            arrCheckAppRuns = arrApps;
        }
        #endregion

        #region SW_FORM_EVENT
        //Form Load
        private void frmCheckApp_Load(object sender, EventArgs e)
        {
            // The state is read when the dialog opens.
            foreach (CheckAppRuns app in arrCheckAppRuns)
            {
                ListViewItem lvItem = lstApps.Items.Add(app.strAppName);
                // Process names are matched without the ".exe" extension; any count above zero,
                // even several instances, counts as running.
                bool bRuns = System.Diagnostics.Process.GetProcessesByName(app.strProcess).Length > 0;
                lvItem.SubItems.Add(bRuns ? "Running" : "Not running");
            }
        }
        #endregion SW_FORM_EVENT
    }
}
