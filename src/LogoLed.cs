/*
 * Draws the logo with a rim of light that circles it, as a WPF Grid that stacks the logo image
 * under three rectangles: a purple tint, a blurred glow and a sharp copy of one shared radial
 * gradient. All three rectangles share an opacity mask built from the logo's alpha channel, so
 * they only show in a band around the opaque shape. ApplyMask rebuilds that mask when the size
 * changes, and only when the band's radius in source pixels changes. Start and Stop, driven by
 * load and visibility, move the gradient's centre around a circle. The decoded logo and each
 * outline radius are cached statically and shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace SyleNex
{
    // The white Obveren mark used as the loader, with a light tracing its paw.
    //
    // The paw outline comes from the logo's alpha channel. The tracer is a
    // radial gradient whose centre circles the mark, masked to that outline.
    public sealed class LogoLed : Grid
    {
        /// <summary>
        /// Loaded once by Logo() and frozen, so every instance reuses one decoded bitmap.
        /// </summary>
        private static BitmapSource _logo;
        private readonly RadialGradientBrush _spot;
        /// <summary>
        /// Starts at 0, below the clamp's minimum of 2, so the first ApplyMask with a positive
        /// width always builds a mask.
        /// </summary>
        private int _radius;
        private bool _running;
        /// <summary>
        /// Holds every Rectangle child so they all get the same mask; the Image is left out so the
        /// logo itself stays whole.
        /// </summary>
        private readonly List<Rectangle> _masked = new List<Rectangle>();

        // Seconds around the paw.
        public double Seconds { get; set; } = 3.2;

        // Thickness of the light-up paw outline, in layout units at the
        // control's current size.
        public double LineWidth { get; set; } = 2.6;

        public LogoLed()
        {
            // Children draw in insertion order, so the image sits under the tint and both light
            // layers.
            Children.Add(new Image { Source = Logo(), Stretch = Stretch.Uniform });
            Children.Add(new Rectangle { Fill = new SolidColorBrush(Color.FromArgb(0x50, 0xB1, 0x6B, 0xFF)),
                IsHitTestVisible = false });

            // Radius and centre are fractions of the rectangle's bounds, so the light spans 30% of
            // the control at any size.
            _spot = new RadialGradientBrush
            {
                RadiusX = 0.3,
                RadiusY = 0.3,
                GradientStops =
                {
                    new GradientStop(Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF), 0),
                    new GradientStop(Color.FromArgb(0xFF, 0xF0, 0xDA, 0xFF), 0.24),
                    new GradientStop(Color.FromArgb(0xFF, 0xB8, 0x55, 0xFF), 0.50),
                    new GradientStop(Color.FromArgb(0x00, 0x8A, 0x2B, 0xFF), 1),
                },
            };
            // The blurred copy spreads a soft glow; the sharp copy added next keeps a crisp core
            // on top of it.
            Children.Add(new Rectangle { Fill = _spot,
                Effect = new BlurEffect { Radius = 9, RenderingBias = RenderingBias.Performance },
                IsHitTestVisible = false });
            Children.Add(new Rectangle { Fill = _spot, IsHitTestVisible = false });

            foreach (var r in Children.OfType<Rectangle>()) _masked.Add(r);

            // The mask's radius depends on ActualWidth, so it is recomputed on resize.
            SizeChanged += delegate { ApplyMask(); };
            IsVisibleChanged += delegate { if (IsVisible) Start(); else Stop(); };
            Loaded += delegate { if (IsVisible) Start(); };
        }

        void ApplyMask()
        {
            // Before layout ActualWidth is 0, and the division below would fail.
            if (ActualWidth <= 0) return;

            // Half the line width, converted to source pixels.
            int r = (int)Math.Round(LineWidth / 2 * Logo().PixelWidth / ActualWidth);
            r = Math.Max(2, Math.Min(24, r));
            // Resizes that land on the same radius keep the existing mask.
            if (r == _radius) return;
            _radius = r;

            var mask = Outline(r);
            foreach (var m in _masked)
                m.OpacityMask = new ImageBrush(mask) { Stretch = Stretch.Uniform };
        }

        void Start()
        {
            if (_running) return;
            _running = true;

            // The circle's centre and radius are fractions of the brush's bounds, so the spot runs
            // just inside the edges.
            var path = PathGeometry.CreateFromGeometry(new EllipseGeometry(new Point(0.5, 0.52), 0.44, 0.44));
            var anim = new PointAnimationUsingPath
            {
                PathGeometry = path,
                Duration = TimeSpan.FromSeconds(Seconds),
                RepeatBehavior = RepeatBehavior.Forever,
            };
            _spot.BeginAnimation(RadialGradientBrush.CenterProperty, anim);
            // Animating the origin with the same path keeps the bright stop centred on the moving
            // spot.
            _spot.BeginAnimation(RadialGradientBrush.GradientOriginProperty, anim);
        }

        void Stop()
        {
            if (!_running) return;
            _running = false;
            // A null animation removes the running one, so the properties return to their base
            // values.
            _spot.BeginAnimation(RadialGradientBrush.CenterProperty, null);
            _spot.BeginAnimation(RadialGradientBrush.GradientOriginProperty, null);
        }

        public static BitmapSource Logo()
        {
            if (_logo != null) return _logo;
            var img = new BitmapImage();
            img.BeginInit();
            img.UriSource = new Uri("pack://application:,,,/Assets/obveren.png");
            // OnLoad reads the whole file during EndInit, which lets the bitmap be frozen and
            // shared.
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.EndInit();
            img.Freeze();
            return _logo = img;
        }

        // Only a band around the paw's edge goes into the mask, so the light
        // reads as a rim around the mark rather than washing through it:
        // every pixel within `r` of an edge pixel of the opaque paw is kept.
        static readonly Dictionary<int, BitmapSource> Outlines = new Dictionary<int, BitmapSource>();

        static BitmapSource Outline(int r)
        {
            BitmapSource cached;
            if (Outlines.TryGetValue(r, out cached)) return cached;

            // Converting to Bgra32 places each pixel's alpha at byte offset 3 of its 4 bytes.
            var converted = new FormatConvertedBitmap(Logo(), PixelFormats.Bgra32, null, 0);
            int w = converted.PixelWidth, h = converted.PixelHeight, stride = w * 4;
            var px = new byte[h * stride];
            converted.CopyPixels(px, stride, 0);

            // Pixels outside the image count as not solid, so opaque pixels on the bitmap's border
            // are treated as edge pixels.
            bool Solid(int x, int y) =>
                x >= 0 && y >= 0 && x < w && y < h && px[y * stride + x * 4 + 3] >= 110;

            var outline = new byte[h * stride];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    if (!Solid(x, y)) continue;
                    // An opaque pixel with all four neighbours opaque is interior and adds
                    // nothing.
                    if (Solid(x - 1, y) && Solid(x + 1, y) && Solid(x, y - 1) && Solid(x, y + 1)) continue;

                    for (int dy = -r; dy <= r; dy++)
                        for (int dx = -r; dx <= r; dx++)
                        {
                            int nx = x + dx, ny = y + dy;
                            if (nx < 0 || ny < 0 || nx >= w || ny >= h) continue;
                            double d = Math.Sqrt(dx * dx + dy * dy);
                            // This gives full coverage up to r − 0.5 and fades to zero at r + 0.5.
                            // With r = 5, d = 4 gives alpha 255, and d = 5 gives a = 0.5 and alpha
                            // 127.
                            double a = r + 0.5 - d;
                            if (a <= 0) continue;
                            byte cv = (byte)(255 * Math.Min(1, a));
                            int o = ny * stride + nx * 4;
                            // Where stamps overlap, each pixel keeps its strongest coverage.
                            if (cv > outline[o + 3])
                            {
                                outline[o] = outline[o + 1] = outline[o + 2] = 255;
                                outline[o + 3] = cv;
                            }
                        }
                }

            // The mask brush uses Uniform stretch on a bitmap the same size as the logo, so the
            // band lines up with the Image above.
            var bmp = BitmapSource.Create(w, h, 96, 96, PixelFormats.Bgra32, null, outline, stride);
            bmp.Freeze();
            return Outlines[r] = bmp;
        }
    }
}
