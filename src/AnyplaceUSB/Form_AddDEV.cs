/*
 * A dialog that collects a device's IP address and TCP port as raw text; once ShowDialog returns
 * OK, the caller reads the public IP and TCP_PORT fields.
 */
using System;
using System.Windows.Forms;
using MetroFramework.Forms;
using MetroFramework.Controls;

namespace AnyplaceUSB
{
    public class Form_AddDEV : MetroForm
    {
        public string IP;
        public string TCP_PORT;

        private Label label_IP;
        private TextBox textBox_IP;
        private Label label_Port;
        private TextBox textBox_Port;
        private MetroButton metroButton_OK;
        private MetroButton metroButton_Cancel;

        public Form_AddDEV()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label_IP = new Label() { Text = "IP", Location = new System.Drawing.Point(23, 70), AutoSize = true };
            this.textBox_IP = new TextBox() { Name = "textBox_IP", Location = new System.Drawing.Point(130, 68), Size = new System.Drawing.Size(200, 20) };
            this.label_Port = new Label() { Text = "TCP port", Location = new System.Drawing.Point(23, 100), AutoSize = true };
            this.textBox_Port = new TextBox() { Name = "textBox_Port", Location = new System.Drawing.Point(130, 98), Size = new System.Drawing.Size(200, 20) };
            this.metroButton_OK = new MetroButton() { Name = "metroButton_OK", Text = "OK", Location = new System.Drawing.Point(174, 140), Size = new System.Drawing.Size(75, 30) };
            this.metroButton_Cancel = new MetroButton() { Name = "metroButton_Cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(255, 140), Size = new System.Drawing.Size(75, 30) };
            this.metroButton_OK.Click += new EventHandler(this.metroButton_OK_Click);
            this.Controls.AddRange(new Control[] { label_IP, textBox_IP, label_Port, textBox_Port, metroButton_OK, metroButton_Cancel });
            this.AcceptButton = this.metroButton_OK;
            this.CancelButton = this.metroButton_Cancel;
            this.ClientSize = new System.Drawing.Size(360, 190);
            this.Name = "Form_AddDEV";
            this.Text = "Add Device";
        }

        private void metroButton_OK_Click(object sender, EventArgs e)
        {
            // An empty box becomes null rather than "", so the caller can tell a missing value;
            // the text is passed on unparsed.
            IP = textBox_IP.Text.Length == 0 ? null : textBox_IP.Text;
            TCP_PORT = textBox_Port.Text.Length == 0 ? null : textBox_Port.Text;
            this.DialogResult = DialogResult.OK;
        }
    }
}
