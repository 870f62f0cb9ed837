/*
 * Lets the user choose whether the license manager runs on this machine or on another host, and
 * set the port. The form loads the saved host and port into both groups of fields, and each radio
 * button enables only its own group. Test and Apply both validate only the active group first.
 * Test then copies the values into a temporary config, which is discarded after the connection
 * attempt. Apply copies them into the config loaded at construction, saves it and closes the form.
 */
using System;
using System.Windows.Forms;
using RalreTra.Engine.Registration;
using System.IO;

namespace RalreTra.Setup
{
    internal partial class frmLicenseManagerSetup : Form
    {
        private Program m_prog;
        private LicenseManagerConfig m_config;

        internal frmLicenseManagerSetup()
            : this(null)
        {
        }
        internal frmLicenseManagerSetup(Program prog) 
        {
            InitializeComponent();
            m_prog = prog;
            m_config = new LicenseManagerConfig();

            // The local and remote port boxes both start from the same saved port, so switching
            // modes keeps that value.
            txtLocalPort.Text = m_config.Port.ToString();
            txtRemoteHost.Text = m_config.Host;
            txtRemotePort.Text = m_config.Port.ToString();

            // Setting rblRemote.Checked below raises CheckedChanged, which calls SetBoxState
            // again, so the enabled state follows the final choice.
            SetBoxState();
            if (txtRemoteHost.Text != "localhost")
            {
                rblRemote.Checked = true;
            }

            // The file name is appended directly to BASE_PATH, so BASE_PATH must end with a
            // backslash. Without the executable, only the remote option can be chosen.
            if (!File.Exists(m_prog.Args["BASE_PATH"] + "RalreTra.LicenseManager.exe"))
            {
                rblRemote.Checked = true;
                rblLocal.Enabled = false;
            }
        }

        /// <summary>
        /// Enables each label and box only while its own radio button is checked, so exactly one
        /// group is editable at a time.
        /// </summary>
        private void SetBoxState()
        {
            txtLocalPort.Enabled = rblLocal.Checked;
            lblLocalPort.Enabled = rblLocal.Checked;
            txtRemoteHost.Enabled = rblRemote.Checked;
            lblRemoteHost.Enabled = rblRemote.Checked;
            txtRemotePort.Enabled = rblRemote.Checked;
            lblRemotePort.Enabled = rblRemote.Checked;
        }

        private void rblLocal_CheckedChanged(object sender, EventArgs e)
        {
            SetBoxState();
        }

        private void rblRemote_CheckedChanged(object sender, EventArgs e)
        {
            SetBoxState();
        }

        /// <summary>
        /// The config built here is separate from m_config, so a test never changes what Apply will
        /// save.
        /// </summary>
        private void btnTest_Click(object sender, EventArgs e)
        {
            if (!CheckValues())
            {
                return;
            }

            Cursor = Cursors.WaitCursor;
            btnTest.Enabled = false;
            // DoEvents lets the wait cursor and the disabled button paint before the blocking
            // connection call.
            Application.DoEvents();
            try
            {
                using (LicenseManagerConfig config = new LicenseManagerConfig())
                {
                    SetConfig(config);
                    LicenseServerProxy connection = config.GetConnection();
                    try
                    {
                        // Any exception from GetState counts as a failed connection. The host and
                        // port are logged with the message.
                        connection.GetState();
                        MessageBox.Show(this, "Connection successful!");
                    }
                    catch (Exception te)
                    {
                        MessageBox.Show(this, "Unable to connect to the license manager, ensure that the service is started and listening on the given port");
                        m_prog.LogWrite("Error while trying to connect to license manager. H={0} P={1} Message={2}", config.Host, config.Port, te.Message );
                    }
                }
            }
            finally
            {
                Cursor = Cursors.Default;
                btnTest.Enabled = true;
            }
        }


        /// <summary>
        /// int.Parse can run without a guard here because both callers run CheckValues first. Local
        /// mode always writes the host as localhost.
        /// </summary>
        private void SetConfig(LicenseManagerConfig config)
        {
            if (rblLocal.Checked)
            {
                config.Host = "localhost";
                config.Port = int.Parse(txtLocalPort.Text);
            }
            else
            {
                config.Host = txtRemoteHost.Text;
                config.Port = int.Parse(txtRemotePort.Text);
            }
        }

        /// <summary>
        /// If validation fails, the form stays open and nothing is saved.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            if (!CheckValues())
            {
                return;
            }

            SetConfig(m_config);
            m_config.Save();
            MessageBox.Show(this, "Configuration saved");
            Close();
        }

        /// <summary>
        /// Only checks that the text parses as an integer: "8080" passes, while "80a" or an empty
        /// box fails. In remote mode, a host made only of spaces is also rejected.
        /// </summary>
        private bool CheckValues()
        {
            if (rblLocal.Checked)
            {
                int port;
                if (!int.TryParse(txtLocalPort.Text, out port))
                {
                    lblValidator.Text = "* Enter a valid Port";
                    txtLocalPort.Focus();
                    return false;
                }
            }
            else
            {
                int port;
                if (!int.TryParse(txtRemotePort.Text, out port))
                {
                    lblValidator.Text = "* Enter a valid Port";
                    txtRemotePort.Focus();
                    return false;
                }
                if (txtRemoteHost.Text.Trim().Length == 0)
                {
                    lblValidator.Text = "* Enter a valid host";
                    txtRemoteHost.Focus();
                    return false;
                }
            }
            // Clears any message left by an earlier failed check.
            lblValidator.Text = "";
            return true;
        }
    }
}
