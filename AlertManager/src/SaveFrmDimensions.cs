using System.Windows.Forms;

namespace AlertManager
{
    /// <summary>Keeps a form's position and size among the stored settings, under the form's name.</summary>
    public class SaveFrmDimensions
    {
        public void SaveParameters(Form frm)
        {
            string strKey = RelateFunctions.strAlertManagerKey + @"\FormDimensions\" + frm.Name;
            // A minimised or maximised form keeps the bounds it has when restored.
            System.Drawing.Rectangle rctBounds = frm.WindowState == FormWindowState.Normal ? frm.Bounds : frm.RestoreBounds;
            RelateFunctions.SetSetting(strKey, "Left", rctBounds.Left.ToString());
            RelateFunctions.SetSetting(strKey, "Top", rctBounds.Top.ToString());
            RelateFunctions.SetSetting(strKey, "Width", rctBounds.Width.ToString());
            RelateFunctions.SetSetting(strKey, "Height", rctBounds.Height.ToString());
        }
    }
}
