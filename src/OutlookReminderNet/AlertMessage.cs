/*
 * Turns an appointment or a task into the subject and body of a forwarding mail. Each constructor
 * reads the item once and keeps plain strings, so the properties keep returning what the item held
 * at that moment, even if the item is changed and saved later.
 */
using System;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookReminderNet
{
    /// <summary>
    /// The mail that forwards one reminder, made from the item whose reminder fired and keyed by its
    /// EntryID.
    /// </summary>
    public class AlertMessage
    {
        private string m_entryID;
        private string m_subject;
        private string m_message;

        public AlertMessage(Outlook.AppointmentItem appointmentItem)
        {
            m_entryID = appointmentItem.EntryID;
            m_subject = "Reminder: " + appointmentItem.Subject;
            // The start keeps its time of day, since DateTime.ToString uses the current culture's
            // full format, while the task constructor below prints only the date. A task "Send the
            // report" gets the subject "Reminder: Send the report".
            m_message = "Appointment: " + appointmentItem.Subject + Environment.NewLine +
                        "Start: " + appointmentItem.Start.ToString() + Environment.NewLine +
                        "Location: " + appointmentItem.Location;
        }

        public AlertMessage(Outlook.TaskItem taskItem)
        {
            m_entryID = taskItem.EntryID;
            m_subject = "Reminder: " + taskItem.Subject;
            m_message = "Task: " + taskItem.Subject + Environment.NewLine +
                        "Due: " + taskItem.DueDate.ToShortDateString();
        }

        public string EntryID
        {
            get { return m_entryID; }
        }

        public string Subject
        {
            get { return m_subject; }
        }

        public string Message
        {
            get { return m_message; }
        }
    }
}
