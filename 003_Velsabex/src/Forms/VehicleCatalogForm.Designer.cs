namespace Velsabex.Forms
{
  partial class VehicleCatalogForm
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

    private void InitializeComponent()
    {
      this.rooSplitCtrl = new DevExpress.XtraEditors.SplitContainerControl();
      this.bottomSplitCtrl = new DevExpress.XtraEditors.SplitContainerControl();
      this.topLeftSplitCtrl = new DevExpress.XtraEditors.SplitContainerControl();
      this.topRightSplitCtrl = new DevExpress.XtraEditors.SplitContainerControl();
      ((System.ComponentModel.ISupportInitialize)(this.rooSplitCtrl)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.rooSplitCtrl.Panel1)).BeginInit();
      this.rooSplitCtrl.Panel1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.rooSplitCtrl.Panel2)).BeginInit();
      this.rooSplitCtrl.Panel2.SuspendLayout();
      this.rooSplitCtrl.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.bottomSplitCtrl)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.bottomSplitCtrl.Panel1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.bottomSplitCtrl.Panel2)).BeginInit();
      this.bottomSplitCtrl.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.topLeftSplitCtrl)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.topLeftSplitCtrl.Panel1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.topLeftSplitCtrl.Panel2)).BeginInit();
      this.topLeftSplitCtrl.Panel2.SuspendLayout();
      this.topLeftSplitCtrl.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.topRightSplitCtrl)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.topRightSplitCtrl.Panel1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.topRightSplitCtrl.Panel2)).BeginInit();
      this.topRightSplitCtrl.SuspendLayout();
      this.SuspendLayout();
      // 
      // rooSplitCtrl
      // 
      this.rooSplitCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.rooSplitCtrl.Horizontal = false;
      this.rooSplitCtrl.Location = new System.Drawing.Point(0, 0);
      this.rooSplitCtrl.Name = "rooSplitCtrl";
      this.rooSplitCtrl.Panel1.Controls.Add(this.topLeftSplitCtrl);
      this.rooSplitCtrl.Panel1.Text = "Panel1";
      this.rooSplitCtrl.Panel2.Controls.Add(this.bottomSplitCtrl);
      this.rooSplitCtrl.Panel2.Text = "Panel2";
      this.rooSplitCtrl.Size = new System.Drawing.Size(750, 433);
      this.rooSplitCtrl.SplitterPosition = 197;
      this.rooSplitCtrl.TabIndex = 0;
      // 
      // bottomSplitCtrl
      // 
      this.bottomSplitCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.bottomSplitCtrl.Location = new System.Drawing.Point(0, 0);
      this.bottomSplitCtrl.Name = "bottomSplitCtrl";
      this.bottomSplitCtrl.Panel1.Text = "Panel1";
      this.bottomSplitCtrl.Panel2.Text = "Panel2";
      this.bottomSplitCtrl.Size = new System.Drawing.Size(750, 226);
      this.bottomSplitCtrl.TabIndex = 0;
      // 
      // topLeftSplitCtrl
      // 
      this.topLeftSplitCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.topLeftSplitCtrl.Location = new System.Drawing.Point(0, 0);
      this.topLeftSplitCtrl.Name = "topLeftSplitCtrl";
      this.topLeftSplitCtrl.Panel1.Text = "Panel1";
      this.topLeftSplitCtrl.Panel2.Controls.Add(this.topRightSplitCtrl);
      this.topLeftSplitCtrl.Panel2.Text = "Panel2";
      this.topLeftSplitCtrl.Size = new System.Drawing.Size(750, 197);
      this.topLeftSplitCtrl.TabIndex = 0;
      // 
      // topRightSplitCtrl
      // 
      this.topRightSplitCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.topRightSplitCtrl.Location = new System.Drawing.Point(0, 0);
      this.topRightSplitCtrl.Name = "topRightSplitCtrl";
      this.topRightSplitCtrl.Panel1.Text = "Panel1";
      this.topRightSplitCtrl.Panel2.Text = "Panel2";
      this.topRightSplitCtrl.Size = new System.Drawing.Size(640, 197);
      this.topRightSplitCtrl.TabIndex = 0;
      // 
      // VehicleCatalogForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(750, 433);
      this.Controls.Add(this.rooSplitCtrl);
      this.Name = "VehicleCatalogForm";
      this.Text = "Каталог транспортных средств";
      ((System.ComponentModel.ISupportInitialize)(this.rooSplitCtrl.Panel1)).EndInit();
      this.rooSplitCtrl.Panel1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.rooSplitCtrl.Panel2)).EndInit();
      this.rooSplitCtrl.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.rooSplitCtrl)).EndInit();
      this.rooSplitCtrl.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.bottomSplitCtrl.Panel1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.bottomSplitCtrl.Panel2)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.bottomSplitCtrl)).EndInit();
      this.bottomSplitCtrl.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.topLeftSplitCtrl.Panel1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.topLeftSplitCtrl.Panel2)).EndInit();
      this.topLeftSplitCtrl.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.topLeftSplitCtrl)).EndInit();
      this.topLeftSplitCtrl.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.topRightSplitCtrl.Panel1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.topRightSplitCtrl.Panel2)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.topRightSplitCtrl)).EndInit();
      this.topRightSplitCtrl.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    private DevExpress.XtraEditors.SplitContainerControl rooSplitCtrl;
    private DevExpress.XtraEditors.SplitContainerControl bottomSplitCtrl;
    private DevExpress.XtraEditors.SplitContainerControl topLeftSplitCtrl;
    private DevExpress.XtraEditors.SplitContainerControl topRightSplitCtrl;
  }
}
