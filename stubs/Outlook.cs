// Stand-in for the mail client (Microsoft.Office.Interop.Outlook): a plain host that is just enough for the add-in
// to run. It makes items, raises the reminder events from the host actions that raise them in the client (a
// reminder coming due, the user snoozing or dismissing it, the user saving its changed item), keeps an outbox and
// sent items, and shows its main window (the Explorer). The reminders and items are COM wrappers (see ComObject.cs).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0,
        olAppointmentItem = 1,
        olTaskItem = 3
    }

    public delegate void ApplicationEvents_11_ReminderEventHandler(object Item);
    public delegate void ReminderCollectionEvents_SnoozeEventHandler(Reminder ReminderObject);
    public delegate void ReminderCollectionEvents_ReminderChangeEventHandler(Reminder ReminderObject);
    public delegate void ReminderCollectionEvents_ReminderRemoveEventHandler();

    public class Application
    {
        /// <summary>The client that runs in this process; Redemption delivers through it.</summary>
        internal static Application Running;

        /// <summary>Kept as the class: under Mono a COM wrapper seen through an interface does not cast back to it.</summary>
        internal readonly RemindersClass RemindersCollection = new RemindersClass();
        private readonly Explorer m_explorer;
        internal readonly List<MailItem> Outbox = new List<MailItem>();
        private readonly List<MailItem> m_sentItems = new List<MailItem>();

        public Application()
        {
            Running = this;
            m_explorer = new Explorer(this);
        }

        public event ApplicationEvents_11_ReminderEventHandler Reminder;

        public Reminders Reminders
        {
            get { return RemindersCollection; }
        }

        public List<MailItem> SentItems
        {
            get { return m_sentItems; }
        }

        public Explorer ActiveExplorer()
        {
            return m_explorer;
        }

        public object CreateItem(OlItemType ItemType)
        {
            switch (ItemType)
            {
                case OlItemType.olAppointmentItem:
                    return new AppointmentItemClass();
                case OlItemType.olTaskItem:
                    return new TaskItemClass();
                default:
                    return new MailItem();
            }
        }

        /// <summary>Host action: the reminder of the item comes due and shows in the main window.</summary>
        public Reminder ReminderDue(object item)
        {
            Reminder reminder = new Reminder(RemindersCollection, item);
            RemindersCollection.Fired.Add(reminder);
            RemindersCollection.OnChanged();
            if (Reminder != null)
            {
                Reminder(item);
            }
            return reminder;
        }

        /// <summary>Moves every message of the outbox to the sent items and prints it.</summary>
        internal void DeliverOutbox()
        {
            foreach (MailItem mail in Outbox)
            {
                m_sentItems.Add(mail);
                Console.WriteLine("Delivered" + Environment.NewLine + "To: " + mail.To + Environment.NewLine +
                                  "Subject: " + mail.Subject + Environment.NewLine + "Body: " + mail.Body + Environment.NewLine);
            }
            Outbox.Clear();
        }
    }

    public interface Reminders
    {
        event ReminderCollectionEvents_SnoozeEventHandler Snooze;
        event ReminderCollectionEvents_ReminderChangeEventHandler ReminderChange;
        event ReminderCollectionEvents_ReminderRemoveEventHandler ReminderRemove;
    }

    public class RemindersClass : Stubs.ComObject, Reminders
    {
        static RemindersClass()
        {
            Stubs.ComWrapper.Register();
        }

        public event ReminderCollectionEvents_SnoozeEventHandler Snooze;
        public event ReminderCollectionEvents_ReminderChangeEventHandler ReminderChange;
        public event ReminderCollectionEvents_ReminderRemoveEventHandler ReminderRemove;

        /// <summary>The reminders that came due and are neither snoozed nor dismissed.</summary>
        internal List<Reminder> Fired { get; } = new List<Reminder>();
        internal event EventHandler Changed;

        internal void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }

        internal void OnSnooze(Reminder reminder)
        {
            Fired.Remove(reminder);
            OnChanged();
            if (Snooze != null)
            {
                Snooze(reminder);
            }
        }

        internal void OnRemove(Reminder reminder)
        {
            Fired.Remove(reminder);
            OnChanged();
            if (ReminderRemove != null)
            {
                ReminderRemove();
            }
        }

        /// <summary>Items are matched by EntryID: under Mono, a COM wrapper's own "this" is not the reference
        /// that its callers hold.</summary>
        internal void OnItemSaved(string entryID)
        {
            Reminder reminder = Fired.Find(delegate (Reminder r) { return ((ItemBase)r.Item).EntryID == entryID; });
            if (reminder != null && ReminderChange != null)
            {
                ReminderChange(reminder);
            }
        }
    }

    public class Reminder
    {
        private readonly RemindersClass m_parent;

        internal Reminder(RemindersClass parent, object item)
        {
            m_parent = parent;
            Item = item;
        }

        public object Item { get; private set; }

        public void Snooze(object SnoozeTime)
        {
            m_parent.OnSnooze(this);
        }

        public void Dismiss()
        {
            m_parent.OnRemove(this);
        }

        public override string ToString()
        {
            return ((ItemBase)Item).Subject;
        }
    }

    /// <summary>What the stand-in's items share: an EntryID, a subject, and Save, which tells a fired reminder
    /// that its item changed.</summary>
    public abstract class ItemBase : Stubs.ComObject
    {
        private readonly string m_entryID = Guid.NewGuid().ToString("N").ToUpper();

        public string EntryID
        {
            get { return m_entryID; }
        }

        public string Subject { get; set; }

        public void Save()
        {
            Application.Running.RemindersCollection.OnItemSaved(EntryID);
        }
    }

    public interface AppointmentItem
    {
        string EntryID { get; }
        string Subject { get; set; }
        DateTime Start { get; set; }
        string Location { get; set; }
        void Save();
    }

    public class AppointmentItemClass : ItemBase, AppointmentItem
    {
        static AppointmentItemClass()
        {
            Stubs.ComWrapper.Register();
        }

        public DateTime Start { get; set; }
        public string Location { get; set; }
    }

    public interface TaskItem
    {
        string EntryID { get; }
        string Subject { get; set; }
        DateTime DueDate { get; set; }
        void Save();
    }

    public class TaskItemClass : ItemBase, TaskItem
    {
        static TaskItemClass()
        {
            Stubs.ComWrapper.Register();
        }

        public DateTime DueDate { get; set; }
    }

    public class MailItem : ItemBase
    {
        static MailItem()
        {
            Stubs.ComWrapper.Register();
        }

        public string To { get; set; }
        public string Body { get; set; }
    }

    /// <summary>The main window: the Standard bar with its buttons, and the fired reminders with Snooze and Dismiss.</summary>
    public class Explorer : Form
    {
        private readonly CommandBars m_commandBars = new CommandBars();
        private readonly FlowLayoutPanel m_standardBar = new FlowLayoutPanel();
        private readonly ListBox m_reminderList = new ListBox();

        public Explorer(Application application)
        {
            Text = "Inbox";
            Size = new Size(480, 320);

            CommandBarControls standard = m_commandBars.Add("Standard").Controls;
            CommandBarButton sendReceive = (CommandBarButton)standard.Add(MsoControlType.msoControlButton, 7095, null, null, null);
            sendReceive.Caption = "Send/Receive";
            sendReceive.Click += delegate (CommandBarButton Ctrl, ref bool CancelDefault) { application.DeliverOutbox(); };
            standard.Changed += delegate { ShowBar(standard); };
            Shown += delegate { ShowBar(standard); };

            RemindersClass reminders = application.RemindersCollection;
            reminders.Changed += delegate { m_reminderList.DataSource = reminders.Fired.ToArray(); };

            FlowLayoutPanel reminderButtons = new FlowLayoutPanel();
            reminderButtons.Dock = DockStyle.Bottom;
            reminderButtons.AutoSize = true;
            AddButton(reminderButtons, "Snooze", delegate { if (SelectedReminder() != null) SelectedReminder().Snooze(Type.Missing); });
            AddButton(reminderButtons, "Dismiss", delegate { if (SelectedReminder() != null) SelectedReminder().Dismiss(); });

            m_standardBar.Dock = DockStyle.Top;
            m_standardBar.AutoSize = true;
            m_reminderList.Dock = DockStyle.Fill;
            Controls.Add(m_reminderList);
            Controls.Add(reminderButtons);
            Controls.Add(m_standardBar);
        }

        public CommandBars CommandBars
        {
            get { return m_commandBars; }
        }

        private Reminder SelectedReminder()
        {
            return (Reminder)m_reminderList.SelectedItem;
        }

        private void ShowBar(CommandBarControls standard)
        {
            m_standardBar.Controls.Clear();
            foreach (CommandBarControl control in standard.Items)
            {
                CommandBarButton button = (CommandBarButton)control;
                Button b = AddButton(m_standardBar, button.Caption, delegate { button.Execute(); });
                b.Image = button.Face;
                b.TextImageRelation = TextImageRelation.ImageBeforeText;
            }
        }

        private static Button AddButton(Control parent, string text, EventHandler click)
        {
            Button b = new Button();
            b.Text = text;
            b.AutoSize = true;
            b.Click += click;
            parent.Controls.Add(b);
            return b;
        }
    }
}
