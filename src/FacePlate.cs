/*
 * Builds a panel docked to the right that shows a controller's name and PV and lets the operator
 * edit SP, CO and Auto. Each editor writes into the controller as soon as its value changes.
 * UpdateValues copies the controller's values back into the editors, so the two stay in step in
 * both directions.
 */
using System;
using System.Windows.Forms;
using Startup;

namespace VelvoniaControlLoop
{
    /// <summary>
    /// The controller's face plate: its name and PV, and SP, CO and Auto for the operator.
    /// </summary>
    public class FacePlate : FlowLayoutPanel
    {
        private readonly Controller controller;
        private readonly Label values = new Label();
        internal readonly NumericUpDown setPoint = new NumericUpDown();
        internal readonly NumericUpDown output = new NumericUpDown();
        internal readonly CheckBox auto = new CheckBox();

        public FacePlate(Controller controller)
        {
            this.controller = controller;
            Bootstrap.SetDock(this, DockStyle.Right, 1, 2);
            FlowDirection = FlowDirection.TopDown;
            values.AutoSize = true;
            setPoint.DecimalPlaces = 1;
            output.DecimalPlaces = 1;
            auto.Text = "Auto";
            setPoint.ValueChanged += delegate { controller.SP = (double)setPoint.Value; };
            // Setting a box's Value in Show also fires ValueChanged. That writes the shown value
            // back into the controller, including any value that Show has clamped.
            output.ValueChanged += delegate { controller.CO = (double)output.Value; };
            auto.CheckedChanged += delegate { controller.Auto = auto.Checked; };
            Controls.AddRange(new Control[] { values, new Label { Text = "SP" }, setPoint, new Label { Text = "CO" }, output, auto });
        }

        /// <summary>
        /// Shows the controller's values, except in a box that the operator is typing into.
        /// </summary>
        public void UpdateValues()
        {
            values.Text = controller.Name + Environment.NewLine + "PV " + controller.PV.ToString("F1");
            Show(setPoint, controller.SP);
            Show(output, controller.CO);
            auto.Checked = controller.Auto;
        }

        private static void Show(NumericUpDown box, double value)
        {
            // A focused box is skipped so that a value the operator is still typing is not
            // overwritten on every refresh.
            if (!box.ContainsFocus)
            {
                // The Value setter throws outside Minimum..Maximum, which default to 0..100. An SP
                // of 120 therefore shows as 100.
                box.Value = Math.Max(box.Minimum, Math.Min(box.Maximum, (decimal)value));
            }
        }
    }
}
