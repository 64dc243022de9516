/*
 * Fills the GraphChart on this object with the 24 hard-coded sample values as a smoothed, animated
 * curve in category "E", then writes their rounded standard deviation to volatilityText, which
 * happens even without a GraphChart.
 */
using System.Linq;
using ChartAndGraph;
using TMPro;
using UnityEngine;

public class GraphFeedChart : MonoBehaviour
{

    [SerializeField] private TextMeshProUGUI volatilityText;
    private int[] testConsumptionData = new int[] {1,1,3,4,4,6,7,7,5,3,0,-1,-4,-5,-7,-9,-7,-4,-2,-1,1,2,2,2}; // row = 24

    public void GenerateChart()
    {
        if(TryGetComponent<GraphChart>(out GraphChart chart))
        {
            chart.Scrollable = false;
            chart.HorizontalValueToStringMap[0.0] =
                "Energievraag -en aanbod";
            chart.DataSource.StartBatch();
            chart.DataSource.ClearCategory("E");
            chart.DataSource.ClearAndMakeBezierCurve("E");
            
            for (int i = 0; i < 24; i++)
            {
                chart.DataSource.AddPointToCategory("E", i, testConsumptionData[i]);

                // The first point starts the curve and each later point extends it with a linear
                // segment, smoothed after the loop.
                if (i == 0)
                    chart.DataSource.SetCurveInitialPoint("E", i, testConsumptionData[i]);
                else
                    chart.DataSource.AddLinearCurveToCategory("E", new DoubleVector2(i, testConsumptionData[i]));
            }

            chart.DataSource.MakeCurveCategorySmooth("E");
            chart.DataSource.EndBatch();
            chart.DataSource.AnimateCurve("E", 1f);
        }
        GetVolatility(testConsumptionData);
    }

    private double GetVolatility(int[] data)
    {
        double[] valueMinusAverage = new double[data.Length];
        var average = data.Average();
        for(int i = 0; i < data.Length; i++)
        {
            var value = data[i] - average;
            valueMinusAverage[i] = System.Math.Pow(value, 2);
        }

        // Dividing by the count gives the population variance; e.g. data {1, 3}: average 2,
        // squared deviations 1 and 1, variance 1, volatility 1.
        var sum = valueMinusAverage.Sum() / data.Length;
        var volatility = System.Math.Sqrt(sum);
        // Rounding is for display only; 4.6 shows as 5 while the unrounded value is returned.
        int volatilityValue = Mathf.RoundToInt((float)volatility);

        volatilityText.text = volatilityValue.ToString();
        return volatility;
    }

}
