namespace Velsabex.Forms
{
  partial class TestForm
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
      this.checkedComboBoxEdit1 = new DevExpress.XtraEditors.CheckedComboBoxEdit();
      this.simpleButton1 = new DevExpress.XtraEditors.SimpleButton();
      ((System.ComponentModel.ISupportInitialize)(this.checkedComboBoxEdit1.Properties)).BeginInit();
      this.SuspendLayout();
      // 
      // checkedComboBoxEdit1
      // 
      this.checkedComboBoxEdit1.Location = new System.Drawing.Point(122, 27);
      this.checkedComboBoxEdit1.Name = "checkedComboBoxEdit1";
      this.checkedComboBoxEdit1.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
      this.checkedComboBoxEdit1.Size = new System.Drawing.Size(100, 20);
      this.checkedComboBoxEdit1.TabIndex = 0;
      // 
      // simpleButton1
      // 
      this.simpleButton1.Location = new System.Drawing.Point(334, 58);
      this.simpleButton1.Name = "simpleButton1";
      this.simpleButton1.Size = new System.Drawing.Size(75, 23);
      this.simpleButton1.TabIndex = 1;
      this.simpleButton1.Text = "simpleButton1";
      this.simpleButton1.Click += new System.EventHandler(this.simpleButton1_Click);
      // 
      // TestForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(771, 400);
      this.Controls.Add(this.simpleButton1);
      this.Controls.Add(this.checkedComboBoxEdit1);
      this.Name = "TestForm";
      this.Text = "TestForm";
      this.Load += new System.EventHandler(this.TestForm_Load);
      this.Shown += new System.EventHandler(this.TestForm_Shown);
      ((System.ComponentModel.ISupportInitialize)(this.checkedComboBoxEdit1.Properties)).EndInit();
      this.ResumeLayout(false);
    }

    private DevExpress.XtraEditors.CheckedComboBoxEdit checkedComboBoxEdit1;
    private DevExpress.XtraEditors.SimpleButton simpleButton1;
  }
}
