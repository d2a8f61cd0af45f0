// The mail client's part in loading the add-in, and no more, with the stand-in client from stubs/: it starts the
// add-in, lets the reminder of each item named on the command line come due, runs the client's main window until
// it is closed, then unloads the add-in. Arguments: appointment:"Dentist at 3" or task:"Send the report".
using System;
using System.Collections.Generic;
using Extensibility;
using Outlook = Microsoft.Office.Interop.Outlook;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        List<string[]> items = new List<string[]>();
        foreach (string arg in args)
        {
            string[] kindAndSubject = arg.Split(new char[] { ':' }, 2);
            if (kindAndSubject.Length < 2 || (kindAndSubject[0] != "appointment" && kindAndSubject[0] != "task"))
            {
                Console.Error.WriteLine("Expected appointment:SUBJECT or task:SUBJECT, got " + arg);
                return 2;
            }
            items.Add(kindAndSubject);
        }

        Outlook.Application application = new Outlook.Application();
        OutlookReminderNet.Connect addIn = new OutlookReminderNet.Connect();
        Array custom = new object[0];
        addIn.OnConnection(application, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
        addIn.OnStartupComplete(ref custom);

        foreach (string[] kindAndSubject in items)
        {
            if (kindAndSubject[0] == "appointment")
            {
                Outlook.AppointmentItem appointment = (Outlook.AppointmentItem)application.CreateItem(Outlook.OlItemType.olAppointmentItem);
                appointment.Subject = kindAndSubject[1];
                appointment.Start = DateTime.Now.AddMinutes(15);
                appointment.Location = "Office";
                appointment.Save();
                application.ReminderDue(appointment);
            }
            else
            {
                Outlook.TaskItem task = (Outlook.TaskItem)application.CreateItem(Outlook.OlItemType.olTaskItem);
                task.Subject = kindAndSubject[1];
                task.DueDate = DateTime.Today;
                task.Save();
                application.ReminderDue(task);
            }
        }

        System.Windows.Forms.Application.Run(application.ActiveExplorer());
        addIn.OnBeginShutdown(ref custom);
        addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        return 0;
    }
}
