/*
 * Downloads one remote file to a local path on a background thread while this borderless, topmost
 * form shows byte progress and a Cancel button. Set RemotingFile and LocalFile before the form
 * loads, because OnLoad starts DownThread straight away. DownThread calls DownLoadFile and
 * marshals DialogResult back to the UI thread, which ends a ShowDialog call: OK on success, Cancel
 * on cancel or error. Clicking Cancel sets a flag that the read loop checks after each chunk.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Net;

namespace Priratec.Windows.Forms.ClientDeployment
{
	/// <summary>
	/// 檔案下載
	/// </summary>
	public class DownLoad : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set by the Cancel button on the UI thread and polled by the download loop on the worker
		/// thread.
		/// </summary>
		private bool _isCancel;
		private string _title="";
		/// <summary>
		/// Remembers a Value set before the form loads, so OnLoad can apply it to the bar.
		/// </summary>
		private int _value=0;
		private string _remotingFile;
		private string _localFile;
		private Thread _thread;
		private System.Windows.Forms.GroupBox gBox;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.ProgressBar pBar;

		public DownLoad()
		{
			InitializeComponent();
			SetResource();
		}

		public string LocalFile
		{
			get{return(_localFile);}
			set{_localFile = value;}
		}

		public string RemotingFile
		{
			get{return(_remotingFile);}
			set{_remotingFile = value;}
		}

		public string Title
		{
			get{return(_title);}
			set
			{
				_title = value;
				gBox.Text = _title;
			}
		}

		public int MaxValue
		{
			get{return(pBar.Maximum);}
			set{pBar.Maximum = value;}
		}
		public int Value
		{
			get{return(pBar.Value);}
			set
			{
				_value=value;
				// Caps the bar at Maximum, e.g. Maximum 100 and value 150 shows 100.
				if(_value<pBar.Maximum)
					pBar.Value=_value;
				else
					pBar.Value=pBar.Maximum;
			}
		}

		private void InitializeComponent()
		{
			this.gBox = new System.Windows.Forms.GroupBox();
			this.pBar = new System.Windows.Forms.ProgressBar();
			this.btnCancel = new System.Windows.Forms.Button();
			this.gBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// gBox
			// 
			this.gBox.Controls.Add(this.pBar);
			this.gBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.gBox.Location = new System.Drawing.Point(0, 0);
			this.gBox.Name = "gBox";
			this.gBox.Size = new System.Drawing.Size(306, 32);
			this.gBox.TabIndex = 2;
			this.gBox.TabStop = false;
			// 
			// pBar
			// 
			this.pBar.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pBar.Location = new System.Drawing.Point(3, 16);
			this.pBar.Name = "pBar";
			this.pBar.Size = new System.Drawing.Size(300, 13);
			this.pBar.Step = 1;
			this.pBar.TabIndex = 0;
			// 
			// btnCancel
			// 
			this.btnCancel.Dock = System.Windows.Forms.DockStyle.Right;
			this.btnCancel.Location = new System.Drawing.Point(231, 32);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 26);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// DownLoad
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.FromArgb(189, 222, 231);
			this.ClientSize = new System.Drawing.Size(306, 58);
			this.ControlBox = false;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.gBox);
			this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "DownLoad";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Download";
			this.TopMost = true;
			this.gBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			pBar.Value=_value;
			gBox.Text=_title;
			_isCancel=false;
			// The download blocks, so it runs off the UI thread. Every control update inside it
			// goes through Invoke.
			_thread=new Thread(new ThreadStart(DownThread));
			_thread.Start();
		}
		private void DownThread()
		{
			try
			{
				try
				{
					if(DownLoadFile(_remotingFile,_localFile))
						Invoke(new MethodInvoker(delegate{DialogResult=DialogResult.OK;}));
					else
						Invoke(new MethodInvoker(delegate{DialogResult=DialogResult.Cancel;}));
				}
				catch (Exception expError)
				{
					// Sets the result before the message box appears, so the dialog's caller sees
					// Cancel.
					Invoke(new MethodInvoker(delegate{DialogResult=DialogResult.Cancel;}));
					string message="";
					// ZH-CN and any culture not listed fall through to the simplified Chinese
					// message.
					switch(System.Threading.Thread.CurrentThread.CurrentCulture.Name.ToUpper())
					{
						case "ZH-TW":
							message="無法更新程序,請關閉IE后重新打開網站進行更新.";
							break;
						case "EN-US":
							message="Update error,Please open DRP programe after close all IE windows";
							break;
						case "ZH-CN":
						default:
							message="无法更新程序,请关闭IE后重新打开网站进行更新.";
							break;
					}
					MessageBox.Show(message + "\n{ " + expError.Message + " }") ;
				}
			}
			finally
			{
				// If no result was set, the form is closed from the UI thread so the dialog cannot
				// stay open.
				if(DialogResult==DialogResult.None && IsHandleCreated) BeginInvoke(new MethodInvoker(Close));
				_thread.Abort();
			}
			System.Threading.Thread.Sleep(500);
		}

		/// <param name="remotingFile">Source</param>
		/// <param name="localFile">Destination</param>
		public bool DownLoadFile(string remotingFile, string localFile)
		{
			bool success=false;
			FileStream outputFileStream=null;
			try
			{
				// Deletes any old copy first, so a failed download never leaves the previous file
				// behind.
				if(File.Exists(localFile)) File.Delete(localFile);
				string lastDirectory;
				lastDirectory=Path.GetDirectoryName(localFile);

				if(!Directory.Exists(lastDirectory)) Directory.CreateDirectory(lastDirectory);

				WebRequest webReq = System.Net.WebRequest.Create(remotingFile); // * Protocol independent

				webReq.Credentials = CredentialCache.DefaultCredentials; // * Applies to LAN Authentication
				webReq.Timeout = int.MaxValue;

				if(GlobalProxySelection.Select != null && GlobalProxySelection.Select is WebProxy)
				{
					WebProxy vProxy = (WebProxy)GlobalProxySelection.Select;
					if (vProxy != null)
					{
						vProxy.Credentials = CredentialCache.DefaultCredentials;
						webReq.Proxy = vProxy;
					}
				}
				WebResponse webRes  = webReq.GetResponse();
				Stream stream = webRes.GetResponseStream();

				// Used as the bar maximum when the server reports no length (ContentLength -1). A
				// length of exactly 0 skips the download and returns false.
				long fileLength=100000000; 
				long bytesReceived=0;

				if (webRes.ContentLength != 0)
				{
					if (webRes.ContentLength > 0) fileLength = webRes.ContentLength;
					Invoke(new MethodInvoker(delegate{pBar.Value=0; pBar.Maximum=(int) fileLength;}));
					outputFileStream = new FileStream(localFile, FileMode.Create, FileAccess.Write);

					byte[] buffer = new byte[5120];
					int bytesRead;
					while((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
					{
						outputFileStream.Write(buffer, 0, bytesRead);
						bytesReceived=bytesReceived+bytesRead;
						Invoke(new MethodInvoker(delegate{pBar.Value=(int)bytesReceived;}));
						// The chunk just read is written before the flag is checked.
						if(_isCancel == true)
						{
							success=false;
							break;
						}
					}
					Invoke(new MethodInvoker(delegate{pBar.Value=pBar.Maximum;}));
					stream.Close();
					outputFileStream.Close();
					// Succeeds only if the loop ended because the stream was exhausted, not
					// because of a cancel.
					if(_isCancel == false)
						success = true;
				}
				webRes.Close();
			}
			catch (Exception exp)
			{
				// Closes and deletes the partial file, then rethrows so DownThread can report the
				// error.
				if(outputFileStream != null) outputFileStream.Close();
				try
				{
					if(File.Exists(localFile))
						File.Delete(localFile);
				}
				catch
				{}
				throw(exp);
			}
			return(success);
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			_isCancel = true;
		}

		private void SetResource()
		{
			// Replaces the designer's "Cancel" caption with the localized text.
			this.btnCancel.Text=CResourceManager.GetValue("DOWNLOAD.CANCEL");
		}
	}
}
