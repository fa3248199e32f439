/*
 * Modal dialog that asks for one line of text and reports whether it was confirmed. Execute shows
 * the form and reads bOK once it closes. button2 and Enter in the text box set bOK before closing,
 * and button1 closes without setting it, so the out string stays null.
 */
namespace Briromex.Password
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// Summary description for Password.
    /// </summary>
    public partial class Password : Form
    {
        /// <summary>
        /// Only the constructor sets this back to false.
        /// </summary>
        private bool bOK;

        public Password()
        {
            //
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();

            this.bOK = false;
        }

        private void Password_Load(object sender, System.EventArgs e)
        {
        }

        public bool Execute(out string strPassworteingabe)
        {
            // Blocks until one of the handlers calls Close, so bOK is final when read.
            this.ShowDialog();
            bool bResult = this.bOK;
            strPassworteingabe = null;
            if (bResult)
                strPassworteingabe = this.textBox1.Text;
            return bResult;
        }

        private void button2_Click(object sender, EventArgs e)
        {
            this.bOK = true;
            this.Close();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
            // The Enter key confirms just like button2.
            if (e.KeyCode == Keys.Enter)
            {
                this.bOK = true;
                this.Close();
            }
        }
    }
}
