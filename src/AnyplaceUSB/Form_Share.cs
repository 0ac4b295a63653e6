/*
 * A dialog gathering sharing options: port, description, authorization with a password, encryption
 * and compression. On OK each control is copied into its public Share_ field for the caller to
 * read; after Cancel those fields keep their defaults (0, null, false).
 */
using System;
using System.Windows.Forms;
using MetroFramework.Forms;
using MetroFramework.Controls;

namespace AnyplaceUSB
{
    public class Form_Share : MetroForm
    {
        public int Share_NetSetting;
        public string Share_Description;
        public bool Share_Auth;
        public string Share_Password;
        public bool Share_Crypt;
        public bool Share_Compress;

        private Label label_Port;
        private NumericUpDown numericUpDown_Port;
        private Label label_Description;
        private TextBox textBox_Description;
        private CheckBox checkBox_Auth;
        private TextBox textBox_Password;
        private CheckBox checkBox_Crypt;
        private CheckBox checkBox_Compress;
        private MetroButton metroButton_OK;
        private MetroButton metroButton_Cancel;

        public Form_Share()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label_Port = new Label() { Text = "TCP port", Location = new System.Drawing.Point(23, 70), AutoSize = true };
            this.numericUpDown_Port = new NumericUpDown() { Name = "numericUpDown_Port", Minimum = 1, Maximum = 65535, Location = new System.Drawing.Point(130, 68), Size = new System.Drawing.Size(200, 20) };
            this.label_Description = new Label() { Text = "Description", Location = new System.Drawing.Point(23, 100), AutoSize = true };
            this.textBox_Description = new TextBox() { Name = "textBox_Description", Location = new System.Drawing.Point(130, 98), Size = new System.Drawing.Size(200, 20) };
            this.checkBox_Auth = new CheckBox() { Name = "checkBox_Auth", Text = "Authorization", Location = new System.Drawing.Point(23, 130), AutoSize = true };
            this.textBox_Password = new TextBox() { Name = "textBox_Password", UseSystemPasswordChar = true, Location = new System.Drawing.Point(130, 128), Size = new System.Drawing.Size(200, 20) };
            this.checkBox_Crypt = new CheckBox() { Name = "checkBox_Crypt", Text = "Encryption", Location = new System.Drawing.Point(23, 160), AutoSize = true };
            this.checkBox_Compress = new CheckBox() { Name = "checkBox_Compress", Text = "Compression", Location = new System.Drawing.Point(130, 160), AutoSize = true };
            this.metroButton_OK = new MetroButton() { Name = "metroButton_OK", Text = "OK", Location = new System.Drawing.Point(174, 200), Size = new System.Drawing.Size(75, 30) };
            this.metroButton_Cancel = new MetroButton() { Name = "metroButton_Cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(255, 200), Size = new System.Drawing.Size(75, 30) };
            this.metroButton_OK.Click += new EventHandler(this.metroButton_OK_Click);
            this.Controls.AddRange(new Control[] { label_Port, numericUpDown_Port, label_Description, textBox_Description, checkBox_Auth, textBox_Password, checkBox_Crypt, checkBox_Compress, metroButton_OK, metroButton_Cancel });
            this.AcceptButton = this.metroButton_OK;
            this.CancelButton = this.metroButton_Cancel;
            this.ClientSize = new System.Drawing.Size(360, 250);
            this.Name = "Form_Share";
            this.Text = "Share";
        }

        private void metroButton_OK_Click(object sender, EventArgs e)
        {
            Share_NetSetting = (int)numericUpDown_Port.Value;
            Share_Description = textBox_Description.Text;
            Share_Auth = checkBox_Auth.Checked;
            // The password is copied whether or not Authorization is checked; Share_Auth tells the
            // caller whether it applies.
            Share_Password = textBox_Password.Text;
            Share_Crypt = checkBox_Crypt.Checked;
            Share_Compress = checkBox_Compress.Checked;
            this.DialogResult = DialogResult.OK;
        }
    }
}
