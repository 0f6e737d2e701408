namespace PrinoLio
{
    partial class PrinoLio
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
            this.cmbDevList = new System.Windows.Forms.ComboBox();
            this.btnOpenDevice = new System.Windows.Forms.Button();
            this.btnCloseDevice = new System.Windows.Forms.Button();
            this.lblDeviceConnected = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.tbDataBytes = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tbSPITransmit1 = new System.Windows.Forms.TextBox();
            this.tbSPITransmit2 = new System.Windows.Forms.TextBox();
            this.tbSPITransmit3 = new System.Windows.Forms.TextBox();
            this.tbSPITransmit4 = new System.Windows.Forms.TextBox();
            this.tbSPITransmit5 = new System.Windows.Forms.TextBox();
            this.btnWriteByte = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.btnRstRcv = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.btnSPIReset = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // cmbDevList
            // 
            this.cmbDevList.FormattingEnabled = true;
            this.cmbDevList.Location = new System.Drawing.Point(13, 13);
            this.cmbDevList.Name = "cmbDevList";
            this.cmbDevList.Size = new System.Drawing.Size(181, 21);
            this.cmbDevList.TabIndex = 0;
            // 
            // btnOpenDevice
            // 
            this.btnOpenDevice.Location = new System.Drawing.Point(228, 10);
            this.btnOpenDevice.Name = "btnOpenDevice";
            this.btnOpenDevice.Size = new System.Drawing.Size(47, 23);
            this.btnOpenDevice.TabIndex = 1;
            this.btnOpenDevice.Text = "Open";
            this.btnOpenDevice.UseVisualStyleBackColor = true;
            this.btnOpenDevice.Click += new System.EventHandler(this.btnOpenDevice_Click);
            // 
            // btnCloseDevice
            // 
            this.btnCloseDevice.Location = new System.Drawing.Point(306, 9);
            this.btnCloseDevice.Name = "btnCloseDevice";
            this.btnCloseDevice.Size = new System.Drawing.Size(51, 23);
            this.btnCloseDevice.TabIndex = 2;
            this.btnCloseDevice.Text = "Close";
            this.btnCloseDevice.UseVisualStyleBackColor = true;
            this.btnCloseDevice.Click += new System.EventHandler(this.btnCloseDevice_Click);
            // 
            // lblDeviceConnected
            // 
            this.lblDeviceConnected.AutoSize = true;
            this.lblDeviceConnected.Location = new System.Drawing.Point(12, 37);
            this.lblDeviceConnected.Name = "lblDeviceConnected";
            this.lblDeviceConnected.Size = new System.Drawing.Size(35, 13);
            this.lblDeviceConnected.TabIndex = 3;
            this.lblDeviceConnected.Text = "label1";
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(168, 259);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(47, 23);
            this.btnOk.TabIndex = 4;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(231, 259);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(54, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Close";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // tbDataBytes
            // 
            this.tbDataBytes.Location = new System.Drawing.Point(39, 71);
            this.tbDataBytes.Multiline = true;
            this.tbDataBytes.Name = "tbDataBytes";
            this.tbDataBytes.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbDataBytes.Size = new System.Drawing.Size(350, 89);
            this.tbDataBytes.TabIndex = 6;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(165, 52);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(67, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "SPI Recieve";
            // 
            // tbSPITransmit1
            // 
            this.tbSPITransmit1.Location = new System.Drawing.Point(39, 191);
            this.tbSPITransmit1.Name = "tbSPITransmit1";
            this.tbSPITransmit1.Size = new System.Drawing.Size(56, 20);
            this.tbSPITransmit1.TabIndex = 8;
            // 
            // tbSPITransmit2
            // 
            this.tbSPITransmit2.Location = new System.Drawing.Point(102, 191);
            this.tbSPITransmit2.Name = "tbSPITransmit2";
            this.tbSPITransmit2.Size = new System.Drawing.Size(56, 20);
            this.tbSPITransmit2.TabIndex = 9;
            // 
            // tbSPITransmit3
            // 
            this.tbSPITransmit3.Location = new System.Drawing.Point(164, 191);
            this.tbSPITransmit3.Name = "tbSPITransmit3";
            this.tbSPITransmit3.Size = new System.Drawing.Size(56, 20);
            this.tbSPITransmit3.TabIndex = 10;
            // 
            // tbSPITransmit4
            // 
            this.tbSPITransmit4.Location = new System.Drawing.Point(226, 191);
            this.tbSPITransmit4.Name = "tbSPITransmit4";
            this.tbSPITransmit4.Size = new System.Drawing.Size(56, 20);
            this.tbSPITransmit4.TabIndex = 11;
            // 
            // tbSPITransmit5
            // 
            this.tbSPITransmit5.Location = new System.Drawing.Point(288, 191);
            this.tbSPITransmit5.Name = "tbSPITransmit5";
            this.tbSPITransmit5.Size = new System.Drawing.Size(56, 20);
            this.tbSPITransmit5.TabIndex = 12;
            // 
            // btnWriteByte
            // 
            this.btnWriteByte.Location = new System.Drawing.Point(376, 189);
            this.btnWriteByte.Name = "btnWriteByte";
            this.btnWriteByte.Size = new System.Drawing.Size(49, 23);
            this.btnWriteByte.TabIndex = 13;
            this.btnWriteByte.Text = "Send";
            this.btnWriteByte.UseVisualStyleBackColor = true;
            this.btnWriteByte.Click += new System.EventHandler(this.btnWriteByte_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(165, 163);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(67, 13);
            this.label2.TabIndex = 14;
            this.label2.Text = "SPI Transmit";
            // 
            // btnRstRcv
            // 
            this.btnRstRcv.Location = new System.Drawing.Point(408, 85);
            this.btnRstRcv.Name = "btnRstRcv";
            this.btnRstRcv.Size = new System.Drawing.Size(40, 23);
            this.btnRstRcv.TabIndex = 15;
            this.btnRstRcv.Text = "Rst";
            this.btnRstRcv.UseVisualStyleBackColor = true;
            this.btnRstRcv.Click += new System.EventHandler(this.btnRstRcv_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(408, 69);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(41, 13);
            this.label3.TabIndex = 16;
            this.label3.Text = "Screen";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(409, 121);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(45, 13);
            this.label4.TabIndex = 17;
            this.label4.Text = "SPI Bus";
            // 
            // btnSPIReset
            // 
            this.btnSPIReset.Location = new System.Drawing.Point(409, 136);
            this.btnSPIReset.Name = "btnSPIReset";
            this.btnSPIReset.Size = new System.Drawing.Size(42, 23);
            this.btnSPIReset.TabIndex = 18;
            this.btnSPIReset.Text = "Rst";
            this.btnSPIReset.UseVisualStyleBackColor = true;
            this.btnSPIReset.Click += new System.EventHandler(this.btnSPIReset_Click);
            // 
            // PrinoLio
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(460, 294);
            this.Controls.Add(this.btnSPIReset);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btnRstRcv);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnWriteByte);
            this.Controls.Add(this.tbSPITransmit5);
            this.Controls.Add(this.tbSPITransmit4);
            this.Controls.Add(this.tbSPITransmit3);
            this.Controls.Add(this.tbSPITransmit2);
            this.Controls.Add(this.tbSPITransmit1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tbDataBytes);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.lblDeviceConnected);
            this.Controls.Add(this.btnCloseDevice);
            this.Controls.Add(this.btnOpenDevice);
            this.Controls.Add(this.cmbDevList);
            this.Name = "PrinoLio";
            this.Text = "PrinoLio";
            this.Load += new System.EventHandler(this.PrinoLio_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox cmbDevList;
        private System.Windows.Forms.Button btnOpenDevice;
        private System.Windows.Forms.Button btnCloseDevice;
        private System.Windows.Forms.Label lblDeviceConnected;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TextBox tbDataBytes;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbSPITransmit1;
        private System.Windows.Forms.TextBox tbSPITransmit2;
        private System.Windows.Forms.TextBox tbSPITransmit3;
        private System.Windows.Forms.TextBox tbSPITransmit4;
        private System.Windows.Forms.TextBox tbSPITransmit5;
        private System.Windows.Forms.Button btnWriteByte;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnRstRcv;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnSPIReset;
    }
}
