// Stand-in for the Xamarin.FFImageLoading.Forms package (not served here): CachedImage is a plain
// Xamarin.Forms Image that keeps the loading options it is given; nothing is downloaded or drawn.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public TimeSpan? CacheDuration { get; set; }

        public bool DownsampleToViewSize { get; set; }

        public int RetryCount { get; set; }

        public int RetryDelay { get; set; }

        public bool BitmapOptimizations { get; set; }
    }
}
