// Stand-in for DevExpress.XtraEditors list controls (not the vendor's code): each derives from its
// Windows Forms counterpart so that callers' Items, Text and Properties.Items work on real controls.
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public class CheckedListBoxControl : CheckedListBox
    {
    }

    public class ComboBoxEdit : ComboBox
    {
        public ComboBoxEdit()
        {
            Properties = new Repository.RepositoryItemComboBox(this);
        }

        public Repository.RepositoryItemComboBox Properties { get; private set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItemComboBox
    {
        private readonly ComboBox owner;

        public RepositoryItemComboBox(ComboBox owner)
        {
            this.owner = owner;
        }

        public ComboBox.ObjectCollection Items
        {
            get { return owner.Items; }
        }
    }
}
