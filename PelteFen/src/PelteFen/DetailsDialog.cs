/*
 * Shows text in a read-only, non-wrapping box with OK and Save buttons; the static Show overloads
 * build the dialog, run it modally and dispose it when it closes. Each constructor calls
 * InitializeComponent before setting Message or the caption, because the text box exists only
 * after it runs and the designer caption it sets would otherwise overwrite the constructor's. Save
 * asks for a .txt file, writes the box line by line and then closes the dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace PelteFen {
	
	public class DetailsDialog : Form {
		
		private IContainer components = null;
		private RichTextBox m_text;
		private Button m_save;
		private Button m_OK;

		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent() {
			this.m_text = new RichTextBox();
			this.m_save = new Button();
			this.m_OK = new Button();
			this.SuspendLayout();
			// 
			// m_text
			// 
			this.m_text.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
			this.m_text.Location = new Point(12, 12);
			this.m_text.Name = "m_text";
			this.m_text.ReadOnly = true;
			this.m_text.Size = new Size(286, 183);
			this.m_text.TabIndex = 0;
			this.m_text.Text = "";
			this.m_text.WordWrap = false;
			// 
			// m_save
			// 
			this.m_save.Anchor = AnchorStyles.Bottom;
			this.m_save.Location = new Point(158, 201);
			this.m_save.Name = "m_save";
			this.m_save.Size = new Size(75, 23);
			this.m_save.TabIndex = 1;
			this.m_save.Text = "Save";
			this.m_save.UseVisualStyleBackColor = true;
			this.m_save.Click += new EventHandler(this.OnSaveDetails);
			// 
			// m_OK
			// 
			this.m_OK.Anchor = AnchorStyles.Bottom;
			this.m_OK.DialogResult = DialogResult.OK;
			this.m_OK.Location = new Point(77, 201);
			this.m_OK.Name = "m_OK";
			this.m_OK.Size = new Size(75, 23);
			this.m_OK.TabIndex = 2;
			this.m_OK.Text = "OK";
			this.m_OK.UseVisualStyleBackColor = true;
			// 
			// DetailsDialog
			// 
			this.AcceptButton = this.m_OK;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(310, 236);
			this.Controls.Add(this.m_OK);
			this.Controls.Add(this.m_save);
			this.Controls.Add(this.m_text);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DetailsDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Event Details";
			this.ResumeLayout(false);
		}

		#endregion
		
		/// <summary>
		/// Shows the message modally and disposes the dialog once it closes.
		/// </summary>
		public static void Show(string message) {
			using(DetailsDialog dlg = new DetailsDialog(message)) {
				dlg.ShowDialog();
			}
		}

		public static void Show(string message, string caption) {
			using(DetailsDialog dlg = new DetailsDialog(message, caption)) {
				dlg.ShowDialog();
			}
		}

		public DetailsDialog() {
			InitializeComponent();
			// Clears the designer caption so the title bar is blank.
			this.Text = "";
		}

		/// <summary>
		/// Fills the text box like the two-argument constructor but leaves the title bar blank.
		/// </summary>
		public DetailsDialog(string message) {
			InitializeComponent();
			this.Message = message;
			this.Text = "";
		}

		public DetailsDialog(string message, string caption) {
			InitializeComponent();
			this.Message = message;
			this.Text = caption;
		}

		/// <summary>
		/// Write-only: callers cannot read the text back through this property.
		/// </summary>
		public string Message {
			set {
				m_text.Text = value;
			}
		}

		/// <summary>
		/// Runs on the Save button's Click, as wired in InitializeComponent.
		/// </summary>
		private void OnSaveDetails(object sender, EventArgs e) {
			using(SaveFileDialog dlg = new SaveFileDialog()) {
				dlg.AddExtension = true;
				dlg.DefaultExt = ".txt";
				dlg.DereferenceLinks = true;
				dlg.Filter = "Text files (*.txt)|*.txt";
				// The picker opens in the folder the application started from.
				dlg.InitialDirectory = Application.StartupPath;
				dlg.Title = "Save Configuration";
				if(dlg.ShowDialog() == DialogResult.OK) {
					// Disposing the writer below also closes this stream.
					Stream fileStream = dlg.OpenFile();
					using(StreamWriter writer = new StreamWriter(fileStream)) {
						// Each line is rewritten with WriteLine, so the file gets the writer's
						// line endings whatever the text held.
						foreach(string data in m_text.Lines) {
							writer.WriteLine(data);
						}
						writer.Flush();
						writer.Close();
					}
					// A successful save also closes this dialog; cancelling the file picker leaves
					// it open.
					Close();
				}
			}
		}
	}
}
