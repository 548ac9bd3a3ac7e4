using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MelroRia.Config
{
    partial class SourceConfigDlg
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button OK;
        private System.Windows.Forms.Button Cancel;
        private System.Windows.Forms.PropertyGrid SourceConfigGrid;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.OK = new System.Windows.Forms.Button();
            this.Cancel = new System.Windows.Forms.Button();
            this.SourceConfigGrid = new System.Windows.Forms.PropertyGrid();
            this.RegInfoText = new System.Windows.Forms.Label();
            this.RegisterButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // OK
            // 
            this.OK.Location = new System.Drawing.Point(140, 436);
            this.OK.Name = "OK";
            this.OK.Size = new System.Drawing.Size(75, 23);
            this.OK.TabIndex = 0;
            this.OK.Text = "OK";
            this.OK.UseVisualStyleBackColor = true;
            this.OK.Click += new System.EventHandler(this.OK_Click);
            // 
            // Cancel
            // 
            this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel.Location = new System.Drawing.Point(244, 436);
            this.Cancel.Name = "Cancel";
            this.Cancel.Size = new System.Drawing.Size(75, 23);
            this.Cancel.TabIndex = 1;
            this.Cancel.Text = "Cancel";
            this.Cancel.UseVisualStyleBackColor = true;
            // 
            // SourceConfigGrid
            // 
            this.SourceConfigGrid.Location = new System.Drawing.Point(12, 12);
            this.SourceConfigGrid.Name = "SourceConfigGrid";
            this.SourceConfigGrid.Size = new System.Drawing.Size(434, 324);
            this.SourceConfigGrid.TabIndex = 0;
            this.SourceConfigGrid.ToolbarVisible = false;
            // 
            // RegInfoText
            // 
            this.RegInfoText.Location = new System.Drawing.Point(6, 16);
            this.RegInfoText.Name = "RegInfoText";
            this.RegInfoText.Size = new System.Drawing.Size(422, 36);
            this.RegInfoText.TabIndex = 3;
            // 
            // RegisterButton
            // 
            this.RegisterButton.Location = new System.Drawing.Point(6, 55);
            this.RegisterButton.Name = "RegisterButton";
            this.RegisterButton.Size = new System.Drawing.Size(103, 23);
            this.RegisterButton.TabIndex = 4;
            this.RegisterButton.Text = "Register...";
            this.RegisterButton.UseVisualStyleBackColor = true;
            this.RegisterButton.Click += new System.EventHandler(this.RegisterButton_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.RegInfoText);
            this.groupBox1.Controls.Add(this.RegisterButton);
            this.groupBox1.Location = new System.Drawing.Point(12, 342);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(434, 84);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Registration info";
            // 
            // SourceConfigDlg
            // 
            this.AcceptButton = this.OK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.Cancel;
            this.ClientSize = new System.Drawing.Size(458, 471);
            this.Controls.Add(this.SourceConfigGrid);
            this.Controls.Add(this.Cancel);
            this.Controls.Add(this.OK);
            this.Controls.Add(this.groupBox1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SourceConfigDlg";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Source Configuration";
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Label RegInfoText;
        private System.Windows.Forms.Button RegisterButton;
        private System.Windows.Forms.GroupBox groupBox1;
    }
}
