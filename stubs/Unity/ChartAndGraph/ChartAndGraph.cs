// Stand-in for the ChartAndGraph asset (namespace ChartAndGraph): GraphChart with its data source, DoubleVector2,
// BarChart. Plain: the data source keeps its categories' points, curves and view settings; nothing is drawn.
// Changes made between StartBatch and EndBatch show at EndBatch, changes outside a batch show at once, as in the
// asset; a host reads what the chart shows with DataSource.Points(category) / CurvePoints(category).
// Categories are made on first use (in the asset they come from the inspector).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ChartAndGraph
{
    public struct DoubleVector2 : IEquatable<DoubleVector2>
    {
        public double x, y;
        public DoubleVector2(double x, double y) { this.x = x; this.y = y; }
        public bool Equals(DoubleVector2 other) => x == other.x && y == other.y;
        public override bool Equals(object obj) => obj is DoubleVector2 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"({x}, {y})";
    }

    /// <summary>The points of one graph category: plain points, or a curve (start point, segments, smoothing).</summary>
    public sealed class GraphCategoryData
    {
        public readonly List<DoubleVector2> points = new List<DoubleVector2>();
        public readonly List<DoubleVector2> curve = new List<DoubleVector2>();
        public bool isCurve, smooth;
        /// <summary>The time of the last AnimateCurve call, -1 if none.</summary>
        public float animationTime = -1f;

        internal GraphCategoryData Copy()
        {
            var c = new GraphCategoryData { isCurve = isCurve, smooth = smooth, animationTime = animationTime };
            c.points.AddRange(points);
            c.curve.AddRange(curve);
            return c;
        }
    }

    /// <summary>GraphChart.DataSource.</summary>
    public sealed class GraphData
    {
        readonly Dictionary<string, GraphCategoryData> working = new Dictionary<string, GraphCategoryData>();
        Dictionary<string, GraphCategoryData> shown = new Dictionary<string, GraphCategoryData>();
        int batchDepth;
        double verticalViewSize = 100, verticalViewOrigin, horizontalViewSize = 100, horizontalViewOrigin;

        public bool AutomaticVerticalView = true, AutomaticHorizontalView = true;
        /// <summary>Setting the view turns the automatic view of that axis off.</summary>
        public double VerticalViewSize { get => verticalViewSize; set { verticalViewSize = value; AutomaticVerticalView = false; } }
        public double VerticalViewOrigin { get => verticalViewOrigin; set { verticalViewOrigin = value; AutomaticVerticalView = false; } }
        public double HorizontalViewSize { get => horizontalViewSize; set { horizontalViewSize = value; AutomaticHorizontalView = false; } }
        public double HorizontalViewOrigin { get => horizontalViewOrigin; set { horizontalViewOrigin = value; AutomaticHorizontalView = false; } }

        public void StartBatch() => batchDepth++;
        public void EndBatch()
        {
            if (batchDepth > 0) batchDepth--;
            if (batchDepth == 0) Show();
        }

        public void ClearCategory(string category) => Change(category, c => { c.points.Clear(); c.curve.Clear(); });
        /// <summary>
        /// pointSize is ignored here, as it is in the other calls that take it; in the asset it
        /// sets the drawn size of the point, and -1 keeps the category's default size.
        /// </summary>
        public void AddPointToCategory(string category, double x, double y, double pointSize = -1) => Change(category, c => c.points.Add(new DoubleVector2(x, y)));
        public void ClearAndMakeBezierCurve(string category) => Change(category, c => { c.curve.Clear(); c.isCurve = true; c.smooth = false; });
        public void SetCurveInitialPoint(string category, double x, double y, double pointSize = -1)
            => Change(category, c => { c.curve.Clear(); c.isCurve = true; c.curve.Add(new DoubleVector2(x, y)); });
        public void AddLinearCurveToCategory(string category, DoubleVector2 toPoint, double pointSize = -1)
            => Change(category, c => { c.isCurve = true; c.curve.Add(toPoint); });
        public void MakeCurveCategorySmooth(string category) => Change(category, c => c.smooth = true);
        /// <summary>The asset draws the curve in over the given time; here the time is recorded.</summary>
        public void AnimateCurve(string category, float time) => Change(category, c => c.animationTime = time);

        // ---- host side (not part of the asset) ----
        public bool InBatch => batchDepth > 0;
        /// <summary>The categories the chart shows.</summary>
        public IReadOnlyCollection<string> Categories => shown.Keys.ToList();
        /// <summary>The points the chart shows for a category (empty if it has none).</summary>
        public IReadOnlyList<DoubleVector2> Points(string category) => shown.TryGetValue(category, out var c) ? c.points.ToList() : new List<DoubleVector2>();
        /// <summary>The curve points (initial point, then each segment's end) the chart shows for a category.</summary>
        public IReadOnlyList<DoubleVector2> CurvePoints(string category) => shown.TryGetValue(category, out var c) ? c.curve.ToList() : new List<DoubleVector2>();
        /// <summary>The whole shown state of a category (null if unknown).</summary>
        public GraphCategoryData Category(string category) => shown.TryGetValue(category, out var c) ? c.Copy() : null;

        void Change(string category, Action<GraphCategoryData> change)
        {
            if (category == null) throw new ArgumentNullException(nameof(category));
            if (!working.TryGetValue(category, out var c)) working[category] = c = new GraphCategoryData();
            change(c);
            if (batchDepth == 0) Show();
        }
        void Show() => shown = working.ToDictionary(p => p.Key, p => p.Value.Copy());
    }

    public class GraphChart : MonoBehaviour
    {
        readonly GraphData data = new GraphData();
        public GraphData DataSource => data;
        public bool Scrollable = true;
        /// <summary>Labels shown in place of horizontal axis values.</summary>
        public Dictionary<double, string> HorizontalValueToStringMap = new Dictionary<double, string>();
    }

    /// <summary>The game only holds a reference to it (UI_UpdateDashboard.barChart).</summary>
    public class BarChart : MonoBehaviour { }
}
