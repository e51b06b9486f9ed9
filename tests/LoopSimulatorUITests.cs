/*
 * xUnit creates a fresh window for each test. The window's constructor resets the loop to PV 50
 * and CO 25 in Manual. The tests either step the loop directly, one simulated second at a time, or
 * act through the real toolbar and face plate controls.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using VelvoniaControlLoop;
using VelvoniaLoop;
using Xunit;
using ZedGraph;

public class LoopSimulatorUITests : IDisposable
{
    private readonly LoopSimulatorUI window = new LoopSimulatorUI();

    public void Dispose()
    {
        window.Dispose();
    }

    private ControlLoop Run(int seconds)
    {
        for (int second = 0; second < seconds; second++)
        {
            window.loop.Execute(TimeSpan.FromSeconds(1));
        }
        return window.loop;
    }

    [Fact]
    public void ManualStepMovesPVThroughTheLagsAndAutoTakesOverWithoutABump()
    {
        window.loop.Controller.CO = 35;
        Assert.InRange(Run(1).Process.PV, 50.01, 51);
        // In Manual, CO stays at 35, so the process input is 2 × (35 − 25) = 20. After one second
        // the stages hold 20/21 and 0.95/6, so PV is about 50.16.
        Assert.Equal(70, Run(300).Process.PV, 3);
        window.loop.Controller.Auto = true;
        // Manual still records lastError = −20, so the change is 0. Only the integral −20 × 1/30
        // acts, giving CO 34.33 and no bump.
        Assert.InRange(Run(1).Controller.CO, 34, 35);
    }

    [Fact]
    public void AutoReachesSetPointWithResetTimeAndAtALimitGoesNoFurther()
    {
        window.loop.Controller.Auto = true;
        window.loop.Controller.ResetTime = 0;
        window.loop.Controller.SP = 60;
        // Without reset action, CO equals 25 plus the error, and PV equals 50 plus twice that.
        // Solving 3PV = 170 gives an offset below 60.
        Assert.Equal(170.0 / 3, Run(600).Process.PV, 2);
        window.loop.Controller.ResetTime = 30;
        Assert.Equal(60, Run(600).Process.PV, 2);
        window.loop.Process.Gain = 0.5;
        window.loop.Controller.SP = 90;
        // Reaching 90 at gain 0.5 would need CO 105, so CO stays pinned at 100.
        Assert.Equal(100, Run(600).Controller.CO);
        Assert.Equal(100, window.loop.Valve.Position);
        window.loop.Controller.SP = 60;
        // Nothing builds up beyond the limit, so one step with a negative error brings CO down at
        // once.
        Assert.True(Run(1).Controller.CO < 100);
    }

    [Fact]
    public void RunRecordsSamplesAndFacePlateSetPointReachesController()
    {
        window.Show();
        window.facePlate.auto.Checked = true;
        window.facePlate.setPoint.Value = 60;
        Assert.Equal(60, window.loop.Controller.SP);
        window.runButton.PerformClick();
        Assert.False(window.propertiesButton.Enabled);
        Stopwatch watch = Stopwatch.StartNew();
        while (window.graph.GraphPane.CurveList[0].NPts < 5 && watch.ElapsedMilliseconds < 10000)
        {
            Application.DoEvents();
        }
        window.runButton.PerformClick();
        // Reset adds one point, so five points take four ticks.
        Assert.True(window.graph.GraphPane.CurveList[0].NPts >= 5);
        Assert.True(window.loop.Process.PV > 50);
    }

    [Fact]
    public void ResetPutsTheLoopAtRestAndStartsTheTrendsAnew()
    {
        window.loop.Process.Gain = 3;
        window.loop.Controller.CO = 40;
        Run(10);
        window.resetButton.PerformClick();
        GraphPane pane = window.graph.GraphPane;
        Assert.Equal(25, window.loop.Controller.CO);
        Assert.Equal(4, pane.CurveList.Count);
        Assert.All(pane.CurveList, curve => Assert.Equal(1, curve.NPts));
        // The title is expected to begin with the process gain.
        Assert.StartsWith("Process gain 3,", pane.Title.Text);
    }

    [Fact]
    public void MinMaxOnlyLabelsTheValueAxisAtItsEndsAlone()
    {
        Scale scale = window.graph.GraphPane.YAxis.Scale;
        window.minMaxButton.PerformClick();
        Assert.Equal(100, scale.MajorStep);
        window.minMaxButton.PerformClick();
        // Unchecking the button restores the automatic step, which is below 100 on this scale.
        Assert.True(scale.MajorStep < 100);
    }
}
