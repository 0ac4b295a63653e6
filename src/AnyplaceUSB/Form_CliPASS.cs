/*
 * A dialog asking for a password twice in masked boxes; Passwod is set only when both entries
 * match, and the dialog result tells the caller whether to read it.
 */
using System;
using System.Windows.Forms;
using MetroFramework.Forms;
using MetroFramework.Controls;

namespace AnyplaceUSB
{
    public class Form_CliPASS : MetroForm
    {
        public string Passwod;

        private Label label_Password;
        private TextBox textBox_Password;
        private Label label_Confirm;
        private TextBox textBox_Confirm;
        private MetroButton metroButton_OK;
        private MetroButton metroButton_Cancel;

        public Form_CliPASS()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label_Password = new Label() { Text = "Password", Location = new System.Drawing.Point(23, 70), AutoSize = true };
            this.textBox_Password = new TextBox() { Name = "textBox_Password", UseSystemPasswordChar = true, Location = new System.Drawing.Point(130, 68), Size = new System.Drawing.Size(200, 20) };
            this.label_Confirm = new Label() { Text = "Confirm", Location = new System.Drawing.Point(23, 100), AutoSize = true };
            this.textBox_Confirm = new TextBox() { Name = "textBox_Confirm", UseSystemPasswordChar = true, Location = new System.Drawing.Point(130, 98), Size = new System.Drawing.Size(200, 20) };
            this.metroButton_OK = new MetroButton() { Name = "metroButton_OK", Text = "OK", Location = new System.Drawing.Point(174, 140), Size = new System.Drawing.Size(75, 30) };
            this.metroButton_Cancel = new MetroButton() { Name = "metroButton_Cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(255, 140), Size = new System.Drawing.Size(75, 30) };
            this.metroButton_OK.Click += new EventHandler(this.metroButton_OK_Click);
            this.Controls.AddRange(new Control[] { label_Password, textBox_Password, label_Confirm, textBox_Confirm, metroButton_OK, metroButton_Cancel });
            this.AcceptButton = this.metroButton_OK;
            this.CancelButton = this.metroButton_Cancel;
            this.ClientSize = new System.Drawing.Size(360, 190);
            this.Name = "Form_CliPASS";
            this.Text = "Authorization password";
        }

        private void metroButton_OK_Click(object sender, EventArgs e)
        {
            if (textBox_Password.Text != textBox_Confirm.Text)
            {
                // Setting DialogResult closes the modal form, so a mismatch ends the dialog as if
                // cancelled, with no message, leaving Passwod unchanged.
                this.DialogResult = DialogResult.Cancel;
                return;
            }
            Passwod = textBox_Password.Text;
            this.DialogResult = DialogResult.OK;
        }
    }
}
