using System.Windows.Forms;

namespace AlertManager
{
    /// <summary>The program's standard message boxes.</summary>
    public static class RelateMessage
    {
        public static void MsgInformation(string strMessage)
        {
            MessageBox.Show(strMessage, "Alert Manager", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>Asks for a value that was left empty, e.g. MsgEnter("Server Name").</summary>
        public static void MsgEnter(string strField)
        {
            MessageBox.Show("Please enter " + strField + ".", "Alert Manager", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
    }
}
