/*
 * Keeps two list views of TagConfig rows, each showing name and type and carrying its TagConfig in
 * Tag. FillList replaces a list from an array, and the ConfiguredTags setter also drops same-named
 * tags from the available list. MoveSelected shifts selected rows across on Add, Remove or a
 * double click, and the getter rebuilds the array from the configured rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using ConfigurationIO;

namespace PelteFen {
	/// <summary>
	/// Picks a radio's tags: the selected tags move between the available list and the configured
	/// list, and ConfiguredTags returns the configured list in its order. Set AvailableTags before
	/// ConfiguredTags.
	/// </summary>
	public class AddTagDlg : Form {

		private System.ComponentModel.IContainer components = null;
		private Label label1;
		private Label label2;
		private ListView m_available;
		private ColumnHeader availableName;
		private ColumnHeader availableType;
		private ListView m_configured;
		private ColumnHeader configuredName;
		private ColumnHeader configuredType;
		private Button m_addButton;
		private Button m_removeButton;
		private Button m_okButton;
		private Button m_cancelButton;

		/// <summary>
		/// The server's separator between channel, radio and tag names.
		/// </summary>
		private char m_qualifier;

		public AddTagDlg() {
			InitializeComponent();
		}

		public char Qualifier {
			set { m_qualifier = value; }
		}

		public TagConfig[] AvailableTags {
			set { FillList(m_available, value); }
		}

		public TagConfig[] ConfiguredTags {
			get {
				TagConfig[] tags = new TagConfig[m_configured.Items.Count];
				for(int i = 0; i < tags.Length; ++i) {
					// Each row's Tag holds the TagConfig that FillList put there and that travels
					// with the row when it moves, so the original objects come back in display
					// order.
					tags[i] = (TagConfig)m_configured.Items[i].Tag;
				}
				return tags;
			}
			set {
				FillList(m_configured, value);
				// A configured tag is no longer offered as available.
				foreach(TagConfig tag in value) {
					// Matching is by name only: the first available row with that name is removed,
					// and the search for that tag stops.
					foreach(ListViewItem item in m_available.Items) {
						if(((TagConfig)item.Tag).name == tag.name) {
							item.Remove();
							break;
						}
					}
				}
			}
		}

		private void FillList(ListView list, TagConfig[] tags) {
			list.BeginUpdate();
			// Clearing first makes each set replace the list rather than add to it.
			list.Items.Clear();
			foreach(TagConfig tag in tags) {
				ListViewItem item = new ListViewItem(new string[] { tag.name, tag.type });
				item.Tag = tag;
				list.Items.Add(item);
			}
			list.EndUpdate();
		}

		private void MoveSelected(ListView from, ListView to) {
			// The selection is copied first because removing items changes SelectedItems while it
			// is being enumerated.
			List<ListViewItem> selected = new List<ListViewItem>();
			foreach(ListViewItem item in from.SelectedItems) {
				selected.Add(item);
			}
			from.BeginUpdate();
			to.BeginUpdate();
			foreach(ListViewItem item in selected) {
				// A ListViewItem must leave its list before another list accepts it.
				item.Remove();
				to.Items.Add(item);
			}
			to.EndUpdate();
			from.EndUpdate();
		}

		private void OnAdd(object sender, EventArgs e) {
			MoveSelected(m_available, m_configured);
		}

		private void OnRemove(object sender, EventArgs e) {
			MoveSelected(m_configured, m_available);
		}

		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent() {
			this.label1 = new Label();
			this.label2 = new Label();
			this.m_available = new ListView();
			this.availableName = new ColumnHeader();
			this.availableType = new ColumnHeader();
			this.m_configured = new ListView();
			this.configuredName = new ColumnHeader();
			this.configuredType = new ColumnHeader();
			this.m_addButton = new Button();
			this.m_removeButton = new Button();
			this.m_okButton = new Button();
			this.m_cancelButton = new Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new Size(79, 13);
			this.label1.TabIndex = 6;
			this.label1.Text = "Available tags:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point(323, 9);
			this.label2.Name = "label2";
			this.label2.Size = new Size(87, 13);
			this.label2.TabIndex = 7;
			this.label2.Text = "Configured tags:";
			// 
			// m_available
			// 
			this.m_available.Columns.AddRange(new ColumnHeader[] {
			this.availableName,
			this.availableType});
			this.m_available.FullRowSelect = true;
			this.m_available.HideSelection = false;
			this.m_available.Location = new Point(12, 25);
			this.m_available.Name = "m_available";
			this.m_available.Size = new Size(245, 250);
			this.m_available.TabIndex = 0;
			this.m_available.UseCompatibleStateImageBehavior = false;
			this.m_available.View = View.Details;
			this.m_available.DoubleClick += new EventHandler(this.OnAdd);
			// 
			// availableName
			// 
			this.availableName.Text = "Tag Name";
			this.availableName.Width = 160;
			// 
			// availableType
			// 
			this.availableType.Text = "Data Type";
			this.availableType.Width = 70;
			// 
			// m_configured
			// 
			this.m_configured.Columns.AddRange(new ColumnHeader[] {
			this.configuredName,
			this.configuredType});
			this.m_configured.FullRowSelect = true;
			this.m_configured.HideSelection = false;
			this.m_configured.Location = new Point(326, 25);
			this.m_configured.Name = "m_configured";
			this.m_configured.Size = new Size(249, 250);
			this.m_configured.TabIndex = 3;
			this.m_configured.UseCompatibleStateImageBehavior = false;
			this.m_configured.View = View.Details;
			this.m_configured.DoubleClick += new EventHandler(this.OnRemove);
			// 
			// configuredName
			// 
			this.configuredName.Text = "Tag Name";
			this.configuredName.Width = 160;
			// 
			// configuredType
			// 
			this.configuredType.Text = "Data Type";
			this.configuredType.Width = 70;
			// 
			// m_addButton
			// 
			this.m_addButton.Location = new Point(263, 110);
			this.m_addButton.Name = "m_addButton";
			this.m_addButton.Size = new Size(57, 23);
			this.m_addButton.TabIndex = 1;
			this.m_addButton.Text = "&Add >";
			this.m_addButton.UseVisualStyleBackColor = true;
			this.m_addButton.Click += new EventHandler(this.OnAdd);
			// 
			// m_removeButton
			// 
			this.m_removeButton.Location = new Point(263, 139);
			this.m_removeButton.Name = "m_removeButton";
			this.m_removeButton.Size = new Size(57, 23);
			this.m_removeButton.TabIndex = 2;
			this.m_removeButton.Text = "< &Remove";
			this.m_removeButton.UseVisualStyleBackColor = true;
			this.m_removeButton.Click += new EventHandler(this.OnRemove);
			// 
			// m_okButton
			// 
			this.m_okButton.DialogResult = DialogResult.OK;
			this.m_okButton.Location = new Point(419, 286);
			this.m_okButton.Name = "m_okButton";
			this.m_okButton.Size = new Size(75, 23);
			this.m_okButton.TabIndex = 4;
			this.m_okButton.Text = "&OK";
			this.m_okButton.UseVisualStyleBackColor = true;
			// 
			// m_cancelButton
			// 
			this.m_cancelButton.DialogResult = DialogResult.Cancel;
			this.m_cancelButton.Location = new Point(500, 286);
			this.m_cancelButton.Name = "m_cancelButton";
			this.m_cancelButton.Size = new Size(75, 23);
			this.m_cancelButton.TabIndex = 5;
			this.m_cancelButton.Text = "&Cancel";
			this.m_cancelButton.UseVisualStyleBackColor = true;
			// 
			// AddTagDlg
			// 
			this.AcceptButton = this.m_okButton;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.m_cancelButton;
			this.ClientSize = new Size(587, 321);
			this.Controls.Add(this.m_cancelButton);
			this.Controls.Add(this.m_okButton);
			this.Controls.Add(this.m_removeButton);
			this.Controls.Add(this.m_addButton);
			this.Controls.Add(this.m_configured);
			this.Controls.Add(this.m_available);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddTagDlg";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Add/Remove Tags";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
