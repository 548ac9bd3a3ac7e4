using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MelroRia.Config
{
    partial class NonModalMessage
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox msgText;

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
            this.msgText = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // msgText
            // 
            this.msgText.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.msgText.Location = new System.Drawing.Point(12, 12);
            this.msgText.Name = "msgText";
            this.msgText.Size = new System.Drawing.Size(304, 20);
            this.msgText.TabIndex = 0;
            this.msgText.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // NonModalMessage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(328, 49);
            this.ControlBox = false;
            this.Controls.Add(this.msgText);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NonModalMessage";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Information";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

    }
}
