namespace Obritix.MAXState.UI
{
    partial class StateForm
    {
        private System.ComponentModel.IContainer components = null;

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pbLogo = new System.Windows.Forms.PictureBox();
            this.lbBalance = new System.Windows.Forms.Label();
            this.lbRefreshTime = new System.Windows.Forms.Label();
            this.lbSubnet = new System.Windows.Forms.Label();
            this.cbSubnet = new System.Windows.Forms.ComboBox();
            this.lbTotalTraffic = new System.Windows.Forms.Label();
            this.lbTotalTrafficValue = new System.Windows.Forms.Label();
            this.lbInternalTraffic = new System.Windows.Forms.Label();
            this.lbInternalTrafficValue = new System.Windows.Forms.Label();
            this.lbExternalTraffic = new System.Windows.Forms.Label();
            this.lbExternalTrafficValue = new System.Windows.Forms.Label();
            this.lbOutgoingTraffic = new System.Windows.Forms.Label();
            this.lbOutgoingTrafficValue = new System.Windows.Forms.Label();
            this.pbAccessState = new System.Windows.Forms.PictureBox();
            this.lbAccessState = new System.Windows.Forms.Label();
            this.cbTopMost = new System.Windows.Forms.CheckBox();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.btnSettings = new System.Windows.Forms.Button();
            this.btnCheckUpdate = new System.Windows.Forms.Button();
            this.btnOpenStatistics = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbAccessState)).BeginInit();
            this.SuspendLayout();
            // 
            // pbLogo
            // 
            this.pbLogo.Location = new System.Drawing.Point(12, 12);
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.Size = new System.Drawing.Size(48, 48);
            this.pbLogo.TabIndex = 0;
            this.pbLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pbLogo.TabStop = false;
            // 
            // lbBalance
            // 
            this.lbBalance.Location = new System.Drawing.Point(70, 14);
            this.lbBalance.Name = "lbBalance";
            this.lbBalance.Size = new System.Drawing.Size(238, 16);
            this.lbBalance.TabIndex = 1;
            this.lbBalance.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbBalance.Text = "<lbBalance>";
            // 
            // lbRefreshTime
            // 
            this.lbRefreshTime.Location = new System.Drawing.Point(70, 36);
            this.lbRefreshTime.Name = "lbRefreshTime";
            this.lbRefreshTime.Size = new System.Drawing.Size(238, 13);
            this.lbRefreshTime.TabIndex = 2;
            this.lbRefreshTime.Text = "<lbRefreshTime>";
            // 
            // lbSubnet
            // 
            this.lbSubnet.Location = new System.Drawing.Point(12, 71);
            this.lbSubnet.Name = "lbSubnet";
            this.lbSubnet.Size = new System.Drawing.Size(90, 13);
            this.lbSubnet.TabIndex = 3;
            this.lbSubnet.Text = "Подсеть:";
            // 
            // cbSubnet
            // 
            this.cbSubnet.Location = new System.Drawing.Point(110, 68);
            this.cbSubnet.Name = "cbSubnet";
            this.cbSubnet.Size = new System.Drawing.Size(198, 21);
            this.cbSubnet.TabIndex = 4;
            this.cbSubnet.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSubnet.SelectedIndexChanged += new System.EventHandler(this.cbSubnet_SelectedIndexChanged);
            // 
            // lbTotalTraffic
            // 
            this.lbTotalTraffic.Location = new System.Drawing.Point(12, 97);
            this.lbTotalTraffic.Name = "lbTotalTraffic";
            this.lbTotalTraffic.Size = new System.Drawing.Size(130, 13);
            this.lbTotalTraffic.TabIndex = 5;
            // 
            // lbTotalTrafficValue
            // 
            this.lbTotalTrafficValue.Location = new System.Drawing.Point(150, 97);
            this.lbTotalTrafficValue.Name = "lbTotalTrafficValue";
            this.lbTotalTrafficValue.Size = new System.Drawing.Size(158, 13);
            this.lbTotalTrafficValue.TabIndex = 6;
            // 
            // lbInternalTraffic
            // 
            this.lbInternalTraffic.Location = new System.Drawing.Point(12, 97);
            this.lbInternalTraffic.Name = "lbInternalTraffic";
            this.lbInternalTraffic.Size = new System.Drawing.Size(130, 13);
            this.lbInternalTraffic.TabIndex = 7;
            // 
            // lbInternalTrafficValue
            // 
            this.lbInternalTrafficValue.Location = new System.Drawing.Point(150, 97);
            this.lbInternalTrafficValue.Name = "lbInternalTrafficValue";
            this.lbInternalTrafficValue.Size = new System.Drawing.Size(158, 13);
            this.lbInternalTrafficValue.TabIndex = 8;
            // 
            // lbExternalTraffic
            // 
            this.lbExternalTraffic.Location = new System.Drawing.Point(12, 115);
            this.lbExternalTraffic.Name = "lbExternalTraffic";
            this.lbExternalTraffic.Size = new System.Drawing.Size(130, 13);
            this.lbExternalTraffic.TabIndex = 9;
            // 
            // lbExternalTrafficValue
            // 
            this.lbExternalTrafficValue.Location = new System.Drawing.Point(150, 115);
            this.lbExternalTrafficValue.Name = "lbExternalTrafficValue";
            this.lbExternalTrafficValue.Size = new System.Drawing.Size(158, 13);
            this.lbExternalTrafficValue.TabIndex = 10;
            // 
            // lbOutgoingTraffic
            // 
            this.lbOutgoingTraffic.Location = new System.Drawing.Point(12, 133);
            this.lbOutgoingTraffic.Name = "lbOutgoingTraffic";
            this.lbOutgoingTraffic.Size = new System.Drawing.Size(130, 13);
            this.lbOutgoingTraffic.TabIndex = 11;
            // 
            // lbOutgoingTrafficValue
            // 
            this.lbOutgoingTrafficValue.Location = new System.Drawing.Point(150, 133);
            this.lbOutgoingTrafficValue.Name = "lbOutgoingTrafficValue";
            this.lbOutgoingTrafficValue.Size = new System.Drawing.Size(158, 13);
            this.lbOutgoingTrafficValue.TabIndex = 12;
            // 
            // pbAccessState
            // 
            this.pbAccessState.Location = new System.Drawing.Point(12, 156);
            this.pbAccessState.Name = "pbAccessState";
            this.pbAccessState.Size = new System.Drawing.Size(16, 16);
            this.pbAccessState.TabIndex = 13;
            this.pbAccessState.TabStop = false;
            // 
            // lbAccessState
            // 
            this.lbAccessState.Location = new System.Drawing.Point(34, 158);
            this.lbAccessState.Name = "lbAccessState";
            this.lbAccessState.Size = new System.Drawing.Size(274, 13);
            this.lbAccessState.TabIndex = 14;
            this.lbAccessState.Text = "<lbAccessState>";
            // 
            // cbTopMost
            // 
            this.cbTopMost.Location = new System.Drawing.Point(12, 180);
            this.cbTopMost.Name = "cbTopMost";
            this.cbTopMost.Size = new System.Drawing.Size(296, 17);
            this.cbTopMost.TabIndex = 15;
            this.cbTopMost.UseVisualStyleBackColor = true;
            this.cbTopMost.CheckedChanged += new System.EventHandler(this.cbTopMost_CheckedChanged);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Location = new System.Drawing.Point(12, 205);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(23, 23);
            this.btnRefresh.TabIndex = 16;
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // btnSettings
            // 
            this.btnSettings.Location = new System.Drawing.Point(41, 205);
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.Size = new System.Drawing.Size(100, 23);
            this.btnSettings.TabIndex = 17;
            this.btnSettings.UseVisualStyleBackColor = true;
            this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
            // 
            // btnCheckUpdate
            // 
            this.btnCheckUpdate.Location = new System.Drawing.Point(147, 205);
            this.btnCheckUpdate.Name = "btnCheckUpdate";
            this.btnCheckUpdate.Size = new System.Drawing.Size(161, 23);
            this.btnCheckUpdate.TabIndex = 18;
            this.btnCheckUpdate.UseVisualStyleBackColor = true;
            this.btnCheckUpdate.Click += new System.EventHandler(this.btnCheckUpdate_Click);
            // 
            // btnOpenStatistics
            // 
            this.btnOpenStatistics.Location = new System.Drawing.Point(12, 234);
            this.btnOpenStatistics.Name = "btnOpenStatistics";
            this.btnOpenStatistics.Size = new System.Drawing.Size(296, 30);
            this.btnOpenStatistics.TabIndex = 19;
            this.btnOpenStatistics.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnOpenStatistics.UseVisualStyleBackColor = true;
            this.btnOpenStatistics.Click += new System.EventHandler(this.btnOpenStatistics_Click);
            // 
            // StateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(320, 276);
            this.Controls.Add(this.btnOpenStatistics);
            this.Controls.Add(this.btnCheckUpdate);
            this.Controls.Add(this.btnSettings);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.cbTopMost);
            this.Controls.Add(this.lbAccessState);
            this.Controls.Add(this.pbAccessState);
            this.Controls.Add(this.lbOutgoingTrafficValue);
            this.Controls.Add(this.lbOutgoingTraffic);
            this.Controls.Add(this.lbExternalTrafficValue);
            this.Controls.Add(this.lbExternalTraffic);
            this.Controls.Add(this.lbInternalTrafficValue);
            this.Controls.Add(this.lbInternalTraffic);
            this.Controls.Add(this.lbTotalTrafficValue);
            this.Controls.Add(this.lbTotalTraffic);
            this.Controls.Add(this.cbSubnet);
            this.Controls.Add(this.lbSubnet);
            this.Controls.Add(this.lbRefreshTime);
            this.Controls.Add(this.lbBalance);
            this.Controls.Add(this.pbLogo);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "StateForm";
            this.ShowInTaskbar = false;
            this.Text = "Состояние";
            this.Load += new System.EventHandler(this.StateForm_Load);
            this.LocationChanged += new System.EventHandler(this.StateForm_LocationChanged);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.StateForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbAccessState)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.PictureBox pbLogo;
        private System.Windows.Forms.Label lbBalance;
        private System.Windows.Forms.Label lbRefreshTime;
        private System.Windows.Forms.Label lbSubnet;
        private System.Windows.Forms.ComboBox cbSubnet;
        private System.Windows.Forms.Label lbTotalTraffic;
        private System.Windows.Forms.Label lbTotalTrafficValue;
        private System.Windows.Forms.Label lbInternalTraffic;
        private System.Windows.Forms.Label lbInternalTrafficValue;
        private System.Windows.Forms.Label lbExternalTraffic;
        private System.Windows.Forms.Label lbExternalTrafficValue;
        private System.Windows.Forms.Label lbOutgoingTraffic;
        private System.Windows.Forms.Label lbOutgoingTrafficValue;
        private System.Windows.Forms.PictureBox pbAccessState;
        private System.Windows.Forms.Label lbAccessState;
        private System.Windows.Forms.CheckBox cbTopMost;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Button btnSettings;
        private System.Windows.Forms.Button btnCheckUpdate;
        private System.Windows.Forms.Button btnOpenStatistics;
    }
}
