/*
 * Topmost status window with one text box; General shows it while the service stops or starts.
 */
using System.Windows.Forms;

namespace MelroRia.Config
{
    public partial class NonModalMessage : System.Windows.Forms.Form
    {
        public NonModalMessage()
        {
            InitializeComponent();
        }

        public void SetMessageText(string new_text)
        {
            msgText.Text = new_text;
        }
    }

}
