namespace CeeThreeDeeFree.CalcStageStorage
{
    /// <summary>
    /// One row of stage storage results: an elevation range, its depths below the basin level,
    /// and the range's area and volume with their running totals.
    /// </summary>
    public class StorageCalc
    {
        public StorageCalc(double elevationRangeBottom_, double elevationRangeTop_, double depthRangeBottom_, double depthRangeTop_,
            double calcArea_, double calcAreaCumulative_, double calcVolume_, double calcVolumeCumulative_)
        {
            ElevationRangeBottom = elevationRangeBottom_;
            ElevationRangeTop = elevationRangeTop_;
            DepthRangeBottom = depthRangeBottom_;
            DepthRangeTop = depthRangeTop_;
            CalcArea = calcArea_;
            CalcAreaCumulative = calcAreaCumulative_;
            CalcVolume = calcVolume_;
            CalcVolumeCumulative = calcVolumeCumulative_;
        }

        public double ElevationRangeBottom { get; }
        public double ElevationRangeTop { get; }
        public double DepthRangeBottom { get; }
        public double DepthRangeTop { get; }
        public double CalcArea { get; }
        public double CalcAreaCumulative { get; }
        public double CalcVolume { get; }
        public double CalcVolumeCumulative { get; }
    }
}
