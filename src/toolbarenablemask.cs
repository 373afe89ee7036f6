/*
 * Stages enabled states for a toolbar's buttons so they can be changed freely and then applied in
 * one step. The constructor copies each real button's Enabled flag into a shadow button kept in a
 * separate collection, and stores the real button in the shadow's Tag. The enable and disable
 * methods find shadows by a reference match on that Tag. The real toolbar is untouched until
 * Commit copies the flags back.
 */
using System;
using System.Windows.Forms;

namespace VaultClientUILib
{
    /// <summary>
    /// Summary description for ToolBarEnableMask.
    /// </summary>
    public class ToolBarEnableMask
    {
        private ToolBar _tb;
        private ToolBar.ToolBarButtonCollection _buttons;

        public ToolBarEnableMask(ToolBar tb)
        {
            this._tb = tb;
            // The collection is owned by a new ToolBar that is never shown, which keeps the
            // shadows out of the real toolbar.
            this._buttons = new ToolBar.ToolBarButtonCollection(new ToolBar());
            foreach (ToolBarButton button in tb.Buttons)
            {
                ToolBarButton newButton = new ToolBarButton();
                newButton.Enabled = button.Enabled;
                newButton.Tag = button; //stow so we can reset the buttons if the view operation is cancelled
                this._buttons.Add(newButton);
            }
        }

        public ToolBar.ToolBarButtonCollection Buttons
        {
            get { return this._buttons; }
        }

        public ToolBarButton GetButton(object originalButton)
        {
            foreach (ToolBarButton newButton in this._buttons)
            {
                // Tag holds the real button, so == here is a reference match, and a button not
                // seen at construction gives null.
                if (newButton.Tag == originalButton)
                {
                    return newButton;
                }
            }
            return null;
        }

        public void EnableButton(ToolBarButton originalButton)
        {
            foreach (ToolBarButton newButton in this._buttons)
            {
                if (newButton.Tag == originalButton)
                {
                    newButton.Enabled = true;
                }
            }
        }

        public void DisableButton(ToolBarButton originalButton)
        {
            foreach (ToolBarButton newButton in this._buttons)
            {
                if (newButton.Tag == originalButton)
                {
                    newButton.Enabled = false;
                }
            }
        }

        public void EnableAll()
        {
            foreach (ToolBarButton newButton in this._buttons)
            {
                newButton.Enabled = true;
            }
        }

        public void DisableAll()
        {
            foreach (ToolBarButton newButton in this._buttons)
            {
                newButton.Enabled = false;
            }
        }

        public void Commit()
        {
            if (this._tb != null)
            {
                if (this._buttons != null)
                {
                    // Flags are copied back by position, which lines up only while the toolbar
                    // still has its construction-time button count; otherwise nothing is applied.
                    if (this._tb.Buttons.Count == this._buttons.Count)
                    {
                        for (int i = 0; i < this._buttons.Count; i++)
                        {
                            this._tb.Buttons[i].Enabled = this._buttons[i].Enabled;
                        }
                    }
                }
            }
        }
    }
}
