/*
 * Fills an about dialog with text and a picture taken from two caller-supplied structs, which are
 * set through Settings and ExtendedSettings before the form is shown. When the form first appears,
 * OnShown copies each field into its control. A null field gives empty text, or built-in company
 * and notice text for those two boxes. Each paint draws either the image or the icon below the
 * banner, and clicking the link passes its stored path to Process.Start.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
namespace VeldeLor
{
    #region Common About data structure
    /// <summary>
    /// Because this is a struct, assigning it to Settings copies it, so later edits to the caller's
    /// variable do not reach the dialog.
    /// </summary>
    public struct VeldeLor_AboutData
    {
        public bool beta;
        public string appName;
        public string appVersion1;
        public string appVersion2;
        public string appVersion3;
        public string companyInfo;
        public string disclaimer;
        public string copyWriteDates;
        /// <summary>
        /// Chooses which of image or icon OnDraw uses; the other field is ignored.
        /// </summary>
        public bool isImage;
        public Icon icon;
        public Image image;
    };

    /// <summary>
    /// The release-notes link appears only when both fields are non-null.
    /// </summary>
    public struct VeldeLor_AboutDataExt
    {
        public string appReadme;
        public string appReadmeFile;
    };
    #endregion
    public partial class AboutBox : 
		System.Windows.Forms.Form

    {
        /// <summary>
        /// Left edge shared by the drawn icon and by the text boxes placed in the designer code;
        /// Y_ICON_POS puts the icon level with the version labels at x = 90.
        /// </summary>
        public const int X_ICON_POS = 12;
        public const int Y_ICON_POS = 113;

        public AboutBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shown fires only on first display, so both settings must be assigned before Show or
        /// ShowDialog; values set later never reach these controls.
        /// </summary>
        private void OnShown(object sender, EventArgs e)
        {

            // The code below goes back and generates text 
            //  based on the defaults or user values pushed into the dll.
            this.Text = "About " + m_data.appName;
            if (m_data.appName != null)
            {
                m_appName.Text = m_data.appName;
            }
            else
            {
                m_appName.Text = "";
            }

            if (m_data.appVersion1 != null)
            {
                m_version1.Text = m_data.appVersion1;
                // For example, appVersion1 "2.1" with beta set gives "2.1  ** BETA ** ".
                if (m_data.beta == true) //this may not useful yet to customers
                {
                    m_version1.Text += "  ** BETA ** ";
                }
            }
            else
            {
                // A null version with beta set still shows the marker alone.
                if (m_data.beta == true) //this may not useful yet to customers
                {
                    m_version1.Text = "  ** BETA ** ";
                }
                else
                {
                    m_version1.Text = "";
                }
            }

            if (m_data.appVersion2 != null)
            {
                m_version2.Text = m_data.appVersion2;
            }
            else
            {
                m_version2.Text = "";
            }

            if (m_data.appVersion3 != null)
            {
                m_version3.Text = m_data.appVersion3;
            }
            else
            {
                m_version3.Text = "";
            }

            // A null field brings in built-in text, while an empty string shows an empty box.
            if (m_data.companyInfo != null)
            {
                m_companyInfo.Text = m_data.companyInfo;
            }
            else
            {// Default Company Info
                m_companyInfo.Text = " BelveVik Technology, Inc.\n";
                m_companyInfo.Text += " 100 Example Street, 3rd Floor\n";
                m_companyInfo.Text += " Springfield, ST 00000-0000 USA \n";
                m_companyInfo.Text += "\n";
                m_companyInfo.Text += " Phone: \t\t 555.010.0100\n";
                m_companyInfo.Text += " Fax:\t\t 555.010.0101\n";
                m_companyInfo.Text += " Web:\t\t www.vendor.example \n";
                m_companyInfo.Text += " e-mail:\t\t info@vendor.example ";
            }
            if (m_data.disclaimer != null)
            {
                m_disclaimer.Text = m_data.disclaimer;
            }
            else
            {
                m_disclaimer.Text = "Copyright© 2004-2012 BelveVik Technology Inc. \n";
                m_disclaimer.Text += "    This computer program is protected by copyright ";
                m_disclaimer.Text += "law and international treaties. Unauthorized ";
                m_disclaimer.Text += "reproduction or distribution  of this program, or any ";
                m_disclaimer.Text += "portion of it, may result in severe civil and criminal ";
                m_disclaimer.Text += "penalties,  and will be prosecuted to the maximum extent ";
                m_disclaimer.Text += "permissible under the law.";

            }
            // The path is stored as the label's first link data, which OnClickReleaseNotes reads
            // back.
            if (m_extData.appReadme != null && m_extData.appReadmeFile != null)
            {
                m_readme.Text = m_extData.appReadme;
                m_readme.Links[0].LinkData = m_extData.appReadmeFile;
            }
            else
            {
                m_readme.Text = "";
            }
            //Version data
            m_aboutVersion.Text = "";
        }

        /// <summary>
        /// The getter returns a copy, so changing a field of the result has no effect until the
        /// whole struct is assigned back.
        /// </summary>
        public VeldeLor_AboutData Settings
        {
            set
            {
                m_data = value;
            }
            get
            {
                return m_data;
            }
        }

        public VeldeLor_AboutDataExt ExtendedSettings
        {
            set
            {
                m_extData = value;
            }

            get
            {
                return m_extData;
            }
        }

        /// <summary>
        /// Runs on every repaint using the current m_data. It draws nothing when the selected field
        /// is null.
        /// </summary>
        private void OnDraw(object sender, PaintEventArgs e)
        {
            if (m_data.isImage == true)
            {
                if (m_data.image != null)
                {
                    e.Graphics.DrawImage(m_data.image, X_ICON_POS, Y_ICON_POS);
                }
            }
            else
            {
                if (m_data.icon != null)
                {
                    e.Graphics.DrawIcon(m_data.icon, X_ICON_POS, Y_ICON_POS);
                }
            }
        }

        /// <summary>
        /// Any exception from starting the stored path is caught and reported in an error box
        /// instead of reaching the caller.
        /// </summary>
        private void OnClickReleaseNotes(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(e.Link.LinkData as string);
            }
            catch (Exception)
            {
                MessageBox.Show("Failed to load release notes.",
                    "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    };
}
