/*
 * Holds one activity of an incident and draws it onto a WinForms form as a row of label, time text
 * box and check box.
 */
using System.Windows.Forms;

namespace Dorlavio
{
    public class Activity
    {
        /// <summary>
        /// The static cursor is shared by every instance, so rows from separate calls stack on any
        /// form and StartY is never reset here.
        /// </summary>
        public static int StartX { get; set; } = 10;
        public static int StartY { get; set; } = 10;
        public int ID { get; set; }
        public int IncidentID { get; set; }
        public string Description { get; set; }
        public int TimeSpent { get; set; }

        public Activity(int iD, int incidentID, string description, int timeSpent)
        {
            ID = iD;
            IncidentID = incidentID;
            Description = description;
            TimeSpent = timeSpent;
        }

        public void DrawToForm(Form f)
        {
            Label Des = new Label();
            TextBox Time = new TextBox();
            CheckBox Done = new CheckBox();
            Des.Text = Description.ToString();
            Time.Text = TimeSpent.ToString();
            Des.Left = StartX;
            Des.Top = StartY;
            // From StartX 10, the label sits at 10, the box at 110 and the check box at 260.
            StartX += 100;
            Time.Left = StartX;
            Time.Top = StartY;
            StartX += 150;
            Done.Left = StartX;
            Done.Top = StartY;
            // Resetting X and moving down 50 places the next call's row below this one.
            StartX = 10;
            StartY += 50;
            f.Controls.Add(Des);
            f.Controls.Add(Time);
            f.Controls.Add(Done);
        }
    }
}
