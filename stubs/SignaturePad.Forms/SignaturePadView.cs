// Stand-in for SignaturePad.Forms.SignaturePadView: a Xamarin.Forms view that holds the strokes drawn on it.
// This machine has no touch screen: when the phone's screen taps the view (OnTapped), the user types a
// stroke as points "x,y x,y ..." (or "clear") in a prompt. GetImageStreamAsync renders the strokes to a
// PNG with SkiaSharp.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    /// <summary>
    /// Only Png is defined here, while the library's SignatureImageFormat also offers Jpeg.
    /// </summary>
    public enum SignatureImageFormat
    {
        Png
    }

    public class SignaturePadView : View
    {
        /// <summary>
        /// This colour, SignatureLineColor, PromptTextColor and CaptionText are only stored. The
        /// library's view draws its clear label, signature line, prompt and caption with them. This
        /// stub draws nothing on screen and reads only StrokeColor, StrokeWidth, BackgroundColor
        /// and PromptText, which becomes the prompt's title.
        /// </summary>
        public static readonly BindableProperty ClearTextColorProperty = BindableProperty.Create(nameof(ClearTextColor), typeof(Color), typeof(SignaturePadView), Color.Default);

        public static readonly BindableProperty SignatureLineColorProperty = BindableProperty.Create(nameof(SignatureLineColor), typeof(Color), typeof(SignaturePadView), Color.Default);

        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);

        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(SignaturePadView), 2f);

        public static readonly BindableProperty PromptTextProperty = BindableProperty.Create(nameof(PromptText), typeof(string), typeof(SignaturePadView), null);

        public static readonly BindableProperty PromptTextColorProperty = BindableProperty.Create(nameof(PromptTextColor), typeof(Color), typeof(SignaturePadView), Color.Default);

        public static readonly BindableProperty CaptionTextProperty = BindableProperty.Create(nameof(CaptionText), typeof(string), typeof(SignaturePadView), null);

        readonly List<List<Point>> strokes = new List<List<Point>>();

        public Color ClearTextColor
        {
            get => (Color)GetValue(ClearTextColorProperty);
            set => SetValue(ClearTextColorProperty, value);
        }

        public Color SignatureLineColor
        {
            get => (Color)GetValue(SignatureLineColorProperty);
            set => SetValue(SignatureLineColorProperty, value);
        }

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        public string PromptText
        {
            get => (string)GetValue(PromptTextProperty);
            set => SetValue(PromptTextProperty, value);
        }

        public Color PromptTextColor
        {
            get => (Color)GetValue(PromptTextColorProperty);
            set => SetValue(PromptTextColorProperty, value);
        }

        public string CaptionText
        {
            get => (string)GetValue(CaptionTextProperty);
            set => SetValue(CaptionTextProperty, value);
        }

        public ICommand DeleteCommand { get; set; }

        public void Clear()
        {
            lock (strokes)
            {
                strokes.Clear();
            }
        }

        // Called by the phone's screen when the user taps the view: asks for one stroke and adds it,
        // or clears the pad when the answer is "clear" (the pad's clear label).
        public async Task OnTapped()
        {
            if (!IsEnabled)
            {
                return;
            }
            var answer = await Application.Current.MainPage.DisplayPromptAsync(
                PromptText ?? "Signature",
                "Draw a stroke as points \"x,y x,y ...\", or type clear",
                "Draw", "Cancel");
            if (string.IsNullOrWhiteSpace(answer))
            {
                return;
            }
            if (answer.Trim().Equals("clear", StringComparison.OrdinalIgnoreCase))
            {
                Clear();
                if (DeleteCommand != null && DeleteCommand.CanExecute(null))
                {
                    DeleteCommand.Execute(null);
                }
                return;
            }
            var stroke = new List<Point>();
            foreach (var pair in answer.Split(new[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(',');
                if (parts.Length == 2
                    && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                    && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                {
                    stroke.Add(new Point(x, y));
                }
            }
            if (stroke.Count > 0)
            {
                lock (strokes)
                {
                    strokes.Add(stroke);
                }
            }
        }

        // Renders the strokes on the pad's background (cropped to the strokes when shouldCrop); null when
        // nothing is drawn.
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, bool shouldCrop, bool keepAspectRatio)
        {
            List<List<Point>> drawn;
            lock (strokes)
            {
                drawn = strokes.Select(s => s.ToList()).ToList();
            }
            if (drawn.Count == 0)
            {
                return Task.FromResult<Stream>(null);
            }
            var strokeColor = ToSkia(StrokeColor);
            var background = BackgroundColor == Color.Default ? SKColors.Transparent : ToSkia(BackgroundColor);
            var strokeWidth = StrokeWidth;
            var padWidth = Width > 0 ? Width : WidthRequest;
            var padHeight = Height > 0 ? Height : HeightRequest;
            return Task.Run<Stream>(() => Render(drawn, strokeColor, background, strokeWidth, padWidth, padHeight, shouldCrop));
        }

        static Stream Render(List<List<Point>> drawn, SKColor strokeColor, SKColor background, float strokeWidth, double padWidth, double padHeight, bool shouldCrop)
        {
            var points = drawn.SelectMany(s => s).ToList();
            var margin = Math.Max(strokeWidth, 1f);
            float left = 0, top = 0;
            float right = (float)Math.Max(padWidth, points.Max(p => p.X) + margin);
            float bottom = (float)Math.Max(padHeight, points.Max(p => p.Y) + margin);
            if (shouldCrop)
            {
                left = (float)points.Min(p => p.X) - margin;
                top = (float)points.Min(p => p.Y) - margin;
                right = (float)points.Max(p => p.X) + margin;
                bottom = (float)points.Max(p => p.Y) + margin;
            }
            var width = Math.Max(1, (int)Math.Ceiling(right - left));
            var height = Math.Max(1, (int)Math.Ceiling(bottom - top));

            using (var bitmap = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul))
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint { Color = strokeColor, StrokeWidth = strokeWidth, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round })
            {
                canvas.Clear(background);
                canvas.Translate(-left, -top);
                foreach (var stroke in drawn)
                {
                    if (stroke.Count == 1)
                    {
                        canvas.DrawPoint((float)stroke[0].X, (float)stroke[0].Y, paint);
                        continue;
                    }
                    using (var path = new SKPath())
                    {
                        path.MoveTo((float)stroke[0].X, (float)stroke[0].Y);
                        foreach (var point in stroke.Skip(1))
                        {
                            path.LineTo((float)point.X, (float)point.Y);
                        }
                        canvas.DrawPath(path, paint);
                    }
                }
                canvas.Flush();
                var stream = new MemoryStream();
                using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                {
                    data.SaveTo(stream);
                }
                stream.Position = 0;
                return stream;
            }
        }

        static SKColor ToSkia(Color color)
        {
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}
