/*
 * Shows a modal picker of network devices: on first display it parses the NetworkModulesAddress
 * app setting, lists every device ActiveDevices reports there with its IP, MAC and name, and the
 * caller reads the chosen IP back through GetSelectedIPAddress after OK.
 */
using System;
using System.Configuration;
using System.Net;
using System.Windows.Forms;
using TorleTor;

namespace BRIRARIAClockDemo
{
    /// <summary>
    /// Lists the network modules that answer at the address of the NetworkModulesAddress setting
    /// (App.config); OK hands back the selected module's IP address.
    /// </summary>
    public class FrmActiveNetworkModules : Form
    {
        public FrmActiveNetworkModules()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the first column, which holds the IP. MultiSelect is off, so at most one row is
        /// selected, and an empty string means none is.
        /// </summary>
        public string GetSelectedIPAddress()
        {
            return modulesListView.SelectedItems.Count > 0 ? modulesListView.SelectedItems[0].Text : string.Empty;
        }

        private void FrmActiveNetworkModules_Shown(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            IPAddress address = IPAddress.Parse(ConfigurationManager.AppSettings["NetworkModulesAddress"]);
            foreach (TibboDS ds in TibboDSManager.ActiveDevices(address))
                modulesListView.Items.Add(new ListViewItem(new[] { ds.IPAddress, ds.MACAddress, ds.DeviceName }));
            // Preselecting the first row lets OK return an address without a click.
            if (modulesListView.Items.Count > 0)
                modulesListView.Items[0].Selected = true;
            Cursor = Cursors.Default;
        }

        private void InitializeComponent()
        {
            this.modulesListView = new System.Windows.Forms.ListView();
            this.ipAddressColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.macAddressColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.deviceNameColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // modulesListView
            // 
            this.modulesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ipAddressColumnHeader,
            this.macAddressColumnHeader,
            this.deviceNameColumnHeader});
            this.modulesListView.FullRowSelect = true;
            this.modulesListView.HideSelection = false;
            this.modulesListView.Location = new System.Drawing.Point(12, 12);
            this.modulesListView.MultiSelect = false;
            this.modulesListView.Name = "modulesListView";
            this.modulesListView.Size = new System.Drawing.Size(400, 200);
            this.modulesListView.TabIndex = 0;
            this.modulesListView.View = System.Windows.Forms.View.Details;
            // 
            // ipAddressColumnHeader
            // 
            this.ipAddressColumnHeader.Text = "IP Address";
            this.ipAddressColumnHeader.Width = 120;
            // 
            // macAddressColumnHeader
            // 
            this.macAddressColumnHeader.Text = "MAC Address";
            this.macAddressColumnHeader.Width = 150;
            // 
            // deviceNameColumnHeader
            // 
            this.deviceNameColumnHeader.Text = "Device Name";
            this.deviceNameColumnHeader.Width = 120;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(256, 222);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 25);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(337, 222);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // FrmActiveNetworkModules
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(424, 259);
            this.Controls.Add(this.modulesListView);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmActiveNetworkModules";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Active Network Modules";
            this.Shown += new System.EventHandler(this.FrmActiveNetworkModules_Shown);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListView modulesListView;
        private System.Windows.Forms.ColumnHeader ipAddressColumnHeader;
        private System.Windows.Forms.ColumnHeader macAddressColumnHeader;
        private System.Windows.Forms.ColumnHeader deviceNameColumnHeader;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
