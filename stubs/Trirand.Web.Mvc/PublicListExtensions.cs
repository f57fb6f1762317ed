// Stand-in for Trirand.Web.Mvc (jqSuite), which no package registry here serves.
// Covers List<ChartPoint>.FromCollection(values) (also called as PublicListExtensions.FromCollection).
using System.Collections;
using System.Collections.Generic;

namespace Trirand.Web.Mvc
{
    public static class PublicListExtensions
    {
        // Adds one point per value and returns the list. The value goes in X:
        // Components/ConvertChart.cs reads column and line values from ChartPoint.X
        // (and unboxes it as int for time charts).
        public static List<ChartPoint> FromCollection(this List<ChartPoint> list, ICollection values)
        {
            foreach (var value in values)
                list.Add(new ChartPoint { X = value });
            return list;
        }
    }
}
