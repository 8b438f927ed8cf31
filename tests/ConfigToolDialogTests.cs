using System;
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
            Assert.Equal(new[] { "COM1", "115200", "None", "8", "One", "None", "2000" }, dlg.GetSettings());
            // The FHS and IFHS plug-ins read the Handshake enum names, case ignored.
            foreach (string name in Enum.GetNames(typeof(Handshake)))
            {
                dlg.SetSettings(new[] { "/dev/ttyS0", "9600", "Even", "7", "Two", name });
                Assert.Equal(new[] { "/dev/ttyS0", "9600", "Even", "7", "Two", name, "2000" }, dlg.GetSettings());
            }
        }

        [Fact]
        public void SnmpChannelDialogWritesWhatTheSnmpPluginsRead()
        {
            IHPropertiesDlg dlg = new IHPropertiesDlg("RLX-IFHE");
            Assert.Equal(new[] { "False", "Version1", "2000" }, dlg.GetSettings());
            dlg.SetSettings(new[] { "true", "a.log", "version2", "5000" });
            Assert.Equal(new[] { "True", "a.log", "Version2", "5000" }, dlg.GetSettings());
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
            dlg.SetSettings(new[] { "2.5s" });
            Assert.Empty(dlg.GetSettings());
        }

        static DialogResult Accept(Form dlg, Func<DialogResult> show)
        {
            dlg.Shown += (s, e) => dlg.AcceptButton.PerformClick();
            return show();
        }

        [Fact]
        public void RadioDialogsReturnTheContactInfoTheirPluginsUse()
        {
            FHERadioPropertiesDlg fhe = new FHERadioPropertiesDlg();
            fhe.RadioName = "R1";
            fhe.ContactInfo = new NodeContactInfo { ip = "127.0.0.1", port = 4000 };
            Assert.Equal(DialogResult.OK, Accept(fhe, fhe.ShowDlg));
            Assert.Equal(4000, fhe.ContactInfo.port);
            Assert.Null(fhe.ContactInfo.community);

            IHRadioPropertiesDlg ih = new IHRadioPropertiesDlg();
            ih.RadioName = "R2";
            ih.ContactInfo = new NodeContactInfo { ip = "127.0.0.1", port = 1161, community = "private" };
            Assert.Equal(DialogResult.OK, Accept(ih, ih.ShowDlg));
            Assert.Equal(new NodeContactInfo { ip = "127.0.0.1", port = 1161, community = "private" }, ih.ContactInfo);

            IFHSRadioPropertiesDlg ifhs = new IFHSRadioPropertiesDlg();
            ifhs.RadioName = "R3";
            ifhs.ContactInfo = new NodeContactInfo { address = 7 };
            Assert.Equal(DialogResult.OK, Accept(ifhs, ifhs.ShowDlg));
            Assert.Equal(7u, ifhs.ContactInfo.address);
        }
    }
}
