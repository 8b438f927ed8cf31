/*
 * Drives the configuration tool's dialogs without a person. The channel settings dialogs must
 * produce the string arrays that the matching plug-ins parse. The radio dialogs must return the
 * contact info those plug-ins use. ConfigApp must keep channel and radio names unique when entries
 * are renamed in file mode. Modal dialogs are answered by callbacks from the ServerConnectionTests
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.IO.Ports;
using System.Windows.Forms;
using ConfigurationIO;
using PelteFen;
using Xunit;

namespace Tests
{
    // WinForms under Mono needs an X display (run the tests under xvfb-run).
    public class ConfigToolDialogTests
    {
        [Fact]
        public void SerialChannelDialogGivesDefaultsAndThePluginsHandshakeNames()
        {
            FHSPropertiesDlg dlg = new FHSPropertiesDlg();
            // The order is port, baud rate, parity, data bits, stop bits, handshake, timeout.
            Assert.Equal(new[] { "COM1", "115200", "None", "8", "One", "None", "2000" }, dlg.GetSettings());
            // The FHS and IFHS plug-ins read the Handshake enum names, case ignored.
            foreach (string name in Enum.GetNames(typeof(Handshake)))
            {
                // Only six values are given, so GetSettings appends the default timeout of 2000.
                dlg.SetSettings(new[] { "/dev/ttyS0", "9600", "Even", "7", "Two", name });
                Assert.Equal(new[] { "/dev/ttyS0", "9600", "Even", "7", "Two", name, "2000" }, dlg.GetSettings());
            }
        }

        [Fact]
        public void SnmpChannelDialogWritesWhatTheSnmpPluginsRead()
        {
            IHPropertiesDlg dlg = new IHPropertiesDlg("RLX-IFHE");
            // With logging off there are three values: flag, SNMP version and timeout. With
            // logging on, the log file name sits second.
            Assert.Equal(new[] { "False", "Version1", "2000" }, dlg.GetSettings());
            // Input case is normalised: "true" comes back as "True" and "version2" as "Version2".
            dlg.SetSettings(new[] { "true", "a.log", "version2", "5000" });
            Assert.Equal(new[] { "True", "a.log", "Version2", "5000" }, dlg.GetSettings());
            // With no timeout given, the earlier 5000 is not kept and the default 2000 returns.
            dlg.SetSettings(new[] { "false", "Version1" });
            Assert.Equal(new[] { "False", "Version1", "2000" }, dlg.GetSettings());
        }

        [Fact]
        public void FheChannelDialogsGiveTheTimeoutOrNothing()
        {
            Assert.Equal(new[] { "2000" }, new FHESettingsDlg().GetSettings());
            FHEPropertiesDlg dlg = new FHEPropertiesDlg();
            dlg.SetSettings(new[] { "2500" });
            Assert.Equal(new[] { "2500" }, dlg.GetSettings());
            // "2.5s" is not an integer, so GetSettings returns an empty array instead of a
            // timeout.
            dlg.SetSettings(new[] { "2.5s" });
            Assert.Empty(dlg.GetSettings());
        }

        /// <summary>
        /// Clicks the dialog's AcceptButton as soon as the modal loop shows it, then returns what
        /// show returned. A dialog without an AcceptButton makes PerformClick throw a
        /// NullReferenceException.
        /// </summary>
        static DialogResult Accept(Form dlg, Func<DialogResult> show)
        {
            dlg.Shown += (s, e) => dlg.AcceptButton.PerformClick();
            return show();
        }

        [Fact]
        public void RenamesInFileModeKeepEveryEntryAndTellRadiosTheirChannel()
        {
            // The file holds channel A with radios R1 and R2, plus an empty channel B.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".srvcfg");
            ChannelConfig a = new ChannelConfig { Name = "A", Type = "RLX_FHE", Settings = new[] { "2000" } };
            a.Nodes.Add(new RadioConfig(a) { Name = "R1", ContactInfo = new NodeContactInfo { ip = "127.0.0.1", port = 4001 } });
            a.Nodes.Add(new RadioConfig(a) { Name = "R2", ContactInfo = new NodeContactInfo { ip = "127.0.0.1", port = 4002 } });
            new ConfigIO().Save(file, new OPCServerSettings { qualifier = '.', updateTime = 2000, offlineUpdateTime = 9000 },
                new List<ChannelConfig> { a, new ChannelConfig { Name = "B", Type = "RLX_FHE", Settings = new[] { "2000" } } });

            ConfigApp app = null;
            string rename = null, channelOfRadio = null;
            Action<Form> answer = f =>
            {
                // The file dialogs have an editable combo box for the path; the test types the
                // temp file there and presses Open or Save.
                if (f.Text == "Select Configuration" || f.Text == "Save Configuration")
                {
                    ServerConnectionTests.Find(f, c => c is ComboBox && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                    ServerConnectionTests.Click(f, f.Text == "Save Configuration" ? "Save" : "Open");
                }
                else if (f is FHEPropertiesDlg)
                {
                    ((FHEPropertiesDlg)f).ChannelName = rename;
                    f.AcceptButton.PerformClick();
                }
                else if (f is FHERadioPropertiesDlg)
                {
                    // The radio dialog's read-only text box holds its channel's name, captured to
                    // show that the radio saw A's rename.
                    channelOfRadio = ServerConnectionTests.Find(f, c => c is TextBox && ((TextBox)c).ReadOnly).Text;
                    ((FHERadioPropertiesDlg)f).RadioName = rename;
                    f.AcceptButton.PerformClick();
                }
                else
                    f.Close();
            };
            // Constructing ConfigApp may open dialogs, so it also runs under Answer.
            ServerConnectionTests.Answer(() => app = new ConfigApp(), answer);
            TreeView tree = ServerConnectionTests.Field<TreeView>(app, "m_channelView");
            ServerConnectionTests.Answer(() => ServerConnectionTests.Call(app, "OpenXML"), answer);
            rename = "A2";
            // Renames channel A to A2 through its properties dialog.
            ServerConnectionTests.Answer(() => ServerConnectionTests.Call(app, "DisplayChannelProperties", tree.Nodes[0]), answer);
            // Names already taken: R2 as R1 and B as A2.
            rename = "R1";
            ServerConnectionTests.Answer(() => ServerConnectionTests.Call(app, "DisplayRadioProperties", tree.Nodes[0].Nodes[1]), answer);
            Assert.Equal("A2", channelOfRadio);
            rename = "A2";
            ServerConnectionTests.Answer(() => ServerConnectionTests.Call(app, "DisplayChannelProperties", tree.Nodes[1]), answer);
            // The tree is flattened channel by channel with its radios after it. The result shows
            // both refused renames left R2 and B as they were.
            Assert.Equal(new[] { "A2", "R1", "R2", "B" }, tree.Nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(n.Nodes.Cast<TreeNode>())).Select(n => n.Text));

            // The file is deleted first, so what Load reads next can only come from SaveXML.
            File.Delete(file);
            ServerConnectionTests.Answer(() => ServerConnectionTests.Call(app, "SaveXML"), answer);
            OPCServerSettings settings;
            string xml;
            // Radios are sorted within each channel and channels sorted by text, so the check does
            // not depend on the order in the saved file.
            Assert.Equal(new[] { "A2 R1 R2", "B" }, new ConfigIO().Load(file, out settings, out xml)
                .Select(c => string.Join(" ", new[] { c.Name }.Concat(c.Nodes.Select(r => r.Name).OrderBy(r => r)))).OrderBy(c => c));
            File.Delete(file);
        }

        [Fact]
        public void RadioDialogsReturnTheContactInfoTheirPluginsUse()
        {
            FHERadioPropertiesDlg fhe = new FHERadioPropertiesDlg();
            fhe.RadioName = "R1";
            fhe.ContactInfo = new NodeContactInfo { ip = "127.0.0.1", port = 4000 };
            Assert.Equal(DialogResult.OK, Accept(fhe, fhe.ShowDlg));
            // The FHE dialog keeps the IP and port and leaves community null.
            Assert.Equal(4000, fhe.ContactInfo.port);
            Assert.Null(fhe.ContactInfo.community);

            IHRadioPropertiesDlg ih = new IHRadioPropertiesDlg();
            ih.RadioName = "R2";
            ih.ContactInfo = new NodeContactInfo { ip = "127.0.0.1", port = 1161, community = "private" };
            Assert.Equal(DialogResult.OK, Accept(ih, ih.ShowDlg));
            // The whole contact info is compared, so the SNMP community must survive the dialog.
            Assert.Equal(new NodeContactInfo { ip = "127.0.0.1", port = 1161, community = "private" }, ih.ContactInfo);

            IFHSRadioPropertiesDlg ifhs = new IFHSRadioPropertiesDlg();
            ifhs.RadioName = "R3";
            // The IFHS radio is addressed only by address, with no IP or port.
            ifhs.ContactInfo = new NodeContactInfo { address = 7 };
            Assert.Equal(DialogResult.OK, Accept(ifhs, ifhs.ShowDlg));
            Assert.Equal(7u, ifhs.ContactInfo.address);
        }
    }
}
