namespace jalvoza.lanrera
{
    partial class MainForm
    {
        private void InitializeComponent()
        {
            ClientSize = new System.Drawing.Size(960, 640);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        }
    }
}
