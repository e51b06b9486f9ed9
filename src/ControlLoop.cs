using System;
using System.ComponentModel;

namespace VelvoniaControlLoop
{
    /// <summary>
    /// The process between the valve and PV: a gain and first-order lags in series.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Process
    {
        private double[] stages;

        public double Gain { get; set; }
        public double InitPV { get; set; }
        public double InitCO { get; set; }
        public TimeSpan[] LagTimes { get; set; }
        public double PV { get; private set; }

        public void Reset()
        {
            PV = InitPV;
            stages = new double[LagTimes.Length];
        }

        public void Execute(double position, TimeSpan interval)
        {
            double dt = interval.TotalSeconds;
            double input = Gain * (position - InitCO);
            for (int index = 0; index < stages.Length; index++)
            {
                stages[index] += (input - stages[index]) * dt / (LagTimes[index].TotalSeconds + dt);
                input = stages[index];
            }
            PV = InitPV + input;
        }
    }

    /// <summary>
    /// The valve; the loop keeps its position within 0..100 %.
    /// </summary>
    public class ControlValve
    {
        public double Position { get; set; }
    }

    /// <summary>
    /// A PID controller in velocity form. Reset and rate times are in seconds.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Controller
    {
        private double lastError;
        private double lastChange;

        public string Name { get; set; }
        public TimeSpan ExecutionTime { get; set; }
        public double Gain { get; set; }
        public double ResetTime { get; set; }
        public double Rate { get; set; }
        public double SP { get; set; }
        public double CO { get; set; }
        public bool Auto { get; set; }
        public double PV { get; private set; }
        [Browsable(false)]
        public FacePlate FacePlate { get; set; }

        /// <summary>
        /// Puts the controller at rest on its setpoint, with no error remembered.
        /// </summary>
        public void Reset(double setPoint, double output)
        {
            SP = setPoint;
            PV = setPoint;
            CO = output;
            lastError = 0;
            lastChange = 0;
        }

        /// <summary>
        /// In Auto CO moves, limited to 0..100; in Manual it stays, so a change of mode is bumpless.
        /// </summary>
        public void Execute(double pv)
        {
            PV = pv;
            double period = ExecutionTime.TotalSeconds;
            double error = SP - pv;
            double change = error - lastError;
            if (Auto)
            {
                double integral = ResetTime > 0 ? error * period / ResetTime : 0;
                CO = Math.Max(0, Math.Min(100, CO + Gain * (change + integral + Rate * (change - lastChange) / period)));
            }
            lastError = error;
            lastChange = change;
            FacePlate?.UpdateValues();
        }
    }

    public class ControlLoop
    {
        private TimeSpan elapsed;

        public Controller Controller { get; } = new Controller();
        public ControlValve Valve { get; } = new ControlValve();
        public Process Process { get; } = new Process();

        public void Reset()
        {
            Process.Reset();
            Controller.Reset(Process.InitPV, Process.InitCO);
            Valve.Position = Process.InitCO;
            elapsed = TimeSpan.Zero;
        }

        public void Execute(TimeSpan interval)
        {
            elapsed += interval;
            if (elapsed >= Controller.ExecutionTime)
            {
                Controller.Execute(Process.PV);
                elapsed -= Controller.ExecutionTime;
            }
            Valve.Position = Math.Max(0, Math.Min(100, Controller.CO));
            Process.Execute(Valve.Position, interval);
        }
    }
}
