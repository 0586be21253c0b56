/*
 * A five-panel wizard that sets up a Windows client for a web system at an address the user types
 * in. Step 1 loads Version.xml from that address into _versionInfo. btnNext_Click then compares it
 * with _operatorInfo, which holds the local .NET policy keys and the MDAC version read from the
 * registry, and skips the .NET and MDAC install panels when the machine already meets them.
 * Showing panel 4 through StepShow runs btnStep4Set_Click at once: it kills IE processes, runs
 * caspol to give the address full trust, adds the host to the IE zone map, adjusts
 * iexplore.exe.config, opens a hidden IE on a cookie page and re-registers mscorsec.dll. StepShow
 * is the one place that switches panels, and it disables btnNext each time, so every check handler
 * must enable Next itself when its check passes.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using System.IO;
using System.Net;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Microsoft.Win32;
using System.Collections;
using SHDocVw;

namespace Priratec.Windows.Forms.ClientDeployment
{
    /// <summary>
    /// The five step panels overlap at nearly the same spot inside gbMain, so only the panel last
    /// passed to StepShow is visible and in front.
    /// </summary>
    public class Deployment : Form
    {
        private Panel panButton;
        private Button btnPrevious;
        private Button btnNext;
        private GroupBox gbMain;
        private Panel panStep5;
        private Label lblStep5Title;
        private Panel panStep1;
        private Label lblStep1Alert;
        private Button btnStep1Check;
        private TextBox txtStep1Address;
        private Label lblStep1Address;
        private Label lblStep1Title;
        private Panel panStep2;
        private Button btnStep2Check;
        private Label lblStep2MSFileTitle;
        private Label lblStep2LocalFileTitle;
        private LinkLabel lblStep2MSFile;
        private LinkLabel lblStep2LocalFile;
        private Label lblStep2Title;
        private Panel panStep3;
        private Button btnStep3Check;
        private Label lblStep3MSFileTitle;
        private Label lblStep3LocalFileTitle;
        private LinkLabel lblStep3MSFile;
        private LinkLabel lblStep3LocalFile;
        private Label lblStep3Title;
        private Panel panStep4;
        private CheckedListBox chkStep4Content;
        private Button btnStep4Set;
        private Label lblStep4Title;

        /// <summary>
        /// The panel now shown. btnNext_Click and btnPrevious_Click branch on it, and StepShow
        /// assigns it only after the new panel has been made visible.
        /// </summary>
        private Panel _currentStep;
        /// <summary>
        /// Server address accepted in step 1, forced to end in "/". It is set to empty when the
        /// check fails. The Tools/ download URLs, the caspol code group and the cookie URL are all
        /// built from it.
        /// </summary>
        private string _address;

        public Deployment()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Layout only. Most of the texts set here are replaced by resource strings in
        /// Deployment_Load, and panStep2 and panStep4 start visible until the first StepShow hides
        /// them.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Deployment));
            this.panButton = new System.Windows.Forms.Panel();
            this.btnPrevious = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.panStep5 = new System.Windows.Forms.Panel();
            this.lblStep5Title = new System.Windows.Forms.Label();
            this.panStep1 = new System.Windows.Forms.Panel();
            this.lblStep1Alert = new System.Windows.Forms.Label();
            this.btnStep1Check = new System.Windows.Forms.Button();
            this.txtStep1Address = new System.Windows.Forms.TextBox();
            this.lblStep1Address = new System.Windows.Forms.Label();
            this.lblStep1Title = new System.Windows.Forms.Label();
            this.panStep2 = new System.Windows.Forms.Panel();
            this.btnStep2Check = new System.Windows.Forms.Button();
            this.lblStep2MSFileTitle = new System.Windows.Forms.Label();
            this.lblStep2LocalFileTitle = new System.Windows.Forms.Label();
            this.lblStep2MSFile = new System.Windows.Forms.LinkLabel();
            this.lblStep2LocalFile = new System.Windows.Forms.LinkLabel();
            this.lblStep2Title = new System.Windows.Forms.Label();
            this.panStep3 = new System.Windows.Forms.Panel();
            this.btnStep3Check = new System.Windows.Forms.Button();
            this.lblStep3MSFileTitle = new System.Windows.Forms.Label();
            this.lblStep3LocalFileTitle = new System.Windows.Forms.Label();
            this.lblStep3MSFile = new System.Windows.Forms.LinkLabel();
            this.lblStep3LocalFile = new System.Windows.Forms.LinkLabel();
            this.lblStep3Title = new System.Windows.Forms.Label();
            this.panStep4 = new System.Windows.Forms.Panel();
            this.lblStep4Error = new System.Windows.Forms.Label();
            this.chkStep4Content = new System.Windows.Forms.CheckedListBox();
            this.btnStep4Set = new System.Windows.Forms.Button();
            this.lblStep4Title = new System.Windows.Forms.Label();
            this.panButton.SuspendLayout();
            this.gbMain.SuspendLayout();
            this.panStep5.SuspendLayout();
            this.panStep1.SuspendLayout();
            this.panStep2.SuspendLayout();
            this.panStep3.SuspendLayout();
            this.panStep4.SuspendLayout();
            this.SuspendLayout();
            // 
            // panButton
            // 
            this.panButton.Controls.Add(this.btnPrevious);
            this.panButton.Controls.Add(this.btnNext);
            this.panButton.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panButton.Location = new System.Drawing.Point(0, 212);
            this.panButton.Name = "panButton";
            this.panButton.Padding = new System.Windows.Forms.Padding(8, 8, 16, 8);
            this.panButton.Size = new System.Drawing.Size(374, 40);
            this.panButton.TabIndex = 3;
            // 
            // btnPrevious
            // 
            this.btnPrevious.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnPrevious.Location = new System.Drawing.Point(208, 8);
            this.btnPrevious.Name = "btnPrevious";
            this.btnPrevious.Size = new System.Drawing.Size(75, 24);
            this.btnPrevious.TabIndex = 1;
            this.btnPrevious.Text = "上一步";
            this.btnPrevious.Click += new System.EventHandler(this.btnPrevious_Click);
            // 
            // btnNext
            // 
            this.btnNext.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnNext.Location = new System.Drawing.Point(283, 8);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(75, 24);
            this.btnNext.TabIndex = 0;
            this.btnNext.Text = "下一步";
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.panStep5);
            this.gbMain.Controls.Add(this.panStep1);
            this.gbMain.Controls.Add(this.panStep2);
            this.gbMain.Controls.Add(this.panStep3);
            this.gbMain.Controls.Add(this.panStep4);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(0, 0);
            this.gbMain.Name = "gbMain";
            this.gbMain.Size = new System.Drawing.Size(374, 212);
            this.gbMain.TabIndex = 4;
            this.gbMain.TabStop = false;
            // 
            // panStep5
            // 
            this.panStep5.Controls.Add(this.lblStep5Title);
            this.panStep5.Location = new System.Drawing.Point(9, 19);
            this.panStep5.Name = "panStep5";
            this.panStep5.Padding = new System.Windows.Forms.Padding(4, 8, 4, 4);
            this.panStep5.Size = new System.Drawing.Size(359, 181);
            this.panStep5.TabIndex = 5;
            this.panStep5.Visible = false;
            // 
            // lblStep5Title
            // 
            this.lblStep5Title.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblStep5Title.Location = new System.Drawing.Point(4, 8);
            this.lblStep5Title.Name = "lblStep5Title";
            this.lblStep5Title.Size = new System.Drawing.Size(351, 40);
            this.lblStep5Title.TabIndex = 0;
            this.lblStep5Title.Text = "恭喜您，现在已经完成所有设定，请点击［完成］按钮后，关闭所有I.E窗口后再访问Online系统。";
            this.lblStep5Title.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panStep1
            // 
            this.panStep1.Controls.Add(this.lblStep1Alert);
            this.panStep1.Controls.Add(this.btnStep1Check);
            this.panStep1.Controls.Add(this.txtStep1Address);
            this.panStep1.Controls.Add(this.lblStep1Address);
            this.panStep1.Controls.Add(this.lblStep1Title);
            this.panStep1.Location = new System.Drawing.Point(8, 19);
            this.panStep1.Name = "panStep1";
            this.panStep1.Padding = new System.Windows.Forms.Padding(4, 8, 4, 4);
            this.panStep1.Size = new System.Drawing.Size(360, 181);
            this.panStep1.TabIndex = 1;
            this.panStep1.Visible = false;
            // 
            // lblStep1Alert
            // 
            this.lblStep1Alert.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStep1Alert.ForeColor = System.Drawing.Color.Brown;
            this.lblStep1Alert.Location = new System.Drawing.Point(8, 64);
            this.lblStep1Alert.Name = "lblStep1Alert";
            this.lblStep1Alert.Size = new System.Drawing.Size(336, 40);
            this.lblStep1Alert.TabIndex = 5;
            this.lblStep1Alert.Text = "格式:http://www.erp-server.example/ERPWEB 或 http://192.168.0.1/ERPWEB";
            this.lblStep1Alert.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnStep1Check
            // 
            this.btnStep1Check.Location = new System.Drawing.Point(264, 112);
            this.btnStep1Check.Name = "btnStep1Check";
            this.btnStep1Check.Size = new System.Drawing.Size(75, 23);
            this.btnStep1Check.TabIndex = 3;
            this.btnStep1Check.Text = "检测";
            this.btnStep1Check.Click += new System.EventHandler(this.btnStep1Check_Click);
            // 
            // txtStep1Address
            // 
            this.txtStep1Address.Location = new System.Drawing.Point(120, 40);
            this.txtStep1Address.Name = "txtStep1Address";
            this.txtStep1Address.Size = new System.Drawing.Size(224, 20);
            this.txtStep1Address.TabIndex = 2;
            this.txtStep1Address.Text = "http://";
            // 
            // lblStep1Address
            // 
            this.lblStep1Address.Location = new System.Drawing.Point(8, 40);
            this.lblStep1Address.Name = "lblStep1Address";
            this.lblStep1Address.Size = new System.Drawing.Size(112, 23);
            this.lblStep1Address.TabIndex = 1;
            this.lblStep1Address.Text = "OnlineERP网址：";
            this.lblStep1Address.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblStep1Title
            // 
            this.lblStep1Title.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblStep1Title.Location = new System.Drawing.Point(4, 8);
            this.lblStep1Title.Name = "lblStep1Title";
            this.lblStep1Title.Size = new System.Drawing.Size(352, 23);
            this.lblStep1Title.TabIndex = 0;
            this.lblStep1Title.Text = "请确定网路是连通状态，并输入OnlineERP的网址，进行检测。";
            this.lblStep1Title.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panStep2
            // 
            this.panStep2.Controls.Add(this.btnStep2Check);
            this.panStep2.Controls.Add(this.lblStep2MSFileTitle);
            this.panStep2.Controls.Add(this.lblStep2LocalFileTitle);
            this.panStep2.Controls.Add(this.lblStep2MSFile);
            this.panStep2.Controls.Add(this.lblStep2LocalFile);
            this.panStep2.Controls.Add(this.lblStep2Title);
            this.panStep2.Location = new System.Drawing.Point(8, 19);
            this.panStep2.Name = "panStep2";
            this.panStep2.Padding = new System.Windows.Forms.Padding(4, 8, 4, 4);
            this.panStep2.Size = new System.Drawing.Size(360, 181);
            this.panStep2.TabIndex = 2;
            // 
            // btnStep2Check
            // 
            this.btnStep2Check.Location = new System.Drawing.Point(272, 104);
            this.btnStep2Check.Name = "btnStep2Check";
            this.btnStep2Check.Size = new System.Drawing.Size(75, 23);
            this.btnStep2Check.TabIndex = 5;
            this.btnStep2Check.Text = "重新检测";
            this.btnStep2Check.Click += new System.EventHandler(this.btnStep2Check_Click);
            // 
            // lblStep2MSFileTitle
            // 
            this.lblStep2MSFileTitle.Location = new System.Drawing.Point(120, 72);
            this.lblStep2MSFileTitle.Name = "lblStep2MSFileTitle";
            this.lblStep2MSFileTitle.Size = new System.Drawing.Size(168, 23);
            this.lblStep2MSFileTitle.TabIndex = 4;
            this.lblStep2MSFileTitle.Text = "－从微软公司网址进行安装。";
            this.lblStep2MSFileTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblStep2LocalFileTitle
            // 
            this.lblStep2LocalFileTitle.Location = new System.Drawing.Point(120, 40);
            this.lblStep2LocalFileTitle.Name = "lblStep2LocalFileTitle";
            this.lblStep2LocalFileTitle.Size = new System.Drawing.Size(168, 23);
            this.lblStep2LocalFileTitle.TabIndex = 3;
            this.lblStep2LocalFileTitle.Text = "－从系统网址进行安装。";
            this.lblStep2LocalFileTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblStep2MSFile
            // 
            this.lblStep2MSFile.Location = new System.Drawing.Point(16, 72);
            this.lblStep2MSFile.Name = "lblStep2MSFile";
            this.lblStep2MSFile.Size = new System.Drawing.Size(104, 23);
            this.lblStep2MSFile.TabIndex = 2;
            this.lblStep2MSFile.TabStop = true;
            this.lblStep2MSFile.Text = "[微软网站安装]";
            this.lblStep2MSFile.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblStep2MSFile.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblStep2MSFile_LinkClicked);
            // 
            // lblStep2LocalFile
            // 
            this.lblStep2LocalFile.Location = new System.Drawing.Point(16, 40);
            this.lblStep2LocalFile.Name = "lblStep2LocalFile";
            this.lblStep2LocalFile.Size = new System.Drawing.Size(100, 23);
            this.lblStep2LocalFile.TabIndex = 1;
            this.lblStep2LocalFile.TabStop = true;
            this.lblStep2LocalFile.Text = "[系统网址安装]";
            this.lblStep2LocalFile.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblStep2LocalFile.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblStep2LocalFile_LinkClicked);
            // 
            // lblStep2Title
            // 
            this.lblStep2Title.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblStep2Title.Location = new System.Drawing.Point(4, 8);
            this.lblStep2Title.Name = "lblStep2Title";
            this.lblStep2Title.Size = new System.Drawing.Size(352, 23);
            this.lblStep2Title.TabIndex = 0;
            this.lblStep2Title.Text = "系统要求机器至少需要安装.NET 2.0（含）以上版本，请点击";
            this.lblStep2Title.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panStep3
            // 
            this.panStep3.Controls.Add(this.btnStep3Check);
            this.panStep3.Controls.Add(this.lblStep3MSFileTitle);
            this.panStep3.Controls.Add(this.lblStep3LocalFileTitle);
            this.panStep3.Controls.Add(this.lblStep3MSFile);
            this.panStep3.Controls.Add(this.lblStep3LocalFile);
            this.panStep3.Controls.Add(this.lblStep3Title);
            this.panStep3.Location = new System.Drawing.Point(8, 19);
            this.panStep3.Name = "panStep3";
            this.panStep3.Padding = new System.Windows.Forms.Padding(4, 8, 4, 4);
            this.panStep3.Size = new System.Drawing.Size(360, 181);
            this.panStep3.TabIndex = 3;
            this.panStep3.Visible = false;
            // 
            // btnStep3Check
            // 
            this.btnStep3Check.Location = new System.Drawing.Point(272, 104);
            this.btnStep3Check.Name = "btnStep3Check";
            this.btnStep3Check.Size = new System.Drawing.Size(75, 23);
            this.btnStep3Check.TabIndex = 5;
            this.btnStep3Check.Text = "重新检测";
            this.btnStep3Check.Click += new System.EventHandler(this.btnStep3Check_Click);
            // 
            // lblStep3MSFileTitle
            // 
            this.lblStep3MSFileTitle.Location = new System.Drawing.Point(120, 72);
            this.lblStep3MSFileTitle.Name = "lblStep3MSFileTitle";
            this.lblStep3MSFileTitle.Size = new System.Drawing.Size(168, 23);
            this.lblStep3MSFileTitle.TabIndex = 4;
            this.lblStep3MSFileTitle.Text = "－从微软公司网址进行安装。";
            this.lblStep3MSFileTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblStep3LocalFileTitle
            // 
            this.lblStep3LocalFileTitle.Location = new System.Drawing.Point(120, 40);
            this.lblStep3LocalFileTitle.Name = "lblStep3LocalFileTitle";
            this.lblStep3LocalFileTitle.Size = new System.Drawing.Size(168, 23);
            this.lblStep3LocalFileTitle.TabIndex = 3;
            this.lblStep3LocalFileTitle.Text = "－从系统网址进行安装。";
            this.lblStep3LocalFileTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblStep3MSFile
            // 
            this.lblStep3MSFile.Location = new System.Drawing.Point(16, 72);
            this.lblStep3MSFile.Name = "lblStep3MSFile";
            this.lblStep3MSFile.Size = new System.Drawing.Size(104, 23);
            this.lblStep3MSFile.TabIndex = 2;
            this.lblStep3MSFile.TabStop = true;
            this.lblStep3MSFile.Text = "[微软网站安装]";
            this.lblStep3MSFile.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblStep3MSFile.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblStep3MSFile_LinkClicked);
            // 
            // lblStep3LocalFile
            // 
            this.lblStep3LocalFile.Location = new System.Drawing.Point(16, 40);
            this.lblStep3LocalFile.Name = "lblStep3LocalFile";
            this.lblStep3LocalFile.Size = new System.Drawing.Size(100, 23);
            this.lblStep3LocalFile.TabIndex = 1;
            this.lblStep3LocalFile.TabStop = true;
            this.lblStep3LocalFile.Text = "[系统网址安装]";
            this.lblStep3LocalFile.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblStep3LocalFile.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblStep3LocalFile_LinkClicked);
            // 
            // lblStep3Title
            // 
            this.lblStep3Title.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblStep3Title.Location = new System.Drawing.Point(4, 8);
            this.lblStep3Title.Name = "lblStep3Title";
            this.lblStep3Title.Size = new System.Drawing.Size(352, 23);
            this.lblStep3Title.TabIndex = 0;
            this.lblStep3Title.Text = "系统要求机器至少需要安装MDAC2.6（含）以上版本，请点击";
            this.lblStep3Title.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panStep4
            // 
            this.panStep4.Controls.Add(this.lblStep4Error);
            this.panStep4.Controls.Add(this.chkStep4Content);
            this.panStep4.Controls.Add(this.btnStep4Set);
            this.panStep4.Controls.Add(this.lblStep4Title);
            this.panStep4.Location = new System.Drawing.Point(8, 19);
            this.panStep4.Name = "panStep4";
            this.panStep4.Padding = new System.Windows.Forms.Padding(4, 8, 4, 4);
            this.panStep4.Size = new System.Drawing.Size(360, 181);
            this.panStep4.TabIndex = 4;
            // 
            // lblStep4Error
            // 
            this.lblStep4Error.ForeColor = System.Drawing.Color.Red;
            this.lblStep4Error.Location = new System.Drawing.Point(8, 96);
            this.lblStep4Error.Name = "lblStep4Error";
            this.lblStep4Error.Size = new System.Drawing.Size(256, 80);
            this.lblStep4Error.TabIndex = 7;
            this.lblStep4Error.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // chkStep4Content
            // 
            this.chkStep4Content.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(189)))), ((int)(((byte)(222)))), ((int)(((byte)(231)))));
            this.chkStep4Content.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.chkStep4Content.Location = new System.Drawing.Point(8, 40);
            this.chkStep4Content.Name = "chkStep4Content";
            this.chkStep4Content.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.chkStep4Content.Size = new System.Drawing.Size(336, 47);
            this.chkStep4Content.TabIndex = 6;
            this.chkStep4Content.UseTabStops = false;
            // 
            // btnStep4Set
            // 
            this.btnStep4Set.Location = new System.Drawing.Point(272, 96);
            this.btnStep4Set.Name = "btnStep4Set";
            this.btnStep4Set.Size = new System.Drawing.Size(75, 23);
            this.btnStep4Set.TabIndex = 5;
            this.btnStep4Set.Text = "进行设置";
            this.btnStep4Set.Click += new System.EventHandler(this.btnStep4Set_Click);
            // 
            // lblStep4Title
            // 
            this.lblStep4Title.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblStep4Title.Location = new System.Drawing.Point(4, 8);
            this.lblStep4Title.Name = "lblStep4Title";
            this.lblStep4Title.Size = new System.Drawing.Size(352, 23);
            this.lblStep4Title.TabIndex = 0;
            this.lblStep4Title.Text = "系统将进行以下设定：";
            this.lblStep4Title.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Deployment
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(374, 252);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.panButton);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(380, 280);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(380, 280);
            this.Name = "Deployment";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Online客户端设定向导";
            this.Load += new System.EventHandler(this.Deployment_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Deployment_Closing);
            this.panButton.ResumeLayout(false);
            this.gbMain.ResumeLayout(false);
            this.panStep5.ResumeLayout(false);
            this.panStep1.ResumeLayout(false);
            this.panStep1.PerformLayout();
            this.panStep2.ResumeLayout(false);
            this.panStep3.ResumeLayout(false);
            this.panStep4.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Back never returns to steps 2 or 3. From step 5 it goes to step 4, which re-runs the
        /// settings because StepShow triggers them. From any other step it goes to step 1.
        /// </summary>
        private void btnPrevious_Click(object sender, EventArgs e)
        {
            if (_currentStep == panStep5)
            {
                StepShow(panStep4);
                btnNext.Text = CResourceManager.GetValue("DEPLOYMENT.NEXTTITLE");
            }
            else StepShow(panStep1);
        }

        /// <summary>
        /// Forward routing: the .NET check, then MDAC only when Version.xml sets MDACRequire, then
        /// the settings, then finish. Each branch depends on _versionInfo having been filled by a
        /// successful step-1 check.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            if (_currentStep == panStep1)
            {
                // This is an exact string match against the local policy key names without their
                // leading "v". For example, server "2.0" matches key "v2.0", but server "2" would
                // not.
                if (_operatorInfo.DotNetVer.Contains(_versionInfo.DotNetVer))
                {
                    // CompareVersion checks only major.minor. Local "2.8" against required "2.6"
                    // passes and skips step 3, while an empty local version always fails and shows
                    // step 3.
                    if (_versionInfo.MDACRequire && !CompareVersion(_operatorInfo.MDACVer, _versionInfo.MDACVer))
                        StepShow(panStep3);
                    else
                    {
                        // Showing step 4 runs the settings synchronously. If they succeed, btnNext
                        // is already enabled and the wizard moves straight on to step 5. If they
                        // fail, it stays on step 4 with the error shown.
                        StepShow(panStep4);
                        if (btnNext.Enabled) StepShow(panStep5);
                    }
                }
                else StepShow(panStep2);
            }
            else if (_currentStep == panStep2)
            {
                if (_versionInfo.MDACRequire && !CompareVersion(_operatorInfo.MDACVer, _versionInfo.MDACVer))
                    StepShow(panStep3);
                else StepShow(panStep4);
            }
            else if (_currentStep == panStep3)
            {
                StepShow(panStep4);
            }
            else if (_currentStep == panStep4)
            {
                StepShow(panStep5);
            }
            else if (_currentStep == panStep5)
            {
                // On step 5 the Next button reads as finish, so it closes the form, which triggers
                // Deployment_Closing.
                Close();
            }
        }

        /// <summary>
        /// Applies the client settings in a fixed order and ticks the two checklist entries as each
        /// part completes. Next is enabled only if nothing escapes to the catch. WriteCookie and
        /// RegMSFile swallow their own errors, so a failure in either still counts as success here.
        /// </summary>
        private void btnStep4Set_Click(object sender, EventArgs e)
        {
            try
            {
                // Every process named iexplore is killed before anything else. If a Kill throws,
                // control jumps to the catch and no setting is applied.
                foreach (Process item in Process.GetProcessesByName("iexplore")) item.Kill();
                // Clears any error left by an earlier attempt, so a retry starts with an empty
                // message.
                lblStep4Error.Text = "";
                DeployDotNetPermission();
                // Indexes 0 and 1 depend on the two items that Deployment_Load adds in that order;
                // with fewer items, SetItemChecked throws.
                chkStep4Content.SetItemChecked(0, true);
                DeployDotNetVerForIE();
                // Major version 6 or higher means Vista or later. Only there is the extra
                // trusted-site entry written, on top of the one SetZoneMap already wrote.
                if (Environment.OSVersion.Version.Major > 5) SetupIETrustedSite();
                chkStep4Content.SetItemChecked(1, true);
                WriteCookie();
                RegMSFile();
                btnNext.Enabled = true;
            }
            catch (Exception ex)
            {
                // The error text is shown, both ticks are removed and the hidden set button is
                // shown again for a retry. btnNext stays disabled because StepShow disabled it.
                lblStep4Error.Text = ex.Message;
                chkStep4Content.SetItemChecked(0, false);
                chkStep4Content.SetItemChecked(1, false);
                btnStep4Set.Visible = true;
            }
        }

        private void SetupIETrustedSite()
        {
            string tmpServicename = txtStep1Address.Text;
            tmpServicename = tmpServicename.Replace("https://", "").Replace("http://", "").Replace("www.", "");
            if (tmpServicename.IndexOf("/") >= 0)
            {
                tmpServicename = tmpServicename.Substring(0, tmpServicename.IndexOf("/"));
            }
            if (tmpServicename.IndexOf(":") >= 0)
            {
                tmpServicename = tmpServicename.Substring(0, tmpServicename.IndexOf(":"));
            }
            // ZoneMap is opened read-only here, and each subkey below is reopened writable before
            // anything is written to it.
            RegistryKey regSubKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap", false);
            string msg = string.Empty;
            // When ZoneMap does not exist, only a message naming the current user is built, chosen
            // by UI culture name. No registry change is made in that case.
            if (regSubKey == null)
            {
                switch (Thread.CurrentThread.CurrentUICulture.Name.ToUpper())
                {
                    case "ZH-TW":
                        msg = string.Format("瀏覽器信任站點加入錯誤，如果您的作業系統是WIN7(含)以上，請手動將要訪問的網址加入到信任站點，以確保WINFORM正確執行.\r\n當前用戶({0}\r\n)其餘配置完成，請關閉所有IE流覽器後重新開啟進入", System.Environment.UserName);
                        break;
                    case "EN-US":
                        msg = string.Format("浏览器信任站点加入错误，如果您的作业系统是WIN7(含)以上，请手动将要访问的网址加入到信任站点，以确保WINFORM正确执行.\r\n当前用户({0}\r\n)其余配置完成，請關閉所有IE流覽器後重新開啟進入", System.Environment.UserName);
                        break;
                    default:
                        msg = string.Format("浏览器信任站点加入错误，如果您的作业系统是WIN7(含)以上，请手动将要访问的网址加入到信任站点，以确保WINFORM正确执行.\r\n当前用户({0}\r\n)其余配置完成，請關閉所有IE流覽器後重新開啟進入", System.Environment.UserName);
                        break;
                }
            }
            if (regSubKey != null)
            {
                try
                {
                    if (Regex.IsMatch(tmpServicename, @"(\d{1,2}|1\d\d|2[0-4]\d|25[0-5])\.(\d{1,2}|1\d\d|2[0-4]\d|25[0-5])\.(\d{1,2}|1\d\d|2[0-4]\d|25[0-5])\.(\d{1,2}|1\d\d|2[0-4]\d|25[0-5])"))
                    {
                        Trace.WriteLine("OnlineCDs.Install.IsMatch");
                        // Assumes Ranges already exists. If it does not, the next call fails on a
                        // null key, and that error is only traced.
                        regSubKey = regSubKey.OpenSubKey("Ranges", true);
                        // Takes the first free RangeN counting from 0. If Range0 and Range1 exist,
                        // it creates Range2. SetZoneMap counts from 1 instead.
                        for (int i = 0; i < 9999; i++)
                        {
                            if (regSubKey.OpenSubKey("Range" + i.ToString()) == null)
                            {
                                regSubKey = regSubKey.CreateSubKey("Range" + i.ToString());
                                break;
                            }
                        }
                        // ":Range" holds the IP address. The "http" value of 2 places that scheme
                        // in the Trusted sites zone.
                        regSubKey.SetValue(":Range", tmpServicename);
                        Trace.WriteLine("OnlineCDs.Install.Range=" + tmpServicename);
                        regSubKey.SetValue("http", 2);
                    }
                    else
                    {
                        Trace.WriteLine("OnlineCDs.Install.NotMatch");
                        // Named hosts go under Domains\<host>. An existing host key, for example
                        // one written by SetZoneMap, is left unchanged.
                        if (regSubKey.OpenSubKey("Domains") == null) regSubKey.CreateSubKey("Domains");
                        regSubKey = regSubKey.OpenSubKey("Domains", true);
                        if (regSubKey.OpenSubKey(tmpServicename) == null)
                        {
                            regSubKey = regSubKey.CreateSubKey(tmpServicename);
                            regSubKey.SetValue("http", 2);
                        }                        
                    }
                    // Closes only the deepest key that was opened. Errors are written to the trace
                    // and are not rethrown, so step 4 still succeeds.
                    regSubKey.Close();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Exception=" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads the MDAC version from the registry again after a possible install. Next is enabled
        /// only when it meets the required major.minor.
        /// </summary>
        private void btnStep3Check_Click(object sender, EventArgs e)
        {
            _operatorInfo.MDACVer = GetSysMDACVer();
            if (CompareVersion(_operatorInfo.MDACVer, _versionInfo.MDACVer))
            {
                MessageBox.Show(CResourceManager.GetValue("DEPLOYMENT.CHECKSUCCEED"));
                btnNext.Enabled = true;
                btnNext.Focus();
            }
            else
            {
                MessageBox.Show(string.Format(CResourceManager.GetValue("DEPLOYMENT.DOWNLOADANDINSTALLMDAS"), _versionInfo.MDACVer));
            }
        }

        private void lblStep3LocalFile_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The local installer is expected at _address + "Tools/mdac.exe". _address already
            // ends in "/".
            InstallMDAC(_address + "Tools/mdac.exe");
        }

        private void lblStep3MSFile_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The vendor URL comes from the MSMDAC element of Version.xml. If it is missing or
            // empty, the click does nothing.
            if (_versionInfo.MSMDACUrl != null && _versionInfo.MSMDACUrl.Length > 0)             
                    InstallMDAC(_versionInfo.MSMDACUrl);
        }

        private void btnStep2Check_Click(object sender, EventArgs e)
        {
            // Replaces the cached policy list, so a .NET install done in the meantime is seen
            // before Next is enabled.
            _operatorInfo.DotNetVer = GetSysDotNetVer();
            if (_operatorInfo.DotNetVer.Contains(_versionInfo.DotNetVer))
            {
                MessageBox.Show(CResourceManager.GetValue("DEPLOYMENT.CHECKSUCCEED"));
                btnNext.Enabled = true;
                btnNext.Focus();
            }
            else
            {
                MessageBox.Show(string.Format(CResourceManager.GetValue("DEPLOYMENT.DOWNLOADANDINSTALLDOTNET"), _versionInfo.DotNetVer));
            }
        }

        private void lblStep2LocalFile_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The file name is built from the required version. For example, "2.0" gives
            // "dotnetfx2.0.exe" under the server's Tools folder.
            string tmpFile = "dotnetfx" + _versionInfo.DotNetVer + ".exe";
            InstallDotNetFx(_address + "Tools/" + tmpFile);
        }

        private void lblStep2MSFile_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Does nothing unless Version.xml supplied a non-empty MSDotNet URL.
            if (_versionInfo.MSDotNetUrl != null && _versionInfo.MSDotNetUrl.Length > 0)
                InstallDotNetFx(_versionInfo.MSDotNetUrl);
        }

        private void btnStep1Check_Click(object sender, EventArgs e)
        {
            // Next stays disabled until Version.xml has been loaded and parsed without error.
            btnNext.Enabled = false;
            if (txtStep1Address.Text != "" && txtStep1Address.Text != "http://")
            {
                try
                {
                    _address = txtStep1Address.Text;
                    if (_address.LastIndexOf("/") != (_address.Length - 1)) _address += "/";
                    XmlDocument XmlDoc = new XmlDocument();
                    // With no resolver, DTDs and external entities named in the downloaded XML are
                    // not fetched.
                    XmlDoc.XmlResolver = null;
                    string remotingFile = _address + "Version.xml";
                    Uri uri = new Uri(remotingFile);
                    // A file: URI is read straight from disk, and a missing file is reported as
                    // its own error. Anything else goes through WebRequest.
                    if (uri.IsFile)
                    {
                        if (!System.IO.File.Exists(remotingFile)) throw (new FileNotFoundException(string.Format("File({0}) Isn't Found.", remotingFile)));
                        XmlDoc.Load(remotingFile);
                    }
                    else
                    {
                        WebRequest cRequest = WebRequest.Create(remotingFile);
                        // A 3000 ms timeout, so an unreachable server fails in about three seconds
                        // instead of hanging the wizard.
                        cRequest.Timeout = 3000;
                        cRequest.Credentials = CredentialCache.DefaultCredentials;
                        // If the default proxy is a WebProxy, it is given the logged-on user's
                        // credentials, so an authenticating proxy can pass the request.
                        if (GlobalProxySelection.Select != null && GlobalProxySelection.Select is WebProxy)
                        {
                            WebProxy webProxy = (WebProxy)GlobalProxySelection.Select;
                            webProxy.Credentials = CredentialCache.DefaultCredentials;
                            cRequest.Proxy = webProxy;
                        }
                        WebResponse wResponse = cRequest.GetResponse();
                        using (Stream s = wResponse.GetResponseStream()) XmlDoc.Load(s);
                        wResponse.Close();
                    }
                    XmlNodeList nodeList = XmlDoc.DocumentElement.ChildNodes;
                    // A fresh VersionInfo, so values from an earlier check cannot carry over.
                    // Elements missing from the file leave their fields null or false.
                    _versionInfo = new VersionInfo();
                    foreach (XmlNode node in nodeList)
                    {
                        switch (node.Name)
                        {
                            // If a listed element lacks the attribute read here, the indexer
                            // returns null and .Value throws. That lands in the catch as an
                            // address error.
                            case "DotNet": _versionInfo.DotNetVer = node.Attributes["Version"].Value; break;
                            case "MDAC":
                                // Only the exact value "T" makes MDAC required. Any other value
                                // leaves step 3 skipped.
                                _versionInfo.MDACRequire = node.Attributes["Require"].Value == "T";
                                _versionInfo.MDACVer = node.Attributes["Version"].Value;
                                break;
                            case "MSMDAC": _versionInfo.MSMDACUrl = node.Attributes["Url"].Value; break;
                            case "MSDotNet": _versionInfo.MSDotNetUrl = node.Attributes["Url"].Value; break;
                            case "CookieFile": _versionInfo.CookieFile = node.Attributes["Url"].Value; break;
                        }
                    }
                    lblStep2Title.Text = string.Format(CResourceManager.GetValue("DEPLOYMENT.STEP2TITLE"), _versionInfo.DotNetVer);
                    lblStep3Title.Text = string.Format(CResourceManager.GetValue("DEPLOYMENT.STEP3TITLE"), _versionInfo.MDACVer);
                    MessageBox.Show(CResourceManager.GetValue("DEPLOYMENT.CONNECTTED"));
                    // Stores the text as typed, without the added slash, under the current user's
                    // registry hive.
                    SetWebAddress(txtStep1Address.Text);
                    btnNext.Enabled = true;
                    btnNext.Focus();
                }
                catch (Exception ex)
                {
                    // Clearing _address means that going back to step 1 will not enable Next until
                    // a new check succeeds.
                    _address = string.Empty;
                    MessageBox.Show(CResourceManager.GetValue("DEPLOYMENT.ADDRESSERROR") + "\r\n" + ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    txtStep1Address.Focus();
                }
            }
            else
            {
                MessageBox.Show(CResourceManager.GetValue("DEPLOYMENT.ADDRESSEMPTY"), "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                txtStep1Address.Focus();
            }
        }

        /// <summary>
        /// Loads every visible text and the five panel titles from resources before the first
        /// StepShow. StepShow reads panel.Tag, so the Tags must be set first. The machine is probed
        /// only once here; steps 2 and 3 probe again on recheck.
        /// </summary>
        private void Deployment_Load(object sender, EventArgs e)
        {
            this.Text = CResourceManager.GetValue("DEPLOYMENT.DEPLOYMENTTITLE");
            lblStep3LocalFile.Text = CResourceManager.GetValue("DEPLOYMENT.DOWNLOADFORMSYS");
            lblStep3MSFile.Text = CResourceManager.GetValue("DEPLOYMENT.DOWNLOADFORMMS");
            lblStep3LocalFileTitle.Text = CResourceManager.GetValue("DEPLOYMENT.DOWNLOADFORMSYS1");
            lblStep3MSFileTitle.Text = CResourceManager.GetValue("DEPLOYMENT.DOWNLOADFORMMS1");
            btnStep3Check.Text = CResourceManager.GetValue("DEPLOYMENT.RECHECK");
            lblStep2LocalFile.Text = CResourceManager.GetValue("DEPLOYMENT.DOWNLOADFORMSYS");
            lblStep2MSFile.Text = CResourceManager.GetValue("DEPLOYMENT.DOWNLOADFORMMS");
            lblStep2LocalFileTitle.Text = CResourceManager.GetValue("DEPLOYMENT.DOWNLOADFORMSYS1");
            lblStep2MSFileTitle.Text = CResourceManager.GetValue("DEPLOYMENT.DOWNLOADFORMMS1"); 
            btnStep2Check.Text = CResourceManager.GetValue("DEPLOYMENT.RECHECK");
            lblStep1Title.Text = CResourceManager.GetValue("DEPLOYMENT.STEP1TITLE");
            lblStep1Address.Text = CResourceManager.GetValue("DEPLOYMENT.STEP1ADDRESSTITLE");
            btnStep1Check.Text = CResourceManager.GetValue("DEPLOYMENT.CHECK");
            lblStep1Alert.Text = CResourceManager.GetValue("DEPLOYMENT.STEP1ALERTTITLE");
            lblStep5Title.Text = CResourceManager.GetValue("DEPLOYMENT.STEP5TITLE");
            lblStep4Title.Text = CResourceManager.GetValue("DEPLOYMENT.STEP4TITLE");
            btnStep4Set.Text = CResourceManager.GetValue("DEPLOYMENT.SET");
            // The order of these two items fixes checklist indexes 0 and 1, which
            // btnStep4Set_Click uses.
            chkStep4Content.Items.AddRange(new object[] { CResourceManager.GetValue("DEPLOYMENT.STEP4CONTENT1"), CResourceManager.GetValue("DEPLOYMENT.STEP4CONTENT2") });
            btnNext.Text = CResourceManager.GetValue("DEPLOYMENT.NEXTTITLE");
            btnPrevious.Text = CResourceManager.GetValue("DEPLOYMENT.PREVIOUSTITLE");           
            panStep1.Tag = CResourceManager.GetValue("DEPLOYMENT.STEP1");
            panStep2.Tag = CResourceManager.GetValue("DEPLOYMENT.STEP2");
            panStep3.Tag = CResourceManager.GetValue("DEPLOYMENT.STEP3");
            panStep4.Tag = CResourceManager.GetValue("DEPLOYMENT.STEP4");
            panStep5.Tag = CResourceManager.GetValue("DEPLOYMENT.STEP5");
            StepShow(panStep1);
            _operatorInfo = new OperatorInfo();
            _operatorInfo.DotNetVer = GetSysDotNetVer();
            _operatorInfo.MDACVer = GetSysMDACVer();
        }

        /// <summary>
        /// Hides all five panels, shows the chosen one, puts the panel's Tag in the group title and
        /// records it in _currentStep. Entering step 1 or step 4 also does some work, described
        /// below.
        /// </summary>
        private void StepShow(Panel panel)
        {
            panStep1.Visible = false;
            panStep2.Visible = false;
            panStep3.Visible = false;
            panStep4.Visible = false;
            panStep5.Visible = false;
            // Previous is disabled only on step 1. Next is disabled here for every step and
            // re-enabled only by step 5, by a known address on step 1, or by a passing check.
            btnPrevious.Enabled = panel != panStep1;
            btnNext.Enabled = false;
            if (panel == panStep5)
            {
                btnNext.Text = CResourceManager.GetValue("DEPLOYMENT.FINISHTITLE");
                // Previous is hidden on step 5, so that panel can only be left through the finish
                // button.
                btnPrevious.Visible = false;
                btnNext.Enabled = true;
                btnNext.Focus();
            }
            else if (_currentStep == panStep5 && panel == panStep4)
                btnNext.Text = CResourceManager.GetValue("DEPLOYMENT.NEXTTITLE");
            panel.Visible = true;
            panel.BringToFront();
            // A null Tag would throw here, which is why Deployment_Load sets all five Tags before
            // the first call.
            this.gbMain.Text = panel.Tag.ToString();
            _currentStep = panel; 

            if (panel == panStep1)
            {
                // Returning to step 1 after a successful check keeps Next enabled. Otherwise the
                // address box is prefilled from an open IE window, if one is found.
                if (_address != null && _address.Length > 0) btnNext.Enabled = true;
                else
                {
                    string tempAddress = GetWebAddress();
                    if (tempAddress != null && tempAddress.Length > 0) txtStep1Address.Text = tempAddress;
                }
            }
            else if (panel == panStep4)
            {
                // The set button stays hidden while the settings run. btnStep4Set_Click shows it
                // again only on failure.
                btnStep4Set.Visible = false;
                btnStep4Set_Click(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Requirements read from Version.xml in step 1. It is a struct, so a default value with
        /// null strings and MDACRequire false exists until the first successful check.
        /// </summary>
        private struct VersionInfo
        {
            private string _dotNetVer;
            private string _mdacVer;
            private bool _mdacRequire;
            private string _msDotNetUrl;
            private string _msMDACUrl;
            private string _cookieFile;
            public string DotNetVer { get { return _dotNetVer; } set { _dotNetVer = value; } }
            public string MDACVer { get { return _mdacVer; } set { _mdacVer = value; } }
            public bool MDACRequire { get { return _mdacRequire; } set { _mdacRequire = value; } }
            public string MSDotNetUrl { get { return _msDotNetUrl; } set { _msDotNetUrl = value; } }
            public string MSMDACUrl { get { return _msMDACUrl; } set { _msMDACUrl = value; } }
            public string CookieFile { get { return _cookieFile; } set { _cookieFile = value; } }
        }

        /// <summary>
        /// The machine's state. DotNetVer holds the .NET policy key names without their leading
        /// "v", and MDACVer holds the registry install version, or an empty string.
        /// </summary>
        private struct OperatorInfo
        {
            private ArrayList _dotNetVer;
            private string _mdacVer;
            public ArrayList DotNetVer { get { return _dotNetVer; } set { _dotNetVer = value; } }
            public string MDACVer { get { return _mdacVer; } set { _mdacVer = value; } }
        }

        private Label lblStep4Error;
        /// <summary>
        /// Read by btnNext_Click, the recheck handlers and every step-4 routine, so all of them
        /// depend on step 1 having succeeded.
        /// </summary>
        private VersionInfo _versionInfo;

        /// <summary>
        /// Returns true when version1 is at least version2, comparing only the first two numeric
        /// parts. "2.80.1022" against "2.6" gives true, because 80 ≥ 6. Any input with fewer than
        /// two parts, such as an empty MDAC version, gives false. A non-numeric part makes
        /// int.Parse throw.
        /// </summary>
        private bool CompareVersion(string version1, string version2)
        {
            string[] ver1 = version1.Split('.');
            string[] ver2 = version2.Split('.');
            bool isAtLeast = false;
            if (ver1.Length >= 2 && ver2.Length >= 2)
            {
                int v1major = int.Parse(ver1[0]);
                int v1minor = int.Parse(ver1[1]);
                int v2major = int.Parse(ver2[0]);
                int v2minor = int.Parse(ver2[1]);
                if (v1major > v2major || (v1major == v2major && v1minor >= v2minor)) isAtLeast = true;
            }
            return isAtLeast;
        }

        private OperatorInfo _operatorInfo;

        /// <summary>
        /// Lists subkeys under HKLM\SOFTWARE\Microsoft\.NETFramework\policy whose names contain
        /// both "v" and ".", with the first character removed. For example, "v2.0" gives "2.0". If
        /// any key on the path is missing, the resulting NullReferenceException is swallowed and an
        /// empty list is returned.
        /// </summary>
        private ArrayList GetSysDotNetVer()
        {
            ArrayList vers = new ArrayList ();
            try
            {
                string[] subKeys = Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey(".NETFramework").OpenSubKey("policy").GetSubKeyNames();
                foreach (string keyName in subKeys)
                    if (keyName.IndexOf("v") >= 0 && keyName.IndexOf(".") >= 0)
                        vers.Add(keyName.Substring(1));
            }
            catch { }
            return vers;
        }

        /// <summary>
        /// Reads FullInstallVer from HKLM\SOFTWARE\Microsoft\DataAccess. It returns an empty string
        /// when the key or the value is missing, which CompareVersion treats as too old.
        /// </summary>
        private string GetSysMDACVer()
        {
            string ver = string.Empty;
            try
            {
                ver = (string)Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("DataAccess").GetValue("FullInstallVer", "");
            }
            catch { }
            return ver;
        }

        /// <summary>
        /// Shows the DownLoad dialog for remotingFile with a target in the Templates folder. Only
        /// when that dialog returns OK is the file run with "-Q", and the wizard waits until it
        /// exits. The local copy is deleted afterwards whether or not it was run.
        /// </summary>
        private void InstallDotNetFx(string remotingFile)
        {
            Application.DoEvents();
            string localFile = Environment.GetFolderPath(Environment.SpecialFolder.Templates) + @"\dotnetfx.exe";
            using (DownLoad downLoad = new DownLoad())
            {
                Application.DoEvents();
                downLoad.RemotingFile = remotingFile;
                downLoad.LocalFile = localFile;
                if (downLoad.ShowDialog() == DialogResult.OK)
                {
                    using (Process myProcess = new Process())
                    {
                        myProcess.StartInfo.FileName = localFile;
                        myProcess.StartInfo.Arguments = "-Q";
                        myProcess.Start();
                        myProcess.WaitForExit();
                        myProcess.Close();
                    }
                }
            }
            if (File.Exists(localFile)) File.Delete(localFile);
        }

        /// <summary>
        /// Same flow as InstallDotNetFx, but with the MDAC installer and its own local file name.
        /// </summary>
        private void InstallMDAC(string remotingFile)
        {
            Application.DoEvents();
            string localFile = Environment.GetFolderPath(Environment.SpecialFolder.Templates) + @"\mdac.exe";
            using (DownLoad downLoad = new DownLoad())
            {
                Application.DoEvents();
                downLoad.RemotingFile = remotingFile;
                downLoad.LocalFile = localFile;
                if (downLoad.ShowDialog() == DialogResult.OK)
                {
                    using (Process myProcess = new Process())
                    {
                        myProcess.StartInfo.FileName = localFile;
                        myProcess.StartInfo.Arguments = "-Q";
                        myProcess.Start();
                        myProcess.WaitForExit();
                        myProcess.Close();
                    }
                }
            }
            if (File.Exists(localFile)) File.Delete(localFile);
        }

        /// <summary>
        /// The first character of the required .NET version decides what happens. "1.1" gives 1,
        /// which writes an iexplore.exe.config pinning runtime v1.1.4322. "2.0" gives 2, which
        /// removes that file. Other versions leave the file untouched. Any failure, including a
        /// null version, is rethrown with a resource prefix, which aborts step 4.
        /// </summary>
        private void DeployDotNetVerForIE()
        {
            try
            {
                int netVer = int.Parse(_versionInfo.DotNetVer.Substring(0, 1));
                string sDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Internet Explorer\";
                if (netVer == 1)
                {
                    if (File.Exists(sDir + "iexplore.exe.config")) File.Delete(sDir + "iexplore.exe.config");
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(@"<?xml version =""1.0""?><configuration><startup><supportedRuntime version=""v1.1.4322"" /></startup></configuration>");
                    xmlDoc.Save(sDir + "iexplore.exe.config");
                }
                else if (netVer == 2)
                {
                    if (File.Exists(sDir + "iexplore.exe.config")) File.Delete(sDir + "iexplore.exe.config");
                }                
            }
            catch (Exception e)
            {
                throw new Exception(CResourceManager.GetValue("DEPLOYMENT.CREATECONFIGFILEERROR") + e.Message, e);
            }
        }

        /// <summary>
        /// Builds a code group name from the address and runs caspol twice at machine level: first
        /// to remove any group with that name, then to add it again. Removing first means
        /// re-running the wizard does not stack duplicate groups.
        /// </summary>
        private void DeployDotNetPermission()
        {
            try
            {
                string codeGroupName = "Online_" + _address.ToUpper().Replace("HTTP://", "").Replace("/", "_") + "Access";
                string path;
                // Only the exact string "2.0" selects the v2.0.50727 folder; any other version
                // uses v1.1.4322. The Windows folder is derived by stripping "system32" or
                // "system" from the lower-cased system directory.
                if (_versionInfo.DotNetVer == "2.0")
                    path = Environment.SystemDirectory.ToLower().Replace("system32", "").Replace("system", "") + @"Microsoft.NET\Framework\v2.0.50727\";
                else
                    path = Environment.SystemDirectory.ToLower().Replace("system32", "").Replace("system", "") + @"Microsoft.NET\Framework\v1.1.4322\";
                using (Process myProcess = new Process())
                {
                    myProcess.StartInfo.FileName = path + "caspol.exe";
                    myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    // The exit code is not checked, so a failed removal (for example, when no such
                    // group exists yet) does not stop the add that follows.
                    myProcess.StartInfo.Arguments = "-m -q -rg \"" + codeGroupName.Replace("\"", "") + "\"";
                    myProcess.StartInfo.CreateNoWindow = false;
                    myProcess.Start();
                    myProcess.WaitForExit();
                }
                using (Process myProcess = new Process())
                {
                    myProcess.StartInfo.FileName = path + "caspol.exe";
                    myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    // Adds a group under All_Code whose URL membership is the address followed by
                    // "*", granting FullTrust to everything under it. Double quotes are removed
                    // from the inserted values so they cannot break the quoted arguments.
                    myProcess.StartInfo.Arguments = @"-m -q -ag All_Code -url """ + _address.Replace("\"", "") + @"*"" FullTrust -name """ + codeGroupName.Replace("\"", "") + @""" -description ""Code Group grants full trust to Online System""";
                    myProcess.StartInfo.CreateNoWindow = false;
                    myProcess.Start();
                    myProcess.WaitForExit();
                }
                // Runs inside the same try block, so any zone-map failure is also reported as a
                // .NET configuration error.
                SetZoneMap();
            }
            catch (Exception e)
            {
                throw new Exception(CResourceManager.GetValue("DEPLOYMENT.DOTNETCONFIGURATIONERROR") + e.Message, e);
            }
        }

        private void SetZoneMap()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap", true);
            // A malformed address throws UriFormatException, and a missing ZoneMap key gives a
            // null key. Both end up in the caller's wrapper.
            Uri uri = new Uri(txtStep1Address.Text);
            // Unlike the pattern in SetupIETrustedSite, this one is anchored, so the whole host
            // must be a dotted IPv4 address.
            if (Regex.IsMatch(uri.Host, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$"))
            {
                if (key.OpenSubKey("Ranges") == null)
                {
                    key.CreateSubKey("Ranges");
                }
                key = key.OpenSubKey("Ranges", true);
                for (int index = 1; index < 9999; index++)
                {
                    if (key.OpenSubKey(string.Format("Range{0}", index.ToString())) == null)
                    {
                        key.CreateSubKey(string.Format("Range{0}", index.ToString()));
                        key = key.OpenSubKey(string.Format("Range{0}", index.ToString()), true);
                        key.SetValue(":Range", uri.Host);
                        key.SetValue("http", 2, RegistryValueKind.DWord);
                        break;
                    }
                }
            }
            else
            {
                if (key.OpenSubKey("Domains") == null)
                {
                    key.CreateSubKey("Domains");
                }
                key = key.OpenSubKey("Domains", true);
                string host = uri.Host.ToLower();
                if (host.StartsWith("www."))
                {
                    host = host.Replace("www.", "");
                    if (key.OpenSubKey(host) == null)
                    {
                        key.CreateSubKey(host);
                        key = key.OpenSubKey(host, true);
                        key.CreateSubKey("www");
                        key = key.OpenSubKey("www", true);
                        key.SetValue("http", 2, RegistryValueKind.DWord);
                    }
                }
            }
        }

        /// <summary>
        /// Hidden IE process started by WriteCookie. It is kept so that Deployment_Closing can end
        /// it.
        /// </summary>
        private Process _ieProcess;

        /// <summary>
        /// If Version.xml named a cookie page, opens _address + that page in a hidden IE, passing a
        /// fixed folder under CommonApplicationData as the asmpath query value. The wizard does not
        /// wait for it, and start errors are swallowed.
        /// </summary>
        private void WriteCookie()
        {
            try
            {
                string tmpPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Priratec_DRP_Files\";
                if (_versionInfo.CookieFile != null && _versionInfo.CookieFile.Length > 0)
                {
                    _ieProcess = new Process();
                    _ieProcess.StartInfo.FileName = "iexplore.exe";
                    _ieProcess.StartInfo.Arguments = _address + _versionInfo.CookieFile + "?asmpath=" + tmpPath;
                    _ieProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    _ieProcess.Start();
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs "regsvr32 /s" on mscorsec.dll from the same framework folder that
        /// DeployDotNetPermission chose, and waits for it to exit. The exit code and any errors are
        /// ignored.
        /// </summary>
        private void RegMSFile()
        {
            try
            {
                string path;
                if (_versionInfo.DotNetVer == "2.0")
                    path = Environment.SystemDirectory.ToLower().Replace("system32", "").Replace("system", "") + @"Microsoft.NET\Framework\v2.0.50727\";
                else
                    path = Environment.SystemDirectory.ToLower().Replace("system32", "").Replace("system", "") + @"Microsoft.NET\Framework\v1.1.4322\";
                using (Process myProcess = new Process())
                {
                    myProcess.StartInfo.FileName = "regsvr32.exe";
                    myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    myProcess.StartInfo.Arguments = " /s " + path + "mscorsec.dll";
                    myProcess.StartInfo.CreateNoWindow = false;
                    myProcess.Start();
                    myProcess.WaitForExit();
                }
            }
            catch { }
        }

        private string GetWebAddress()
        {
            try
            {
                ShellWindows shellWindows = new ShellWindows();
                foreach (InternetExplorer ie in shellWindows)
                {
                    string fullName = Path.GetFileNameWithoutExtension(ie.FullName).ToLower();
                    if (fullName.Equals("iexplore"))
                    {
                        if (ie.LocationURL.ToLower().IndexOf("login.aspx") > 0 && ie.LocationURL.ToLower().IndexOf("http://") == 0)
                        {
                            return ie.LocationURL.ToLower().Replace("login.aspx", "");
                        }
                        else if (ie.LocationURL.ToLower().IndexOf("main.aspx") > 0 && ie.LocationURL.ToLower().IndexOf("http://") == 0)
                        {
                            return ie.LocationURL.ToLower().Replace("main.aspx", "");
                        }
                    }
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Saves the typed address under a value named "LastestAddress" in a per-user key, creating
        /// the keys as needed. Failures are ignored and do not affect step 1.
        /// </summary>
        private void SetWebAddress(string address)
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE").CreateSubKey("Priratec").CreateSubKey("Online ERP");
                key.SetValue("LastestAddress", address);
                key.Flush();
                key.Close();
            }
            catch { }
        }

        /// <summary>
        /// Ends the hidden IE started by WriteCookie when the wizard closes. If that process has
        /// already exited, Kill throws, and the error is ignored.
        /// </summary>
        private void Deployment_Closing(object sender, CancelEventArgs e)
        {
            if (_ieProcess != null)
            {
                try
                {
                    _ieProcess.Kill();
                    _ieProcess.Dispose();
                }
                catch { }
            }
        }
    }
}
