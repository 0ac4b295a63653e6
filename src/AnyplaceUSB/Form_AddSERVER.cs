/*
 * A dialog asking for one server name; the caller reads serverName after ShowDialog returns OK,
 * and it stays null after Cancel.
 */
using System;
using System.Windows.Forms;
using MetroFramework.Forms;
using MetroFramework.Controls;

namespace AnyplaceUSB
{
    public class Form_AddSERVER : MetroForm
    {
        public string serverName;

        private Label label_Server;
        private TextBox textBox_Server;
        private MetroButton metroButton_OK;
        private MetroButton metroButton_Cancel;

        public Form_AddSERVER()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label_Server = new Label() { Text = "Server", Location = new System.Drawing.Point(23, 70), AutoSize = true };
            this.textBox_Server = new TextBox() { Name = "textBox_Server", Location = new System.Drawing.Point(130, 68), Size = new System.Drawing.Size(200, 20) };
            this.metroButton_OK = new MetroButton() { Name = "metroButton_OK", Text = "OK", Location = new System.Drawing.Point(174, 110), Size = new System.Drawing.Size(75, 30) };
            this.metroButton_Cancel = new MetroButton() { Name = "metroButton_Cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(255, 110), Size = new System.Drawing.Size(75, 30) };
            this.metroButton_OK.Click += new EventHandler(this.metroButton_OK_Click);
            this.Controls.AddRange(new Control[] { label_Server, textBox_Server, metroButton_OK, metroButton_Cancel });
            this.AcceptButton = this.metroButton_OK;
            this.CancelButton = this.metroButton_Cancel;
            this.ClientSize = new System.Drawing.Size(360, 160);
            this.Name = "Form_AddSERVER";
            this.Text = "Add Server";
        }

        private void metroButton_OK_Click(object sender, EventArgs e)
        {
            // Unlike the device dialog, empty text is kept as "" rather than turned into null.
            serverName = textBox_Server.Text;
            this.DialogResult = DialogResult.OK;
        }
    }
}
