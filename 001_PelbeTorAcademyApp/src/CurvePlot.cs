/*
 * Draws a line chart of one or more series directly in OnRender, with a grid, tick labels, dashed
 * vertical markers and a legend along the top. The axis bounds come from the finite points of
 * every series together, so all curves share one scale. Setting the properties does not redraw by
 * itself; drawing happens only when WPF calls OnRender.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PelbeTor.Academy.Core;

namespace PelbeTor.Academy.App;

public sealed class CurvePlot : FrameworkElement
{
    public IReadOnlyList<Series> Curves { get; set; } = Array.Empty<Series>();
    public IReadOnlyList<Marker> Markers { get; set; } = Array.Empty<Marker>();
    public string XLabel { get; set; } = "";
    public string YLabel { get; set; } = "S/S₀";

    public CurvePlot()
    {
        Height = 285;
        MinWidth = 320;
        Margin = new Thickness(0, 13, 0, 13);
    }

    public record Series(string Label, IReadOnlyList<CurvePoint> Points, string Color);
    public record Marker(double X, string Label, string Color);

    protected override void OnRender(DrawingContext dc)
    {
        base.OnRender(dc);
        var width = ActualWidth; var height = ActualHeight;
        // Below 100 pixels either way, the fixed margins (64 left, 20 right, 42 top, 47 bottom)
        // leave almost no plot area.
        if (width < 100 || height < 100 || Curves.Count == 0) return;
        var points = Curves.SelectMany(c => c.Points).Where(p => double.IsFinite(p.X) && double.IsFinite(p.Y)).ToArray();
        if (points.Length == 0) return;
        double x0 = points.Min(p => p.X), x1 = points.Max(p => p.X);
        // The y range always reaches down to zero, so Y values from 0.4 to 1.2 plot on 0 to 1.2.
        double y0 = Math.Min(0, points.Min(p => p.Y)), y1 = points.Max(p => p.Y);
        // With only one distinct X or Y, P would divide by zero, so the range is widened by 1.
        if (x1 == x0) x1 += 1;
        if (y1 == y0) y1 += 1;
        var left = 64.0; var top = 42.0; var right = width - 20.0; var bottom = height - 47.0;
        var axis = new Pen(new SolidColorBrush(Color.FromRgb(221, 232, 235)), 1.0);
        dc.DrawRectangle(new SolidColorBrush(Color.FromRgb(248, 251, 252)), null, new Rect(0, 0, width, height));
        for (var i = 0; i <= 4; i++)
        {
            // The loop gives five grid lines each way, and i = 0 is the bottom-left corner.
            var x = left + i * (right - left) / 4; var y = bottom - i * (bottom - top) / 4;
            dc.DrawLine(axis, new Point(x, top), new Point(x, bottom));
            dc.DrawLine(axis, new Point(left, y), new Point(right, y));
            dc.DrawText(Text((x0 + i * (x1 - x0) / 4).ToString("G3"), 12), new Point(x - 12, bottom + 8));
            dc.DrawText(Text((y0 + i * (y1 - y0) / 4).ToString("G3"), 12), new Point(6, y - 8));
        }
        dc.DrawText(Text(XLabel, 12), new Point(left + (right - left) * .35, bottom + 28));
        dc.DrawText(Text(YLabel, 12), new Point(8, 8));
        // Maps data to pixels: with x0 = 0, x1 = 10, left = 64 and right = 500, X = 5 lands at
        // 282.
        Point P(CurvePoint p) => new(left + (p.X - x0) / (x1 - x0) * (right - left), bottom - (p.Y - y0) / (y1 - y0) * (bottom - top));
        foreach (var marker in Markers.Where(m => m.X >= x0 && m.X <= x1))
        {
            // Marker and curve colors must be strings that ColorConverter can parse.
            var x = P(new CurvePoint(marker.X, 0)).X; var color = (Color)ColorConverter.ConvertFromString(marker.Color);
            var pen = new Pen(new SolidColorBrush(color), 1.5) { DashStyle = DashStyles.Dash };
            dc.DrawLine(pen, new Point(x, top), new Point(x, bottom));
            var label = Text(marker.Label, 13); label.SetForegroundBrush(new SolidColorBrush(color));
            // Keeps the label from running past the right edge.
            dc.DrawText(label, new Point(Math.Min(right - label.Width, x + 5), top + 6));
        }
        var legendX = left;
        foreach (var curve in Curves)
        {
            var pen = new Pen(new SolidColorBrush((Color)ColorConverter.ConvertFromString(curve.Color)), 2);
            // Points are joined in their given order, not sorted, and a dropped non-finite point
            // makes its neighbours connect directly.
            var ordered = curve.Points.Where(p => double.IsFinite(p.X) && double.IsFinite(p.Y)).ToArray();
            for (var i = 1; i < ordered.Length; i++) dc.DrawLine(pen, P(ordered[i - 1]), P(ordered[i]));
            dc.DrawLine(pen, new Point(legendX, 19), new Point(legendX + 18, 19));
            var formattedLabel = Text(curve.Label, 12);
            dc.DrawText(formattedLabel, new Point(legendX + 23, 10));
            // Each legend entry is placed to the right of the previous one, after its label width
            // plus 50.
            legendX += formattedLabel.Width + 50;
        }
    }
    FormattedText Text(string text, double size = 12) => new(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), size, Brushes.DarkSlateGray, VisualTreeHelper.GetDpi(this).PixelsPerDip);
}
