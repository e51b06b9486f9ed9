using System;
using System.Collections.Generic;
using System.Drawing;
using ZedGraph;

namespace VelvoniaUtilities
{
    /// <summary>
    /// One curve of a graph pane, over its own points.
    /// </summary>
    public class Trend
    {
        private readonly PointPairList points = new PointPairList();

        public Trend(GraphPane pane, string name, Color color)
        {
            pane.AddCurve(name, points, color, SymbolType.None);
        }

        public void Add(DateTime time, double value)
        {
            points.Add(new XDate(time), value);
        }
    }

    public class TrendList : List<Trend>
    {
    }

    /// <summary>
    /// How the trends are shown: with ShowMinMaxOnly the value axis is labelled at 0 and 100 alone.
    /// </summary>
    public class TrendProperties
    {
        public bool ShowMinMaxOnly { get; set; }
    }
}
