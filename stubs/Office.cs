// Stand-in for the mail client's command bars (Microsoft.Office.Core): bars found by name, their controls and
// buttons. A button's Execute does what a click on it does. The buttons are COM wrappers (see ComObject.cs).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.Office.Core
{
    public enum MsoControlType
    {
        msoControlButton = 1
    }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBars
    {
        private readonly Dictionary<string, CommandBar> m_bars = new Dictionary<string, CommandBar>();

        public CommandBar this[object Index]
        {
            get { return m_bars[(string)Index]; }
        }

        internal CommandBar Add(string name)
        {
            CommandBar bar = new CommandBar();
            m_bars.Add(name, bar);
            return bar;
        }

        /// <summary>The first button with the given id on any bar, or null.</summary>
        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible)
        {
            foreach (CommandBar bar in m_bars.Values)
            {
                foreach (CommandBarControl control in bar.Controls.Items)
                {
                    if ((int)Type == (int)MsoControlType.msoControlButton && control.Id == (int)Id)
                    {
                        return control;
                    }
                }
            }
            return null;
        }
    }

    public class CommandBar
    {
        private readonly CommandBarControls m_controls = new CommandBarControls();

        public CommandBarControls Controls
        {
            get { return m_controls; }
        }
    }

    public class CommandBarControls
    {
        internal readonly List<CommandBarControl> Items = new List<CommandBarControl>();

        /// <summary>Raised when a control is added, deleted or given a new face, so the window redraws the bar.</summary>
        internal event EventHandler Changed;

        /// <summary>The control with this caption, or null.</summary>
        public CommandBarControl this[object Index]
        {
            get { return Items.Find(delegate (CommandBarControl c) { return c.Caption == (string)Index; }); }
        }

        /// <summary>Adds a button; a built-in one is named by its id, the add-in's own get id 1.</summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            CommandBarButton button = new CommandBarButton();
            button.Id = Id is int ? (int)Id : 1;
            button.Parent = this;
            Items.Add(button);
            OnChanged();
            return button;
        }

        internal void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }
    }

    public abstract class CommandBarControl : Stubs.ComObject
    {
        public string Caption { get; set; }
        public int Id { get; internal set; }
        internal CommandBarControls Parent { get; set; }

        public void Delete(object Temporary)
        {
            Parent.Items.Remove(this);
            Parent.OnChanged();
        }
    }

    public class CommandBarButton : CommandBarControl
    {
        static CommandBarButton()
        {
            Stubs.ComWrapper.Register();
        }

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>The button's picture, pasted from the clipboard.</summary>
        public Image Face { get; private set; }

        public void Execute()
        {
            bool cancelDefault = false;
            if (Click != null)
            {
                Click(this, ref cancelDefault);
            }
        }

        /// <summary>Takes the image the clipboard holds, if any, as the button's face.</summary>
        public void PasteFace()
        {
            if (Clipboard.ContainsImage())
            {
                Face = Clipboard.GetImage();
                Parent.OnChanged();
            }
        }
    }
}
