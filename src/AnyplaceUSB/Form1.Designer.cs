namespace AnyplaceUSB
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.metroTabControl1 = new MetroFramework.Controls.MetroTabControl();
            this.SERVER = new MetroFramework.Controls.MetroTabPage();
            this.Button_Unshare = new MetroFramework.Controls.MetroButton();
            this.Button_Status = new MetroFramework.Controls.MetroButton();
            this.Button_Refresh = new MetroFramework.Controls.MetroButton();
            this.metroListView_HUB = new MetroFramework.Controls.MetroListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.listView_Device = new System.Windows.Forms.ListView();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.metroContextMenu1 = new MetroFramework.Controls.MetroContextMenu(this.components);
            this.sHAREToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.uNSHAREToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sTATUSToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disableCurrentConnectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Button_Share = new MetroFramework.Controls.MetroButton();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.CLIENT = new MetroFramework.Controls.MetroTabPage();
            this.metroButton_Remove = new MetroFramework.Controls.MetroButton();
            this.metroButton_CliStatus = new MetroFramework.Controls.MetroButton();
            this.metroButton_CliRefresh = new MetroFramework.Controls.MetroButton();
            this.listView_ClientDEV = new System.Windows.Forms.ListView();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.metroListView_Client = new MetroFramework.Controls.MetroListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.metroButton_AddDEV = new MetroFramework.Controls.MetroButton();
            this.metroButton_add = new MetroFramework.Controls.MetroButton();
            this.metroButton_disconnect = new MetroFramework.Controls.MetroButton();
            this.panel3 = new System.Windows.Forms.Panel();
            this.metroButton_connect = new MetroFramework.Controls.MetroButton();
            this.panel4 = new System.Windows.Forms.Panel();
            this.Button_minimize = new MetroFramework.Controls.MetroButton();
            this.timer_refreshCLI = new System.Windows.Forms.Timer(this.components);
            this.metroButton_disconnectall = new MetroFramework.Controls.MetroButton();
            this.contextMenuStrip1.SuspendLayout();
            this.metroTabControl1.SuspendLayout();
            this.SERVER.SuspendLayout();
            this.metroContextMenu1.SuspendLayout();
            this.CLIENT.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.notifyIcon1.BalloonTipText = "still working...";
            this.notifyIcon1.BalloonTipTitle = "Minimize to Tray";
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "AnyplaceUSB";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.DoubleClick += new System.EventHandler(this.NotifyIcon1_DoubleClick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem2,
            this.toolStripMenuItem3});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(107, 48);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(106, 22);
            this.toolStripMenuItem2.Text = "Open";
            this.toolStripMenuItem2.Click += new System.EventHandler(this.toolStripMenuItem2_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(106, 22);
            this.toolStripMenuItem3.Text = "Exit";
            this.toolStripMenuItem3.Click += new System.EventHandler(this.toolStripMenuItem3_Click);
            // 
            // metroTabControl1
            // 
            this.metroTabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.metroTabControl1.Controls.Add(this.SERVER);
            this.metroTabControl1.Controls.Add(this.CLIENT);
            this.metroTabControl1.ItemSize = new System.Drawing.Size(70, 34);
            this.metroTabControl1.Location = new System.Drawing.Point(23, 63);
            this.metroTabControl1.Name = "metroTabControl1";
            this.metroTabControl1.SelectedIndex = 1;
            this.metroTabControl1.Size = new System.Drawing.Size(644, 481);
            this.metroTabControl1.TabIndex = 0;
            this.metroTabControl1.UseSelectable = true;
            // 
            // SERVER
            // 
            this.SERVER.Controls.Add(this.Button_Unshare);
            this.SERVER.Controls.Add(this.Button_Status);
            this.SERVER.Controls.Add(this.Button_Refresh);
            this.SERVER.Controls.Add(this.metroListView_HUB);
            this.SERVER.Controls.Add(this.listView_Device);
            this.SERVER.Controls.Add(this.Button_Share);
            this.SERVER.Controls.Add(this.panel2);
            this.SERVER.Controls.Add(this.panel1);
            this.SERVER.HorizontalScrollbarBarColor = true;
            this.SERVER.HorizontalScrollbarHighlightOnWheel = false;
            this.SERVER.HorizontalScrollbarSize = 10;
            this.SERVER.Location = new System.Drawing.Point(4, 38);
            this.SERVER.Name = "SERVER";
            this.SERVER.Size = new System.Drawing.Size(602, 426);
            this.SERVER.TabIndex = 0;
            this.SERVER.Text = "&SERVER";
            this.SERVER.VerticalScrollbarBarColor = true;
            this.SERVER.VerticalScrollbarHighlightOnWheel = false;
            this.SERVER.VerticalScrollbarSize = 10;
            // 
            // Button_Unshare
            // 
            this.Button_Unshare.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.Button_Unshare.Location = new System.Drawing.Point(443, 398);
            this.Button_Unshare.Name = "Button_Unshare";
            this.Button_Unshare.Size = new System.Drawing.Size(75, 30);
            this.Button_Unshare.TabIndex = 13;
            this.Button_Unshare.Text = "UnShare";
            this.Button_Unshare.UseSelectable = true;
            this.Button_Unshare.Click += new System.EventHandler(this.Button_Unshare_Click);
            // 
            // Button_Status
            // 
            this.Button_Status.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.Button_Status.Location = new System.Drawing.Point(362, 398);
            this.Button_Status.Name = "Button_Status";
            this.Button_Status.Size = new System.Drawing.Size(75, 30);
            this.Button_Status.TabIndex = 12;
            this.Button_Status.Text = "Get Status";
            this.Button_Status.UseSelectable = true;
            this.Button_Status.Click += new System.EventHandler(this.Button_Status_Click);
            // 
            // Button_Refresh
            // 
            this.Button_Refresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.Button_Refresh.Location = new System.Drawing.Point(281, 398);
            this.Button_Refresh.Name = "Button_Refresh";
            this.Button_Refresh.Size = new System.Drawing.Size(75, 30);
            this.Button_Refresh.TabIndex = 11;
            this.Button_Refresh.Text = "Refresh";
            this.Button_Refresh.UseSelectable = true;
            this.Button_Refresh.Click += new System.EventHandler(this.Button_Refresh_Click);
            // 
            // metroListView_HUB
            // 
            this.metroListView_HUB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.metroListView_HUB.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.metroListView_HUB.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.metroListView_HUB.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.metroListView_HUB.FullRowSelect = true;
            this.metroListView_HUB.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.metroListView_HUB.LargeImageList = this.imageList1;
            this.metroListView_HUB.Location = new System.Drawing.Point(4, 4);
            this.metroListView_HUB.MultiSelect = false;
            this.metroListView_HUB.Name = "metroListView_HUB";
            this.metroListView_HUB.OwnerDraw = true;
            this.metroListView_HUB.Size = new System.Drawing.Size(184, 381);
            this.metroListView_HUB.SmallImageList = this.imageList1;
            this.metroListView_HUB.Style = MetroFramework.MetroColorStyle.Silver;
            this.metroListView_HUB.TabIndex = 10;
            this.metroListView_HUB.UseCompatibleStateImageBehavior = false;
            this.metroListView_HUB.UseSelectable = true;
            this.metroListView_HUB.View = System.Windows.Forms.View.Details;
            this.metroListView_HUB.SelectedIndexChanged += new System.EventHandler(this.MetroListView_HUB_SelectedIndexChanged);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "ICON_HUB.png");
            this.imageList1.Images.SetKeyName(1, "ICON_DEV.png");
            this.imageList1.Images.SetKeyName(2, "ICON_HID.png");
            this.imageList1.Images.SetKeyName(3, "ICON_MSC.png");
            this.imageList1.Images.SetKeyName(4, "ICON_USB.png");
            // 
            // listView_Device
            // 
            this.listView_Device.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listView_Device.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listView_Device.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2});
            this.listView_Device.ContextMenuStrip = this.metroContextMenu1;
            this.listView_Device.ForeColor = System.Drawing.Color.DimGray;
            this.listView_Device.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listView_Device.HideSelection = false;
            this.listView_Device.LargeImageList = this.imageList1;
            this.listView_Device.Location = new System.Drawing.Point(194, 3);
            this.listView_Device.MultiSelect = false;
            this.listView_Device.Name = "listView_Device";
            this.listView_Device.Size = new System.Drawing.Size(405, 382);
            this.listView_Device.SmallImageList = this.imageList1;
            this.listView_Device.TabIndex = 9;
            this.listView_Device.UseCompatibleStateImageBehavior = false;
            this.listView_Device.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.listView_Device_ItemSelectionChanged);
            // 
            // metroContextMenu1
            // 
            this.metroContextMenu1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sHAREToolStripMenuItem,
            this.uNSHAREToolStripMenuItem,
            this.sTATUSToolStripMenuItem,
            this.disableCurrentConnectionToolStripMenuItem});
            this.metroContextMenu1.Name = "metroContextMenu1";
            this.metroContextMenu1.Size = new System.Drawing.Size(225, 92);
            this.metroContextMenu1.Opening += new System.ComponentModel.CancelEventHandler(this.MetroContextMenu1_Opening);
            // 
            // sHAREToolStripMenuItem
            // 
            this.sHAREToolStripMenuItem.Name = "sHAREToolStripMenuItem";
            this.sHAREToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.sHAREToolStripMenuItem.Text = "SHARE";
            this.sHAREToolStripMenuItem.Click += new System.EventHandler(this.sHAREToolStripMenuItem_Click);
            // 
            // uNSHAREToolStripMenuItem
            // 
            this.uNSHAREToolStripMenuItem.Name = "uNSHAREToolStripMenuItem";
            this.uNSHAREToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.uNSHAREToolStripMenuItem.Text = "UNSHARE";
            this.uNSHAREToolStripMenuItem.Click += new System.EventHandler(this.uNSHAREToolStripMenuItem_Click);
            // 
            // sTATUSToolStripMenuItem
            // 
            this.sTATUSToolStripMenuItem.Name = "sTATUSToolStripMenuItem";
            this.sTATUSToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.sTATUSToolStripMenuItem.Text = "STATUS";
            this.sTATUSToolStripMenuItem.Click += new System.EventHandler(this.sTATUSToolStripMenuItem_Click);
            // 
            // disableCurrentConnectionToolStripMenuItem
            // 
            this.disableCurrentConnectionToolStripMenuItem.Name = "disableCurrentConnectionToolStripMenuItem";
            this.disableCurrentConnectionToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.disableCurrentConnectionToolStripMenuItem.Text = "Disable current connection";
            this.disableCurrentConnectionToolStripMenuItem.Click += new System.EventHandler(this.disableCurrentConnectionToolStripMenuItem_Click);
            // 
            // Button_Share
            // 
            this.Button_Share.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.Button_Share.Location = new System.Drawing.Point(524, 398);
            this.Button_Share.Name = "Button_Share";
            this.Button_Share.Size = new System.Drawing.Size(75, 30);
            this.Button_Share.TabIndex = 4;
            this.Button_Share.Text = "Share";
            this.Button_Share.UseSelectable = true;
            this.Button_Share.Click += new System.EventHandler(this.Button_Share_Click);
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.panel2.Location = new System.Drawing.Point(190, 4);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(1, 388);
            this.panel2.TabIndex = 3;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Location = new System.Drawing.Point(3, 391);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(606, 1);
            this.panel1.TabIndex = 2;
            // 
            // CLIENT
            // 
            this.CLIENT.Controls.Add(this.metroButton_disconnectall);
            this.CLIENT.Controls.Add(this.metroButton_Remove);
            this.CLIENT.Controls.Add(this.metroButton_CliStatus);
            this.CLIENT.Controls.Add(this.metroButton_CliRefresh);
            this.CLIENT.Controls.Add(this.listView_ClientDEV);
            this.CLIENT.Controls.Add(this.metroListView_Client);
            this.CLIENT.Controls.Add(this.metroButton_AddDEV);
            this.CLIENT.Controls.Add(this.metroButton_add);
            this.CLIENT.Controls.Add(this.metroButton_disconnect);
            this.CLIENT.Controls.Add(this.panel3);
            this.CLIENT.Controls.Add(this.metroButton_connect);
            this.CLIENT.Controls.Add(this.panel4);
            this.CLIENT.HorizontalScrollbarBarColor = true;
            this.CLIENT.HorizontalScrollbarHighlightOnWheel = false;
            this.CLIENT.HorizontalScrollbarSize = 10;
            this.CLIENT.Location = new System.Drawing.Point(4, 38);
            this.CLIENT.Name = "CLIENT";
            this.CLIENT.Size = new System.Drawing.Size(636, 439);
            this.CLIENT.TabIndex = 1;
            this.CLIENT.Text = "CLIENT";
            this.CLIENT.VerticalScrollbarBarColor = true;
            this.CLIENT.VerticalScrollbarHighlightOnWheel = false;
            this.CLIENT.VerticalScrollbarSize = 10;
            // 
            // metroButton_Remove
            // 
            this.metroButton_Remove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.metroButton_Remove.Location = new System.Drawing.Point(275, 367);
            this.metroButton_Remove.Name = "metroButton_Remove";
            this.metroButton_Remove.Size = new System.Drawing.Size(85, 30);
            this.metroButton_Remove.TabIndex = 16;
            this.metroButton_Remove.Text = "Remove";
            this.metroButton_Remove.UseSelectable = true;
            this.metroButton_Remove.Click += new System.EventHandler(this.metroButton_Remove_Click);
            // 
            // metroButton_CliStatus
            // 
            this.metroButton_CliStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.metroButton_CliStatus.Location = new System.Drawing.Point(366, 367);
            this.metroButton_CliStatus.Name = "metroButton_CliStatus";
            this.metroButton_CliStatus.Size = new System.Drawing.Size(85, 30);
            this.metroButton_CliStatus.TabIndex = 15;
            this.metroButton_CliStatus.Text = "Status";
            this.metroButton_CliStatus.UseSelectable = true;
            this.metroButton_CliStatus.Click += new System.EventHandler(this.metroButton_CliStatus_Click);
            // 
            // metroButton_CliRefresh
            // 
            this.metroButton_CliRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.metroButton_CliRefresh.Location = new System.Drawing.Point(2, 367);
            this.metroButton_CliRefresh.Name = "metroButton_CliRefresh";
            this.metroButton_CliRefresh.Size = new System.Drawing.Size(85, 30);
            this.metroButton_CliRefresh.TabIndex = 14;
            this.metroButton_CliRefresh.Text = "Refresh";
            this.metroButton_CliRefresh.UseSelectable = true;
            this.metroButton_CliRefresh.Click += new System.EventHandler(this.metroButton_CliRefresh_Click);
            // 
            // listView_ClientDEV
            // 
            this.listView_ClientDEV.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listView_ClientDEV.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listView_ClientDEV.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader4});
            this.listView_ClientDEV.HideSelection = false;
            this.listView_ClientDEV.LargeImageList = this.imageList1;
            this.listView_ClientDEV.Location = new System.Drawing.Point(193, 4);
            this.listView_ClientDEV.MultiSelect = false;
            this.listView_ClientDEV.Name = "listView_ClientDEV";
            this.listView_ClientDEV.Size = new System.Drawing.Size(443, 350);
            this.listView_ClientDEV.SmallImageList = this.imageList1;
            this.listView_ClientDEV.TabIndex = 13;
            this.listView_ClientDEV.UseCompatibleStateImageBehavior = false;
            this.listView_ClientDEV.SelectedIndexChanged += new System.EventHandler(this.listView_ClientDEV_SelectedIndexChanged);
            // 
            // metroListView_Client
            // 
            this.metroListView_Client.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.metroListView_Client.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.metroListView_Client.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3});
            this.metroListView_Client.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.metroListView_Client.FullRowSelect = true;
            this.metroListView_Client.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.metroListView_Client.LargeImageList = this.imageList1;
            this.metroListView_Client.Location = new System.Drawing.Point(4, 4);
            this.metroListView_Client.MultiSelect = false;
            this.metroListView_Client.Name = "metroListView_Client";
            this.metroListView_Client.OwnerDraw = true;
            this.metroListView_Client.Size = new System.Drawing.Size(184, 354);
            this.metroListView_Client.SmallImageList = this.imageList1;
            this.metroListView_Client.Style = MetroFramework.MetroColorStyle.Silver;
            this.metroListView_Client.TabIndex = 12;
            this.metroListView_Client.UseCompatibleStateImageBehavior = false;
            this.metroListView_Client.UseSelectable = true;
            this.metroListView_Client.View = System.Windows.Forms.View.Details;
            this.metroListView_Client.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.metroListView_Client_ItemSelectionChanged);
            // 
            // metroButton_AddDEV
            // 
            this.metroButton_AddDEV.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.metroButton_AddDEV.Location = new System.Drawing.Point(184, 367);
            this.metroButton_AddDEV.Name = "metroButton_AddDEV";
            this.metroButton_AddDEV.Size = new System.Drawing.Size(85, 30);
            this.metroButton_AddDEV.TabIndex = 11;
            this.metroButton_AddDEV.Text = "Add Device";
            this.metroButton_AddDEV.UseSelectable = true;
            this.metroButton_AddDEV.Click += new System.EventHandler(this.metroButton_AddDEV_Click);
            // 
            // metroButton_add
            // 
            this.metroButton_add.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.metroButton_add.Location = new System.Drawing.Point(93, 367);
            this.metroButton_add.Name = "metroButton_add";
            this.metroButton_add.Size = new System.Drawing.Size(85, 30);
            this.metroButton_add.TabIndex = 10;
            this.metroButton_add.Text = "Add Server";
            this.metroButton_add.UseSelectable = true;
            this.metroButton_add.Click += new System.EventHandler(this.metroButton_add_Click);
            // 
            // metroButton_disconnect
            // 
            this.metroButton_disconnect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.metroButton_disconnect.Location = new System.Drawing.Point(457, 367);
            this.metroButton_disconnect.Name = "metroButton_disconnect";
            this.metroButton_disconnect.Size = new System.Drawing.Size(85, 30);
            this.metroButton_disconnect.TabIndex = 9;
            this.metroButton_disconnect.Text = "Disconnect";
            this.metroButton_disconnect.UseSelectable = true;
            this.metroButton_disconnect.Click += new System.EventHandler(this.metroButton_disconnect_Click);
            // 
            // panel3
            // 
            this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.panel3.Location = new System.Drawing.Point(190, 4);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(1, 357);
            this.panel3.TabIndex = 8;
            // 
            // metroButton_connect
            // 
            this.metroButton_connect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.metroButton_connect.Location = new System.Drawing.Point(548, 367);
            this.metroButton_connect.Name = "metroButton_connect";
            this.metroButton_connect.Size = new System.Drawing.Size(85, 30);
            this.metroButton_connect.TabIndex = 7;
            this.metroButton_connect.Text = "Connect";
            this.metroButton_connect.UseSelectable = true;
            this.metroButton_connect.Click += new System.EventHandler(this.metroButton_connect_Click);
            // 
            // panel4
            // 
            this.panel4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel4.Location = new System.Drawing.Point(3, 360);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(640, 1);
            this.panel4.TabIndex = 5;
            // 
            // Button_minimize
            // 
            this.Button_minimize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.Button_minimize.Location = new System.Drawing.Point(585, 550);
            this.Button_minimize.Name = "Button_minimize";
            this.Button_minimize.Size = new System.Drawing.Size(75, 30);
            this.Button_minimize.TabIndex = 1;
            this.Button_minimize.Text = "Minimize";
            this.Button_minimize.UseSelectable = true;
            this.Button_minimize.Click += new System.EventHandler(this.Button_minimize_Click);
            // 
            // timer_refreshCLI
            // 
            this.timer_refreshCLI.Interval = 500;
            this.timer_refreshCLI.Tick += new System.EventHandler(this.timer_refreshCLI_Tick);
            // 
            // metroButton_disconnectall
            // 
            this.metroButton_disconnectall.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.metroButton_disconnectall.Location = new System.Drawing.Point(457, 406);
            this.metroButton_disconnectall.Name = "metroButton_disconnectall";
            this.metroButton_disconnectall.Size = new System.Drawing.Size(85, 30);
            this.metroButton_disconnectall.TabIndex = 17;
            this.metroButton_disconnectall.Text = "Disconnect All";
            this.metroButton_disconnectall.UseSelectable = true;
            this.metroButton_disconnectall.Click += new System.EventHandler(this.metroButton_disconnectall_Click);
            // 
            // Form1
            // 
            this.ApplyImageInvert = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(690, 600);
            this.Controls.Add(this.Button_minimize);
            this.Controls.Add(this.metroTabControl1);
            this.Name = "Form1";
            this.Text = "AnyplaceUSB";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Resize += new System.EventHandler(this.Form1_Resize);
            this.contextMenuStrip1.ResumeLayout(false);
            this.metroTabControl1.ResumeLayout(false);
            this.SERVER.ResumeLayout(false);
            this.metroContextMenu1.ResumeLayout(false);
            this.CLIENT.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private MetroFramework.Controls.MetroTabControl metroTabControl1;
        private MetroFramework.Controls.MetroTabPage SERVER;
        private MetroFramework.Controls.MetroTabPage CLIENT;
        private MetroFramework.Controls.MetroButton Button_minimize;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private MetroFramework.Controls.MetroButton Button_Share;
        private MetroFramework.Controls.MetroButton metroButton_connect;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ListView listView_Device;
        private MetroFramework.Controls.MetroListView metroListView_HUB;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private MetroFramework.Controls.MetroButton Button_Refresh;
        private MetroFramework.Controls.MetroButton Button_Status;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private MetroFramework.Controls.MetroContextMenu metroContextMenu1;
        private System.Windows.Forms.ToolStripMenuItem sHAREToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sTATUSToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem uNSHAREToolStripMenuItem;
        private MetroFramework.Controls.MetroButton Button_Unshare;
        private System.Windows.Forms.ToolStripMenuItem disableCurrentConnectionToolStripMenuItem;
        private MetroFramework.Controls.MetroButton metroButton_add;
        private MetroFramework.Controls.MetroButton metroButton_disconnect;
        private MetroFramework.Controls.MetroButton metroButton_AddDEV;
        private MetroFramework.Controls.MetroButton metroButton_CliRefresh;
        private System.Windows.Forms.ListView listView_ClientDEV;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private MetroFramework.Controls.MetroListView metroListView_Client;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private MetroFramework.Controls.MetroButton metroButton_CliStatus;
        private MetroFramework.Controls.MetroButton metroButton_Remove;
        private System.Windows.Forms.Timer timer_refreshCLI;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
        private MetroFramework.Controls.MetroButton metroButton_disconnectall;
    }
}
