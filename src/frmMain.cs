/*
 * Main window that runs the configured health checks one at a time from a timer and repairs the
 * registry values it can. Load reads the configuration and lets the user confirm in frmCheckApp,
 * and Shown starts the timer. Each tick runs one check of the current application, adds rows to
 * the list, appends to the shared ErrorLog and advances two indexes. Error counters and a critical
 * flag accumulate across all applications and feed the final summary, message box and saved
 * report. Registry values read earlier can be kept in a name/value collection and substituted into
 * later paths and default values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Troubleshooter
{
    public class frmMain : System.Windows.Forms.Form
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.ImageList ilIcons;
        /// <summary>
        /// Drives the check loop; each tick handles one check, and the 500 ms gap between ticks
        /// lets the window process messages and repaint.
        /// </summary>
        private System.Windows.Forms.Timer tmCheck;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ListView lstProblems;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.GroupBox gbAddIn;
        private System.Windows.Forms.Label lbErrFound;
        private System.Windows.Forms.Label lbErrFixed;
        private System.Windows.Forms.Label lbCritical;
        private System.Windows.Forms.Label lbStatus;
        /// <summary>
        /// Enabled only at the end of a run, and then only if errors were found.
        /// </summary>
        private System.Windows.Forms.Button btnSaveLog;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.Label lbTechSupport;
        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.btnClose = new System.Windows.Forms.Button();
            this.ilIcons = new System.Windows.Forms.ImageList(this.components);
            this.tmCheck = new System.Windows.Forms.Timer(this.components);
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lstProblems = new System.Windows.Forms.ListView();
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader3 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader4 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.gbAddIn = new System.Windows.Forms.GroupBox();
            this.lbStatus = new System.Windows.Forms.Label();
            this.lbCritical = new System.Windows.Forms.Label();
            this.lbErrFixed = new System.Windows.Forms.Label();
            this.lbErrFound = new System.Windows.Forms.Label();
            this.btnSaveLog = new System.Windows.Forms.Button();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.lbTechSupport = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.gbAddIn.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnClose.Location = new System.Drawing.Point(500, 351);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // ilIcons
            // 
            this.ilIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilIcons.ImageStream")));
            this.ilIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.ilIcons.Images.SetKeyName(0, "OK.ico");
            this.ilIcons.Images.SetKeyName(1, "Error.ico");
            this.ilIcons.Images.SetKeyName(2, "Warning.ico");
            // 
            // tmCheck
            // 
            this.tmCheck.Interval = 500;
            this.tmCheck.Tick += new System.EventHandler(this.tmCheck_Tick);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.groupBox1.Controls.Add(this.lstProblems);
            this.groupBox1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.groupBox1.Location = new System.Drawing.Point(9, 95);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(566, 250);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Report";
            // 
            // lstProblems
            // 
            this.lstProblems.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lstProblems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader3,
            this.columnHeader4});
            this.lstProblems.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lstProblems.FullRowSelect = true;
            this.lstProblems.Location = new System.Drawing.Point(6, 15);
            this.lstProblems.MultiSelect = false;
            this.lstProblems.Name = "lstProblems";
            this.lstProblems.ShowGroups = false;
            this.lstProblems.Size = new System.Drawing.Size(555, 228);
            this.lstProblems.SmallImageList = this.ilIcons;
            this.lstProblems.TabIndex = 3;
            this.lstProblems.UseCompatibleStateImageBehavior = false;
            this.lstProblems.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "";
            this.columnHeader1.Width = 20;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Description";
            this.columnHeader3.Width = 430;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Status";
            this.columnHeader4.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader4.Width = 80;
            // 
            // gbAddIn
            // 
            this.gbAddIn.Controls.Add(this.lbTechSupport);
            this.gbAddIn.Controls.Add(this.lbStatus);
            this.gbAddIn.Controls.Add(this.lbCritical);
            this.gbAddIn.Controls.Add(this.lbErrFixed);
            this.gbAddIn.Controls.Add(this.lbErrFound);
            this.gbAddIn.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.gbAddIn.Location = new System.Drawing.Point(9, 5);
            this.gbAddIn.Name = "gbAddIn";
            this.gbAddIn.Size = new System.Drawing.Size(567, 92);
            this.gbAddIn.TabIndex = 4;
            this.gbAddIn.TabStop = false;
            this.gbAddIn.Text = "Status";
            // 
            // lbStatus
            // 
            this.lbStatus.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lbStatus.Location = new System.Drawing.Point(7, 26);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new System.Drawing.Size(393, 13);
            this.lbStatus.TabIndex = 3;
            this.lbStatus.Text = "label1";
            // 
            // lbCritical
            // 
            this.lbCritical.AutoSize = true;
            this.lbCritical.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbCritical.ForeColor = System.Drawing.Color.Red;
            this.lbCritical.Location = new System.Drawing.Point(406, 23);
            this.lbCritical.Name = "lbCritical";
            this.lbCritical.Size = new System.Drawing.Size(155, 16);
            this.lbCritical.TabIndex = 2;
            this.lbCritical.Text = "Critical errors found!!!";
            this.lbCritical.Visible = false;
            // 
            // lbErrFixed
            // 
            this.lbErrFixed.AutoSize = true;
            this.lbErrFixed.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lbErrFixed.Location = new System.Drawing.Point(149, 26);
            this.lbErrFixed.Name = "lbErrFixed";
            this.lbErrFixed.Size = new System.Drawing.Size(74, 13);
            this.lbErrFixed.TabIndex = 1;
            this.lbErrFixed.Text = "Errors fixed:  0";
            this.lbErrFixed.Visible = false;
            // 
            // lbErrFound
            // 
            this.lbErrFound.AutoSize = true;
            this.lbErrFound.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lbErrFound.Location = new System.Drawing.Point(7, 26);
            this.lbErrFound.Name = "lbErrFound";
            this.lbErrFound.Size = new System.Drawing.Size(79, 13);
            this.lbErrFound.TabIndex = 0;
            this.lbErrFound.Text = "Errors found: 0 ";
            this.lbErrFound.Visible = false;
            // 
            // btnSaveLog
            // 
            this.btnSaveLog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSaveLog.Enabled = false;
            this.btnSaveLog.Location = new System.Drawing.Point(419, 351);
            this.btnSaveLog.Name = "btnSaveLog";
            this.btnSaveLog.Size = new System.Drawing.Size(75, 23);
            this.btnSaveLog.TabIndex = 5;
            this.btnSaveLog.Text = "Save report";
            this.btnSaveLog.UseVisualStyleBackColor = true;
            this.btnSaveLog.Click += new System.EventHandler(this.btnSaveLog_Click);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "log";
            this.saveFileDialog1.FileName = "Report.log";
            this.saveFileDialog1.Filter = "Report files|*.log";
            // 
            // lbTechSupport
            // 
            this.lbTechSupport.AutoSize = true;
            this.lbTechSupport.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbTechSupport.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lbTechSupport.Location = new System.Drawing.Point(7, 56);
            this.lbTechSupport.Name = "lbTechSupport";
            this.lbTechSupport.Size = new System.Drawing.Size(539, 26);
            this.lbTechSupport.TabIndex = 4;
            this.lbTechSupport.Text = "If on completing the Troubleshooter you continue to encounter technical difficult" +
                "ies with your \r\nLORNENOR product please contact support@vendor.example.";
            this.lbTechSupport.Visible = false;
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(585, 388);
            this.Controls.Add(this.btnSaveLog);
            this.Controls.Add(this.gbAddIn);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnClose);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "LORNENOR Troubleshooter";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.Shown += new System.EventHandler(this.frmMain_Shown);
            this.groupBox1.ResumeLayout(false);
            this.gbAddIn.ResumeLayout(false);
            this.gbAddIn.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion



        /// <summary>
        /// Disposes the timer and image list held in components; the base form disposes the
        /// controls it contains.
        /// </summary>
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

        public TroubleshooterXML CheckData; //Config information
        public ErrorLog ErrLog; //Error log
        //Progress
        private int nAppIndex;
        private int nCheckIndex;
        public int nErrorsFound;
        public int nErrorsFixed;
        public bool isCriticalErrors;
        /// <summary>
        /// Holds registry values kept by CheckReg under "app|check|key|value" names, which
        /// FindValue placeholders read back. Add on an existing name appends, and lookup then
        /// returns the values joined by commas.
        /// </summary>
        private System.Collections.Specialized.NameValueCollection Values;
        #region Constructors
        //Constructor
        public frmMain()
        {
            CheckData = new TroubleshooterXML();
            nErrorsFound = 0;
            nErrorsFixed = 0;
            isCriticalErrors = false;
            InitializeComponent();
            ErrLog = new ErrorLog();
            nAppIndex = 0;
            nCheckIndex = 0;
            Values = new System.Collections.Specialized.NameValueCollection();
        }
        #endregion
        #region Uninstall
        //Create value in registry
        private bool CreateRegValue(string Key, RegValueCheck rv)
        {
            // Writes the configured default value, expanding placeholders for strings and parsing
            // dwords. Any failure, including a number that won't parse or a null type, is logged
            // and returned as false, so the row stays "Can't fix".
            try
            {
                Object val = null;
                if (rv.strType.ToLower() == "string")
                    val = FindValue(rv.strDefValue);
                else if (rv.strType.ToLower() == "dword")
                    val = int.Parse(rv.strDefValue);
                // Any type other than string or dword leaves val null, which Registry.SetValue
                // rejects with an exception, so it lands in the catch. SetValue creates the key if
                // it is missing.
                Microsoft.Win32.Registry.SetValue(Key, rv.strName, val);
            }
            catch (Exception ex)
            {
                ErrLog.LogRegistryValueError(Key, rv.strName, "Can't fix value", ex);
                return false;
            }
            return true;
        }
        //Find value
        private String FindValue(String value)
        {
            // Expands placeholders. "$$" gives a literal dollar sign, and "$name$" is replaced by
            // Values[name], or by nothing if the name is absent. "$-text$" removes as many
            // trailing characters from the result as text is long. Example: with
            // Values["A|R|K|Dir"] = "C:\App", "$A|R|K|Dir$\bin" becomes "C:\App\bin".
            String ans = "";
            String val;
            int pos = -1;
            int last = 0;
            while (true)
            {
                pos = value.IndexOf('$', last);
                if (pos == -1)
                    return ans + value.Substring(last);
                else
                {
                    ans += value.Substring(last, pos - last);
                    // A doubled dollar sign is an escape, so scanning resumes after both
                    // characters.
                    if (pos + 1 < value.Length && value.Substring(pos + 1, 1) == "$")
                    {
                        ans += "$";
                        last = pos + 2;
                    }
                    else
                    {
                        // An opening dollar sign without a closing one ends expansion, and the
                        // rest of the input is dropped.
                        last = value.IndexOf('$', pos + 1);
                        if (last == -1)
                            return ans;
                        val = value.Substring(pos + 1, last - pos - 1);
                        // Example: "abc$-xy$" yields "a", because the two characters of "xy" are
                        // cut from the end of "abc".
                        if (val.Substring(0, 1) == "-")
                        {
                            val = val.Substring(1);
                            ans = ans.Substring(0, ans.Length - val.Length);
                        }
                        else
                            ans += Values[val];
                        // Skips the closing dollar sign so the next search starts after the
                        // placeholder.
                        last++;
                    }
                }
            }
        }
        //UAC
        private int CheckUAC()
        {
            try
            {
                // Returns the EnableLUA DWORD. When the value is missing, the string "0" comes
                // back and the int cast throws; a null from a missing key throws too, so both
                // cases fall to 2.
                return (int)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\System", "EnableLUA", "0");
            }
            catch (Exception)
            {
                // 2 means the setting could not be read as an integer, which keeps it apart from 0
                // and 1.
                return 2;
            }
        }
        #endregion


        #region Checks
        //Check registry
        private bool CheckReg(String strAppName, ref RegistryCheck check)
        {
            lbStatus.Text = "Checking " + strAppName + " " + check.strName + "...";
            // Every configured value of every key is read; GetValue with a null default gives null
            // both when the key is missing and when the value is missing.
            foreach (RegistryKeyCheck regNK in check.arrKeys)
            {
                foreach (RegValueCheck regVC in regNK.arrValues)
                {
                    Object dt = Microsoft.Win32.Registry.GetValue(regNK.strKey,
                        regVC.strName, null);
                    // A critical missing value is counted and flagged but never recreated. It
                    // either skips to the next value or, without bContinueOnError, returns false
                    // so the caller abandons this application's remaining checks.
                    if (dt == null)
                    {
                        ErrLog.LogRegistryValueError(regNK.strKey, regVC.strName, "Value is missed.");
                        ListViewItem lvItem = lstProblems.Items.Add("", 1);
                        lvItem.SubItems.Add(regVC.strErrorText);
                        // Each problem row starts as "Can't fix", and this subitem is relabelled
                        // only after a successful write.
                        ListViewItem.ListViewSubItem lvI = lvItem.SubItems.Add("Can't fix");
                        lvItem.Group = lstProblems.Groups[strAppName];
                        nErrorsFound++;
                        if (regVC.bIsCritical)
                        {
                            isCriticalErrors = true;
                            if (regVC.bContinueOnError)
                                continue;
                            return false;
                        }
                        // Non-critical missing values are recreated from the default.
                        if (CreateRegValue(regNK.strKey, regVC))
                        {
                            nErrorsFixed++;
                            lvI.Text = "Fixed";
                            ErrLog.LogRegistryValueError(regNK.strKey, regVC.strName, "Fixed.");
                        }
                        continue;
                    }
                    // The comparison is by text: dt.ToString() of a DWORD gives its decimal form,
                    // so a dword default must be written the same way to match.
                    if (regVC.bCheckValue)
                    {
                        String val = FindValue(regVC.strDefValue);
                        String str = dt.ToString();
                        if (str != val)
                        {
                            //if not equal then fix it
                            ErrLog.LogRegistryValueError(regNK.strKey, regVC.strName, "Value is corrupted.", str, val);
                            ListViewItem lvItem = lstProblems.Items.Add("", 1);
                            lvItem.SubItems.Add("Registry value is corrupted");
                            ListViewItem.ListViewSubItem lvI = lvItem.SubItems.Add("Can't fix");
                            lvItem.Group = lstProblems.Groups[strAppName];
                            nErrorsFound++;
                            //Create value
                            if (CreateRegValue(regNK.strKey, regVC))
                            {
                                nErrorsFixed++;
                                lvI.Text = "Fixed";
                                ErrLog.LogRegistryValueError(regNK.strKey, regVC.strName, "Fixed.");
                            }
                        }
                    }
                    if (regVC.bKeepVal)
                    {
                        // Missing values never reach here. For a corrected value, dt still holds
                        // the old data, so the kept value is what was read before any repair.
                        String val = dt.ToString();
                        Values.Add(strAppName + "|" + check.strName + "|" + regNK.strName + "|" + regVC.strName, val);
                    }
                }
            }
            // Returns true even when non-critical or continue-on-error problems were found; only
            // the counters record them.
            return true;
        }
        //Check file system
        private bool CheckFS(String strAppName, ref FSCheck check)
        {
            lbStatus.Text = "Checking " + strAppName + " " + check.strName + "...";
            // Nothing is repaired here, so every problem row stays "Can't fix"; only existence is
            // tested.
            foreach (FolderCheck fldr in check.arrFolders)
            {
                String fldrPath = FindValue(fldr.strPath);
                foreach (FileCheck fl in fldr.arrFiles)
                {
                    if (!System.IO.File.Exists(fldrPath + "\\" + fl.strName))
                    {
                        ErrLog.LogError("File: " + fldrPath + "\\" + fl.strName + " is missed");
                        ListViewItem lvItem = lstProblems.Items.Add("", 1);
                        lvItem.SubItems.Add(fl.strErrorText);
                        lvItem.SubItems.Add("Can't fix");
                        lvItem.Group = lstProblems.Groups[strAppName];
                        nErrorsFound++;
                        if (fl.bIsCritical)
                        {
                            isCriticalErrors = true;
                            // A critical missing file without bContinueOnError stops this check
                            // and the rest of the application's checks.
                            if (!fl.bContinueOnError)
                                return false;
                        }
                    }
                }
            }
            return true;
        }
        //Check object creation 
        private bool CheckObjCreation(String strAppName, ref ObjectCreationCheck check)
        {
            lbStatus.Text = "Checking " + strAppName + " " + check.strName + "...";
            foreach (ObjectCheck objCheck in check.arrObjects)
            {
                try
                {
                    // Success means the COM class for the ProgID can be instantiated, and the
                    // instance is discarded. An unknown ProgID makes GetTypeFromProgID return
                    // null, and CreateInstance then throws, so it is reported like a failed
                    // creation.
                    Activator.CreateInstance(System.Type.GetTypeFromProgID(objCheck.strProgID));
                }
                catch (Exception ex)
                {
                    ErrLog.LogError("Creation object: " + objCheck.strName + " ProgID " + objCheck.strProgID + " is failed.", ex);
                    ListViewItem lvItem = lstProblems.Items.Add("", 1);
                    lvItem.SubItems.Add(objCheck.strErrorText);
                    lvItem.SubItems.Add("Can't fix");
                    lvItem.Group = lstProblems.Groups[strAppName];
                    nErrorsFound++;
                    if (objCheck.bIsCritical)
                    {
                        isCriticalErrors = true;
                        if (objCheck.bContinueOnError)
                            continue;
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion

        #region SW_FORM_EVENT
        //Form Load
        private void frmMain_Load(object sender, EventArgs e)
        {
            //Load data for checking
            if (!CheckData.LoadXML())
            {
                System.Windows.Forms.MessageBox.Show("Error loading data from " + Properties.Resources.strXMLName,
                Properties.Resources.strAppName, System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Error);
                Close();
                return;
            }
            //Check data
            if ((CheckData.arrAppToCheck.Length) < 1)
            {
                // An empty application list is refused here because tmCheck_Tick reads
                // arrAppToCheck[0] without checking.
                System.Windows.Forms.MessageBox.Show("Configuration file \" " + Properties.Resources.strXMLName +
                    "\" not contains information.", Properties.Resources.strAppName, System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Error);
                Close();
                return;
            }
            //Select checks
            frmCheckApp frmCheckApp = new frmCheckApp(CheckData.arrCheckAppRuns);
            // Cancelling the selection dialog closes the form; otherwise the checks start from the
            // Shown handler.
            if (frmCheckApp.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                Close();
                return;
            }
        }
        //When form show
        private void frmMain_Shown(object sender, EventArgs e)
        {
            // Checks start only once the window is visible, so each result row appears as it is
            // produced. A form closed by frmMain_Load starts nothing.
            if (IsDisposed)
                return;
            // Resetting the indexes after Start causes no problem, because the first tick cannot
            // run until this handler returns on the UI thread.
            tmCheck.Start();
            nAppIndex = 0;
            nCheckIndex = 0;
            lbStatus.Text = "Preparing...";
        }
        //Timer
        private void tmCheck_Tick(object sender, EventArgs e)
        {
            // Stopped first so no further tick fires while a slow check runs; it is restarted at
            // the end unless the run is finished.
            tmCheck.Stop();
            if (nCheckIndex == 0)
            {
                // The first check of each application adds a bold header row with no icon and
                // opens a report section.
                ListViewItem lvItem = lstProblems.Items.Add("", -1);
                lvItem.SubItems.Add(CheckData.arrAppToCheck[nAppIndex].strName);
                lvItem.ForeColor = System.Drawing.Color.FromArgb(192, 0, 0);
                lvItem.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold);
                ErrLog.CreateHeader(CheckData.arrAppToCheck[nAppIndex].strName);
            }
            CheckApplication currApp = CheckData.arrAppToCheck[nAppIndex];
            Check currCheck = currApp.arrChecks[nCheckIndex];
            // A null check or an unknown type matches none of the branches and is skipped, though
            // its index still advances.
            if (currCheck?.strType == "Registry")
            {
                RegistryCheck regCheck = (RegistryCheck)currCheck;
                if (!CheckReg(currApp.strName, ref regCheck))
                {
                    // Setting the index to the last check makes the increment below move straight
                    // on to the next application.
                    nCheckIndex = currApp.arrChecks.Length - 1;
                }
                else
                {
                    ListViewItem lvItem = lstProblems.Items.Add("", 0);
                    lvItem.SubItems.Add(currCheck.strName);
                    lvItem.SubItems.Add("OK");
                    lvItem.Group = lstProblems.Groups[currApp.strName];
                    // Success rows use icon 0, and the list scrolls so the newest row stays
                    // visible.
                    lstProblems.EnsureVisible(lvItem.Index);
                    ErrLog.LogError(currApp.strName + " " + currCheck.strName + "\r\nOK");
                }
            }
            else if (currCheck?.strType == "FS")
            {
                FSCheck fsCheck = (FSCheck)currCheck;
                if (!CheckFS(currApp.strName, ref fsCheck))
                {
                    nCheckIndex = currApp.arrChecks.Length - 1;
                }
                else
                {
                    ListViewItem lvItem = lstProblems.Items.Add("", 0);
                    lvItem.SubItems.Add(currCheck.strName);
                    lvItem.SubItems.Add("OK");
                    lvItem.Group = lstProblems.Groups[currApp.strName];
                    lstProblems.EnsureVisible(lvItem.Index);
                    ErrLog.LogError(currApp.strName + " " + currCheck.strName + "\r\nOK");
                }
            }
            else if (currCheck?.strType == "ObjCreation")
            {
                ObjectCreationCheck objCreatCheck = (ObjectCreationCheck)currCheck;
                if (!CheckObjCreation(currApp.strName, ref objCreatCheck))
                {
                    nCheckIndex = currApp.arrChecks.Length - 1;
                }
                else
                {
                    ListViewItem lvItem = lstProblems.Items.Add("", 0);
                    lvItem.SubItems.Add(currCheck.strName);
                    lvItem.SubItems.Add("OK");
                    lvItem.Group = lstProblems.Groups[currApp.strName];
                    lstProblems.EnsureVisible(lvItem.Index);
                    ErrLog.LogError(currApp.strName + " " + currCheck.strName + "\r\nOK");
                }
            }
            // Example: with 3 checks, the check at index 2 moves the index to 3, which equals the
            // length. The next application then starts, or the run ends if this was the last one.
            nCheckIndex++;
            if (currApp.arrChecks.Length == nCheckIndex)
            {
                if (CheckData.arrAppToCheck.Length == nAppIndex + 1)
                {
                    //Done all
                    lbErrFound.Text = "Errors found: " + nErrorsFound.ToString();
                    lbErrFound.Visible = true;
                    lbErrFixed.Text = "Errors repaired: " + nErrorsFixed.ToString();
                    lbErrFixed.Visible = true;
                    lbStatus.Visible = false;
                    ErrLog.FinalizeReport(nErrorsFound, nErrorsFixed, isCriticalErrors);
                    // Save report stays disabled when nothing was found.
                    btnSaveLog.Enabled = (nErrorsFound != 0);
                    lbCritical.Visible = isCriticalErrors;
                    // Critical errors take precedence; otherwise a message appears only when some
                    // found errors were not fixed, for example 3 found and 1 fixed.
                    if (isCriticalErrors)
                        System.Windows.Forms.MessageBox.Show("A critical error has been detected!\r\nPlease save the report and send it to LORNENOR Technical Support at support@vendor.example.\r\nOur Technical Support will help to resolve your technical difficulties shortly.", Properties.Resources.strAppName,MessageBoxButtons.OK,MessageBoxIcon.Error);
                    else if (nErrorsFound>nErrorsFixed)
                        System.Windows.Forms.MessageBox.Show("Errors detected by the Troubleshooter could not be repaired.\r\nPlease save the report and send it to LORNENOR Technical Support at support@vendor.example.\r\nOur Technical Support will help to resolve your technical difficulties shortly.", Properties.Resources.strAppName,MessageBoxButtons.OK,MessageBoxIcon.Error);
                    lbTechSupport.Visible = true;
                    // Returning without restarting the timer ends the loop for good.
                    return;
                }
                nAppIndex++;
                nCheckIndex = 0;
            }
            tmCheck.Start();
        }
        //On close button
        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
        //On save report
        private void btnSaveLog_Click(object sender, EventArgs e)
        {
            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                try
                {
                    // CreateText overwrites an existing file, and the whole accumulated log,
                    // including the footer, is written in one go.
                    using (System.IO.StreamWriter sw = System.IO.File.CreateText(saveFileDialog1.FileName))
                    {
                        sw.Write(ErrLog.strErrors);
                        sw.Flush();
                        sw.Close();
                    }
                }
                catch (Exception)
                {
                    // Any exception while writing shows one generic message; the log stays in
                    // memory, so saving can be retried.
                    System.Windows.Forms.MessageBox.Show("Error writing report file", "LORNENOR Troubleshooter",
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
        }
        #endregion SW_FORM_EVENT
    }
}
