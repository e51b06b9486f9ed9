/*
 * Builds the main window, which ties a simulated loop to a trend graph, the controller's face
 * plate and a toolbar. A 100 ms timer advances the loop by one simulated second per tick, moves a
 * simulated clock by one second and records PV, SP, CO and valve position as points on four
 * curves. Reset rebuilds the loop state and the curves. It runs at the end of the constructor and
 * after the properties dialog closes. Static fields describe an embedded library that
 * RegisterResolver hands to the assembly-resolve handler.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Startup;
using VelvoniaControlLoop;
using VelvoniaUtilities;
using ZedGraph;

namespace VelvoniaLoop
{
    /// <summary>
    /// The main window: the loop's trends, its face plate and a toolbar.
    /// </summary>
    public class LoopSimulatorUI : Form
    {
        // Where a packer puts the packed library; this build packs none.
        internal static RuntimeFieldHandle LibraryField;
        /// <summary>
        /// These three values travel together with LibraryField to ResolveEmbeddedAssembly. The
        /// startup test sets all four fields before registering the handler.
        /// </summary>
        internal static int LibraryLength;
        internal static string LibraryGuid;
        internal static int LibraryOffset;

        internal readonly ControlLoop loop = new ControlLoop();
        internal readonly TrendList trends = new TrendList();
        internal readonly TrendProperties trendProperties = new TrendProperties();
        internal readonly ZedGraphControl graph = new ZedGraphControl();
        internal readonly FacePlate facePlate;
        internal readonly ToolStripButton runButton = new ToolStripButton("Run");
        internal readonly ToolStripButton resetButton = new ToolStripButton("Reset");
        internal readonly ToolStripButton propertiesButton = new ToolStripButton("Properties...");
        internal readonly ToolStripButton minMaxButton = new ToolStripButton("Min/Max only");
        private readonly Timer timer = new Timer();
        /// <summary>
        /// Simulated time stamp for the trend points. It moves one second per 100 ms tick, so the
        /// trends run ten times faster than wall time.
        /// </summary>
        private DateTime clock;

        public LoopSimulatorUI()
        {
            Text = "Loop Simulator";
            Size = new Size(900, 500);
            Bootstrap.SetName(loop.Controller, "TIC-100", 1, 2);
            Bootstrap.SetExecutionTime(loop.Controller, TimeSpan.FromSeconds(1), 3, 4);
            // With process gain 2, a CO step from 25 to 35 eventually moves PV from 50 to 50 + 2 ×
            // 10 = 70 through these 20 s and 5 s lags.
            Bootstrap.SetLagTimes(loop.Process, new TimeSpan[] { TimeSpan.FromSeconds(20), TimeSpan.FromSeconds(5) }, 5, 6);
            loop.Process.Gain = 2;
            loop.Process.InitPV = 50;
            loop.Process.InitCO = 25;
            loop.Controller.Gain = 1;
            loop.Controller.ResetTime = 30;
            facePlate = new FacePlate(loop.Controller);
            // Once attached, every Controller.Execute refreshes the face plate.
            Bootstrap.SetFacePlate(loop.Controller, facePlate, 7, 8);

            ToolStrip toolStrip = new ToolStrip();
            Bootstrap.SetGripStyle(toolStrip, ToolStripGripStyle.Hidden, 9, 10);
            runButton.CheckOnClick = true;
            minMaxButton.CheckOnClick = true;
            Bootstrap.AddItems(toolStrip.Items, new ToolStripItem[] { runButton, resetButton, propertiesButton, minMaxButton }, 11, 12);
            runButton.CheckedChanged += delegate
            {
                bool running = Bootstrap.IsChecked(runButton, 13, 14);
                timer.Enabled = running;
                // Properties can be edited only while the timer is stopped.
                Bootstrap.SetEnabledOrVisible(propertiesButton, !running, 15, 16);
            };
            resetButton.Click += delegate { Reset(); };
            propertiesButton.Click += delegate
            {
                PropertyGrid grid = new PropertyGrid();
                grid.SelectedObject = loop;
                Bootstrap.SetDock(grid, DockStyle.Fill, 17, 18);
                using (Form dialog = new Form())
                {
                    dialog.Controls.Add(grid);
                    Bootstrap.ShowFormDialog(dialog, 19, 20);
                }
                // Process.Reset sizes its stages from LagTimes. Without this reset, edited lag
                // times would be used with the old stages array, and a shorter array would fail by
                // index.
                Reset();
            };
            minMaxButton.CheckedChanged += delegate
            {
                Bootstrap.SetShowMinMaxOnly(trendProperties, Bootstrap.IsChecked(minMaxButton, 33, 34), 21, 22);
                Redraw();
            };

            Bootstrap.SetDock(graph, DockStyle.Fill, 23, 24);
            graph.GraphPane.XAxis.Type = AxisType.Date;
            graph.GraphPane.XAxis.Title.Text = "Time";
            graph.GraphPane.YAxis.Title.Text = "%";
            graph.GraphPane.YAxis.Scale.Min = 0;
            graph.GraphPane.YAxis.Scale.Max = 100;
            // The first control added is docked last. The toolbar and face plate therefore take
            // their edges first, and the Fill graph gets the rest.
            Controls.AddRange(new Control[] { graph, facePlate, toolStrip });
            Bootstrap.SetInterval(timer, 100, 25, 26);
            timer.Tick += delegate
            {
                // With ExecutionTime at 1 s, the controller runs on every tick.
                loop.Execute(TimeSpan.FromSeconds(1));
                clock = Bootstrap.AddSecondsTo(ref clock, 1, 27, 28);
                Record();
            };
            // Disposing the timer stops ticks from reaching a closed window.
            FormClosed += delegate { timer.Dispose(); };
            Reset();
        }

        internal static void EnableVisualStyles(int key1, int key2)
        {
            Application.EnableVisualStyles();
        }

        internal static Assembly GetExecutingAssembly(int key1, int key2)
        {
            return Assembly.GetExecutingAssembly();
        }

        internal static void SetData(AppDomain domain, string name, object data, int key1, int key2)
        {
            domain.SetData(name, data);
        }

        internal static int Read(Stream stream, byte[] buffer, int offset, int count, int key1, int key2)
        {
            return stream.Read(buffer, offset, count);
        }

        internal static string[] GetNames(Assembly assembly, int key1, int key2)
        {
            // Returns a one-element array that holds the assembly's full name.
            return new string[] { assembly.FullName };
        }

        /// <summary>
        /// Answers assembly-resolve requests with the packed library, if there is one.
        /// </summary>
        internal static void RegisterResolver()
        {
            PropertyAccessors.UiAccessors.GetCurrentDomain(35, 36).AssemblyResolve += delegate(object sender, ResolveEventArgs args)
            {
                // The handler reads the four static fields each time a resolve request arrives.
                return Bootstrap.ResolveEmbeddedAssembly(args, LibraryField, LibraryLength, LibraryGuid, LibraryOffset);
            };
        }

        internal void Reset()
        {
            loop.Reset();
            clock = DateTime.Now;
            Bootstrap.ClearTrends(trends, 29, 30);
            GraphPane pane = graph.GraphPane;
            pane.CurveList.Clear();
            pane.Title.Text = "Process gain " + Bootstrap.GetProcessValue(loop.Process, 40, 4) + ", lag times " + string.Join(", ", Bootstrap.GetLagTimes(loop.Process, 31, 32));
            // The curve order PV, SP, CO, Valve must match the values array in Record, which
            // addresses the trends by index.
            trends.Add(new Trend(pane, "PV", Color.Red));
            trends.Add(new Trend(pane, "SP", Color.Blue));
            trends.Add(new Trend(pane, "CO", Color.Green));
            trends.Add(new Trend(pane, "Valve", Color.Orange));
            // After a reset, each curve holds exactly one point at the new clock.
            Record();
        }

        private void Record()
        {
            double[] values = { loop.Process.PV, loop.Controller.SP, loop.Controller.CO, Bootstrap.GetValve(loop, 37, 38).Position };
            for (int index = 0; index < values.Length; index++)
            {
                Bootstrap.GetTrend(trends, index, 39, 40).Add(clock, values[index]);
            }
            // This refresh covers Reset, where the controller has not executed.
            facePlate.UpdateValues();
            Redraw();
        }

        private void Redraw()
        {
            Scale scale = graph.GraphPane.YAxis.Scale;
            if (trendProperties.ShowMinMaxOnly)
            {
                // On the fixed 0..100 scale, a step of 100 labels only 0 and 100.
                scale.MajorStep = 100;
            }
            else
            {
                scale.MajorStepAuto = true;
            }
            // AxisChange recalculates the scale before Invalidate repaints it.
            graph.AxisChange();
            graph.Invalidate();
        }
    }
}
