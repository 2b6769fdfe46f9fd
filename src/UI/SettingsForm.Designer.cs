namespace Obritix.MAXState.UI
{
    partial class SettingsForm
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
            this.lbAccountId = new System.Windows.Forms.Label();
            this.nudAccountId = new System.Windows.Forms.NumericUpDown();
            this.lbAccountPassword = new System.Windows.Forms.Label();
            this.tbAccountPassword = new System.Windows.Forms.TextBox();
            this.lbAccessPassword = new System.Windows.Forms.Label();
            this.tbAccessPassword = new System.Windows.Forms.TextBox();
            this.lbRefreshPeriod = new System.Windows.Forms.Label();
            this.nudRefreshPeriod = new System.Windows.Forms.NumericUpDown();
            this.cbShowRefreshBalloon = new System.Windows.Forms.CheckBox();
            this.cbAutoUpdate = new System.Windows.Forms.CheckBox();
            this.cbSaveStateLog = new System.Windows.Forms.CheckBox();
            this.lbSaveStateLogDir = new System.Windows.Forms.Label();
            this.tbSaveStateLogDir = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudAccountId)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudRefreshPeriod)).BeginInit();
            this.SuspendLayout();
            // 
            // lbAccountId
            // 
            this.lbAccountId.AutoSize = true;
            this.lbAccountId.Location = new System.Drawing.Point(12, 15);
            this.lbAccountId.Name = "lbAccountId";
            this.lbAccountId.TabIndex = 0;
            this.lbAccountId.Text = "Номер договора:";
            // 
            // nudAccountId
            // 
            this.nudAccountId.Location = new System.Drawing.Point(150, 12);
            this.nudAccountId.Name = "nudAccountId";
            this.nudAccountId.Size = new System.Drawing.Size(200, 21);
            this.nudAccountId.TabIndex = 1;
            this.nudAccountId.Maximum = new decimal(new int[] { -1, 0, 0, 0});
            // 
            // lbAccountPassword
            // 
            this.lbAccountPassword.AutoSize = true;
            this.lbAccountPassword.Location = new System.Drawing.Point(12, 42);
            this.lbAccountPassword.Name = "lbAccountPassword";
            this.lbAccountPassword.TabIndex = 2;
            this.lbAccountPassword.Text = "Пароль статистики:";
            // 
            // tbAccountPassword
            // 
            this.tbAccountPassword.Location = new System.Drawing.Point(150, 39);
            this.tbAccountPassword.Name = "tbAccountPassword";
            this.tbAccountPassword.Size = new System.Drawing.Size(200, 21);
            this.tbAccountPassword.TabIndex = 3;
            this.tbAccountPassword.PasswordChar = '*';
            // 
            // lbAccessPassword
            // 
            this.lbAccessPassword.AutoSize = true;
            this.lbAccessPassword.Location = new System.Drawing.Point(12, 69);
            this.lbAccessPassword.Name = "lbAccessPassword";
            this.lbAccessPassword.TabIndex = 4;
            this.lbAccessPassword.Text = "Пароль доступа:";
            // 
            // tbAccessPassword
            // 
            this.tbAccessPassword.Location = new System.Drawing.Point(150, 66);
            this.tbAccessPassword.Name = "tbAccessPassword";
            this.tbAccessPassword.Size = new System.Drawing.Size(200, 21);
            this.tbAccessPassword.TabIndex = 5;
            this.tbAccessPassword.PasswordChar = '*';
            // 
            // lbRefreshPeriod
            // 
            this.lbRefreshPeriod.AutoSize = true;
            this.lbRefreshPeriod.Location = new System.Drawing.Point(12, 96);
            this.lbRefreshPeriod.Name = "lbRefreshPeriod";
            this.lbRefreshPeriod.TabIndex = 6;
            this.lbRefreshPeriod.Text = "Период обновления, с:";
            // 
            // nudRefreshPeriod
            // 
            this.nudRefreshPeriod.Location = new System.Drawing.Point(150, 93);
            this.nudRefreshPeriod.Name = "nudRefreshPeriod";
            this.nudRefreshPeriod.Size = new System.Drawing.Size(200, 21);
            this.nudRefreshPeriod.TabIndex = 7;
            this.nudRefreshPeriod.Maximum = new decimal(new int[] { 86400, 0, 0, 0});
            this.nudRefreshPeriod.Minimum = new decimal(new int[] { 10, 0, 0, 0});
            this.nudRefreshPeriod.Value = new decimal(new int[] { 600, 0, 0, 0});
            // 
            // cbShowRefreshBalloon
            // 
            this.cbShowRefreshBalloon.AutoSize = true;
            this.cbShowRefreshBalloon.Location = new System.Drawing.Point(12, 120);
            this.cbShowRefreshBalloon.Name = "cbShowRefreshBalloon";
            this.cbShowRefreshBalloon.TabIndex = 8;
            this.cbShowRefreshBalloon.Text = "Показывать сообщение при обновлении";
            this.cbShowRefreshBalloon.UseVisualStyleBackColor = true;
            // 
            // cbAutoUpdate
            // 
            this.cbAutoUpdate.AutoSize = true;
            this.cbAutoUpdate.Location = new System.Drawing.Point(12, 143);
            this.cbAutoUpdate.Name = "cbAutoUpdate";
            this.cbAutoUpdate.TabIndex = 9;
            this.cbAutoUpdate.Text = "Проверять обновления автоматически";
            this.cbAutoUpdate.UseVisualStyleBackColor = true;
            // 
            // cbSaveStateLog
            // 
            this.cbSaveStateLog.AutoSize = true;
            this.cbSaveStateLog.Location = new System.Drawing.Point(12, 166);
            this.cbSaveStateLog.Name = "cbSaveStateLog";
            this.cbSaveStateLog.TabIndex = 10;
            this.cbSaveStateLog.Text = "Вести журнал трафика";
            this.cbSaveStateLog.UseVisualStyleBackColor = true;
            // 
            // lbSaveStateLogDir
            // 
            this.lbSaveStateLogDir.AutoSize = true;
            this.lbSaveStateLogDir.Location = new System.Drawing.Point(12, 192);
            this.lbSaveStateLogDir.Name = "lbSaveStateLogDir";
            this.lbSaveStateLogDir.TabIndex = 11;
            this.lbSaveStateLogDir.Text = "Папка журнала:";
            // 
            // tbSaveStateLogDir
            // 
            this.tbSaveStateLogDir.Location = new System.Drawing.Point(150, 189);
            this.tbSaveStateLogDir.Name = "tbSaveStateLogDir";
            this.tbSaveStateLogDir.Size = new System.Drawing.Size(200, 21);
            this.tbSaveStateLogDir.TabIndex = 12;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(194, 222);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 13;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(275, 222);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 14;
            this.btnCancel.Text = "Отменить";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // SettingsForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(362, 257);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.tbSaveStateLogDir);
            this.Controls.Add(this.lbSaveStateLogDir);
            this.Controls.Add(this.cbSaveStateLog);
            this.Controls.Add(this.cbAutoUpdate);
            this.Controls.Add(this.cbShowRefreshBalloon);
            this.Controls.Add(this.nudRefreshPeriod);
            this.Controls.Add(this.lbRefreshPeriod);
            this.Controls.Add(this.tbAccessPassword);
            this.Controls.Add(this.lbAccessPassword);
            this.Controls.Add(this.tbAccountPassword);
            this.Controls.Add(this.lbAccountPassword);
            this.Controls.Add(this.nudAccountId);
            this.Controls.Add(this.lbAccountId);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Настройки";
            ((System.ComponentModel.ISupportInitialize)(this.nudAccountId)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudRefreshPeriod)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lbAccountId;
        private System.Windows.Forms.NumericUpDown nudAccountId;
        private System.Windows.Forms.Label lbAccountPassword;
        private System.Windows.Forms.TextBox tbAccountPassword;
        private System.Windows.Forms.Label lbAccessPassword;
        private System.Windows.Forms.TextBox tbAccessPassword;
        private System.Windows.Forms.Label lbRefreshPeriod;
        private System.Windows.Forms.NumericUpDown nudRefreshPeriod;
        private System.Windows.Forms.CheckBox cbShowRefreshBalloon;
        private System.Windows.Forms.CheckBox cbAutoUpdate;
        private System.Windows.Forms.CheckBox cbSaveStateLog;
        private System.Windows.Forms.Label lbSaveStateLogDir;
        private System.Windows.Forms.TextBox tbSaveStateLogDir;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
