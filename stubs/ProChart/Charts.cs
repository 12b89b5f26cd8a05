// Stand-in for the chart components of PRO Chart (namespace JALVIVIK.ProChart), the chart drawing package the
// game's debug views and the newspaper timer use: each chart holds the data set and the colours it is given.
// Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.ProChart
{
    public class LineChart : MonoBehaviour
    {
        public ChartData2D Values { get; private set; }
        public Dictionary<int, Color> Colors { get; } = new Dictionary<int, Color>();

        public void SetValues(ref ChartData2D values) => Values = values;
        public void SetColor(int row, Color color) => Colors[row] = color;
    }

    public class BarChart : MonoBehaviour
    {
        public ChartData2D Values { get; private set; }
        public Dictionary<int, Color> Colors { get; } = new Dictionary<int, Color>();

        public void SetValues(ref ChartData2D values) => Values = values;
        public void SetColor(int row, Color color) => Colors[row] = color;
    }

    public class PieChart : MonoBehaviour
    {
        // the angle in degrees (0..360) the pie covers
        public float ChartSize { get; set; } = 360f;

        public ChartData1D Values { get; private set; }
        public Dictionary<int, Color> Colors { get; } = new Dictionary<int, Color>();

        public void SetValues(ref ChartData1D values) => Values = values;
        public void SetColor(int index, Color color) => Colors[index] = color;
    }
}
