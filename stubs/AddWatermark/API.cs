// Stand-in for the watermark plug-in: it only marks the watermark as shown.
namespace AddWatermark
{
    public static class API
    {
        public static bool WatermarkShown { get; private set; }

        public static void ActivateWatermark() => WatermarkShown = true;
    }
}
