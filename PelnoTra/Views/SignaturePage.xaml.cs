/*
 * Hands a signature image to the view model: two one-way-to-source bindable properties push a
 * command and an image-stream task from the page into its binding context, and running that
 * command captures the signature pad as PNG.
 */
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using SignaturePad.Forms;
using PelnoTra.CustomViews;
using Xamarin.Forms;

namespace PelnoTra.Views
{
    public partial class SignaturePage : QuipContentPage
    {
        /// <summary>
        /// With OneWayToSource, values flow only from the page into the bound SignatureImageStream.
        /// </summary>
        public static readonly BindableProperty ImageStreamProperty =
            BindableProperty.Create(nameof(ImageStream), typeof(Task<Stream>), typeof(SignaturePage), null, BindingMode.OneWayToSource);

        public Task<Stream> ImageStream 
        {
            get => (Task<Stream>)GetValue(ImageStreamProperty);
            set => SetValue(ImageStreamProperty, value);
        }

        public static readonly BindableProperty RefreshImageStreamCommandProperty =
            BindableProperty.Create(nameof(RefreshImageStreamCommand), typeof(ICommand), typeof(SignaturePage), null, BindingMode.OneWayToSource);

        public ICommand RefreshImageStreamCommand 
        {
            get => (ICommand)GetValue(RefreshImageStreamCommandProperty);
            set => SetValue(RefreshImageStreamCommandProperty, value);
        }

        public SignaturePage()
        {
            InitializeComponent();

            // Binding paths resolve against BindingContext, which therefore needs RefreshCommand
            // and SignatureImageStream properties.
            SetBinding(RefreshImageStreamCommandProperty, "RefreshCommand");
            SetBinding(ImageStreamProperty, "SignatureImageStream");

            RefreshImageStreamCommand = new Command(() =>
            {
                // Each run replaces the task without awaiting it, so the view model must await it.
                ImageStream = signaturePad.GetImageStreamAsync(SignatureImageFormat.Png, true, true);
            });
        }
    }
}
