using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace TortaliaSoftware.Common.Gui
{
    /// <summary>
    /// The product, its version, company, web site, sales and support addresses, and the licence state.
    /// </summary>
    internal class frmAbout : Form
    {
        public frmAbout(string productName, string caption, string companyName, string webSite, string salesEmail, string supportEmail, string additionalInfo)
        {
            Text = "About " + productName;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(420, 220);
            Label info = new Label
            {
                Name = "lblInfo",
                Location = new Point(12, 12),
                Size = new Size(396, 160),
                Text = caption + Environment.NewLine + companyName + Environment.NewLine + webSite + Environment.NewLine
                       + "Sales: " + salesEmail + Environment.NewLine + "Support: " + supportEmail + Environment.NewLine
                       + Environment.NewLine + additionalInfo
            };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(333, 185) };
            Controls.AddRange(new Control[] { info, ok });
            AcceptButton = ok;
            CancelButton = ok;
        }
    }

    /// <summary>
    /// Shown while the program runs unlicensed: the licence state, a link to buy it, registration,
    /// and going on with the trial.
    /// </summary>
    internal class frmNag : Form
    {
        private readonly ILicenseInterface _license;

        public frmNag(ILicenseInterface license, string buyUrl)
        {
            _license = license;
            Text = "Trial Version";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(420, 150);
            Label info = new Label { Name = "lblInfo", Location = new Point(12, 12), Size = new Size(396, 90), Text = license.AdditionalInfo };
            Button buy = new Button { Name = "btnBuy", Text = "Buy Now", Location = new Point(12, 115), Size = new Size(100, 23) };
            buy.Click += (s, e) =>
            {
                try
                {
                    ProcessUtil.Shell(buyUrl, string.Empty, ProcessWindowStyle.Normal, false);
                }
                catch (Exception ex)
                {
                    GuiException.HandleException(ex);
                }
            };
            Button register = new Button { Name = "btnRegister", Text = "Enter Code", Location = new Point(118, 115), Size = new Size(100, 23) };
            register.Click += (s, e) =>
            {
                new frmRegistration(_license).ShowDialog(this);
                info.Text = _license.AdditionalInfo;
            };
            Button trial = new Button { Name = "btnContinue", Text = "Continue", DialogResult = DialogResult.OK, Location = new Point(308, 115), Size = new Size(100, 23) };
            Controls.AddRange(new Control[] { info, buy, register, trial });
            AcceptButton = trial;
            CancelButton = trial;
            ActiveControl = trial;
        }
    }

    /// <summary>
    /// Checks the licence again and shows its state.
    /// </summary>
    internal class frmRegistration : Form
    {
        public frmRegistration(ILicenseInterface license)
        {
            Text = "Registration";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(420, 130);
            Label info = new Label { Name = "lblInfo", Location = new Point(12, 12), Size = new Size(396, 70) };
            Button check = new Button { Name = "btnCheck", Text = "Check", Location = new Point(12, 95) };
            check.Click += (s, e) => info.Text = (license.CheckLicense() ? "Valid. " : "Not valid. ") + license.AdditionalInfo;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(333, 95) };
            Controls.AddRange(new Control[] { info, check, ok });
            AcceptButton = ok;
            CancelButton = ok;
            Load += (s, e) => check.PerformClick();
        }
    }
}
