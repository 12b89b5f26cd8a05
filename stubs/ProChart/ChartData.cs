// Stand-in for the data sets of PRO Chart (namespace JALVIVIK.ProChart), the chart drawing package the game's
// debug views and the newspaper timer use: tables of values that grow to the highest row and column written.
using System.Collections.Generic;

namespace JALVIVIK.ProChart
{
    // One row of values, e.g. the slices of a pie chart
    public class ChartData1D
    {
        private readonly List<float> values = new List<float>();

        public float this[int index]
        {
            get => index < values.Count ? values[index] : 0f;
            set
            {
                while (values.Count <= index)
                {
                    values.Add(0f);
                }
                values[index] = value;
            }
        }
    }

    // Rows of values by column, e.g. one curve per row of a line chart
    public class ChartData2D
    {
        private readonly List<List<float>> rows = new List<List<float>>();

        public int Rows => rows.Count;

        public int Columns
        {
            get
            {
                int columns = 0;
                foreach (List<float> row in rows)
                {
                    if (row.Count > columns)
                    {
                        columns = row.Count;
                    }
                }
                return columns;
            }
        }

        public float this[int row, int column]
        {
            get => row < rows.Count && column < rows[row].Count ? rows[row][column] : 0f;
            set
            {
                while (rows.Count <= row)
                {
                    rows.Add(new List<float>());
                }
                while (rows[row].Count <= column)
                {
                    rows[row].Add(0f);
                }
                rows[row][column] = value;
            }
        }

        public void Clear() => rows.Clear();
    }
}
