/*
 * Starts the simulator by running a splash form and then the main loop-simulator form, and holds a
 * resolver that rebuilds an assembly from the bytes of a field. ResolveEmbeddedAssembly reverses a
 * per-position XOR, inflates the result with DeflateStream, loads it, and keeps a name table and
 * the assembly in the current AppDomain's data so that later calls reuse them. Each remaining
 * static method does one property read, property write, event hookup or call on a WinForms,
 * ZedGraph or control-loop object. A few of them use key2 XOR key1 to choose which member they
 * touch.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Resources;
using System.Security.Policy;
using System.Windows.Forms;
using VelvoniaControlLoop;
using VelvoniaUtilities;
using ZedGraph;

namespace Startup
{
    internal static class Bootstrap
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            VelvoniaLoop.LoopSimulatorUI.RegisterResolver();
            VelvoniaLoop.LoopSimulatorUI.EnableVisualStyles(486, 509);
            AssemblyHelper.SetCompatibleTextRendering(false, 309, 371);
            // Application.Run blocks until the splash form closes, and only then does the next
            // line create and run the main form.
            Application.Run(new VelvoniaSplashScreen.SplashScreen(VelvoniaLicense.ProductID.LoopSimulator));
            Application.Run(new VelvoniaLoop.LoopSimulatorUI());
        }

        /// <summary>
        /// Returns the rebuilt assembly only when args.Name is one of the names recorded from it,
        /// and null otherwise. nameGuid keys the name table in the AppDomain data and, with the
        /// string from AssemblyHelper.GetString appended, also keys the cached assembly. offset
        /// shifts the XOR pattern.
        /// </summary>
        internal static Assembly ResolveEmbeddedAssembly(ResolveEventArgs args, RuntimeFieldHandle resourceField, int resourceLength, string nameGuid, int offset)
        {
            // A zero or negative length leaves no bytes to rebuild, so the request is declined
            // before the AppDomain is touched.
            if (resourceLength <= 0)
            {
                return null;
            }

            Assembly executingAssembly = VelvoniaLoop.LoopSimulatorUI.GetExecutingAssembly(10, 36);
            string assemblyKey = PropertyAccessors.ConcatStrings(nameGuid, AssemblyHelper.GetString(1652642813, 4), 701, 761);
            AppDomain domain = PropertyAccessors.UiAccessors.GetCurrentDomain(732, 725);
            Dictionary<string, string> knownNames = (Dictionary<string, string>)AssemblyHelper.GetData(domain, nameGuid, 6, 81);
            Assembly assembly;

            // If no table is found under nameGuid, this is the first call in the domain. The table
            // is handed to SetData before decoding starts and is filled after the assembly loads,
            // and later calls take the else branch.
            if (knownNames == null)
            {
                knownNames = new Dictionary<string, string>();
                VelvoniaLoop.LoopSimulatorUI.SetData(domain, nameGuid, knownNames, 510, 456);

                byte[] data = new byte[resourceLength];
                PropertyAccessors.InitializeArrayData(data, resourceField, 179, 229);
                for (int index = 0; index < resourceLength; index++)
                {
                    // Each byte is XORed with its index plus offset, kept to the low eight bits.
                    // With offset 3, byte 0 is XORed with 3 and byte 253 with 0, because 256 & 255
                    // is 0. Applying the same XOR again restores the input.
                    data[index] ^= (byte)((index + offset) & 255);
                }

                MemoryStream output = new MemoryStream();
                using (DeflateStream inflater = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress, true))
                {
                    byte[] buffer = new byte[1024];
                    int read;
                    // Reads up to 1024 bytes per pass and copies exactly the returned count,
                    // stopping once the read helper returns zero or less.
                    while ((read = VelvoniaLoop.LoopSimulatorUI.Read(inflater, buffer, 0, buffer.Length, 735, 738)) > 0)
                    {
                        AssemblyHelper.Write(output, buffer, 0, read, 76, 28);
                    }
                }

                // The inflated bytes are loaded with the executing assembly's evidence and then
                // stored under assemblyKey, which is where the else branch reads them.
                assembly = PropertyAccessors.LoadAssembly(AssemblyHelper.ToArray(output, 926, 980), null, GetEvidence(executingAssembly, 548, 611), 1020, 919);
                VelvoniaLoop.LoopSimulatorUI.SetData(domain, assemblyKey, assembly, 530, 549);

                string[] referencedNames = VelvoniaLoop.LoopSimulatorUI.GetNames(assembly, 146, 139);
                for (int index = 0; index < referencedNames.Length; index++)
                {
                    string name = referencedNames[index];
                    // Each name maps to itself. Assigning through the indexer overwrites a
                    // repeated name instead of throwing, as Add would.
                    knownNames[name] = name;
                }
            }
            else
            {
                // Only the assembly is fetched here, because the table already came from the
                // nameGuid lookup above.
                assembly = (Assembly)domain.GetData(assemblyKey);
            }

            // The assembly is returned only for names recorded on the first call. Any other
            // requested name gets null, even though the assembly is loaded.
            if (!knownNames.ContainsKey(args.Name))
            {
                return null;
            }
            return assembly;
        }

        internal static object GetResourceObject(ResourceManager manager, string name, CultureInfo culture, int key1, int key2)
        {
            return manager.GetObject(name, culture);
        }

        internal static DialogResult ShowMessage(string text, int key1, int key2)
        {
            return MessageBox.Show(text);
        }

        internal static ControlValve GetValve(ControlLoop loop, int key1, int key2)
        {
            return loop.Valve;
        }

        internal static void SetFacePlate(Controller controller, FacePlate facePlate, int key1, int key2)
        {
            controller.FacePlate = facePlate;
        }

        internal static void SetLagTimes(VelvoniaControlLoop.Process process, TimeSpan[] lagTimes, int key1, int key2)
        {
            process.LagTimes = lagTimes;
        }

        internal static TimeSpan[] GetLagTimes(VelvoniaControlLoop.Process process, int key1, int key2)
        {
            return process.LagTimes;
        }

        internal static double GetProcessValue(VelvoniaControlLoop.Process process, int key1, int key2)
        {
            // Selects by key2 XOR key1. For example, key1 40 with key2 3 gives 43 and returns
            // InitPV, 44 returns Gain, and every other result returns InitCO.
            switch (key2 ^ key1)
            {
                case 43:
                    return process.InitPV;
                case 44:
                    return process.Gain;
                default:
                    return process.InitCO;
            }
        }

        internal static bool IsChecked(ToolStripButton button, int key1, int key2)
        {
            return button.Checked;
        }

        /// <summary>
        /// DateTime is immutable, so the time passed by ref keeps its value and only the returned
        /// value has the seconds added.
        /// </summary>
        internal static DateTime AddSecondsTo(ref DateTime time, double seconds, int key1, int key2)
        {
            return time.AddSeconds(seconds);
        }

        internal static MouseButtons GetMouseButtons(int key1, int key2)
        {
            return Control.MouseButtons;
        }

        internal static Trend GetTrend(TrendList trends, int index, int key1, int key2)
        {
            return trends[index];
        }

        internal static bool IsNaN(double value, int key1, int key2)
        {
            return double.IsNaN(value);
        }

        internal static void ClearTrends(TrendList trends, int key1, int key2)
        {
            trends.Clear();
        }

        internal static void SetShowMinMaxOnly(TrendProperties properties, bool value, int key1, int key2)
        {
            properties.ShowMinMaxOnly = value;
        }

        internal static DialogResult ShowFormDialog(Form form, int key1, int key2)
        {
            return form.ShowDialog();
        }

        internal static MasterPane GetMasterPane(ZedGraphControl graph, int key1, int key2)
        {
            return graph.MasterPane;
        }

        internal static GraphPane FindChartRect(MasterPane pane, PointF point, int key1, int key2)
        {
            return pane.FindChartRect(point);
        }

        internal static int GetSelectedIndex(ToolStripComboBox comboBox, int key1, int key2)
        {
            return comboBox.SelectedIndex;
        }

        internal static void SetEnabledOrVisible(ToolStripItem item, bool value, int key1, int key2)
        {
            // key2 XOR key1 equal to 102 sets Visible. For example, key1 100 with key2 2 gives
            // 102. Any other pair sets Enabled.
            if ((key2 ^ key1) == 102)
            {
                item.Visible = value;
                return;
            }
            item.Enabled = value;
        }

        internal static System.Diagnostics.Process StartProcess(string fileName, int key1, int key2)
        {
            return System.Diagnostics.Process.Start(fileName);
        }

        internal static void SetExecutionTime(Controller controller, TimeSpan executionTime, int key1, int key2)
        {
            controller.ExecutionTime = executionTime;
        }

        internal static void SetName(Controller controller, string name, int key1, int key2)
        {
            controller.Name = name;
        }

        internal static void SetDock(Control control, DockStyle dock, int key1, int key2)
        {
            control.Dock = dock;
        }

        /// <summary>
        /// Subscribing adds to any handlers already attached, so calling this twice with the same
        /// handler makes it run twice per change.
        /// </summary>
        internal static void AddSelectedIndexChangedHandler(ComboBox comboBox, EventHandler handler, int key1, int key2)
        {
            comboBox.SelectedIndexChanged += handler;
        }

        internal static void SetGripStyle(ToolStrip toolStrip, ToolStripGripStyle gripStyle, int key1, int key2)
        {
            toolStrip.GripStyle = gripStyle;
        }

        internal static void AddItems(ToolStripItemCollection collection, ToolStripItem[] items, int key1, int key2)
        {
            collection.AddRange(items);
        }

        internal static void SetInterval(Timer timer, int interval, int key1, int key2)
        {
            timer.Interval = interval;
        }

        internal static void SetEditModifierKeys(ZedGraphControl graph, Keys keys, int key1, int key2)
        {
            graph.EditModifierKeys = keys;
        }

        internal static void SetScrollProperty(ZedGraphControl graph, double value, int key1, int key2)
        {
            // The property is chosen by key2 XOR key1. For example, key1 1 with key2 4 gives 5 and
            // sets ScrollMaxX. Results 6 through 10 set the other scroll limits, and any other
            // value sets ScrollGrace.
            switch (key2 ^ key1)
            {
                case 5:
                    graph.ScrollMaxX = value;
                    break;
                case 6:
                    graph.ScrollMaxY = value;
                    break;
                case 7:
                    graph.ScrollMaxY2 = value;
                    break;
                case 8:
                    graph.ScrollMinX = value;
                    break;
                case 9:
                    graph.ScrollMinY = value;
                    break;
                case 10:
                    graph.ScrollMinY2 = value;
                    break;
                default:
                    graph.ScrollGrace = value;
                    break;
            }
        }

        /// <summary>
        /// Supplies the evidence that ResolveEmbeddedAssembly passes to LoadAssembly along with the
        /// inflated bytes.
        /// </summary>
        internal static Evidence GetEvidence(Assembly assembly, int key1, int key2)
        {
            return assembly.Evidence;
        }
    }
}
