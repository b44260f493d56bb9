using System.Windows.Forms;

namespace jalvoza.lanrera
{
    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
            Text = DataBase.Title;
        }
    }
}
