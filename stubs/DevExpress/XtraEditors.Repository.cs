// Stand-in for DevExpress.XtraEditors.Repository (not the vendor's code): an editor's Properties object.
// Its settings go onto the Windows Forms control that owns it; between BeginInit and EndInit
// (ISupportInitialize, as designer code calls it) they are held and applied together at EndInit.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem : ISupportInitialize
    {
        private int initCount;
        private readonly List<Action<Control>> pending = new List<Action<Control>>();

        public RepositoryItem()
        {
            Appearance = new AppearanceObject();
            Appearance.Changed += (s, e) => Apply(c => Appearance.ApplyTo(c));
            LookAndFeel = new UserLookAndFeel();
        }

        internal Control OwnerEdit { get; set; }
        public AppearanceObject Appearance { get; private set; }
        public UserLookAndFeel LookAndFeel { get; private set; }
        public bool AllowFocused { get; set; } = true;
        public bool IsLoading { get { return initCount > 0; } }

        public void BeginInit()
        {
            initCount++;
        }

        public void EndInit()
        {
            if (initCount == 0 || --initCount > 0) return;
            foreach (Action<Control> action in pending.ToArray()) action(OwnerEdit);
            pending.Clear();
        }

        protected void Apply(Action<Control> action)
        {
            // Settings made while no editor owns this item stay only in their fields and are not
            // applied even if an owner is set later, whereas the vendor's editor takes on every
            // setting of a repository item assigned to it.
            if (OwnerEdit == null) return;
            if (IsLoading) pending.Add(action);
            else action(OwnerEdit);
        }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        private int maxLength;
        private bool readOnly;
        private CharacterCasing characterCasing = CharacterCasing.Normal;
        private char passwordChar = '\0';

        // 0, the vendor's default, means no limit.
        public int MaxLength
        {
            get { return maxLength; }
            set { maxLength = value; Apply(c => ((TextBox)c).MaxLength = value > 0 ? value : 32767); }
        }

        public bool ReadOnly
        {
            get { return readOnly; }
            set { readOnly = value; Apply(c => ((TextBox)c).ReadOnly = value); }
        }

        public CharacterCasing CharacterCasing
        {
            get { return characterCasing; }
            set { characterCasing = value; Apply(c => ((TextBox)c).CharacterCasing = value); }
        }

        public char PasswordChar
        {
            get { return passwordChar; }
            set { passwordChar = value; Apply(c => ((TextBox)c).PasswordChar = value); }
        }
    }

    public class BaseRepositoryItemCheckEdit : RepositoryItem
    {
        private string caption = "";

        public string Caption
        {
            get { return caption; }
            set { caption = value ?? ""; Apply(c => c.Text = caption); }
        }
    }

    public class RepositoryItemCheckEdit : BaseRepositoryItemCheckEdit
    {
    }
}
